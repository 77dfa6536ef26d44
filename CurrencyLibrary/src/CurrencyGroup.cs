/*
 * Sorts currency items into one bucket for each character of alphabetKeys. The buckets keep that
 * character order, so a list bound to the outer collection shows every bucket, even an empty one.
 * Each item goes into the bucket whose Key equals the result of CurrencyItem.GetCountryKey.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

namespace CurrencyLibrary
{
    public class CurrencyGroup : Collection<CurrencyItem>
    {
        public CurrencyGroup(string category)
        {
            this.Key = category;
        }

        public string Key { get; set; }
        
        /// <summary>
        /// Every alphabet character gets a group, so views use this to tell empty buckets from
        /// filled ones.
        /// </summary>
        public bool HasItems
        {
            get { return this.Count > 0; }
        }
    }

    public class CurrenciesByFirstLetter : List<CurrencyGroup>
    {
        private static readonly string alphabetKeys = CurrencyResources.alphabetKeys;

        public CurrenciesByFirstLetter(List<CurrencyItem> currencyList)
        {
            // The dictionary finds a group by its key, while this list keeps the groups in
            // alphabet order.
            Dictionary<string, CurrencyGroup> groupes = new Dictionary<string, CurrencyGroup>();
            foreach (char ch in alphabetKeys)
            {
                CurrencyGroup group = new CurrencyGroup(ch.ToString());
                this.Add(group);
                groupes[ch.ToString()] = group;
            }

            foreach (CurrencyItem currencyItem in currencyList)
            {
                // The dictionary indexer throws KeyNotFoundException when the returned key is not
                // one of the alphabetKeys characters.
                groupes[CurrencyItem.GetCountryKey(currencyItem)].Add(currencyItem);
            }
        }
    }
}
