// Stand-in for the phone's IsolatedStorageSettings: the app's settings, read from isolated storage
// at the first use after the app starts and written back when the app closes (or on Save).
namespace System.IO.IsolatedStorage
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Linq;

    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        public object this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }

        public bool Contains(string key) => values.ContainsKey(key);
        public void Add(string key, object value) => values.Add(key, value);
        public bool Remove(string key) => values.Remove(key);

        /// <summary>Each value is kept with its type, serialized by a DataContractSerializer.</summary>
        public void Save()
        {
            var root = new XElement("settings", values.Select(pair =>
            {
                var value = new XElement("value");
                using (var writer = value.CreateWriter())
                    new DataContractSerializer(pair.Value.GetType()).WriteObject(writer, pair.Value);
                return new XElement("entry", new XAttribute("key", pair.Key), new XAttribute("type", pair.Value.GetType().AssemblyQualifiedName), value.Elements());
            }));
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var stream = store.CreateFile(FileName);
            root.Save(stream);
        }

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return settings;
            using var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read);
            foreach (var entry in XElement.Load(stream).Elements("entry"))
            {
                var serializer = new DataContractSerializer(Type.GetType((string)entry.Attribute("type"), true));
                using XmlReader reader = entry.Elements().First().CreateReader();
                settings.values[(string)entry.Attribute("key")] = serializer.ReadObject(reader);
            }
            return settings;
        }

        /// <summary>The app closes: its settings are written, and the next start reads them again.</summary>
        internal static void Close()
        {
            applicationSettings?.Save();
            applicationSettings = null;
        }
    }
}
