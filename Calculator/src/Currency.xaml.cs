using System;
using System.Reflection;
using System.Net;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Newtonsoft.Json;
using Microsoft.Devices;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CalculatorLibrary;
using MathLibrary;
using CurrencyLibrary;
using PhoneCalcLibrary;
using TranslationLibrary;
using Coding4Fun.Phone.Controls;

namespace Calculator
{
    public partial class Currency : UserControl
    {
        #region Fields

        /// <summary>
        /// The application object holds the state this control shares beyond itself. currencyRates,
        /// updateTime and liveTileViewModel are read and written through it, and SaveRates and
        /// SaveLiveTileData store them.
        /// </summary>
        App app = Application.Current as App;
        /// <summary>
        /// The host page, found through the frame's current content. Application bar buttons, the
        /// pivot lock, clipboardNumber, BackKeyPress and the navigation flags are all reached
        /// through this reference, so each handler below depends on it.
        /// </summary>
        MainPage mainPage = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as MainPage;

        /// <summary>
        /// Read once in the constructor and again in LayoutRoot_Loaded after a visit to settings.
        /// The cached copies below are compared with it to tell whether a format setting changed.
        /// </summary>
        Currency_Settings settings = new Currency_Settings();
        /// <summary>
        /// Only SoundEffects is read from it, at the start of the key handlers, so a changed sound
        /// setting applies from the next press without a reload.
        /// </summary>
        General_Settings genSettings = new General_Settings();
        /// <summary>
        /// opPrec, digGroup and removeZeros cache settings values. searchingFavourites remembers
        /// which list opened search. contextMenuOpen and groupViewOpen make OnBackKeyPress leave
        /// the panels alone while a context menu or the jump list's group view is up.
        /// </summary>
        bool opPrec, digGroup, removeZeros, searchingFavourites, contextMenuOpen, groupViewOpen;
        /// <summary>
        /// Decimal places handed to each NumberToString call. It is kept as a field so
        /// LayoutRoot_Loaded can compare it with the setting and rebuild strings only on a change.
        /// </summary>
        int decPlaces;
        /// <summary>
        /// A single client serves every sync. Its completion handler is attached once in the
        /// constructor, so repeated syncs do not stack handlers.
        /// </summary>
        WebClient web = new WebClient();
        
        /// <summary>
        /// The full currency list. The constructor replaces this empty list with a CurrencyList,
        /// and the grouped pickers and the search view are all built from that one list.
        /// UpdateExchangeRates writes a rate text into each of its items.
        /// </summary>
        List<CurrencyItem> currencyViewModel = new List<CurrencyItem>();
        /// <summary>
        /// A filtered view over currencyViewModel. The filter reads searchTextBox.Text, so the
        /// results shown change only when View.Refresh runs after the text has changed.
        /// </summary>
        CollectionViewSource searchCurrencyViewModel = new CollectionViewSource();
        /// <summary>
        /// Favourites kept in country-name order. ReadFavourites sorts them on load, and every add
        /// path inserts at the sorted position instead of appending, so the list stays ordered
        /// without a re-sort.
        /// </summary>
        ObservableCollection<CurrencyItem> favCurrencyViewModel = new ObservableCollection<CurrencyItem>();
        /// <summary>
        /// The conversion pair. Their Code values index app.currencyRates, and their Culture,
        /// PreSign, PostSign and NegativePreSign shape the two displays. They can be the very items
        /// shown in the lists, because the tap handlers assign list items directly.
        /// </summary>
        CurrencyItem convertFrom, convertTo;

        /// <summary>
        /// Bar items are created once and moved on and off MainPage's bar as panels change. That
        /// lets handlers test a bar slot against these references, as in Buttons[2] !=
        /// deleteButton.
        /// </summary>
        ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
        ApplicationBarIconButton selectButton = new ApplicationBarIconButton();
        ApplicationBarIconButton addButton = new ApplicationBarIconButton();
        ApplicationBarIconButton subtractButton = new ApplicationBarIconButton();
        ApplicationBarIconButton searchButton = new ApplicationBarIconButton();
        ApplicationBarIconButton addFavButton = new ApplicationBarIconButton();
        ApplicationBarIconButton syncButton = new ApplicationBarIconButton();
        ApplicationBarMenuItem editTileMenuItem = new ApplicationBarMenuItem();
        ApplicationBarMenuItem clearMemoryMenuItem = new ApplicationBarMenuItem();
        ApplicationBarMenuItem sortAscMenuItem = new ApplicationBarMenuItem();
        ApplicationBarMenuItem sortDescMenuItem = new ApplicationBarMenuItem();

        /// <summary>
        /// Passed to every NumberToString call in this file and assigned nowhere else here.
        /// </summary>
        string displayMode = "Fixed point";
        /// <summary>
        /// Which side a tapped currency replaces: true for from, false for to. ConvertHeader_Tap
        /// sets it, and the currency list, favourites and search tap handlers read it.
        /// </summary>
        bool convertFromSelected = true;

        /// <summary>
        /// Holds the pending expression as the lists Operand, Operation, Bracket and Function. An
        /// empty string in Operation[0] is how the key handlers tell that no operator has been
        /// entered yet.
        /// </summary>
        DoubleMath math = new DoubleMath();
        /// <summary>
        /// Start state: the number 1 shown as "1.00", marked NewNumber so the first digit typed
        /// replaces it instead of appending.
        /// </summary>
        BasicState state = new BasicState(1, 0, "1.00", "", "1.00", "", "", true, false, false, false, false);
        /// <summary>
        /// Undo stacks. stateCollection and mathCollection are pushed and popped together, so index
        /// x in one always matches index x in the other.
        /// </summary>
        Collection<BasicState> stateCollection = new Collection<BasicState>();
        /// <summary>
        /// ReadTempState reads this and stateCollection together and resets both when either read
        /// throws, so their counts start equal.
        /// </summary>
        Collection<DoubleMath> mathCollection = new Collection<DoubleMath>();

        /// <summary>
        /// Newest first and capped at 50 by Equals_Click. Each entry keeps the equation, the
        /// displayed conversion, the result and the converted result.
        /// </summary>
        ObservableCollection<Double_History_C> historyList = new ObservableCollection<Double_History_C>();
        /// <summary>
        /// Saved to DoubleMemory.xml at the storage root, not under Currency/ like the other files.
        /// SortMenuItem_Click refills it through SmartCollection's AddRange.
        /// </summary>
        SmartCollection<DoubleMemory> memoryViewModel = new SmartCollection<DoubleMemory>();

        #endregion

        #region Constructor and Methods
        /// <summary>
        /// Order matters here. Stored data is read before any binding, because SetDisplay and the
        /// decimal key dereference convertFrom and convertTo, and app.currencyRates must already
        /// hold both codes because SetDisplay indexes it. The bar items are wired before
        /// LayoutRoot_Loaded puts the sync button on the bar.
        /// </summary>
        public Currency()
        {
            // Named elements such as history and currencyListBox exist only after this call.
            // ReadState below writes to history through UpdateHistory, so this must run first.
            InitializeComponent();
            
            // load data
            currencyViewModel = new CurrencyList();
            // One grouped source backs both the currency picker and the favourites picker, so the
            // two show the same items grouped by first letter.
            CurrenciesByFirstLetter currenciesByFirstLetter = new CurrenciesByFirstLetter(currencyViewModel);
            currencyListBox.ItemsSource = currenciesByFirstLetter;
            favouritesListSelector.ItemsSource = currenciesByFirstLetter;
            // The handler rejects every item while the search box is empty, so the search list
            // starts empty.
            searchCurrencyViewModel.Filter += SearchCurrencyViewModel_Filter;
            searchCurrencyViewModel.Source = currencyViewModel;
            searchCurrenciesListSelector.ItemsSource = searchCurrencyViewModel.View;

            // settings
            opPrec = settings.OpPrec;
            digGroup = settings.DigGroup;
            decPlaces = settings.DecPlaces;
            removeZeros = settings.RemoveZeros;

            // read data from file
            ReadHistory();
            // ReadState also calls UpdateHistory, which puts the stored equation text on screen
            // straight away.
            ReadState();
            // On a missing or unreadable file, the catch seeds the default math object's four
            // lists with one empty slot each, which the key handlers need.
            ReadMath();
            ReadTempState();
            // If this read throws, memoryViewModel keeps the empty collection from its field
            // initializer.
            ReadMemory();
            // The currencies must be read before the bindings below, because convertFrom.Culture
            // is dereferenced on the next lines.
            ReadCurrencies();
            // Also refreshes each favourite's country from Currencies.Dict, sorts by it, and binds
            // favCurrencyListBox to the loaded collection.
            ReadFavourites();
            // Bound only after ReadMemory, because that read replaces the collection object. A
            // binding made earlier would leave the list showing the discarded empty one.
            memoryMultiselectList.ItemsSource = memoryViewModel;
            // The memory commands start enabled only when at least one number is stored.
            if (memoryViewModel.Count == 0)
            {
                selectButton.IsEnabled = false;
                clearMemoryMenuItem.IsEnabled = false;
                sortAscMenuItem.IsEnabled = false;
                sortDescMenuItem.IsEnabled = false;
            }
            else
            {
                selectButton.IsEnabled = true;
                clearMemoryMenuItem.IsEnabled = true;
                sortAscMenuItem.IsEnabled = true;
                sortDescMenuItem.IsEnabled = true;
            }
            // bind data
            convertFromGrid.DataContext = convertFrom;
            convertToGrid.DataContext = convertTo;
            // The decimal-point key shows the separator of the from currency's culture, while
            // input strings stay in invariant form with ".".
            decimalPoint.Content = new CultureInfo(convertFrom.Culture).NumberFormat.NumberDecimalSeparator;
            // First paint of both displays, using whatever rates app.currencyRates holds before
            // any download.
            SetDisplay();
            // Stored memory strings are rebuilt from their values, so they follow the current
            // decimal, zero and grouping settings rather than the ones in force when they were
            // saved.
            for (int x = 0; x < memoryViewModel.Count; x++)
            {
                string num = Methods.NumberToString(memoryViewModel[x].Value, displayMode, decPlaces, removeZeros);
                memoryViewModel[x].String = Methods.SetDigitGrouping(num, digGroup, CultureInfo.CurrentCulture);
            }
            try
            {
                // History text is regrouped only when UpdateHistory holds a plain number. Parse
                // throws otherwise, and the catch leaves the text as it is.
                double.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            }
            catch { }

            // application bar
            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
            deleteButton.Text = AppResources.AppBarDelete;
            deleteButton.Click += DeleteButton_Click;
            selectButton.IconUri = new Uri("/Images/ApplicationBar.Select.png", UriKind.Relative);
            selectButton.Text = AppResources.AppBarSelect;
            selectButton.Click += SelectButton_Click;
            selectButton.IsEnabled = false;

            addButton.IconUri = new Uri("/Images/ApplicationBar.Add.png", UriKind.Relative);
            addButton.Text = AppResources.AppBarAdd;
            addButton.Click += AddButton_Click;
            subtractButton.IconUri = new Uri("/Images/ApplicationBar.Subtract.png", UriKind.Relative);
            subtractButton.Text = AppResources.AppBarMinus;
            subtractButton.Click += SubtractButton_Click;

            searchButton.IconUri = new Uri("/Images/ApplicationBar.Search.png", UriKind.Relative);
            searchButton.Text = AppResources.AppBarSearch;
            searchButton.Click += SearchButton_Click;

            addFavButton.IconUri = new Uri("/Images/ApplicationBar.AddFav.png", UriKind.Relative);
            addFavButton.Text = AppResources.AppBarAdd;
            addFavButton.Click += AddFavButton_Click;

            syncButton.IconUri = new Uri("/Images/ApplicationBar.Sync.png", UriKind.Relative);
            syncButton.Text = AppResources.AppBarSync;
            syncButton.Click += SyncButton_Click;

            editTileMenuItem.Text = AppResources.AppBarEditTile;
            editTileMenuItem.Click += EditTileMenuItem_Click;

            clearMemoryMenuItem.Text = AppResources.AppBarMemClear;
            clearMemoryMenuItem.Click += ClearMemoryMenuItem_Click;

            sortAscMenuItem.Text = AppResources.AppBarMemSortAsc;
            sortAscMenuItem.Click += SortMenuItem_Click;
            sortDescMenuItem.Text = AppResources.AppBarMemSortDesc;
            sortDescMenuItem.Click += SortMenuItem_Click;

            // web
            web.DownloadStringCompleted += web_DownloadStringCompleted;

            // root
            mainPage.ApplicationBar.MenuItems.Add(editTileMenuItem);
        }

        #region MemoryViewModel methods
        // scrolls the memory ListBox to start
        private void ScrollMemoryToStart()
        {
            // FindScrollViewer returns the ScrollViewer inside the list's template. Offset 0 is
            // the top, which SortMenuItem_Click uses after reordering.
            ScrollViewer scrollViewer = Methods.FindScrollViewer(memoryMultiselectList);
            scrollViewer.ScrollToVerticalOffset(0);
        }

        // scrolls the memory ListBox to the end
        private void ScrollMemoryToEnd()
        {
            // Layout is forced first so that ScrollableHeight counts an item just added to the
            // list.
            memoryMultiselectList.UpdateLayout();
            ScrollViewer scrollViewer = Methods.FindScrollViewer(memoryMultiselectList);
            scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight);
        }
        #endregion

        #region Group View methods
        /// <summary>
        /// Tracked so that OnBackKeyPress skips closing the pickers while the jump list's group
        /// view is open.
        /// </summary>
        private void LongListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            groupViewOpen = true;
        }

        /// <summary>
        /// Cleared as the group view starts closing, so the next back press can close the picker
        /// again.
        /// </summary>
        private void LongListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            groupViewOpen = false;
        }
        #endregion

        #region Application bar methods
        // edit live tile conversion
        private void EditTileMenuItem_Click(object sender, EventArgs e)
        {
            // app.liveTileViewModel holds from/to code pairs, so tile x uses indices 2x and 2x+1.
            // When app.IsTargetedVersion is false, only the first tile is offered.
            for (int x = 0; x < 3; x++)
            {
                // Items are built on each open and removed in LiveTileContextMenu_Closed, so each
                // header shows the pair saved at that moment: the codes at indices 2x and 2x+1
                // joined by an arrow.
                MenuItem liveTile = new MenuItem();
                liveTile.Header = string.Format(TranslationLibrary.AppResources.W8AppBarConversion, x + 1, app.liveTileViewModel[2 * x] + "→" + app.liveTileViewModel[2 * x + 1]);
                // The tile number travels in Tag. SetLiveTileConversion_Click reads it back with
                // Convert.ToInt32, so it ranges from 0 to 2.
                liveTile.Tag = x;
                liveTile.Click += SetLiveTileConversion_Click;
                LiveTileContextMenu.Items.Add(liveTile);

                if (!app.IsTargetedVersion)
                {
                    break;
                }
            }
            // The calculator is dimmed while the tile menu is open. LiveTileContextMenu_Closed
            // returns these three elements to full opacity.
            mainPad.Opacity = 0.5;
            display.Opacity = 0.5;
            convertToDisplay.Opacity = 0.5;
            // While this is true, every OnBackKeyPress branch that closes a panel is skipped.
            contextMenuOpen = true;
            // Opening is deferred through the dispatcher so the menu opens after the current click
            // has been handled.
            LiveTileContextMenu.Dispatcher.BeginInvoke(() => { LiveTileContextMenu.IsOpen = true; });
        }

        /// <summary>
        /// Tells the user how old the cached rates are. The age goes into the tray text, and a
        /// BackgroundWorker hides it three seconds later through
        /// backgroundWorker_RunWorkerCompleted.
        /// </summary>
        private void ShowTimeSinceUpdate()
        {
            // Only the largest non-zero unit is shown: days, then hours, then minutes, otherwise
            // seconds. For example, 1 day 5 hours shows as "1 day", and 0:00:42 shows as 42
            // seconds.
            TimeSpan ts = DateTime.Now - app.updateTime;
            string timeSinceUpdate = "";
            if (ts.Days != 0)
            {
                // Each resource is a format string with one placeholder that receives the count in
                // invariant digits. A count of exactly 1 picks the singular wording. For example,
                // 0:01:30 shows 1 with the singular minute wording.
                timeSinceUpdate = ts.Days == 1 ? AppResources.SystemTrayDay : AppResources.SystemTrayDays;
                timeSinceUpdate = string.Format(timeSinceUpdate, ts.Days.ToString(CultureInfo.InvariantCulture));
            }
            else if (ts.Hours != 0)
            {
                timeSinceUpdate = ts.Hours == 1 ? AppResources.SystemTrayHour : AppResources.SystemTrayHours;
                timeSinceUpdate = string.Format(timeSinceUpdate, ts.Hours.ToString(CultureInfo.InvariantCulture));
            }
            else if (ts.Minutes != 0)
            {
                timeSinceUpdate = ts.Minutes == 1 ? AppResources.SystemTrayMinute : AppResources.SystemTrayMinutes;
                timeSinceUpdate = string.Format(timeSinceUpdate, ts.Minutes.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                timeSinceUpdate = ts.Seconds == 1 ? AppResources.SystemTraySecond : AppResources.SystemTraySeconds;
                timeSinceUpdate = string.Format(timeSinceUpdate, ts.Seconds.ToString(CultureInfo.InvariantCulture));
            }

            // Every tray update in this file is guarded by this null test, and the sync button is
            // enabled or disabled only inside such guards.
            if (SystemTray.ProgressIndicator != null)
            {
                SystemTray.ProgressIndicator.Text = timeSinceUpdate;
                SystemTray.ProgressIndicator.IsVisible = true;
            }

            // call back in 3 secs
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            // Each call makes its own worker, so two calls in quick succession schedule two hides,
            // each three seconds after its own call.
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Starts a download of the latest rates. The answer is handled in
        /// web_DownloadStringCompleted, which updates the rates, displays and tiles or reports a
        /// failure.
        /// </summary>
        private void UpdateRates()
        {
            // A WebClient runs one request at a time. The disabled sync button keeps a second tap
            // from starting another request while this one runs.
            if (SystemTray.ProgressIndicator != null)
            {
                SystemTray.ProgressIndicator.Text = AppResources.SystemTraySync;
                SystemTray.ProgressIndicator.IsVisible = true;
                // The button stays disabled until the download completes, fails, or the 3-second
                // status timer below finishes.
                syncButton.IsEnabled = false;
            }

            // get latest prices for popular currencies
            web.DownloadStringAsync(RatesService.LatestRates);
        }
        #endregion

        // process the json response
        void web_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // When the download fails, the sync button is re-enabled only if a progress indicator
            // exists. This matches UpdateRates, which disables the button only in that case.
            if (e.Error != null)
            {
                if (SystemTray.ProgressIndicator != null)
                {
                    SystemTray.ProgressIndicator.IsVisible = false;
                    syncButton.IsEnabled = true;
                }
                MessageBox.Show(AppResources.MessageBoxConnectionFailed, AppResources.MessageBoxError, MessageBoxButton.OK);
                return;
            }

            try
            {
                // The JSON body is mapped onto JSONObject, and only its rates member is read
                // below. A body that cannot be mapped throws into the catch, which reports a rates
                // read error.
                JSONObject downloadedRates = JsonConvert.DeserializeObject<JSONObject>(e.Result);

                // Reflection walks the rates object's public properties, so the property names
                // must match the currency codes that SetDisplay and UpdateExchangeRates look up.
                // Only rates that JSONObject's rates type declares are copied.
                Type type = downloadedRates.rates.GetType();
                foreach (PropertyInfo info in type.GetProperties())
                {
                    // Each public property of the deserialised rates object is copied into
                    // app.currencyRates under the property name. The cast to double throws if a
                    // property holds another type, and the catch below reports that throw as a
                    // rates read error.
                    app.currencyRates[info.Name] = (double)info.GetValue(downloadedRates.rates, null);
                }
                // The update time is set only after every rate has been copied. A parse failure
                // leaves the old time and the old rates in place.
                app.updateTime = DateTime.Now;
                // ShowTimeSinceUpdate runs right after updateTime is set, so the tray reads close
                // to zero seconds. The list rates, tiles and displays then read the new
                // dictionary.
                ShowTimeSinceUpdate();
                UpdateExchangeRates();
                UpdateTiles();
                SetDisplay();
                // Rates are saved last, so a failure in the display or tile updates above skips
                // the save and shows the read-error message.
                app.SaveRates();
            }
            catch
            {
                // The tray and sync button are restored here, because a failure before
                // ShowTimeSinceUpdate leaves no timer to do it.
                if (SystemTray.ProgressIndicator != null)
                {
                    SystemTray.ProgressIndicator.IsVisible = false;
                    syncButton.IsEnabled = true;
                }
                MessageBox.Show(AppResources.MessageBoxRatesReadError, AppResources.MessageBoxError, MessageBoxButton.OK);
            }
        }

        // call back for showing time since last update
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on a worker thread, so the sleep does not block the UI. RunWorkerCompleted
            // then hides the status text on the UI thread.
            Thread.Sleep(3000);
        }
        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync, here the UI
        /// thread, so the tray and button can be changed directly.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (SystemTray.ProgressIndicator != null)
            {
                SystemTray.ProgressIndicator.IsVisible = false;
                syncButton.IsEnabled = true;
            }
        }

        // make changes to application bar, get rates and show time since last update
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the Remove in LayoutRoot_Unloaded, so each load adds the button once.
            mainPage.ApplicationBar.Buttons.Add(syncButton);
            // Repaints with the current rates before the settings and history branches below
            // decide whether to reformat.
            SetDisplay();

            // if returning from settings
            if (mainPage.navigatedToSettings)
            {
                opPrec = settings.OpPrec;
                // Displayed strings are rebuilt only when a formatting setting actually changed.
                // The operator precedence setting is reread every time.
                if ((digGroup != settings.DigGroup) || (decPlaces != settings.DecPlaces) || (removeZeros != settings.RemoveZeros))
                {
                    digGroup = settings.DigGroup;
                    decPlaces = settings.DecPlaces;
                    removeZeros = settings.RemoveZeros;

                    // A pending new number is reformatted from its value. A number still being
                    // typed keeps its typed digits.
                    if (state.NewNumber)
                    {
                        state.DisplayString = Methods.NumberToString(state.Number, displayMode, settings.DecPlaces, settings.RemoveZeros);
                    }
                    SetDisplay();
                    // Memory strings are rebuilt with the new settings, as in the constructor.
                    for (int x = 0; x < memoryViewModel.Count; x++)
                    {
                        string num = Methods.NumberToString(memoryViewModel[x].Value, displayMode, decPlaces, removeZeros);
                        memoryViewModel[x].String = Methods.SetDigitGrouping(num, digGroup, CultureInfo.CurrentCulture);
                    }
                }
            }
            // if returning from history
            if (mainPage.navigatedToRecent)
            {
                // The history page may have rewritten the state and history files, so both are
                // read again. ReadState also puts the equation text back on screen.
                ReadState();
                ReadHistory();
                string currentNum = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                string currentDisplay = "";
                try
                {
                    // If the saved display string is not a plain number, such as a half-typed
                    // "2E+", the parse throws and currentDisplay stays empty. That mismatch forces
                    // the rebuild below from state.Number.
                    currentDisplay = Methods.NumberToString(double.Parse(state.DisplayString, CultureInfo.InvariantCulture), displayMode, decPlaces, removeZeros);
                }
                catch { }
                // The display is reformatted only if the stored number's format differs from the
                // stored display string, for example when history changed the number.
                if (currentNum != currentDisplay)
                {
                    state.DisplayString = currentNum;
                    SetDisplay();
                }
            }
            // Steps shared by both return paths: regroup the pending history number, restore full
            // opacity, clear both flags, hide the tray and refresh the list rates.
            if (mainPage.navigatedToSettings || mainPage.navigatedToRecent)
            {
                try
                {
                    double.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                    state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                }
                catch { } 
                
                LayoutRoot.Opacity = 1;
                // Clearing both flags makes the next Loaded without a navigation take the
                // fresh-load branch.
                mainPage.navigatedToSettings = false;
                mainPage.navigatedToRecent = false;
                if (SystemTray.ProgressIndicator != null)
                {
                    SystemTray.ProgressIndicator.IsVisible = false;
                    syncButton.IsEnabled = true;
                }
                UpdateExchangeRates();
            }
            else
            {
                // On a fresh load, rates are downloaded if the setting asks for it. Otherwise the
                // cached rates are used and the sync button stays disabled while the age message
                // shows.
                if (settings.UpdateOnLoad)
                {
                    UpdateRates();
                }
                else
                {
                    syncButton.IsEnabled = false;
                    ShowTimeSinceUpdate();
                    UpdateExchangeRates();
                }
            }
            // The bar is shown only when the pivot is on its first page.
            if (mainPage.calcPivot.SelectedIndex == 0)
            {
                mainPage.ApplicationBar.IsVisible = true;
            }
            // The handler is removed in Unloaded, so it is attached once for each load.
            mainPage.BackKeyPress += OnBackKeyPress;
        }

        // remove changes to application bar, save and close
        private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            // The sync button comes off the bar whenever this control unloads.
            mainPage.ApplicationBar.Buttons.Remove(syncButton);
            // After navigating to history, state and history are not saved. The history page may
            // have changed the files, and they are read again on return.
            if (!mainPage.navigatedToRecent)
            {
                SaveHistory();
                SaveState();
            }
            // The undo stacks, memory, currencies and favourites are saved on every unload,
            // including a visit to history.
            SaveMath();
            SaveTempState();
            SaveMemory();
            SaveCurrencies();
            SaveFavourites();
            // Detached so that the next Loaded, which attaches it again, does not leave two
            // handlers.
            mainPage.BackKeyPress -= OnBackKeyPress;
        }

        // stops the app from closing
        private void OnBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The back key closes the innermost open layer first, and each branch sets e.Cancel.
            // Only when nothing is open does the app receive the back press.
            if (searchGrid.Opacity == 1 && !contextMenuOpen)
            {
                // Closing search returns to whichever view opened it, as recorded in
                // searchingFavourites.
                searchGrid.Opacity = 0;
                searchGrid.IsHitTestVisible = false;
                noResults.Visibility = Visibility.Collapsed;
                mainPage.ApplicationBar.IsVisible = true;
                SlideTransition slideTransition = new SlideTransition();
                slideTransition.Mode = SlideTransitionMode.SlideDownFadeIn;
                if (searchingFavourites)
                {
                    favouritesListSelector.Opacity = 1;
                    favouritesListSelector.IsHitTestVisible = true;
                    searchingFavourites = false;
                    ITransition transition = slideTransition.GetTransition(favouritesListSelector);
                    // Clearing the text and refreshing the view wait until the slide ends. With
                    // empty text the filter removes every result.
                    transition.Completed += delegate
                    {
                        transition.Stop();
                        searchTextBox.Text = "";
                        searchCurrencyViewModel.View.Refresh();
                    };
                    transition.Begin();
                }
                else
                {
                    ContentGrid.Opacity = 1;
                    ContentGrid.IsHitTestVisible = true;
                    ITransition transition = slideTransition.GetTransition(ContentGrid);
                    transition.Completed += delegate
                    {
                        transition.Stop();
                        searchTextBox.Text = "";
                        searchCurrencyViewModel.View.Refresh();
                    };
                    transition.Begin();
                }
                e.Cancel = true;
            }
            else if (favouritesListSelector.Opacity == 1 && !contextMenuOpen && !groupViewOpen)
            {
                // Skipped while the group view is open or a menu is up.
                HideFavourites();
                e.Cancel = true;
            }
            else if (clearButtons.Opacity == 1 && !contextMenuOpen)
            {
                // Closes the clear panel, the same as tapping the display a second time.
                ResetClear();
                e.Cancel = true;
            }
            else if (memoryMultiselectList.IsSelectionEnabled && !contextMenuOpen)
            {
                // Leaving memory selection restores add, subtract and select, with the same
                // enabling rules as Memory_Click.
                UnSelectMemory();
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                if (memoryViewModel.Count == 0)
                {
                    selectButton.IsEnabled = false;
                    clearMemoryMenuItem.IsEnabled = false;
                    sortAscMenuItem.IsEnabled = false;
                    sortDescMenuItem.IsEnabled = false;
                }
                else
                {
                    selectButton.IsEnabled = true;
                    clearMemoryMenuItem.IsEnabled = true;
                    // Sorting is offered only when there are at least two memory items.
                    sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1;
                    sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1;
                }
                e.Cancel = true;
            }
            else if (favCurrencyListBox.IsSelectionEnabled && !contextMenuOpen)
            {
                // Leaving favourites selection restores add and select. Select is enabled only if
                // a favourite exists.
                UnSelectFavourites();
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addFavButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                selectButton.IsEnabled = favCurrencyViewModel.Count == 0 ? false : true;
                e.Cancel = true;
            }
            else if (mainPad.Opacity == 0 && !contextMenuOpen && !groupViewOpen)
            {
                // mainPad at opacity 0 means the currency list covers it. The pad slides back up,
                // and the list is hidden.
                SlideTransition slideTransition = new SlideTransition();
                slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition transition = slideTransition.GetTransition(mainPad);
                transition.Completed += delegate
                {
                    transition.Stop();
                };
                transition.Begin();
                ResetKeypad();
                HideCurrencies();
                e.Cancel = true;
            }
            else if (keypad.Opacity == 0 && !contextMenuOpen && !groupViewOpen)
            {
                // The keypad at opacity 0 means the memory or favourites panel has replaced it.
                // ResetKeypad brings the number keys back.
                ResetKeypad();
                e.Cancel = true;
            }
            else
            {
                // Nothing is left to close, so the press is not cancelled and the page handles it.
                // The sync button comes off the bar first.
                mainPage.ApplicationBar.Buttons.Remove(syncButton);
            }
        }

        // Reference: http://stackoverflow.com/questions/11694401/how-to-close-wp-7-message-box-with-hardware-back-button

        //for closing a messagebox using the hardware back button
        private void MessageBoxClosed(IAsyncResult ar)
        {
            // Completes an asynchronous Guide message box. The button index that EndShowMessageBox
            // returns is not used here.
            Guide.EndShowMessageBox(ar);
        }
        #endregion

        #region Application bar event handlers
        // delete button
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // The visible panel decides the target: favourites when their list is shown, otherwise
            // memory when its pad is shown.
            if (favCurrencyListBox.Opacity == 1)
            {
                // Selected items are copied out first, because removing from the collection
                // changes SelectedItems while it is being walked.
                System.Collections.IList currenciesToRemove = favCurrencyListBox.SelectedItems;
                List<CurrencyItem> items = new List<CurrencyItem>();
                for (int x = 0; x < currenciesToRemove.Count; x++)
                {
                    items.Add(currenciesToRemove[x] as CurrencyItem);
                }
                foreach (CurrencyItem item in items)
                {
                    favCurrencyViewModel.Remove(item);
                }
            }
            else if (memoryPad.Opacity == 1)
            {
                // Same copy-then-remove pattern as the favourites branch.
                System.Collections.IList numbersToRemove = memoryMultiselectList.SelectedItems;
                List<DoubleMemory> items = new List<DoubleMemory>();
                for (int x = 0; x < numbersToRemove.Count; x++)
                {
                    items.Add(numbersToRemove[x] as DoubleMemory);
                }
                foreach (DoubleMemory item in items)
                {
                    memoryViewModel.Remove(item);
                }
            }
        }

        // select button
        private void SelectButton_Click(object sender, EventArgs e)
        {
            // Only turns selection mode on. The IsSelectionEnabledChanged handlers below rebuild
            // the bar around the delete button.
            if (memoryPad.Opacity == 1)
            {
                memoryMultiselectList.IsSelectionEnabled = true;
            }
            else if (favCurrencyListBox.Opacity == 1)
            {
                favCurrencyListBox.IsSelectionEnabled = true;
            }
        }

        // add button
        private void AddButton_Click(object sender, EventArgs e)
        {
            // With memory items selected, M+ adds the current number to each of them. With none
            // selected, it stores the number as a new item.
            if (memoryMultiselectList.SelectedItems.Count > 0)
            {
                // For example, with a selected item holding 10 and a current number of 2.5, the
                // item becomes 12.5, and its text is reformatted to match.
                System.Collections.IList selectedItemsList = memoryMultiselectList.SelectedItems;
                for (int x = 0; x < selectedItemsList.Count; x++)
                {
                    (selectedItemsList[x] as DoubleMemory).Value += state.Number;
                    (selectedItemsList[x] as DoubleMemory).String = Methods.SetDigitGrouping(Methods.NumberToString((selectedItemsList[x] as DoubleMemory).Value, displayMode, decPlaces, removeZeros), digGroup, CultureInfo.CurrentCulture);
                }
            }
            else
            {
                // The new item keeps the raw number for later arithmetic and a separately
                // formatted string for display.
                string num = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                memoryViewModel.Add(new DoubleMemory(state.Number, Methods.SetDigitGrouping(num, digGroup, CultureInfo.CurrentCulture)));
                ScrollMemoryToEnd();
            }

            // At least one item exists after either branch, so select and clear are enabled
            // without a count check.
            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
            sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1;
            sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1;
        }

        // subtract button
        private void SubtractButton_Click(object sender, EventArgs e)
        {
            // For example, a selected item holding 10 with a current number of 2.5 becomes 7.5.
            if (memoryMultiselectList.SelectedItems.Count > 0)
            {
                System.Collections.IList selectedItemsList = memoryMultiselectList.SelectedItems;
                for (int x = 0; x < selectedItemsList.Count; x++)
                {
                    (selectedItemsList[x] as DoubleMemory).Value -= state.Number;
                    (selectedItemsList[x] as DoubleMemory).String = Methods.SetDigitGrouping(Methods.NumberToString((selectedItemsList[x] as DoubleMemory).Value, displayMode, decPlaces, removeZeros), digGroup, CultureInfo.CurrentCulture);
                }
            }
            else
            {
                // M− with no selection stores the negated number.
                string num = Methods.NumberToString(-state.Number, displayMode, decPlaces, removeZeros);
                memoryViewModel.Add(new DoubleMemory(-state.Number, Methods.SetDigitGrouping(num, digGroup, CultureInfo.CurrentCulture)));
                ScrollMemoryToEnd();
            }

            // Either branch leaves at least one stored item.
            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
            sortAscMenuItem.IsEnabled = true;
            sortDescMenuItem.IsEnabled = true;
        }

        // search button
        private void SearchButton_Click(object sender, EventArgs e)
        {
            // setup
            searchingFavourites = favouritesListSelector.Opacity == 1 ? true : false;
            // The box is emptied first, so the filter hides everything until the user presses
            // Enter.
            searchTextBox.Text = "";
            searchTextBox.Focus();

            // animations
            ContentGrid.Opacity = 0;
            favouritesListSelector.Opacity = 0;
            searchGrid.Opacity = 1;
            ContentGrid.IsHitTestVisible = false;
            favouritesListSelector.IsHitTestVisible = false;
            searchGrid.IsHitTestVisible = true;
            // The bar stays hidden during search. OnBackKeyPress and InsertCurrencyFromSearch_Tap
            // show it again.
            mainPage.ApplicationBar.IsVisible = false;
            SlideTransition slideTransition = new SlideTransition();
            slideTransition.Mode = SlideTransitionMode.SlideDownFadeIn;
            ITransition transition = slideTransition.GetTransition(searchGrid);
            transition.Completed += delegate
            {
                transition.Stop();
            };
            transition.Begin();
        }

        // add favourite button
        private void AddFavButton_Click(object sender, EventArgs e)
        {
            // Opens the full currency picker over the content grid to pick a new favourite. The
            // bar then holds only search, and search runs in favourites mode because this picker
            // is now visible.
            ContentGrid.Opacity = 0;
            favouritesListSelector.Opacity = 1;
            ContentGrid.IsHitTestVisible = false;
            favouritesListSelector.IsHitTestVisible = true;
            SlideTransition slideTransition = new SlideTransition();
            slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
            ITransition transition = slideTransition.GetTransition(favouritesListSelector);
            transition.Completed += delegate
            {
                transition.Stop();
            };
            transition.Begin();

            // Default mode marks the bar as owned by a panel, so ResetApplicationBar will rebuild
            // it later.
            mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
            mainPage.ApplicationBar.Buttons.Clear();
            mainPage.ApplicationBar.MenuItems.Clear();
            mainPage.ApplicationBar.Buttons.Add(searchButton);
        }

        // sync button
        private void SyncButton_Click(object sender, EventArgs e)
        {
            UpdateRates();
        }

        #region Application Bar context menu
        /// <summary>
        /// Empties the menu so that EditTileMenuItem_Click can refill it with fresh headers next
        /// time.
        /// </summary>
        private void LiveTileContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            contextMenuOpen = false;
            LiveTileContextMenu.Items.Clear();
            mainPad.Opacity = 1;
            display.Opacity = 1;
            convertToDisplay.Opacity = 1;
        }

        private void SetLiveTileConversion_Click(object sender, RoutedEventArgs e)
        {
            // Tag was set in EditTileMenuItem_Click, so tileNum is 0, 1 or 2, and the writes below
            // touch indices 0 to 5.
            int tileNum = Convert.ToInt32((sender as FrameworkElement).Tag);
            // This writes the same 2x / 2x+1 pair layout that EditTileMenuItem_Click reads.
            app.liveTileViewModel[2 * tileNum] = convertFrom.Code;
            app.liveTileViewModel[2 * tileNum + 1] = convertTo.Code;

            ToastPrompt toast = new ToastPrompt
            {
                Title = string.Format(TranslationLibrary.AppResources.ToastMessageTileConversionUpdated, tileNum + 1),
                Message = convertFrom.Code + "→" + convertTo.Code,
                ImageSource = new BitmapImage(new Uri("/Logos/Logo50.png", UriKind.Relative)),
            };
            toast.Show();

            // Tiles are redrawn before the new pairs are written to storage.
            UpdateTiles();
            app.SaveLiveTileData();
        }

        private void ClearMemoryMenuItem_Click(object sender, EventArgs e)
        {
            // Memory is emptied first. The bar and selection mode are then brought back to the
            // normal memory layout.
            memoryViewModel.Clear();
            // Index 0 is checked first because in memory selection mode the bar shows delete
            // there. It is restored to add/subtract/select.
            if (mainPage.ApplicationBar.Buttons[0] == deleteButton)
            {
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
            }
            // Selection mode is turned off so that no selection remains on the empty list.
            if (memoryMultiselectList.IsSelectionEnabled)
            {
                memoryMultiselectList.IsSelectionEnabled = false;
            }

            // update application bar
            selectButton.IsEnabled = false;
            clearMemoryMenuItem.IsEnabled = false;
            sortAscMenuItem.IsEnabled = false;
            sortDescMenuItem.IsEnabled = false;
        }

        private void SortMenuItem_Click(object sender, EventArgs e)
        {
            // The items are copied into a plain list for sorting, and the bound collection is
            // refilled from it below.
            List<DoubleMemory> sortedList = new List<DoubleMemory>();
            for (int x = 0; x < memoryViewModel.Count; x++)
            {
                sortedList.Add(memoryViewModel[x]);
            }
            // This relies on DoubleMemory's own comparison. Descending order is the ascending list
            // reversed.
            sortedList.Sort();
            if ((sender as ApplicationBarMenuItem) == sortDescMenuItem)
            {
                sortedList.Reverse();
            }

            // Clear followed by AddRange replaces the contents in one pass instead of raising a
            // notification per move.
            memoryViewModel.Clear();
            memoryViewModel.AddRange(sortedList);
            // After a sort, the list is scrolled to its first item.
            ScrollMemoryToStart();
        }
        #endregion
        #endregion

        #region Save and Load methods
        /// <summary>
        /// Called whenever a panel closes, through ResetKeypad or directly.
        /// </summary>
        private void ResetApplicationBar()
        {
            // The bar is rebuilt only when it is in Default mode, which the secondary panels set.
            if (mainPage.ApplicationBar.Mode == ApplicationBarMode.Default)
            {
                // MainPage rebuilds its default bar, and this control adds back its own sync
                // button and tile menu item.
                mainPage.ResetApplicationBar();
                mainPage.ApplicationBar.Buttons.Add(syncButton);
                mainPage.ApplicationBar.MenuItems.Add(editTileMenuItem);
            }
        }

        /// <summary>
        /// Each Save method has a Read partner in this region that uses the same relative path.
        /// </summary>
        public void SaveHistory()
        {
            FileMethods.SaveToIsolatedStorage(historyList, "Currency/History1.xml");
        }

        public void SaveState()
        {
            FileMethods.SaveToIsolatedStorage(state, "Currency/State.xml");
        }

        public void SaveMath()
        {
            FileMethods.SaveToIsolatedStorage(math, "Currency/Math.xml");
        }

        /// <summary>
        /// Saved as two files. ReadTempState reads both and resets both if either read throws.
        /// </summary>
        public void SaveTempState()
        {
            FileMethods.SaveToIsolatedStorage(stateCollection, "Currency/TempState.xml");
            FileMethods.SaveToIsolatedStorage(mathCollection, "Currency/TempMath.xml");
        }

        public void SaveMemory()
        {
            FileMethods.SaveToIsolatedStorage(memoryViewModel, "DoubleMemory.xml");
        }

        public void SaveCurrencies()
        {
            // A currency is saved only if it has a code, so a null code never overwrites a valid
            // saved choice.
            if (convertFrom.Code != null) FileMethods.SaveToIsolatedStorage(convertFrom, "Currency/ConvertFrom.xml");
            if (convertTo.Code != null) FileMethods.SaveToIsolatedStorage(convertTo, "Currency/ConvertTo.xml");
        }

        public void SaveFavourites()
        {
            FileMethods.SaveToIsolatedStorage(favCurrencyViewModel, "Currency/Favourites.xml");
        }

        /// <summary>
        /// On any read failure the field keeps its empty collection, so history starts blank.
        /// </summary>
        private void ReadHistory()
        {
            try
            {
                historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Double_History_C>>("Currency/History1.xml");
            }
            catch { }
        }

        private void ReadState()
        {
            try
            {
                // On failure, the start state from the field initializer, showing "1.00", stays in
                // place.
                state = FileMethods.ReadFromIsolatedStorage<BasicState>("Currency/State.xml");
            }
            catch { }
            // Runs whether or not the read succeeded, so the equation text shown matches
            // state.HistoryString.
            UpdateHistory();
        }

        private void ReadMath()
        {
            try
            {
                // A successful read replaces math whole, with whatever lists were saved.
                math = FileMethods.ReadFromIsolatedStorage<DoubleMath>("Currency/Math.xml");
            }
            catch
            {
                // Each math list starts with one empty slot. Equals and ImplementFunction index
                // slot 0 and read Operation[Count-1], which would throw on empty lists.
                math.Bracket = new List<int> { 0 };
                math.Operand = new List<double> { 0 };
                math.Operation = new List<string> { "" };
                math.Function = new List<string> { "" };
            }
        }

        private void ReadTempState()
        {
            try
            {
                stateCollection = FileMethods.ReadFromIsolatedStorage<Collection<BasicState>>("Currency/TempState.xml");
                mathCollection = FileMethods.ReadFromIsolatedStorage<Collection<DoubleMath>>("Currency/TempMath.xml");
            }
            catch
            {
                stateCollection = new Collection<BasicState>();
                mathCollection = new Collection<DoubleMath>();
            }
        }

        private void ReadMemory()
        {
            try
            {
                memoryViewModel = FileMethods.ReadFromIsolatedStorage<SmartCollection<DoubleMemory>>("DoubleMemory.xml");
            }
            catch { }
        }

        private void ReadCurrencies()
        {
            try
            {
                // Both reads share one try, so if the second throws, the first is replaced by the
                // fallback too. The pair is either both loaded or both default.
                convertFrom = FileMethods.ReadFromIsolatedStorage<CurrencyItem>("Currency/ConvertFrom.xml");
                convertTo = FileMethods.ReadFromIsolatedStorage<CurrencyItem>("Currency/ConvertTo.xml");
                // Country is reloaded from Currencies.Dict instead of the saved file, so names
                // follow the current dictionary. A missing file or an unknown code falls back to
                // GBP → CAD.
                convertFrom.Country = Currencies.Dict[convertFrom.Code].Country;
                convertTo.Country = Currencies.Dict[convertTo.Code].Country;
            }
            catch
            {
                // These fallback items come from the shared dictionary, so the same objects also
                // appear in the lists.
                convertFrom = Currencies.Dict["GBP"];
                convertTo = Currencies.Dict["CAD"];
            }
        }

        private void ReadFavourites()
        {
            try
            {
                // When the read succeeds, the collection from the file replaces the field. On
                // failure, the four defaults are added to the field's empty collection.
                favCurrencyViewModel = FileMethods.ReadFromIsolatedStorage<ObservableCollection<CurrencyItem>>("Currency/Favourites.xml");
            }
            catch
            {
                // These are the default favourites used when no saved list can be read.
                favCurrencyViewModel.Add(Currencies.Dict["GBP"]);
                favCurrencyViewModel.Add(Currencies.Dict["CAD"]);
                favCurrencyViewModel.Add(Currencies.Dict["EUR"]);
                favCurrencyViewModel.Add(Currencies.Dict["USD"]);
            }
            // Every favourite's code must be a key of Currencies.Dict, since this loop refreshes
            // each country name from it outside the try.
            List<CurrencyItem> orderedFavourites = new List<CurrencyItem>();
            foreach (CurrencyItem ci in favCurrencyViewModel)
            {
                ci.Country = Currencies.Dict[ci.Code].Country;
                orderedFavourites.Add(ci);
            }
            // Favourites are kept sorted by country name. The add paths insert at the first
            // position that compares ≤, which keeps this order.
            orderedFavourites.Sort((CurrencyItem x, CurrencyItem y) => { return string.Compare(x.Country, y.Country); });
            // The collection is cleared and refilled rather than replaced, so the object bound on
            // the next line is the sorted one that later inserts keep in order.
            favCurrencyViewModel.Clear();
            foreach (CurrencyItem ci in orderedFavourites)
            {
                favCurrencyViewModel.Add(ci);
            }
            // Bound here, after the read has settled which collection object is in use.
            favCurrencyListBox.ItemsSource = favCurrencyViewModel;
        }
        #endregion

        #region Calculator methods and event handlers
        // clear the display
        private void Display_Tap(object sender, RoutedEventArgs e)
        {
            // The first tap opens the clear panel over a dimmed screen. A second tap closes it
            // through ResetClear.
            if (clearButtons.Opacity == 0)
            {
                clearButtons.Opacity = 1;
                topButtons.Opacity = 0;
                history.Opacity = 0.5;

                // Only panels now shown are dimmed. Hidden ones stay at 0, so ResetClear and
                // DisplayMenu_Closed still read them as hidden.
                if (keypad.Opacity == 1)
                {
                    keypad.Opacity = 0.5;
                }
                if (memoryPad.Opacity == 1)
                {
                    memoryPad.Opacity = 0.5;
                }
                if (favCurrencyListBox.Opacity == 1)
                {
                    favCurrencyListBox.Opacity = 0.5;
                }
                convertFromGrid.Opacity = 0.5;
                convertToGrid.Opacity = 0.5;
                convertToDisplay.Opacity = 0.5;

                clearButtons.IsHitTestVisible = true;
                clearCanvas.IsHitTestVisible = true;
                topButtons.IsHitTestVisible = false;
                convertFromGrid.IsHitTestVisible = false;
                convertToGrid.IsHitTestVisible = false;

                // The bar is hidden and the pivot locked while the clear panel is open. ResetClear
                // shows the bar again.
                mainPage.ApplicationBar.IsVisible = false;
                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetClear();
            }
        }

        // create copy menu
        private void Display_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Paste is offered only when a bracket key was not just pressed and
            // mainPage.clipboardNumber parses as an invariant number.
            if (state.BracketJustPressed)
            {
                displayPaste.IsEnabled = false;
            }
            else
            {
                displayPaste.IsEnabled = true;
                try
                {
                    // Only clipboardNumber is tested, not the system clipboard. Each copy handler
                    // in this file stores it in invariant form.
                    double.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
                }
                catch
                {
                    displayPaste.IsEnabled = false;
                }
            }
            // Marks the menu as open so the back key does not close any panel behind it.
            contextMenuOpen = true;

            mainPage.ApplicationBar.IsVisible = false;
            history.Opacity = 0.5;
            convertToDisplay.Opacity = 0.5;
            convertFromGrid.Opacity = 0.5;
            convertToGrid.Opacity = 0.5;
            // Panels at 1 drop to 0.5, while hidden ones keep 0, so DisplayMenu_Closed can tell
            // which were shown.
            if (topButtons.Opacity == 1)
            {
                topButtons.Opacity = 0.5;
            }
            if (clearButtons.Opacity == 1)
            {
                clearButtons.Opacity = 0.5;
            }
            if (keypad.Opacity == 1)
            {
                keypad.Opacity = 0.5;
            }
            if (memoryPad.Opacity == 1)
            {
                memoryPad.Opacity = 0.5;
            }
            if (favCurrencyListBox.Opacity == 1)
            {
                favCurrencyListBox.Opacity = 0.5;
            }
        }

        // opens copy menu
        private void ConvertToDisplay_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Same dimming as Display_Hold, except that the converted display stays bright, the
            // main display is dimmed, and there is no paste check.
            contextMenuOpen = true;

            mainPage.ApplicationBar.IsVisible = false;
            history.Opacity = 0.5;
            display.Opacity = 0.5;
            convertFromGrid.Opacity = 0.5;
            convertToGrid.Opacity = 0.5;
            if (topButtons.Opacity == 1)
            {
                topButtons.Opacity = 0.5;
            }
            if (clearButtons.Opacity == 1)
            {
                clearButtons.Opacity = 0.5;
            }
            if (keypad.Opacity == 1)
            {
                keypad.Opacity = 0.5;
            }
            if (memoryPad.Opacity == 1)
            {
                memoryPad.Opacity = 0.5;
            }
            if (favCurrencyListBox.Opacity == 1)
            {
                favCurrencyListBox.Opacity = 0.5;
            }
        }

        // copy menu close
        private void DisplayMenu_Closed(object sender, RoutedEventArgs e)
        {
            // If the clear panel was open, only it returns to full opacity and the bar stays
            // hidden. Otherwise the bar, the top buttons and any dimmed panel come back.
            contextMenuOpen = false;
            history.Opacity = 1;
            display.Opacity = 1;
            convertToDisplay.Opacity = 1;
            convertFromGrid.Opacity = 1;
            convertToGrid.Opacity = 1;
            if (clearButtons.Opacity != 0)
            {
                clearButtons.Opacity = 1;
            }
            else
            {
                mainPage.ApplicationBar.IsVisible = true;
                topButtons.Opacity = 1;
                if (keypad.Opacity != 0)
                {
                    keypad.Opacity = 1;
                }
                if (memoryPad.Opacity != 0)
                {
                    memoryPad.Opacity = 1;
                }
                if (favCurrencyListBox.Opacity != 0)
                {
                    favCurrencyListBox.Opacity = 1;
                }
            }
        }
        #endregion

        #region Display context menu event handlers
        // copy from context menu
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // The system clipboard gets the text as shown, with grouping and currency signs.
            // clipboardNumber keeps the plain number for Paste_Click.
            Clipboard.SetText(display.Text);
            mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
        }

        // copy from converted context menu
        private void ConvertToCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(convertToDisplay.Text);
            // The converted value is state.Number × rate[to] ÷ rate[from], with both rates taken
            // against the same base currency. For example, if from has rate 0.8 and to has rate
            // 1.3, then 100 becomes 100 × 1.3 ÷ 0.8 = 162.5. The clipboard number keeps full
            // precision in invariant culture so that Paste can parse it back.
            mainPage.clipboardNumber = (state.Number * app.currencyRates[convertTo.Code] / app.currencyRates[convertFrom.Code]).ToString(CultureInfo.InvariantCulture);
        }

        // paste number
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A clipboard number that does not parse becomes NaN.
                state.Number = double.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
            }
            catch
            {
                state.Number = double.NaN;
            }
            // The pasted value counts as a finished number, so the next digit replaces it.
            state.NewNumber = true;
            
            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);

            SetDisplay();
            state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            // After "=", the old equation is cleared, since the pasted value starts a new one.
            if (state.EqualsJustPressed)
            {
                ResetHistory();
                state.EqualsJustPressed = false;
            }
            state.OperationJustPressed = false;
        }
        #endregion

        #region Currency keypad methods and event handlers
        // switch currencies
        private void Switch_Click(object sender, RoutedEventArgs e)
        {
            // Copies are swapped instead of the bound objects. This keeps the shared list items
            // unchanged and gives the data contexts new objects.
            CurrencyItem tempCurrency = new CurrencyItem
                {
                    Code = convertFrom.Code,
                    Image = convertFrom.Image,
                    Culture = convertFrom.Culture,
                    NegativePreSign = convertFrom.NegativePreSign,
                    PreSign = convertFrom.PreSign,
                    PostSign = convertFrom.PostSign,
                    Country = convertFrom.Country
                };
            CurrencyItem tempCurrency2 = new CurrencyItem
                {
                    Code = convertTo.Code,
                    Image = convertTo.Image,
                    Culture = convertTo.Culture,
                    NegativePreSign = convertTo.NegativePreSign,
                    PreSign = convertTo.PreSign,
                    PostSign = convertTo.PostSign,
                    Country = convertTo.Country
                };
            convertFrom = tempCurrency2;
            convertFromGrid.DataContext = convertFrom;
            convertTo = tempCurrency;
            convertToGrid.DataContext = convertTo;
            SetDisplay();

            // Both displays play an out slide and an in slide together to show the swap.
            SlideTransition slideTransition = new SlideTransition();
            slideTransition.Mode = SlideTransitionMode.SlideDownFadeOut;
            ITransition transition = slideTransition.GetTransition(mainDisplay);
            transition.Completed += delegate
            {
                transition.Stop();
            };
            transition.Begin();

            SlideTransition slideTransition2 = new SlideTransition();
            slideTransition2.Mode = SlideTransitionMode.SlideUpFadeIn;
            ITransition transition2 = slideTransition2.GetTransition(mainDisplay);
            transition2.Completed += delegate
            {
                transition2.Stop();
            };
            transition2.Begin();

            SlideTransition slideTransition3 = new SlideTransition();
            slideTransition3.Mode = SlideTransitionMode.SlideUpFadeOut;
            ITransition transition3 = slideTransition3.GetTransition(convertedDisplay);
            transition3.Completed += delegate
            {
                transition3.Stop();
            };
            transition3.Begin();

            SlideTransition slideTransition4 = new SlideTransition();
            slideTransition4.Mode = SlideTransitionMode.SlideDownFadeIn;
            ITransition transition4 = slideTransition4.GetTransition(convertedDisplay);
            transition4.Completed += delegate
            {
                transition4.Stop();
                // The decimal key and the rates list follow the new from currency. They are
                // updated after the animation finishes.
                decimalPoint.Content = new CultureInfo(convertFrom.Culture).NumberFormat.NumberDecimalSeparator;
                UpdateExchangeRates();
            };
            transition4.Begin();
        }

        // favourites button
        private void Favourites_Click(object sender, RoutedEventArgs e)
        {
            // Opacity 0 on the favourites list means it is hidden. A press then opens it, and a
            // press while it shows returns to the keypad.
            if (favCurrencyListBox.Opacity == 0)
            {
                SlideTransition slideTransition = new SlideTransition();
                slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition transition = slideTransition.GetTransition(favCurrencyListBox);
                transition.Completed += delegate
                {
                    transition.Stop();
                };
                transition.Begin();

                // The favourites tab takes the contrast brushes to mark it active, and the memory
                // tab gets its fixed colour back.
                favourites.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                favourites.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;
                memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));

                keypad.Opacity = 0;
                favCurrencyListBox.Opacity = 1;
                memoryPad.Opacity = 0;
                keypad.IsHitTestVisible = false;
                favCurrencyListBox.IsHitTestVisible = true;
                memoryPad.IsHitTestVisible = false;
                // Highlights the header of the side that a favourite tap will replace.
                SetConvertHeaders();
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(addFavButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                // Select is enabled only when a favourite exists.
                selectButton.IsEnabled = favCurrencyViewModel.Count == 0 ? false : true;
                // Default mode lets ResetApplicationBar recognise the panel's bar and rebuild it
                // when the panel closes.
                mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetKeypad();
                HideCurrencies();
            }
        }

        // memory button
        private void Memory_Click(object sender, RoutedEventArgs e)
        {
            // Opens the memory pad, or returns to the keypad when the pad already shows.
            if (memoryPad.Opacity == 0)
            {
                SlideTransition slideTransition = new SlideTransition();
                slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition transition = slideTransition.GetTransition(memoryPad);
                transition.Completed += delegate
                {
                    transition.Stop();
                };
                transition.Begin();

                memory.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                memory.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;
                favourites.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                favourites.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));

                keypad.Opacity = 0;
                favCurrencyListBox.Opacity = 0;
                memoryPad.Opacity = 1;
                keypad.IsHitTestVisible = false;
                favCurrencyListBox.IsHitTestVisible = false;
                memoryPad.IsHitTestVisible = true;
                // Also hides the currency list and clears the header highlight.
                HideCurrencies();
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                // The memory pad brings its own menu: clear and both sorts.
                mainPage.ApplicationBar.MenuItems.Add(clearMemoryMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortAscMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortDescMenuItem);
                if (memoryViewModel.Count == 0)
                {
                    selectButton.IsEnabled = false;
                    clearMemoryMenuItem.IsEnabled = false;
                    sortAscMenuItem.IsEnabled = false;
                    sortDescMenuItem.IsEnabled = false;
                }
                else
                {
                    selectButton.IsEnabled = true;
                    clearMemoryMenuItem.IsEnabled = true;
                    sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1;
                    sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1;
                }
                mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetKeypad();
            }
        }
        #endregion

        #region Clear and Undo button methods and event handlers
        // AC button
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // AC resets to the start value 1, as in the field initializer, not to 0 as CE does.
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayDelete();
            }
            math.Reset();
            state.Number = 1;
            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
            state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            SetDisplay();
            ResetHistory();
            state.NewNumber = true;
            state.EqualsJustPressed = false;
            state.OperationJustPressed = false;
            state.BracketJustPressed = false;
            state.PreFunction = "";
            state.PostFunction = "";
            // AC also empties the undo stacks, so Undo cannot step back past it.
            ClearTempState();
        }

        // CE, ←, and → buttons
        private void ClearError_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves CE, forward delete and backward delete. The sender's Name tells
            // them apart.
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayDelete();
            }
            // Does nothing right after a bracket key.
            if (!state.BracketJustPressed)
            {
                if (state.EqualsJustPressed)
                {
                    ResetHistory();
                    state.EqualsJustPressed = false;
                }

                // CE, a single character, or a non-finite value clears the whole entry to 0.
                // Removing one character from these would not leave a valid number.
                if (((Button)sender).Name.ToString() == "clearError" || state.DisplayString.Length == 1 || state.DisplayString == "Infinity" || state.DisplayString == "-Infinity" || state.DisplayString == "NaN")
                {
                    // Clears to 0, unlike AC, which restores 1.
                    state.Number = 0;
                    state.DisplayString = "0";
                    state.UpdateHistory = "0";
                    state.NewNumber = true;
                    ResetClear();
                }
                else
                {
                    if (((Button)sender).Name.ToString() == "clearForward" && state.DisplayString != "0")
                    {
                        // For example, "105" becomes "05", and the stripping below leaves "5".
                        state.DisplayString = state.DisplayString.Remove(0, 1);
                        state.NewNumber = false;
                        // After removing the first character, any leading zeros are stripped up to
                        // the first significant digit or ".". A leading "." gets a "0" put back in
                        // front.
                        if ((state.DisplayString.Length != 1) && state.DisplayString.StartsWith("0"))
                        {
                            int firstIndex = state.DisplayString.IndexOfAny(new char[] { '.', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                            // If only zeros remain, as when "100" becomes "00", the string is
                            // emptied, and the check further down turns it into "0".
                            if (firstIndex == -1) 
                                state.DisplayString = "";
                            else state.DisplayString = state.DisplayString.Remove(0, firstIndex);
                            if (state.DisplayString.StartsWith("."))
                            {
                                state.DisplayString = "0" + state.DisplayString;
                            }
                        }
                        // If the removal reached the exponent, the "E" and its sign are dropped.
                        // Substring(2) assumes the sign follows "E" directly.
                        if (state.DisplayString.StartsWith("E"))
                        {
                            // For example, "1E+5" loses its "1" to give "E+5", and this step
                            // leaves "5".
                            state.DisplayString = state.DisplayString.Substring(2);
                        }
                    }
                    if (((Button)sender).Name.ToString() == "clearBackward" && state.DisplayString != "0")
                    {
                        // For example, "12.5" becomes "12.", which then parses as 12.
                        state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
                        // An "E" left at the end without a sign is removed along with the deleted
                        // character.
                        if (state.DisplayString.EndsWith("E"))
                        {
                            state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
                        }
                        state.NewNumber = false;
                    }
                    // Nothing numeric is left, so the entry becomes a new "0" and the clear panel
                    // closes.
                    if (state.DisplayString == "0" || state.DisplayString == "-" || state.DisplayString == "" || state.DisplayString == ".")
                    {
                        state.DisplayString = "0";
                        state.NewNumber = true;
                        ResetClear();
                    }
                    // A trailing "E+" or "E-" cannot be parsed, so a "0" is appended for parsing
                    // only. For example, "1.5E+" parses as "1.5E+0".
                    string num = state.DisplayString + ((state.DisplayString.EndsWith("E+") || state.DisplayString.EndsWith("E-")) ? "0" : "");
                    // Invariant parsing matches the "." that the keys type, whatever the current
                    // culture.
                    state.Number = double.Parse(num, CultureInfo.InvariantCulture);
                    state.UpdateHistory = Methods.SetDigitGrouping(num, digGroup, CultureInfo.CurrentCulture);
                }
                SetDisplay();
            }
        }

        // undo button
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayDelete();
            }
            // Each undo pops one snapshot. UpdateTempState pushes them before "=" and before every
            // function key.
            if (stateCollection.Count > 0)
            {
                // This restores the newest snapshot. Copies are made so that later edits to state
                // and math do not change the stored snapshots.
                int x = stateCollection.Count - 1;
                state = new BasicState(stateCollection[x].Number, stateCollection[x].Answer, stateCollection[x].DisplayString, stateCollection[x].HistoryString, stateCollection[x].UpdateHistory, stateCollection[x].PostFunction, stateCollection[x].PreFunction, stateCollection[x].NewNumber, stateCollection[x].BracketJustPressed, stateCollection[x].EqualsJustPressed, stateCollection[x].OperationJustPressed, stateCollection[x].OperationChanged);
                math = new DoubleMath(new List<int>(mathCollection[x].Bracket), new List<double>(mathCollection[x].Operand), new List<string>(mathCollection[x].Operation), new List<string>(mathCollection[x].Function));
                // Both stacks are popped together to keep their indices aligned.
                stateCollection.RemoveAt(stateCollection.Count - 1);
                mathCollection.RemoveAt(mathCollection.Count - 1);
                UpdateHistory();
                SetDisplay();
            }
            else
            {
                // With nothing left to undo, the press acts as AC and also closes the clear panel.
                math.Reset();
                state.Number = 1;
                state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                SetDisplay();
                ResetHistory();
                ResetClear();
                state.NewNumber = true;
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
                state.PreFunction = "";
                state.PostFunction = "";
                ClearTempState();
            }
        }

        // for undo methods
        private void UpdateTempState()
        {
            // Lists are copied into the snapshot so that later changes to math.Bracket and the
            // other lists cannot alter undo history.
            stateCollection.Add(new BasicState(state.Number, state.Answer, state.DisplayString, state.HistoryString, state.UpdateHistory, state.PostFunction, state.PreFunction, state.NewNumber, state.BracketJustPressed, state.EqualsJustPressed, state.OperationJustPressed, state.OperationChanged));
            mathCollection.Add(new DoubleMath(new List<int>(math.Bracket), new List<double>(math.Operand), new List<string>(math.Operation), new List<string>(math.Function)));
        }

        private void ClearTempState()
        {
            stateCollection.Clear();
            mathCollection.Clear();
        }
        #endregion

        #region Clear panel methods and event handlers
        // reset button comparable to tapping display
        private void ClearCanvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping outside the clear buttons closes the clear panel.
            ResetClear();
        }

        // same as pressing display
        private void ResetClear()
        {
            // remove "." with no associated number
            if (state.DisplayString.StartsWith("."))
            {
                state.DisplayString = "0" + state.DisplayString;
            }
            // The clear panel is hidden, and each dimmed panel returns to 1, while panels at 0
            // stay hidden.
            clearButtons.Opacity = 0;
            if (topButtons.Opacity != 0)
            {
                topButtons.Opacity = 1;
            }
            if (clearButtons.Opacity != 0)
            {
                clearButtons.Opacity = 1;
            }
            if (keypad.Opacity != 0)
            {
                keypad.Opacity = 1;
            }
            if (memoryPad.Opacity != 0)
            {
                memoryPad.Opacity = 1;
            }
            if (favCurrencyListBox.Opacity != 0)
            {
                favCurrencyListBox.Opacity = 1;
            }
            // The top buttons, the history and both currency headers return to full opacity
            // whatever their state.
            topButtons.Opacity = 1;
            history.Opacity = 1;
            convertFromGrid.Opacity = 1;
            convertToGrid.Opacity = 1;
            convertToDisplay.Opacity = 1;

            // The clear buttons stop taking taps, and the top buttons and headers take them again.
            clearButtons.IsHitTestVisible = false;
            clearCanvas.IsHitTestVisible = false;
            topButtons.IsHitTestVisible = true;
            convertFromGrid.IsHitTestVisible = true;
            convertToGrid.IsHitTestVisible = true;

            mainPage.ApplicationBar.IsVisible = true;
            // The pivot is unlocked only when the number keypad shows. The memory and favourites
            // panels keep it locked.
            if (keypad.Opacity != 0)
            {
                mainPage.calcPivot.IsLocked = false;
            }
        }
        #endregion

        #region Calculator number pad
        // numbers
        private void Number_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayStandard();
            }
            // Digits are ignored right after a bracket key.
            if (!state.BracketJustPressed)
            {
                if (state.NewNumber)
                {
                    // Typing 0 onto a new number that already shows "0" does nothing, which avoids
                    // "00".
                    if (!(state.DisplayString == "0" && ((Button)sender).Content.ToString() == "0"))
                    {
                        // A digit after "=" starts a new calculation, so the old equation is
                        // cleared.
                        if (state.EqualsJustPressed)
                        {
                            ResetHistory();
                        }
                        // The digit replaces the shown number instead of being appended.
                        state.DisplayString = ((Button)sender).Content.ToString();
                        state.NewNumber = false;
                    }
                }
                else
                {
                    // "0" and "-0" are placeholders, so the zero is replaced by the digit instead
                    // of being followed by it.
                    if (state.DisplayString == "0" || state.DisplayString == "-0")
                    {
                        state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1);
                    }
                    // For example, "-0" then 5 gives "-5", and "12" then 3 gives "123".
                    state.DisplayString += ((Button)sender).Content.ToString();
                }
                // If appending makes the string unparseable, the last character is removed again
                // and Number keeps its previous value.
                try
                {
                    state.Number = Methods.StringToNumber(state.DisplayString);
                }
                catch
                {
                    state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1);
                }
                SetDisplay();
                // The history fragment is built from the typed text, not from the parsed number,
                // so it shows the digits as entered.
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                state.PostFunction = "";
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
            }
        }

        // .
        private void Dot_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayStandard();
            }
            if (!state.BracketJustPressed)
            {
                if (state.NewNumber)
                {
                    if (state.EqualsJustPressed)
                    {
                        ResetHistory();
                    }
                    // A new number starts as "0.", so a bare point is never shown.
                    state.DisplayString = "0.";
                    SetDisplay();
                    state.NewNumber = false;
                }
                else if (state.DisplayString.IndexOf(".") == -1 && state.DisplayString.IndexOf("E") == -1)
                {
                    // A second point, or a point inside an exponent, is refused, so "2.5" and
                    // "3E+2" stay as they are. state.Number is not changed, since a trailing point
                    // adds no value.
                    state.DisplayString += ".";
                    SetDisplay();
                }
                state.PostFunction = "";
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
            }
        }

        // =
        private void Equals_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayReturn();
            }
            // A second "=" in a row is ignored, so pressing equals repeatedly does not re-evaluate
            // or add duplicate history entries.
            if (!state.EqualsJustPressed)
            {
                // The snapshot is taken before "=" changes anything, so Undo returns to the
                // expression as it was before evaluation.
                UpdateTempState();
                if (!state.BracketJustPressed)
                {
                    // cannot have √2)
                    if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
                    {
                        state.HistoryString += " ";
                    }
                    state.HistoryString += state.UpdateHistory + state.PostFunction;
                }

                // These operations open a bracket of their own in the history text, so one extra
                // ")" closes it before the counted brackets are closed.
                if (math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ")
                {
                    state.HistoryString += ")";
                }
                // One ")" is appended for each bracket still open, using the total of
                // math.Bracket, so the history line is balanced.
                for (int x = 0; x < math.Bracket.Sum(); x++)
                {
                    // For example, two unclosed brackets add "))".
                    state.HistoryString += ")";
                }
                // An empty first operation means no operator has been entered. Only a pending
                // prefix function, such as a root, is applied to the current number.
                if (math.Operation[0] == "")
                {
                    // Opening-bracket markers are stripped from the prefix before it is applied,
                    // matching how "=" closes every open bracket.
                    state.PreFunction = state.PreFunction.Replace("(", "");
                    string preFunction;
                    double number;
                    DoubleMath.EvaluateFunction(state.PreFunction, state.Number, "RAD", out preFunction, out number);
                    state.PreFunction = preFunction;
                    state.Number = number;
                }
                else
                {
                    // The current number becomes the last operand, with "=" as its operation, a
                    // zero bracket count and the pending prefix function.
                    math.Operand.Add(state.Number);
                    math.Operation.Add("=");
                    math.Bracket.Add(0);
                    math.Function.Add(state.PreFunction);
                    // All opening-bracket markers are removed and all bracket counts are zeroed,
                    // so "=" evaluates as if every open bracket were closed at the end.
                    for (int x = 0; x < math.Function.Count; x++)
                    {
                        math.Function[x] = math.Function[x].Replace("(", "");
                        math.Bracket[x] = 0;
                    }
                    // EvaluateExpression reduces the lists in place and leaves the final result in
                    // Operand[0].
                    math.EvaluateExpression(opPrec, "RAD");
                    state.Number = math.Operand[0];
                }
                // math is reset after the result has been read from Operand[0], so the next input
                // starts a fresh expression.
                math.Reset();
                // Answer keeps the last result. The "%" key uses it as a base when no operator is
                // pending.
                state.Answer = state.Number;
                state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                state.HistoryString += " =";
                UpdateHistory();
                SetDisplay();
                // double history
                historyList.Insert(0, new Double_History_C());
                // For example, history " 2 + 3 =" with a formatted result R in UpdateHistory gives
                // the entry "2 + 3 = R" after Trim drops the leading space.
                historyList[0].Equation = (state.HistoryString + " " + state.UpdateHistory).Trim();
                // The conversion text is copied from the two displays as they now read, signs
                // included.
                historyList[0].Conversion = display.Text + " = " + convertToDisplay.Text;
                historyList[0].Result = state.Answer;
                // ConvertedResult is computed from the rates at the moment "=" is pressed. It is
                // stored rather than recomputed later, so history keeps the value that was shown.
                historyList[0].ConvertedResult = state.Number * app.currencyRates[convertTo.Code] / app.currencyRates[convertFrom.Code];
                // The history holds at most 50 entries. Each insert goes at index 0, so removing
                // index 50 drops the oldest entry once a 51st is added.
                if (historyList.Count > 50)
                {
                    historyList.RemoveAt(50);
                }
                // The result counts as a finished number, so the next digit replaces it, and
                // EqualsJustPressed makes that digit clear the history.
                state.NewNumber = true;
                state.EqualsJustPressed = true;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
                state.PreFunction = "";
                state.PostFunction = "";
            }
        }

        // functions including brackets
        private void Function_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlaySpacebar();
            }
            // The button caption is the value the switch in ImplementFunction matches, so captions
            // must equal those case strings. Any other caption only takes a snapshot, resets the
            // keypad and clears EqualsJustPressed.
            ImplementFunction(((Button)sender).Content.ToString());
        }

        private void ImplementFunction(string function)
        {
            // Every function key pushes an undo snapshot first, even keys that change nothing.
            UpdateTempState();
            // After "=", the old equation line is cleared before the new operator is added.
            if (state.EqualsJustPressed)
            {
                ResetHistory();
            }
            switch (function)
            {
                case "+":
                case "-":
                case "×":
                case "÷":
                    // This branch handles pressing a different operator right after another one.
                    // It replaces the last operator instead of adding an operand.
                    if (state.OperationJustPressed && function != math.Operation[math.Operation.Count - 1])
                    {
                        // The history is cut back to just after the last space, which removes the
                        // previous operator symbol.
                        state.HistoryString = state.HistoryString.Remove(state.HistoryString.LastIndexOf(" ") + 1);
                        // The result of CompareOperators decides whether the earlier part of the
                        // history is wrapped in brackets.
                        bool isPrecedent = DoubleMath.CompareOperators(function, math.Operation[math.Operation.Count - 1], opPrec);
                        // With operator precedence on, changing to a lower-precedence operator
                        // wraps what came before in brackets, so the history shows the grouping
                        // that was actually evaluated. OperationChanged stops this wrapping from
                        // happening twice.
                        if (opPrec && !state.OperationChanged && !isPrecedent)
                        {
                            state.HistoryString = state.HistoryString.TrimEnd();
                            // If a "(" is still unclosed, the wrap starts inside it. Otherwise end
                            // stays 0, and the "(" is inserted at position 1, after the leading
                            // space.
                            bool wrap = (Methods.CountStringOccurrences(state.HistoryString, "(") > Methods.CountStringOccurrences(state.HistoryString, ")")) ? true : false;
                            int openIndex = 0, closeIndex = 0, end = 0;
                            if (wrap)
                            {
                                string iterString = state.HistoryString;
                                int depth = 1;
                                // This scans backwards, counting ")" as +1 and "(" as −1, until
                                // the unmatched "(" is found. end finishes on the index of that
                                // bracket.
                                while (depth > 0)
                                {
                                    closeIndex = iterString.LastIndexOf(")");
                                    openIndex = iterString.LastIndexOf("(");
                                    depth += (closeIndex > openIndex) ? 1 : -1;
                                    end = ((closeIndex > openIndex) ? closeIndex : openIndex);
                                    iterString = iterString.Substring(0, end);
                                }
                            }
                            // For example, " 8 - 2" with no open bracket becomes " (8 - 2) ". " 2
                            // × (3 + (4 - 1)" becomes " 2 × ((3 + (4 - 1)) ", with the new "("
                            // placed just after the unmatched one found by the scan.
                            state.HistoryString = state.HistoryString.Insert(end + 1, "(");
                            state.HistoryString += ") ";
                        }
                        state.HistoryString += function;
                        // The last operator is replaced in place. No operand is added, since no
                        // number was typed between the two operators.
                        math.Operation[math.Operation.Count - 1] = function;
                        UpdateHistory();
                        state.OperationChanged = true;
                        // The new operator can let the operands before it be reduced, as when an
                        // operator arrives: after 8 - 2 ×, a + shows 6, and a × then brackets 8 - 2.
                        int operations = math.Operation.Count;
                        // With a single operation there is nothing before it to reduce.
                        if (operations >= 2)
                        {
                            math.EvaluateExpression(opPrec, "RAD");
                            state.Number = math.Operand[math.Operand.Count - 1];
                            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                            state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                            SetDisplay();
                            // OperationChanged stays true only if evaluation removed no operation.
                            // If the lists shrank, a later change may wrap again.
                            state.OperationChanged = math.Operation.Count == operations;
                        }
                    }
                    else
                    {
                        // No space is added after an opening bracket, a closing bracket, a root
                        // sign, a postfix superscript, "!" or "%", because these attach directly
                        // to the next token.
                        if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith(")") && !state.HistoryString.EndsWith("√") && !state.HistoryString.EndsWith("¹") && !state.HistoryString.EndsWith("²") && !state.HistoryString.EndsWith("³") && !state.HistoryString.EndsWith("!") && !state.HistoryString.EndsWith("%"))
                        {
                            // For example, from an empty history this adds " ", then "2", then "
                            // +", giving " 2 +".
                            state.HistoryString += " ";
                        }
                        if (!state.BracketJustPressed)
                        {
                            state.HistoryString += state.UpdateHistory + state.PostFunction;
                        }
                        state.HistoryString += " ";
                        state.HistoryString += function;
                        // For the first operator, slot 0, which was created by ReadMath or Reset,
                        // is filled in place. Only Bracket gains a new entry here.
                        if (math.Operation[0] == "")
                        {
                            string preFunction;
                            double number;
                            // Any pending prefix function is applied to the first number before
                            // that number fills slot 0.
                            DoubleMath.EvaluateFunction(state.PreFunction, state.Number, "RAD", out preFunction, out number);
                            state.PreFunction = preFunction;
                            state.Number = number;
                            math.Operand[0] = state.Number;
                            math.Operation[0] = function;
                            math.Bracket.Add(0);
                            math.Function[0] = state.PreFunction;
                        }
                        else
                        {
                            // Later operators append a full entry to each list and then reduce
                            // whatever precedence allows.
                            math.Operand.Add(state.Number);
                            math.Operation.Add(function);
                            math.Bracket.Add(0);
                            math.Function.Add(state.PreFunction);
                            math.EvaluateExpression(opPrec, "RAD");
                            // After a partial evaluation, the last operand holds the running value
                            // shown on the display.
                            state.Number = math.Operand[math.Operand.Count - 1];
                        }
                        UpdateHistory();
                        state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                        state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                        SetDisplay();
                        state.PostFunction = "";
                        // The next digit starts a new number, and OperationJustPressed sends a
                        // following operator key to the replace branch above.
                        state.NewNumber = true;
                        state.OperationJustPressed = true;
                        state.BracketJustPressed = false;
                        state.OperationChanged = false;
                        state.PreFunction = "";
                    }
                    break;
                case "±":
                    if (!state.BracketJustPressed)
                    {
                        // Inside an exponent that is still being typed, "±" flips the sign of the
                        // exponent, not the sign of the mantissa. If the result cannot be parsed,
                        // the flip is undone.
                        if (state.DisplayString.Contains("E") && !state.NewNumber)
                        {
                            // For example, "2E+5" becomes "2E-5". "2E+" becomes "2E-" and waits
                            // for a digit before any parse.
                            state.DisplayString = state.DisplayString.Contains("E+") ? state.DisplayString.Replace("E+", "E-") : state.DisplayString.Replace("E-", "E+");
                            if (!state.DisplayString.EndsWith("+") && !state.DisplayString.EndsWith("-"))
                            {
                                try
                                {
                                    state.Number = double.Parse(state.DisplayString, CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    state.DisplayString = state.DisplayString.Contains("E+") ? state.DisplayString.Replace("E+", "E-") : state.DisplayString.Replace("E-", "E+");
                                }
                                // The history fragment is rebuilt from the parsed number, which
                                // keeps its old value if the parse failed.
                                string num = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                                state.UpdateHistory = Methods.SetDigitGrouping(num, digGroup, CultureInfo.CurrentCulture);
                            }
                        }
                        else
                        {
                            if (state.DisplayString.StartsWith("-"))
                            {
                                // For example, "-5" becomes "5", and the number becomes 5.
                                state.Number = -1 * state.Number;
                                state.DisplayString = state.DisplayString.Remove(0, 1);
                                state.UpdateHistory = state.UpdateHistory.Remove(0, 1);
                            }
                            else if (state.DisplayString != "NaN")
                            {
                                // "±" on an untouched new number, which shows the start value 1,
                                // begins typing "-0" instead of giving -1.
                                if (state.NewNumber && state.Number == 1)
                                {
                                    state.Number = 0;
                                    state.DisplayString = "-0";
                                    state.UpdateHistory = "-0";
                                }
                                else
                                {
                                    state.Number = -1 * state.Number;
                                    // The sign is put in front of the text without reformatting,
                                    // so typed digits such as "2.50" keep their form.
                                    state.DisplayString = "-" + state.DisplayString;
                                    state.UpdateHistory = "-" + state.UpdateHistory;
                                }
                            }
                        }
                        SetDisplay();
                        state.PostFunction = "";
                        // NewNumber is cleared so that further digits extend the sign-changed
                        // number.
                        state.NewNumber = false;
                        state.OperationJustPressed = false;
                    }
                    break;
                case "%":
                    if (math.Operation[0] == "")
                    {
                        // With no operator pending, x% means Answer × x / 100. For example, if
                        // Answer is 200 and 15 is entered, the result is 30, and Answer becomes
                        // 30.
                        state.Number = state.Answer * state.Number / 100;
                        state.Answer = state.Number;
                        math.Operand[0] = state.Number;
                    }
                    else
                    {
                        // With an operator pending, the percentage is of the last operand. For
                        // example, in 80 + 10%, 10% becomes 8.
                        state.Number = math.Operand[math.Operand.Count - 1] * state.Number / 100;
                    }
                    state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                    SetDisplay();
                    if (!state.BracketJustPressed)
                    {
                        // The "%" is kept as a postfix. It joins the history with the number when
                        // the next operator or "=" arrives.
                        state.PostFunction += function;
                    }
                    else
                    {
                        // After a bracket key, the number is already in the history, so "%" is
                        // appended to it directly.
                        state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                        state.HistoryString += function;
                        UpdateHistory();
                    }
                    state.NewNumber = true;
                    state.OperationJustPressed = false;
                    break;
            }
            // Every function key returns to the number keypad and ends memory and favourites
            // selection.
            ResetKeypad();
            state.EqualsJustPressed = false;
        }
        #endregion

        #region Favourites event handlers
        // add fav context button
        private void AddFavourite_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The tapped element's DataContext is the currency to add.
            CurrencyItem convertingIntoFavourites = (sender as FrameworkElement).DataContext as CurrencyItem;
            if (favCurrencyViewModel.Count == 0)
            {
                favCurrencyViewModel.Add(convertingIntoFavourites);
            }
            else
            {
                for (int x = 0; x < favCurrencyViewModel.Count; x++)
                {
                    // Duplicates are matched by country. A match shows a message and leaves the
                    // list unchanged.
                    if (favCurrencyViewModel[x].Country == convertingIntoFavourites.Country)
                    {
                        MessageBox.Show(TranslationLibrary.AppResources.MessageBoxAlreadyInFav, convertingIntoFavourites.Country + ", " + convertingIntoFavourites.Code, MessageBoxButton.OK);
                        return;
                    }
                }
                int pos = 0;
                for (; pos < favCurrencyViewModel.Count; pos++)
                {
                    // This inserts before the first country that sorts equal or later, keeping the
                    // list in alphabetical order. Duplicates are rejected above by country, not by
                    // code.
                    if (string.Compare(convertingIntoFavourites.Country, favCurrencyViewModel[pos].Country) <= 0)
                    {
                        break;
                    }
                }
                // For example, inserting "B" into "A", "C" stops at "C" and gives "A", "B", "C". A
                // name that sorts after all the others lands at the end.
                favCurrencyViewModel.Insert(pos, convertingIntoFavourites);
            }

            ToastPrompt toast = new ToastPrompt
            {
                Title = TranslationLibrary.AppResources.ToastMessageAdded,
                Message = convertingIntoFavourites.Country + ", " + convertingIntoFavourites.Code,
                ImageSource = new BitmapImage(new Uri("/Images/ApplicationBar.Fav.png", UriKind.Relative)),
            };
            toast.Show();

            // The picker closes after a successful add.
            HideFavourites();
        }

        // favourites item hold context menu
        private void Favourite_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Every favourite is dimmed through its Opacity property. The held element is then set
            // back to 1 so that it alone stands out.
            contextMenuOpen = true;

            for (int x = 0; x < favCurrencyViewModel.Count; x++)
            {
                favCurrencyViewModel[x].Opacity = 0.5;
            }
            ((FrameworkElement)sender).Opacity = 1;
            mainPage.ApplicationBar.IsVisible = false;
            calcDisplay.Opacity = 0.5;
            topButtons.Opacity = 0.5;
        }

        // favourites select item
        private void Favourite_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Taps in selection mode only select; they do not change the currency pair.
            if (!favCurrencyListBox.IsSelectionEnabled)
            {
                if (convertFromSelected)
                {
                    // The tapped favourite itself becomes convertFrom. The decimal key and the
                    // list rates then follow the new from side.
                    convertFrom = (sender as FrameworkElement).DataContext as CurrencyItem;
                    convertFromGrid.DataContext = convertFrom;
                    decimalPoint.Content = new CultureInfo(convertFrom.Culture).NumberFormat.NumberDecimalSeparator;
                    UpdateExchangeRates();
                }
                else
                {
                    convertTo = (sender as FrameworkElement).DataContext as CurrencyItem;
                    // Changing only the to side needs no rate list update, since the listed rates
                    // are relative to the from currency.
                    convertToGrid.DataContext = convertTo;
                }
                SetDisplay();
            }
        }

        // close favourites context menu
        private void FavouriteMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Undoes the dimming from Favourite_Hold.
            contextMenuOpen = false;

            for (int x = 0; x < favCurrencyViewModel.Count; x++)
            {
                favCurrencyViewModel[x].Opacity = 1;
            }
            mainPage.ApplicationBar.IsVisible = true;
            calcDisplay.Opacity = 1;
            topButtons.Opacity = 1;
        }

        // delete fav context button
        private void DeleteFavourite_Click(object sender, RoutedEventArgs e)
        {
            // Removing the last favourite also disables select.
            CurrencyItem convertingOutFromFavourites = (sender as FrameworkElement).DataContext as CurrencyItem;
            favCurrencyViewModel.Remove(convertingOutFromFavourites);
            if (favCurrencyViewModel.Count == 0)
            {
                selectButton.IsEnabled = false;
            }
        }

        #region Favourites methods
        // show favourites delete button when grid is tapped
        private void Favourites_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On entering selection mode, the bar is replaced by delete alone, which is enabled
            // once something is selected.
            if (favCurrencyListBox.IsSelectionEnabled)
            {
                // In favourites selection mode delete is the only button, at index 0.
                if (mainPage.ApplicationBar.Buttons[0] != deleteButton)
                {
                    mainPage.ApplicationBar.Buttons.Clear();
                    mainPage.ApplicationBar.MenuItems.Clear();
                    mainPage.ApplicationBar.Buttons.Add(deleteButton);
                }
                deleteButton.IsEnabled = favCurrencyListBox.SelectedItems.Count == 0 ? false : true;
            }
            else
            {
                // Leaving selection mode restores add and select.
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addFavButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                selectButton.IsEnabled = favCurrencyViewModel.Count == 0 ? false : true;
            }
        }

        // activate delete button
        private void Favourites_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete is enabled only while at least one favourite is selected.
            deleteButton.IsEnabled = favCurrencyListBox.SelectedItems.Count == 0 ? false : true;
        }

        // unselect favourites
        private void UnSelectFavourites()
        {
            favCurrencyListBox.IsSelectionEnabled = false;
        }

        // slides favourites off the screen
        private void HideFavourites()
        {
            // Slides the content grid back over the picker and puts the favourites bar back.
            ContentGrid.Opacity = 1;
            favouritesListSelector.Opacity = 0;
            ContentGrid.IsHitTestVisible = true;
            favouritesListSelector.IsHitTestVisible = false;
            SlideTransition slideTransition = new SlideTransition();
            slideTransition.Mode = SlideTransitionMode.SlideDownFadeIn;
            ITransition transition = slideTransition.GetTransition(ContentGrid);
            transition.Completed += delegate
            {
                transition.Stop();
            };
            transition.Begin();

            mainPage.ApplicationBar.Buttons.Clear();
            mainPage.ApplicationBar.MenuItems.Clear();
            mainPage.ApplicationBar.Buttons.Add(addFavButton);
            mainPage.ApplicationBar.Buttons.Add(selectButton);
            selectButton.IsEnabled = favCurrencyViewModel.Count == 0 ? false : true;
            mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
        }

        // currency selector on the favourites keypad
        private void FavouritesListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is cleared at once, so tapping the same item again still raises a tap.
            // Taps are handled by the item handlers.
            if (favouritesListSelector.SelectedItem != null)
            {
                favouritesListSelector.SelectedItem = null;
            }
        }
        #endregion
        #endregion

        #region Memory event handlers
        // select item
        private void InsertMemory_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Ignored in selection mode. After a bracket key the value is not inserted, though the
            // keypad still comes back.
            if (!memoryMultiselectList.IsSelectionEnabled)
            {
                if (!state.BracketJustPressed)
                {
                    if (state.EqualsJustPressed)
                    {
                        ResetHistory();
                    }
                    DoubleMemory selectedMemory = (sender as FrameworkElement).DataContext as DoubleMemory;
                    // The stored value replaces the current number and is shown with the current
                    // settings.
                    state.Number = selectedMemory.Value;
                    state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                    state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                    SetDisplay();
                    // The inserted value counts as a finished number, so the next digit replaces
                    // it.
                    state.NewNumber = true;
                    state.EqualsJustPressed = false;
                    state.OperationJustPressed = false;
                    state.BracketJustPressed = false;
                    state.PreFunction = "";
                    state.PostFunction = "";
                }
                ResetKeypad();
            }
        }

        // memory item hold context menu
        private void Memory_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // All memory items and their buttons are dimmed. The held element is then set back to
            // 1, and that cast needs it to be a TextBlock.
            contextMenuOpen = true;
            for (int x = 0; x < memoryViewModel.Count; x++)
            {
                memoryViewModel[x].Opacity = 0.5;
                memoryViewModel[x].ButtonOpacity = 0.5;
            }
            (sender as TextBlock).Opacity = 1;
            mainPage.ApplicationBar.IsVisible = false;
            calcDisplay.Opacity = 0.5;
            topButtons.Opacity = 0.5;
        }

        // close memory context menu
        private void MemoryMenu_Closed(object sender, RoutedEventArgs e)
        {
            contextMenuOpen = false;
            for (int x = 0; x < memoryViewModel.Count; x++)
            {
                memoryViewModel[x].Opacity = 1;
                memoryViewModel[x].ButtonOpacity = 1;
            }
            mainPage.ApplicationBar.IsVisible = true;
            calcDisplay.Opacity = 1;
            topButtons.Opacity = 1;
        }

        // copy memory context button
        private void CopyMemory_Click(object sender, RoutedEventArgs e)
        {
            // Copies the shown string to the clipboard and the raw value to clipboardNumber in
            // invariant form.
            DoubleMemory context = (sender as FrameworkElement).DataContext as DoubleMemory;
            Clipboard.SetText(context.String);
            mainPage.clipboardNumber = context.Value.ToString(CultureInfo.InvariantCulture);
        }

        // delete memory context button
        private void DeleteMemory_Click(object sender, RoutedEventArgs e)
        {
            // Deleting the last item disables select and clear.
            DoubleMemory context = (sender as FrameworkElement).DataContext as DoubleMemory;
            memoryViewModel.Remove(context);
            if (memoryViewModel.Count == 0)
            {
                selectButton.IsEnabled = false;
                clearMemoryMenuItem.IsEnabled = false;
            }
            // Sorting needs at least two items.
            sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1;
            sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1;
        }

        #region Memory methods
        // show memory delete button when grid is tapped
        private void Memory_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (memoryMultiselectList.IsSelectionEnabled)
            {
                // In memory selection mode delete occupies index 2. This check avoids rebuilding
                // the bar when it is already in that layout.
                if (mainPage.ApplicationBar.Buttons[2] != deleteButton)
                {
                    mainPage.ApplicationBar.Buttons.Clear();
                    mainPage.ApplicationBar.MenuItems.Clear();
                    mainPage.ApplicationBar.Buttons.Add(addButton);
                    mainPage.ApplicationBar.Buttons.Add(subtractButton);
                    mainPage.ApplicationBar.Buttons.Add(deleteButton);
                }
                // Delete is enabled only while an item is selected.
                deleteButton.IsEnabled = memoryMultiselectList.SelectedItems.Count == 0 ? false : true;
            }
            else
            {
                // Leaving selection mode restores the memory bar and its menu items with the usual
                // count rules.
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                mainPage.ApplicationBar.MenuItems.Add(clearMemoryMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortAscMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortDescMenuItem);
                if (memoryViewModel.Count == 0)
                {
                    selectButton.IsEnabled = false;
                    clearMemoryMenuItem.IsEnabled = false;
                    sortAscMenuItem.IsEnabled = false;
                    sortDescMenuItem.IsEnabled = false;
                }
                else
                {
                    selectButton.IsEnabled = true;
                    clearMemoryMenuItem.IsEnabled = true;
                    sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1;
                    sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1;
                }
            }
        }

        // activate delete button
        private void Memory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            deleteButton.IsEnabled = memoryMultiselectList.SelectedItems.Count == 0 ? false : true;
        }

        // unselect memory
        private void UnSelectMemory()
        {
            memoryMultiselectList.IsSelectionEnabled = false;
        }
        #endregion
        #endregion

        #region Core methods
        // updates the display
        private void SetDisplay()
        {
            // Grouping uses the from currency's culture, and the sign and symbol come from the
            // currency item. A leading "-" is replaced by NegativePreSign.
            display.Text = Methods.SetDigitGrouping(state.DisplayString, digGroup, new CultureInfo(convertFrom.Culture));
            // The sign is tested on the raw string. Substring(1) then drops the "-" from the
            // grouped text so that NegativePreSign takes its place.
            if (state.DisplayString.StartsWith("-"))
            {
                display.Text = convertFrom.NegativePreSign + display.Text.Substring(1);
            }
            else
            {
                display.Text = convertFrom.PreSign + display.Text;
            }
            display.Text += convertFrom.PostSign;
            
            // This uses the same cross-rate formula as the copy and history paths. It throws
            // KeyNotFoundException if either code is missing from app.currencyRates, and a rate of
            // 0 for the from currency gives Infinity.
            string num = Methods.NumberToString(state.Number * app.currencyRates[convertTo.Code] / app.currencyRates[convertFrom.Code], displayMode, decPlaces, removeZeros);
            // For example, 100 with a from rate of 0.8 and a to rate of 1.3 is formatted from
            // 162.5, then grouped with the to currency's culture.
            convertToDisplay.Text = Methods.SetDigitGrouping(num, digGroup, new CultureInfo(convertTo.Culture));
            // The sign test uses num, the ungrouped string.
            if (num.StartsWith("-"))
            {
                convertToDisplay.Text = convertTo.NegativePreSign + convertToDisplay.Text.Substring(1);
            }
            else
            {
                convertToDisplay.Text = convertTo.PreSign + convertToDisplay.Text;
            }
            convertToDisplay.Text += convertTo.PostSign;
            
            // Each display is sized from its own text and width, so a long converted amount does
            // not shrink the main display.
            display.FontSize = Methods.SetFontSize(display.Text, 53, display.Width);
            convertToDisplay.FontSize = Methods.SetFontSize(convertToDisplay.Text, 53, convertToDisplay.Width);
        }

        // updates history
        private void UpdateHistory()
        {
            // Layout is updated before scrolling so that ActualWidth includes the new text.
            history.Text = state.HistoryString;
            historyScrollViewer.UpdateLayout();
            // The history is scrolled to its full width so the newest part of the expression stays
            // in view.
            historyScrollViewer.ScrollToHorizontalOffset(history.ActualWidth);
        }

        // resets history
        private void ResetHistory()
        {
            // Empties the equation line. It is called whenever a new calculation starts.
            state.HistoryString = "";
            UpdateHistory();
        }

        // hides secondary panels
        private void ResetKeypad()
        {
            // Puts the keypad back: selection modes end, a panel's bar is rebuilt, both tab
            // colours reset, the memory and favourites panels hide and the pivot unlocks.
            UnSelectMemory();
            UnSelectFavourites();
            ResetApplicationBar();
            favourites.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            favourites.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));
            memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));

            topButtons.Opacity = 1;
            keypad.Opacity = 1;
            favCurrencyListBox.Opacity = 0;
            memoryPad.Opacity = 0;
            topButtons.IsHitTestVisible = true;
            keypad.IsHitTestVisible = true;
            favCurrencyListBox.IsHitTestVisible = false;
            memoryPad.IsHitTestVisible = false;
            display.IsHitTestVisible = true;
            mainPage.calcPivot.IsLocked = false;
            mainPage.ApplicationBar.IsVisible = true;
            // Both header highlights are cleared.
            convertFrom1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            convertTo1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
        }

        // update currency listbox rates
        private void UpdateExchangeRates()
        {
            // Rate text is rebuilt for every list item and then for every favourite. Favourites
            // read from storage are separate objects from the list items, so both loops are
            // needed.
            for (int x = 0; x < currencyViewModel.Count; x++)
            {
                // For example, with empty signs this builds "1 = 1.6250" for a currency with a
                // rate of 1.30 when the from rate is 0.80.
                currencyViewModel[x].ExchangeRate = convertFrom.PreSign + "1" + convertFrom.PostSign + " = " + currencyViewModel[x].PreSign;
                // This is the rate of one unit of convertFrom in each listed currency: rate[item]
                // ÷ rate[from]. It is formatted with N4 in the item's own culture, so 1.30/0.80
                // shows as "1.6250".
                currencyViewModel[x].ExchangeRate += (app.currencyRates[currencyViewModel[x].Code] / app.currencyRates[convertFrom.Code]).ToString("N4", new CultureInfo(currencyViewModel[x].Culture));
                currencyViewModel[x].ExchangeRate += currencyViewModel[x].PostSign;
            }
            for (int x = 0; x < favCurrencyViewModel.Count; x++)
            {
                // Same text as above, built for each favourite.
                favCurrencyViewModel[x].ExchangeRate = convertFrom.PreSign + "1" + convertFrom.PostSign + " = " + favCurrencyViewModel[x].PreSign;
                favCurrencyViewModel[x].ExchangeRate += (app.currencyRates[favCurrencyViewModel[x].Code] / app.currencyRates[convertFrom.Code]).ToString("N4", new CultureInfo(favCurrencyViewModel[x].Culture));
                favCurrencyViewModel[x].ExchangeRate += favCurrencyViewModel[x].PostSign;
            }
        }

        // tile update
        private void UpdateTiles()
        {
            // Sets the tile message first, then redraws the currency tiles.
            mainPage.SetCurrencyTileMessage();
            mainPage.UpdateTiles("currency", false);
        }
        #endregion

        #region Currency Search code
        // convert from and convert to headers
        private void ConvertHeader_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // There are three cases. With no list open, the tapped header opens the currency list
            // for its side. Tapping the other header only changes the side. Tapping the same
            // header again closes the list.
            bool headerChoice = ((sender as Grid).Name.ToString() == "convertFromGrid") ? true : false;
            // With the favourites panel showing, the list does not open. Tapping a header then
            // only changes which side a favourite tap replaces.
            if (currencyListBox.Opacity == 0 && favCurrencyListBox.Opacity != 1)
            {
                convertFromSelected = headerChoice;
                SetConvertHeaders();
                UnSelectMemory();
                UnSelectFavourites();
                ResetApplicationBar();
                currencyListBox.Opacity = 1;
                mainPad.Opacity = 0;
                currencyListBox.IsHitTestVisible = true;
                mainPad.IsHitTestVisible = false;
                display.IsHitTestVisible = false;
                convertToDisplay.IsHitTestVisible = false;
                // The bar switches to the panel layout, with search only.
                mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(searchButton);
                mainPage.calcPivot.IsLocked = true;
                SlideTransition slideTransition = new SlideTransition();
                slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition transition = slideTransition.GetTransition(currencyListBox);
                transition.Completed += delegate
                {
                    transition.Stop();
                };
                transition.Begin();
            }
            else if (headerChoice != convertFromSelected)
            {
                convertFromSelected = headerChoice;
                SetConvertHeaders();
            }
            else if (currencyListBox.Opacity == 1)
            {
                SlideTransition slideTransition = new SlideTransition();
                slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition transition = slideTransition.GetTransition(mainPad);
                transition.Completed += delegate
                {
                    transition.Stop();
                };
                transition.Begin();
                ResetKeypad();
                HideCurrencies();
            }
        }

        // select currency
        private void Currencies_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The tapped item itself becomes the chosen currency.
            CurrencyItem convertingCurrency = (sender as FrameworkElement).DataContext as CurrencyItem;
            if (convertFromSelected)
            {
                convertFrom = convertingCurrency;
                convertFromGrid.DataContext = convertFrom;
            }
            else
            {
                convertTo = convertingCurrency;
                convertToGrid.DataContext = convertTo;
            }
            SetDisplay();
            SlideTransition slideTransition = new SlideTransition();
            slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
            ITransition transition = slideTransition.GetTransition(mainPad);
            transition.Completed += delegate
            {
                transition.Stop();
                // The decimal key and the rate list follow the from side, so they change only when
                // it was replaced, once the slide ends.
                if (convertFromSelected)
                {
                    decimalPoint.Content = new CultureInfo(convertFrom.Culture).NumberFormat.NumberDecimalSeparator;
                    UpdateExchangeRates();
                }
            };
            transition.Begin();
            ResetKeypad();
            HideCurrencies();
        }

        // currency selector
        private void CurrencyListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection lets the same item be tapped again. Currencies_Tap does the
            // work.
            if (currencyListBox.SelectedItem != null)
            {
                currencyListBox.SelectedItem = null;
            }
        }

        #region Currency Search methods
        private void SetConvertHeaders()
        {
            // The side that a currency tap will replace gets the accent brush.
            if (convertFromSelected)
            {
                convertFrom1.Foreground = Application.Current.Resources["PhoneAccentBrush"] as Brush;
                convertTo1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            }
            else
            {
                convertFrom1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                convertTo1.Foreground = Application.Current.Resources["PhoneAccentBrush"] as Brush;
            }
        }

        private void HideCurrencies()
        {
            // Hides the currency list, shows the pad and clears both header highlights.
            mainPad.Opacity = 1;
            mainPad.IsHitTestVisible = true;
            currencyListBox.Opacity = 0;
            currencyListBox.IsHitTestVisible = false;
            display.IsHitTestVisible = true;
            convertToDisplay.IsHitTestVisible = true;
            convertFrom1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            convertTo1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
        }
        #endregion
        #endregion

        #region Search event handlers and methods
        // search filter
        private void SearchCurrencyViewModel_Filter(object sender, FilterEventArgs e)
        {
            // For example, the query "ab cd" accepts a currency only if "ab" and "cd" each appear
            // in its code or its country name, compared in lower case. The two words may match
            // different fields.
            CurrencyItem currency = e.Item as CurrencyItem;
            string[] searchText = searchTextBox.Text.ToLowerInvariant().Split(' ');

            // An empty search matches nothing. With text, every space-separated word must appear
            // in the code or the country name, and empty words from doubled spaces are skipped.
            if (searchText.Length == 1 && searchText[0] == "")
            {
                e.Accepted = false;
            }
            else if (currency != null)
            {
                e.Accepted = true;
                foreach (string text in searchText)
                {
                    if (!(currency.Code.ToLowerInvariant().Contains(text) || currency.Country.ToLowerInvariant().Contains(text)) && text != "")
                    {
                        e.Accepted = false;
                        break;
                    }
                }
            }
        }

        // search
        private void Search_KeyUp(object sender, KeyEventArgs e)
        {
            // Results refresh only on Enter, or on Back once the box is empty, so typing does not
            // change the list mid-word.
            if (e.Key == Key.Enter || (e.Key == Key.Back && searchTextBox.Text == ""))
            {
                searchCurrencyViewModel.View.Refresh();
                int count = 0;
                // The filtered view is counted by walking it, so that "no results" shows only for
                // a non-empty query.
                foreach (object o in searchCurrencyViewModel.View)
                {
                    count++;
                }
                // An empty box shows no message, even though the view is empty.
                if (count == 0 && searchTextBox.Text != "")
                {
                    noResults.Visibility = Visibility.Visible;
                    SlideTransition slideTransition = new SlideTransition();
                    slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                    ITransition transition = slideTransition.GetTransition(noResults);
                    transition.Completed += delegate
                    {
                        transition.Stop();
                    };
                    transition.Begin();
                }
                else
                {
                    noResults.Visibility = Visibility.Collapsed;
                    SlideTransition slideTransition = new SlideTransition();
                    slideTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                    ITransition transition = slideTransition.GetTransition(searchCurrenciesListSelector);
                    transition.Completed += delegate
                    {
                        transition.Stop();
                    };
                    transition.Begin();
                }
            }
        }

        // add to favourites or select currency from search
        private void InsertCurrencyFromSearch_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // In favourites mode the item is added to favourites in sorted order. Otherwise it
            // becomes the from or to currency.
            CurrencyItem convertingIntoFavourites = (sender as FrameworkElement).DataContext as CurrencyItem;
            if (searchingFavourites)
            {
                if (favCurrencyViewModel.Count == 0)
                {
                    favCurrencyViewModel.Add(convertingIntoFavourites);
                }
                else
                {
                    for (int x = 0; x < favCurrencyViewModel.Count; x++)
                    {
                        // A duplicate by country shows a message and leaves search open.
                        if (favCurrencyViewModel[x].Country == convertingIntoFavourites.Country)
                        {
                            MessageBox.Show(TranslationLibrary.AppResources.MessageBoxAlreadyInFav, convertingIntoFavourites.Country + ", " + convertingIntoFavourites.Code, MessageBoxButton.OK);
                            return;
                        }
                    }
                    int pos = 0;
                    for (; pos < favCurrencyViewModel.Count; pos++)
                    {
                        if (string.Compare(convertingIntoFavourites.Country, favCurrencyViewModel[pos].Country) <= 0)
                        {
                            break;
                        }
                    }
                    favCurrencyViewModel.Insert(pos, convertingIntoFavourites);
                }

                ToastPrompt toast = new ToastPrompt
                {
                    Title = TranslationLibrary.AppResources.ToastMessageAdded,
                    Message = convertingIntoFavourites.Country + ", " + convertingIntoFavourites.Code,
                    ImageSource = new BitmapImage(new Uri("/Images/ApplicationBar.Fav.png", UriKind.Relative)),
                };
                toast.Show();

                // Search and the picker both close, returning to the content grid.
                ContentGrid.Opacity = 1;
                favouritesListSelector.Opacity = 0;
                searchGrid.Opacity = 0;
                ContentGrid.IsHitTestVisible = true;
                favouritesListSelector.IsHitTestVisible = false;
                searchGrid.IsHitTestVisible = false;
                searchingFavourites = false;
                SlideTransition slideTransition = new SlideTransition();
                slideTransition.Mode = SlideTransitionMode.SlideDownFadeIn;
                ITransition transition = slideTransition.GetTransition(ContentGrid);
                transition.Completed += delegate
                {
                    transition.Stop();
                    searchTextBox.Text = "";
                    searchCurrencyViewModel.View.Refresh();
                };
                transition.Begin();

                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(addFavButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                // Select is enabled because the list now holds at least the added item.
                selectButton.IsEnabled = true;

                mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
                mainPage.ApplicationBar.IsVisible = true;
            }
            else
            {
                if (convertFromSelected)
                {
                    convertFrom = convertingIntoFavourites;
                    convertFromGrid.DataContext = convertFrom;
                }
                else
                {
                    convertTo = convertingIntoFavourites;
                    convertToGrid.DataContext = convertTo;
                }
                SetDisplay();
                ContentGrid.Opacity = 1;
                searchGrid.Opacity = 0;
                ContentGrid.IsHitTestVisible = true;
                searchGrid.IsHitTestVisible = false;
                mainPage.ApplicationBar.IsVisible = true;
                // The pair is set and every panel is closed before the content slides back in.
                ResetApplicationBar();
                ResetKeypad();
                HideCurrencies();
                SlideTransition slideTransition = new SlideTransition();
                slideTransition.Mode = SlideTransitionMode.SlideDownFadeIn;
                ITransition transition = slideTransition.GetTransition(ContentGrid);
                transition.Completed += delegate
                {
                    transition.Stop();
                    // The decimal key and the rate list follow only a change of the from side.
                    mainPage.ApplicationBar.IsVisible = true;
                    searchTextBox.Text = "";
                    searchCurrencyViewModel.View.Refresh();
                    if (convertFromSelected)
                    {
                        decimalPoint.Content = new CultureInfo(convertFrom.Culture).NumberFormat.NumberDecimalSeparator;
                        UpdateExchangeRates();
                    }
                };
                transition.Begin();
            }
        }

        // currency selector in search
        private void SearchCurrenciesListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection lets a tap on the same item register again.
            if (searchCurrenciesListSelector.SelectedItem != null)
            {
                searchCurrenciesListSelector.SelectedItem = null;
            }
        }
        #endregion

        #region Currency context menu event handlers
        // hold
        private void Currency_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Dims every list item and the surrounding controls while the menu is up, leaving the
            // held item bright.
            contextMenuOpen = true;

            for (int x = 0; x < currencyViewModel.Count; x++)
            {
                currencyViewModel[x].Opacity = 0.5;
            }
            ((FrameworkElement)sender).Opacity = 1;
            mainPage.ApplicationBar.IsVisible = false;
            calcDisplay.Opacity = 0.5;
            searchTextBox.Opacity = 0.5;

            CurrencyItem holdingCurrency = (sender as FrameworkElement).DataContext as CurrencyItem;
            for (int x = 0; x < favCurrencyViewModel.Count; x++)
            {
                if (favCurrencyViewModel[x].Code == holdingCurrency.Code)
                {
                    // This turns off "add to favourites" for a currency that is already a
                    // favourite, matching by code.
                    holdingCurrency.IsAddEnabled = false;
                    return;
                }
            }
            // Not a favourite, so adding stays available.
            holdingCurrency.IsAddEnabled = true;
        }

        // close menu
        private void CurrencyMenu_Closed(object sender, RoutedEventArgs e)
        {
            contextMenuOpen = false;
            for (int x = 0; x < currencyViewModel.Count; x++)
            {
                currencyViewModel[x].Opacity = 1;
            }
            // The bar stays hidden when the menu closes inside search.
            mainPage.ApplicationBar.IsVisible = (searchGrid.Opacity == 1) ? false : true;
            calcDisplay.Opacity = 1;
            searchTextBox.Opacity = 1;
        }

        // add to favourites button
        private void AddFavourite_Click(object sender, RoutedEventArgs e)
        {
            // Same sorted insert as AddFavourite_Tap, but a duplicate country returns without a
            // message, and the picker stays open.
            CurrencyItem convertingIntoFavourites = (sender as FrameworkElement).DataContext as CurrencyItem;
            if (favCurrencyViewModel.Count == 0)
            {
                favCurrencyViewModel.Add(convertingIntoFavourites);
            }
            else
            {
                for (int x = 0; x < favCurrencyViewModel.Count; x++)
                {
                    if (favCurrencyViewModel[x].Country == convertingIntoFavourites.Country)
                    {
                        return;
                    }
                }
                int pos = 0;
                for (; pos < favCurrencyViewModel.Count; pos++)
                {
                    if (string.Compare(convertingIntoFavourites.Country, favCurrencyViewModel[pos].Country) <= 0)
                    {
                        break;
                    }
                }
                favCurrencyViewModel.Insert(pos, convertingIntoFavourites);
            }

            ToastPrompt toast = new ToastPrompt
            {
                Title = TranslationLibrary.AppResources.ToastMessageAdded,
                Message = convertingIntoFavourites.Country + ", " + convertingIntoFavourites.Code,
                ImageSource = new BitmapImage(new Uri("/Images/ApplicationBar.Fav.png", UriKind.Relative)),
            };
            // A toast confirms the add.
            toast.Show();
        }
        #endregion
    }
}
