/*
 * Shows the scientific calculator's saved history of double results and lets the user copy, delete
 * or reuse an entry. Each visit reads the history and the saved scientific state from isolated
 * storage on a background worker, then binds the list when that completes. Leaving the page after
 * loading writes the list back. Tapping an entry puts its result into the state as a new number,
 * saves the state and returns to the previous page. Holding an entry lowers the others' opacity
 * until its context menu closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TranslationLibrary;
using CalculatorLibrary;

namespace Calculator
{
	public partial class ScientificHistory : PhoneApplicationPage
	{
        private App app = Application.Current as App;

		General_Settings genSettings = new General_Settings();

		/// <summary>
		/// True while an entry's context menu is open. The back key then does not leave the page.
		/// </summary>
		private bool contextMenuOpen = false;

		/// <summary>
		/// Guards OnNavigatedFrom, so an unread list never overwrites the stored history.
		/// </summary>
		private bool historyLoaded = false;

        ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();

		private ObservableCollection<Double_History> historyList = new ObservableCollection<Double_History>();
		/// <summary>
		/// Used as-is by a tap if ReadState throws.
		/// </summary>
		private ScientificState state = new ScientificState(0, 0, "0", "", "0", "", "", true, false, false, false, false);
		
		public ScientificHistory()
		{
			InitializeComponent();
            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
            deleteButton.Text = AppResources.AppBarDelete;
            deleteButton.Click += new EventHandler(DeleteAll_Click);
            // Later handlers reach this button as ApplicationBar.Buttons[0].
            ApplicationBar.Buttons.Add(deleteButton);
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
            // Cleared on every visit, so leaving before this visit's load finishes saves nothing.
            historyLoaded = false;
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;

            backgroundWorker.RunWorkerAsync();

            base.OnNavigatedTo(e);

            SwivelTransition trans = new SwivelTransition { Mode = SwivelTransitionMode.In };
            PhoneApplicationPage next = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
            ITransition turnstileTransition = trans.GetTransition(next);

            turnstileTransition.Completed += (param0, param1) =>
            {
                turnstileTransition.Stop();
            };
            turnstileTransition.Begin();
		}
        
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadHistory();
            ReadState();
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            historyLoaded = true;
            // The list is bound through the dispatcher, while the empty check below runs
            // immediately.
            historyListBox.Dispatcher.BeginInvoke(() =>
            {
                historyListBox.ItemsSource = historyList;
            });

            if (historyList.Count == 0)
            {
                ApplicationBarIconButton appBarMenuItem = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                appBarMenuItem.IsEnabled = false;
                noHistory.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Writing history here, once it has loaded, is what makes single and bulk deletions
        /// persist.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (historyLoaded)
                SaveHistory();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back is always cancelled here. Navigation happens only after the swivel-out
            // animation, and not at all while a context menu is open.
            e.Cancel = true;

            if (!contextMenuOpen)
            {
                SwivelTransition trans = new SwivelTransition { Mode = SwivelTransitionMode.BackwardOut };
                PhoneApplicationPage next = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
                ITransition turnstileTransition = trans.GetTransition(next);
                turnstileTransition.Completed += (param0, param1) =>
                {
                    turnstileTransition.Stop();

                    LayoutRoot.Opacity = 0;

                    // Without a back entry, the animation ends and the page stays hidden at
                    // opacity 0.
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                };
                turnstileTransition.Begin();
                
            }
        }

		private void SaveHistory()
		{
			FileMethods.SaveToIsolatedStorage(historyList, "Scientific/History1.xml");
		}

		private void ReadHistory()
		{
			try
			{
				// On any exception, historyList keeps its previous value, initially an empty
				// collection.
				historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Double_History>>("Scientific/History1.xml");
			}
			catch { }
		}

		private void SaveState()
		{
			FileMethods.SaveToIsolatedStorage(state, "Scientific/State.xml");
		}

		private void ReadState()
		{
			try
			{
				// If reading fails, the existing state object is kept.
				state = FileMethods.ReadFromIsolatedStorage<CalculatorLibrary.ScientificState>("Scientific/State.xml");
			}
			catch { }
		}

		private void HistoryItem_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
			// Ignored while the state says a bracket was just pressed.
			if (!state.BracketJustPressed)
			{
				double result = ((sender as FrameworkElement).DataContext as Double_History).Result;
					
				// The double result is stored as-is, with no word-size adjustment.
				state.Number = result;
				
				// A just-finished equals clears the old history string first.
				if (state.EqualsJustPressed)
					state.HistoryString = "";

				state.UpdateHistory = result.ToString();

				// The value counts as a new entry with no pending operation or post function.
				state.NewNumber = true;
				state.OperationJustPressed = false;
				state.EqualsJustPressed = false;
				state.PostFunction = "";

                SwivelTransition trans = new SwivelTransition { Mode = SwivelTransitionMode.BackwardOut };
                PhoneApplicationPage next = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
                ITransition turnstileTransition = trans.GetTransition(next);
                turnstileTransition.Completed += (param0, param1) =>
                {
                    turnstileTransition.Stop();
                    
                    // Saving before GoBack puts the state on disk before the previous page shows.
                    // This path skips the CanGoBack check.
                    SaveState();

                    LayoutRoot.Opacity = 0;

                    NavigationService.GoBack();
                };
                turnstileTransition.Begin();
			}
		}

		private void HistoryItem_Hold(object sender, System.Windows.Input.GestureEventArgs e)
		{
			contextMenuOpen = true;

			// Entries must be castable to ObservableOpacityItem, and the sender must be a
			// TextBlock.
			foreach (ObservableOpacityItem item in historyList)
			{
				item.Opacity = 0.5;
			}
			((TextBlock)sender).Opacity = 1;

			TitlePanel.Opacity = 0.5;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
		}

		private void ContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			contextMenuOpen = false;

			foreach (ObservableOpacityItem item in historyList)
			{
				item.Opacity = 1;
			}
			// Restoring opacity also re-enables delete-all, but only if entries remain.
			TitlePanel.Opacity = 1;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = historyList.Count > 0;
		}

		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			// Copies the equation text rather than the result.
			Clipboard.SetText(((sender as FrameworkElement).DataContext as Double_History).Equation);
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			Double_History equation = (sender as FrameworkElement).DataContext as Double_History;

			// The file is updated later, on navigation away.
			historyList.Remove(equation);

            if (historyList.Count == 0)
            {
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                noHistory.Visibility = Visibility.Visible;
            }
		}

        private void DeleteAll_Click(object sender, EventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(AppResources.MessageBoxDeleteHistory, AppResources.MessageBoxAreYouSure, MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                // Clears the list only after OK.
                historyList.Clear();

                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                noHistory.Visibility = Visibility.Visible;
            }
        }
	}
}
