/*
 * Settings panel for the unit converter's display mode. It fills a picker with four localized
 * modes and selects the stored index. It then binds SelectedIndex two-way to the settings object,
 * so a new choice is written back to DisplayModeInd, and it shows the decimal-places row for every
 * mode except Auto.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Phone.Controls;

using CalculatorLibrary;
using TranslationLibrary;

namespace Calculator {
	public partial class UnitConverterSettings : UserControl {

		UnitConverter_Settings settings = new UnitConverter_Settings();

		public UnitConverterSettings() {
			InitializeComponent();

			displayMode.ItemsSource = new List<string>() { 
				AppResources.SettingsDisplayModeAuto, 
				AppResources.SettingsDisplayModeFixed,
				AppResources.SettingsDisplayModeScientific,
				AppResources.SettingsDisplayModeEng };

			// Set directly first; the binding added next keeps the picker and the settings in step
			// from then on.
			displayMode.SelectedIndex = settings.DisplayModeInd;

			Binding DisplayModeSettingsBinding = new Binding("DisplayModeInd");
			DisplayModeSettingsBinding.Mode = BindingMode.TwoWay;
			DisplayModeSettingsBinding.Source = settings;
			displayMode.SetBinding(ListPicker.SelectedIndexProperty, DisplayModeSettingsBinding);
		}

		private void DisplayMode_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// The check compares the chosen item's text with the localized Auto label, so Auto
			// collapses the decimal-places row and the other three modes show it.
			if (displayMode.SelectedItem.ToString() == AppResources.SettingsDisplayModeAuto) {
				decPlacesStackPanel.Visibility = System.Windows.Visibility.Collapsed;
			} else {
				decPlacesStackPanel.Visibility = Visibility.Visible;
			}
		}
	}
}
