using System.Collections.Generic;

namespace CurrencyLibrary
{
    /// <summary>
    /// A dictionary in a form XmlSerializer can write and read back (it cannot handle Dictionary or
    /// KeyValuePair): a list of key and value pairs. The app and the background agent both write the
    /// rates file through it, so they share this one type.
    /// </summary>
    public class DictionaryProxy<K, V>
    {
        public DictionaryProxy()
        {
            Entries = new List<DictionaryProxyEntry<K, V>>();
        }

        public DictionaryProxy(Dictionary<K, V> dictionary)
            : this()
        {
            foreach (KeyValuePair<K, V> pair in dictionary)
                Entries.Add(new DictionaryProxyEntry<K, V> { Key = pair.Key, Value = pair.Value });
        }

        public List<DictionaryProxyEntry<K, V>> Entries { get; set; }

        /// <summary>
        /// A new dictionary each call; a key stored twice throws, as Dictionary.Add does.
        /// </summary>
        public Dictionary<K, V> ToDictionary()
        {
            Dictionary<K, V> dictionary = new Dictionary<K, V>();
            foreach (DictionaryProxyEntry<K, V> entry in Entries)
                dictionary.Add(entry.Key, entry.Value);
            return dictionary;
        }
    }

    public class DictionaryProxyEntry<K, V>
    {
        public K Key { get; set; }
        public V Value { get; set; }
    }
}
