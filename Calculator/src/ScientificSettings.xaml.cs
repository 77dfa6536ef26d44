/*
 * Settings panel for the scientific calculator. It fills a display-mode picker with localized
 * labels and ties the picker's selected index two-way to DisplayModeInd on a Scientific_Settings
 * instance. It shows the decimal-places panel for every mode except Auto, and after confirmation
 * it deletes the three saved function-key files.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using CalculatorLibrary;
using TranslationLibrary;

namespace Calculator
{
    public partial class ScientificSettings : UserControl
    {
        private Scientific_Settings settings = new Scientific_Settings();

        public ScientificSettings()
        {
            InitializeComponent();

            // List order defines the index stored in DisplayModeInd: 0 Auto, 1 Fixed, 2
            // Scientific, 3 Eng.
            displayMode.ItemsSource = new List<String>() { AppResources.SettingsDisplayModeAuto, AppResources.SettingsDisplayModeFixed, AppResources.SettingsDisplayModeScientific, AppResources.SettingsDisplayModeEng };

            displayMode.SelectedIndex = settings.DisplayModeInd;
            displayMode.SetBinding(Microsoft.Phone.Controls.ListPicker.SelectedIndexProperty, new System.Windows.Data.Binding("DisplayModeInd") { Source = settings, Mode = System.Windows.Data.BindingMode.TwoWay });
        }

        private void DisplayMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Compares by localized label, so it relies on the items being the same AppResources
            // strings added in the constructor.
            if (displayMode.SelectedItem.ToString() == AppResources.SettingsDisplayModeAuto)
            {
                decPlacesStackPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                decPlacesStackPanel.Visibility = Visibility.Visible;
            }
        }

        private void ResetFunctionKeys_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult mbresult = MessageBox.Show(AppResources.MessageBoxResetFunctionKeys, AppResources.MessageBoxAreYouSure, MessageBoxButton.OKCancel);
            // Cancel leaves the files untouched.
            if (mbresult == MessageBoxResult.OK)
            {
                FileMethods.DeleteFile("Scientific/FunctionsA2.xml");
                FileMethods.DeleteFile("Scientific/FunctionsB2.xml");
                FileMethods.DeleteFile("Scientific/Functions2.xml");
            }
        }
    }
}
