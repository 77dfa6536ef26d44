/*
 * Persists objects as XML files in the application's isolated storage and reads them back, using
 * an XmlSerializer for the type argument T. The agent uses these helpers for rates, timestamps,
 * tile choices and status flags. A missing file or mismatched content throws, so callers catch
 * exceptions to fall back to defaults.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml;
using System.Xml.Serialization;

namespace ScheduledTaskAgent1
{
    class FileMethods
    {
        public static void SaveToIsolatedStorage<T>(T obj, String path)
        {
            var ws = new XmlWriterSettings() { Indent = true };
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file, so each save replaces the previous
                // contents entirely.
                using (var stream = iso.OpenFile(path, FileMode.Create))
                {
                    var x = new XmlSerializer(typeof(T));
                    using (var writer = XmlWriter.Create(stream, ws))
                        x.Serialize(writer, obj);
                }
            }
        }
        public static T ReadFromIsolatedStorage<T>(string path)
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Open throws when the file does not exist, which is how callers detect
                // "nothing saved yet".
                using (var stream = iso.OpenFile(path, FileMode.Open))
                {
                    var x = new XmlSerializer(typeof(T));
                    return ((T)x.Deserialize(stream));
                }
            }
        }
    }
}
