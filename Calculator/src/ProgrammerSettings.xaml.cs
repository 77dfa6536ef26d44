/*
 * Builds the programmer settings panel: a word-size picker bound two-way to
 * Programmer_Settings.WordSizeInd, and a signed check box. Together the picker and check box
 * choose which integer range text is shown. A reset button deletes the stored function-key files
 * after confirmation. The range text comes from the .NET integer type limits and is grouped with
 * the current culture's separators when digit grouping is on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TranslationLibrary;
using CalculatorLibrary;

namespace Calculator
{
	public partial class ProgrammerSettings : UserControl
	{
		Programmer_Settings settings = new Programmer_Settings();

		public ProgrammerSettings()
		{
			InitializeComponent();

			// The item order, 64, 32, 16 then 8 bits, must match indices 0 to 3 in SetWordRange
			// and the stored WordSizeInd.
			wordSize.ItemsSource = new List<string> { AppResources.SettingsWordSize64, AppResources.SettingsWordSize32, AppResources.SettingsWordSize16, AppResources.SettingsWordSize8 };
			// The index is set before the binding is attached. After that, picker changes write
			// back to settings through the two-way binding.
			wordSize.SelectedIndex = settings.WordSizeInd;

			Binding wordSizeBind = new Binding("WordSizeInd");
			wordSizeBind.Source = settings;
			wordSizeBind.Mode = BindingMode.TwoWay;
			wordSize.SetBinding(Microsoft.Phone.Controls.ListPicker.SelectedIndexProperty, wordSizeBind);
		}

		private void ResetFunctionKeys_Click(object sender, RoutedEventArgs e)
		{
			MessageBoxResult result = MessageBox.Show(AppResources.MessageBoxResetFunctionKeys, AppResources.MessageBoxAreYouSure, MessageBoxButton.OKCancel);

			if (result == MessageBoxResult.OK)
			{
                // The three files are deleted only on OK; Cancel leaves them in place.
                FileMethods.DeleteFile("Programmer/FunctionsA.xml");
                FileMethods.DeleteFile("Programmer/FunctionsB.xml");
                FileMethods.DeleteFile("Programmer/Functions.xml");
			}
		}

        private void WordSize_Changed(object sender, SelectionChangedEventArgs e)
        {
            SetWordRange();
        }

        private void Signed_Checked(object sender, RoutedEventArgs e)
        {
            SetWordRange();
        }

        private void Signed_Unchecked(object sender, RoutedEventArgs e)
        {
            SetWordRange();
        }

        private void SetWordRange()
        {
            // Selection and check events can fire before signedCheckBox is assigned, so the range
            // is built only once it exists.
            if (signedCheckBox != null)
            {
                if (signedCheckBox.IsChecked == true)
                {
                    // Signed ranges use the signed type of the chosen width. For example, index 2
                    // gives -32768 → 32767, shown as -32,768 → 32,767 with a comma every three
                    // digits.
                    switch (wordSize.SelectedIndex)
                    {
                        // Any other index, such as -1 with nothing selected, leaves the range text
                        // unchanged.
                        default:
                            break;
                        case 0:
                            rangeTextBlock.Text = SetDigitGrouping(long.MinValue.ToString(CultureInfo.InvariantCulture)) + " → " + SetDigitGrouping(long.MaxValue.ToString(CultureInfo.InvariantCulture));
                            break;
                        case 1:
                            rangeTextBlock.Text = SetDigitGrouping(int.MinValue.ToString(CultureInfo.InvariantCulture)) + " → " + SetDigitGrouping(int.MaxValue.ToString(CultureInfo.InvariantCulture));
                            break;
                        case 2:
                            rangeTextBlock.Text = SetDigitGrouping(Int16.MinValue.ToString(CultureInfo.InvariantCulture)) + " → " + SetDigitGrouping(Int16.MaxValue.ToString(CultureInfo.InvariantCulture));
                            break;
                        case 3:
                            rangeTextBlock.Text = SetDigitGrouping(sbyte.MinValue.ToString(CultureInfo.InvariantCulture)) + " → " + SetDigitGrouping(sbyte.MaxValue.ToString(CultureInfo.InvariantCulture));
                            break;
                    }
                }
                else
                {
                    // Unsigned ranges start at 0. For example, index 3 gives 0 → 255.
                    switch (wordSize.SelectedIndex)
                    {
                        default:
                            break;
                        case 0:
                            rangeTextBlock.Text = SetDigitGrouping(UInt64.MinValue.ToString(CultureInfo.InvariantCulture)) + " → " + SetDigitGrouping(UInt64.MaxValue.ToString(CultureInfo.InvariantCulture));
                            break;
                        case 1:
                            rangeTextBlock.Text = SetDigitGrouping(UInt32.MinValue.ToString(CultureInfo.InvariantCulture)) + " → " + SetDigitGrouping(UInt32.MaxValue.ToString(CultureInfo.InvariantCulture));
                            break;
                        case 2:
                            rangeTextBlock.Text = SetDigitGrouping(UInt16.MinValue.ToString(CultureInfo.InvariantCulture)) + " → " + SetDigitGrouping(UInt16.MaxValue.ToString(CultureInfo.InvariantCulture));
                            break;
                        case 3:
                            rangeTextBlock.Text = SetDigitGrouping(byte.MinValue.ToString(CultureInfo.InvariantCulture)) + " → " + SetDigitGrouping(byte.MaxValue.ToString(CultureInfo.InvariantCulture));
                            break;
                    }
                }
            }
        }

        private string SetDigitGrouping(string numString)
        {
            CultureInfo currCult = CultureInfo.CurrentCulture;

            if (settings.DigGroup)
            {
                int groupCount = 0;
                // Separators are inserted from the right, moving left by the current group size
                // each step. Once the last entry of NumberGroupSizes is reached, it repeats.
                int groupPosition = numString.Length - currCult.NumberFormat.NumberGroupSizes[groupCount];
                // The leading minus is skipped. For example, "-32768" with sizes {3}: position 3
                // gives "-32,768", then position 0 is not above 1, so the loop stops.
                int isMinus = numString.StartsWith("-") ? 1 : 0;

                while (groupPosition > isMinus)
                {
                    numString = numString.Insert(groupPosition, currCult.NumberFormat.NumberGroupSeparator);
                    // With sizes {3, 2}, "1234567" becomes "1234,567", then "12,34,567".
                    if (currCult.NumberFormat.NumberGroupSizes.Length > groupCount + 1)
                        groupCount++;
                    groupPosition -= currCult.NumberFormat.NumberGroupSizes[groupCount];
                }
            }
            else
            {
                // With grouping off, any current-culture group separator is removed.
                numString = numString.Replace(currCult.NumberFormat.NumberGroupSeparator, "");
            }

            return numString;
        }
	}
}
