/*
 * Describes one measurement unit: its codes and symbol, a Value and Offset relating it to the unit
 * named by SIunit, and the Group code it belongs to. ConversionToDefault formats that relation as
 * text, while Conversion is a settable string that notifies data-bound listeners through
 * INotifyPropertyChanged.
 */
using System;

namespace CalculatorLibrary
{
    public class UnitItem : System.ComponentModel.INotifyPropertyChanged
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Symbol { get; set; }
        public string SIunit { get; set; }
        public double Value { get; set; }
        public double Offset { get; set; }
        public string Group { get; set; }

        public UnitItem(string code, string name, string symbol, string siunit, double value, double offset, string group)
        {
            this.Code = code;
            this.Name = name;
            this.Symbol = symbol;
            this.SIunit = siunit;
            this.Value = value;
            this.Offset = offset;
            this.Group = group;
        }

        public UnitItem()
        {
        }

        public string ConversionToDefault
        {
            get
            {
                // Puts no spaces around symbols and uses current-culture ToString; e.g. Symbol
                // "km", Value 1000, Offset 0, SIunit "m" gives "1km = 1000m".
                return "1" + this.Symbol + " = " +
                    (this.Value + this.Offset).ToString() + this.SIunit;
            }
        }

        private string conversion;
        public string Conversion
        {
            get
            {
                return this.conversion;
            }
            set
            {
                // Only a changed value raises the event, and Conversion is the only property here
                // that notifies; setting any other property raises no event.
                if (value != conversion)
                {
                    this.conversion = value;
                    NotifyPropertyChanged("Conversion");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // PropertyChanged is null while nothing is subscribed, so invoking it then would
            // throw.
            if (PropertyChanged != null)
            {
                PropertyChanged
                  (this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }
}
