// Stand-in for Silverlight's System.Windows core (as the phone has it): dependency objects, elements,
// the application, message boxes, the UI thread's dispatcher and timer. Plain, and only what the
// app's pages call.
namespace System.Windows
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using PhoneStandIn;

    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    /// <summary>
    /// Yes and No, which Silverlight's MessageBoxResult also has, are absent here.
    /// </summary>
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Prints width and height joined by an x, whereas Silverlight's Size joins the two with a
        /// comma.
        /// </summary>
        public override string ToString() => Width + "x" + Height;
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() => string.Join(",", new[] { Left, Top, Right, Bottom }.Select(Phone.Number));
    }

    public struct DependencyPropertyChangedEventArgs { }

    public class DependencyProperty
    {
        internal DependencyProperty(object defaultValue) { Default = defaultValue; }
        internal object Default { get; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        public Dispatcher Dispatcher => Deployment.Current.Dispatcher;
        public object GetValue(DependencyProperty property) => values.TryGetValue(property, out var v) ? v : property.Default;
        /// <summary>
        /// Stores the value as given, with no change callback, type check or coercion, unlike
        /// Silverlight's SetValue, which rejects a value of the wrong type.
        /// </summary>
        public void SetValue(DependencyProperty property, object value) => values[property] = value;
        internal bool IsSet(DependencyProperty property) => values.ContainsKey(property);
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Media.Transform RenderTransform { get; set; }
        public event EventHandler<Input.GestureEventArgs> Tap;
        internal void RaiseTap(Input.GestureEventArgs e) => Tap?.Invoke(this, e);
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        internal readonly List<(PropertyInfo Property, string Path)> Bindings = new List<(PropertyInfo, string)>();
        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public DependencyObject Parent { get; internal set; }
        public event RoutedEventHandler Loaded;
        internal virtual IEnumerable<UIElement> LogicalChildren => Enumerable.Empty<UIElement>();

        public object DataContext
        {
            get => dataContext ?? (Parent as FrameworkElement)?.DataContext;
            set { dataContext = value; ApplyBindings(); }
        }

        public object FindName(string name)
        {
            FrameworkElement root = this;
            while (root.Names.Count == 0 && root.Parent is FrameworkElement p) root = p;
            return root.Names.TryGetValue(name, out var o) ? o : null;
        }

        /// <summary>
        /// Bindings are read only when a DataContext is set here or on an ancestor, since that
        /// setter recurses through the logical children. A later PropertyChanged from the source
        /// changes nothing, unlike Silverlight's one-way bindings.
        /// </summary>
        internal void ApplyBindings()
        {
            object source = DataContext;
            foreach (var (property, path) in Bindings)
            {
                object value = path == null ? source : source?.GetType().GetProperty(path)?.GetValue(source);
                property.SetValue(this, property.PropertyType == typeof(string) ? value?.ToString() : value);
            }
            foreach (var child in LogicalChildren.OfType<FrameworkElement>()) child.ApplyBindings();
        }

        internal void RaiseLoaded()
        {
            foreach (var child in LogicalChildren.OfType<FrameworkElement>()) child.RaiseLoaded();
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Style { }

    public class ResourceDictionary : Dictionary<object, object> { }

    public abstract class FrameworkTemplate
    {
        internal System.Xml.Linq.XElement Xaml;
        internal object Component;
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() => (DependencyObject)XamlLoader.Create(Xaml, Component);
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();

        /// <summary>Content files of the app (Icons/, Sounds/ ...), read from beside its assembly.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = uriResource.OriginalString;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            path = Path.Combine(AppContext.BaseDirectory, (component >= 0 ? path.Substring(component + 11) : path).TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path)) : null;
        }

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; internal set; }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Phone.Current.ShowMessage(messageBoxText, false);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) =>
            Phone.Current.ShowMessage((caption ?? "") == "" ? messageBoxText : caption + ": " + messageBoxText, button == MessageBoxButton.OKCancel);
    }
}

namespace System.Windows.Resources
{
    using System.IO;

    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream) { Stream = stream; }
        public Stream Stream { get; }
    }
}

namespace System.Windows.Data
{
    using System.Globalization;

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        readonly Point position;
        internal GestureEventArgs(Point position) { this.position = position; }
        /// <summary>
        /// The relativeTo argument is ignored, whereas Silverlight gives the position relative to
        /// that element. There is no Handled flag either, so a tap raised along a path reaches
        /// every parent.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) => position;
    }
}

namespace System.Windows.Threading
{
    using System.Collections.Concurrent;
    using System.Threading;
    using PhoneStandIn;

    /// <summary>The UI thread's queue: work runs on that one thread, in the order it was queued.</summary>
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int pending;
        internal bool Idle => Volatile.Read(ref pending) == 0;

        public void BeginInvoke(Action a)
        {
            Interlocked.Increment(ref pending);
            try { queue.Add(a); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref pending); }
        }

        internal void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new Context(this));
            foreach (var a in queue.GetConsumingEnumerable())
            {
                try { a(); }
                catch (Exception e) { Phone.Crash(e); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        internal void Stop() => queue.CompleteAdding();

        /// <summary>Work posted to the UI thread's context (a BackgroundWorker's completion) goes to the dispatcher.</summary>
        sealed class Context : SynchronizationContext
        {
            readonly Dispatcher dispatcher;
            public Context(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
            public override void Post(SendOrPostCallback d, object state) => dispatcher.BeginInvoke(() => d(state));
        }
    }

    public class DispatcherTimer
    {
        readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer t = null;
            t = timer = new Timer(_ => dispatcher.BeginInvoke(() => { if (timer == t) Tick?.Invoke(this, EventArgs.Empty); }), null, Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
