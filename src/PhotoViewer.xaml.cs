using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace CameraEnhanced
{
    /// <summary>
    /// Shows the full picture of the photo tapped in the list. itemindex is its position among the
    /// thumb*.jpg files, in the order GetFileNames gives them, as the list loads them.
    /// </summary>
    public partial class PhotoViewer : PhoneApplicationPage
    {
        public PhotoViewer()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            int itemindex = int.Parse(NavigationContext.QueryString["itemindex"]);

            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string thumbfile = isoStore.GetFileNames("thumb*.jpg")[itemindex];

                using (IsolatedStorageFileStream stream = isoStore.OpenFile("large" + file.getfilename(thumbfile), FileMode.Open, FileAccess.Read))
                {
                    BitmapImage bmp = new BitmapImage();
                    bmp.SetSource(stream);
                    photo.Source = bmp;
                }
            }
        }
    }
}
