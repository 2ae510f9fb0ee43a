// Stand-in for Silverlight's controls, shapes, brushes, transforms and bitmaps as the pages use them:
// plain objects that hold what the pages set, for the stand-in phone to show.
namespace System.Windows.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        object content;
        public object Content
        {
            get => content;
            set { content = value; if (value is FrameworkElement e) e.Parent = this; }
        }
        internal override IEnumerable<UIElement> LogicalChildren => Content is UIElement e ? new[] { e } : base.LogicalChildren;
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class CheckBox : ContentControl
    {
        public bool? IsChecked { get; set; } = false;
    }

    public class ListBoxItem : ContentControl { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public Media.ImageSource Source { get; set; }
    }

    /// <summary>Children, Content and Items set the parent of the elements put into them.</summary>
    public class ElementCollection<T> : Collection<T>
    {
        readonly FrameworkElement owner;
        internal ElementCollection(FrameworkElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item)
        {
            if (item is FrameworkElement e) e.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new ElementCollection<UIElement>(this); }
        public ElementCollection<UIElement> Children { get; }
        public Media.Brush Background { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren => Children;
    }

    public class Grid : Panel { }
    public class ColumnDefinition : DependencyObject { }
    public class RowDefinition : DependencyObject { }
    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0.0);
        public static void SetLeft(UIElement element, double length) => element.SetValue(LeftProperty, length);
        public static void SetTop(UIElement element, double length) => element.SetValue(TopProperty, length);
    }

    public class ItemsPanelTemplate : FrameworkTemplate { }

    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new ElementCollection<object>(this); }
        public ElementCollection<object> Items { get; }
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        internal IList<object> View => ItemsSource != null ? ItemsSource.Cast<object>().ToList() : Items;
        internal override IEnumerable<UIElement> LogicalChildren => Items.OfType<UIElement>();
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class Selector : ItemsControl
    {
        int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;
        public object SelectedItem => selectedIndex >= 0 && selectedIndex < View.Count ? View[selectedIndex] : null;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value < -1 || value >= View.Count) throw new ArgumentOutOfRangeException(nameof(value));
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }
    }

    public class ListBox : Selector { }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Media
{
    using PhoneStandIn;

    public class FontFamily
    {
        /// <summary>
        /// The family name is dropped in this stub, unlike Silverlight's FontFamily, which keeps it
        /// in its Source property.
        /// </summary>
        public FontFamily(string familyName) { }
    }

    public class Transform : DependencyObject { }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() => "x=" + Phone.Number(X) + " y=" + Phone.Number(Y);
    }

    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get; set; }
        public override string ToString() => "rotation=" + Phone.Number(Rotation);
    }

    public class Geometry : DependencyObject { }
    public class RectangleGeometry : Geometry { }

    public class Brush : DependencyObject
    {
        public Transform RelativeTransform { get; set; }
    }

    public class SolidColorBrush : Brush
    {
        /// <summary>
        /// The color string is ignored, so the brush holds no color at all; Silverlight's
        /// SolidColorBrush takes a Color and exposes it through its Color property.
        /// </summary>
        public SolidColorBrush(string color) { }
    }

    /// <summary>Shows what the camera sees; setting a camera as its source starts the camera.</summary>
    public class VideoBrush : Brush
    {
        public void SetSource(Microsoft.Devices.PhotoCamera camera) => camera.Start();
    }

    public abstract class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    using System.IO;
    using System.Text;

    public class BitmapSource : ImageSource
    {
        string description;
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>Reads the picture's size from its header (PNG, or the stand-in camera's PGM).</summary>
        public void SetSource(Stream streamSource)
        {
            // Only a PNG or PGM header gives a size here; a JPEG stream, which Silverlight decodes
            // fully, leaves PixelWidth and PixelHeight at 0 in this stub, and no pixels are ever
            // decoded.
            var header = new byte[32];
            int n = streamSource.Read(header, 0, header.Length);
            if (n >= 24 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
            {
                PixelWidth = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
                PixelHeight = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
            }
            else if (n >= 2 && header[0] == 'P' && header[1] == '5')
            {
                string[] fields = Encoding.ASCII.GetString(header, 0, n).Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                PixelWidth = int.Parse(fields[1]);
                PixelHeight = int.Parse(fields[2]);
            }
            string file = (streamSource as FileStream)?.Name;
            description = file != null && Path.IsPathRooted(file) ? "/" + Path.GetRelativePath(AppContext.BaseDirectory, file) : PixelWidth + "x" + PixelHeight + " picture";
        }

        public override string ToString() => description;
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public override string ToString() => UriSource?.OriginalString ?? base.ToString();
    }
}
