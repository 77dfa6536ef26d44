using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CalculatorLibrary;

namespace Calculator
{
    public partial class BasicHistory : PhoneApplicationPage
    {
        private bool contextMenuOpen = false;
        private bool historyLoaded = false;
        private App app = Application.Current as App;
        private General_Settings genSettings = new General_Settings();
        private ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
        private ObservableCollection<Double_History> historyList = new ObservableCollection<Double_History>();
        private BasicStateTax state = new BasicStateTax(0, 0, "0", "", "0", "", "", "", true, false, false, false, false);

        public BasicHistory()
        {
            InitializeComponent();

            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
            deleteButton.Text = TranslationLibrary.AppResources.AppBarDelete;
            deleteButton.Click += DeleteAll_Click;
            ApplicationBar.Buttons.Add(deleteButton);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Start to load the history list and state for this page in the background
            historyLoaded = false;
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            backgroundWorker.RunWorkerAsync();

            base.OnNavigatedTo(e);
            SwivelTransition trans = new SwivelTransition { Mode = SwivelTransitionMode.BackwardIn };
            PhoneApplicationPage page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
            ITransition transition = trans.GetTransition(page);
            transition.Completed += delegate
            {
                transition.Stop();
            };
            transition.Begin();
        }

        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Load the history and state
            ReadHistory();
            ReadState();
        }

        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            historyLoaded = true;
            // Bind the data to the history list
            historyListBox.Dispatcher.BeginInvoke(delegate
            {
                // RunWorkerCompleted is normally raised on the UI thread when the worker was
                // started there, so the list is bound only after ReadHistory has replaced
                // historyList; binding earlier would attach the empty placeholder collection.
                historyListBox.ItemsSource = historyList;
            });

            // If there is no history then disable the delete all button and show a message
            if (historyList.Count == 0)
            {
                ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                deleteButton.IsEnabled = false;
                noHistory.Visibility = System.Windows.Visibility.Visible;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // History is saved on every navigation away once it has loaded, including edits made
            // by delete and delete-all.
            if (historyLoaded)
                SaveHistory();
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Back is always cancelled so the swivel animation can play first; navigation happens
            // in the Completed handler instead.
            e.Cancel = true;

            // While a context menu is open the back key only closes the menu, so no transition or
            // navigation is started here.
            if (contextMenuOpen == false)
            {
                SwivelTransition trans = new SwivelTransition { Mode = SwivelTransitionMode.BackwardOut };
                PhoneApplicationPage page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
                ITransition transition = trans.GetTransition(page);
                transition.Completed += delegate
                {
                    transition.Stop();
                    // The page is hidden after the animation so it does not flash back to full
                    // opacity before the frame leaves it.
                    LayoutRoot.Opacity = 0;
                    if (NavigationService.CanGoBack)
                        NavigationService.GoBack();
                };
                transition.Begin();
            }
        }

        private void SaveHistory()
        {
            FileMethods.SaveToIsolatedStorage<ObservableCollection<Double_History>>(historyList, "Basic/History1.xml");
        }

        private void ReadHistory()
        {
            // If the file is missing or unreadable the exception is swallowed and the empty
            // collection from the field initialiser stays, so the page shows "no history".
            try { historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Double_History>>("Basic/History1.xml"); }
            catch { }
        }

        private void SaveState()
        {
            FileMethods.SaveToIsolatedStorage<BasicStateTax>(state, "Basic/StateTax.xml");
        }

        private void ReadState()
        {
            // On a read failure the default state from the field initialiser is kept, and a tap on
            // an item would then save that default state over nothing.
            try { state = FileMethods.ReadFromIsolatedStorage<BasicStateTax>("Basic/StateTax.xml"); }
            catch {}
        }

        /* Event handlers */

        private void HistoryItem_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Taps are ignored while the calculator is waiting just after a bracket, so a recalled
            // value cannot be inserted at that point.
            if (state.BracketJustPressed == false)
            {
                // Get the value for the selected history item
                double value = (((FrameworkElement)sender).DataContext as Double_History).Result;

                // Set up the state and find function
                state.Number = value;
                // After equals, the previous expression is finished, so the recalled value starts
                // a fresh history line instead of being appended.
                if (state.EqualsJustPressed == true)
                    state.HistoryString = "";
                state.UpdateHistory = value.ToString();
                // NewNumber makes the next digit typed on the calculator replace the recalled
                // value rather than extend it.
                state.NewNumber = true;
                state.OperationJustPressed = false;
                state.EqualsJustPressed = false;
                state.PostFunction = "";

                SwivelTransition trans = new SwivelTransition { Mode = SwivelTransitionMode.BackwardOut };
                PhoneApplicationPage page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
                ITransition transition = trans.GetTransition(page);
                transition.Completed += delegate
                {
                    transition.Stop();
                    // State is saved only once the animation ends and just before GoBack, so the
                    // calculator page reads the updated state when it is shown again.
                    SaveState();
                    LayoutRoot.Opacity = 0;
                    NavigationService.GoBack();
                };
                transition.Begin();
            }
        }

        private void HistoryItem_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Set up variables to reflect that a context menu is open
            contextMenuOpen = true;

            // Dim out the history items that were not selected
            for (int i = 0; i < historyList.Count; i++)
            {
                // Dimming goes through the bound Opacity property of each item, so the template
                // reflects it; the held TextBlock is then set directly to 1.
                historyList[i].Opacity = 0.5;
            }

            // Highlight the selected history item
            ((TextBlock)sender).Opacity = 1;

            // Dim out the title
            TitlePanel.Opacity = 0.5;

            // Disable the app bar
            ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            deleteButton.IsEnabled = false;
        }

        void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Set up variables to reflect that a context menu is closed
            contextMenuOpen = false;

            // Reset opacity of history items
            for (int i = 0; i < historyList.Count; i++)
                historyList[i].Opacity = 1;

            // Reset the opacity of the title
            TitlePanel.Opacity = 1;

            // Enable the app bar, unless the list was emptied from the menu
            ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            deleteButton.IsEnabled = historyList.Count > 0;
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Copy the selected equation to the clipboard
            Clipboard.SetText((((FrameworkElement)sender).DataContext as Double_History).Equation);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Remove the selected history item from the list
            Double_History historyItem = (((FrameworkElement)sender).DataContext as Double_History);
            // Removal is from the bound collection, so the item disappears from the page; the
            // change is written to storage only when the page is left.
            historyList.Remove(historyItem);

            // If there is no more history then disable the delete all button and show a message
            if (historyList.Count == 0)
            {
                ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                deleteButton.IsEnabled = false;
                noHistory.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void DeleteAll_Click(object sender, EventArgs e)
        {
            // Confirm the intent to clear history
            MessageBoxResult messageBoxResult = MessageBox.Show(TranslationLibrary.AppResources.MessageBoxDeleteHistory, TranslationLibrary.AppResources.MessageBoxAreYouSure, MessageBoxButton.OKCancel);

            if (messageBoxResult == MessageBoxResult.OK)
            {
                // Remove all the history items from the list
                historyList.Clear();

                // Disable the delete all button
                ApplicationBarIconButton deleteButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                deleteButton.IsEnabled = false;
                noHistory.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
