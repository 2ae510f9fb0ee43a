/*
 * Each test class built on AppTest gets a freshly started App on a Phone, with the picture library
 * folder (named to the app through PHONE_PICTURES) and the app's isolated storage emptied first.
 * Tests drive the app with text commands through Do and read the page back as text through Show.
 * WaitFor polls Show until some text appears. Stored, PictureSize and Library read what the app
 * wrote to storage and to the library. Dispose closes the phone and fails the test if its log
 * reports an unhandled exception.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using PhoneStandIn;
using Xunit;

// The app keeps static state (the dispatcher, the camera keys, isolated storage): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraEnhanced.Tests
{
    /// <summary>
    /// Starts the app on the stand-in phone, with empty isolated storage and picture library, as the
    /// user finds it: on the camera screen, once the camera is ready.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// Library folder under the temp path; the constructor points PHONE_PICTURES at it, so
        /// Library() sees exactly what the app saved there.
        /// </summary>
        protected static readonly string Pictures = Path.Combine(Path.GetTempPath(), "CameraEnhanced.Tests.Pictures");
        protected Phone phone;

        /// <summary>
        /// The order matters: the variable is set and both stores are emptied before Start, so the
        /// app starts with no pictures and no settings left by an earlier test.
        /// </summary>
        protected AppTest()
        {
            Environment.SetEnvironmentVariable("PHONE_PICTURES", Pictures);
            if (Directory.Exists(Pictures)) Directory.Delete(Pictures, true);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) Empty(store, "");
            Start();
        }

        /// <summary>
        /// Empties depth first: files go, then each subfolder is emptied before DeleteDirectory,
        /// which needs an empty folder; folder is "" or ends in "/" so names join into paths.
        /// </summary>
        static void Empty(IsolatedStorageFile store, string folder)
        {
            foreach (string name in store.GetFileNames(folder + "*")) store.DeleteFile(folder + name);
            foreach (string name in store.GetDirectoryNames(folder + "*"))
            {
                Empty(store, folder + name + "/");
                store.DeleteDirectory(folder + name);
            }
        }

        protected void Start()
        {
            phone = Phone.Start(() => new App(), TextWriter.Null);
            // Start returns only once the ready text shows, up to the 8 second default, and fails
            // the test otherwise.
            WaitFor("相机就绪");
        }

        /// <summary>
        /// Isolated storage is not emptied here, so saved settings and pictures carry over into the
        /// new run.
        /// </summary>
        protected void Restart()
        {
            phone.Close();
            Start();
        }

        protected string Do(string command) => phone.Do(command);

        protected string Show() => phone.Do("show");

        /// <summary>Shows the page until it holds the text.</summary>
        protected string WaitFor(string text, double seconds = 8)
        {
            string screen = Show();
            // Polls about every 50 ms until the text shows or the deadline passes; the assert then
            // fails with the last screen if it never came.
            for (var end = DateTime.Now.AddSeconds(seconds); !screen.Contains(text) && DateTime.Now < end; screen = Show()) Thread.Sleep(50);
            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>
        /// Ordinal sort gives a fixed order, so tests can compare the names as arrays.
        /// </summary>
        protected static string[] Stored(string pattern)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.GetFileNames(pattern).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Decodes the stored JPEG and gives its pixel size as "WxH", e.g. "1600x1200".
        /// </summary>
        protected static string PictureSize(string storedFile)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(storedFile, FileMode.Open, FileAccess.Read))
            {
                var bitmap = new BitmapImage();
                bitmap.SetSource(stream);
                return bitmap.PixelWidth + "x" + bitmap.PixelHeight;
            }
        }

        /// <summary>
        /// Gives an empty array when the app has not created the folder yet.
        /// </summary>
        protected static string[] Library() => Directory.Exists(Pictures) ? Directory.GetFiles(Pictures) : new string[0];

        public void Dispose()
        {
            phone.Close();
            string log = phone.Log;
            // When the text is absent, IndexOf gives -1 and Math.Max turns it into 0, so building
            // the message never throws; otherwise the message starts at the first report.
            Assert.True(!log.Contains("unhandled exception"), log.Substring(Math.Max(0, log.IndexOf("unhandled exception"))));
        }
    }
}
