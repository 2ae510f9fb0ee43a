/*
 * One selectable option: stored integer, list position and display label.
 */
namespace CameraEnhanced
{
    public class dataSenconds
    {
        public int data { set; get; }

        public int index { set; get; }

        public string displaydata { set; get; }
    }
}
