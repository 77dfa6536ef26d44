/*
 * Holds one function's text and the font size to display it with. It raises PropertyChanged when
 * either value actually changes, so bound views update. Handlers are added and removed through a
 * lock-free compare-and-swap loop on one delegate field, and notifications read that same field.
 */
using System.ComponentModel;

namespace CalculatorLibrary
{
    public class FunctionViewModelItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for the event. Each add or remove replaces it as a whole rather than
        /// changing it in place.
        /// </summary>
        private PropertyChangedEventHandler _PropertyChanged;
        private string function;
        private double fontSize;
        public FunctionViewModelItem(string _function, double _fontSize)
        {
            Function = _function;
            FontSize = _fontSize;
        }
        public FunctionViewModelItem() { }
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = _PropertyChanged;
                PropertyChangedEventHandler oldHandler;
                // Builds a new delegate from the last value seen and swaps it in only if the field
                // still holds that value. If another thread changed the field first,
                // CompareExchange returns the newer value and the loop retries with it.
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
        public string Function
        {
            get
            {
                return function;
            }
            set
            {
                // Assigning an equal string raises no notification.
                if (value != function)
                {
                    function = value;
                    NotifyPropertyChanged("Function");
                }
            }
        }
        public double FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                // NaN never equals itself, so assigning NaN raises a notification every time, even
                // when the value is already NaN.
                if (value != fontSize)
                {
                    fontSize = value;
                    NotifyPropertyChanged("FontSize");
                }
            }
        }
    }
}
