// The stand-in phone: it starts the app (App, then the manifest's start page), runs the UI thread,
// and takes the user's touches and keys as lines typed on standard input (or from a test, by Do).
// It prints navigations and message boxes as they happen. Commands: show, tap NAME [X Y],
// select NAME INDEX, drag NAME DX, appbar TEXT, key half|full|release|back, rotate ORIENTATION,
// scene FILE|none, files, ok, cancel, wait SECONDS, quit.
namespace PhoneStandIn
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using Microsoft.Devices;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Xna.Framework.Media;

    /// <summary>
    /// Runs an app the way a phone user would drive it. Start builds the app on its own UI thread,
    /// reads the title and start page from the manifest and navigates there. Do then runs each
    /// typed command: page commands go through Command to the UI thread, and Do waits in WaitIdle
    /// until the UI thread, the device events and the thread pool all settle before it returns what
    /// was printed meanwhile. Print writes each line to the output and to a shared log under one
    /// lock, so Do can return only the new text. ShowMessage blocks its caller until an ok or
    /// cancel command arrives from another thread. Close and Crash both print a last line and stop
    /// the dispatcher, and when exitOnClose is set they also end the process, with exit code 0 or
    /// 1.
    /// </summary>
    public sealed class Phone
    {
        readonly TextWriter output;
        readonly bool exitOnClose;
        readonly StringBuilder log = new StringBuilder();
        readonly BlockingCollection<MessageBoxResult> answers = new BlockingCollection<MessageBoxResult>();
        readonly Dispatcher dispatcher = new Dispatcher();
        readonly Thread uiThread;
        PhoneApplicationFrame frame;
        int openMessages;
        /// <summary>Device events (the camera's) that are still to come.</summary>
        internal static int DeviceWork;

        Phone(TextWriter output, bool exitOnClose)
        {
            this.output = output;
            this.exitOnClose = exitOnClose;
            uiThread = new Thread(dispatcher.Run) { IsBackground = true, Name = "UI" };
        }

        public static Phone Current { get; private set; }
        public bool Closed { get; private set; }
        public string Log { get { lock (log) return log.ToString(); } }

        /// <summary>The start command: the phone reads the user's commands until quit or the end of input.</summary>
        public static void Main(Func<Application> createApp)
        {
            var phone = Start(createApp, Console.Out, true);
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null) phone.Do(line);
            phone.Close();
            Environment.Exit(0);
        }

        public static Phone Start(Func<Application> createApp, TextWriter output, bool exitOnClose = false)
        {
            var phone = Current = new Phone(output, exitOnClose);
            Scene.Reset();
            Deployment.Current.Dispatcher = phone.dispatcher;
            phone.uiThread.Start();
            phone.dispatcher.BeginInvoke(() =>
            {
                var app = createApp();
                phone.frame = (PhoneApplicationFrame)app.RootVisual;
                using var manifest = app.GetType().Assembly.GetManifestResourceStream("Properties/WMAppManifest.xml");
                var elements = XDocument.Load(manifest).Descendants().ToList();
                phone.Print("started " + (string)elements.First(e => e.Name.LocalName == "App").Attribute("Title"));
                string start = (string)elements.First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
                phone.frame.Navigate(new Uri("/" + start, UriKind.Relative));
            });
            phone.WaitIdle();
            return phone;
        }

        /// <summary>Runs one command as the user gives it and returns what the phone printed meanwhile.</summary>
        public string Do(string command)
        {
            int start;
            lock (log) start = log.Length;
            string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null: break;
                    case "ok":
                    case "cancel":
                        if (Volatile.Read(ref openMessages) == 0) Print("no message box is open");
                        else answers.Add(words[0] == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel);
                        break;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture))); break;
                    case "quit": Close(); break;
                    case "scene":
                        if (words[1] == "none") Scene.Reset();
                        else Scene.Load(command.Trim().Substring(6));
                        break;
                    case "files": Files(); break;
                    default:
                        dispatcher.BeginInvoke(() =>
                        {
                            Action act;
                            try { act = Command(words); }
                            catch (Exception e) { Print("error: " + e.Message); return; }
                            act();
                        });
                        break;
                }
            }
            catch (Exception e)
            {
                Print("error: " + e.Message);
            }
            WaitIdle();
            lock (log) return log.ToString(start, log.Length - start);
        }

        /// <summary>The commands that act on the page, on the UI thread.</summary>
        Action Command(string[] words)
        {
            var page = (PhoneApplicationPage)frame.Content;
            switch (words[0])
            {
                case "show": return () => Print(Show(page));
                case "tap":
                    var tapped = Find(page, words[1]);
                    var point = words.Length > 3 ? new Point(double.Parse(words[2], CultureInfo.InvariantCulture), double.Parse(words[3], CultureInfo.InvariantCulture)) : new Point();
                    return () => Tap(tapped, point);
                case "select":
                    var list = (Selector)Find(page, words[1]);
                    int index = int.Parse(words[2]);
                    if (index < -1 || index >= list.View.Count) throw new ArgumentException("no item " + index + " in " + words[1]);
                    return () => list.SelectedIndex = index;
                case "drag":
                    var dragged = Find(page, words[1]);
                    double change = double.Parse(words[2], CultureInfo.InvariantCulture);
                    return () => GestureService.GetGestureListener(dragged).Drag(dragged, change);
                case "appbar":
                    string text = string.Join(" ", words.Skip(1));
                    var bar = page.ApplicationBar;
                    var item = bar != null && bar.IsVisible ? bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(i => i.Text == text) : null;
                    return (item ?? throw new ArgumentException("no app bar item " + text)).OnClick;
                case "key":
                    if (words[1] == "back") return frame.BackKey;
                    if (!new[] { "half", "full", "release" }.Contains(words[1])) throw new ArgumentException("key half | full | release | back");
                    return () => CameraButtons.Press(words[1]);
                case "rotate":
                    var orientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), words[1]);
                    return () => page.OrientationChanged(new OrientationChangedEventArgs(orientation));
                default: throw new ArgumentException("unknown command " + words[0]);
            }
        }

        /// <summary>A button (or an element in one) is clicked; an element in a list item selects that
        /// item; any other element gets a Tap, which rises through its parents.</summary>
        /// <summary>The gesture listeners of the element and of its parents see the tap begin and end.</summary>
        static void Tap(UIElement element, Point point)
        {
            var path = new List<UIElement>();
            for (var e = element; e != null; e = (e as FrameworkElement)?.Parent as UIElement) path.Add(e);
            var listeners = path.Where(GestureService.HasGestureListener).ToList();
            listeners.ForEach(e => GestureService.GetGestureListener(e).Begin(e));
            var target = path.FirstOrDefault(e => e is Button || e is ListBoxItem { Parent: Selector });
            if (target is Button button)
            {
                if (button.IsEnabled) button.OnClick();
            }
            else if (target is ListBoxItem item)
            {
                var list = (Selector)item.Parent;
                list.SelectedIndex = list.Items.IndexOf(item);
            }
            else
            {
                var args = new System.Windows.Input.GestureEventArgs(point);
                path.ForEach(e => e.RaiseTap(args));
            }
            listeners.ForEach(e => GestureService.GetGestureListener(e).Complete(e));
        }

        static IEnumerable<UIElement> Walk(UIElement element)
        {
            if (element == null || element.Visibility == Visibility.Collapsed) yield break;
            yield return element;
            foreach (var child in ((FrameworkElement)element).LogicalChildren.SelectMany(Walk)) yield return child;
        }

        static UIElement Find(PhoneApplicationPage page, string name) =>
            Walk(page.Content as UIElement).FirstOrDefault(e => ((FrameworkElement)e).Name == name || (e as Button)?.Content as string == name || (e as TextBlock)?.Text == name)
            ?? throw new ArgumentException("nothing named or showing " + name);

        string Show(PhoneApplicationPage page)
        {
            var text = new StringBuilder("page " + frame.Source.OriginalString + Environment.NewLine);
            Describe(page, page.Content as UIElement, 1, text);
            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
                text.AppendLine("appbar: " + string.Join(" ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => "[" + b.Text + (b.IsEnabled ? "" : " disabled") + "]"))
                    + " menu: " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text)));
            var progress = SystemTray.GetProgressIndicator(page);
            if (SystemTray.GetIsVisible(page) && progress != null && progress.IsVisible) text.AppendLine("tray: " + progress.Text);
            return text.ToString().TrimEnd();
        }

        static void Describe(PhoneApplicationPage page, UIElement element, int depth, StringBuilder text)
        {
            if (element == null || element.Visibility == Visibility.Collapsed) return;
            string detail = Detail(page, element);
            if (detail != null) text.Append(' ', depth++ * 2).AppendLine(detail);
            if (element is ItemsControl items)
            {
                var view = items.View;
                for (int i = 0; i < view.Count; i++)
                {
                    var shown = view[i] as UIElement ?? (items.ItemTemplate?.LoadContent() as FrameworkElement);
                    if (shown is FrameworkElement content && content != view[i]) content.DataContext = view[i];
                    string item = shown == null ? view[i]?.ToString() : string.Join(" ", Walk(shown).Select(e => Detail(page, e)).Where(d => d != null));
                    text.Append(' ', depth * 2).AppendLine("[" + i + "]" + ((items as Selector)?.SelectedIndex == i ? "* " : " ") + item);
                }
                return;
            }
            foreach (var child in ((FrameworkElement)element).LogicalChildren) Describe(page, child, depth, text);
        }

        /// <summary>One element as the user sees it, or null for one with neither a name nor a text.</summary>
        static string Detail(PhoneApplicationPage page, UIElement element)
        {
            var e = (FrameworkElement)element;
            var parts = new List<string> { e.GetType().Name };
            if (!string.IsNullOrEmpty(e.Name)) parts.Add(e.Name);
            switch (e)
            {
                case TextBlock t when t.Text != "": parts.Add("\"" + t.Text + "\""); break;
                case Button b when b.Content is string s: parts.Add("\"" + s + "\""); break;
                case CheckBox c: parts.Add(c.IsChecked == true ? "[x]" : "[ ]"); break;
                case Image i when i.Source != null: parts.Add("source=" + i.Source); break;
                case ListPicker p: parts.Add("header=" + p.Header); break;
            }
            if (parts.Count == 1) return null;
            if (e is Control control && !control.IsEnabled) parts.Add("disabled");
            if (e.Opacity != 1) parts.Add("opacity=" + Number(e.Opacity));
            if (e.IsSet(Canvas.LeftProperty)) parts.Add("left=" + Number((double)e.GetValue(Canvas.LeftProperty)));
            if (e.IsSet(Canvas.TopProperty)) parts.Add("top=" + Number((double)e.GetValue(Canvas.TopProperty)));
            if (!e.Margin.Equals(default(Thickness))) parts.Add("margin=" + e.Margin);
            if (!double.IsNaN(e.Width)) parts.Add("width=" + Number(e.Width));
            if (!double.IsNaN(e.Height)) parts.Add("height=" + Number(e.Height));
            if (e.RenderTransform != null) parts.Add(e.RenderTransform.ToString());
            if (e is Panel { Background: { RelativeTransform: { } relative } brush })
                parts.Add("background=" + (page.Names.FirstOrDefault(n => n.Value == brush).Key ?? brush.GetType().Name) + " " + relative);
            return string.Join(" ", parts);
        }

        void Files()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Print("isolated storage: " + string.Join(" ", store.GetFileNames().OrderBy(n => n, StringComparer.Ordinal)));
            string folder = PictureLibrary.Folder;
            Print("picture library (" + folder + "): " + (Directory.Exists(folder) ? string.Join(" ", Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal)) : ""));
        }

        internal MessageBoxResult ShowMessage(string text, bool canCancel)
        {
            Interlocked.Increment(ref openMessages);
            Print("message: " + text + (canCancel ? "  [ok | cancel]" : "  [ok]"));
            var answer = answers.Take();
            Interlocked.Decrement(ref openMessages);
            return answer;
        }

        /// <summary>Waits until the UI thread, the devices and the thread pool have nothing left to do, or a
        /// message box waits for its answer.</summary>
        void WaitIdle()
        {
            for (int calm = 0; calm < 3;)
            {
                Thread.Sleep(10);
                calm = Closed || Volatile.Read(ref openMessages) > 0 || dispatcher.Idle && Volatile.Read(ref DeviceWork) == 0 && ThreadPool.PendingWorkItemCount == 0 ? calm + 1 : 0;
            }
        }

        /// <summary>Closes the app: the page is left, the settings are written, the UI thread ends.</summary>
        public void Close()
        {
            if (Thread.CurrentThread != uiThread)
            {
                if (Volatile.Read(ref openMessages) > 0) answers.Add(MessageBoxResult.None);
                dispatcher.BeginInvoke(Close);
                for (int i = 0; i < 500 && !Closed; i++) Thread.Sleep(10);
                return;
            }
            if (Closed) return;
            Closed = true;
            try
            {
                frame?.Leave(null, NavigationMode.Back);
                IsolatedStorageSettings.Close();
            }
            finally
            {
                End("app closed", 0);
            }
        }

        /// <summary>An exception that the app leaves unhandled ends it, as on the phone.</summary>
        internal static void Crash(Exception e)
        {
            var phone = Current;
            if (phone == null) return;
            phone.Print("unhandled exception: " + e);
            if (phone.Closed) return;
            phone.Closed = true;
            phone.End("the app ends", 1);
        }

        void End(string message, int exitCode)
        {
            Print(message);
            dispatcher.Stop();
            if (exitOnClose) Environment.Exit(exitCode);
        }

        internal void Print(string text)
        {
            lock (log)
            {
                log.AppendLine(text);
                output.WriteLine(text);
                output.Flush();
            }
        }

        internal static string Number(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
