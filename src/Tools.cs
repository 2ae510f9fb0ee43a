/*
 * Static methods build option lists of dataSenconds records, each pairing a stored integer with
 * its zero-based position and a label that carries the unit. Every call returns a newly built
 * list, so a caller can reorder or edit it without affecting later calls. Because the stored
 * values are not evenly spaced, mapping a selected position back to a value needs the list itself
 * rather than arithmetic.
 */
using System.Collections.Generic;

namespace CameraEnhanced
{
    public class Tools
    {
        /// <summary>
        /// In this list data equals index from 0 to 5, so position and value can be used
        /// interchangeably, unlike the other lists here.
        /// </summary>
        public static List<dataSenconds> getFaceYanshiTimes()
        {
            return new List<dataSenconds>()
            {
                new dataSenconds(){data=0,index=0,displaydata="0秒"},
                new dataSenconds(){data=1,index=1,displaydata="1秒"},
                new dataSenconds(){data=2,index=2,displaydata="2秒"},
                new dataSenconds(){data=3,index=3,displaydata="3秒"},
                new dataSenconds(){data=4,index=4,displaydata="4秒"},
                new dataSenconds(){data=5,index=5,displaydata="5秒"}
            };
        }

        /// <summary>
        /// The index is data minus one up to 10 seconds; after that the values jump to 15, 20, 30,
        /// 45 and 60. For example, index 12 gives 30. The last entry still stores 60 in seconds but
        /// its label is in minutes.
        /// </summary>
        public static List<dataSenconds> getYanshiTimes()
        {
            return new List<dataSenconds>()
            {
                new dataSenconds(){data=1,index=0,displaydata="1秒"},
                new dataSenconds(){data=2,index=1,displaydata="2秒"},
                new dataSenconds(){data=3,index=2,displaydata="3秒"},
                new dataSenconds(){data=4,index=3,displaydata="4秒"},
                new dataSenconds(){data=5,index=4,displaydata="5秒"},
                new dataSenconds(){data=6,index=5,displaydata="6秒"},
                new dataSenconds(){data=7,index=6,displaydata="7秒"},
                new dataSenconds(){data=8,index=7,displaydata="8秒"},
                new dataSenconds(){data=9,index=8,displaydata="9秒"},
                new dataSenconds(){data=10,index=9,displaydata="10秒"},
                new dataSenconds(){data=15,index=10,displaydata="15秒"},
                new dataSenconds(){data=20,index=11,displaydata="20秒"},
                new dataSenconds(){data=30,index=12,displaydata="30秒"},
                new dataSenconds(){data=45,index=13,displaydata="45秒"},
                new dataSenconds(){data=60,index=14,displaydata="1分钟"}
            };
        }

        /// <summary>
        /// Counts from 2 to 100, labelled with the 张 suffix; the index is only the position, so
        /// index 3 gives 10.
        /// </summary>
        public static List<dataSenconds> getLianPaiNumbers()
        {
            return new List<dataSenconds>()
            {
                new dataSenconds(){data=2,index=0,displaydata="2张"},
                new dataSenconds(){data=5,index=1,displaydata="5张"},
                new dataSenconds(){data=8,index=2,displaydata="8张"},
                new dataSenconds(){data=10,index=3,displaydata="10张"},
                new dataSenconds(){data=15,index=4,displaydata="15张"},
                new dataSenconds(){data=20,index=5,displaydata="20张"},
                new dataSenconds(){data=30,index=6,displaydata="30张"},
                new dataSenconds(){data=40,index=7,displaydata="40张"},
                new dataSenconds(){data=50,index=8,displaydata="50张"},
                new dataSenconds(){data=60,index=9,displaydata="60张"},
                new dataSenconds(){data=70,index=10,displaydata="70张"},
                new dataSenconds(){data=80,index=11,displaydata="80张"},
                new dataSenconds(){data=90,index=12,displaydata="90张"},
                new dataSenconds(){data=100,index=13,displaydata="100张"}
            };
        }

        /// <summary>
        /// The list has nineteen entries starting at 0, and data is always in seconds. From 60
        /// onward the label shows data divided by 60 in minutes, so 120 is shown as 2分钟 and 1800 as
        /// 30分钟.
        /// </summary>
        public static List<dataSenconds> getLianPaiInterTimes()
        {
            return new List<dataSenconds>()
            {
                new dataSenconds(){data=0,index=0,displaydata="0秒"},
                new dataSenconds(){data=1,index=1,displaydata="1秒"},
                new dataSenconds(){data=2,index=2,displaydata="2秒"},
                new dataSenconds(){data=3,index=3,displaydata="3秒"},
                new dataSenconds(){data=5,index=4,displaydata="5秒"},
                new dataSenconds(){data=8,index=5,displaydata="8秒"},
                new dataSenconds(){data=10,index=6,displaydata="10秒"},
                new dataSenconds(){data=15,index=7,displaydata="15秒"},
                new dataSenconds(){data=20,index=8,displaydata="20秒"},
                new dataSenconds(){data=30,index=9,displaydata="30秒"},
                new dataSenconds(){data=45,index=10,displaydata="45秒"},
                new dataSenconds(){data=60,index=11,displaydata="1分钟"},
                new dataSenconds(){data=120,index=12,displaydata="2分钟"},
                new dataSenconds(){data=180,index=13,displaydata="3分钟"},
                new dataSenconds(){data=300,index=14,displaydata="5分钟"},
                new dataSenconds(){data=480,index=15,displaydata="8分钟"},
                new dataSenconds(){data=600,index=16,displaydata="10分钟"},
                new dataSenconds(){data=900,index=17,displaydata="15分钟"},
                new dataSenconds(){data=1800,index=18,displaydata="30分钟"},
            };
        }
    }
}
