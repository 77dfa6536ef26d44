/*
 * Shows the saved currency-conversion history and lets the user reuse, copy or delete its entries.
 * On arrival a BackgroundWorker reads the history list and the calculator state from isolated
 * storage. When it completes, the list is bound to the list box and historyLoaded is set, which
 * allows OnNavigatedFrom to write the list back. Tapping an item or choosing use-result puts a
 * number into the shared state, saves that state after a backward swivel, and goes back.
 * contextMenuOpen, set on hold and cleared when the menu closes, stops the back key from
 * navigating while a menu is up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using CalculatorLibrary;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls.Toolkit;
using System.ComponentModel;
using System.Collections.ObjectModel;
using TranslationLibrary;

namespace Calculator
{
    public partial class CurrencyHistory : PhoneApplicationPage
    {
        /// <summary>
        /// True from HistoryItem_Hold until ContextMenu_Closed; OnBackKeyPress skips its own
        /// navigation while it is true.
        /// </summary>
        bool contextMenuOpen;
        /// <summary>
        /// Set once the background read of the history has completed, so the list may be saved.
        /// </summary>
        bool historyLoaded;
        App app = Application.Current as App;
        CalculatorLibrary.General_Settings genSettings = new CalculatorLibrary.General_Settings();
        ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
        /// <summary>
        /// ReadHistory replaces this instance; if the read throws, this empty collection remains
        /// and the page shows no entries.
        /// </summary>
        ObservableCollection<Double_History_C> historyList = new ObservableCollection<Double_History_C>();
        /// <summary>
        /// Default state kept when State.xml cannot be read; the tap and use-result handlers edit
        /// it and SaveState writes it back.
        /// </summary>
        BasicState state = new BasicState(0, 0, "0", "", "0", "", "", true, false, false, false, false);

        // Constructor
        public CurrencyHistory()
        {
            InitializeComponent();

            // The button is created in code and appended to the app bar. Later handlers fetch
            // Buttons[0] and cast it as this delete button, so it must stay the first button.
            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
            deleteButton.Text = AppResources.AppBarDelete;
            deleteButton.Click += new EventHandler(DeleteAll_Click);

            ApplicationBar.Buttons.Add(deleteButton);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {

            // Cleared before the read starts, so leaving the page before the worker finishes does
            // not overwrite the stored file with the empty starting list.
            historyLoaded = false;
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            backgroundWorker.RunWorkerAsync();

            base.OnNavigatedTo(e);

            // Plays the swivel-in on the page now shown by the frame, and stops the transition
            // once it has completed.
            SwivelTransition st = new SwivelTransition();
            st.Mode = SwivelTransitionMode.BackwardIn;
            PhoneApplicationPage pg = (((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage);
            ITransition trans = st.GetTransition(pg);
            trans.Completed += delegate
            {
                trans.Stop();

            };
            trans.Begin();


        }

        /// <summary>
        /// Runs off the UI thread; both reads replace their fields and swallow any exception, so a
        /// missing file simply keeps the defaults.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadHistory();
            ReadState();
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            historyLoaded = true;
            // The binding is set here because ReadHistory put a new collection into the field.
            // Binding that instance is what lets later Remove and Clear calls appear in the list.
            historyListBox.Dispatcher.BeginInvoke(delegate
            {
                historyListBox.ItemsSource = historyList;
            });

            // With no history, delete-all is disabled and the empty-list notice is shown.
            if (historyList.Count == 0)
            {
                ApplicationBarIconButton b = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                b.IsEnabled = false;
                noHistory.Visibility = Visibility.Visible;
            }
        }

        // Writes back the history when it is removed from the page
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Saves on navigation away once the history has been read, so deletions made on this
            // page persist.
            if (historyLoaded) SaveHistory();
        }


        // Back button handler that makes it act in a different way on history
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Default back navigation is always cancelled. The page goes back itself after its
            // swivel-out, and does nothing while a context menu is open.
            e.Cancel = true;

            if (!contextMenuOpen)
            {
                SwivelTransition st = new SwivelTransition();
                st.Mode = SwivelTransitionMode.BackwardOut;
                PhoneApplicationPage pg = (((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage);
                ITransition trans = st.GetTransition(pg);
                trans.Completed += delegate
                {
                    trans.Stop();
                    // Keeps the page hidden after the stopped transition until GoBack takes
                    // effect.
                    LayoutRoot.Opacity = 0;
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                };
                trans.Begin();
            }
        }

        #region Handling the History

        // Saves the history on the leaving of the page
        private void SaveHistory()
        {
            // Writes the whole collection over History1.xml, so removals and clears made on this
            // page replace what was stored.
            FileMethods.SaveToIsolatedStorage(historyList, "Currency/History1.xml");
        }

        // Reads the history on the reloading of the page
        private void ReadHistory()
        {
            try
            {
                // Any failure leaves the current collection untouched because the exception is
                // discarded.
                historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Double_History_C>>("Currency/History1.xml");
            }
            catch (Exception) { }
        }

        private void SaveState()
        {
            // Called only from the transition-completed handlers, just before GoBack.
            FileMethods.SaveToIsolatedStorage(state, "Currency/State.xml");
        }

        private void ReadState()
        {
            try
            {
                state = FileMethods.ReadFromIsolatedStorage<BasicState>("Currency/State.xml");
            }
            catch (Exception) { }
        }

        #endregion

        // Updates the state of the program to the state saved for this history item.
        private void HistoryItem_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Nothing happens while BracketJustPressed is set. Otherwise, for example, an item
            // with Result 12.5 gives Number 12.5, UpdateHistory "12.5" (formatted with the current
            // culture) and NewNumber true.
            if (!state.BracketJustPressed)
            {
                double number = ((sender as FrameworkElement).DataContext as Double_History_C).Result;
                state.Number = number;

                // When the last step was equals, the old history string is cleared before the
                // reused number is applied.
                if (state.EqualsJustPressed == true) state.HistoryString = "";
                
                state.UpdateHistory = number.ToString();
                state.NewNumber = true;
                state.OperationJustPressed = false;
                state.EqualsJustPressed = false;
                state.PostFunction = "";

                // Navigate 
                SwivelTransition st = new SwivelTransition();
                st.Mode = SwivelTransitionMode.BackwardOut;
                PhoneApplicationPage pg = (((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage);
                ITransition trans = st.GetTransition(pg);
                trans.Completed += delegate
                {
                    trans.Stop();
                    // The state is saved after the animation and right before GoBack, so it is
                    // written only when the page actually leaves.
                    SaveState();
                    LayoutRoot.Opacity = 0;
                    NavigationService.GoBack();
                };
                trans.Begin();
            }
        }

        #region Context Menu Events

        // Formats the background (makes visiable and out of focus) when pressed
        private void HistoryItem_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            
            // Dims every item through its Opacity property, restores the held panel to full
            // opacity, dims the title, and disables delete-all while the menu is up.
            contextMenuOpen = true;

            for (int i = 0; i < historyList.Count; i++)
            {
                historyList[i].Opacity = 0.5;
            }
            ((StackPanel)sender).Opacity = 1.0;

           
            TitlePanel.Opacity = 0.5;

            ApplicationBarIconButton b = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            b.IsEnabled = false;
        }

        // Reset the background's opacity back to 100%
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Reverses the dimming done in HistoryItem_Hold.
            contextMenuOpen = false;
            for (int i = 0; i < historyList.Count; i++)
            {
                historyList[i].Opacity = 1.0;
            }

            TitlePanel.Opacity = 1.0;

            ApplicationBarIconButton b = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            // Re-enables delete-all unless the list is now empty after a delete from the menu.
            b.IsEnabled = historyList.Count > 0;
        }

        // Copys the string to the clipboard
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the equation and the conversion text, separated by a newline.
            Clipboard.SetText(((sender as FrameworkElement).DataContext as Double_History_C).Equation + "\n" +
                ((sender as FrameworkElement).DataContext as Double_History_C).Conversion);
        }

        // Removes the element from the list of content
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The item comes from the menu item's DataContext. Removing it from the bound
            // collection also removes it from the list box, and the change is saved when the page
            // is left.
            Double_History_C history = (sender as FrameworkElement).DataContext as Double_History_C;

            historyList.Remove(history);

            // If it is empty, disable app bar button
            if (historyList.Count == 0)
            {
                ApplicationBarIconButton b = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                b.IsEnabled = false;
                noHistory.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same flow as HistoryItem_Tap, but it uses ConvertedResult instead of Result.
        /// </summary>
        void UseResult_Click(object sender, RoutedEventArgs e)
        {
            if (!state.BracketJustPressed)
            {
                // get the number from the list
                double number = ((sender as FrameworkElement).DataContext as Double_History_C).
                    ConvertedResult;
                state.Number = number;


                // Map all values accordingly
                if (state.EqualsJustPressed == true) state.HistoryString = "";

                state.UpdateHistory = number.ToString();
                state.NewNumber = true;
                state.OperationJustPressed = false;
                state.EqualsJustPressed = false;
                state.PostFunction = "";



                // Navigate 
                SwivelTransition st = new SwivelTransition();
                st.Mode = SwivelTransitionMode.BackwardOut;
                PhoneApplicationPage pg = (((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage);
                ITransition trans = st.GetTransition(pg);
                trans.Completed += delegate
                {
                    trans.Stop();
                    SaveState();
                    LayoutRoot.Opacity = 0;
                    NavigationService.GoBack();
                };
                trans.Begin();
            }
        }

        #endregion

        #region Global Events

        // Asks for confirmation, then deletes the whole history.
        private void DeleteAll_Click(object sender, EventArgs e)
        {
            // Only OK clears the list; cancelling leaves it unchanged. The cleared list is
            // persisted by OnNavigatedFrom once historyLoaded is true.
            MessageBoxResult r = MessageBox.Show(AppResources.MessageBoxDeleteHistory, AppResources.MessageBoxAreYouSure, MessageBoxButton.OKCancel);
            if (r == MessageBoxResult.OK)
            {
                historyList.Clear();
                ApplicationBarIconButton b = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                b.IsEnabled = false;
                noHistory.Visibility = Visibility.Visible;
            }
        }

        #endregion
    }
}
