using Microsoft.Phone.Controls;

namespace CameraEnhanced
{
    /// <summary>
    /// 帮助: how to use the camera screen.
    /// </summary>
    public partial class Help : PhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();
        }
    }
}
