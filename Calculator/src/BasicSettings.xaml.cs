/*
 * Manages the basic calculator's settings panel: a display-mode picker bound two-way to a
 * Basic_Settings instance, and a tax rate box stored in isolated storage. The constructor loads
 * the saved tax into the box before setting up the picker. When the tax box loses focus, its text
 * is normalized, parsed and saved; if parsing fails, an error is shown and the stored value is
 * read back. The decimal-places panel is shown only when the picker is not on the auto mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Globalization;
using CalculatorLibrary;

namespace Calculator
{
    public partial class BasicSettings : UserControl
    {
        private Basic_Settings settings = new Basic_Settings();

        public BasicSettings()
        {
            InitializeComponent();

            ReadTax();

            // Bind the data for the display mode picker
            displayMode.ItemsSource = new List<string>() { TranslationLibrary.AppResources.SettingsDisplayModeAuto, TranslationLibrary.AppResources.SettingsDisplayModeFixed };
            // The picker starts at the stored index, and the two-way binding then writes later
            // picker changes back into settings.DisplayModeInd.
            displayMode.SelectedIndex = settings.DisplayModeInd;
            Binding displayModeBinding = new Binding("DisplayModeInd");
            displayModeBinding.Source = settings;
            displayModeBinding.Mode = BindingMode.TwoWay;
            displayMode.SetBinding(Microsoft.Phone.Controls.ListPicker.SelectedIndexProperty, displayModeBinding);
        }

        /// <summary>
        /// The match is on the localized label text, so any item other than the auto label shows
        /// the decimal-places panel.
        /// </summary>
        private void DisplayMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hide the decimal place settings if display mode is auto
            if (displayMode.SelectedItem.ToString() == TranslationLibrary.AppResources.SettingsDisplayModeAuto)
            {
                decPlacesStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                decPlacesStackPanel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Tax_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ensure the number is properly formatted
            taxTextBox.Text = taxTextBox.Text.Replace("-", "");
            // Both '.' and ',' become the current culture's separator, so either key works; in a
            // comma culture "0012.50" becomes "0012,50".
            taxTextBox.Text = taxTextBox.Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            taxTextBox.Text = taxTextBox.Text.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            // Remove zeros from beginning and end
            while (taxTextBox.Text.StartsWith("0"))
                taxTextBox.Text = taxTextBox.Text.Substring(1);
            // Trailing zeros are cut only after a separator, so "200" stays 200 while "12,50"
            // becomes "12,5", and "5,0" becomes "5," and then "5" below.
            if (taxTextBox.Text.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
            {
                while (taxTextBox.Text.EndsWith("0"))
                    taxTextBox.Text = taxTextBox.Text.Remove(taxTextBox.Text.Length - 1);
            }

            // Remove decimal point from the end
            while (taxTextBox.Text.EndsWith(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                taxTextBox.Text = taxTextBox.Text.Remove(taxTextBox.Text.Length - 1);

            // Place zero in front of decimal point
            if (taxTextBox.Text.StartsWith(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                taxTextBox.Text = "0" + taxTextBox.Text;

            // If box is empty, set it to 0
            if (taxTextBox.Text == "")
                taxTextBox.Text = "0";

            // Try to convert the string to a number and store in isolated storage
            try
            {
                // Double.Parse uses the current culture, matching the separator put in above.
                double number = Double.Parse(taxTextBox.Text);
                SaveTax(number);
            }
            catch
            {
                MessageBox.Show(MathLibrary.MathResources.Undefined);
                // The box is restored from storage, so bad input never replaces the last saved
                // rate.
                ReadTax();
            }
        }

        private void SaveTax(double number)
        {
            // Convert the number
            string numberString = number.ToString(CultureInfo.InvariantCulture);

            // Save the number
            FileMethods.SaveToIsolatedStorage(numberString, "Basic/Tax.xml");
        }

        private void ReadTax()
        {
            try
            {
                // Read the number
                string numberString = FileMethods.ReadFromIsolatedStorage<string>("Basic/Tax.xml");

                // Convert it if necessary
                taxTextBox.Text = numberString.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            }
            catch
            {
                // A missing or unreadable file falls back to a rate of 20, which is only shown and
                // is not saved here.
                taxTextBox.Text = "20";
            }
        }
    }
}
