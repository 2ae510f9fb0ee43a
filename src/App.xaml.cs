using System.Windows;
using Microsoft.Phone.Controls;

namespace CameraEnhanced
{
    public partial class App : Application
    {
        /// <summary>
        /// The frame that the phone navigates to the start page and that holds every page.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }
    }
}
