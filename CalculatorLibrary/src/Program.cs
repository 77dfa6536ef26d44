/*
 * Holds the pieces the calculators share: memory entries, number-formatting helpers and stored
 * settings. DoubleMemory, IntMemory and UIntMemory each keep a number with its display text and
 * two opacities, raise PropertyChanged when a display property changes, and sort by the number.
 * Methods.NumberToString turns a double into invariant text in the mode named by a DisplayMode
 * string, and SetDigitGrouping takes such text and swaps in a culture's decimal and group
 * separators. Settings wraps the application-wide isolated storage dictionary, and each subclass
 * exposes typed properties under its own key prefix, saving on every set.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace CalculatorLibrary
{
    /// <summary>
    /// A memory entry whose Value is the number that CompareTo orders by and whose String is the
    /// text shown for it.
    /// </summary>
    public class DoubleMemory : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// Backing delegate for PropertyChanged. It is null while no handler is attached, which
        /// NotifyPropertyChanged tests for.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;
        private string _string;
        /// <summary>
        /// Because the field is protected, a subclass can change the number without going through
        /// Value; neither path raises PropertyChanged.
        /// </summary>
        protected double _value;
        private double opacity = 1;
        private double buttonOpacity = 1;

        /// <summary>
        /// Setting String here raises PropertyChanged, but a new object has no handlers yet, so
        /// nothing is invoked.
        /// </summary>
        public DoubleMemory(double value, string _string)
        {
            this.Value = value;
            this.String = _string;
        }

        public DoubleMemory()
        { }

        /// <summary>
        /// Orders entries by numeric value, so sorting a list of entries sorts it by number. A null
        /// argument returns 1, which places null before every entry, and an argument of any other
        /// type throws ArgumentException.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj == null)
                return 1;

            DoubleMemory other = obj as DoubleMemory;
            if (other != null)
                return this._value.CompareTo(other._value);
            else
                throw new ArgumentException("Object is not of type Memory");
        }

        /// <summary>
        /// Add and remove swap the delegate without a lock. Each pass combines or removes the
        /// handler on a snapshot, and CompareExchange stores the result only if the field still
        /// holds that snapshot. If another thread changed the field meanwhile, the returned value
        /// differs and the pass repeats with the newer delegate.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler exchange;
                do
                {
                    exchange = handler;
                    var combined = (PropertyChangedEventHandler)Delegate.Combine(exchange, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, exchange);
                } while (handler != exchange);
            }
            remove
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler exchange;
                do
                {
                    exchange = handler;
                    var combined = (PropertyChangedEventHandler)Delegate.Remove(exchange, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, exchange);
                } while (handler != exchange);
            }
        }

        /// <summary>
        /// With no handlers nothing is raised; otherwise every handler receives this object and the
        /// property name.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Setting Value raises no PropertyChanged, so the shown text changes only through String,
        /// which must be set separately.
        /// </summary>
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Assigning the text already held raises nothing. The != here compares string content, so
        /// an equal string that is a different object counts as the same.
        /// </summary>
        public string String
        {
            get
            {
                return _string;
            }
            set
            {
                if (value != _string)
                {
                    _string = value;
                    NotifyPropertyChanged("String");
                }
            }
        }

        /// <summary>
        /// Opacity and ButtonOpacity follow the same rule and start at 1. Any double is stored as
        /// given, and NaN compares unequal to itself, so assigning NaN notifies every time.
        /// </summary>
        public double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                if (value != this.opacity)
                {
                    this.opacity = value;
                    NotifyPropertyChanged("Opacity");
                }
            }
        }

        public double ButtonOpacity
        {
            get
            {
                return this.buttonOpacity;
            }
            set
            {
                if (value != this.buttonOpacity)
                {
                    this.buttonOpacity = value;
                    NotifyPropertyChanged("ButtonOpacity");
                }
            }
        }
    }

    /// <summary>
    /// Has the same members and notification rules as DoubleMemory but holds an Int64. CompareTo
    /// accepts only IntMemory, so an IntMemory and a DoubleMemory cannot be compared with each
    /// other.
    /// </summary>
    public class IntMemory : INotifyPropertyChanged, IComparable
    {
        private PropertyChangedEventHandler propertyChanged;
        private string _string;
        protected Int64 _value;
        private double opacity = 1;
        private double buttonOpacity = 1;

        public IntMemory(Int64 value, string _string)
        {
            this.Value = value;
            this.String = _string;
        }

        public IntMemory()
        { }

        public int CompareTo(Object obj)
        {
            if (obj == null)
                return 1;

            IntMemory other = obj as IntMemory;
            if (other != null)
                return this._value.CompareTo(other._value);
            else
                throw new ArgumentException("Object is not of type Memory");
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler exchange;
                do
                {
                    exchange = handler;
                    var combined = (PropertyChangedEventHandler)Delegate.Combine(exchange, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, exchange);
                } while (handler != exchange);
            }
            remove
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler exchange;
                do
                {
                    exchange = handler;
                    var combined = (PropertyChangedEventHandler)Delegate.Remove(exchange, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, exchange);
                } while (handler != exchange);
            }
        }

        private void NotifyPropertyChanged(String info)
        {
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public Int64 Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public string String
        {
            get
            {
                return _string;
            }
            set
            {
                if (value != _string)
                {
                    _string = value;
                    NotifyPropertyChanged("String");
                }
            }
        }

        public double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                if (value != this.opacity)
                {
                    this.opacity = value;
                    NotifyPropertyChanged("Opacity");
                }
            }
        }

        public double ButtonOpacity
        {
            get
            {
                return this.buttonOpacity;
            }
            set
            {
                if (value != this.buttonOpacity)
                {
                    this.buttonOpacity = value;
                    NotifyPropertyChanged("ButtonOpacity");
                }
            }
        }
    }

    /// <summary>
    /// Same as IntMemory but with a UInt64 value, so CompareTo orders by unsigned size:
    /// 18446744073709551615 sorts after 1 instead of being read as -1.
    /// </summary>
    public class UIntMemory : INotifyPropertyChanged, IComparable
    {
        private PropertyChangedEventHandler propertyChanged;
        private string _string;
        protected UInt64 _value;
        private double opacity = 1;
        private double buttonOpacity = 1;

        public UIntMemory(UInt64 value, string _string)
        {
            this.Value = value;
            this.String = _string;
        }

        public UIntMemory()
        { }

        public int CompareTo(Object obj)
        {
            if (obj == null)
                return 1;

            UIntMemory other = obj as UIntMemory;
            if (other != null)
                return this._value.CompareTo(other._value);
            else
                throw new ArgumentException("Object is not of type Memory");
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler exchange;
                do
                {
                    exchange = handler;
                    var combined = (PropertyChangedEventHandler)Delegate.Combine(exchange, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, exchange);
                } while (handler != exchange);
            }
            remove
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler exchange;
                do
                {
                    exchange = handler;
                    var combined = (PropertyChangedEventHandler)Delegate.Remove(exchange, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, exchange);
                } while (handler != exchange);
            }
        }

        private void NotifyPropertyChanged(String info)
        {
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public UInt64 Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public string String
        {
            get
            {
                return _string;
            }
            set
            {
                if (value != _string)
                {
                    _string = value;
                    NotifyPropertyChanged("String");
                }
            }
        }

        public double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                if (value != this.opacity)
                {
                    this.opacity = value;
                    NotifyPropertyChanged("Opacity");
                }
            }
        }

        public double ButtonOpacity
        {
            get
            {
                return this.buttonOpacity;
            }
            set
            {
                if (value != this.buttonOpacity)
                {
                    this.buttonOpacity = value;
                    NotifyPropertyChanged("ButtonOpacity");
                }
            }
        }
    }

    /// <summary>
    /// Helpers that format, parse and fit numbers for display and that query lists, strings and the
    /// visual tree. They keep no state between calls.
    /// </summary>
    public static class Methods
    {
        /// <summary>
        /// Formats num as invariant text with '.' for decimals in the named mode, then shortens any
        /// exponent and can strip trailing fractional zeros. mode must match a case string exactly,
        /// and "Auto" or any other string falls to G14. decPlaces is the count of digits after the
        /// point in the Fixed point, Scientific and Engineering mantissas.
        /// </summary>
        public static string NumberToString(double num, string mode, int decPlaces, bool removeZeros)
        {
            string numString = "";
            // Infinity and NaN skip all formatting and come back as their invariant names, which
            // SetDigitGrouping recognises and leaves untouched.
            if (num != double.PositiveInfinity && num != double.NegativeInfinity && !double.IsNaN(num))
            {
                switch (mode)
                {
                    case "Fixed point":
                        // Values of 1E+15 or more, or below 1E-4, fall back to exponent form, so
                        // fixed output stays short. Zero is below 1E-4, so 0 is printed in E form.
                        // Fixed digits go through decimal, which keeps the 15 significant digits
                        // that the phone printed, not every binary digit of the double.
                        if (Math.Abs(num) >= 1E+15 || Math.Abs(num) < 1E-4)
                        {
                            numString = num.ToString("E" + decPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            numString = ((decimal)num).ToString("F" + decPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "Scientific":
                        // The output is always in exponent form: 12340 with decPlaces 3 gives
                        // "1.234E+004", which the exponent trimming below turns into "1.234E+4".
                        numString = num.ToString("E" + decPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        break;
                    case "Engineering":
                        // The default E format always writes a sign and at least three exponent
                        // digits, so the 4 characters after E are the signed exponent. That
                        // exponent is then cut to a multiple of 3, and the mantissa is rescaled to
                        // match.
                        numString = num.ToString("E", CultureInfo.InvariantCulture);
                        string expString = numString.Substring(numString.IndexOf("E") + 1, 4);
                        int exp = Int32.Parse(expString, CultureInfo.InvariantCulture);
                        // Integer division truncates toward zero. A positive exponent therefore
                        // rounds down, as 4 gives 3, but a negative one rounds up, as -4 gives -3,
                        // and the check below corrects that case.
                        int newPower = exp / 3;
                        newPower = newPower * 3;
                        // The plus sign is added by hand only for powers that are not negative,
                        // because ToString of a negative power already carries its minus sign.
                        if (expString.Contains("-")) expString = "E";
                        else expString = "E+";
                        expString = expString + newPower.ToString(CultureInfo.InvariantCulture);
                        // Example: 0.00012345 has exponent -4, which truncates to -3. Since -3 is
                        // above -4, the power drops to -6 and the mantissa becomes 123.45, so
                        // decPlaces 3 yields "123.450E-6". An exact multiple such as -3 is kept.
                        if (newPower > exp)
                        {
                            newPower -= 3;
                            expString = "E" + newPower.ToString(CultureInfo.InvariantCulture);
                        }
                        // Dividing by 10 to the power parsed from the exponent text leaves a
                        // mantissa of magnitude about 1 to 1000, small enough for the decimal
                        // cast. For 12345 it is 12.345, which gives "12.345E+3" with decPlaces 3.
                        double newNum = num / Double.Parse("1" + expString, CultureInfo.InvariantCulture);
                        numString = ((decimal)newNum).ToString("F" + decPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) + expString;
                        break;
                    default:
                        // "Auto" and any unmatched mode use G14, which gives up to 14 significant
                        // digits and switches to exponent form, with at least two exponent digits,
                        // for very large or very small values, for example "1E-05".
                        numString = num.ToString("G14", CultureInfo.InvariantCulture);
                        break;
                }
                if (numString.Contains("E"))
                {
                    // Removes leading zeros from the exponent while more than one digit remains:
                    // "1.234E+004" becomes "1.234E+4" and "1E-05" becomes "1E-5". The length test
                    // counts E, the sign and one digit, so a lone 0 survives.
                    while (numString.Substring(numString.IndexOf("E") + 2, 1) == "0" && numString.Substring(numString.IndexOf("E")).Length > 3)
                    {
                        numString = numString.Substring(0, numString.IndexOf("E") + 2) + numString.Substring(numString.IndexOf("E") + 3);
                    }
                    // A zero exponent is then dropped. In Fixed point, 0 with decPlaces 3 goes
                    // from "0.000E+000" to "0.000E+0" and ends as "0.000".
                    if (numString.EndsWith("E+0")) numString = numString.Replace("E+0", "");
                }
                // Only the part before E is trimmed, and only when it holds a '.', so the zeros of
                // an integer such as "1200" are kept. "1.500E+3" becomes "1.5E+3", and "12.000"
                // becomes "12".
                if (removeZeros)
                {
                    int lim = numString.IndexOf("E");
                    if (lim == -1) lim = numString.Length;
                    string sPart = numString.Substring(0, lim);
                    string ePart = numString.Substring(lim);
                    if (sPart.Contains("."))
                    {
                        while (sPart.EndsWith("0"))
                        {
                            sPart = sPart.Remove(sPart.Length - 1);
                        }
                        if (sPart.EndsWith("."))
                            sPart = sPart.Remove(sPart.Length - 1);
                        numString = sPart + ePart;
                    }
                }
            }
            else numString = num.ToString(CultureInfo.InvariantCulture);
            return numString;
        }

        /// <summary>
        /// Reads invariant text as Double.Parse did on the phone: a number past the double range
        /// throws an OverflowException instead of coming back as infinity.
        /// </summary>
        public static double StringToNumber(string numString)
        {
            double num = Double.Parse(numString, CultureInfo.InvariantCulture);
            // The text "Infinity" also parses to infinity and is rejected the same way, while
            // "NaN" passes through as NaN.
            if (Double.IsInfinity(num)) throw new OverflowException();
            return num;
        }

        /// <summary>
        /// Localises invariant number text for display. '.' becomes the culture's decimal
        /// separator, and when digitGrouping is set, group separators go into the integer digits,
        /// counted leftward from the decimal separator, or from E or the end when there is none.
        /// Group widths follow NumberGroupSizes: each entry is used in turn, the last one repeats,
        /// and a later 0 entry stops grouping.
        /// </summary>
        public static string SetDigitGrouping(string numString, bool digitGrouping, CultureInfo cultureInfo)
        {
            // Text for infinity or NaN, or any text containing '/' or '°', is returned as given,
            // with no separator replaced.
            if (numString != "Infinity" && numString != "-Infinity" && numString != "NaN" && !numString.Contains("/") && !numString.Contains("°"))
            {
                // This replacement also runs when grouping is off, so every other input leaves
                // with the culture's decimal mark; '.' is taken to occur only as the decimal
                // point.
                numString = numString.Replace(".", cultureInfo.NumberFormat.NumberDecimalSeparator);
                if (digitGrouping)
                {
                    int E = numString.LastIndexOf("E");
                    if (E == -1) E = numString.Length;
                    int separator = numString.LastIndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator);
                    int j = separator != -1 ? separator : E;
                    int i = 0;
                    j -= cultureInfo.NumberFormat.NumberGroupSizes[i];
                    // limit stops a separator from being placed at position 0 or straight after a
                    // leading minus sign.
                    int limit = numString.StartsWith("-") ? 1 : 0;
                    // Separators are inserted right to left at j, so the positions still to the
                    // left do not shift. Example with group size 3 and separator ',':
                    // "-1234567.89" starts with j at 5 and becomes "-1234,567.89"; j at 2 gives
                    // "-1,234,567.89"; j at -1 ends the loop.
                    while (j > limit)
                    {
                        numString = numString.Insert(j, cultureInfo.NumberFormat.NumberGroupSeparator);
                        // With sizes {3, 2}, "12345678" gets a separator before its last 3 digits
                        // and then one every 2 digits: "1,23,45,678". Once the array runs out, i
                        // stays on the last width, which repeats.
                        if (cultureInfo.NumberFormat.NumberGroupSizes.Length > (i + 1))
                        {
                            if (cultureInfo.NumberFormat.NumberGroupSizes[i + 1] == 0) break;
                            else i++;
                        }
                        j -= cultureInfo.NumberFormat.NumberGroupSizes[i];
                    }
                }
            }
            return numString;
        }

        /// <summary>
        /// Returns the largest size, stepping down from initFontSize in steps of 0.5, at which
        /// numString in Segoe WP measures no wider than width; if the text already fits,
        /// initFontSize comes back unchanged. The result holds only for text shown in that font
        /// family.
        /// </summary>
        public static double SetFontSize(string numString, double initFontSize, double width)
        {
            // Creating a temporary text block to measure the text size
            var textBlock = new TextBlock();
            textBlock.FontFamily = new FontFamily("Segoe WP");
            textBlock.FontSize = initFontSize;
            textBlock.Text = numString;
            double actualWidth = textBlock.ActualWidth;
            // Example: at size 48, a text that measures 300 against a width of 280 is tried again
            // at 47.5, 47 and so on until it measures 280 or less.
            while (actualWidth > width)
            {
                // Decreasing the font size until the text fits the window
                textBlock.FontSize -= 0.5;
                actualWidth = textBlock.ActualWidth;
            }
            return textBlock.FontSize;
        }

        /// <summary>
        /// Searches the visual tree below parent depth first, testing each child before that
        /// child's own children, and returns the first ScrollViewer it meets. parent itself is not
        /// tested, and null means none was found.
        /// </summary>
        public static ScrollViewer FindScrollViewer(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is ScrollViewer) return ((ScrollViewer)child);
                ScrollViewer scrollViewer = FindScrollViewer(child);
                if (scrollViewer != null)
                    return scrollViewer;
            }
            return null;
        }

        /// <summary>
        /// Returns every most frequent item of list. Items are counted in a Dictionary, so they are
        /// matched by Equals and GetHashCode. For {2, 3, 3, 5, 5} the counts are 2:1, 3:2 and 5:2,
        /// and the result holds 3 and 5 in dictionary enumeration order.
        /// </summary>
        public static List<T> Mode<T>(List<T> list)
        {
            var modes = new List<T>();
            // This default(T) is the result only for a null or empty list. Any item has a count of
            // at least 1, which beats the starting max of 0 and clears the placeholder.
            modes.Add(default(T));
            if (list != null)
            {
                var dictMode = new Dictionary<T, int>();
                foreach (T item in list)
                {
                    if (dictMode.ContainsKey(item))
                        dictMode[item]++;
                    else
                        dictMode.Add(item, 1);
                }
                int max = 0;
                // A higher count replaces the modes gathered so far, and an equal count adds to
                // them.
                foreach (var pair in dictMode)
                {
                    if (pair.Value > max)
                    {
                        modes.Clear();
                        modes.Add(pair.Key);
                        max = pair.Value;
                    }
                    else if (pair.Value == max)
                        modes.Add(pair.Key);
                }
            }
            return modes;
        }

        /// <summary>
        /// Counts matches that do not overlap, since each search resumes after the whole previous
        /// match: "aaaa" holds "aa" twice, not three times. IndexOf(string, int) compares using the
        /// current culture.
        /// </summary>
        public static int CountStringOccurrences(string text, string pattern)
        {
            // Loop through all instances of 'pattern' in 'text'.
            int count = 0;
            int i = 0;
            while ((i = text.IndexOf(pattern, i)) != -1)
            {
                i += pattern.Length;
                count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Thin wrapper over IsolatedStorageSettings.ApplicationSettings, one dictionary for the whole
    /// application. Every Settings instance, including the subclasses below and the one in
    /// MarketplaceReviewRequestor, reads and writes the same keys, and each subclass keeps its keys
    /// apart with its own prefix. AddOrUpdateValue changes values only in memory, and Save writes
    /// them to storage.
    /// </summary>
    public class Settings
    {
        IsolatedStorageSettings isolatedStore;
         
        public Settings()
        {
            try
            {
                isolatedStore = IsolatedStorageSettings.ApplicationSettings;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds the key, or replaces its value when it differs, and returns whether a write
        /// happened. Both sides of the test are typed object, so != compares references. A boxed
        /// int or bool is a new object on each call, so storing an equal number still rewrites the
        /// value and returns true.
        /// </summary>
        public bool AddOrUpdateValue(string Key, Object value)
        {
            bool valueChanged = false;

            // If the key exists
            if (isolatedStore.Contains(Key))
            {
                // If the value has changed
                if (isolatedStore[Key] != value)
                {
                    // Store the new value
                    isolatedStore[Key] = value;
                    valueChanged = true;
                }
            }
            // Otherwise create the key.
            else
            {
                // Add runs only after Contains was false, so it never meets a duplicate key.
                isolatedStore.Add(Key, value);
                valueChanged = true;
            }

            return valueChanged;
        }

        /// <summary>
        /// Returns the stored value cast to valueType, or defaultValue when the key is absent. The
        /// cast unboxes, so a key must be read with the type it was written with: a key holding an
        /// Int32 read as bool throws InvalidCastException.
        /// </summary>
        public valueType GetValueOrDefault<valueType>(string Key, valueType defaultValue)
        {
            valueType value;

            // If the key exists, retrieve the value.
            if (isolatedStore.Contains(Key))
            {
                value = (valueType)isolatedStore[Key];
            }
            // Otherwise, use the default value.
            else
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Writes the whole application settings dictionary to isolated storage, including keys
        /// changed through other Settings instances.
        /// </summary>
        public void Save()
        {
            isolatedStore.Save();
        }

        public bool KeyExists(string key)
        {
            return isolatedStore.Contains(key);
        }
    }

    /// <summary>
    /// App-wide options under the "General_" prefix: SoundEffects, true by default, and the index
    /// of the default calculator, 0 by default. As in every subclass here, each setter saves at
    /// once.
    /// </summary>
    public class General_Settings : Settings
    {
        const string soundEffectsKeyName = "General_SoundEffects";
        const string defaultCalcIndKeyName = "General_DefaultCalcInd";

        const bool soundEffectsDefault = true;
        const Int32 defaultCalcIndDefault = 0;

        public General_Settings()
            : base()
        {
        }

        public bool SoundEffects
        {
            get
            {
                return GetValueOrDefault<bool>(soundEffectsKeyName, soundEffectsDefault);
            }
            set
            {
                AddOrUpdateValue(soundEffectsKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Maps the stored index to a name: 0 Basic, 1 Scientific, 2 Programmer, 3 Currency
        /// Converter, 4 Unit Converter. Any other index, such as 7 or -1, gives Basic.
        /// </summary>
        public string DefaultCalc
        {
            get
            {
                switch (DefaultCalcInd)
                {
                    case 0:
                        return "Basic";
                    case 1:
                        return "Scientific";
                    case 2:
                        return "Programmer";
                    case 3:
                        return "Currency Converter";
                    case 4:
                        return "Unit Converter";
                    default:
                        return "Basic";
                }
            }
        }

        /// <summary>
        /// Stored as an Int32, so it must be read back as Int32. DefaultCalc has no setter and
        /// changes only through this property.
        /// </summary>
        public Int32 DefaultCalcInd
        {
            get
            {
                return GetValueOrDefault<Int32>(defaultCalcIndKeyName, defaultCalcIndDefault);
            }
            set
            {
                AddOrUpdateValue(defaultCalcIndKeyName, value);
                Save();
            }
        }
    }

    /// <summary>
    /// Options under the "Basic_" prefix. By default OpPrec and DigGroup are true, the display mode
    /// index is 0, decimal places are 3 and RemoveZeros is false.
    /// </summary>
    public class Basic_Settings : Settings
    {
        const string opPrecKeyName = "Basic_OpPrec";
        const string digGroupKeyName = "Basic_DigGroup";
        const string displayModeIndKeyName = "Basic_DisplayModeInd";
        const string decPlacesKeyName = "Basic_DecPlaces";
        const string removeZerosKeyName = "Basic_RemoveZeros";

        const bool opPrecDefault = true;
        const bool digGroupDefault = true;
        const Int32 displayModeIndDefault = 0;
        const Int32 decPlacesDefault = 3;
        const bool removeZerosDefault = false;

        public Basic_Settings()
            : base()
        {
        }

        public bool OpPrec
        {
            get
            {
                return GetValueOrDefault<bool>(opPrecKeyName, opPrecDefault);
            }
            set
            {
                AddOrUpdateValue(opPrecKeyName, value);
                Save();
            }
        }

        public bool DigGroup
        {
            get
            {
                return GetValueOrDefault<bool>(digGroupKeyName, digGroupDefault);
            }
            set
            {
                AddOrUpdateValue(digGroupKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// The names returned match the mode strings that NumberToString switches on. "Auto"
        /// matches none of them and so takes the G14 default, as does any index outside 0 to 3
        /// through the fallback here.
        /// </summary>
        public string DisplayMode
        {
            get
            {
                switch (DisplayModeInd)
                {
                    case 0:
                        return "Auto";
                    case 1:
                        return "Fixed point";
                    case 2:
                        return "Scientific";
                    case 3:
                        return "Engineering";
                    default:
                        return "Auto";
                }
            }
        }

        public Int32 DisplayModeInd
        {
            get
            {
                return GetValueOrDefault<Int32>(displayModeIndKeyName, displayModeIndDefault);
            }
            set
            {
                AddOrUpdateValue(displayModeIndKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Stored as an Int32 with default 3; any stored number is returned as is, with no range
        /// check.
        /// </summary>
        public Int32 DecPlaces
        {
            get
            {
                return GetValueOrDefault<Int32>(decPlacesKeyName, decPlacesDefault);
            }
            set
            {
                AddOrUpdateValue(decPlacesKeyName, value);
                Save();
            }
        }

        public bool RemoveZeros
        {
            get
            {
                return GetValueOrDefault<bool>(removeZerosKeyName, removeZerosDefault);
            }
            set
            {
                AddOrUpdateValue(removeZerosKeyName, value);
                Save();
            }
        }
    }

    /// <summary>
    /// Same options as Basic_Settings under the "Scientific_" prefix, plus DegModeInd, which
    /// DegMode maps to DEG, RAD or GRAD. Values here stay separate from the Basic ones because the
    /// keys differ.
    /// </summary>
    public class Scientific_Settings : Settings
    {
        const string degModeIndKeyName = "Scientific_DegModeInd";
        const string opPrecKeyName = "Scientific_OpPrec";
        const string digGroupKeyName = "Scientific_DigGroup";
        const string displayModeIndKeyName = "Scientific_DisplayModeInd";
        const string decPlacesKeyName = "Scientific_DecPlaces";
        const string removeZerosKeyName = "Scientific_RemoveZeros";

        const Int32 degModeIndDefault = 0;
        const bool opPrecDefault = true;
        const bool digGroupDefault = true;
        const Int32 displayModeIndDefault = 0;
        const Int32 decPlacesDefault = 3;
        const bool removeZerosDefault = false;

        public Scientific_Settings()
            : base()
        {
        }

        /// <summary>
        /// Indexes 0 to 2 give DEG, RAD and GRAD; any other index gives DEG, the same as the
        /// default index 0.
        /// </summary>
        public string DegMode
        {
            get
            {
                switch (DegModeInd)
                {
                    case 0:
                        return "DEG";
                    case 1:
                        return "RAD";
                    case 2:
                        return "GRAD";
                    default:
                        return "DEG";
                }
            }
        }

        public Int32 DegModeInd
        {
            get
            {
                return GetValueOrDefault<Int32>(degModeIndKeyName, degModeIndDefault);
            }
            set
            {
                AddOrUpdateValue(degModeIndKeyName, value);
                Save();
            }
        }

        public bool OpPrec
        {
            get
            {
                return GetValueOrDefault<bool>(opPrecKeyName, opPrecDefault);
            }
            set
            {
                AddOrUpdateValue(opPrecKeyName, value);
                Save();
            }
        }

        public bool DigGroup
        {
            get
            {
                return GetValueOrDefault<bool>(digGroupKeyName, digGroupDefault);
            }
            set
            {
                AddOrUpdateValue(digGroupKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Same mapping and fallback as Basic_Settings.DisplayMode, read from the Scientific key.
        /// </summary>
        public string DisplayMode
        {
            get
            {
                switch (DisplayModeInd)
                {
                    case 0:
                        return "Auto";
                    case 1:
                        return "Fixed point";
                    case 2:
                        return "Scientific";
                    case 3:
                        return "Engineering";
                    default:
                        return "Auto";
                }
            }
        }

        public Int32 DisplayModeInd
        {
            get
            {
                return GetValueOrDefault<Int32>(displayModeIndKeyName, displayModeIndDefault);
            }
            set
            {
                AddOrUpdateValue(displayModeIndKeyName, value);
                Save();
            }
        }

        public Int32 DecPlaces
        {
            get
            {
                return GetValueOrDefault<Int32>(decPlacesKeyName, decPlacesDefault);
            }
            set
            {
                AddOrUpdateValue(decPlacesKeyName, value);
                Save();
            }
        }

        public bool RemoveZeros
        {
            get
            {
                return GetValueOrDefault<bool>(removeZerosKeyName, removeZerosDefault);
            }
            set
            {
                AddOrUpdateValue(removeZerosKeyName, value);
                Save();
            }
        }
    }

    /// <summary>
    /// Options under the "Programmer_" prefix: a mode string, "DEC" by default; a word-size index,
    /// 0 by default; and Signed, OpPrec and DigGroup, all true by default.
    /// </summary>
    public class Programmer_Settings : Settings
    {
        const string modeKeyName = "Programmer_Mode";
        const string wordSizeIndKeyName = "Programmer_WordSizeInd";
        const string signedKeyName = "Programmer_Signed";
        const string opPrecKeyName = "Programmer_OpPrec";
        const string digGroupKeyName = "Programmer_DigGroup";
        
        const string modeDefault = "DEC";
        const Int32 wordSizeIndDefault = 0;
        const bool signedDefault = true;
        const bool opPrecDefault = true;
        const bool digGroupDefault = true;

        public Programmer_Settings()
            : base()
        {
        }

        /// <summary>
        /// Unlike the other choices, this one is stored as the string itself, so any text is kept
        /// as given and must be read back as string.
        /// </summary>
        public string Mode
        {
            get
            {
                return GetValueOrDefault<string>(modeKeyName, modeDefault);
            }
            set
            {
                AddOrUpdateValue(modeKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Index 0 to 3 names a 64, 32, 16 or 8 bit word. Any other index falls back to 64 bits, as
        /// does the default index 0.
        /// </summary>
        public string WordSize
        {
            get
            {
                switch (WordSizeInd)
                {
                    case 0:
                        return "Qword (64 bits)";
                    case 1:
                        return "Dword (32 bits)";
                    case 2:
                        return "Word (16 bits)";
                    case 3:
                        return "Byte (8 bits)";
                    default:
                        return "Qword (64 bits)";
                }
            }
        }

        public Int32 WordSizeInd
        {
            get
            {
                return GetValueOrDefault<Int32>(wordSizeIndKeyName, wordSizeIndDefault);
            }
            set
            {
                AddOrUpdateValue(wordSizeIndKeyName, value);
                Save();
            }
        }

        public bool Signed
        {
            get
            {
                return GetValueOrDefault<bool>(signedKeyName, signedDefault);
            }
            set
            {
                AddOrUpdateValue(signedKeyName, value);
                Save();
            }
        }

        public bool OpPrec
        {
            get
            {
                return GetValueOrDefault<bool>(opPrecKeyName, opPrecDefault);
            }
            set
            {
                AddOrUpdateValue(opPrecKeyName, value);
                Save();
            }
        }

        public bool DigGroup
        {
            get
            {
                return GetValueOrDefault<bool>(digGroupKeyName, digGroupDefault);
            }
            set
            {
                AddOrUpdateValue(digGroupKeyName, value);
                Save();
            }
        }
    }

    /// <summary>
    /// Options under the "Currency_" prefix. Mirror is a plain Int32, 0 by default, with no name
    /// mapping here, and decimal places default to 2 instead of 3.
    /// </summary>
    public class Currency_Settings : Settings
    {
        const string mirrorKeyName = "Currency_Mirror";
        const string updateOnLoadKeyName = "Currency_UpdateOnLoad";
        const string opPrecKeyName = "Currency_OpPrec";
        const string digGroupKeyName = "Currency_DigGroup";
        const string decPlacesKeyName = "Currency_DecPlaces";
        const string removeZerosKeyName = "Currency_RemoveZeros";

        const Int32 mirrorDefault = 0;
        const bool updateOnLoadDefault = false;
        const bool opPrecDefault = true;
        const bool digGroupDefault = true;
        const Int32 decPlacesDefault = 2;
        const bool removeZerosDefault = false;

        public Currency_Settings()
            : base()
        {
        }

        /// <summary>
        /// Stored and read as Int32, with no range check on the value.
        /// </summary>
        public Int32 Mirror
        {
            get
            {
                return GetValueOrDefault<Int32>(mirrorKeyName, mirrorDefault);
            }
            set
            {
                AddOrUpdateValue(mirrorKeyName, value);
                Save();
            }
        }

        public bool UpdateOnLoad
        {
            get
            {
                return GetValueOrDefault<bool>(updateOnLoadKeyName, updateOnLoadDefault);
            }
            set
            {
                AddOrUpdateValue(updateOnLoadKeyName, value);
                Save();
            }
        }

        public bool OpPrec
        {
            get
            {
                return GetValueOrDefault<bool>(opPrecKeyName, opPrecDefault);
            }
            set
            {
                AddOrUpdateValue(opPrecKeyName, value);
                Save();
            }
        }

        public bool DigGroup
        {
            get
            {
                return GetValueOrDefault<bool>(digGroupKeyName, digGroupDefault);
            }
            set
            {
                AddOrUpdateValue(digGroupKeyName, value);
                Save();
            }
        }
        
        public Int32 DecPlaces
        {
            get
            {
                return GetValueOrDefault<Int32>(decPlacesKeyName, decPlacesDefault);
            }
            set
            {
                AddOrUpdateValue(decPlacesKeyName, value);
                Save();
            }
        }

        public bool RemoveZeros
        {
            get
            {
                return GetValueOrDefault<bool>(removeZerosKeyName, removeZerosDefault);
            }
            set
            {
                AddOrUpdateValue(removeZerosKeyName, value);
                Save();
            }
        }
    }

    /// <summary>
    /// Options kept under the "Converter_" prefix, not "UnitConverter_", so code that reads these
    /// keys directly must use that prefix. Its defaults match Basic_Settings.
    /// </summary>
    public class UnitConverter_Settings : Settings
    {
        const string opPrecKeyName = "Converter_OpPrec";
        const string digGroupKeyName = "Converter_DigGroup";
        const string displayModeIndKeyName = "Converter_DisplayModeInd";
        const string decPlacesKeyName = "Converter_DecPlaces";
        const string removeZerosKeyName = "Converter_RemoveZeros";

        const bool opPrecDefault = true;
        const bool digGroupDefault = true;
        const Int32 displayModeIndDefault = 0;
        const Int32 decPlacesDefault = 3;
        const bool removeZerosDefault = false;

        public UnitConverter_Settings()
            : base()
        {
        }

        public bool OpPrec
        {
            get
            {
                return GetValueOrDefault<bool>(opPrecKeyName, opPrecDefault);
            }
            set
            {
                AddOrUpdateValue(opPrecKeyName, value);
                Save();
            }
        }

        public bool DigGroup
        {
            get
            {
                return GetValueOrDefault<bool>(digGroupKeyName, digGroupDefault);
            }
            set
            {
                AddOrUpdateValue(digGroupKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Same index-to-name mapping as in Basic_Settings, with Auto for any index outside 0 to 3.
        /// </summary>
        public string DisplayMode
        {
            get
            {
                switch (DisplayModeInd)
                {
                    case 0:
                        return "Auto";
                    case 1:
                        return "Fixed point";
                    case 2:
                        return "Scientific";
                    case 3:
                        return "Engineering";
                    default:
                        return "Auto";
                }
            }
        }

        public Int32 DisplayModeInd
        {
            get
            {
                return GetValueOrDefault<Int32>(displayModeIndKeyName, displayModeIndDefault);
            }
            set
            {
                AddOrUpdateValue(displayModeIndKeyName, value);
                Save();
            }
        }

        public Int32 DecPlaces
        {
            get
            {
                return GetValueOrDefault<Int32>(decPlacesKeyName, decPlacesDefault);
            }
            set
            {
                AddOrUpdateValue(decPlacesKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Like every setter in these classes, this one saves the whole shared store after each
        /// change.
        /// </summary>
        public bool RemoveZeros
        {
            get
            {
                return GetValueOrDefault<bool>(removeZerosKeyName, removeZerosDefault);
            }
            set
            {
                AddOrUpdateValue(removeZerosKeyName, value);
                Save();
            }
        }
    }
}
