/*
 * StorageHelperTests call the static file helpers directly while the app runs, so helper errors
 * show up as messages in the phone log; ConverterTests check BooleanToVisibilityConverter and
 * ImplicitTypeConverter without a phone. Write seeds isolated storage with one-byte files, and
 * Stored reads the result back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using CameraEnhanced.ComponentModel;
using CameraEnhanced.ZenneRa.ValueConverters;
using Xunit;

namespace CameraEnhanced.Tests
{
    /// <summary>The storage helpers (file), which report their errors on the running phone.</summary>
    public class StorageHelperTests : AppTest
    {
        /// <summary>
        /// Writes a one-byte file at each name, creating its folder first; root names have the
        /// folder "".
        /// </summary>
        static void Write(params string[] names)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (string name in names)
                {
                    string folder = Path.GetDirectoryName(name);
                    if (folder != "") store.CreateDirectory(folder);
                    using (var stream = store.CreateFile(name)) stream.WriteByte(1);
                }
        }

        [Fact]
        public void SaveSettingAndLoadSettingRoundTripAnObject()
        {
            // Saving a list of strings and loading it back gives equal contents.
            file.SaveSetting("list.xml", new List<string> { "a", "b" });
            Assert.Equal(new[] { "a", "b" }, file.LoadSetting<List<string>>("list.xml"));
        }

        [Fact]
        public void LoadSettingGivesTheDefaultForAMissingFileAndForAMalformedOneWithAMessage()
        {
            Assert.Null(file.LoadSetting<List<string>>("missing.xml"));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile("bad.xml"))) writer.Write("<ArrayOfstring");
            Assert.Null(file.LoadSetting<List<string>>("bad.xml"));
            // Gives the error message time to reach the log; ok then dismisses it.
            Do("wait 0.1");
            Assert.Contains("message: Serialize file error", phone.Log);
            Do("ok");
        }

        [Fact]
        public void ParseDateTimeReadsTheFixedOffsets()
        {
            // The "+0000" offset is read as UTC and converted to local time; a string that is too
            // short throws ArgumentOutOfRangeException.
            Assert.Equal(new DateTime(2026, 12, 18, 10, 25, 33).ToLocalTime(), file.ParseDateTime("Fri Dec 18 10:25:33 +0000 2026"));
            Assert.Throws<ArgumentOutOfRangeException>(() => file.ParseDateTime("Fri Dec 18"));
        }

        [Fact]
        public void DeletingAPictureTakesItsFullPictureAlong()
        {
            Write("thumb1.jpg", "large1.jpg", "thumb2.jpg", "large2.jpg");
            // Deleting thumb1 also removes large1, and deleting a missing file does not throw.
            file.deleteonepicture("one", "thumb1.jpg");
            file.DeleteFile("missing.jpg");
            Assert.Equal(new[] { "large2.jpg", "thumb2.jpg" }, Stored("*.jpg"));
        }

        [Fact]
        public void ConsistencyChecksDeleteThePicturesMissingFromAnAlbumsThumbnails()
        {
            // Shared is not checked; x has no thumbnail folder, so its picture goes, and the same
            // names at the root stay.
            Write("thumb3.jpg", "large3.jpg", "Shared/thumb3.jpg", "x/thumb3.jpg");
            file.CheckAllAlbum();
            Assert.Equal(new[] { "large3.jpg", "thumb3.jpg" }, Stored("*.jpg"));
            Assert.Single(Stored("Shared/*.jpg"));
            Assert.Empty(Stored("x/*.jpg"));

            // The album's thumbnail folder is album\thumb, as the phone names it; a thumbnail
            // without its picture goes too.
            Write("all/thumb1.jpg", "all/thumb2.jpg", "all\\thumb/thumb2.jpg", "all\\thumb/thumb4.jpg");
            file.consistencyCheck("all");
            Assert.Equal(new[] { "thumb2.jpg" }, Stored("all/*.jpg"));
            Assert.Equal(new[] { "thumb2.jpg" }, Stored("all\\thumb/*.jpg"));
        }

        [Fact]
        public void UpgradeCheckRemovesTheAlbumsSmallFolder()
        {
            Write("x/a.jpg", "x\\small/a.jpg");
            file.UpgradeCheck();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.False(store.DirectoryExists("x\\small"));
                Assert.True(store.FileExists("x/a.jpg"));
            }
        }
    }

    public class ConverterTests
    {
        /// <summary>
        /// The "Collapsed" parameter inverts the mapping; each row checks Convert and ConvertBack
        /// against each other.
        /// </summary>
        [Theory]
        [InlineData(true, null, Visibility.Visible)]
        [InlineData(false, null, Visibility.Collapsed)]
        [InlineData(true, "Collapsed", Visibility.Collapsed)]
        [InlineData(false, "Collapsed", Visibility.Visible)]
        public void BooleanToVisibilityConverterMapsBothWays(bool value, string parameter, Visibility visibility)
        {
            var converter = new BooleanToVisibilityConverter();
            Assert.Equal(visibility, converter.Convert(value, typeof(Visibility), parameter, CultureInfo.InvariantCulture));
            Assert.Equal(value, converter.ConvertBack(visibility, typeof(bool), parameter, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void BooleanToVisibilityConverterTakesNullAsTrueAndVisible()
        {
            var converter = new BooleanToVisibilityConverter();
            Assert.Equal(Visibility.Visible, converter.Convert(null, typeof(Visibility), null, CultureInfo.InvariantCulture));
            // A null value converts to Visible; a null ConvertBack with the inverting parameter
            // gives false.
            Assert.Equal(false, converter.ConvertBack(null, typeof(bool), "Collapsed", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A type with its own TypeConverter, used to show that ConvertToType uses a converter
        /// declared on the target type.
        /// </summary>
        [TypeConverter(typeof(TemperatureConverter))]
        public class Temperature
        {
            public double Degrees;
        }

        public class TemperatureConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

            /// <summary>
            /// Trailing C characters are dropped before parsing, so "21.5C" gives 21.5 degrees.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
                new Temperature { Degrees = double.Parse(((string)value).TrimEnd('C'), CultureInfo.InvariantCulture) };
        }

        [Fact]
        public void ImplicitTypeConverterConvertsWhereAConverterCan()
        {
            object text = "text";
            // An already fitting value comes back as the same object; null stays null even for
            // int; names parse to enums and digits to int; an int has no conversion to Visibility
            // and gives null; a null type throws with the parameter name "type".
            Assert.Same(text, ImplicitTypeConverter.ConvertToType(text, typeof(object)));
            Assert.Null(ImplicitTypeConverter.ConvertToType(null, typeof(int)));
            Assert.Equal(21.5, ((Temperature)ImplicitTypeConverter.ConvertToType("21.5C", typeof(Temperature))).Degrees);
            Assert.Equal(Visibility.Collapsed, ImplicitTypeConverter.ConvertToType("Collapsed", typeof(Visibility)));
            Assert.Equal(12, ImplicitTypeConverter.ConvertToType("12", typeof(int)));
            Assert.Null(ImplicitTypeConverter.ConvertToType(12, typeof(Visibility)));
            Assert.Throws<ArgumentNullException>("type", () => ImplicitTypeConverter.ConvertToType("12", null));
        }
    }
}
