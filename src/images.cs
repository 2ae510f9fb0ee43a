/*
 * Bindable record holding a label, image path, loaded bitmap, two text lines and a checked flag.
 */
using System.Windows.Media.Imaging;

namespace CameraEnhanced
{
    public class images
    {
        public string Text { set; get; }

        public string ImageUri { set; get; }

        public BitmapImage bmpi { set; get; }

        public string LineOne { set; get; }

        public string LineTwo { set; get; }

        public bool isCheck { set; get; }
    }
}
