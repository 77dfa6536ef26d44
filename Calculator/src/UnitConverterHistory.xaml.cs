/*
 * Shows the saved unit-conversion history and lets the user reuse, copy or delete entries. On each
 * navigation to the page, a BackgroundWorker reads the history list and the calculator state from
 * isolated storage, and its completion handler binds the list and handles the empty case. Tapping
 * an entry or choosing to use its converted result writes that number into the state, saves the
 * state after a swivel animation and goes back. Deletions change only the in-memory list, which is
 * written back on navigating away once loading has finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.ComponentModel;
using System.Xml.Serialization;

using CalculatorLibrary;
using TranslationLibrary;

namespace Calculator {
	public partial class UnitConverterHistory : PhoneApplicationPage {
		App app = Application.Current as App;
		General_Settings genSettings = new General_Settings();

		/// <summary>
		/// Set while an entry's context menu is open (from Hold until ContextMenu_Closed); the back
		/// key does nothing while it is true.
		/// </summary>
		bool contextMenuOpen = false;
		bool historyLoaded = false;

		/// <summary>
		/// Added to the application bar in the constructor; the other handlers reach it again
		/// through ApplicationBar.Buttons[0].
		/// </summary>
		ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();

		System.Collections.ObjectModel.ObservableCollection<Double_History_C> historyList = new System.Collections.ObjectModel.ObservableCollection<Double_History_C>();

		/// <summary>
		/// The starting state is kept if ReadState fails, so taps on entries still have a state to
		/// change and save.
		/// </summary>
		BasicState state = new BasicState(0, 0, "0", "", "0", "", "", true, false, false, false, false);

		public UnitConverterHistory() {

			InitializeComponent();

			deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.RelativeOrAbsolute);
			deleteButton.Text = AppResources.AppBarDelete;
			deleteButton.Click += new EventHandler(DeleteAll_Click);
			ApplicationBar.Buttons.Add(deleteButton);
		}

		protected override void OnNavigatedTo(NavigationEventArgs e) {
			BackgroundWorker bw = new BackgroundWorker();

			// define the BackgroundWorker event handlers
			bw.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
			// Reset before each load, so navigating away while the worker is still reading does
			// not overwrite the file with the list as it was before the read.
			historyLoaded = false;
			bw.RunWorkerAsync();

			base.OnNavigatedTo(e);

			SwivelTransition t = new SwivelTransition();
			t.Mode = SwivelTransitionMode.ForwardIn;
			PhoneApplicationPage page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
			ITransition trans = t.GetTransition(page);
			trans.Completed += delegate {
				trans.Stop();
			};
			trans.Begin();
		}

		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
			// Runs on the worker thread; each read replaces its field or, on failure, leaves the
			// field's earlier value in place.
			ReadHistory();
			ReadState();
		}

		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			// The list is bound only after both reads have finished, so the ListBox gets the
			// collection that ReadHistory assigned rather than the initial empty one.
			historyListBox.Dispatcher.BeginInvoke(() => historyListBox.ItemsSource = historyList);
			historyLoaded = true;

			// With no entries, delete-all is disabled and the empty-history message is shown.
			if (historyList.Count == 0) {
				ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
				deleteButton.IsEnabled = false;

				noHistory.Visibility = System.Windows.Visibility.Visible;
			}
		}
		
		protected override void OnNavigatedFrom(NavigationEventArgs e) {
			base.OnNavigatedFrom(e);

			// Saving on every navigation away keeps deletions; no save happens before loading
			// finishes, as it would write the empty starting list.
			if (historyLoaded) {
				SaveHistory();
			}
		}

		protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e) {
			// The system back is always cancelled; the page goes back itself once the BackwardOut
			// swivel completes, and not at all while a context menu is open.
			e.Cancel = true;

			if (!contextMenuOpen) {
				SwivelTransition t = new SwivelTransition();
				t.Mode = SwivelTransitionMode.BackwardOut;
				PhoneApplicationPage page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
				ITransition trans = t.GetTransition(page);
				trans.Completed += delegate {
					trans.Stop();
					// The page is hidden after the animation and before GoBack.
					LayoutRoot.Opacity = 0;
					if (NavigationService.CanGoBack) {
						NavigationService.GoBack();
					}
				};
				trans.Begin();
			}
		}

		#region SERIALISING

		private void SaveHistory() {
			// Writes the whole list, replacing the earlier file contents.
			FileMethods.SaveToIsolatedStorage(historyList, "UnitConverter/History1.xml");
		}

		private void ReadHistory() {
			try {
				// If this throws, for example when no history file exists yet, historyList stays
				// the empty collection from the field initializer.
				historyList = FileMethods.ReadFromIsolatedStorage<System.Collections.ObjectModel.ObservableCollection<Double_History_C>>("UnitConverter/History1.xml");
			} catch {
			}
		}

		private void SaveState() {
			FileMethods.SaveToIsolatedStorage(state, "UnitConverter/State.xml");
		}

		private void ReadState() {
			try {
				state = FileMethods.ReadFromIsolatedStorage<BasicState>("UnitConverter/State.xml");
			} catch {
			}
		}

		#endregion

		#region USING AND DELETING

		private void HistoryItem_Tap(object sender, System.Windows.Input.GestureEventArgs e) {
			// The tap is ignored while the state says a bracket was just pressed.
			if (!state.BracketJustPressed) {
				double n = (((FrameworkElement)sender).DataContext as Double_History_C).Result;

				if (state.EqualsJustPressed) {
					// After equals, the old history string is cleared so the reused number starts
					// a fresh line.
					state.HistoryString = "";
				}

				state.Number = n;
				// The number is stored as its string form, e.g. 2.5 becomes "2.5".
				state.UpdateHistory = n + "";
				state.NewNumber = true;
				state.OperationJustPressed = false;
				state.EqualsJustPressed = false;
				state.PostFunction = "";

				SwivelTransition t = new SwivelTransition();
				t.Mode = SwivelTransitionMode.BackwardOut;
				PhoneApplicationPage page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
				ITransition trans = t.GetTransition(page);
				trans.Completed += delegate {
					trans.Stop();
					// The state is saved only when the animation ends, just before navigating
					// back.
					SaveState();
					LayoutRoot.Opacity = 0;
					NavigationService.GoBack();
				};
				trans.Begin();
			}
		}

		private void HistoryItem_Hold(object sender, System.Windows.Input.GestureEventArgs e) {
			contextMenuOpen = true;

			// Every entry is set to half opacity first, then the held panel is put back to full
			// opacity, so it stands out while the menu is open.
			for (int i = 0; i < historyList.Count; i++) {
				historyList[i].Opacity = 0.5;
			}

			((StackPanel)sender).Opacity = 1;

			TitlePanel.Opacity = 0.5;

			ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
			deleteButton.IsEnabled = false;
		}

		private void ContextMenu_Closed(object sender, RoutedEventArgs e) {
			contextMenuOpen = false;

			for (int i = 0; i < historyList.Count; i++) {
				historyList[i].Opacity = 1;
			}
			TitlePanel.Opacity = 1;

			ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
			// Delete-all is re-enabled only if entries remain.
			deleteButton.IsEnabled = historyList.Count > 0;
		}

		private void Copy_Click(object sender, RoutedEventArgs e) {
			// Copies the entry's equation and conversion as two lines.
			Clipboard.SetText(((sender as FrameworkElement).DataContext as Double_History_C).Equation
				+ "\n" + ((sender as FrameworkElement).DataContext as Double_History_C).Conversion);
		}

		private void Delete_Click(object sender, RoutedEventArgs e) {
			Double_History_C dh = ((sender as FrameworkElement).DataContext as Double_History_C);

			// Removes the entry only from memory; the file is rewritten in OnNavigatedFrom.
			historyList.Remove(dh);

			if (historyList.Count == 0) {
				ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
				deleteButton.IsEnabled = false;

				noHistory.Visibility = System.Windows.Visibility.Visible;
			}
		}

		private void UseResult_Click(object sender, RoutedEventArgs e) {
			if (!state.BracketJustPressed) {
				// Same steps as HistoryItem_Tap, except that it uses the entry's converted value
				// instead of Result.
				double n = ((sender as FrameworkElement).DataContext as Double_History_C).ConvertedResult;

				if (state.EqualsJustPressed) {
					state.HistoryString = "";
				}

				state.Number = n;
				state.UpdateHistory = n + "";
				state.NewNumber = true;
				state.OperationJustPressed = false;
				state.EqualsJustPressed = false;
				state.PostFunction = "";

				SwivelTransition t = new SwivelTransition();
				t.Mode = SwivelTransitionMode.BackwardOut;
				PhoneApplicationPage page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
				ITransition trans = t.GetTransition(page);
				trans.Completed += delegate {
					trans.Stop();
					SaveState();
					LayoutRoot.Opacity = 0;
					NavigationService.GoBack();
				};
				trans.Begin();
			}
		}

		private void DeleteAll_Click(object sender, EventArgs e) {
			MessageBoxResult msgboxResult = MessageBox.Show(AppResources.MessageBoxDeleteHistory, AppResources.MessageBoxAreYouSure, MessageBoxButton.OKCancel);

			// On Cancel nothing changes; on OK the list is cleared in memory and saved on
			// navigating away.
			if (msgboxResult == MessageBoxResult.OK) {
				historyList.Clear();

				ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
				deleteButton.IsEnabled = false;

				noHistory.Visibility = System.Windows.Visibility.Visible;
			}
		}

		#endregion

	}
}
