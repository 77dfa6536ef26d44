/*
 * Turns a number from 0 to 14 into the matching number text from AppResources for data binding,
 * and exposes one shared AppResources instance to bind against; the converter works one way only.
 */
using System;
using System.Windows.Data;

namespace TranslationLibrary
{
    
    public class LocalisedStrings
    {
        public LocalisedStrings()
        {
        }

        /// <summary>
        /// Static, so every LocalisedStrings instance returns the same AppResources object.
        /// </summary>
        private static AppResources localisedResources = new AppResources();

        public AppResources LocalisedResources { get { return localisedResources; } }
    }

    public class DecPlacesConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gets the same text as 3.
            if (value == null)
                return AppResources.NumberThree;

            // Convert.ToInt32 throws on values it cannot convert, such as non-numeric strings, and
            // rounds doubles to the nearest even integer, so 2.5 gives 2.
            switch (System.Convert.ToInt32(value))
            {
                case 0:
                    return AppResources.NumberZero;
                case 1:
                    return AppResources.NumberOne;
                case 2:
                    return AppResources.NumberTwo;
                case 3:
                    return AppResources.NumberThree;
                case 4:
                    return AppResources.NumberFour;
                case 5:
                    return AppResources.NumberFive;
                case 6:
                    return AppResources.NumberSix;
                case 7:
                    return AppResources.NumberSeven;
                case 8:
                    return AppResources.NumberEight;
                case 9:
                    return AppResources.NumberNine;
                case 10:
                    return AppResources.NumberTen;
                case 11:
                    return AppResources.NumberEleven;
                case 12:
                    return AppResources.NumberTwelve;
                case 13:
                    return AppResources.NumberThirteen;
                case 14:
                    return AppResources.NumberFourteen;
                // Values outside 0 to 14, such as 20 or -1, also fall back to the text for 3.
                default:
                    return AppResources.NumberThree;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A two-way binding that writes back through this converter throws here.
            throw new NotSupportedException();
        }

        #endregion
    }
}
