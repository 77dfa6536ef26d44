/*
 * Base class for history entries that carries a display opacity and raises PropertyChanged when it
 * changes. Opacity starts at 1. The setter stores any value without clamping and notifies only on
 * an actual change. Event handlers live in a single delegate field that a compare-and-swap loop
 * updates, so concurrent subscriptions do not overwrite each other.
 */
using System.ComponentModel;

namespace CalculatorLibrary
{
    public class ObservableOpacityItem : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler _PropertyChanged;
        /// <summary>
        /// Starts at 1, so a new item is fully opaque until set otherwise.
        /// </summary>
        private double opacity = 1;

        public ObservableOpacityItem()
        {
        }
        /// <summary>
        /// Indicates how transparent the item is.
        /// The history item is transparent if the opacity is 0, and is opaque if opacity is 1
        /// </summary>
        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                if (value != opacity)
                {
                    opacity = value;
                    NotifyPropertyChanged("Opacity");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = _PropertyChanged;
                PropertyChangedEventHandler oldHandler;
                // Retries until CompareExchange confirms the field still held oldHandler at the
                // moment newHandler was written.
                do
                {
                    oldHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Combine(oldHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _PropertyChanged, newHandler, oldHandler);
                } while (handler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler handler = _PropertyChanged;
                PropertyChangedEventHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    // Delegate.Remove returns null once the last handler is gone, which leaves the
                    // field empty.
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Remove(oldHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _PropertyChanged, newHandler, oldHandler);
                } while (handler != oldHandler);
            }
        }
        private void NotifyPropertyChanged(string info)
        {
            // Nothing is raised when no handler is attached.
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
