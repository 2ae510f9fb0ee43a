// Stand-in for Microsoft.Phone (pages, frame and navigation, shell, device status) and the phone
// toolkit's ListPicker and GestureListener, as the app's pages use them.
namespace System.Windows.Navigation
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Microsoft.Phone.Controls;

    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
    }

    public class JournalEntry
    {
        internal JournalEntry(Uri source, PhoneApplicationPage page) { Source = source; Page = page; }
        public Uri Source { get; }
        internal PhoneApplicationPage Page { get; }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        readonly PhoneApplicationFrame frame;
        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }
        public IEnumerable<JournalEntry> BackStack => frame.Journal.AsEnumerable().Reverse();
        public bool CanGoBack => frame.Journal.Count > 0;
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();

        public JournalEntry RemoveBackEntry()
        {
            var entry = frame.Journal.Last();
            frame.Journal.Remove(entry);
            return entry;
        }
    }
}

namespace Microsoft.Phone.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Microsoft.Phone.Shell;
    using PhoneStandIn;

    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; }
    }

    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public ApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void NavigatingFrom(NavigatingCancelEventArgs e) => OnNavigatingFrom(e);
        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
        internal void BackKeyPress(CancelEventArgs e) => OnBackKeyPress(e);
        internal void OrientationChanged(OrientationChangedEventArgs e) { Orientation = e.Orientation; OnOrientationChanged(e); }
    }

    /// <summary>Holds the current page and the back stack; navigations are queued to the UI thread.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        internal readonly List<JournalEntry> Journal = new List<JournalEntry>();
        internal Uri Source { get; private set; }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Go(source, NavigationMode.New));
            return true;
        }

        public void GoBack() => Dispatcher.BeginInvoke(() => Go(Journal.Last().Source, NavigationMode.Back));

        /// <summary>The hardware Back key: the page may cancel it; else back, or out of the app.</summary>
        internal void BackKey()
        {
            var e = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.BackKeyPress(e);
            if (e.Cancel) return;
            if (Journal.Count > 0) GoBack();
            else Phone.Current.Close();
        }

        /// <summary>Tells the page that it is left; false when it cancels.</summary>
        internal bool Leave(Uri to, NavigationMode mode)
        {
            if (!(Content is PhoneApplicationPage from)) return true;
            var leaving = new NavigatingCancelEventArgs(to, mode);
            from.NavigatingFrom(leaving);
            if (leaving.Cancel) return false;
            from.NavigatedFrom(new NavigationEventArgs(to, mode));
            return true;
        }

        void Go(Uri uri, NavigationMode mode)
        {
            if (!Leave(uri, mode)) return;
            PhoneApplicationPage page;
            if (mode == NavigationMode.Back)
            {
                page = Journal.Last().Page;
                Journal.RemoveAt(Journal.Count - 1);
            }
            else
            {
                if (Content is PhoneApplicationPage from) Journal.Add(new JournalEntry(Source, from));
                page = Create(uri);
            }
            Source = uri;
            Content = page;
            Phone.Current.Print("navigated to " + uri.OriginalString);
            page.NavigatedTo(new NavigationEventArgs(uri, mode));
            page.RaiseLoaded();
        }

        /// <summary>The page class is the x:Class of the page's XAML, kept in the app's assembly.</summary>
        PhoneApplicationPage Create(Uri uri)
        {
            string[] parts = uri.OriginalString.Split('?');
            var assembly = Application.Current.GetType().Assembly;
            using var xaml = assembly.GetManifestResourceStream(parts[0].TrimStart('/')) ?? throw new InvalidOperationException("No page at " + uri.OriginalString);
            string cls = (string)System.Xml.Linq.XDocument.Load(xaml).Root.Attribute(XamlLoader.X + "Class");
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(cls, true));
            page.NavigationService = new NavigationService(this);
            foreach (var pair in parts.Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=')))
                page.NavigationContext.QueryString[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair.ElementAtOrDefault(1) ?? "");
            return page;
        }
    }

    public class ListPicker : Selector
    {
        public object Header { get; set; }
    }

    public class GestureEventArgs : EventArgs { }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        internal DragDeltaGestureEventArgs(double horizontalChange) { HorizontalChange = horizontalChange; }
        public double HorizontalChange { get; }
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> GestureBegin;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<GestureEventArgs> GestureCompleted;

        internal void Begin(object element) => GestureBegin?.Invoke(element, new GestureEventArgs());
        internal void Complete(object element) => GestureCompleted?.Invoke(element, new GestureEventArgs());

        internal void Drag(object element, double horizontalChange)
        {
            Begin(element);
            DragDelta?.Invoke(element, new DragDeltaGestureEventArgs(horizontalChange));
            Complete(element);
        }
    }

    public static class GestureService
    {
        static readonly DependencyProperty GestureListenerProperty = new DependencyProperty(null);

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            if (!(obj.GetValue(GestureListenerProperty) is GestureListener listener))
                obj.SetValue(GestureListenerProperty, listener = new GestureListener());
            return listener;
        }

        internal static bool HasGestureListener(DependencyObject obj) => obj.GetValue(GestureListenerProperty) != null;

        public static void SetGestureListener(DependencyObject obj, GestureListener value) => obj.SetValue(GestureListenerProperty, value);
    }
}

namespace Microsoft.Phone.Shell
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;

    public enum IdleDetectionMode { Enabled, Disabled }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
    }

    public static class SystemTray
    {
        static readonly DependencyProperty IsVisibleProperty = new DependencyProperty(true);
        static readonly DependencyProperty OpacityProperty = new DependencyProperty(1.0);
        static readonly DependencyProperty ProgressIndicatorProperty = new DependencyProperty(null);
        public static bool GetIsVisible(DependencyObject element) => (bool)element.GetValue(IsVisibleProperty);
        public static void SetIsVisible(DependencyObject element, bool isVisible) => element.SetValue(IsVisibleProperty, isVisible);
        public static void SetOpacity(DependencyObject element, double opacity) => element.SetValue(OpacityProperty, opacity);
        public static ProgressIndicator GetProgressIndicator(DependencyObject element) => (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator) => element.SetValue(ProgressIndicatorProperty, progressIndicator);
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        /// <summary>
        /// The icon's URI is dropped here, unlike the phone's ApplicationBarIconButton, which keeps
        /// it in its IconUri property.
        /// </summary>
        public ApplicationBarIconButton(Uri iconUri) { }
    }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public IList Buttons { get; } = new ArrayList();
        public IList MenuItems { get; } = new ArrayList();
    }
}

namespace Microsoft.Phone.Info
{
    using System;

    public static class DeviceStatus
    {
        /// <summary>
        /// A fixed 150 MB in this stub, whereas the phone reports a limit that depends on the
        /// device.
        /// </summary>
        public static long ApplicationMemoryUsageLimit => 150L * 1024 * 1024;
        /// <summary>
        /// Only the managed heap's size is counted here, unlike the phone, which reports the app's
        /// whole memory use.
        /// </summary>
        public static long ApplicationCurrentMemoryUsage => GC.GetTotalMemory(false);
    }
}
