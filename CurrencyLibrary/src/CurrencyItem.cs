/*
 * Holds one currency's display data for binding. ExchangeRate, IsAddEnabled and Opacity raise
 * PropertyChanged only when a new value differs from the stored one. GetCountryKey turns an item
 * into the one-character group key that CurrenciesByFirstLetter uses to file it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace CurrencyLibrary
{
    public class CurrencyItem : INotifyPropertyChanged
    {
        public CurrencyItem(string code, string image, string culture, string negativePreSign, 
            string preSign, string postSign, string country)
        {
            this.Code = code;
            this.Image = image;
            this.Culture = culture;
            this.NegativePreSign = negativePreSign;
            this.PreSign = preSign;
            this.PostSign = postSign;
            this.Country = country;
        }
        public CurrencyItem() { }
        public string Code { get; set; }
        public string Image { get; set; }
        public string Culture { get; set; }
        public string NegativePreSign { get; set; }
        public string PreSign { get; set; }
        public string PostSign { get; set; }
        public string Country { get; set; }

        public string Name
        {
            // For example, Country "Japan" and Code "JPY" give "Japan, JPY".
            get { return Country + ", " + Code; }
        }

        public string FlagUri
        {
            // For example, Image "jp" gives "/Flags/jp.png".
            get { return "/Flags/" + Image + ".png"; }
        }

        private string exchangeRate;
        public string ExchangeRate
        {
            get { return exchangeRate; }
            set { 
                    if (value != exchangeRate)
                    {
                        exchangeRate = value;
                        NotifyPropertyChanged("ExchangeRate");
                    } 
            }
        }

        private bool isAddEnabled = true;
        public bool IsAddEnabled
        {
            get { return isAddEnabled; }
            set
            {
                if (value != isAddEnabled)
                {
                    isAddEnabled = value;
                    NotifyPropertyChanged("IsAddEnabled");
                }
            }
        }

        private double opacity = 1.0;
        public double Opacity
        {
            get { return opacity; }
            set
            {
                if (value != opacity)
                {
                    opacity = value;
                    NotifyPropertyChanged("Opacity");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public static string GetCountryKey(CurrencyItem currencyItem)
        {
            // Country must not be empty, or reading its first character throws. Lowercasing puts
            // upper- and lowercase initials in the same group.
            char country = Char.ToLower(currencyItem.Country[0]);

            // Maps these three letters to d, a and l so they land in those groups and are not
            // judged by their own code points below.
            if (country == 'đ')
                country = 'd';
            if (country == 'ä')
                country = 'a';
            if (country == 'ł')
                country = 'l';

            // Compares char codes with the second and second-to-last alphabetKeys characters.
            // Anything outside that range goes to the '⚐' group, and so does any code starting
            // with 'X' or equal to "BTC". Code "XAU", for example, is flagged whatever the
            // country.
            if (country < CurrencyResources.alphabetKeys[1] || country > CurrencyResources.alphabetKeys[CurrencyResources.alphabetKeys.Length - 2] || currencyItem.Code[0] == 'X' || currencyItem.Code == "BTC")
                country = '⚐';

            return country.ToString();
        }
    }
}
