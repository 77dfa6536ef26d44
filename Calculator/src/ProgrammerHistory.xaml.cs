/*
 * Shows the programmer calculator's saved history and lets the user copy, delete or reuse an
 * entry. Each visit reads the history list and the saved calculator state from isolated storage on
 * a background worker, then binds the list once loading completes. Leaving the page after that
 * writes the list back. Tapping an entry fits its result to the configured word size, loads it
 * into the state as a new number, saves the state and goes back. Holding an entry sets the other
 * entries to half opacity until its context menu closes.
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
using System.Collections.Generic;
using TranslationLibrary;
using CalculatorLibrary;
using MathLibrary;

namespace Calculator
{
	public partial class ProgrammerHistory : PhoneApplicationPage
	{
        private App app = Application.Current as App;

		General_Settings genSettings = new General_Settings();

		/// <summary>
		/// Set while an entry's context menu is open, so OnBackKeyPress does not leave the page
		/// during that time.
		/// </summary>
		private bool contextMenuOpen = false;

		/// <summary>
		/// Stays false until the background load finishes, so OnNavigatedFrom never writes the list
		/// before it has been read.
		/// </summary>
		private bool historyLoaded = false;

        ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
                
		private ObservableCollection<CalculatorLibrary.Long_History> historyList = new ObservableCollection<CalculatorLibrary.Long_History>();
		/// <summary>
		/// These constructor values are what a tap modifies and saves if ReadState throws.
		/// </summary>
		private CalculatorLibrary.ProgrammerState state = new ProgrammerState(0, 0, "", "0", "", "", true, false, false, false, false);
		private Programmer_Settings settings = new Programmer_Settings();
		
		public ProgrammerHistory()
		{
			InitializeComponent();
            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
            deleteButton.Text = AppResources.AppBarDelete;
            deleteButton.Click += new EventHandler(DeleteAll_Click);
            // Later code reaches this button through ApplicationBar.Buttons[0].
            ApplicationBar.Buttons.Add(deleteButton);
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
            // Reset on each visit, so navigating away before this visit's load completes skips the
            // save.
            historyLoaded = false;
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;

            // File reads run off the UI thread, and the list is bound only in RunWorkerCompleted.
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
            // ItemsSource is set through the dispatcher, while the empty check below runs at once
            // on the loaded list.
            historyListBox.Dispatcher.BeginInvoke(() =>
            {
                historyListBox.ItemsSource = historyList;
            });

            // With no entries, the delete-all button is disabled and the empty message is shown.
            if (historyList.Count == 0)
            {
                ApplicationBarIconButton appBarMenuItem = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                appBarMenuItem.IsEnabled = false;
                noHistory.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// History is written on every navigation away once it has loaded, so single and bulk
        /// deletions persist only through this call.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (historyLoaded)
                SaveHistory();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // The default back navigation is always cancelled. The page leaves only after the
            // swivel-out animation, and while a context menu is open the key does nothing more
            // here.
            e.Cancel = true;

            if (!contextMenuOpen)
            {
                SwivelTransition trans = new SwivelTransition { Mode = SwivelTransitionMode.BackwardOut };
                PhoneApplicationPage next = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
                ITransition turnstileTransition = trans.GetTransition(next);
                turnstileTransition.Completed += (param0, param1) =>
                {
                    turnstileTransition.Stop();

                    // Keeps the page hidden between the end of the animation and the navigation.
                    LayoutRoot.Opacity = 0;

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
			FileMethods.SaveToIsolatedStorage(historyList, "Programmer/History1.xml");
		}

		private void ReadHistory()
		{
			try
			{
				// Any exception is swallowed and historyList keeps its current value, which on the
				// first visit is the empty collection.
				historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Long_History>>("Programmer/History1.xml");
			} 
			catch {}
		}

		private void SaveState()
		{
			FileMethods.SaveToIsolatedStorage(state, "Programmer/State.xml");
		}

		private void ReadState()
		{
			try
			{
				// A failed read leaves state unchanged.
				state = FileMethods.ReadFromIsolatedStorage<CalculatorLibrary.ProgrammerState>("Programmer/State.xml");
			}
			catch { }
		}

		private void HistoryItem_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
			// Taps are ignored while the loaded state records that a bracket was just pressed.
			if (!state.BracketJustPressed)
			{
				long result = ((sender as FrameworkElement).DataContext as Long_History).Result;

                // Maps the stored word-size text to a bit count. For example, "Dword (32 bits)"
                // gives 32, and text matching none of the four cases leaves 0.
                int wordSize = 0;
                switch (settings.WordSize)
                {
                    case "Qword (64 bits)":
                        wordSize = 64;
                        break;
                    case "Dword (32 bits)":
                        wordSize = 32;
                        break;
                    case "Word (16 bits)":
                        wordSize = 16;
                        break;
                    case "Byte (8 bits)":
                        wordSize = 8;
                        break;
                }
                // Number gets the result passed through IntMath.CheckWordSize, while UpdateHistory
                // below gets the unadjusted result as text.
                state.Number = IntMath.CheckWordSize(result, wordSize);
				
				// After an equals press, the old history string is cleared before the tapped value
				// is added.
				if (state.EqualsJustPressed)
					state.HistoryString = "";

				state.UpdateHistory = result.ToString();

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
                    
                    // State is saved before GoBack, so it is on disk when the previous page
                    // appears. Unlike the back key, this path does not check CanGoBack.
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

			// Each entry is cast to ObservableOpacityItem, and the held element must be a
			// TextBlock for the cast below.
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

			// The delete-all button is re-enabled only if entries remain, matching what
			// Delete_Click leaves.
			foreach (ObservableOpacityItem item in historyList)
			{
				item.Opacity = 1;
			}
			TitlePanel.Opacity = 1;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = historyList.Count > 0;
		}

		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			// Copies the equation text, not the result.
			Clipboard.SetText(((sender as FrameworkElement).DataContext as Long_History).Equation);
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			Long_History equation = (sender as FrameworkElement).DataContext as Long_History;

			// The bound list updates at once, but the file changes only on navigation away.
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
                // Only an OK answer clears the list.
                historyList.Clear();

                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                noHistory.Visibility = Visibility.Visible;
            }
        }
	}
}
