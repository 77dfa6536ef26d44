using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Threading;

using TranslationLibrary;
using CalculatorLibrary;

namespace Calculator {
	public partial class GeneralSettings : UserControl {
		/// <summary>
		/// GeneralSettings lets the user pick the default calculator, stored through
		/// General_Settings.DefaultCalcInd and saved to DefaultCalc.xml.
		/// </summary>
		App app = Application.Current as App;

		General_Settings settings = new General_Settings();

		int selectionChangedCalls = 0;

		/// <summary>
		/// Named mutex, so any other code that opens "DefaultCalc" waits while the file is written.
		/// </summary>
		Mutex MutexDefaultCalc = new Mutex(false, "DefaultCalc");


		public GeneralSettings() {

			InitializeComponent();

			// The order of these entries must match the index values DefaultCalcInd uses.
			defaultCalc.ItemsSource = new List<string>() { 
				AppResources.TileBasic, 
				AppResources.TileScientific,
				AppResources.TileProgrammer,
				AppResources.TileCurrency,
				AppResources.TileUnit };

			defaultCalc.SelectedIndex = settings.DefaultCalcInd;

			Binding defaultCalcSettingsBinding = new Binding("DefaultCalcInd");
			defaultCalcSettingsBinding.Mode = BindingMode.TwoWay;
			defaultCalcSettingsBinding.Source = settings;
			defaultCalc.SetBinding(ListPicker.SelectedIndexProperty, defaultCalcSettingsBinding);

			// Filling the picker raises SelectionChanged once, and setting a stored index other than
			// 0 once more; the count is set past them, so the user's first change is the one saved.
			selectionChangedCalls = 2;
		}

		private void DefaultCalc_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// The SelectionChanged calls made while the constructor fills and binds the picker come
			// from code, not the user; the constructor counts them as two, so the tile is refreshed
			// and the choice saved from the user's first change on.
			if (selectionChangedCalls > 1) {
				// First() throws if there are no active tiles, so the null check below never runs
				// in that case.
				ShellTile mainTile = ShellTile.ActiveTiles.First();

				if (mainTile != null) {
					StandardTileData mainTileData = new StandardTileData {
						BackTitle = "",
						BackContent = "",
					};
					mainTile.Update(mainTileData);
				}

				SaveDefaultCalc();
			}
			selectionChangedCalls++;
		}

		private void SaveDefaultCalc() {
			// The mutex is released only if the save returns; an exception here leaves it held.
			MutexDefaultCalc.WaitOne();
			FileMethods.SaveToIsolatedStorage(settings.DefaultCalc, "DefaultCalc.xml");
			MutexDefaultCalc.ReleaseMutex();
		}

		private void YouTube_Tap(object sender, System.Windows.Input.GestureEventArgs e) {
			try {
				WebBrowserTask webBrowserTask = new WebBrowserTask();

				webBrowserTask.Uri = new Uri("http://m.youtube.com/#/watch?v=VDLPT66t-Fs");
				webBrowserTask.Show();
			} catch {
				//No web browser installed.
			}
		}

	}
}
