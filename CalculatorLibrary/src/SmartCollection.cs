using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CalculatorLibrary
{
    /// <summary>
    /// Sorts in place, or refills with AddRange, then raises a single Reset rather than one event per
    /// moved or added item, so bound lists redraw once.
    /// </summary>
    public class SmartCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Appends every item, then raises one Reset (with the Count and indexer changes).
        /// </summary>
        public void AddRange(IEnumerable<T> range)
        {
            foreach (T item in range)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Sorts the items of the collection in ascending order according to the default comparer.
        /// </summary>
        public void Sort()
        {
            Sort(0, Count, null);
        }

        /// <summary>
        /// Sorts the items of the collection in ascending order according to a specified comparer.
        /// </summary>
        /// <param name="comparer"> The implementation to use when comparing elements, or null to use the default comparer for the type of element.</param>
        public void Sort(IComparer<T> comparer)
        {
            Sort(0, Count, comparer);
        }

        /// <summary>
        /// Sorts the elements in a range of elements in IList{T} using the specified comparer.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range to sort.</param>
        /// <param name="count">The length of the range to sort.</param>
        /// <param name="comparer">The implementation to use when comparing elements, or null to use the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default.</param>
        public void Sort(int index, int count, IComparer<T> comparer)
        {
            (Items as List<T>).Sort(index, count, comparer);
            // Sorting the inner list raises no events of its own. Without this Reset, bound views
            // keep showing the old order. A bad index or count throws before this line, and then
            // no event is raised.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
