/*
 * A Windows Phone page that lists saved unsigned programmer-mode history entries and feeds a
 * chosen result back into the calculator's stored state. On navigation, a BackgroundWorker reads
 * the history list and calculator state from isolated storage, then binds the list and shows the
 * empty message if there is nothing to show. Tapping an entry writes its result into the state,
 * saves the state and goes back. Holding an entry opens a context menu for copy or delete, and the
 * app-bar button clears everything after confirmation. Once loading has finished, the list is
 * saved back on every navigation away.
 */
using CalculatorLibrary;
using MathLibrary;
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using TranslationLibrary;

namespace Calculator
{
    public partial class UProgrammerHistory : PhoneApplicationPage
    {
        private App app = App.Current as App;
        private General_Settings genSettings = new General_Settings();
        private Microsoft.Phone.Shell.ApplicationBarIconButton deleteButton = new Microsoft.Phone.Shell.ApplicationBarIconButton();
        private bool historyLoaded = false;
        private ObservableCollection<ULong_History> historyList = new ObservableCollection<ULong_History>();
        /// <summary>
        /// Default state, replaced by ReadState when State.xml can be read; otherwise these values
        /// are what a tap modifies and saves.
        /// </summary>
        private UProgrammerState state = new UProgrammerState(0, 0, "", "0", "", "", true, false, false, false, false);
        /// <summary>
        /// Its WordSize string picks the bit width applied to a tapped result.
        /// </summary>
        private Programmer_Settings settings = new Programmer_Settings();
        public UProgrammerHistory()
        {
            InitializeComponent();

            // set up the delete button
            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
            deleteButton.Text = AppResources.AppBarDelete;

            deleteButton.Click += DeleteAll_Click;
            ApplicationBar.Buttons.Add(deleteButton);
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Loading runs off the UI thread so the swivel transition below is not blocked by
            // storage reads.
            BackgroundWorker bw = new BackgroundWorker();

            // define the event handlers.
            bw.DoWork += backgroundWorker_DoWork;
            bw.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;

            // start the asynchronous operation.
            historyLoaded = false;
            bw.RunWorkerAsync();

            base.OnNavigatedTo(e);

            // use the built in transition
            var st1 = new SwivelTransition() { Mode = SwivelTransitionMode.In };
            var frame = System.Windows.Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
            var phoneApplicationPage = frame.Content as PhoneApplicationPage;
            // The transition is applied to whatever page the root frame currently shows, which is
            // this page.
            var trans = st1.GetTransition(phoneApplicationPage);
            trans.Completed += delegate
            {
                trans.Stop();
            };
            trans.Begin();
        }


        // this just does the loading
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // History is read before state; both reads fall back silently to the field defaults if
            // they throw.
            ReadHistory();
            ReadState();
        }

        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // do things on the UI thread once the data is loaded
            historyLoaded = true;

            // set the itemssource
            historyListBox.Dispatcher.BeginInvoke(() => { historyListBox.ItemsSource = historyList; });

            // handles stuff if empty
            if (historyList.Count == 0)
            {
                // The delete-all action is disabled and the empty message shown when the loaded
                // list has no entries.
                var btn = (Microsoft.Phone.Shell.ApplicationBarIconButton)ApplicationBar.Buttons[0];
                btn.IsEnabled = false;
                noHistory.Visibility = System.Windows.Visibility.Visible;
            }
        }


        /// <summary>
        /// The history is saved on every navigation away once it has loaded, so single deletions
        /// and clear-all persist between sessions.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Save the history
            if (historyLoaded)
                SaveHistory();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // do the transition here
            e.Cancel = true;

            // While an entry's context menu is open the back press does nothing further here.
            if (!contextMenuOpen)
            {
                // use the build in transition for going back to the main page
                var st1 = new SwivelTransition() { Mode = SwivelTransitionMode.FullScreenOut };
                var frame = System.Windows.Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
                var phoneApplicationPage = frame.Content as PhoneApplicationPage;
                var trans = st1.GetTransition(phoneApplicationPage);
                trans.Completed += delegate
                {
                    trans.Stop();
                    // The page is hidden before GoBack so it does not reappear in its final
                    // transition frame.
                    LayoutRoot.Opacity = 0;

                    if (NavigationService.CanGoBack)
                        NavigationService.GoBack();
                };
                trans.Begin();
            }
        }

        // ____________________________ Read and Write and Misc __________________________
        private void SaveHistory()
        {
            // use IsolatedStorage to store the history
            FileMethods.SaveToIsolatedStorage(historyList, "UProgrammer/History1.xml");
        }

        private void ReadHistory()
        {
            try
            {
                // Replaces the whole collection rather than filling the existing one.
                historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<ULong_History>>("UProgrammer/History1.xml");
            }

            catch
            {
            }
        }

        private void SaveState()
        {
            FileMethods.SaveToIsolatedStorage(state, "UProgrammer/State.xml");
        }

        private void ReadState()
        {
            try
            {
                state = FileMethods.ReadFromIsolatedStorage<UProgrammerState>("UProgrammer/State.xml");
            }

            catch
            {
            }
        }


        // ____________________________ Events __________________________
        private void HistoryItem_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Taps are ignored while the stored state says a bracket was just pressed.
            if (!state.BracketJustPressed)
            {
                var tmp = (sender as FrameworkElement).DataContext as ULong_History;
                var res = tmp.Result;

                // Stays 0 if WordSize matches none of the four strings; for example, "Dword (32
                // bits)" gives 32.
                var bits = 0;
                switch (settings.WordSize)
                {
                    case "Qword (64 bits)":
                        bits = 64;
                        break;
                    case "Dword (32 bits)":
                        bits = 32;
                        break;
                    case "Word (16 bits)":
                        bits = 16;
                        break;
                    case "Byte (8 bits)":
                        bits = 8;
                        break;
                }

                // The tapped result and the chosen width go to UIntMath.CheckWordSize, whose
                // return becomes the current number.
                state.Number = UIntMath.CheckWordSize(res, bits);

                // reinitiate history string because it removes the equation
                if (state.EqualsJustPressed)
                {
                    state.HistoryString = "";
                }

                // The result's text is handed to the state as its history update.
                state.UpdateHistory = res.ToString();

                // These flags make the loaded value behave as a freshly entered number, so the
                // next digit starts a new number and no pending post-function text remains.
                state.NewNumber = true;
                state.OperationJustPressed = false;
                state.EqualsJustPressed = false;
                state.PostFunction = "";

                // use the build in transition for going back to the main page
                var st1 = new SwivelTransition() { Mode = SwivelTransitionMode.FullScreenOut };
                var frame = System.Windows.Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
                var phoneApplicationPage = frame.Content as PhoneApplicationPage;
                var trans = st1.GetTransition(phoneApplicationPage);
                trans.Completed += delegate
                {
                    trans.Stop();
                    // State is saved inside the completion handler, before GoBack, so the
                    // calculator page reads the updated state; the history itself is saved by
                    // OnNavigatedFrom.
                    SaveState();
                    LayoutRoot.Opacity = 0;

                    NavigationService.GoBack();
                };
                trans.Begin();
            }
        }


        /// <summary>
        /// Set while an entry's context menu is open; OnBackKeyPress checks it.
        /// </summary>
        bool contextMenuOpen = false;

        private void HistoryItem_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            contextMenuOpen = true;
            for (var i = 0; i < historyList.Count; i++)
            {
                // Every entry is dimmed, then the held TextBlock alone is set back to full
                // opacity.
                historyList[i].Opacity = .5;
            }
            ((TextBlock)sender).Opacity = 1;
            // Delete-all is also disabled while the menu is open.
            TitlePanel.Opacity = .5;
            ((Microsoft.Phone.Shell.ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
        }

        private void ContextMenu_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            contextMenuOpen = false;
            for (var i = 0; i < historyList.Count; i++)
            {
                historyList[i].Opacity = 1;
            }
            TitlePanel.Opacity = 1;
            ((Microsoft.Phone.Shell.ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = historyList.Count > 0;
        }

        private void Copy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var entry = (sender as FrameworkElement).DataContext as ULong_History;
            // Copies the entry's equation text, not just its result.
            System.Windows.Clipboard.SetText(entry.Equation);
        }

        private void Delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var tmp = (sender as FrameworkElement).DataContext as ULong_History;
            // Removal is by reference to the bound entry; the change persists only through
            // SaveHistory on navigation away.
            historyList.Remove(tmp);

            if (historyList.Count == 0)
            {
                ((Microsoft.Phone.Shell.ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                noHistory.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void DeleteAll_Click(object sender, EventArgs e)
        {
            // confirm deletion
            var res = System.Windows.MessageBox.Show(AppResources.MessageBoxDeleteHistory, AppResources.MessageBoxAreYouSure, System.Windows.MessageBoxButton.OKCancel);

            // Only OK clears; Cancel leaves the list and button unchanged.
            if (res == System.Windows.MessageBoxResult.OK)
            {
                historyList.Clear();
                ((Microsoft.Phone.Shell.ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                noHistory.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
