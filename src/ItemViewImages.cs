/*
 * Holds the bindable state of one photo list entry: three text lines, two visibility values, a
 * bitmap, a checked flag and a text value that the edit page passes to its file calls. Every
 * setter stores the new value only when it differs from the current one, then raises
 * PropertyChanged with the property's name. Bound views therefore refresh only on real changes.
 */
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CameraEnhanced
{
    /// <summary>
    /// 图片
    /// </summary>
        public class ItemViewImages : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性
        /// </summary>

        private string _lineOne;
        private string _lineTwo;
        private string _lineThree;
        private Visibility _lineFour;
        private Visibility _lineFive;
        private BitmapImage _lineSix;
        /// <summary>
        /// Starts false, so a new item is unchecked until the edit page toggles it.
        /// </summary>
        private bool _ischeck;
        private string _text;

        public string LineOne
        {
            get
            {
                return _lineOne;
            }
            set
            {
                // Strings compare by value with !=, so assigning equal text raises no event; null
                // replacing null is also no change.
                if (value != _lineOne)
                {
                    _lineOne = value;
                    NotifyPropertyChanged("LineOne");
                }
            }
        }

        public string LineTwo
        {
            get
            {
                return _lineTwo;
            }
            set
            {
                if (value != _lineTwo)
                {
                    _lineTwo = value;
                    NotifyPropertyChanged("LineTwo");
                }
            }
        }

         

        public string LineThree
        {
            get
            {
                return _lineThree;
            }
            set
            {
                if (value != _lineThree)
                {
                    _lineThree = value;
                    NotifyPropertyChanged("LineThree");
                }
            }
        }

        public Visibility LineFour
        {
            get
            {
                return _lineFour;
            }
            set
            {
                // Visibility is an enum and compares by value, so setting Collapsed twice notifies
                // only once.
                if (value != _lineFour)
                {
                    _lineFour = value;
                    NotifyPropertyChanged("LineFour");
                }
            }
        }

        /// <summary>
        /// 该项是否可见
        /// </summary>
        /// <returns></returns>
        public Visibility LineFive
        {
            get
            {
                return _lineFive;
            }
            set
            {
                if (value != _lineFive)
                {
                    _lineFive = value;
                    NotifyPropertyChanged("LineFive");
                }
            }
        }

        public BitmapImage LineSix
        {
            get
            {
                return _lineSix;
            }
            set
            {
                // BitmapImage compares by reference here, so a different image object with the
                // same pixels still counts as a change and notifies.
                if (value != _lineSix)
                {
                    _lineSix = value;
                    NotifyPropertyChanged("LineSix");
                }
            }
        }

        public bool isCheck {
            get
            {
                return _ischeck;
            }
            set
            {
                if(value !=_ischeck)
                {
                    _ischeck = value;
                    // The name raised is the lowercase isCheck, matching the property exactly;
                    // bindings listen for this string, so renaming the property without changing
                    // it would stop bound views from updating.
                    NotifyPropertyChanged("isCheck");
                }
            }
        }

        /*图片地址*/
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if(value !=_text)
                {
                    _text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }

 
        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify the data context that a data context property has changed.
        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
