// Stand-in for Silverlight's XAML reader behind Application.LoadComponent: builds a page's elements
// from its XAML (a resource of the app's assembly), sets the properties it has, hooks the events
// named in it to the page's handlers, registers x:Name for FindName, resolves {StaticResource} and
// keeps {Binding}. An element type, handler or resource that doesn't exist makes the page fail.
namespace System.Windows
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Imaging" };

        /// <summary>The phone theme's resources that the pages use.</summary>
        static readonly Dictionary<string, object> Theme = new Dictionary<string, object>
        {
            ["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP"),
            ["PhoneFontSizeSmall"] = 18.667,
            ["PhoneFontSizeNormal"] = 20.0,
            ["PhoneFontSizeLarge"] = 32.0,
            ["PhoneForegroundBrush"] = new SolidColorBrush("White"),
            ["PhoneTextNormalStyle"] = new Style(),
            ["PhoneTextTitle1Style"] = new Style(),
        };

        internal static void Load(object component, Uri uri)
        {
            string name = uri.OriginalString.Substring(uri.OriginalString.IndexOf(";component/", StringComparison.Ordinal) + 11);
            using var xaml = component.GetType().Assembly.GetManifestResourceStream(name) ?? throw new IOException("No XAML resource " + name);
            Fill(component, XDocument.Load(xaml).Root, component);
        }

        internal static object Create(XElement element, object component)
        {
            object created = Activator.CreateInstance(FindType(element.Name));
            Fill(created, element, component);
            return created;
        }

        static Type FindType(XName name)
        {
            var candidates = name.NamespaceName == Presentation
                ? PresentationNamespaces.Select(ns => ns + "." + name.LocalName)
                : new[] { name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName };
            var assemblies = new[] { typeof(XamlLoader).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
            return candidates.SelectMany(c => assemblies.Select(a => a.GetType(c))).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Unknown element type " + name.LocalName);
        }

        static void Fill(object target, XElement element, object component)
        {
            foreach (var attribute in element.Attributes())
            {
                if (attribute.Name == X + "Name" || attribute.Name == X + "Key")
                {
                    // An x:Key entry lands in the page's names too, so FindName also finds
                    // resources, which Silverlight's FindName does not.
                    if (component is FrameworkElement page) page.Names[attribute.Value] = target;
                    if (target is FrameworkElement named && attribute.Name == X + "Name") named.Name = attribute.Value;
                }
                else if (!attribute.IsNamespaceDeclaration && attribute.Name.Namespace == XNamespace.None)
                {
                    SetMember(target, attribute.Name.LocalName, attribute.Value, component);
                }
            }
            if (target is FrameworkTemplate template)
            {
                template.Xaml = element.Elements().FirstOrDefault();
                template.Component = component;
                return;
            }
            foreach (var child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0) SetPropertyElement(target, child, child.Name.LocalName.Substring(dot + 1), component);
                else AddContent(target, Create(child, component));
            }
        }

        static void SetMember(object target, string name, string text, object component)
        {
            var type = target.GetType();
            var eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                var handler = component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException("No handler " + text + " for " + name);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, handler));
                return;
            }
            string[] markup = text.StartsWith("{") ? text.Trim('{', '}').Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries) : null;
            object value = text;
            // Only StaticResource and Binding are read; any other markup extension, such as
            // {x:Null}, stays its literal text.
            if (markup?[0] == "StaticResource") value = FindResource(component, markup[1]);
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                // An attached property: set where its owner has a setter for it, else passed over.
                var owner = PresentationNamespaces.Select(ns => typeof(XamlLoader).Assembly.GetType(ns + "." + name.Substring(0, dot))).FirstOrDefault(t => t != null);
                var setter = owner?.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public);
                setter?.Invoke(null, new[] { target, ConvertValue(value, setter.GetParameters()[1].ParameterType) });
                return;
            }
            var property = type.GetProperty(name);
            // A property that doesn't exist or can't be written is skipped without error, whereas
            // Silverlight's XAML parser throws.
            if (property == null || !property.CanWrite) return;
            // The text after Binding is taken whole as one property name of the data context.
            // Path=, Converter=, Mode= and dotted paths, which Silverlight reads, are not parsed.
            if (markup?[0] == "Binding") ((FrameworkElement)target).Bindings.Add((property, markup.ElementAtOrDefault(1)));
            else property.SetValue(target, ConvertValue(value, property.PropertyType));
        }

        static void SetPropertyElement(object target, XElement element, string name, object component)
        {
            var property = target.GetType().GetProperty(name);
            if (property == null)
            {
                // An attached property (GestureService.GestureListener), else one that is passed over.
                var owner = FindType(XName.Get(element.Name.LocalName.Split('.')[0], element.Name.NamespaceName));
                var values = element.Elements().Select(e => Create(e, component)).ToList();
                owner.GetMethod("Set" + name, BindingFlags.Static | BindingFlags.Public)?.Invoke(null, new[] { target, values.FirstOrDefault() });
            }
            else if (property.GetValue(target) is ResourceDictionary resources)
            {
                foreach (var e in element.Elements())
                    resources[(string)e.Attribute(X + "Key") ?? (string)e.Attribute(X + "Name")] = Create(e, component);
            }
            else if (!property.CanWrite && property.GetValue(target) is IList list)
            {
                foreach (var e in element.Elements()) list.Add(Create(e, component));
            }
            else
            {
                property.SetValue(target, Create(element.Elements().Single(), component));
            }
        }

        static void AddContent(object target, object child)
        {
            switch (target)
            {
                case Controls.Panel panel: panel.Children.Add((UIElement)child); break;
                case Controls.ItemsControl items: items.Items.Add(child); break;
                case Controls.ContentControl content: content.Content = child; break;
                default: throw new InvalidOperationException(target.GetType().Name + " takes no content");
            }
        }

        static object FindResource(object component, string key)
        {
            // Looks in the page's own Resources, then the application's, then the fixed theme
            // table. Resources of the elements in between are not searched, unlike Silverlight.
            // The theme's styles are empty, so an element given one keeps its defaults, where
            // Silverlight's theme sets font, size and colour.
            foreach (var resources in new IDictionary[] { (component as FrameworkElement)?.Resources, Application.Current?.Resources, Theme })
                if (resources != null && resources.Contains(key)) return resources[key];
            throw new InvalidOperationException("No resource " + key);
        }

        static object ConvertValue(object value, Type type)
        {
            if (!(value is string text) || type.IsInstanceOfType(value)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(double)) return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Thickness))
            {
                var v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0], v[0], v[0], v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (typeof(ImageSource).IsAssignableFrom(type)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(Brush)) return new SolidColorBrush(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
