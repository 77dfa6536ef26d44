/*
 * Runs a unit-conversion calculator page. Keypad presses build a number in a shared BasicState,
 * and a DoubleMath expression gathers operands and operators until equals. Every display refresh
 * converts that number from the source unit to the target unit as (n × from.Value + from.Offset −
 * to.Offset) / to.Value. Side panels for constants, memory cells, the full or group-filtered unit
 * list and text search are swapped in and out by setting opacity and hit-testing. Each swap
 * rebuilds the host page's application bar from button instances that are created once. Snapshots
 * pushed before operators and equals feed paired undo stacks. The constructor reads persisted
 * state, Unloaded writes it back, and Loaded reapplies settings or reloads state when the host
 * flags a return.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.GamerServices;
using Coding4Fun.Phone.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Data;

using MathLibrary;
using CalculatorLibrary;
using System.Windows.Media.Animation;
using TranslationLibrary;
using System.ComponentModel;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;


namespace Calculator
{
    public partial class UnitConverter : UserControl
    {
        private App app = Application.Current as App;
        /// <summary>
        /// The host page, taken from the frame's current content while fields are initialised. The
        /// direct cast throws if the root visual is not a PhoneApplicationFrame, and the `as` gives
        /// null if the content is not a MainPage. Nearly every handler below uses this reference to
        /// rebuild the application bar, lock the pivot or read the clipboard number.
        /// </summary>
        private MainPage mainPage = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as MainPage;

        /// <summary>
        /// Both settings objects are read again in LayoutRoot_Loaded after a visit to the settings
        /// page. The local copies below let that handler tell whether anything that affects display
        /// formatting has changed.
        /// </summary>
        private UnitConverter_Settings settings = new UnitConverter_Settings();
        private General_Settings genSettings = new General_Settings();

        /// <summary>
        /// These bar buttons are created once and their Click handlers are attached once in the
        /// constructor. Panels only add, insert or remove these same instances, so handlers are
        /// never attached twice. Reference checks such as comparing a bar slot with deleteButton
        /// rely on this.
        /// </summary>
        private ApplicationBarIconButton filterButton = new ApplicationBarIconButton();
        private ApplicationBarIconButton favButton = new ApplicationBarIconButton();
        private ApplicationBarIconButton viewAllButton = new ApplicationBarIconButton();
        private ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
        private ApplicationBarIconButton selectButton = new ApplicationBarIconButton();
        private ApplicationBarIconButton addButton = new ApplicationBarIconButton();
        private ApplicationBarIconButton subtractButton = new ApplicationBarIconButton();
        private ApplicationBarIconButton searchButton = new ApplicationBarIconButton();

        /// <summary>
        /// The memory menu items appear in the bar only while the memory pad is open (Memory_Click
        /// and Memory_IsSelectionEnabledChanged add them). They are cleared from the host menu
        /// otherwise.
        /// </summary>
        private ApplicationBarMenuItem clearMemoryMenuItem = new ApplicationBarMenuItem();
        private ApplicationBarMenuItem sortAscMenuItem = new ApplicationBarMenuItem();
        private ApplicationBarMenuItem sortDescMenuItem = new ApplicationBarMenuItem();

        /// <summary>
        /// The source and target units used by the conversion formula. Each carries a scale Value
        /// and an additive Offset. They are set by ReadUnits, swapped by Switch_Click and replaced
        /// by unit taps, and SetDisplay dereferences both, so they must be non-null before any
        /// display refresh.
        /// </summary>
        private UnitItem convertFrom, convertTo;
        /// <summary>
        /// Tells which side a tap in the unit list replaces: true replaces the source unit, false
        /// the target. ConvertHeader_Tap sets it from the header that opened the list.
        /// </summary>
        private bool convertFromSelected = true;
        /// <summary>
        /// Cached copies of the settings. opPrec is passed to every expression evaluation. The
        /// formatting values feed NumberToString and SetDigitGrouping and are compared with the
        /// settings on return from the settings page.
        /// </summary>
        private bool opPrec, digGroup;
        private string displayMode;
        private int decPlaces;
        private bool removeZeros;
        /// <summary>
        /// True while any context menu is open. Every branch of OnBackKeyPress requires it to be
        /// false, so a back press with a menu open is not taken by this control.
        /// </summary>
        private bool contextMenuOpen = false;
        /// <summary>
        /// Tracks whether a long list selector's group picker is showing, so the back key does not
        /// also close the unit or keypad panel underneath it.
        /// </summary>
        private bool groupViewOpen = false;

        /// <summary>
        /// The pending expression, held as parallel lists (Operand, Operation, Bracket, Function).
        /// An empty string in Operation[0] means no operator has been entered yet, and Equals_Click
        /// and ImplementFunction branch on that.
        /// </summary>
        private DoubleMath math = new DoubleMath();
        /// <summary>
        /// Constructor arguments in order: Number 1.0, Answer 0.0, DisplayString "1", HistoryString
        /// "", UpdateHistory "1", PostFunction and PreFunction empty, NewNumber true, and the
        /// bracket, equals, operation and operation-changed flags false. So the page opens
        /// converting one unit, and the first digit replaces the 1.
        /// </summary>
        private BasicState state = new BasicState(1.0, 0.0, "1", "", "1", "", "", true, false, false, false, false);
        /// <summary>
        /// Undo stacks kept index-aligned. UpdateTempState pushes to both together, and Undo_Click
        /// pops entry i from both, so their counts must stay equal.
        /// </summary>
        private Collection<BasicState> stateCollection = new Collection<BasicState>();
        private Collection<DoubleMath> mathCollection = new Collection<DoubleMath>();

        /// <summary>
        /// Conversion history, newest first. Equals_Click inserts at index 0 and trims it to 50
        /// entries.
        /// </summary>
        private ObservableCollection<Double_History_C> historyList = new ObservableCollection<Double_History_C>();

        /// <summary>
        /// Units grouped by category feed the full list. The filtered collection holds only the
        /// units of currentUnitGroup, which is the group code the filtered list and header were
        /// built for.
        /// </summary>
        private UnitsByCategory unitsViewModel = new UnitsByCategory();
        private ObservableCollection<UnitItem> unitsViewModelFiltered = new ObservableCollection<UnitItem>();
        private string currentUnitGroup;

        /// <summary>
        /// Favourite constants, kept in ascending name order by ReadConstants and AddFavourite.
        /// They are persisted only as their codes.
        /// </summary>
        private ObservableCollection<ConstantItem> favouritesConstants = new ObservableCollection<ConstantItem>();
        private ConstantsByCategory constantsViewModel = new ConstantsByCategory();

        /// <summary>
        /// The search views wrap flat lists of every unit and constant. Their Filter handlers read
        /// searchTextBox directly, so a result list changes only when its View is refreshed.
        /// </summary>
        private CompleteUnitsList completeUnitsList = new CompleteUnitsList();
        private CollectionViewSource searchUnitsViewModel = new CollectionViewSource();
        private CompleteConstantsList completeConstantsList = new CompleteConstantsList();
        private CollectionViewSource searchConstantsViewModel = new CollectionViewSource();

        /// <summary>
        /// Memory cells. SmartCollection is used because SortMenuItem_Click refills it with
        /// AddRange after Clear.
        /// </summary>
        private SmartCollection<DoubleMemory> memoryViewModel = new SmartCollection<DoubleMemory>();
        
        //initialize state
        public UnitConverter()
        {
            // Named elements from the XAML exist only after this call. ReadState below already
            // writes to the history text block through UpdateHistory.
            InitializeComponent();

            // These settings are copied to fields so that LayoutRoot_Loaded can later detect which
            // ones have changed.
            opPrec = settings.OpPrec;
            displayMode = settings.DisplayMode;
            removeZeros = settings.RemoveZeros;
            decPlaces = settings.DecPlaces;
            digGroup = settings.DigGroup;

            // Order matters here. ReadMemory replaces the memoryViewModel instance, so the
            // ItemsSource assignment has to come after it. ReadUnits sets convertFrom, convertTo
            // and currentUnitGroup, which SetDisplay and the unit list setup below require.
            ReadHistory();
            ReadState();
            ReadMath();
            ReadTempState();
            ReadMemory();
            ReadConstants();
            ReadUnits();

            favouritesListBox.ItemsSource = favouritesConstants;
            memoryMultiselectList.ItemsSource = memoryViewModel;

            // Memory actions need at least one cell. With an empty list, select, clear and both
            // sort items are disabled; otherwise all four are enabled.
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

            // The unit headers bind to the unit objects themselves. Whenever convertFrom or
            // convertTo is replaced, its DataContext has to be reassigned as well.
            convertFrom1.DataContext = convertFrom;
            convertTo1.DataContext = convertTo;

            // The decimal key shows the culture's separator. DisplayString itself is parsed
            // elsewhere with the invariant culture.
            decimalPoint.Content = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // SetDisplay formats the stored DisplayString and computes the converted value from
            // state.Number.
            SetDisplay();

            // Stored memory strings are rebuilt from their numeric values so that they follow the
            // current display mode, decimal places, zero removal and grouping.
            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                string displayString = Methods.NumberToString(memoryViewModel[i].Value, displayMode, decPlaces, removeZeros);
                memoryViewModel[i].String = Methods.SetDigitGrouping(displayString, digGroup, CultureInfo.CurrentCulture);
            }

            // UpdateHistory holds either a number or a constant's symbol. Only when it parses as a
            // number is it regenerated from DisplayString with grouping; a symbol makes Parse
            // throw and is left as it is.
            try 
            { 
                double.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            }
            catch { }

            // FilterUnits fills the filtered list for currentUnitGroup, and UpdateConversionRates
            // then labels those items relative to convertFrom. The header's Tag records which
            // group the filtered list was built for. The unit tap handlers compare it with
            // currentUnitGroup to decide whether to refilter.
            unitsListSelector.ItemsSource = unitsViewModel;
            filteredUnitsListSelector.ItemsSource = unitsViewModelFiltered;
            FilterUnits();
            UpdateConversionRates();
            filteredUnitsHeader.Text = Units.GroupsDict[currentUnitGroup];
            filteredUnitsHeader.Tag = currentUnitGroup;

            // The filter is attached before Source is set, and the selector binds to the View,
            // which the Search_KeyUp and hide handlers refresh by hand.
            searchUnitsViewModel.Filter += SearchUnitsViewModel_Filter;
            searchUnitsViewModel.Source = completeUnitsList;
            searchUnitsListSelector.ItemsSource = searchUnitsViewModel.View;

            constantsListSelector.ItemsSource = constantsViewModel;

            searchConstantsViewModel.Filter += SearchConstantsViewModel_Filter;
            searchConstantsViewModel.Source = completeConstantsList;
            searchConstantsListSelector.ItemsSource = searchConstantsViewModel.View;

            //set up application bar buttons/menu
            filterButton.IconUri = new Uri("/Images/ApplicationBar.Filter.png", UriKind.RelativeOrAbsolute);
            // Each bar button gets its text and Click handler here, once. The button is only
            // placed on the bar later by whichever panel is opened.
            filterButton.Text = AppResources.AppBarFilterUnits;
            filterButton.Click += FilterButton_Click;

            favButton.IconUri = new Uri("/Images/ApplicationBar.Fav.png", UriKind.RelativeOrAbsolute);
            favButton.Text = AppResources.AppBarFav;
            favButton.Click += FavButton_Click;

            viewAllButton.IconUri = new Uri("/Images/ApplicationBar.ViewAll.png", UriKind.RelativeOrAbsolute);
            viewAllButton.Text = AppResources.AppBarViewAll;
            viewAllButton.Click += ViewAllButton_Click;

            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.RelativeOrAbsolute);
            deleteButton.Text = AppResources.AppBarDelete;
            deleteButton.Click += DeleteButton_Click;

            selectButton.IconUri = new Uri("/Images/ApplicationBar.Select.png", UriKind.RelativeOrAbsolute);
            selectButton.Text = AppResources.AppBarSelect;
            selectButton.Click += SelectButton_Click;
            // Selection mode starts disabled here, whatever the memory count check above set.
            // Memory_Click and the back-key and selection handlers re-enable it when cells exist.
            selectButton.IsEnabled = false;

            addButton.IconUri = new Uri("/Images/ApplicationBar.Add.png", UriKind.RelativeOrAbsolute);
            addButton.Text = AppResources.AppBarAdd;
            addButton.Click += AddButton_Click;

            subtractButton.IconUri = new Uri("/Images/ApplicationBar.Subtract.png", UriKind.RelativeOrAbsolute);
            subtractButton.Text = AppResources.AppBarMinus;
            subtractButton.Click += SubtractButton_Click;

            searchButton.IconUri = new Uri("/Images/ApplicationBar.Search.png", UriKind.RelativeOrAbsolute);
            searchButton.Text = AppResources.AppBarSearch;
            searchButton.Click += SearchButton_Click;

            clearMemoryMenuItem.Text = AppResources.AppBarMemClear;
            clearMemoryMenuItem.Click += ClearMemoryMenuItem_Click;

            sortAscMenuItem.Text = AppResources.AppBarMemSortAsc;
            sortAscMenuItem.Click += SortMenuItem_Click;

            sortDescMenuItem.Text = AppResources.AppBarMemSortDesc;
            sortDescMenuItem.Click += SortMenuItem_Click;

            // Clears any menu items the host page left behind. The memory items are added only
            // when the memory pad opens.
            mainPage.ApplicationBar.MenuItems.Clear();
        }

        void ScrollMemoryToStart()
        {
            // Jumps the memory list to the top, which is used after sorting so the first cell in
            // the new order is visible.
            ScrollViewer sv = Methods.FindScrollViewer(memoryMultiselectList);
            sv.ScrollToVerticalOffset(0.0);
        }

        void ScrollMemoryToEnd()
        {
            // Forces layout first so that a cell just added is counted in ScrollableHeight before
            // scrolling to the bottom.
            memoryMultiselectList.UpdateLayout();
            ScrollViewer sv = Methods.FindScrollViewer(memoryMultiselectList);
            sv.ScrollToVerticalOffset(sv.ScrollableHeight);
        }

        private void LongListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            // Read by OnBackKeyPress so a back press while a group picker is showing does not also
            // close the panel beneath it.
            groupViewOpen = true;
        }

        private void LongListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            groupViewOpen = false;
        }
        
        //navigated to
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // The host sets navigatedToSettings before showing the settings page. Display strings
            // are rebuilt only when one of the four formatting settings differs from the cached
            // copy. A change to operator precedence alone just updates opPrec.
            if (mainPage.navigatedToSettings)
            {
                opPrec = settings.OpPrec;
                if (digGroup != settings.DigGroup || displayMode != settings.DisplayMode || decPlaces != settings.DecPlaces || removeZeros != settings.RemoveZeros)
                {
                    digGroup = settings.DigGroup;
                    displayMode = settings.DisplayMode;
                    decPlaces = settings.DecPlaces;
                    removeZeros = settings.RemoveZeros;

                    // Only a finished value (NewNumber true) is re-rendered from Number. A number
                    // still being typed keeps its typed characters, so half-entered input such as
                    // "2." is not reformatted away.
                    if (state.NewNumber) state.DisplayString = Methods.NumberToString(state.Number, displayMode, settings.DecPlaces, settings.RemoveZeros);

                    SetDisplay();

                    for (int i = 0; i < memoryViewModel.Count; i++)
                    {
                        string displayString = Methods.NumberToString(memoryViewModel[i].Value, displayMode, decPlaces, removeZeros);
                        memoryViewModel[i].String = Methods.SetDigitGrouping(displayString, digGroup, CultureInfo.CurrentCulture);
                    }
                }
            }

            // Returning from the recent-history page reloads state and history from storage and
            // refreshes the live tile.
            if (mainPage.navigatedToRecent)
            {
                ReadState();
                ReadHistory();
                UpdateTiles();

                // The number is formatted, and so is DisplayString after an invariant parse, and
                // the two are compared. If DisplayString does not parse, curDisplay stays empty,
                // so they differ and the display is rebuilt. For example, Number 2.5 with
                // DisplayString "1" produces a display of 2.5.
                string appDisplay = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                string curDisplay = "";

                try
                {
                    curDisplay = Methods.NumberToString(double.Parse(state.DisplayString, CultureInfo.InvariantCulture), displayMode, decPlaces, removeZeros);
                }
                catch { }

                if (appDisplay != curDisplay)
                {
                    state.DisplayString = appDisplay;
                    SetDisplay();
                }   
            }

            // After either kind of return, UpdateHistory is regrouped, the faded layout is made
            // opaque again and both flags are cleared, so a later Loaded does not repeat this
            // work.
            if (mainPage.navigatedToSettings || mainPage.navigatedToRecent)
            {
                try
                {
                    double.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                    state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                }
                catch { }   

                LayoutRoot.Opacity = 1.0;
                mainPage.navigatedToSettings = false;
                mainPage.navigatedToRecent = false;
            }

            // The bar is shown only when this converter's pivot item is the one selected.
            if (mainPage.calcPivot.SelectedIndex == 0)
            {
                mainPage.ApplicationBar.IsVisible = true;
            }

            // Subscribed on every Load and removed on Unload, so the handler runs only while the
            // control is on screen and is never attached twice.
            mainPage.BackKeyPress += OnBackKeyPress;
         }

        //navigating from
        private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            // When leaving for the recent-history page, history and state are not written. The
            // copies in storage are what LayoutRoot_Loaded reads back on return.
            if (!mainPage.navigatedToRecent)
            {
                SaveHistory();
                SaveState();
            }

            // The expression, undo stacks, memory, favourites and chosen units are saved on every
            // unload, whatever the destination.
            SaveMath();
            SaveTempState();
            SaveMemory();
            SaveConstants();
            SaveUnits();

            mainPage.BackKeyPress -= OnBackKeyPress;
        }

        //back key
        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            // The back key closes the top-most overlay, checked in this order: unit search,
            // constant search, the clear-button row, favourites selection, memory selection, the
            // unit list, then the constants or memory panel. Each handled case sets Cancel so the
            // host page does not navigate back.
            if (searchUnitsListSelector.Opacity == 1.0 && contextMenuOpen == false)
            {
                noResults.Visibility = Visibility.Collapsed;
                HideUnitsSearch();
                e.Cancel = true;
            }
            else if (searchConstantsListSelector.Opacity == 1.0 && contextMenuOpen == false)
            {
                noResults.Visibility = Visibility.Collapsed;
                HideConstantsSearch();
                e.Cancel = true;
            }else if (clearButtons.Opacity == 1.0 && contextMenuOpen == false)
            {
                ResetClear();
                e.Cancel = true;
            }
            else if (favouritesListBox.IsSelectionEnabled == true && contextMenuOpen == false)
            {
                // Leaving favourites selection restores the bar for the favourites view: view all,
                // select and search. Select is enabled only when favourites exist.
                UnSelectConstants();
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(viewAllButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                mainPage.ApplicationBar.Buttons.Add(searchButton);
                selectButton.IsEnabled = !(favouritesConstants.Count == 0);
                deleteButton.IsEnabled = false;
                e.Cancel = true;
            }
            else if (memoryMultiselectList.IsSelectionEnabled == true && contextMenuOpen == false)
            {
                // Leaving memory selection restores the add, subtract and select buttons. Sorting
                // is enabled only with at least two cells, since one cell has nothing to reorder.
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
                    sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
                    sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
                }
                e.Cancel = true;
            }
            else if (mainPad.Opacity == 0.0 && contextMenuOpen == false && groupViewOpen == false)
            {
                // The unit list is open (mainPad hidden). The keypad area slides back in while
                // HideUnits swaps the panels and resets the keypad.
                SlideTransition slideMainPadTrans = new SlideTransition();
                slideMainPadTrans.Mode = SlideTransitionMode.SlideUpFadeIn;

                ITransition trans = slideMainPadTrans.GetTransition(mainPad);
                trans.Completed += delegate
                {
                    trans.Stop();
                };
                trans.Begin();
                HideUnits();
                
                e.Cancel = true;
            }
            else if (keypad.Opacity == 0.0 && contextMenuOpen == false && groupViewOpen == false)
            {
                // The keypad is hidden, so the constants or memory panel is showing, and
                // ResetKeypad returns to digits.
                ResetKeypad();
                e.Cancel = true;
            }
        }

        private void MessageBoxClosed(IAsyncResult ar)
        {
            // Completes an asynchronous Guide message box call. This handler is the callback
            // passed when such a box is shown.
            Guide.EndShowMessageBox(ar);
        }

        #region OnMenuButtons

        private void FilterButton_Click(object sender, EventArgs e)
        {
            // Shows the list filtered to the current unit group over the full list. View all then
            // takes the filter button's first slot in the bar.
            filteredUnitsGrid.Opacity = 1.0;
            unitsListSelector.Opacity = 0.0;
            filteredUnitsGrid.IsHitTestVisible = true;
            unitsListSelector.IsHitTestVisible = false;
            mainPage.ApplicationBar.Buttons.Remove(filterButton);
            mainPage.ApplicationBar.Buttons.Insert(0, viewAllButton);

            SlideTransition slideInUnitsList = new SlideTransition();
            slideInUnitsList.Mode = SlideTransitionMode.SlideUpFadeIn;

            ITransition trans = slideInUnitsList.GetTransition(filteredUnitsGrid);
            trans.Completed += delegate
            {
                trans.Stop();
            };
            trans.Begin();

        }

        private void FavButton_Click(object sender, EventArgs e)
        {
            // Shows favourites over the full constants list. Both inserts go to slot 0, so the bar
            // reads view all, select, then the remaining search button.
            favouritesGrid.Opacity = 1.0;
            constantsListSelector.Opacity = 0.0;
            favouritesGrid.IsHitTestVisible = true;
            constantsListSelector.IsHitTestVisible = false;
            mainPage.ApplicationBar.Buttons.Remove(favButton);
            mainPage.ApplicationBar.Buttons.Insert(0, selectButton);
            mainPage.ApplicationBar.Buttons.Insert(0, viewAllButton);

            SlideTransition slideInConstantsList = new SlideTransition();
            slideInConstantsList.Mode = SlideTransitionMode.SlideUpFadeIn;

            ITransition trans = slideInConstantsList.GetTransition(favouritesGrid);
            trans.Completed += delegate
            {
                trans.Stop();
            };
            trans.Begin();
        }

        private void ViewAllButton_Click(object sender, EventArgs e)
        {
            // The same view-all button serves both panels. An opaque unitsView means the units
            // panel is the one showing; otherwise it is the constants panel.
            if (unitsView.Opacity == 1.0)
            {
                filteredUnitsGrid.Opacity = 0.0;
                unitsListSelector.Opacity = 1.0;
                filteredUnitsGrid.IsHitTestVisible = false;
                unitsListSelector.IsHitTestVisible = true;
                mainPage.ApplicationBar.Buttons.Remove(viewAllButton);
                mainPage.ApplicationBar.Buttons.Insert(0, filterButton);
                SlideTransition slideInFilteredList = new SlideTransition();
                slideInFilteredList.Mode = SlideTransitionMode.SlideUpFadeIn;

                ITransition trans = slideInFilteredList.GetTransition(unitsListSelector);
                trans.Completed += delegate
                {
                    trans.Stop();
                };
                trans.Begin();
            }
            else
            {
                // Returning from favourites to the full constants list drops select as well, since
                // selection applies only to the favourites list.
                favouritesGrid.Opacity = 0.0;
                constantsListSelector.Opacity = 1.0;
                favouritesGrid.IsHitTestVisible = false;
                constantsListSelector.IsHitTestVisible = true;
                mainPage.ApplicationBar.Buttons.Remove(selectButton);
                mainPage.ApplicationBar.Buttons.Remove(viewAllButton);
                mainPage.ApplicationBar.Buttons.Insert(0, favButton);
                SlideTransition slideInFilteredList = new SlideTransition();
                slideInFilteredList.Mode = SlideTransitionMode.SlideUpFadeIn;

                ITransition trans = slideInFilteredList.GetTransition(constantsListSelector);
                trans.Completed += delegate
                {
                    trans.Stop();
                };
                trans.Begin();
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // The constants grid being opaque means favourites are showing. Selected items are
            // copied out first, because removing from the collection also changes SelectedItems
            // while it is being iterated.
            if (constantsGrid.Opacity == 1.0)
            {
                System.Collections.IList selectedItems = favouritesListBox.SelectedItems;
                List<ConstantItem> tempList = new List<ConstantItem>();
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    tempList.Add((ConstantItem)selectedItems[i]);
                }
                foreach (ConstantItem c in tempList)
                {
                    favouritesConstants.Remove(c);
                }
            }else if(memoryPad.Opacity == 1.0)
            {
                // The same copy-then-remove pattern is used for memory cells.
                System.Collections.IList selectedItems = memoryMultiselectList.SelectedItems;
                List<DoubleMemory> tempList = new List<DoubleMemory>();
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    tempList.Add((DoubleMemory)selectedItems[i]);
                }
                foreach (DoubleMemory c in tempList)
                {
                    memoryViewModel.Remove(c);
                }
            }
        }

        private void SelectButton_Click(object sender, EventArgs e)
        {
            // In the memory pad, only selection mode is switched on here.
            // Memory_IsSelectionEnabledChanged reacts by rebuilding the bar with delete. For
            // favourites the bar is rebuilt here, with delete disabled until an item is picked.
            if (memoryPad.Opacity == 1.0)
            {
                memoryMultiselectList.IsSelectionEnabled = true;
            }
            else if (constantsGrid.Opacity == 1.0)
            {
                favouritesListBox.IsSelectionEnabled = true;
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(deleteButton);
                deleteButton.IsEnabled = false;
            }
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // With cells selected, the current number is added to each selected cell and its
            // string is reformatted (a cell of 5 with number 3 becomes 8). With none selected, a
            // new cell holding the number is appended and scrolled into view.
            if (memoryMultiselectList.SelectedItems.Count > 0)
            {
                System.Collections.IList selectedItems = memoryMultiselectList.SelectedItems;
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    (selectedItems[i] as DoubleMemory).Value += state.Number;
                    (selectedItems[i] as DoubleMemory).String = Methods.SetDigitGrouping(Methods.NumberToString((selectedItems[i] as DoubleMemory).Value, displayMode, decPlaces, removeZeros), digGroup, CultureInfo.CurrentCulture);
                }
            }
            else
            {
                string displayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                memoryViewModel.Add(new DoubleMemory(state.Number, Methods.SetDigitGrouping(displayString, digGroup, CultureInfo.CurrentCulture)));
                ScrollMemoryToEnd();
            }

            // After any add there is at least one cell. Sorting still needs two or more.
            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
            sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
            sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
        }

        private void SubtractButton_Click(object sender, EventArgs e)
        {
            // The same as add, but subtracting. A new cell stores the negated number, so a display
            // of 4 stores −4, and a selected cell of 10 minus 4 becomes 6.
            if (memoryMultiselectList.SelectedItems.Count > 0)
            {
                System.Collections.IList selectedItems = memoryMultiselectList.SelectedItems;
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    (selectedItems[i] as DoubleMemory).Value -= state.Number;
                    (selectedItems[i] as DoubleMemory).String = Methods.SetDigitGrouping(Methods.NumberToString((selectedItems[i] as DoubleMemory).Value, displayMode, decPlaces, removeZeros), digGroup, CultureInfo.CurrentCulture);
                }
            }
            else
            {
                string displayString = Methods.NumberToString(-state.Number, displayMode, decPlaces, removeZeros);
                memoryViewModel.Add(new DoubleMemory(-state.Number, Methods.SetDigitGrouping(displayString, digGroup, CultureInfo.CurrentCulture)));
                ScrollMemoryToEnd();
            }

            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
            sortAscMenuItem.IsEnabled = true;
            sortDescMenuItem.IsEnabled = true;
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            // Clears the old query and focuses the box. The content grid and bar are hidden while
            // the search grid shows.
            searchTextBox.Text = "";
            searchTextBox.Focus();

            ContentGrid.Opacity = 0.0;
            searchGrid.Opacity = 1.0;
            ContentGrid.IsHitTestVisible = false;
            searchGrid.IsHitTestVisible = true;
            mainPage.ApplicationBar.IsVisible = false;

            // Which result list appears depends on whether the units panel or the constants panel
            // was open.
            if (unitsView.Opacity == 1.0)
            {
                searchUnitsListSelector.Opacity = 1.0;
                searchUnitsListSelector.IsHitTestVisible = true;
            }
            else
            {
                searchConstantsListSelector.Opacity = 1.0;
                searchConstantsListSelector.IsHitTestVisible = true;
            }

            SlideTransition slideInSearchGrid = new SlideTransition();
            slideInSearchGrid.Mode = SlideTransitionMode.SlideDownFadeIn;

            ITransition trans = slideInSearchGrid.GetTransition(searchGrid);
            trans.Completed += delegate
            {
                trans.Stop();
            };
            trans.Begin();
        }

        private void ClearMemoryMenuItem_Click(object sender, EventArgs e)
        {
            // Removes every cell. If the first bar button is the delete button, the bar is rebuilt
            // with add, subtract and select.
            memoryViewModel.Clear();

            if (mainPage.ApplicationBar.Buttons[0] == deleteButton)
            {
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
            }

            // Selection mode is turned off as well, since there is nothing left to select.
            if (memoryMultiselectList.IsSelectionEnabled == true)
            {
                memoryMultiselectList.IsSelectionEnabled = false;
            }

            selectButton.IsEnabled = false;
            clearMemoryMenuItem.IsEnabled = false;
            sortAscMenuItem.IsEnabled = false;
            sortDescMenuItem.IsEnabled = false;
        }

        private void SortMenuItem_Click(object sender, EventArgs e)
        {
            // The cells are copied to a List so they can be sorted with the default ordering of
            // DoubleMemory. Descending is the ascending result reversed.
            List<DoubleMemory> sortedList = new List<DoubleMemory>();

            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                sortedList.Add(memoryViewModel[i]);
            }

            sortedList.Sort();

            if (sender == sortDescMenuItem)
            {
                sortedList.Reverse();
            }

            // Clear followed by AddRange puts the sorted order back into the bound collection. The
            // list then scrolls to the first cell.
            memoryViewModel.Clear();
            memoryViewModel.AddRange(sortedList);
            ScrollMemoryToStart();
        }

        #endregion
        #region ReadWrite

        public void SaveHistory()
        {
            // Each save writes one object to a fixed isolated-storage path. The matching Read
            // method must use the same path and type.
            FileMethods.SaveToIsolatedStorage<ObservableCollection<Double_History_C>>(historyList, "UnitConverter/History1.xml");
        }

        public void SaveState()
        {
            FileMethods.SaveToIsolatedStorage<BasicState>(state, "UnitConverter/State.xml");
        }

        public void SaveMath()
        {
            FileMethods.SaveToIsolatedStorage<DoubleMath>(math, "UnitConverter/Math.xml"); 
        }

        public void SaveTempState()
        {
            FileMethods.SaveToIsolatedStorage<Collection<BasicState>>(stateCollection, "UnitConverter/TempState.xml");
            FileMethods.SaveToIsolatedStorage<Collection<DoubleMath>>(mathCollection, "UnitConverter/TempMath.xml");
        }

        public void SaveMemory()
        {
            // Memory and favourites live at the storage root, not in the UnitConverter folder used
            // by the other files.
            FileMethods.SaveToIsolatedStorage<SmartCollection<DoubleMemory>>(memoryViewModel, "DoubleMemory.xml");
        }

        public void SaveConstants()
        {
            // Only the constant codes are stored. ReadConstants rebuilds the items from
            // Constants.Dict.
            List<string> favourites = new List<string>();
            foreach (ConstantItem c in favouritesConstants)
            {
                favourites.Add(c.Code);
            }

            FileMethods.SaveToIsolatedStorage<List<string>>(favourites, "FavouritesConstants1.xml");
        }

        public void SaveUnits()
        {
            // Units are stored by code. currentUnitGroup is stored so that ReadUnits can restore
            // the filtered list header.
            FileMethods.SaveToIsolatedStorage<string>(convertFrom.Code, "UnitConverter/ConvertFrom2.xml");
            FileMethods.SaveToIsolatedStorage<string>(convertTo.Code, "UnitConverter/ConvertTo2.xml");
            FileMethods.SaveToIsolatedStorage<string>(currentUnitGroup, "UnitConverter/CurrentGroup2.xml");
        }

        private void ReadHistory()
        {
            try
            {
                // If the read throws, the field keeps its initial empty collection.
                historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Double_History_C>>("UnitConverter/History1.xml");
            }
            catch { }
        }

        private void ReadState()
        {
            try
            {
                // If the read throws, the initial state from the field initializer is kept.
                // UpdateHistory then shows whichever HistoryString is in effect.
                state = FileMethods.ReadFromIsolatedStorage<BasicState>("UnitConverter/State.xml");
            }
            catch { }

            UpdateHistory();
        }

        private void ReadMath()
        {
            try
            {
                // On failure, each list is seeded with a single entry: operand 0, an empty
                // operation, bracket 0 and an empty function. The empty first operation is how
                // Equals_Click and ImplementFunction recognise that no operator is pending.
                math = FileMethods.ReadFromIsolatedStorage<DoubleMath>("UnitConverter/Math.xml");
            }
            catch
            {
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
                // If either file fails to read, both undo stacks start empty so that their
                // lengths match.
                stateCollection = FileMethods.ReadFromIsolatedStorage<Collection<BasicState>>("UnitConverter/TempState.xml");
                mathCollection = FileMethods.ReadFromIsolatedStorage<Collection<DoubleMath>>("UnitConverter/TempMath.xml");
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
                // If the read throws, the initial empty collection stays in place. The constructor
                // binds the list only after this, so the view always shows whichever instance
                // results.
                memoryViewModel = FileMethods.ReadFromIsolatedStorage<SmartCollection<DoubleMemory>>("DoubleMemory.xml");
            }
            catch { }
        }

        private void ReadConstants()
        {
            // An unreadable file leaves the code list empty, so there are no favourites.
            List<string> favourites = new List<string>();
            try
            {
                favourites = FileMethods.ReadFromIsolatedStorage<List<string>>("FavouritesConstants1.xml");
            }
            catch { }

            List<ConstantItem> tempConstants = new List<ConstantItem>();
            foreach (string code in favourites)
            {
                tempConstants.Add(Constants.Dict[code]);
            }

            // Favourites are ordered by name with string.Compare. AddFavourite inserts new
            // favourites using the same comparison, which keeps the order.
            tempConstants.Sort(delegate(ConstantItem x, ConstantItem y) { return string.Compare(x.Name, y.Name); });

            foreach (ConstantItem c in tempConstants)
            {
                favouritesConstants.Add(c);
            }
        }
        private void ReadUnits()
        {
            try
            {
                // All three reads and both dictionary lookups sit in one try block. Any failure
                // falls back to "TemperatureC" to "TemperatureF" in the "Temperature" group, so
                // the page always has valid units.
                string fromCode = FileMethods.ReadFromIsolatedStorage<string>("UnitConverter/ConvertFrom2.xml");
                string toCode = FileMethods.ReadFromIsolatedStorage<string>("UnitConverter/ConvertTo2.xml");
                currentUnitGroup = FileMethods.ReadFromIsolatedStorage<string>("UnitConverter/CurrentGroup2.xml");
                convertFrom = Units.Dict[fromCode];
                convertTo = Units.Dict[toCode];
            }
            catch
            {
                convertFrom = Units.Dict["TemperatureC"];
                convertTo = Units.Dict["TemperatureF"];
                currentUnitGroup = "Temperature";
            }
        }

        #endregion
        #region MenuButtons

        //display
        private void Display_Tap(object sender, RoutedEventArgs e)
        {
            // An opacity of 0 on clearButtons means the clear row is hidden. The first tap swaps
            // it in for the top row, dims the rest, hides the bar and locks the pivot. The next
            // tap undoes all of this through ResetClear.
            if (clearButtons.Opacity == 0)
            {
                clearButtons.Opacity = 1.0;
                topButtons.Opacity = 0.0;
                history.Opacity = 0.5;
                if (keypad.Opacity == 1.0)
                {
                    keypad.Opacity = 0.5;
                }
                if (constantsGrid.Opacity == 1.0)
                {
                    constantsGrid.Opacity = 0.5;
                }
                if (memoryPad.Opacity == 1.0)
                {
                    memoryPad.Opacity = 0.5;
                }

                convertFrom1.Opacity = 0.5;
                convertTo1.Opacity = 0.5;
                convertToDisplay.Opacity = 0.5;

                clearButtons.IsHitTestVisible = true;
                clearCanvas.IsHitTestVisible = true;
                topButtons.IsHitTestVisible = false;
                convertFrom1.IsHitTestVisible = false;
                convertTo1.IsHitTestVisible = false;
                mainPage.ApplicationBar.IsVisible = false;
                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetClear();
            }
        }

        //display && convertFromDisplay
        private void Display_Hold(object sender, GestureEventArgs e)
        {
            // Paste is disabled right after a bracket key. It is also disabled when the host's
            // stored clipboard number does not parse as an invariant-culture double.
            if (state.BracketJustPressed == true)
            {
                displayPaste.IsEnabled = false;
            }
            else
            {
                displayPaste.IsEnabled = true;
                try
                {
                    double.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
                }
                catch
                {
                    displayPaste.IsEnabled = false;
                }
            }

            // The flag makes OnBackKeyPress stand aside. Panels that are fully visible are dimmed
            // to 0.5, so DisplayMenu_Closed can tell them from hidden ones (opacity 0).
            contextMenuOpen = true;
            mainPage.ApplicationBar.IsVisible = false;
            history.Opacity = 0.5;
            convertToDisplay.Opacity = 0.5;
            convertFrom1.Opacity = 0.5;
            convertTo1.Opacity = 0.5;
            if (topButtons.Opacity == 1.0)
            {
                topButtons.Opacity = 0.5;
            }
            if (clearButtons.Opacity == 1.0)
            {
                clearButtons.Opacity = 0.5;
            }
            if (keypad.Opacity == 1.0)
            {
                keypad.Opacity = 0.5;
            }
            if (constantsGrid.Opacity == 1.0)
            {
                constantsGrid.Opacity = 0.5;
            }
            if (memoryPad.Opacity == 1.0)
            {
                memoryPad.Opacity = 0.5;
            }
        }

        //convertToDisplay
        private void ConvertToDisplay_Hold(object sender, GestureEventArgs e)
        {
            // The same dimming as Display_Hold, except that the source display is dimmed and the
            // target display stays bright.
            contextMenuOpen = true;
            mainPage.ApplicationBar.IsVisible = false;
            history.Opacity = 0.5;
            display.Opacity = 0.5;
            convertFrom1.Opacity = 0.5; 
            convertTo1.Opacity = 0.5;
            if (topButtons.Opacity == 1.0)
            {
                topButtons.Opacity = 0.5;
            }
            if (clearButtons.Opacity == 1.0)
            {
                clearButtons.Opacity = 0.5;
            }
            if (keypad.Opacity == 1.0)
            {
                keypad.Opacity = 0.5;
            }
            if (constantsGrid.Opacity == 1.0)
            {
                constantsGrid.Opacity = 0.5;
            }
            if (memoryPad.Opacity == 1.0)
            {
                memoryPad.Opacity = 0.5;
            }
        }

        private void DisplayMenu_Closed(object sender, RoutedEventArgs e)
        {
            contextMenuOpen = false;
            history.Opacity = 1.0;
            display.Opacity = 1.0;
            convertToDisplay.Opacity = 1.0;
            convertFrom1.Opacity = 1.0;
            convertTo1.Opacity = 1.0;

            // If the clear row was showing (dimmed, so not 0), it returns to full opacity and the
            // bar stays hidden. Otherwise the bar, the top row and each lower panel with non-zero
            // opacity are brought back.
            if (clearButtons.Opacity != 0.0)
            {
                clearButtons.Opacity = 1.0;
            }
            else
            {
                mainPage.ApplicationBar.IsVisible = true;
                topButtons.Opacity = 1.0;
                if (keypad.Opacity != 0.0)
                {
                    keypad.Opacity = 1.0;
                }
                if (constantsGrid.Opacity != 0.0)
                {
                    constantsGrid.Opacity = 1.0;
                }
                if (memoryPad.Opacity != 0.0)
                {
                    memoryPad.Opacity = 1.0;
                }
            }
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // The system clipboard gets the formatted text with its unit symbol. The host keeps
            // the raw number as an invariant string so Paste can read it back exactly, whatever
            // the grouping or culture.
            Clipboard.SetText(display.Text);
            mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
        }

        private void ConvertToCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(convertToDisplay.Text);
            // The converted value is recomputed with the display formula. For example, number 3
            // with from.Value 1000 and to.Value 1 (both offsets 0) copies 3000.
            double num = (state.Number * convertFrom.Value + convertFrom.Offset - convertTo.Offset) / convertTo.Value;
            mainPage.clipboardNumber = num.ToString(CultureInfo.InvariantCulture);
        }


        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An unparsable or missing clipboard number makes the value NaN rather than
                // throwing.
                state.Number = double.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
            }
            catch
            {
                state.Number = double.NaN;
            }

            // NewNumber makes the next digit start a new number instead of appending to the pasted
            // text. Pasting right after equals clears the history line so the pasted value begins
            // a new expression.
            state.NewNumber = true;
            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
            SetDisplay();
            state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            if (state.EqualsJustPressed == true)
            {
                ResetHistory();
                state.EqualsJustPressed = false;
            }
            state.OperationJustPressed = false;
        }

        //switch
        private void Switch_Click(object sender, RoutedEventArgs e)
        {
            //perform the switch
            UnitItem oldFrom = new UnitItem() { Code = convertFrom.Code, Name = convertFrom.Name, Symbol = convertFrom.Symbol, SIunit = convertFrom.SIunit, Value = convertFrom.Value, Offset = convertFrom.Offset };
            // Both units are copied into new UnitItem objects and then swapped, so the headers and
            // SetDisplay immediately see the reversed conversion.
            UnitItem oldTo = new UnitItem() { Code = convertTo.Code, Name = convertTo.Name, Symbol = convertTo.Symbol, SIunit = convertTo.SIunit, Value = convertTo.Value, Offset = convertTo.Offset };
            convertFrom = oldTo;
            convertFrom1.DataContext = convertFrom;
            convertTo = oldFrom;
            convertTo1.DataContext = convertTo;
            
            // The display is updated before the animations run, so the slides show the swapped
            // values.
            SetDisplay();

            //animate the switching of display values
            SlideTransition slideOutDisplay = new SlideTransition();
            slideOutDisplay.Mode = SlideTransitionMode.SlideDownFadeOut;
            // Four transitions start together: the source display slides down out and up in, and
            // the converted display slides up out and down in.
            ITransition trans = slideOutDisplay.GetTransition(mainDisplay);
            trans.Completed += delegate
            {
                trans.Stop();
            };
            trans.Begin();

            SlideTransition slideInDisplay = new SlideTransition();
            slideInDisplay.Mode = SlideTransitionMode.SlideUpFadeIn;
            ITransition trans2 = slideInDisplay.GetTransition(mainDisplay);
            trans2.Completed += delegate
            {
                trans2.Stop();
            };
            trans2.Begin();

            SlideTransition slideOutConvertedDisplay = new SlideTransition();
            slideOutConvertedDisplay.Mode = SlideTransitionMode.SlideUpFadeOut;
            ITransition trans3 = slideOutConvertedDisplay.GetTransition(convertedDisplay);
            trans3.Completed += delegate
            {
                trans3.Stop();
            };
            trans3.Begin();

            SlideTransition slideInConvertedDisplay = new SlideTransition();
            slideInConvertedDisplay.Mode = SlideTransitionMode.SlideDownFadeIn;
            ITransition trans4 = slideInConvertedDisplay.GetTransition(convertedDisplay);
            trans4.Completed += delegate
            {
                trans4.Stop();
                // The rate labels in the unit list depend on the source unit, which has just
                // changed. They are recomputed once the last slide finishes.
                UpdateConversionRates();
            };
            trans4.Begin();

        }

        private void Constants_Click(object sender, RoutedEventArgs e)
        {
            // A hidden constants grid (opacity 0) means the first press opens it. A second press
            // goes back to the keypad.
            if (constantsGrid.Opacity == 0.0)
            {
                SlideTransition slideUpConstants = new SlideTransition();
                slideUpConstants.Mode = SlideTransitionMode.SlideUpFadeIn;

                ITransition trans = slideUpConstants.GetTransition(constantsGrid);
                trans.Completed += delegate
                {
                    trans.Stop();
                };
                trans.Begin();

                UnSelectMemory();
                // The active panel's button takes the theme's contrast colours, and the memory
                // button gets its fixed colour back.
                constants.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                constants.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;
                memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));

                keypad.Opacity = 0.0;
                constantsGrid.Opacity = 1.0;
                memoryPad.Opacity = 0.0;
                keypad.IsHitTestVisible = false;
                constantsGrid.IsHitTestVisible = true;
                memoryPad.IsHitTestVisible = false;

                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                // The bar depends on which constants list is showing. A hidden full list means
                // favourites are up, which need view all and select; otherwise favourites can be
                // opened. Search is always added.
                if (constantsListSelector.Opacity == 0)
                {
                    mainPage.ApplicationBar.Buttons.Add(viewAllButton);
                    mainPage.ApplicationBar.Buttons.Add(selectButton);
                }
                else
                {
                    mainPage.ApplicationBar.Buttons.Add(favButton);
                }
                mainPage.ApplicationBar.Buttons.Add(searchButton);
                selectButton.IsEnabled = !(favouritesConstants.Count == 0);

                mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
                // The pivot is locked while a side panel is open so swipes do not change pivot
                // pages.
                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetKeypad();
            }
        }

        private void Memory_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors Constants_Click for the memory pad. Selecting constants is switched off and
            // the colours swap the other way.
            if (memoryPad.Opacity == 0.0)
            {
                SlideTransition slideInMemory = new SlideTransition();
                slideInMemory.Mode = SlideTransitionMode.SlideUpFadeIn;

                ITransition trans = slideInMemory.GetTransition(memoryPad);
                trans.Completed += delegate
                {
                    trans.Stop();
                };
                trans.Begin();

                UnSelectConstants();
                memory.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                memory.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;
                constants.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                constants.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));

                keypad.Opacity = 0.0;
                constantsGrid.Opacity = 0.0;
                memoryPad.Opacity = 1.0;
                keypad.IsHitTestVisible = false;
                constantsGrid.IsHitTestVisible = false;
                memoryPad.IsHitTestVisible = true;

                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                mainPage.ApplicationBar.MenuItems.Add(clearMemoryMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortAscMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortDescMenuItem);

                // The same enabling rule as elsewhere: an empty memory disables everything, and
                // sorting needs at least two cells.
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
                    sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
                    sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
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
        #region Numpad

        //clear
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayDelete();
            }

            // Clear resets the expression and returns the number to 1, the same as the initial
            // state, so the page shows a one-unit conversion. The undo stacks are emptied, so undo
            // cannot bring back anything from before the clear.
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
            ClearTempState();
        }

        private void ClearError_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayDelete();
            }

            // This handler serves the clearError, clearForward and clearBackward buttons, told
            // apart by the sender's Name. It does nothing right after a bracket key.
            if (state.BracketJustPressed == false)
            {
                if (state.EqualsJustPressed == true)
                {
                    ResetHistory();
                    state.EqualsJustPressed = false;
                }

                // A full reset to 0 happens for clearError, for a single character left, and for
                // Infinity, −Infinity or NaN, which cannot be edited one character at a time.
                if ((((Button)sender).Name).ToString() == "clearError" || state.DisplayString.Length == 1 || state.DisplayString == "Infinity" || state.DisplayString == "-Infinity" || state.DisplayString == "NaN")
                {
                    state.Number = 0;
                    state.DisplayString = "0";
                    state.UpdateHistory = "0";
                    state.NewNumber = true;
                    ResetClear();
                }
                else
                {
                    //clear forward
                    if ((((Button)sender).Name).ToString() == "clearForward" && state.DisplayString != "0")
                    {
                        // Clear forward drops the first character. Leading zeros that are left are
                        // then stripped up to the first non-zero digit or point. For example
                        // "1005" becomes "5", "100" becomes "" and then "0", and "10.5" becomes
                        // "0.5".
                        state.DisplayString = state.DisplayString.Remove(0, 1);
                        state.NewNumber = false;
                        if (state.DisplayString.Length != 1 && state.DisplayString.StartsWith("0"))
                        {
                            int index = state.DisplayString.IndexOfAny(new char[] { '.', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                            if (index == -1)
                            {
                                state.DisplayString = "";
                            }
                            else
                            {
                                state.DisplayString = state.DisplayString.Remove(0, index);
                            }

                            if (state.DisplayString.StartsWith("."))
                            {
                                state.DisplayString = "0" + state.DisplayString;
                            }
                        }

                        // If the first character now left is the exponent, the "E" and its sign go
                        // too, so "2E+5" cleared forward becomes "5".
                        if (state.DisplayString.StartsWith("E"))
                        {
                            state.DisplayString = state.DisplayString.Substring(2);
                        }
                    }
                    //clear backward
                    if ((((System.Windows.Controls.Button)sender).Name).ToString() == "clearBackward" && state.DisplayString != "0")
                    {
                        state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
                        // When the removal leaves a trailing "E", that is dropped too, so "2E+"
                        // becomes "2".
                        if (state.DisplayString.EndsWith("E"))
                        {
                            state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
                        }
                        state.NewNumber = false;
                    }

                    // Empty or sign-only leftovers turn into a fresh 0, and the clear row closes.
                    if (state.DisplayString == "0" || state.DisplayString == "-" || state.DisplayString == "" || state.DisplayString == ".")
                    {
                        state.DisplayString = "0";
                        state.NewNumber = true;
                        ResetClear();
                    }

                    // A trailing "E+" or "E-" gets "0" appended so it parses. "2E+" parses as
                    // 2E+0, which is 2, while the display keeps its typed form.
                    string tempDisplay = state.DisplayString + (state.DisplayString.EndsWith("E+") || state.DisplayString.EndsWith("E-") ? "0" : "");
                    state.Number = double.Parse(tempDisplay, CultureInfo.InvariantCulture);
                    state.UpdateHistory = Methods.SetDigitGrouping(tempDisplay, digGroup, CultureInfo.CurrentCulture);
                }
                SetDisplay();
            }
        }

        //undo
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayDelete();
            }

            // Pops the most recent snapshot. Entry i is read from both stacks, which is why they
            // are kept the same length.
            if (stateCollection.Count > 0)
            {
                int i = stateCollection.Count - 1;
                state = new BasicState(
                    stateCollection[i].Number,
                    stateCollection[i].Answer,
                    stateCollection[i].DisplayString,
                    stateCollection[i].HistoryString,
                    stateCollection[i].UpdateHistory,
                    stateCollection[i].PostFunction,
                    stateCollection[i].PreFunction,
                    stateCollection[i].NewNumber,
                    stateCollection[i].BracketJustPressed,
                    stateCollection[i].EqualsJustPressed,
                    stateCollection[i].OperationJustPressed,
                    stateCollection[i].OperationChanged);
                // New list copies are built from the snapshot, so the restored expression does not
                // share list instances with stored snapshots.
                math = new DoubleMath(
                    new List<int>(mathCollection[i].Bracket),
                    new List<double>(mathCollection[i].Operand),
                    new List<string>(mathCollection[i].Operation),
                    new List<string>(mathCollection[i].Function));

                stateCollection.RemoveAt(stateCollection.Count - 1);
                mathCollection.RemoveAt(mathCollection.Count - 1);

                // The restored HistoryString and DisplayString are shown again.
                UpdateHistory();
                SetDisplay();
            }
            else
            {
                // With nothing to undo, this behaves like Clear and also closes the clear row.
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

        private void UpdateTempState()
        {
            // Records the state and expression before a change. The lists are copied because
            // math's own lists are extended in place by later operators, which would otherwise
            // alter the snapshot.
            stateCollection.Add(new BasicState(
                state.Number,
                state.Answer,
                state.DisplayString,
                state.HistoryString,
                state.UpdateHistory,
                state.PostFunction,
                state.PreFunction,
                state.NewNumber,
                state.BracketJustPressed,
                state.EqualsJustPressed,
                state.OperationJustPressed,
                state.OperationChanged
                ));
            mathCollection.Add(new DoubleMath(
                new List<int>(math.Bracket),
                new List<double>(math.Operand),
                new List<string>(math.Operation),
                new List<string>(math.Function)
                ));
        }

        private void ClearTempState()
        {
            // Both stacks are emptied together so they stay aligned.
            stateCollection.Clear();
            mathCollection.Clear();
        }

        private void ClearCanvas_Tap(object sender, GestureEventArgs e)
        {
            ResetClear();
        }

        private void ResetClear()
        {
            // A leading point can be left by clear forward, and it gets a "0" in front so the
            // display reads "0.5" rather than ".5".
            if (state.DisplayString.StartsWith("."))
            {
                state.DisplayString = "0" + state.DisplayString;
            }
            clearButtons.Opacity = 0.0;
            {
                if (topButtons.Opacity != 0.0) topButtons.Opacity = 1.0;
                if (clearButtons.Opacity != 0.0) clearButtons.Opacity = 1.0;
                if (keypad.Opacity != 0.0) keypad.Opacity = 1.0;
                if (constantsGrid.Opacity != 0.0) constantsGrid.Opacity = 1.0;
                if (memoryPad.Opacity != 0.0) memoryPad.Opacity = 1.0;
            }
            // Restores the top row, history and unit headers, and makes the headers tappable
            // again.
            topButtons.Opacity = 1.0;
            history.Opacity = 1.0;
            convertFrom1.Opacity = 1.0;
            convertTo1.Opacity = 1.0;
            convertToDisplay.Opacity = 1.0;
            clearButtons.IsHitTestVisible = false;
            clearCanvas.IsHitTestVisible = false;
            topButtons.IsHitTestVisible = true;
            convertFrom1.IsHitTestVisible = true;
            convertTo1.IsHitTestVisible = true;
            mainPage.ApplicationBar.IsVisible = true;
            // The pivot is unlocked only when the keypad is showing. An open constants or memory
            // panel keeps it locked.
            if (keypad.Opacity != 0)
            {
                mainPage.calcPivot.IsLocked = false;
            }
        }

        //numbers
        private void Number_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayStandard();
            }

            // Digits are ignored right after a bracket key.
            if (state.BracketJustPressed == false)
            {
                if (state.NewNumber == true)
                {
                    // Starting a new number, the digit replaces the display. Pressing 0 when the
                    // display is already "0" is a no-op. Starting after equals also clears the
                    // history line.
                    if (!(state.DisplayString == "0" && ((Button)sender).Content.ToString() == "0"))
                    {
                        if (state.EqualsJustPressed == true)
                        {
                            ResetHistory();
                        }
                        state.DisplayString = ((Button)sender).Content.ToString();
                        state.NewNumber = false;
                    }
                }
                else
                {
                    // A lone "0" or "-0" loses its zero before the digit is appended, so "0" then
                    // 7 gives "7" and "-0" then 7 gives "-7".
                    if (state.DisplayString == "0" || state.DisplayString == "-0")
                    {
                        state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1);
                    }
                    state.DisplayString += ((Button)sender).Content.ToString();
                }

                try
                {
                    // If the new string cannot be converted, the appended character is removed
                    // again and Number keeps its previous value.
                    state.Number = Methods.StringToNumber(state.DisplayString);
                }
                catch
                {
                    state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1);
                }

                SetDisplay();
                // The history entry shows the typed digits with grouping, and any post-function
                // left from a previous entry is dropped.
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                state.PostFunction = "";

                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
            }
        }

        //dot
        private void Dot_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayStandard();
            }

            if (state.BracketJustPressed == false)
            {
                // A new number starts as "0.". Otherwise a point is added only when the string has
                // none yet and no exponent, so exponents stay whole numbers.
                if (state.NewNumber == true)
                {  
                    if (state.EqualsJustPressed == true)
                    {
                        ResetHistory();
                    }
                    state.DisplayString = "0.";
                    SetDisplay();
                    state.NewNumber = false;
                }
                else if (state.DisplayString.IndexOf(".") == -1 && state.DisplayString.IndexOf("E") == -1)
                {
                    state.DisplayString += ".";
                    SetDisplay();
                }
                state.PostFunction = "";

                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
            }
        }

        //exponent
        private void Exp_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayStandard();
            }

            // An exponent can start only once, and not on strings containing "°" or "/".
            if (state.BracketJustPressed == false && !state.DisplayString.Contains("E") && !state.DisplayString.Contains("°") && !state.DisplayString.Contains("/"))
            {
                string tempDisplay = state.DisplayString;
                // Trailing zeros after the point are trimmed first, and then a bare point. "2.500"
                // becomes "2.5", and "3.0" becomes "3." and then "3", which then takes "E+".
                if (state.DisplayString.Contains(".") && state.DisplayString.EndsWith("0"))
                {
                    int i = state.DisplayString.LastIndexOfAny(new char[] { '.', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                    state.DisplayString = state.DisplayString.Remove(i + 1);
                }
                if (state.DisplayString.EndsWith("."))
                {
                    state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
                }
                // No exponent is added to zero. The untrimmed string is put back, so "0.00" stays
                // as typed.
                if (state.DisplayString != "0" && state.DisplayString != "-0")
                {
                    if (state.EqualsJustPressed == true)
                    {
                        ResetHistory();
                    }
                    state.DisplayString += "E+";
                    SetDisplay();
                    state.PostFunction = "";
                    state.NewNumber = false;

                    state.EqualsJustPressed = false;
                    state.OperationJustPressed = false;
                }
                else
                {
                    state.DisplayString = tempDisplay;
                    SetDisplay();
                }
            }
        }

        //equals
        private void Equals_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlayReturn();
            }

            // Pressing equals twice does nothing the second time. The snapshot is pushed before
            // any change so undo returns to the unevaluated expression.
            if (state.EqualsJustPressed == false)
            {
                UpdateTempState();

                if (state.BracketJustPressed == false)
                {
                    // The last entry and its post-function go into history, with a space before it
                    // unless history ends with "(" or "√". After a bracket key the entry is
                    // already there.
                    if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
                    {
                        state.HistoryString += " ";
                    }
                    state.HistoryString += state.UpdateHistory + state.PostFunction;
                }
                // A two-argument function as the last operator ("ⁿCᵣ", "ⁿPᵣ", "mod", "root",
                // "logₓ") needs one closing bracket, and each open bracket counted in Bracket
                // needs one more.
                if (math.Operation[(math.Operation.Count) - 1] == "ⁿCᵣ" || math.Operation[(math.Operation.Count) - 1] == "ⁿPᵣ" || math.Operation[(math.Operation.Count) - 1] == "mod" || math.Operation[(math.Operation.Count) - 1] == "root" || math.Operation[(math.Operation.Count) - 1] == "logₓ")
                {
                    state.HistoryString += ")";
                }
                for (int i = 0; i < math.Bracket.Sum(); i++)
                {
                    state.HistoryString += ")";
                }
                
                // No operator is pending, so only a prefix function (possibly none) applies to the
                // number. Its "(" marks are stripped and it is evaluated in "RAD" angle mode.
                if (math.Operation[0] == "")
                {
                    //only a preFunction
                    state.PreFunction = state.PreFunction.Replace("(", "");
                    string tempFunction;
                    double tempResult;
                    DoubleMath.EvaluateFunction(state.PreFunction, state.Number, "RAD", out tempFunction, out tempResult);
                    state.PreFunction = tempFunction;
                    state.Number = tempResult;
                }
                else
                {
                    // The final operand is closed with "=". Every function loses its "(" and every
                    // bracket count is zeroed, so the whole list is evaluated without bracket
                    // grouping. The result ends up in Operand[0].
                    math.Operand.Add(state.Number);
                    math.Operation.Add("=");
                    math.Bracket.Add(0);

                    //factorise for brackets
                    math.Function.Add(state.PreFunction);
                    for (int i = 0; i < math.Function.Count; i++)
                    {
                        math.Function[i] = math.Function[i].Replace("(", "");
                        math.Bracket[i] = 0;
                    }
                    
                    math.EvaluateExpression(opPrec, "RAD");

                    state.Number = math.Operand[0];
                }
                // The expression is reset for the next calculation. Answer keeps the result as the
                // base for a later "%" with no operator pending.
                math.Reset();
                state.Answer = state.Number;
                state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                state.HistoryString += " =";

                UpdateHistory();
                SetDisplay();

                // Each entry stores the equation text, the displayed conversion line, the raw
                // result and the converted result, worked out with the same formula as SetDisplay.
                historyList.Insert(0, new Double_History_C());
                historyList[0].Equation = (state.HistoryString + " " + state.UpdateHistory).Trim();
                historyList[0].Conversion = display.Text + " = " + convertToDisplay.Text;
                historyList[0].Result = state.Answer;
                historyList[0].ConvertedResult = (state.Number * convertFrom.Value + convertFrom.Offset - convertTo.Offset) / convertTo.Value;

                // After the insert at the front, the 51st entry is dropped, so at most 50 are
                // kept, newest first.
                if (historyList.Count > 50)
                {
                    historyList.RemoveAt(50);
                }
                UpdateTiles();

                // NewNumber and EqualsJustPressed make the next digit start a fresh expression and
                // clear the history line.
                state.NewNumber = true;
                state.EqualsJustPressed = true;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
                state.PreFunction = "";
                state.PostFunction = "";
            }
        }

        private void UpdateTiles()
        {
            // Tile 4's message is the conversion text of up to the five newest history entries,
            // one per line, or null when the history is empty.
            mainPage.tileCollection[4].Message = historyList.Count > 0 ? historyList[0].Conversion : null;
            if (historyList.Count > 1)
            {
                mainPage.tileCollection[4].Message += "\n" + historyList[1].Conversion;
            }
            if (historyList.Count > 2)
            {
                mainPage.tileCollection[4].Message += "\n" + historyList[2].Conversion;
            }
            if (historyList.Count > 3)
            {
                mainPage.tileCollection[4].Message += "\n" + historyList[3].Conversion;
            }
            if (historyList.Count > 4)
            {
                mainPage.tileCollection[4].Message += "\n" + historyList[4].Conversion;
            }

            // Asks the host to push the updated "converter" tile content.
            mainPage.UpdateTiles("converter", false);
        }
        #endregion
        #region Functions

        private void Function_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects)
            {
                SoundEffects.PlaySpacebar();
            }

            // The button's caption is the operator or function name that ImplementFunction
            // switches on.
            ImplementFunction(((Button)sender).Content.ToString());
        }

        //implement binary operator function
        private void ImplementFunction(string function)
        {
            // After equals, the history line is cleared, but the answer stays in Number so an
            // operator can continue from it. The snapshot is pushed before the expression is
            // changed.
            if (state.EqualsJustPressed == true)
            {
                ResetHistory();
            }
            UpdateTempState();

            //operators are +-×÷ among others are anythings in brackets or postfunctions
            switch (function)
            {
                //attempting to enter operator
                case "+":
                case "-":
                case "×":
                case "÷":
                    //attempting to change operator
                    if (state.OperationJustPressed && function != math.Operation[(math.Operation.Count) - 1])
                    {
                        //remove old operator
                        state.HistoryString = state.HistoryString.Remove(state.HistoryString.LastIndexOf(" ") + 1);

                        //bracket considerations
                        bool replaceOp = DoubleMath.CompareOperators(function, math.Operation[(math.Operation.Count) - 1], opPrec);
                        // With precedence on and the previous operator outranking the new one, the
                        // history so far is wrapped in brackets to show the new grouping. This
                        // happens only once per operator sequence (OperationChanged).
                        if (opPrec && !state.OperationChanged && !replaceOp)
                        {
                            //just changed operands
                            state.HistoryString = state.HistoryString.TrimEnd();
                            // If a bracket is still open, the scan walks back and skips closed
                            // pairs to find it. For " (1 + (2) - 3", the "(2)" pair is passed over
                            // and the scan stops at the "(" at index 1, so the new "(" goes right
                            // after it. With no open bracket, it goes at position 1, after the
                            // leading space.
                            bool openBracket = Methods.CountStringOccurrences(state.HistoryString, "(") > Methods.CountStringOccurrences(state.HistoryString, ")");
                            int insertIndex = 0;
                            if (openBracket)
                            {
                                //find the bracket that is still open
                                int closeIndex = 0;
                                int openIndex = 0;
                                string searchString = state.HistoryString;
                                int depth = 1;
                                while (depth > 0)
                                {
                                    closeIndex = searchString.LastIndexOf(")");
                                    openIndex = searchString.LastIndexOf("(");
                                    depth = closeIndex > openIndex ? depth + 1 : depth - 1;
                                    insertIndex = closeIndex > openIndex ? closeIndex : openIndex;
                                    searchString = searchString.Substring(0, insertIndex);
                                }
                            }
                            state.HistoryString = state.HistoryString.Insert(insertIndex + 1, "(");
                            state.HistoryString += ") ";
                        }
                        state.HistoryString += function;
                        math.Operation[(math.Operation.Count) - 1] = function;
                        UpdateHistory();
                        state.OperationChanged = true;
                        // The new operator can let the operands before it be reduced, as when an
                        // operator arrives: after 8 - 2 ×, a + shows 6, and a × then brackets 8 - 2.
                        int operations = math.Operation.Count;
                        if (operations >= 2)
                        {
                            math.EvaluateExpression(opPrec, "RAD");
                            state.Number = math.Operand[math.Operand.Count - 1];
                            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                            state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                            SetDisplay();
                            // If evaluation shortened the operation list, OperationChanged goes
                            // back to false, so a further change of operator may bracket again.
                            // Otherwise it stays true and blocks a second wrap.
                            state.OperationChanged = math.Operation.Count == operations;
                        }
                        break;
                    }
                    // Entries that follow a bracket, a root or a postfix mark such as "²", "!" or
                    // "%" attach without a space.
                    if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith(")") && !state.HistoryString.EndsWith("√") && !state.HistoryString.EndsWith("¹") && !state.HistoryString.EndsWith("²")
                        && !state.HistoryString.EndsWith("³") && !state.HistoryString.EndsWith("!") && !state.HistoryString.EndsWith("%"))
                    {
                        state.HistoryString += " ";
                    }
                    if (state.BracketJustPressed == false)
                    {
                        state.HistoryString += state.UpdateHistory + state.PostFunction;
                    }
                    state.HistoryString += " ";
                    state.HistoryString += function;

                    // For the first operator of an expression, any pending prefix function is
                    // applied. The result fills the first operand and the operator replaces the
                    // empty marker. Bracket gains an entry here while Operand and Function are
                    // overwritten in place.
                    if (math.Operation[0] == "")
                    {
                        string tempFunction;
                        double tempResult;
                        DoubleMath.EvaluateFunction(state.PreFunction, state.Number, "RAD", out tempFunction, out tempResult);
                        state.PreFunction = tempFunction;
                        state.Number = tempResult;
                        math.Operand[0] = state.Number;
                        math.Operation[0] = function;
                        math.Bracket.Add(0);
                        math.Function[0] = state.PreFunction;
                    }
                    else
                    {
                        // Later operators append the operand, operator, bracket count and prefix
                        // function together. Evaluation then reduces whatever precedence allows,
                        // and the last remaining operand is shown as the running value.
                        math.Operand.Add(state.Number);
                        math.Operation.Add(function);
                        math.Bracket.Add(0);
                        math.Function.Add(state.PreFunction);
                        math.EvaluateExpression(opPrec, "RAD");
                        state.Number = math.Operand[math.Operand.Count - 1];
                    }
                    UpdateHistory();

                    state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                    state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                    SetDisplay();
                    state.PostFunction = "";

                    // Flags after an operator: the next digit starts a new number, and a second
                    // operator key counts as changing this one rather than adding another.
                    state.NewNumber = true;
                    state.OperationJustPressed = true;
                    state.BracketJustPressed = false;
                    state.OperationChanged = false;
                    state.PreFunction = "";
                    break;
                //case "±" - convert to opposite sign
                case "±":
                    if (state.BracketJustPressed == false)
                    {
                        //need to replace base at the same time
                        //display case 1
                        if (state.DisplayString.Contains("E") && state.NewNumber == false)
                        {
                            // While an exponent is being typed, ± flips the exponent's sign, so
                            // "2E+3" becomes "2E-3" and Number becomes 0.002. A string ending in
                            // the sign has no exponent digits yet, so Number is left alone.
                            state.DisplayString = state.DisplayString.Contains("E+") ? state.DisplayString.Replace("E+", "E-") : state.DisplayString.Replace("E-", "E+");
                            if (!state.DisplayString.EndsWith("+") && !state.DisplayString.EndsWith("-"))
                            {
                                try
                                {
                                    state.Number = Methods.StringToNumber(state.DisplayString);
                                }
                                catch
                                {
                                    // If the flipped string cannot be converted, the flip is
                                    // reversed so the display matches Number.
                                    state.DisplayString = state.DisplayString.Contains("E+") ? state.DisplayString.Replace("E+", "E-") : state.DisplayString.Replace("E-", "E+");
                                }

                                string displayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                                state.UpdateHistory = Methods.SetDigitGrouping(displayString, digGroup, CultureInfo.CurrentCulture);
                            }
                        }
                        //display case 2
                        else
                        {
                            // A leading minus is removed from both the display and the history
                            // entry.
                            if (state.DisplayString.StartsWith("-"))
                            {
                                state.Number = -1.0 * state.Number;
                                state.DisplayString = state.DisplayString.Remove(0, 1);
                                state.UpdateHistory = state.UpdateHistory.Remove(0, 1);
                            }
                            else if (state.DisplayString != "NaN")
                            {
                                // Any fresh number equal to 1, whether the initial value or a
                                // result, becomes "-0" with Number 0. The next digit then builds a
                                // negative number, because Number_Click turns "-0" plus 5 into
                                // "-5".
                                if (state.NewNumber == true && state.Number == 1)  //allow -1^
                                {
                                    state.Number = 0;
                                    state.DisplayString = "-0";
                                    state.UpdateHistory = "-0";
                                }
                                else
                                {
                                    state.Number = -1.0 * state.Number;
                                    state.DisplayString = "-" + state.DisplayString;
                                    state.UpdateHistory = "-" + state.UpdateHistory;
                                }
                            }
                        }
                        SetDisplay();
                        state.PostFunction = "";
                        // NewNumber is set to false so further digits extend the sign-changed
                        // entry instead of replacing it.
                        state.NewNumber = false;
                        state.OperationJustPressed = false;
                    }
                    break;
                //case "%" - multiply by last seen operand and divide by 100
                case "%":
                    // With no operator pending, the percentage is taken of the last answer: Answer
                    // 200 with 15 gives 30, which becomes both Answer and the first operand.
                    // Otherwise it is taken of the last stored operand, so "50 +" then 10 % gives
                    // 5.
                    if (math.Operation[0] == "")
                    {
                        state.Number = (state.Answer * state.Number) / 100.0;
                        state.Answer = state.Number;
                        math.Operand[0] = state.Number;
                    }
                    else
                    {
                        state.Number = (math.Operand[math.Operand.Count - 1] * state.Number) / 100.0;
                    }

                    state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                    SetDisplay();
                    // "%" normally waits as a post-function until the entry reaches history. Right
                    // after a bracket key, history already ends in the bracket, so the symbol is
                    // appended directly.
                    if (state.BracketJustPressed == false)
                    {
                        state.PostFunction += function;
                    }
                    else
                    {
                        state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                        state.HistoryString += function;
                        UpdateHistory();
                    }
                    state.NewNumber = true;
                    state.OperationJustPressed = false;
                    break;
                default:
                    break;
            }
            // Every function key ends by returning to the keypad from the constants or memory
            // panel.
            ResetKeypad();
            state.EqualsJustPressed = false;
        }
        #endregion

        #region Constants
        private void InsertConstant_Tap(object sender, GestureEventArgs e)
        {
            // Taps are ignored while favourites are in selection mode or right after a bracket
            // key.
            if (favouritesListBox.IsSelectionEnabled == false && state.BracketJustPressed == false)
            {
                if (state.EqualsJustPressed == true)
                {
                    ResetHistory();
                }

                ConstantItem i = (sender as FrameworkElement).DataContext as ConstantItem;
                // The history entry shows the constant's symbol, not its digits. The display shows
                // the value formatted with the current settings.
                state.Number = i.Value;
                state.UpdateHistory = i.Symbol;
                state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                SetDisplay();
                state.NewNumber = true;
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
                state.PreFunction = "";
                state.PostFunction = "";
                ResetKeypad();
            }
        }

        private void InsertConstantFromSearch_Tap(object sender, GestureEventArgs e)
        {
            if (state.BracketJustPressed == false)
            {
                if (state.EqualsJustPressed == true)
                {
                    ResetHistory();
                }

                // Same as inserting from the list, but the constant search is closed as well.
                ConstantItem i = (sender as FrameworkElement).DataContext as ConstantItem;
                state.Number = i.Value;
                state.UpdateHistory = i.Symbol;
                state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                SetDisplay();
                state.NewNumber = true;
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
                state.PreFunction = "";
                state.PostFunction = "";
                HideConstantsSearch();
                ResetKeypad();
            }
        }
        //context menu methods
        private void Favourites_Hold(object sender, GestureEventArgs e)
        {
            // Every favourite is dimmed through its bound Opacity and RectangleOpacity. The held
            // panel is kept bright, and the flag blocks the back-key branches while the menu is
            // open.
            contextMenuOpen = true;
            for (int i = 0; i < favouritesConstants.Count; i++)
            {
                favouritesConstants[i].Opacity = 0.5;
                favouritesConstants[i].RectangleOpacity = 0.3;
            }
            ((StackPanel)(sender)).Opacity = 1.0;

            mainPage.ApplicationBar.IsVisible = false;
            display.Opacity = 0.5;
            history.Opacity = 0.5;
            topButtons.Opacity = 0.5;
        }

        private void FavouritesMenu_Closed(object sender, RoutedEventArgs e)
        {
            contextMenuOpen = false;
            for (int i = 0; i < favouritesConstants.Count; i++)
            {
                favouritesConstants[i].Opacity = 1.0;
                // The rectangle goes back to 0.6 rather than 1.0, its normal value in the
                // favourites view.
                favouritesConstants[i].RectangleOpacity = 0.6;
            }
            mainPage.ApplicationBar.IsVisible = true;
            display.Opacity = 1.0;
            history.Opacity = 1.0;
            topButtons.Opacity = 1.0;
        }

        private void Constant_Hold(object sender, GestureEventArgs e)
        {
            contextMenuOpen = true;
            // Every group and every constant is dimmed. The held panel stays at full opacity.
            foreach (ConstantGroup g in constantsViewModel)
            {
                g.Opacity = 0.5;
                foreach (ConstantItem i in g)
                {
                    i.Opacity = 0.5;
                }
            }
            ((StackPanel)(sender)).Opacity = 1.0;
            mainPage.ApplicationBar.IsVisible = false;
            favouritesHeader.Opacity = 0.5;
            display.Opacity = 0.5;
            history.Opacity = 0.5;
            topButtons.Opacity = 0.5;

            ConstantItem ci = (sender as FrameworkElement).DataContext as ConstantItem;
            // The "add" menu entry is disabled when a favourite with the same Name already exists.
            // The match is by name, not by reference.
            for (int i = 0; i < favouritesConstants.Count; i++)
            {
                if (favouritesConstants[i].Name == ci.Name)
                {
                    ci.IsAddEnabled = false;
                    break;
                }
            }
        }

        private void ConstantMenu_Closed(object sender, RoutedEventArgs e)
        {
            contextMenuOpen = false;
            foreach (ConstantGroup g in constantsViewModel)
            {
                g.Opacity = 1.0;
                foreach (ConstantItem i in g)
                {
                    i.Opacity = 1.0;
                }
            }
            favouritesHeader.Opacity = 1.0;
            display.Opacity = 1.0;
            history.Opacity = 1.0;
            topButtons.Opacity = 1.0;
            // The bar stays hidden if the menu was opened from constant search, which keeps the
            // bar hidden.
            if (searchGrid.Opacity != 1.0)
            {
                mainPage.ApplicationBar.IsVisible = true;
            }

            ((sender as FrameworkElement).DataContext as ConstantItem).IsAddEnabled = true;
        }

        private void AddFavourite_Click(object sender, RoutedEventArgs e)
        {
            ConstantItem ci = (sender as FrameworkElement).DataContext as ConstantItem;
            // An empty list takes the constant directly and enables select, which was disabled
            // while nothing could be selected.
            if (favouritesConstants.Count == 0)
            {
                favouritesConstants.Add(ci);
                selectButton.IsEnabled = true;
            }
            else
            {
                // A name already in favourites leaves silently, without a toast.
                for (int i = 0; i < favouritesConstants.Count; i++)
                {
                    if (favouritesConstants[i].Name == ci.Name)
                    {
                        return;
                    }
                }
                int j;
                // The new constant goes in before the first favourite whose name compares greater
                // than or equal to it. With "Alpha" and "Gamma", "Beta" lands at index 1. Reaching
                // the end appends.
                for (j = 0; j < favouritesConstants.Count; j++)
                {
                    if (string.Compare(ci.Name, favouritesConstants[j].Name) < 1)
                    {
                        break;
                    }
                }
                favouritesConstants.Insert(j, ci);
            }

            ToastPrompt toast = new ToastPrompt();
            toast.Title = AppResources.ToastMessageAdded;
            toast.Message = ci.Name;
            toast.ImageSource = new BitmapImage(new Uri("/Images/ApplicationBar.Fav.png", UriKind.RelativeOrAbsolute));
            toast.Show();
        }

        private void DeleteFavourite_Click(object sender, RoutedEventArgs e)
        {
            ConstantItem ci = (sender as FrameworkElement).DataContext as ConstantItem;
            // Removing the last favourite disables select.
            favouritesConstants.Remove(ci);
            if (favouritesConstants.Count == 0)
            {
                selectButton.IsEnabled = false;
            }
        }

        //eventHandler for connectedness of multiselectlists
        private void Favourites_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unchecking the last item leaves selection mode and restores the favourites bar.
            if (favouritesListBox.SelectedItems.Count == 0)
            {
                favouritesListBox.IsSelectionEnabled = false;
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(viewAllButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                mainPage.ApplicationBar.Buttons.Add(searchButton);
                selectButton.IsEnabled = !(favouritesConstants.Count == 0);
                deleteButton.IsEnabled = false;
            }
            else
            {
                favouritesListBox.IsSelectionEnabled = true;
                // Any selection switches the bar to delete alone, rebuilt only when delete is not
                // already first.
                if (mainPage.ApplicationBar.Buttons[0] != deleteButton)
                {
                    mainPage.ApplicationBar.Buttons.Clear();
                    mainPage.ApplicationBar.MenuItems.Clear();
                    mainPage.ApplicationBar.Buttons.Add(deleteButton);
                }
                deleteButton.IsEnabled = true;
            }
        }

        private void ConstantsListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (constantsListSelector.SelectedItem != null)
            {
                // Selection is cleared at once so nothing stays highlighted. Inserting is handled
                // by the Tap handlers.
                constantsListSelector.SelectedItem = null;
            }
        }

        private void UnSelectConstants()
        {
            favouritesListBox.IsSelectionEnabled = false;
        }
        #endregion
        #region Memory
        private void InsertMemory_Tap(object sender, GestureEventArgs e)
        {
            // In selection mode a tap selects the cell and does not insert it. After a bracket key
            // the value is not inserted, but the panel still closes.
            if (memoryMultiselectList.IsSelectionEnabled == false)
            {
                if (state.BracketJustPressed == false)
                {
                    if (state.EqualsJustPressed == true)
                    {
                        ResetHistory();
                    }

                    // The cell's number is reformatted with the current settings, so the display
                    // does not reuse the cell's stored string.
                    DoubleMemory dm = (sender as FrameworkElement).DataContext as DoubleMemory;
                    state.Number = dm.Value;
                    state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                    state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                    SetDisplay();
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

        //memory cell context menu
        private void Memory_Hold(object sender, GestureEventArgs e)
        {
            // Dims every cell and its button through bound properties, keeps the held text bright,
            // and hides the bar and display.
            contextMenuOpen = true;
            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                memoryViewModel[i].Opacity = 0.5;
                memoryViewModel[i].ButtonOpacity = 0.5;
            }
            ((TextBlock)(sender)).Opacity = 1.0;

            mainPage.ApplicationBar.IsVisible = false;
            calcDisplay.Opacity = 0.5;
            topButtons.Opacity = 0.5;
        }

        private void MemoryMenu_Closed(object sender, RoutedEventArgs e)
        {
            contextMenuOpen = false;
            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                memoryViewModel[i].Opacity = 1.0;
                memoryViewModel[i].ButtonOpacity = 1.0;
            }
            mainPage.ApplicationBar.IsVisible = true;
            calcDisplay.Opacity = 1.0;
            topButtons.Opacity = 1.0;
        }

        private void CopyMemory_Click(object sender, RoutedEventArgs e)
        {
            // Clipboard and host store are filled the same way as Copy_Click: formatted text for
            // the system clipboard, the raw invariant number for Paste.
            Clipboard.SetText(((sender as FrameworkElement).DataContext as DoubleMemory).String);
            mainPage.clipboardNumber = ((sender as FrameworkElement).DataContext as DoubleMemory).Value.ToString(CultureInfo.InvariantCulture);
        }

        private void DeleteMemory_Click(object sender, RoutedEventArgs e)
        {
            DoubleMemory dm = (sender as FrameworkElement).DataContext as DoubleMemory;
            memoryViewModel.Remove(dm);

            // Clear and select are disabled once no cells are left, and sorting needs at least
            // two.
            if (memoryViewModel.Count == 0)
            {
                selectButton.IsEnabled = false;
                clearMemoryMenuItem.IsEnabled = false;
            }

            sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
            sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
        }

        //eventHandler for connectedness of multiselectlists
        private void Memory_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Entering selection swaps select for delete in the third slot, and the bar is rebuilt
            // only if that slot is not already delete. Delete is enabled only while something is
            // selected.
            if (memoryMultiselectList.IsSelectionEnabled == true)
            {
                if (mainPage.ApplicationBar.Buttons[2] != deleteButton)
                {
                    mainPage.ApplicationBar.Buttons.Clear();
                    mainPage.ApplicationBar.MenuItems.Clear();
                    mainPage.ApplicationBar.Buttons.Add(addButton);
                    mainPage.ApplicationBar.Buttons.Add(subtractButton);
                    mainPage.ApplicationBar.Buttons.Add(deleteButton);
                }
                deleteButton.IsEnabled = !(memoryMultiselectList.SelectedItems.Count == 0);
            }
            else
            {
                // Leaving selection rebuilds the full memory bar and menu, using the same enabling
                // rules as Memory_Click.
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
                    sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
                    sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
                }
            }
        }

        private void Memory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            deleteButton.IsEnabled = !(memoryMultiselectList.SelectedItems.Count == 0);
        }

        private void UnSelectMemory()
        {
            memoryMultiselectList.IsSelectionEnabled = false;
        }
        #endregion
        #region Display
        private void SetDisplay()
        {
            // The source line is the typed string grouped, plus the unit symbol. The target line
            // is computed fresh from Number with the same formula as elsewhere: with from.Value
            // 1000 and to.Value 1 (both offsets 0), 2.5 shows as 2500. Both lines are formatted
            // with the display settings.
            display.Text = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            display.Text += convertFrom.Symbol;
            string convertString = Methods.NumberToString((state.Number * convertFrom.Value + convertFrom.Offset - convertTo.Offset) / convertTo.Value, displayMode, decPlaces, removeZeros);
            convertToDisplay.Text = Methods.SetDigitGrouping(convertString, digGroup, CultureInfo.CurrentCulture);
            convertToDisplay.Text += convertTo.Symbol;
            // Font size starts at 53 and is fitted to each box's width by SetFontSize.
            display.FontSize = Methods.SetFontSize(display.Text, 53.0, display.Width);
            convertToDisplay.FontSize = Methods.SetFontSize(convertToDisplay.Text, 53.0, convertToDisplay.Width);
        }

        //updating history
        private void UpdateHistory()
        {
            // Layout is updated first so that ActualWidth includes the new text. The view then
            // scrolls to the right end, keeping the newest entry visible.
            history.Text = state.HistoryString;
            historyScrollViewer.UpdateLayout();
            historyScrollViewer.ScrollToHorizontalOffset(history.ActualWidth);
        }

        //reset history
        private void ResetHistory()
        {
            state.HistoryString = "";
            UpdateHistory();
        }

        private void ResetKeypad()
        {
            // Closes both selection modes, asks the host for its default bar, gives both panel
            // buttons their fixed colours back and shows the keypad. The pivot is unlocked and the
            // bar shown.
            UnSelectConstants();
            UnSelectMemory();

            mainPage.ResetApplicationBar();

            constants.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            constants.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));
            memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));

            topButtons.Opacity = 1.0;
            keypad.Opacity = 1.0;
            constantsGrid.Opacity = 0.0;
            memoryPad.Opacity = 0.0;
            topButtons.IsHitTestVisible = true;
            keypad.IsHitTestVisible = true;
            constantsGrid.IsHitTestVisible = false;
            memoryPad.IsHitTestVisible = false;

            mainPage.calcPivot.IsLocked = false;
            mainPage.ApplicationBar.IsVisible = true;
        }
        #endregion
        #region UnitSelection

        //unit selection tap event
        private void UnitItem_Tap(object sender, GestureEventArgs e)
        {
            // The tapped unit's group is looked up by its Group code among the category groups.
            // The change below uses that group's Code, Default and Name.
            UnitItem ui = (sender as FrameworkElement).DataContext as UnitItem;
            UnitGroup ug = null;
            for (int i = 0; i < unitsViewModel.Count; i++)
            {
                if (unitsViewModel[i].Code == ui.Group)
                {
                    ug = unitsViewModel[i];
                    break;
                }
            }

            if (convertFromSelected)
            {
                // Tapping the unit already on the chosen side changes nothing. Otherwise it
                // replaces that side, and if it belongs to another group, the other side switches
                // to that group's default unit so both units stay in one category.
                if (ui.Name != convertFrom.Name)
                {
                    convertFrom = ui;
                    convertFrom1.DataContext = convertFrom;
                    if (ug.Code != currentUnitGroup)
                    {
                        convertTo = ug.Default;
                        convertTo1.DataContext = convertTo;
                        currentUnitGroup = ug.Code;
                        filteredUnitsHeader.Text = ug.Name;
                    }
                    SetDisplay();
                    HideUnits();

                    SlideTransition slideMainPadTrans = new SlideTransition();
                    slideMainPadTrans.Mode = SlideTransitionMode.SlideUpFadeIn;

                    ITransition trans = slideMainPadTrans.GetTransition(mainPad);
                    trans.Completed += delegate
                    {
                        trans.Stop();
                        // After the slide, the filtered list is rebuilt only when the header's Tag
                        // shows it was built for another group. Rates are always recomputed
                        // because the source unit changed.
                        if (currentUnitGroup != filteredUnitsHeader.Tag.ToString())
                        {
                            filteredUnitsHeader.Tag = currentUnitGroup;
                            FilterUnits();
                        }
                        UpdateConversionRates();
                    };
                    trans.Begin();
                }
            }
            else
            {
                if (ui.Name != convertTo.Name)
                {
                    convertTo = ui;
                    convertTo1.DataContext = convertTo;
                    if (ug.Code != currentUnitGroup)
                    {
                        convertFrom = ug.Default;
                        convertFrom1.DataContext = convertFrom;
                        currentUnitGroup = ug.Code;
                        filteredUnitsHeader.Text = ug.Name;
                    }
                    SetDisplay();
                    HideUnits();

                    SlideTransition slideMainPadTrans = new SlideTransition();
                    slideMainPadTrans.Mode = SlideTransitionMode.SlideUpFadeIn;

                    ITransition trans = slideMainPadTrans.GetTransition(mainPad);
                    trans.Completed += delegate
                    {
                        trans.Stop();
                        // Rates depend only on the source unit, so a new target in the same group
                        // leaves them valid. They are recomputed only when the group, and with it
                        // the source, changed.
                        if (currentUnitGroup != filteredUnitsHeader.Tag.ToString())
                        {
                            filteredUnitsHeader.Tag = currentUnitGroup;
                            FilterUnits();
                            UpdateConversionRates();
                        }
                    };
                    trans.Begin();
                }
            }

            //Change focus to avoid text box stealing focus
            switchUnits.Focus();
        }

        //convertsHeader tap event
        private void ConvertHeader_Tap(object sender, GestureEventArgs e)
        {
            // The sender's name tells which header was tapped. With the list hidden, it opens for
            // that side. If the list is open for the other side, only the active side changes.
            // Tapping the active side again closes the list.
            bool fromSelection = (sender as TextBlock).Name == "convertFrom1";
            if (unitsView.Opacity == 0.0)
            {
                convertFromSelected = fromSelection;
                SetConvertHeaders();
                UnSelectMemory();
                UnSelectConstants();
                mainPage.ResetApplicationBar();
                unitsView.Opacity = 1.0;
                mainPad.Opacity = 0.0;
                unitsView.IsHitTestVisible = true;
                mainPad.IsHitTestVisible = false;
                display.IsHitTestVisible = false;
                convertToDisplay.IsHitTestVisible = false;
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                // A hidden full list means the group-filtered list is up, so the bar offers view
                // all; otherwise filter. Search is always added.
                if (unitsListSelector.Opacity == 0.0)
                {
                    mainPage.ApplicationBar.Buttons.Add(viewAllButton);
                }
                else
                {
                    mainPage.ApplicationBar.Buttons.Add(filterButton);
                }
                mainPage.ApplicationBar.Buttons.Add(searchButton);
                mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
                mainPage.calcPivot.IsLocked = true;
                mainPage.ApplicationBar.IsVisible = true;

                SlideTransition slideInUnitsView = new SlideTransition();
                slideInUnitsView.Mode = SlideTransitionMode.SlideUpFadeIn;

                ITransition trans = slideInUnitsView.GetTransition(unitsView);
                trans.Completed += delegate
                {
                    trans.Stop();
                };
                trans.Begin();
            }
            else if (fromSelection != convertFromSelected)
            {
                convertFromSelected = fromSelection;
                SetConvertHeaders();
            }
            else
            {
                HideUnits();
                SlideTransition slideMainPadTrans = new SlideTransition();
                slideMainPadTrans.Mode = SlideTransitionMode.SlideUpFadeIn;

                ITransition trans = slideMainPadTrans.GetTransition(mainPad);
                trans.Completed += delegate
                {
                    trans.Stop();
                };
                trans.Begin();
            }
        }

        //updating header colours
        private void SetConvertHeaders()
        {
            if (convertFromSelected)
            {
                // The side whose unit a tap will replace gets the accent colour. HideUnits gives
                // both headers the plain colour back.
                convertFrom1.Foreground = Application.Current.Resources["PhoneAccentBrush"] as Brush;
                convertTo1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            }
            else
            {
                convertFrom1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                convertTo1.Foreground = Application.Current.Resources["PhoneAccentBrush"] as Brush;
            }
        }

        //filter units
        private void FilterUnits()
        {
            // Copies the units of the first group whose Code matches currentUnitGroup. An unknown
            // code leaves the list empty.
            unitsViewModelFiltered.Clear();
            for (int i = 0; i < unitsViewModel.Count; i++)
            {
                if (unitsViewModel[i].Code == currentUnitGroup)
                {
                    foreach (UnitItem u in unitsViewModel[i])
                    {
                        unitsViewModelFiltered.Add(u);
                    }
                    break;
                }
            }
        }

        //update conversion rates
        private void UpdateConversionRates()
        {
            // Each label shows what one source unit equals in that unit, using the display formula
            // with n = 1. With a source Value of 1000 and an item Value of 1 (offsets 0), the
            // label reads "1", the source symbol, " = 1000" and the item's symbol. The number
            // always uses fixed point with 13 places and zero removal, whatever the display
            // settings.
            for (int i = 0; i < unitsViewModelFiltered.Count; i++)
            {
                unitsViewModelFiltered[i].Conversion = "1" + convertFrom.Symbol + " = ";
                double ans = (convertFrom.Value + convertFrom.Offset - unitsViewModelFiltered[i].Offset) / unitsViewModelFiltered[i].Value;
                string ansString = Methods.NumberToString(ans, "Fixed point", 13, true);
                ansString = Methods.SetDigitGrouping(ansString, digGroup, CultureInfo.CurrentCulture);
                unitsViewModelFiltered[i].Conversion += ansString;
                unitsViewModelFiltered[i].Conversion += unitsViewModelFiltered[i].Symbol;
            }
        }

        //hide units
        private void HideUnits()
        {
            // ResetKeypad runs first, so leaving the unit list always lands on the digit keypad.
            // Both headers lose the accent.
            ResetKeypad();
            mainPad.Opacity = 1.0;
            unitsView.Opacity = 0.0;
            mainPad.IsHitTestVisible = true;
            unitsView.IsHitTestVisible = false;
            display.IsHitTestVisible = true;
            convertToDisplay.IsHitTestVisible = true;
            convertFrom1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            convertTo1.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
        }

        private void UnitItemFromSearch_Tap(object sender, GestureEventArgs e)
        {
            // The same unit replacement as UnitItem_Tap, but from search results. The search grid
            // is also hidden and the content grid returned.
            UnitItem ui = (sender as FrameworkElement).DataContext as UnitItem;
            UnitGroup ug = null;
            for (int i = 0; i < unitsViewModel.Count; i++)
            {
                if (unitsViewModel[i].Code == ui.Group)
                {
                    ug = unitsViewModel[i];
                    break;
                }
            }

            if (convertFromSelected)
            {
                if (ui.Name != convertFrom.Name)
                {
                    convertFrom = ui;
                    convertFrom1.DataContext = convertFrom;
                    if (ug.Code != currentUnitGroup)
                    {
                        convertTo = ug.Default;
                        convertTo1.DataContext = convertTo;
                        currentUnitGroup = ug.Code;
                        filteredUnitsHeader.Text = ug.Name;
                    }
                    SetDisplay();
                    HideUnits();

                    ContentGrid.Opacity = 1.0;
                    searchGrid.Opacity = 0.0;
                    ContentGrid.IsHitTestVisible = true;
                    searchGrid.IsHitTestVisible = false;
                    searchUnitsListSelector.Opacity = 0.0;
                    searchUnitsListSelector.IsHitTestVisible = false;
                    mainPage.ApplicationBar.IsVisible = true;

                    SlideTransition slideOutSearch = new SlideTransition();
                    slideOutSearch.Mode = SlideTransitionMode.SlideDownFadeIn;

                    ITransition trans = slideOutSearch.GetTransition(ContentGrid);
                    trans.Completed += delegate
                    {
                        trans.Stop();
                        // Once the slide finishes, the query is cleared and the view refreshed. An
                        // empty query accepts nothing, so the result list empties before the next
                        // search.
                        searchTextBox.Text = "";
                        searchUnitsViewModel.View.Refresh();
                        if (currentUnitGroup != filteredUnitsHeader.Tag.ToString())
                        {
                            filteredUnitsHeader.Tag = currentUnitGroup;
                            FilterUnits();
                        }
                        UpdateConversionRates();
                    };
                    trans.Begin();
                }
            }
            else
            {
                if (ui.Name != convertTo.Name)
                {
                    convertTo = ui;
                    convertTo1.DataContext = convertTo;
                    if (ug.Code != currentUnitGroup)
                    {
                        convertFrom = ug.Default;
                        convertFrom1.DataContext = convertFrom;
                        currentUnitGroup = ug.Code;
                        filteredUnitsHeader.Text = ug.Name;
                    }
                    SetDisplay();
                    HideUnits();

                    ContentGrid.Opacity = 1.0;
                    searchGrid.Opacity = 0.0;
                    ContentGrid.IsHitTestVisible = true;
                    searchGrid.IsHitTestVisible = false;
                    searchUnitsListSelector.Opacity = 0.0;
                    searchUnitsListSelector.IsHitTestVisible = false;
                    mainPage.ApplicationBar.IsVisible = true;

                    SlideTransition slideOutSearch = new SlideTransition();
                    slideOutSearch.Mode = SlideTransitionMode.SlideDownFadeIn;

                    ITransition trans = slideOutSearch.GetTransition(ContentGrid);
                    trans.Completed += delegate
                    {
                        trans.Stop();
                        searchTextBox.Text = "";
                        searchUnitsViewModel.View.Refresh();
                        if (currentUnitGroup != filteredUnitsHeader.Tag.ToString())
                        {
                            filteredUnitsHeader.Tag = currentUnitGroup;
                            FilterUnits();
                            // As in UnitItem_Tap, rates are recomputed for a target change only
                            // when the group changed.
                            UpdateConversionRates();
                        }
                    };
                    trans.Begin();
                }
            }
        }

        private void UnitsListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (unitsListSelector.SelectedItem != null)
            {
                // Selections are cleared at once. Picking is done by the Tap handlers, so no item
                // stays highlighted.
                unitsListSelector.SelectedItem = null;
            }
        }

        private void FilteredUnitsListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (filteredUnitsListSelector.SelectedItem != null)
            {
                filteredUnitsListSelector.SelectedItem = null;
            }
        }

        //filter unitsview model from search
        private void SearchUnitsViewModel_Filter(object sender, FilterEventArgs e)
        {
            UnitItem u = e.Item as UnitItem;
            // The query is lowercased with the invariant culture and split on spaces. A query that
            // is only empty text accepts nothing. Otherwise every non-empty word must appear in
            // the unit's name or symbol, so extra spaces between words do no harm.
            string[] searchArray = searchTextBox.Text.ToLowerInvariant().Split(' ');

            if (searchArray.Length == 1 && searchArray[0] == "")
            {
                e.Accepted = false;
            }
            else if (u != null)
            {
                e.Accepted = true;

                foreach (string s in searchArray)
                {
                    if (!u.Name.ToLowerInvariant().Contains(s) && !u.Symbol.ToLowerInvariant().Contains(s) && s != "")
                    {
                        e.Accepted = false;
                        break;
                    }
                }
            }
        }

        //filter constantsviewmodel from search
        private void SearchConstantsViewModel_Filter(object sender, FilterEventArgs e)
        {
            ConstantItem c = e.Item as ConstantItem;
            // Same rule as the unit filter, except that a word may also match the constant's Units
            // text.
            string[] searchArray = searchTextBox.Text.ToLowerInvariant().Split(' ');

            if (searchArray.Length == 1 && searchArray[0] == "")
            {
                e.Accepted = false;
            }
            else if (c != null)
            {
                e.Accepted = true;

                foreach (string s in searchArray)
                {
                    if (!c.Name.ToLowerInvariant().Contains(s) && !c.Units.ToLowerInvariant().Contains(s) && !c.Symbol.ToLowerInvariant().Contains(s) && s != "")
                    {
                        e.Accepted = false;
                        break;
                    }
                }
            }
        }

        //when search text updated || unitsview filtered, update no results
        private void Search_KeyUp(object sender, KeyEventArgs e)
        {
            //super-hax to account for empty view delay
            if (e.Key == Key.Enter || (e.Key == Key.Back && searchTextBox.Text == ""))
            {
                // Views are refreshed only on Enter or on a backspace that empties the box. The
                // count is found by enumerating the view, since it exposes no count. "No results"
                // appears only for a non-empty query with nothing accepted.
                if (searchUnitsListSelector.Opacity == 1.0)
                {
                    searchUnitsViewModel.View.Refresh();

                    int itemsFound = 0;
                    foreach (object o in searchUnitsViewModel.View)
                    {
                        itemsFound++;
                    }

                    if (itemsFound == 0 && searchTextBox.Text != "")
                    {
                        noResults.Visibility = Visibility.Visible;
                        SlideTransition slideInNoResults = new SlideTransition();
                        slideInNoResults.Mode = SlideTransitionMode.SlideUpFadeIn;
                        ITransition trans = slideInNoResults.GetTransition(noResults);
                        trans.Completed += delegate
                        {
                            trans.Stop();
                        };
                        trans.Begin();
                    }
                    else
                    {
                        noResults.Visibility = Visibility.Collapsed;
                        SlideTransition slideInUnitsSearch = new SlideTransition();
                        slideInUnitsSearch.Mode = SlideTransitionMode.SlideUpFadeIn;
                        ITransition trans = slideInUnitsSearch.GetTransition(searchUnitsListSelector);
                        trans.Completed += delegate
                        {
                            trans.Stop();
                        };
                        trans.Begin();
                    }
                }
                // Checked separately from the units list. At most one result list is at full
                // opacity, chosen when search was opened.
                if (searchConstantsListSelector.Opacity == 1.0)
                {
                    searchConstantsViewModel.View.Refresh();

                    int itemsFound = 0;
                    foreach (object o in searchConstantsViewModel.View)
                    {
                        itemsFound++;
                    }

                    if (itemsFound == 0 && searchTextBox.Text != "")
                    {
                        noResults.Visibility = Visibility.Visible;
                        SlideTransition slideInNoResults = new SlideTransition();
                        slideInNoResults.Mode = SlideTransitionMode.SlideUpFadeIn;
                        ITransition trans = slideInNoResults.GetTransition(noResults);
                        trans.Completed += delegate
                        {
                            trans.Stop();
                        };
                        trans.Begin();
                    }
                    else
                    {
                        noResults.Visibility = Visibility.Collapsed;
                        SlideTransition slideInConstantsSearch = new SlideTransition();
                        slideInConstantsSearch.Mode = SlideTransitionMode.SlideUpFadeIn;
                        ITransition trans = slideInConstantsSearch.GetTransition(searchConstantsListSelector);
                        trans.Completed += delegate
                        {
                            trans.Stop();
                        };
                        trans.Begin();
                    }
                }
            }
        }

        private void HideUnitsSearch()
        {
            // Brings back the content grid and bar at once. The query is cleared and the view
            // refreshed only after the slide, so the results do not blank out mid-animation.
            ContentGrid.Opacity = 1.0;
            searchGrid.Opacity = 0.0;
            ContentGrid.IsHitTestVisible = true;
            searchGrid.IsHitTestVisible = false;
            searchUnitsListSelector.Opacity = 0.0;
            searchUnitsListSelector.IsHitTestVisible = false;
            mainPage.ApplicationBar.IsVisible = true;

            SlideTransition slideOutSearch = new SlideTransition();
            slideOutSearch.Mode = SlideTransitionMode.SlideDownFadeIn;

            ITransition trans = slideOutSearch.GetTransition(ContentGrid);
            trans.Completed += delegate
            {
                trans.Stop();
                searchTextBox.Text = "";
                searchUnitsViewModel.View.Refresh();
            };
            trans.Begin();
        }

        private void HideConstantsSearch()
        {
            // Same as HideUnitsSearch, for the constants result list.
            ContentGrid.Opacity = 1.0;
            searchGrid.Opacity = 0.0;
            ContentGrid.IsHitTestVisible = true;
            searchGrid.IsHitTestVisible = false;
            searchConstantsListSelector.Opacity = 0.0;
            searchConstantsListSelector.IsHitTestVisible = false;
            mainPage.ApplicationBar.IsVisible = true;

            SlideTransition slideOutSearch = new SlideTransition();
            slideOutSearch.Mode = SlideTransitionMode.SlideDownFadeIn;

            ITransition trans = slideOutSearch.GetTransition(ContentGrid);
            trans.Completed += delegate
            {
                trans.Stop();
                searchTextBox.Text = "";
                searchConstantsViewModel.View.Refresh();
            };
            trans.Begin();
        }

        private void SearchUnitsListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is cleared at once, so results act like taps rather than staying selected.
            if (searchUnitsListSelector.SelectedItem != null)
            {
                searchUnitsListSelector.SelectedItem = null;
            }
        }

        private void SearchConstantsListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (searchConstantsListSelector.SelectedItem != null)
            {
                searchConstantsListSelector.SelectedItem = null;
            }
        }
        #endregion
    }
}
