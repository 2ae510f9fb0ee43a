// Stand-in for the phone's devices: Microsoft.Devices (the camera, the camera keys), the Face SDK's
// tracker, and the picture library's SavePicture. What the camera sees is the scene, a grayscale
// picture that the stand-in phone sets (`scene FILE`); captures are that scene, written as PGM.
namespace Microsoft.Devices
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using PhoneStandIn;

    public enum CameraType { Primary, FrontFacing }
    public enum FlashMode { On = 1, Off = 2, Auto = 3, RedEyeReduction = 4 }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public CameraOperationCompletedEventArgs(bool succeeded) { Succeeded = succeeded; }
        public bool Succeeded { get; }
    }

    public sealed class ContentReadyEventArgs : EventArgs
    {
        internal ContentReadyEventArgs(Stream imageStream) { ImageStream = imageStream; }
        public Stream ImageStream { get; }
    }

    /// <summary>What the camera sees: an even mid-grey, or a binary PGM (P5) picture.</summary>
    internal static class Scene
    {
        /// <summary>Replaced whole, so that a frame is never read from two scenes.</summary>
        sealed record Picture(int Width, int Height, byte[] Pixels);

        static Picture current;
        static Scene() => Reset();

        internal static void Reset() => current = new Picture(640, 480, Enumerable.Repeat((byte)128, 640 * 480).ToArray());

        internal static void Load(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            var fields = new List<string>();
            int at = 0;
            while (fields.Count < 4)
            {
                while (char.IsWhiteSpace((char)data[at])) at++;
                int start = at;
                while (!char.IsWhiteSpace((char)data[at])) at++;
                fields.Add(Encoding.ASCII.GetString(data, start, at - start));
            }
            if (fields[0] != "P5" || fields[3] != "255") throw new InvalidDataException("not an 8-bit binary PGM (P5) file");
            int width = int.Parse(fields[1]), height = int.Parse(fields[2]);
            current = new Picture(width, height, data.Skip(at + 1).Take(width * height).ToArray());
        }

        /// <summary>The scene scaled to the given size (nearest pixel).</summary>
        internal static byte[] Scaled(int w, int h)
        {
            var scene = current;
            var result = new byte[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    result[y * w + x] = scene.Pixels[(y * scene.Height / h) * scene.Width + x * scene.Width / w];
            return result;
        }

        internal static Stream Pgm(int w, int h)
        {
            var stream = new MemoryStream();
            byte[] header = Encoding.ASCII.GetBytes("P5\n" + w + " " + h + "\n255\n");
            stream.Write(header, 0, header.Length);
            stream.Write(Scaled(w, h), 0, w * h);
            stream.Position = 0;
            return stream;
        }
    }

    public class Camera
    {
        /// <summary>
        /// Every camera type counts as present in this stub, whereas the phone's answer depends on
        /// the cameras the device has.
        /// </summary>
        public static bool IsCameraTypeSupported(CameraType type) => true;
    }

    public sealed class PhotoCamera : Camera, IDisposable
    {
        static readonly Size[] PrimarySizes = { new Size(640, 480), new Size(1280, 960), new Size(1600, 1200), new Size(2048, 1536), new Size(2592, 1944) };
        readonly Size[] sizes;
        readonly object sync = new object();
        Size resolution;
        bool capturing, disposed;
        DateTime lastFrame;

        public PhotoCamera() : this(CameraType.Primary) { }

        public PhotoCamera(CameraType type)
        {
            CameraType = type;
            sizes = type == CameraType.Primary ? PrimarySizes : new[] { new Size(640, 480) };
            resolution = sizes[0];
        }

        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;
        public event EventHandler<CameraOperationCompletedEventArgs> AutoFocusCompleted;
        public event EventHandler<ContentReadyEventArgs> CaptureImageAvailable;
        public event EventHandler<ContentReadyEventArgs> CaptureThumbnailAvailable;
        public event EventHandler<CameraOperationCompletedEventArgs> CaptureCompleted;

        public CameraType CameraType { get; }
        public IEnumerable<Size> AvailableResolutions => sizes;
        public Size PreviewResolution => new Size(640, 480);
        public FlashMode FlashMode { get; set; } = FlashMode.Off;
        public bool IsFocusAtPointSupported => CameraType == CameraType.Primary;
        /// <summary>
        /// Every flash mode counts as supported here, whereas the phone reports only what the
        /// device's flash hardware can do.
        /// </summary>
        public bool IsFlashModeSupported(FlashMode mode) => true;

        public Size Resolution
        {
            get => resolution;
            set => resolution = sizes.Contains(value) ? value : throw new ArgumentException("Not one of the available resolutions: " + value);
        }

        /// <summary>Focusing takes a while; the phone does not wait for it before the next command.</summary>
        public void Focus() => Later(() => AutoFocusCompleted?.Invoke(this, new CameraOperationCompletedEventArgs(true)), 300, false);
        /// <summary>
        /// The point is ignored and a whole-frame focus is done, unlike the phone's PhotoCamera,
        /// which focuses at the given point.
        /// </summary>
        public void FocusAtPoint(double x, double y) => Focus();
        /// <summary>
        /// Does nothing in this stub; on the phone it cancels a focus that is under way.
        /// </summary>
        public void CancelFocus() { }

        public void CaptureImage()
        {
            lock (sync)
            {
                if (disposed) throw new ObjectDisposedException(nameof(PhotoCamera));
                if (capturing) throw new InvalidOperationException("Cannot be called until capture has completed.");
                capturing = true;
            }
            int w = (int)resolution.Width, h = (int)resolution.Height;
            Later(() =>
            {
                try
                {
                    // Both streams are PGM here, whereas the phone's camera delivers the captured
                    // picture and its thumbnail as JPEG.
                    CaptureImageAvailable?.Invoke(this, new ContentReadyEventArgs(Scene.Pgm(w, h)));
                    CaptureThumbnailAvailable?.Invoke(this, new ContentReadyEventArgs(Scene.Pgm(160, 160 * h / w)));
                }
                finally
                {
                    lock (sync) capturing = false;
                }
                CaptureCompleted?.Invoke(this, new CameraOperationCompletedEventArgs(true));
            });
        }

        /// <summary>The luminance of what the camera sees at the preview size; a new frame every 1/30 s at most.</summary>
        public void GetPreviewBufferY(byte[] pixelData)
        {
            if (disposed) throw new ObjectDisposedException(nameof(PhotoCamera));
            var wait = lastFrame.AddSeconds(1.0 / 30) - DateTime.UtcNow;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            lastFrame = DateTime.UtcNow;
            byte[] frame = Scene.Scaled(640, 480);
            Array.Copy(frame, pixelData, Math.Min(frame.Length, pixelData.Length));
        }

        public void Dispose() => disposed = true;

        internal void Start() => Later(() => Initialized?.Invoke(this, new CameraOperationCompletedEventArgs(true)));

        /// <summary>Camera events come off the UI thread, a little later, as on the phone.</summary>
        static void Later(Action raise, int milliseconds = 30, bool awaited = true)
        {
            int work = awaited ? 1 : 0;
            Interlocked.Add(ref Phone.DeviceWork, work);
            Task.Run(async () =>
            {
                await Task.Delay(milliseconds);
                try { raise(); }
                catch (Exception e) { Phone.Crash(e); }
                finally { Interlocked.Add(ref Phone.DeviceWork, -work); }
            });
        }
    }

    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyHalfPressed;
        public static event EventHandler ShutterKeyPressed;
        public static event EventHandler ShutterKeyReleased;

        internal static void Press(string key)
        {
            (key == "half" ? ShutterKeyHalfPressed : key == "full" ? ShutterKeyPressed : ShutterKeyReleased)?.Invoke(null, EventArgs.Empty);
        }
    }
}

namespace Microsoft.FaceSdk.Image
{
    public class ImageGray
    {
        public ImageGray(int width, int height) { Width = width; Height = height; Buffer = new byte[width * height]; }
        public int Width { get; }
        public int Height { get; }
        public byte[] Buffer { get; }
    }
}

namespace Microsoft.FaceSdk.Common
{
    public struct Rectangle
    {
        public Rectangle(int left, int top, int width, int height) { Left = left; Top = top; Width = width; Height = height; }
        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }
        public bool IsEmpty => Width <= 0 || Height <= 0;
    }
}

namespace Microsoft.FaceSdk.Tracker
{
    using System.Linq;
    using Microsoft.FaceSdk.Common;
    using Microsoft.FaceSdk.Image;

    /// <summary>Finds the region that stands out from the frame as a lit face does: the bounding box
    /// of the pixels far brighter than the frame's mean, when they are at least 1% of the frame.</summary>
    public class MOTFaceTracker
    {
        public Rectangle Track(ImageGray image)
        {
            byte[] pixels = image.Buffer;
            double threshold = pixels.Average(p => (double)p) + 64;
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1, count = 0;
            for (int i = 0; i < pixels.Length; i++)
            {
                if (pixels[i] <= threshold) continue;
                int x = i % image.Width, y = i / image.Width;
                count++;
                left = System.Math.Min(left, x);
                right = System.Math.Max(right, x);
                top = System.Math.Min(top, y);
                bottom = System.Math.Max(bottom, y);
            }
            return count * 100 < pixels.Length ? new Rectangle() : new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    using System;
    using System.IO;

    /// <summary>The phone's picture library: a folder on this machine (PHONE_PICTURES, else
    /// PhonePictures under the user's local data folder).</summary>
    public static class PictureLibrary
    {
        public static string Folder => Environment.GetEnvironmentVariable("PHONE_PICTURES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PhonePictures");

        /// <summary>
        /// Returns nothing in this stub and writes a file to a local folder, unlike XNA's
        /// MediaLibrary.SavePicture, which adds the picture to the phone's library and returns a
        /// Picture for it.
        /// </summary>
        public static void SavePicture(this MediaLibrary library, string name, Stream source)
        {
            Directory.CreateDirectory(Folder);
            // The library keeps every picture, also one saved under a name it already has.
            string path = Path.Combine(Folder, name);
            for (int i = 2; File.Exists(path); i++) path = Path.Combine(Folder, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            using var target = File.Create(path);
            source.CopyTo(target);
        }
    }
}
