/*
 * Wraps the current user's isolated storage for this application. Generic objects are written and
 * read as XML through XmlSerializer, and directories and files are created, deleted or checked
 * for. Each call opens its own store, so no state is shared between calls. Saving with
 * FileMode.Create overwrites an existing file, while reading needs the file to exist, which
 * FileExists can check first.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml;
using System.Xml.Serialization;

namespace CalculatorLibrary
{
    public class FileMethods
    {
        /// <summary>
        /// Indented XML keeps the saved file readable. FileMode.Create truncates any existing file
        /// at path. The nested writer is disposed before the stream, so its buffered output is
        /// flushed into the file.
        /// </summary>
        public static void SaveToIsolatedStorage<T>(T obj, string path)
        {
            var xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            using (var isolator = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = isolator.OpenFile(path, FileMode.Create))
            {
                var save = new XmlSerializer(typeof(T));
                using (var writer = XmlWriter.Create(stream, xmlSettings))
                {
                    save.Serialize(writer, obj);
                }
            }
        }

        /// <summary>
        /// FileMode.Open throws if path does not exist, and deserialization errors pass to the
        /// caller.
        /// </summary>
        public static T ReadFromIsolatedStorage<T>(string path)
        {
            using (var isolator = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = isolator.OpenFile(path, FileMode.Open))
            {
                var read = new XmlSerializer(typeof(T));
                return (T)read.Deserialize(stream);
            }
        }

        /// <summary>
        /// FileNotFoundExceptions and DirectoryNotFoundExceptions have a chance of being on thrown method to create files and folders.
        /// To prevent this, it just tests if the folder exists before creation.
        /// </summary>
        /// <param name="dir"></param>
        public static void CreateDirectory(string dir)
        {
            try
            {
                var fileStorage = IsolatedStorageFile.GetUserStoreForApplication();
                // A null or empty name does nothing. Any exception from opening the store or
                // creating the directory is swallowed, so callers get no sign of failure.
                if (!string.IsNullOrEmpty(dir) && !fileStorage.DirectoryExists(dir))
                {
                    fileStorage.CreateDirectory(dir);
                }
            }
            catch
            {
            }
        }
        public static void DeleteFile(string path)
        {
            try
            {
                using (var fileStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing file is a no-op, and any exception during deletion is swallowed.
                    if (fileStorage.FileExists(path))
                    {
                        fileStorage.DeleteFile(path);
                    }
                }
            }
            catch
            {
            }
        }

        public static bool FileExists(string path)
        {
            using (var fileStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return fileStorage.FileExists(path);
            }
        }
    }
}
