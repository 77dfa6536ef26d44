/*
 * Bindable model for a UI tile. Message, WideMessage, Opacity and IsEnabled raise PropertyChanged
 * only when the new value differs from the stored one, so repeated equal assignments cause no UI
 * refresh. Name and Notification are plain auto-properties that raise nothing, so a binding to
 * them, or to the derived DisplayNotification, does not update after the first read.
 */
using System;
using System.ComponentModel;

namespace CalculatorLibrary
{
    public class TileItem : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public string Notification { get; set; }

        public bool DisplayNotification
        {
            // Null or empty gives false; any other text, even a single space, gives true.
            get { return !String.IsNullOrEmpty(this.Notification); }
        }

        string message;
        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                if (value != this.message)
                {
                    this.message = value;
                    this.NotifyPropertyChanged("Message");
                }
            }
        }

        string wideMessage;
        public string WideMessage
        {
            get
            {
                return this.wideMessage;
            }

            set
            {
                if (value != this.wideMessage)
                {
                    this.wideMessage = value;
                    this.NotifyPropertyChanged("WideMessage");
                }
            }
        }

        /// <summary>
        /// Tiles start fully opaque and enabled unless a caller changes these values.
        /// </summary>
        double opacity = 1.0;
        public double Opacity
        {
            get
            {
                return this.opacity;
            }

            set
            {
                // Uses an exact double comparison, so any different value raises the event,
                // however small the change.
                if (value != this.opacity)
                {
                    this.opacity = value;
                    this.NotifyPropertyChanged("Opacity");
                }
            }
        }

        bool isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                if (value != this.isEnabled)
                {
                    this.isEnabled = value;
                    this.NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips raising the event when nothing has subscribed. The name passed in
        /// must match the property name exactly, or bound controls will not refresh.
        /// </summary>
        void NotifyPropertyChanged(string info)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
