// Stand-in for the phone's IsolatedStorageSettings: the app's settings, kept in a file of its isolated store.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings.xml";
        static IsolatedStorageSettings current;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>One entry of the file; the serializer records each value's type.</summary>
        public class Entry
        {
            public string Key;
            public object Value;
        }

        /// <summary>Read from the store the first time the running app asks.</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return current ?? (current = new IsolatedStorageSettings()); }
        }

        /// <summary>The next launch reads the settings afresh, as a new process does.</summary>
        internal static void Forget()
        {
            current = null;
        }

        IsolatedStorageSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return;
                using (var stream = store.OpenFile(FileName, FileMode.Open))
                    foreach (var entry in (List<Entry>)Serializer.Deserialize(stream))
                        values[entry.Key] = entry.Value;
            }
        }

        static XmlSerializer Serializer
        {
            get { return new XmlSerializer(typeof(List<Entry>), new[] { typeof(DateTime) }); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(FileName, FileMode.Create))
                Serializer.Serialize(stream, values.Select(pair => new Entry { Key = pair.Key, Value = pair.Value }).ToList());
        }
    }
}
