/*
 * Runs a scientific calculator panel inside the main page's pivot. The entry being typed lives in
 * a ScientificState (display text, parsed number, history text and "just pressed" flags), and the
 * pending expression lives in a DoubleMath made of parallel lists (Operand, Operation, Bracket,
 * Function). Key handlers edit the display text and parse it back into state.Number; operator,
 * bracket and equals handlers push values into the DoubleMath and call EvaluateExpression. Before
 * each operator, function or equals step, state and expression are snapshotted so Undo can pop
 * them. All of this, plus memory, favourite constants and the function-button layout, is read from
 * isolated storage in the constructor and written back on unload. The keypad, function, constants
 * and memory panels are switched by opacity and hit-testing, the shared application bar is rebuilt
 * for each panel, and the back key undoes one mode per press.
 */
using CalculatorLibrary;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using MathLibrary;
using Coding4Fun.Phone.Controls;
using Microsoft.Xna.Framework.GamerServices;
using TranslationLibrary;
using System.ComponentModel;
using System.Collections;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Calculator
{
	public partial class Scientific : UserControl
	{
		App app = Application.Current as App;
		/// <summary>
		/// The hosting MainPage is found through the root frame when the field is initialised, so
		/// the frame must already show a MainPage when this control is built; the constructor and
		/// most handlers use it without a null check.
		/// </summary>
		MainPage mainPage = (Application.Current.RootVisual as PhoneApplicationFrame).Content as MainPage;
		/// <summary>
		/// Settings are copied into the cached fields below in the constructor and compared against
		/// them again in LayoutRoot_Loaded, so a settings change takes effect only after the
		/// control reloads.
		/// </summary>
		Scientific_Settings settings = new Scientific_Settings();
		General_Settings genSettings = new General_Settings();
		/// <summary>
		/// These bar buttons and menu items are created once and then moved in and out of
		/// mainPage.ApplicationBar as panels change. Several handlers compare bar entries with them
		/// by reference, such as Buttons[0] == deleteButton, so they must never be replaced by new
		/// instances.
		/// </summary>
		ApplicationBarIconButton favButton = new ApplicationBarIconButton();
		ApplicationBarIconButton viewAllButton = new ApplicationBarIconButton();
		ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
		ApplicationBarIconButton selectButton = new ApplicationBarIconButton();
		ApplicationBarIconButton addButton = new ApplicationBarIconButton();
		ApplicationBarIconButton subtractButton = new ApplicationBarIconButton();
		ApplicationBarIconButton searchButton = new ApplicationBarIconButton();
		ApplicationBarMenuItem clearMemoryMenuItem = new ApplicationBarMenuItem();
		ApplicationBarMenuItem sortAscMenuItem = new ApplicationBarMenuItem();
		ApplicationBarMenuItem sortDescMenuItem = new ApplicationBarMenuItem();
		Random rand = new Random();
		DoubleMath math = new DoubleMath();
		/// <summary>
		/// Default state until ReadState replaces it. The arguments are, in order: number 0, answer
		/// 0, display "0", empty history, history entry "0", no postfix or prefix function,
		/// NewNumber true, and all four "just pressed" or "changed" flags false.
		/// </summary>
		ScientificState state = new ScientificState(0, 0, "0", "", "0", "", "", true, false, false, false, false);
		/// <summary>
		/// Undo stack kept as two parallel collections. Entry i of stateCollection and entry i of
		/// mathCollection belong together, so they are always pushed, popped, cleared and reloaded
		/// as a pair; Undo_Click indexes both with the last index of stateCollection.
		/// </summary>
		Collection<ScientificState> stateCollection = new Collection<ScientificState>();
		Collection<DoubleMath> mathCollection = new Collection<DoubleMath>();
		/// <summary>
		/// Newest result first; Equals_Click trims the list to 50 entries, and UpdateTiles reads
		/// the first five.
		/// </summary>
		ObservableCollection<Double_History> historyList = new ObservableCollection<Double_History>();
		/// <summary>
		/// Favourites are kept sorted by Name: ReadConstants sorts them on load and
		/// AddFavourite_Click inserts each new item at its sorted position.
		/// </summary>
		ObservableCollection<ConstantItem> favouritesConstants = new ObservableCollection<ConstantItem>();
		ConstantsByCategory constantsViewModel = new ConstantsByCategory();
		CompleteConstantsList completeConstantsList = new CompleteConstantsList();
		CollectionViewSource searchConstantsViewModel = new CollectionViewSource();
		/// <summary>
		/// Function-button layout: functionsViewModelA is one row of five items,
		/// functionsViewModelB is three rows of three, and functionsViewModel is seven rows of
		/// eight. ReadFunctionLayout binds each item to one named button by DataContext, so these
		/// shapes must hold.
		/// </summary>
		ObservableCollection<FunctionViewModelItem> functionsViewModelA = new ObservableCollection<FunctionViewModelItem>();
		ObservableCollection<FunctionViewModel> functionsViewModelB = new ObservableCollection<FunctionViewModel>();
		ObservableCollection<FunctionViewModel> functionsViewModel = new ObservableCollection<FunctionViewModel>();
		/// <summary>
		/// memoryViewModel holds the stored values shown in the memory list. memoryList is a plain
		/// copy of the values that the statistics functions work on, and it is rebuilt only when
		/// memoryChanged is true.
		/// </summary>
		SmartCollection<DoubleMemory> memoryViewModel = new SmartCollection<DoubleMemory>();
		List<double> memoryList = new List<double>();
		/// <summary>
		/// Neutral background restored to function buttons when a hold-and-swap ends.
		/// </summary>
		SolidColorBrush buttonsColorBrush = new SolidColorBrush(Color.FromArgb(255, 187, 187, 187));
		/// <summary>
		/// Button that was last long-pressed in swap mode. It stays a detached placeholder until
		/// Function_Hold replaces it.
		/// </summary>
		private Button holdFunctionButton = new Button();
		/// <summary>
		/// Starts true so that the first memory-function press builds memoryList.
		/// </summary>
		bool memoryChanged = true;
		/// <summary>
		/// Cached copies of the display and precedence settings that all formatting uses.
		/// LayoutRoot_Loaded refreshes them after a return from settings, while the F↔E toggle
		/// reads settings.DecPlaces directly.
		/// </summary>
		string degMode;
		bool opPrec;
		bool digGroup;
		string displayMode;
		int decPlaces;
		private bool removeZeros;
		/// <summary>
		/// functionJustHeld marks swap mode, where the next function tap exchanges two buttons.
		/// contextMenuOpen and groupViewOpen stop the back key from collapsing a panel while a
		/// context menu or the grouped jump list is showing.
		/// </summary>
		bool functionJustHeld = false;
		bool contextMenuOpen = false;
		bool groupViewOpen = false;
		/// <summary>
		/// Position in the list returned by Methods.Mode that the next "mode" press will show.
		/// </summary>
		int modalIndex;

        /// <summary>
        /// Caches settings, loads every persisted collection and then wires views and app-bar
        /// items. ItemsSource assignments come after the Read calls because ReadMemory replaces the
        /// memoryViewModel instance, so binding earlier would attach the list to the discarded
        /// empty collection.
        /// </summary>
        public Scientific()
        {
            InitializeComponent();

            degMode = settings.DegMode;
            opPrec = settings.OpPrec;
            digGroup = settings.DigGroup;
            displayMode = settings.DisplayMode;
            decPlaces = settings.DecPlaces;
            removeZeros = settings.RemoveZeros;

            // Items are in the order DEG, RAD, GRAD, so SelectedIndex and settings.DegModeInd
            // share the same numbering. The TwoWay binding writes the picker choice straight back
            // into settings, and Deg_SelectionChanged then refreshes the cached degMode.
            degModeListPicker.ItemsSource = new List<string> { AppResources.ScientificDEG, AppResources.ScientificRAD, AppResources.ScientificGRAD };
            degModeListPicker.SelectedIndex = settings.DegModeInd;
			var degModeIndBinding = new Binding("DegModeInd");
			degModeIndBinding.Source = settings;
			degModeIndBinding.Mode = BindingMode.TwoWay;
			degModeListPicker.SetBinding(ListPicker.SelectedIndexProperty, degModeIndBinding);

			// ReadState also calls UpdateHistory, which writes to the history TextBlock, so these
			// reads must run after InitializeComponent.
			ReadHistory();
            ReadState();
            ReadMath();
            ReadTempState();
            ReadMemory();
            ReadConstants();
            ReadFunctionLayout();

            favouritesListBox.ItemsSource = favouritesConstants;
            memoryMultiselectList.ItemsSource = memoryViewModel;

            // Memory statistics and the select, clear and sort commands are available only while
            // at least one value is stored.
            if (memoryViewModel.Count == 0)
            {
                memoryFunctions.Opacity = 0.5;
                memoryFunctions.IsHitTestVisible = false;
                selectButton.IsEnabled = false;	
                clearMemoryMenuItem.IsEnabled = false;
				sortAscMenuItem.IsEnabled = false;
				sortDescMenuItem.IsEnabled = false;
			}
			else
            {
                memoryFunctions.Opacity = 1;
                memoryFunctions.IsHitTestVisible = true;
                selectButton.IsEnabled = true;
                clearMemoryMenuItem.IsEnabled = true;
				sortAscMenuItem.IsEnabled = true;
				sortDescMenuItem.IsEnabled = true;
            }

            // Only the button label follows the current culture. Dot_Click always appends "." to
            // the display text, and the fraction and degree branches of GetNumberFromDisplay parse
            // with the invariant culture.
            decimalPoint.Content = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            SetDisplay();

            // Stored memory strings may have been formatted under older settings, so they are
            // rebuilt from their numeric values.
            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                string memoryStr = Methods.NumberToString(memoryViewModel[i].Value, displayMode, decPlaces, removeZeros);
                memoryViewModel[i].String = Methods.SetDigitGrouping(memoryStr, digGroup, CultureInfo.CurrentCulture);
            }

			// The history entry is regrouped only when it is a plain number in the current
			// culture. When it holds a symbol such as "π", a constant symbol or a memory-function
			// name, the parse throws and the text is left as it is.
			try
			{
                double.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            }
			catch
			{

            }

            // Search results are the full constants list shown through a filtered view.
            // SearchConstantsViewModel_Filter rejects every item while the search box is empty, so
            // the list starts out blank.
            constantsListSelector.ItemsSource = constantsViewModel;
			searchConstantsViewModel.Filter += SearchConstantsViewModel_Filter;
			searchConstantsViewModel.Source = completeConstantsList;
			searchConstantsListSelector.ItemsSource = searchConstantsViewModel.View;

            favButton.IconUri = new Uri("/Images/ApplicationBar.Fav.png", UriKind.Relative);
            favButton.Text = AppResources.AppBarFav;
			favButton.Click += FavButton_Click;

            viewAllButton.IconUri = new Uri("/Images/ApplicationBar.ViewAll.png", UriKind.Relative);
            viewAllButton.Text = AppResources.AppBarViewAll;
			viewAllButton.Click += ViewAllButton_Click;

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

			clearMemoryMenuItem.Text = AppResources.AppBarMemClear;
			clearMemoryMenuItem.Click += ClearMemoryMenuItem_Click;

			sortAscMenuItem.Text = AppResources.AppBarMemSortAsc;
			sortAscMenuItem.Click += SortMenuItem_Click;

			sortDescMenuItem.Text = AppResources.AppBarMemSortDesc;
			sortDescMenuItem.Click += SortMenuItem_Click;

			// Menu items left on the shared bar by another pivot page are cleared; the memory
			// panel adds its own when it opens.
			mainPage.ApplicationBar.MenuItems.Clear();
        }

		/// <summary>
		/// Scrolls the ScrollViewer inside the memory list back to the top, as after sorting.
		/// </summary>
		void ScrollMemoryToStart()
		{
			var scrollViewer = Methods.FindScrollViewer(memoryMultiselectList);
			scrollViewer.ScrollToVerticalOffset(0);
		}

		void ScrollMemoryToEnd()
		{
            // Layout is updated first so ScrollableHeight already includes a value that was just
            // added, letting the scroll reach that new last entry.
            memoryMultiselectList.UpdateLayout();
			var scrollViewer = Methods.FindScrollViewer(memoryMultiselectList);
			scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight);
		}

		/// <summary>
		/// Tracks the jump-list group view so that a back press closing it does not also collapse
		/// the constants panel.
		/// </summary>
		private void LongListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
		{
			groupViewOpen = true;
		}
		private void LongListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
		{
			groupViewOpen = false;
		}

		/// <summary>
		/// Runs on every load, including returns from the settings and recent pages, which MainPage
		/// marks with flags. It reapplies changed settings, reloads state after the recent page,
		/// and subscribes to the back key.
		/// </summary>
		private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
		{
			if (mainPage.navigatedToSettings)
            {
				opPrec = settings.OpPrec;

				// When the saved layout file is gone, the defaults are rebuilt. The collections
				// are cleared first because the default path of ReadFunctionLayout adds to the
				// existing collections instead of replacing them, which would otherwise append a
				// second set.
				if (!FileMethods.FileExists("Scientific/FunctionsA2.xml"))
				{
					functionsViewModel.Clear();
					functionsViewModelA.Clear();
					functionsViewModelB.Clear();
					ReadFunctionLayout();
                }

				// Display text and memory strings are regenerated only if a formatting setting
				// really changed.
				if (digGroup != settings.DigGroup || displayMode != settings.DisplayMode || decPlaces != settings.DecPlaces || removeZeros != settings.RemoveZeros)
				{
                    digGroup = settings.DigGroup;
                    displayMode = settings.DisplayMode;
                    decPlaces = settings.DecPlaces;
                    removeZeros = settings.RemoveZeros;

                    // With NewNumber true the display shows a computed value, so it is regenerated
                    // from state.Number. Text the user is still typing is kept as it is.
                    if (state.NewNumber)
						state.DisplayString = Methods.NumberToString(state.Number, displayMode, settings.DecPlaces, settings.RemoveZeros);
						
                    SetDisplay();

					for (int i = 0; i < memoryViewModel.Count; i++)
                    {
                        string memoryStr = Methods.NumberToString(memoryViewModel[i].Value, displayMode, settings.DecPlaces, settings.RemoveZeros);
                        memoryViewModel[i].String = Methods.SetDigitGrouping(memoryStr, digGroup, CultureInfo.CurrentCulture);
                    }
                }
            }
			// The recent page may have changed the saved state and history, so both are read again
			// from storage and the tile text is refreshed.
			if (mainPage.navigatedToRecent)
			{
				ReadState();
				ReadHistory();
				UpdateTiles();

				// The display is rebuilt only if formatting the number and formatting the reparsed
				// display text disagree. Text that cannot be parsed, such as "1°30'" or "1 1/2",
				// leaves displayStringFromStr empty, so it is replaced by the formatted number.
				string displayStringFromNumber = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
				string displayStringFromStr = "";

				try
				{
					displayStringFromStr = Methods.NumberToString(double.Parse(state.DisplayString, CultureInfo.InvariantCulture), displayMode, decPlaces, removeZeros);
				}
				catch
				{

				}

                if (displayStringFromNumber != displayStringFromStr)
                {
					state.DisplayString = displayStringFromNumber;
					SetDisplay();
                }
            }
			// Shared tail for both returns: the number in the history entry is regrouped, the
			// control is shown again, and both flags are cleared so the next load does not repeat
			// this work.
			if (mainPage.navigatedToSettings || mainPage.navigatedToRecent)
			{
				try
				{
					double.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                    state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                }
				catch
				{

				}

                LayoutRoot.Opacity = 1;
				mainPage.navigatedToSettings = false;
				mainPage.navigatedToRecent = false;
			}
			if (mainPage.calcPivot.SelectedIndex == 0)
			{
				mainPage.ApplicationBar.IsVisible = true;
			}
			// Subscribed on each load and removed on each unload, so the handler is attached once
			// and only while this panel is live.
			mainPage.BackKeyPress += OnBackKeyPress;	
		}

		/// <summary>
		/// Persists everything when the control leaves the tree. State and history are skipped when
		/// leaving for the recent page, because the next load reads them back from storage whatever
		/// that page left there.
		/// </summary>
		private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
		{
			if (!mainPage.navigatedToRecent)
			{
                SaveHistory();
                SaveState();
			}
            SaveMath();
            SaveTempState();
            SaveMemory();
            SaveConstants();
            SaveFunctionLayout();

			mainPage.BackKeyPress -= OnBackKeyPress;
		}

		/// <summary>
		/// Back-key handling unwinds one mode per press, in this priority order: constants search,
		/// function-button swap, clear overlay, favourites selection, memory selection, and any
		/// non-keypad panel. Each matching branch cancels the navigation and returns. While a
		/// context menu is open most branches are skipped and the press is left alone.
		/// </summary>
		private void OnBackKeyPress(object sender, CancelEventArgs e)
		{
			if (searchGrid.Opacity == 1 && !contextMenuOpen)
			{
				noResults.Visibility = System.Windows.Visibility.Collapsed;

				HideConstantsSearch();

				e.Cancel = true;

				return;
			}

			if (functionJustHeld)
			{
				holdFunctionButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
				holdFunctionButton.Background = buttonsColorBrush;
				functionJustHeld = false;

				constants.Opacity = 1;
				memory.Opacity = 1;
				clear.Opacity = 1;
				calcDisplay.Opacity = 1;
				numberPad.Opacity = 1;
				equalsButton.Opacity = 1;

				constants.IsHitTestVisible = true;
				memory.IsHitTestVisible = true;
				clear.IsHitTestVisible = true;
				calcDisplay.IsHitTestVisible = true;
				numberPad.IsHitTestVisible = true;
				equalsButton.IsHitTestVisible = true;
				
				mainPage.ApplicationBar.IsVisible = true;

				if (keypad.Opacity != 0)
				{
					mainPage.calcPivot.IsLocked = false;
				}

				e.Cancel = true;
				
				return;
			}

			if (clearButtons.Opacity == 1 && !contextMenuOpen)
			{
				ResetClear();

				e.Cancel = true;
				
				return;
			}

			if (favouritesListBox.IsSelectionEnabled && !contextMenuOpen)
			{
				UnSelectConstants();
				mainPage.ApplicationBar.Buttons.Clear();
				mainPage.ApplicationBar.MenuItems.Clear();
				mainPage.ApplicationBar.Buttons.Add(viewAllButton);
				mainPage.ApplicationBar.Buttons.Add(selectButton);
				mainPage.ApplicationBar.Buttons.Add(searchButton);
				// The select button is useful only if there is at least one favourite.
				selectButton.IsEnabled = favouritesConstants.Count == 0 ? false : true;
				deleteButton.IsEnabled = false;

				e.Cancel = true;
				
				return;
			}

			if (memoryMultiselectList.IsSelectionEnabled && !contextMenuOpen)
			{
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
					// Sorting needs at least two values.
					sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
					sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
				}

				e.Cancel = true;
				
				return;
			}

			if (keypad.Opacity == 0 && !contextMenuOpen && !groupViewOpen)
			{
				ResetKeypad();

				e.Cancel = true;
				
				return;
			}
		}

        /// <summary>
        /// Completion callback for a Guide message box; it ends the asynchronous call.
        /// </summary>
        void MessageBoxClosed(IAsyncResult ar)
        {
            Guide.EndShowMessageBox(ar);
        }

        /// <summary>
        /// Switches the constants panel from the full list to favourites. The two Insert(0, …)
        /// calls in this order leave the bar as viewAll, select and then the remaining search
        /// button.
        /// </summary>
        void FavButton_Click(object sender, EventArgs e)
		{
			favouritesGrid.Opacity = 1;
			constantsListSelector.Opacity = 0;
			favouritesGrid.IsHitTestVisible = true;
			constantsListSelector.IsHitTestVisible = false;

			mainPage.ApplicationBar.Buttons.Remove(favButton);
			mainPage.ApplicationBar.Buttons.Insert(0, selectButton);
			mainPage.ApplicationBar.Buttons.Insert(0, viewAllButton);
			
            var transition = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
            var slideUpTransition = transition.GetTransition(favouritesGrid);
            // Each transition stops itself once completed so the element is left in its final
            // state.
            slideUpTransition.Completed += delegate
            {
                slideUpTransition.Stop();
            };
            slideUpTransition.Begin();
        }

        /// <summary>
        /// Reverse of FavButton_Click: shows the full list and puts the favourites button back at
        /// the front of the bar.
        /// </summary>
        void ViewAllButton_Click(object sender, EventArgs e)
		{
			favouritesGrid.Opacity = 0;
			constantsListSelector.Opacity = 1;
			favouritesGrid.IsHitTestVisible = false;
			constantsListSelector.IsHitTestVisible = true;

			mainPage.ApplicationBar.Buttons.Remove(selectButton);
			mainPage.ApplicationBar.Buttons.Remove(viewAllButton);
			mainPage.ApplicationBar.Buttons.Insert(0, favButton);
			
            var transition = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
            var slideUpTransition = transition.GetTransition(constantsListSelector);
            slideUpTransition.Completed += delegate
            {
                slideUpTransition.Stop();
            };
            slideUpTransition.Begin();
        }

        /// <summary>
        /// Deletes the selected favourites or memory entries, depending on which panel is visible.
        /// The selection is copied to a separate list first, because removing items from the source
        /// collection also removes them from SelectedItems while it is being walked.
        /// </summary>
        void DeleteButton_Click(object sender, EventArgs e)
		{
			if (constantsGrid.Opacity == 1)
			{
				IList selItems = favouritesListBox.SelectedItems;
				List<ConstantItem> tmpItems = new List<ConstantItem>();
				for (int i = 0; i < selItems.Count; i++)
				{
					tmpItems.Add((ConstantItem)selItems[i]);
				}
				foreach (ConstantItem item in tmpItems)
				{
					favouritesConstants.Remove(item);
				}
			}
			else if (memoryPad.Opacity == 1)
			{
				IList selItems = memoryMultiselectList.SelectedItems;
				List<DoubleMemory> tmpItems = new List<DoubleMemory>();
                for (int i = 0; i < selItems.Count; i++)
				{
					tmpItems.Add((DoubleMemory)selItems[i]);
				}
				foreach (DoubleMemory item in tmpItems)
				{
					memoryViewModel.Remove(item);
				}

                memoryChanged = true;
			}
		}

		/// <summary>
		/// Enters multi-select mode for whichever list is visible. For memory, the bar is rebuilt
		/// in Memory_IsSelectionEnabledChanged; for favourites, the bar becomes a single delete
		/// button that stays disabled until something is selected.
		/// </summary>
		void SelectButton_Click(object sender, EventArgs e)
		{
			if (memoryPad.Opacity == 1)
				memoryMultiselectList.IsSelectionEnabled = true;
			else if (constantsGrid.Opacity == 1)
			{
				favouritesListBox.IsSelectionEnabled = true;
				mainPage.ApplicationBar.Buttons.Clear();
				mainPage.ApplicationBar.MenuItems.Clear();
				mainPage.ApplicationBar.Buttons.Add(deleteButton);
				deleteButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// With entries selected, the current number is added to each of them; for example, a
		/// selected 5 with state.Number 3 becomes 8. Without a selection, the current number is
		/// appended as a new entry and scrolled into view.
		/// </summary>
		void AddButton_Click(object sender, EventArgs e)
		{
			if (memoryMultiselectList.SelectedItems.Count > 0)
			{
				IList items = memoryMultiselectList.SelectedItems;

				for (int i = 0; i < items.Count; i ++)
				{
					DoubleMemory item = items[i] as DoubleMemory;
					item.Value += state.Number;
					item.String = Methods.SetDigitGrouping(Methods.NumberToString(item.Value, displayMode, decPlaces, removeZeros), digGroup, CultureInfo.CurrentCulture);
				}
			}
			else
            {
				string displayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
				
				memoryViewModel.Add(new DoubleMemory(state.Number, Methods.SetDigitGrouping(displayString, digGroup, CultureInfo.CurrentCulture)));

				ScrollMemoryToEnd();
			}
			
            memoryFunctions.Opacity = 1;
            memoryFunctions.IsHitTestVisible = true;
            selectButton.IsEnabled = true;
			clearMemoryMenuItem.IsEnabled = true;
			sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
			sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
			memoryChanged = true;
		}

        /// <summary>
        /// Mirror of AddButton_Click: selected entries are reduced by the current number, and
        /// without a selection the negated number is stored, so 4 is stored as -4.
        /// </summary>
        void SubtractButton_Click(object sender, EventArgs e)
        {	
			if (memoryMultiselectList.SelectedItems.Count > 0)
			{
				IList items = memoryMultiselectList.SelectedItems;

				for (int i = 0; i < items.Count; i++)
				{
					DoubleMemory item = items[i] as DoubleMemory;
					item.Value -= state.Number;
					item.String = Methods.SetDigitGrouping(Methods.NumberToString(item.Value, displayMode, decPlaces, removeZeros), digGroup, CultureInfo.CurrentCulture);
				}
			}
			else
            {
				string displayString = Methods.NumberToString(-state.Number, displayMode, decPlaces, removeZeros);
				
				memoryViewModel.Add(new DoubleMemory(-state.Number, Methods.SetDigitGrouping(displayString, digGroup, CultureInfo.CurrentCulture)));
				
                ScrollMemoryToEnd();
            }

            memoryFunctions.Opacity = 1;
            memoryFunctions.IsHitTestVisible = true;
            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
			sortAscMenuItem.IsEnabled = true;
			sortDescMenuItem.IsEnabled = true;
			memoryChanged = true;
        }

        /// <summary>
        /// Opens the constants search over the whole content area and hides the app bar until
        /// HideConstantsSearch runs.
        /// </summary>
        void SearchButton_Click(object sender, EventArgs e)
        {
			searchTextBox.Text = "";
			searchTextBox.Focus();

			ContentGrid.Opacity = 0;
			searchGrid.Opacity = 1;
			ContentGrid.IsHitTestVisible = false;
			searchGrid.IsHitTestVisible = true;
			mainPage.ApplicationBar.IsVisible = false;


			SlideTransition transition = new SlideTransition { Mode = SlideTransitionMode.SlideDownFadeIn };
			ITransition slideLeftTransition = transition.GetTransition(searchGrid);
			slideLeftTransition.Completed += delegate
			{
				slideLeftTransition.Stop();
			};
			slideLeftTransition.Begin();
		}

		/// <summary>
		/// Empties memory, leaves selection mode and disables the commands that need stored values.
		/// </summary>
		void ClearMemoryMenuItem_Click(object sender, EventArgs e)
		{
			memoryViewModel.Clear();

			// If the bar still leads with the delete button, it is rebuilt as add, subtract and
			// select.
			if (mainPage.ApplicationBar.Buttons[0] == deleteButton)
			{
				mainPage.ApplicationBar.Buttons.Clear();
				mainPage.ApplicationBar.Buttons.Add(addButton);
				mainPage.ApplicationBar.Buttons.Add(subtractButton);
				mainPage.ApplicationBar.Buttons.Add(selectButton);
			}
			if (memoryMultiselectList.IsSelectionEnabled)
			{
				memoryMultiselectList.IsSelectionEnabled = false;
			}

			memoryFunctions.Opacity = 0.5;
			memoryFunctions.IsHitTestVisible = false;
			selectButton.IsEnabled = false;
			clearMemoryMenuItem.IsEnabled = false;
			sortAscMenuItem.IsEnabled = false;
			sortDescMenuItem.IsEnabled = false;
			memoryChanged = true;
		}

		/// <summary>
		/// Sorts with DoubleMemory's own comparison; descending order is the ascending result
		/// reversed. The sender is compared with the stored menu item by reference to choose the
		/// direction.
		/// </summary>
		void SortMenuItem_Click(object sender, EventArgs e)
		{
			List<DoubleMemory> tmp = new List<DoubleMemory>();
			for (int i = 0; i < memoryViewModel.Count; i++)
				tmp.Add(memoryViewModel[i]);
			
			tmp.Sort();
			
			if ((ApplicationBarMenuItem)sender == sortDescMenuItem)
				tmp.Reverse();

            // Clear followed by AddRange replaces the contents of the SmartCollection while
            // keeping the same instance bound to the list.
            memoryViewModel.Clear();
			memoryViewModel.AddRange(tmp); 

			ScrollMemoryToStart();
		}

		/// <summary>
		/// Each Save method writes to the same file name that its matching Read method loads.
		/// </summary>
		public void SaveHistory()
		{
			FileMethods.SaveToIsolatedStorage(historyList, "Scientific/History1.xml");
		}

		public void SaveState()
		{
			FileMethods.SaveToIsolatedStorage(state, "Scientific/State.xml");
		}

		public void SaveMath()
		{
			FileMethods.SaveToIsolatedStorage(math, "Scientific/Math.xml");
		}

		public void SaveTempState()
		{
			FileMethods.SaveToIsolatedStorage(stateCollection, "Scientific/TempState.xml");
			FileMethods.SaveToIsolatedStorage(mathCollection, "Scientific/TempMath.xml");
		}

		public void SaveMemory()
		{
			FileMethods.SaveToIsolatedStorage(memoryViewModel, "DoubleMemory.xml");
		}

		/// <summary>
		/// Only constant codes are stored; ReadConstants turns them back into items through
		/// Constants.Dict.
		/// </summary>
		public void SaveConstants()
		{
			List<string> tmp = new List<string>();
			foreach (var item in favouritesConstants)
				tmp.Add(item.Code);

			FileMethods.SaveToIsolatedStorage(tmp, "FavouritesConstants1.xml");
		}

        /// <summary>
        /// All three layout collections are saved; ReadFunctionLayout falls back to defaults if any
        /// one of the three files fails to load.
        /// </summary>
        public void SaveFunctionLayout()
        {
            FileMethods.SaveToIsolatedStorage(functionsViewModelA, "Scientific/FunctionsA2.xml");
            FileMethods.SaveToIsolatedStorage(functionsViewModelB, "Scientific/FunctionsB2.xml");
            FileMethods.SaveToIsolatedStorage(functionsViewModel, "Scientific/Functions2.xml");
        }

        /// <summary>
        /// When the file is missing or unreadable, the empty list from the field initialiser is
        /// kept.
        /// </summary>
        private void ReadHistory()
        {
            try
            {
            	historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Double_History>>("Scientific/History1.xml");
            }
            catch
            {

            }
        }

        /// <summary>
        /// After loading, the saved history text is shown right away.
        /// </summary>
        private void ReadState()
        {
            try
            {
                state = FileMethods.ReadFromIsolatedStorage<ScientificState>("Scientific/State.xml");
            }
            catch
            {

            }

            UpdateHistory();
        }

        /// <summary>
        /// When no saved expression can be read, every list gets one neutral entry. The handlers
        /// index Operation[0], Operation[Count - 1] and Bracket[Count - 1] directly, and an empty
        /// Operation[0] means that no operator has been entered, so these lists must never be
        /// empty.
        /// </summary>
        private void ReadMath()
        {
			try
			{
                math = FileMethods.ReadFromIsolatedStorage<DoubleMath>("Scientific/Math.xml");
            }
			catch
			{	
				math.Bracket = new List<int> { 0 };
                math.Operand = new List<double> { 0 };
                math.Operation = new List<string> { "" };
                math.Function = new List<string> { "" };
            }
        }

        /// <summary>
        /// Both undo collections are reset together on any failure, so they always keep the same
        /// length.
        /// </summary>
        private void ReadTempState()
		{
			try
			{
                stateCollection = FileMethods.ReadFromIsolatedStorage<Collection<ScientificState>>("Scientific/TempState.xml");
                mathCollection = FileMethods.ReadFromIsolatedStorage<Collection<DoubleMath>>("Scientific/TempMath.xml");
            }
			catch
			{
				stateCollection = new Collection<ScientificState>();
				mathCollection = new Collection<DoubleMath>();
			}
        }

        /// <summary>
        /// When the file cannot be read, the empty collection from the field initialiser is kept.
        /// </summary>
        private void ReadMemory()
        {
			try
			{
                memoryViewModel = FileMethods.ReadFromIsolatedStorage<SmartCollection<DoubleMemory>>("DoubleMemory.xml");
            }
			catch
			{

            }
        }

		/// <summary>
		/// Rebuilds favourites from stored codes, sorted by Name with a culture-aware compare. The
		/// codes are looked up outside the try block, so each stored code must be a key of
		/// Constants.Dict.
		/// </summary>
		private void ReadConstants()
		{
			List<string> tmpSel = new List<string>();
			try
			{
				tmpSel = FileMethods.ReadFromIsolatedStorage<List<string>>("FavouritesConstants1.xml");
			}
			catch
			{

			}
			List<ConstantItem> tmp = new List<ConstantItem>();

			foreach (string item in tmpSel)
			{
				tmp.Add(Constants.Dict[item]);
			}
			tmp.Sort(delegate(ConstantItem x, ConstantItem y) { 
				return string.Compare(x.Name, y.Name); } );

			foreach (ConstantItem item in tmp)
			{
				favouritesConstants.Add(item);
			}
		}

        /// <summary>
        /// Loads the three layout collections. If any read throws, it builds the default layout
        /// from label and font-size tables that match in shape, then binds every named button to
        /// its item.
        /// </summary>
        private void ReadFunctionLayout()
        {
			try
			{
                functionsViewModelA = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModelItem>>("Scientific/FunctionsA2.xml");
                functionsViewModelB = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModel>>("Scientific/FunctionsB2.xml");
                functionsViewModel = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModel>>("Scientific/Functions2.xml");
            }
			catch
			{
                string[][] functionStringA = new string[][]
                    {new string[] { "xⁿ", "÷", "×", "-", "+" },
					new string[] { "(", ")", "eⁿ" },
					new string[] { "sin", "cos", "tan" },
					new string[] { "±", "a b/c", "√" }};
                string[][] functionStringB = new string[][]
                    {new string[] {"x²", "x³", "x⁻¹", "cosec", "sec", "cot", "2ⁿ", "log₂"}, 
                    new string[] {"sin⁻¹", "cos⁻¹", "tan⁻¹", "cosec⁻¹", "sec⁻¹", "cot⁻¹", "8ⁿ", "log₈"},
                    new string[] {"sinh", "cosh", "tanh", "cosech", "sech", "coth", "10ⁿ", "log₁₀"},
                    new string[] {"sinh⁻¹", "cosh⁻¹", "tanh⁻¹", "cosech⁻¹", "sech⁻¹", "coth⁻¹", "16ⁿ", "log₁₆"},
                    new string[] {"ln", "logₓ", "³√", "ⁿ√", "ceil", "mod", "frac", "abs"},
					new string[] {"rand", "e", "n!", "ⁿCᵣ", "floor", "r→d", "d↔° ' \"", "π/2"},
					new string[] { "ans", "π", "%", "ⁿPᵣ", "F↔E", "d→r", "° ' \"", "2π" }};
                // Font sizes line up with the label tables position by position. A longer label
                // gets a smaller size; for example, "cosech⁻¹" at row 3, column 3 uses 24.
                double[][] fontSizesA = new double[][]
                    {new double[] { 32, 32, 32, 32, 32 },
					new double[] { 32, 32, 32 },
					new double[] { 32, 32, 32 },
					new double[] { 32, 32, 32 }};
                double[][] fontSizesB = new double[][]
                    {new double[] {32, 32, 32, 32, 32, 32, 32, 32}, 
                    new double[] {32, 32, 32, 28, 32, 32, 32, 32},
                    new double[] {32, 32, 32, 30, 32, 32, 32, 32},
                    new double[] {32, 32, 32, 24, 32, 32, 32, 32},
                    new double[] {32, 32, 32, 32, 32, 32, 32, 32},
                    new double[] {32, 32, 32, 32, 32, 32, 30, 32},
					new double[] {32, 32, 32, 32, 32, 32, 32, 32}};

				for (int j = 0; j < functionStringA[0].Length; j++)
				{
					functionsViewModelA.Add(new FunctionViewModelItem(functionStringA[0][j], fontSizesA[0][j]));
				}

                // Rows 1 to 3 of functionStringA become the three rows of functionsViewModelB. The
                // inner bound uses the length of row 1 (3), which is also the length of rows 2 and
                // 3.
                for (int i = 0; i < 3; i++)
                {
                    functionsViewModelB.Add(new FunctionViewModel());
                    functionsViewModelB[i].Collection = new ObservableCollection<FunctionViewModelItem>();
                    for (int j = 0; j < functionStringA[1].Length; j++)
                    {
                        functionsViewModelB[i].Collection.Add(new FunctionViewModelItem(functionStringA[i + 1][j], fontSizesA[i + 1][j]));
                    }
                }
                for (int i = 0; i < 7; i++)
                {
                    functionsViewModel.Add(new FunctionViewModel());
                    functionsViewModel[i].Collection = new ObservableCollection<FunctionViewModelItem>();
                    for (int j = 0; j < functionStringB[0].Length; j++)
                    {
                        functionsViewModel[i].Collection.Add(new FunctionViewModelItem(functionStringB[i][j], fontSizesB[i][j]));
                    }
                }
            }

			// Fixed DataContext bindings. They expect at least five items in A, three rows of
			// three in B and seven rows of eight in functionsViewModel, which a saved file must
			// also provide.
			f0.DataContext = functionsViewModelA[0];
			f1.DataContext = functionsViewModelA[1];
			f2.DataContext = functionsViewModelA[2];
			f3.DataContext = functionsViewModelA[3];
			f4.DataContext = functionsViewModelA[4];
			f00.DataContext = functionsViewModelB[0].Collection[0];
			f01.DataContext = functionsViewModelB[0].Collection[1];
			f02.DataContext = functionsViewModelB[0].Collection[2];
			f10.DataContext = functionsViewModelB[1].Collection[0];
			f11.DataContext = functionsViewModelB[1].Collection[1];
			f12.DataContext = functionsViewModelB[1].Collection[2];
			f20.DataContext = functionsViewModelB[2].Collection[0];
			f21.DataContext = functionsViewModelB[2].Collection[1];
			f22.DataContext = functionsViewModelB[2].Collection[2];
			ff00.DataContext = functionsViewModel[0].Collection[0];
			ff01.DataContext = functionsViewModel[0].Collection[1];
			ff02.DataContext = functionsViewModel[0].Collection[2];
			ff03.DataContext = functionsViewModel[0].Collection[3];
			ff04.DataContext = functionsViewModel[0].Collection[4];
			ff05.DataContext = functionsViewModel[0].Collection[5];
			ff06.DataContext = functionsViewModel[0].Collection[6];
			ff07.DataContext = functionsViewModel[0].Collection[7];
			ff10.DataContext = functionsViewModel[1].Collection[0];
			ff11.DataContext = functionsViewModel[1].Collection[1];
			ff12.DataContext = functionsViewModel[1].Collection[2];
			ff13.DataContext = functionsViewModel[1].Collection[3];
			ff14.DataContext = functionsViewModel[1].Collection[4];
			ff15.DataContext = functionsViewModel[1].Collection[5];
			ff16.DataContext = functionsViewModel[1].Collection[6];
			ff17.DataContext = functionsViewModel[1].Collection[7];
			ff20.DataContext = functionsViewModel[2].Collection[0];
			ff21.DataContext = functionsViewModel[2].Collection[1];
			ff22.DataContext = functionsViewModel[2].Collection[2];
			ff23.DataContext = functionsViewModel[2].Collection[3];
			ff24.DataContext = functionsViewModel[2].Collection[4];
			ff25.DataContext = functionsViewModel[2].Collection[5];
			ff26.DataContext = functionsViewModel[2].Collection[6];
			ff27.DataContext = functionsViewModel[2].Collection[7];
			ff30.DataContext = functionsViewModel[3].Collection[0];
			ff31.DataContext = functionsViewModel[3].Collection[1];
			ff32.DataContext = functionsViewModel[3].Collection[2];
			ff33.DataContext = functionsViewModel[3].Collection[3];
			ff34.DataContext = functionsViewModel[3].Collection[4];
			ff35.DataContext = functionsViewModel[3].Collection[5];
			ff36.DataContext = functionsViewModel[3].Collection[6];
			ff37.DataContext = functionsViewModel[3].Collection[7];
			ff40.DataContext = functionsViewModel[4].Collection[0];
			ff41.DataContext = functionsViewModel[4].Collection[1];
			ff42.DataContext = functionsViewModel[4].Collection[2];
			ff43.DataContext = functionsViewModel[4].Collection[3];
			ff44.DataContext = functionsViewModel[4].Collection[4];
			ff45.DataContext = functionsViewModel[4].Collection[5];
			ff46.DataContext = functionsViewModel[4].Collection[6];
			ff47.DataContext = functionsViewModel[4].Collection[7];
			ff50.DataContext = functionsViewModel[5].Collection[0];
			ff51.DataContext = functionsViewModel[5].Collection[1];
			ff52.DataContext = functionsViewModel[5].Collection[2];
			ff53.DataContext = functionsViewModel[5].Collection[3];
			ff54.DataContext = functionsViewModel[5].Collection[4];
			ff55.DataContext = functionsViewModel[5].Collection[5];
			ff56.DataContext = functionsViewModel[5].Collection[6];
			ff57.DataContext = functionsViewModel[5].Collection[7];
			ff60.DataContext = functionsViewModel[6].Collection[0];
			ff61.DataContext = functionsViewModel[6].Collection[1];
			ff62.DataContext = functionsViewModel[6].Collection[2];
			ff63.DataContext = functionsViewModel[6].Collection[3];
			ff64.DataContext = functionsViewModel[6].Collection[4];
			ff65.DataContext = functionsViewModel[6].Collection[5];
			ff66.DataContext = functionsViewModel[6].Collection[6];
			ff67.DataContext = functionsViewModel[6].Collection[7];
		}

		/// <summary>
		/// The TwoWay binding has already written the new index into settings, so the cached angle
		/// mode is read back from there.
		/// </summary>
		void Deg_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
	    	degMode = settings.DegMode;
		}

        /// <summary>
        /// The first tap opens the clear-buttons overlay. Panels that are fully shown (opacity 1)
        /// are dimmed to 0.5, and hidden panels (opacity 0) stay hidden. ResetClear later restores
        /// any non-zero panel to 1, which is why 0 means hidden and 0.5 means dimmed. The next tap
        /// closes the overlay.
        /// </summary>
        void Display_Tap(object sender, RoutedEventArgs e)
		{
			if (clearButtons.Opacity == 0)
			{
				clearButtons.Opacity = 1;
				topButtons.Opacity = 0;
				degModeListPicker.Opacity = 0.5;
				history.Opacity = 0.5;

				if (keypad.Opacity == 1)
				{
					keypad.Opacity = 0.5;
				}
				if (functionPad.Opacity == 1)
				{
					functionPad.Opacity = 0.5;
				}
				if (constantsGrid.Opacity == 1)
				{
					constantsGrid.Opacity = 0.5;
				}
				if (memoryPad.Opacity == 1)
				{
					memoryPad.Opacity = 0.5;
				}

				clearButtons.IsHitTestVisible = true;
				clearCanvas.IsHitTestVisible = true;
				topButtons.IsHitTestVisible = false;
				degModeListPicker.IsHitTestVisible = false;
				
				mainPage.ApplicationBar.IsVisible = false;
				mainPage.calcPivot.IsLocked = true;

				return;
			}

			ResetClear();
		}

        /// <summary>
        /// Opens the display context menu. Paste is offered only when the value is not a bracket
        /// result and mainPage.clipboardNumber parses with the invariant culture, the form in which
        /// Copy_Click and CopyMemory_Click store it.
        /// </summary>
        private void Display_Hold(object sender, GestureEventArgs e)
		{
			if (state.BracketJustPressed)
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

			contextMenuOpen = true;

			mainPage.ApplicationBar.IsVisible = false;

			history.Opacity = 0.5;
			degModeListPicker.Opacity = 0.5;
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
			if (functionPad.Opacity == 1)
			{
				functionPad.Opacity = 0.5;
			}
			if (constantsGrid.Opacity == 1)
			{
				constantsGrid.Opacity = 0.5;
			}
			if (memoryPad.Opacity == 1)
			{
				memoryPad.Opacity = 0.5;
			}
		}

		/// <summary>
		/// Undoes the dimming from Display_Hold. If the clear overlay was showing, only the overlay
		/// returns to full opacity and the other panels stay dimmed beneath it.
		/// </summary>
		private void DisplayMenu_Closed(object sender, RoutedEventArgs e)
		{
			contextMenuOpen = false;
			
			history.Opacity = 1;
			degModeListPicker.Opacity = 1;
			if (clearButtons.Opacity == 0)
			{
				mainPage.ApplicationBar.IsVisible = true;
				topButtons.Opacity = 1;
				if (keypad.Opacity != 0)
				{
					keypad.Opacity = 1;
				}
				if (functionPad.Opacity != 0)
				{
					functionPad.Opacity = 1;
				}
				if (constantsGrid.Opacity != 0)
				{
					constantsGrid.Opacity = 1;
				}
				if (memoryPad.Opacity != 0)
				{
					memoryPad.Opacity = 1;
				}
			}
			else
			{
				clearButtons.Opacity = 1;
			}
		}

        /// <summary>
        /// The system clipboard gets the grouped text exactly as displayed, while
        /// mainPage.clipboardNumber keeps a culture-independent number for pasting inside the app.
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
		{
            Clipboard.SetText(display.Text);
			mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value that cannot be parsed is pasted as NaN. The pasted value replaces the entry and
        /// counts as a finished number (NewNumber true).
        /// </summary>
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				state.Number = double.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
			}
			catch
			{
				state.Number = double.NaN;
			}
			
			state.NewNumber = true;
			state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
			SetDisplay();

			state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
			
			if (state.EqualsJustPressed)
			{
				ResetHistory();
				state.EqualsJustPressed = false;
			}

			state.OperationJustPressed = false;
        }

		/// <summary>
		/// Toggles the function pad. When the pad is hidden it becomes the only hit-testable panel
		/// and the pivot is locked; pressing again returns to the keypad through ResetKeypad.
		/// </summary>
		private void Shift_Click(object sender, RoutedEventArgs e)
		{
			if (functionPad.Opacity == 0)
            {
				UnSelectConstants();
				UnSelectMemory();
				mainPage.ResetApplicationBar();

				shift.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				shift.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;
				constants.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				constants.Background = new SolidColorBrush(Color.FromArgb(255, 0xA2, 0xC1, 0x39));
				memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				memory.Background = new SolidColorBrush(Color.FromArgb(255, 0xF0, 0x96, 0x09));
                keypad.Opacity = 0;
				constantsGrid.Opacity = 0;
				functionPad.Opacity = 1;
				memoryPad.Opacity = 0;
                keypad.IsHitTestVisible = false;
				constantsGrid.IsHitTestVisible = false;
				functionPad.IsHitTestVisible = true;
				memoryPad.IsHitTestVisible = false;

				mainPage.calcPivot.IsLocked = true;

				return;
			}

			ResetKeypad();
		}

        /// <summary>
        /// Toggles the constants panel. Its bar depends on which view is visible: favourites get
        /// viewAll and select, the full list gets the favourites button, and search is always last.
        /// </summary>
        private void Constants_Click(object sender, RoutedEventArgs e)
        {
			if (constantsGrid.Opacity == 0)
            {
				var transition = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
				var slideUpTransition = transition.GetTransition(constantsGrid);
				slideUpTransition.Completed += delegate
				{
						slideUpTransition.Stop();
				};
				slideUpTransition.Begin();

                UnSelectMemory();

                constants.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				constants.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;
				shift.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
				memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				memory.Background = new SolidColorBrush(Color.FromArgb(255, 0xF0, 0x96, 0x09));
				keypad.Opacity = 0;
				constantsGrid.Opacity = 1;
				functionPad.Opacity = 0;
				memoryPad.Opacity = 0;
				keypad.IsHitTestVisible = false;
				constantsGrid.IsHitTestVisible = true;
				functionPad.IsHitTestVisible = false;
				memoryPad.IsHitTestVisible = false;

				mainPage.ApplicationBar.Buttons.Clear();
				mainPage.ApplicationBar.MenuItems.Clear();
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
				selectButton.IsEnabled = favouritesConstants.Count == 0 ? false : true;
				mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
				mainPage.calcPivot.IsLocked = true;

				return;
			}

			ResetKeypad();
		}

        /// <summary>
        /// Toggles the memory panel and installs the memory bar. The command enablement follows the
        /// count of stored values: none disables everything, and one value allows everything except
        /// sorting.
        /// </summary>
        private void Memory_Click(object sender, RoutedEventArgs e)
        {
            if (memoryPad.Opacity == 0)
            {
				var transition = new SlideTransition { Mode = SlideTransitionMode.SlideLeftFadeIn };
				var slideUpTransition = transition.GetTransition(memoryFunctionsScrollViewer);
				slideUpTransition.Completed += delegate
				{
					slideUpTransition.Stop();
				};
				slideUpTransition.Begin();

				var transition1 = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
				var slideUpTransition1 = transition1.GetTransition(memoryMultiselectList);
				slideUpTransition1.Completed += delegate
				{
					slideUpTransition1.Stop();
				};
				slideUpTransition1.Begin();

				UnSelectConstants();

				memory.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				memory.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;
				shift.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
				constants.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
				constants.Background = new SolidColorBrush(Color.FromArgb(255, 0xA2, 0xC1, 0x39));
				keypad.Opacity = 0;
				constantsGrid.Opacity = 0;
				functionPad.Opacity = 0;
				memoryPad.Opacity = 1;
				keypad.IsHitTestVisible = false;
				constantsGrid.IsHitTestVisible = false;
				functionPad.IsHitTestVisible = false;
				memoryPad.IsHitTestVisible = true;

				mainPage.ApplicationBar.Buttons.Clear();
				mainPage.ApplicationBar.MenuItems.Clear();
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
				mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
				mainPage.calcPivot.IsLocked = true;

				return;
			}

			ResetKeypad();
        }

        /// <summary>
        /// Full reset: expression, entry, history line, flags and the undo stack.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
				SoundEffects.PlayDelete();

			math.Reset();
			state.Number = 0;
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

        /// <summary>
        /// Shared by the clearError, clearForward and clearBackward buttons, told apart by Name. It
        /// is ignored right after ")". Clear-error, a one-character display, and Infinity or NaN
        /// all reset the entry to 0. The other two buttons delete one character from the front or
        /// the back, repair the notation around it and then reparse the result.
        /// </summary>
        void ClearError_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
				SoundEffects.PlayDelete();

			if (!state.BracketJustPressed) 
			{
				if (state.EqualsJustPressed)
				{
					ResetHistory();
					state.EqualsJustPressed = false;
				}

				if (((Button)sender).Name.ToString() == "clearError" || state.DisplayString.Length == 1 || state.DisplayString == "Infinity" || state.DisplayString == "-Infinity" || state.DisplayString == "NaN")
				{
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
						// Deleting the first character can leave leading zeros or a dangling
						// separator, which the steps below remove.
						state.DisplayString = state.DisplayString.Remove(0, 1);
						state.NewNumber = false;

						// Leading zeros are removed up to the first significant character: "1005"
						// becomes "005" and then "5", while "10.5" becomes "0.5" through ".5" and
						// the "0" prefix added below.
						if (state.DisplayString.Length != 1 && state.DisplayString.StartsWith("0"))
						{
							int indOfDisplayInt = state.DisplayString.IndexOfAny(new char[] { '.', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
							int indOfDeg = state.DisplayString.IndexOf("°");
							int indOfMin = state.DisplayString.IndexOf(" ");
							int indOfDiv = state.DisplayString.IndexOf("/");
							List<int> indices = new List<int>() { indOfDisplayInt, indOfDeg, indOfMin, indOfDiv };
							List<int> indicesNew = new List<int>();
							for (int i = 0; i < indices.Count; i++)
							{
								if (indices[i] > -1)
								{
									indicesNew.Add(indices[i]);
								}
							}

							if (indicesNew.Count == 0)
							{
								state.DisplayString = "";
							}
							else
							{
								state.DisplayString = state.DisplayString.Remove(0, indicesNew.Min());
							}

							if (state.DisplayString.StartsWith(".") || state.DisplayString.StartsWith("°") || state.DisplayString.StartsWith(" ") || state.DisplayString.StartsWith("/"))
							{
								state.DisplayString = "0" + state.DisplayString;
							}
						}

						// A display that started with one digit before "E" loses the "E" and its
						// sign as well: "1E+5" becomes "5".
						if (state.DisplayString.StartsWith("E"))
						{
							state.DisplayString = state.DisplayString.Substring(2);
						}
						if (state.DisplayString.StartsWith(" ") || state.DisplayString.StartsWith("/"))
						{
							state.DisplayString = state.DisplayString.Remove(0, 1);
						}
						// Deleting the degrees shifts the parts up one unit: "5°30'" becomes
						// "°30'" and then "30°".
						if (state.DisplayString.StartsWith("°"))
						{
							state.DisplayString = state.DisplayString.Remove(0, 1);
							state.DisplayString = state.DisplayString.Replace("'", "°");
							state.DisplayString = state.DisplayString.Replace("\"", "'");
						}
					}
					// Deleting the last character also removes a marker that would be left
					// dangling. For example, "2E+" becomes "2"; "1 2/3" becomes "1 2/", then "1
					// 2", then "1/2", so a mixed fraction collapses to a simple one.
					if (((Button)sender).Name.ToString() == "clearBackward" && state.DisplayString != "0")
					{
						state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
						state.NewNumber = false;

						if (state.DisplayString.EndsWith("E"))
						{
							state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
						}
						if (state.DisplayString.EndsWith("/"))
						{
							state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
							state.DisplayString = state.DisplayString.Replace(" ", "/");
						}
						if (state.DisplayString.EndsWith("°"))
						{
							state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
						}
						if (state.DisplayString.EndsWith("'"))
						{
							state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
						}
					}
					// Nothing meaningful left, so the entry returns to a fresh 0.
					if (state.DisplayString == "0" || state.DisplayString == "-" || state.DisplayString == "" || state.DisplayString == ".")
					{
						state.DisplayString = "0";
						state.NewNumber = true;

						ResetClear();
					}

					// Text that no longer parses also falls back to 0 instead of keeping a stale
					// number.
					try
					{
						GetNumberFromDisplay();
					}
					catch
					{
						state.Number = 0;
						state.DisplayString = "0";
						state.NewNumber = true;

						ResetClear();
					}
					
					state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
				}
				
				SetDisplay();
			} 
		}

		/// <summary>
		/// Pops the latest snapshot into new state and expression objects. With no snapshot left,
		/// it behaves like Clear and also closes the clear overlay.
		/// </summary>
		void Undo_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects) 
				SoundEffects.PlayDelete();

			if (stateCollection.Count > 0)
			{
				int len = stateCollection.Count - 1;
                state = new ScientificState(stateCollection[len].Number, stateCollection[len].Answer, stateCollection[len].DisplayString, stateCollection[len].HistoryString, stateCollection[len].UpdateHistory, stateCollection[len].PostFunction, 
					stateCollection[len].PreFunction, stateCollection[len].NewNumber, stateCollection[len].BracketJustPressed, stateCollection[len].EqualsJustPressed, stateCollection[len].OperationJustPressed, stateCollection[len].OperationChanged);
				math = new DoubleMath(new List<int>(mathCollection[len].Bracket), new List<double>(mathCollection[len].Operand), new List<string>(mathCollection[len].Operation), new List<string>(mathCollection[len].Function));
				stateCollection.RemoveAt(stateCollection.Count - 1);
				mathCollection.RemoveAt(mathCollection.Count - 1);

				UpdateHistory();
				SetDisplay();
			}
			else
			{
				math.Reset();
				state.Number = 0;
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

		/// <summary>
		/// Pushes a snapshot for Undo. The lists are copied because later steps change math's lists
		/// in place, as when an operator is replaced, which would otherwise change the snapshot
		/// too.
		/// </summary>
		void UpdateTempState()
        {
            stateCollection.Add(new ScientificState(state.Number, state.Answer, state.DisplayString, state.HistoryString, state.UpdateHistory, state.PostFunction, state.PreFunction, state.NewNumber, state.BracketJustPressed, state.EqualsJustPressed, state.OperationJustPressed, state.OperationChanged));
            mathCollection.Add(new DoubleMath(new List<int>(math.Bracket), new List<double>(math.Operand), new List<string>(math.Operation), new List<string>(math.Function)));
        }

		void ClearTempState()
		{
			stateCollection.Clear();
			mathCollection.Clear();
		}

		void ClearCanvas_Tap(object sender, GestureEventArgs e)
        {
			ResetClear();
		}

		/// <summary>
		/// Closes the clear overlay and restores panels that were dimmed, not hidden. The pivot is
		/// unlocked only when the keypad is the active panel.
		/// </summary>
		void ResetClear()
        {
			if (state.DisplayString.StartsWith("."))
			{
				state.DisplayString = "0" + state.DisplayString;
			}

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
			if (functionPad.Opacity != 0)
			{
				functionPad.Opacity = 1;
			}
			if (constantsGrid.Opacity != 0)
			{
				constantsGrid.Opacity = 1;
			}
			if (memoryPad.Opacity != 0)
			{
				memoryPad.Opacity = 1;
			}
			topButtons.Opacity = 1;
			degModeListPicker.Opacity = 1;
			history.Opacity = 1;
			clearButtons.IsHitTestVisible = false;
			clearCanvas.IsHitTestVisible = false;
			topButtons.IsHitTestVisible = true;
			degModeListPicker.IsHitTestVisible = true;
			mainPage.ApplicationBar.IsVisible = true;
			if (keypad.Opacity != 0)
			{
                mainPage.calcPivot.IsLocked = false;
            }
        }

        /// <summary>
        /// Appends a digit to the entry. After ")" digits are ignored until an operator arrives. A
        /// new entry starts from the digit, except that pressing "0" on a fresh "0" does nothing. A
        /// lone zero and a zero right after a separator are replaced, so "1 0" plus "5" gives "1 5"
        /// and "5°0" plus "3" gives "5°3". If the result will not parse, the digit is removed
        /// again.
        /// </summary>
        void Number_Click(object sender, RoutedEventArgs e)
        {
			if (genSettings.SoundEffects)
				SoundEffects.PlayStandard();

			if (!state.BracketJustPressed) 
            {
                var button = sender as Button;

				if (state.NewNumber)
				{
					if (state.DisplayString != "0" || button.Content.ToString() != "0")
					{
						if (state.EqualsJustPressed)
						{
							ResetHistory();
						}
						state.DisplayString = button.Content.ToString();
						state.NewNumber = false;
					}
                }
                else
                {
                    if (state.DisplayString == "0" || state.DisplayString == "-0")
                    {
                        state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1);
                    }
					if (state.DisplayString.EndsWith("/0") || state.DisplayString.EndsWith(" 0") || state.DisplayString.EndsWith("°0") || state.DisplayString.EndsWith("'0"))
					{
						state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1);
                    }
                    state.DisplayString += button.Content.ToString();
                }

				try
				{
					GetNumberFromDisplay();
				}
				catch
				{
					state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1);
				}

				SetDisplay();
				state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
				
				// Incomplete degree entries are shown in the history with their next unit mark:
				// display "5°30" becomes history "5°30'", and "5°30'12" becomes "5°30'12\"".
				if (state.DisplayString.Contains("°") && !state.DisplayString.Contains("'"))
				{
					state.UpdateHistory += "'";
				}
				if (state.DisplayString.Contains("'") && !state.DisplayString.Contains("\""))
				{
					state.UpdateHistory += "\"";
				}

				state.PostFunction = "";
				state.EqualsJustPressed = false;
				state.OperationJustPressed = false;
				state.BracketJustPressed = false;
            }
        }

		/// <summary>
		/// Parses the display text into state.Number. It handles mixed and simple fractions,
		/// degrees with minutes and seconds, and plain numbers; parse errors are passed on to the
		/// caller. The sign is tested on the leading text, not on the parsed value, so "-0 3/4"
		/// still gives -0.75.
		/// </summary>
		void GetNumberFromDisplay()
        {
			string displayString = "0";
			string displayInt = "0";
			string displayFrac = "0";
			if (state.DisplayString.Contains("/"))
			{
				if (state.DisplayString.Contains(" "))
				{
					displayString = state.DisplayString.Substring(0, state.DisplayString.IndexOf(" "));
					displayInt = state.DisplayString.Substring(state.DisplayString.IndexOf(" ") + 1, state.DisplayString.IndexOf("/") - state.DisplayString.IndexOf(" ") - 1);
					displayFrac = state.DisplayString.Substring(state.DisplayString.IndexOf("/") + 1);
					// A leading minus applies to the whole mixed number: "1 3/4" gives 1 + 3/4 =
					// 1.75 and "-1 3/4" gives -1.75.
					if (displayString.StartsWith("-"))
					{
						state.Number = double.Parse(displayString, CultureInfo.InvariantCulture) - double.Parse(displayInt, CultureInfo.InvariantCulture) / double.Parse(displayFrac, CultureInfo.InvariantCulture);
					}
					else
					{
						state.Number = double.Parse(displayString, CultureInfo.InvariantCulture) + double.Parse(displayInt, CultureInfo.InvariantCulture) / double.Parse(displayFrac, CultureInfo.InvariantCulture);
					}
				}
				else
				{
					displayInt = state.DisplayString.Substring(0, state.DisplayString.IndexOf("/"));
					displayFrac = state.DisplayString.Substring(state.DisplayString.IndexOf("/") + 1);
					state.Number = double.Parse(displayInt, CultureInfo.InvariantCulture) / double.Parse(displayFrac, CultureInfo.InvariantCulture);
				}
				
			}
			else if (state.DisplayString.Contains("°"))
			{
				if (state.DisplayString.Contains("'"))
				{
					displayString = state.DisplayString.Substring(0, state.DisplayString.IndexOf("°"));
					displayInt = state.DisplayString.Substring(state.DisplayString.IndexOf("°") + 1, state.DisplayString.IndexOf("'") - state.DisplayString.IndexOf("°") - 1);
					displayFrac = state.DisplayString.Substring(state.DisplayString.IndexOf("'") + 1);
					if (displayString.StartsWith("-"))
                    {
						// Minutes count as 1/60 and seconds as 1/3600: "10°30'36" gives 10 + 0.5 +
						// 0.01 = 10.51.
						state.Number = double.Parse(displayString, CultureInfo.InvariantCulture) - double.Parse(displayInt, CultureInfo.InvariantCulture) / 60 - double.Parse(displayFrac, CultureInfo.InvariantCulture) / 3600;
                    }
                    else
                    {
						state.Number = double.Parse(displayString, CultureInfo.InvariantCulture) + double.Parse(displayInt, CultureInfo.InvariantCulture) / 60 + double.Parse(displayFrac, CultureInfo.InvariantCulture) / 3600;
					}
				}
				else
				{
					displayString = state.DisplayString.Substring(0, state.DisplayString.IndexOf("°"));
					displayInt = state.DisplayString.Substring(state.DisplayString.IndexOf("°") + 1);
					if (displayString.StartsWith("-"))
                    {
						state.Number = double.Parse(displayString, CultureInfo.InvariantCulture) - double.Parse(displayInt, CultureInfo.InvariantCulture) / 60;
					}
					else
                    {
						state.Number = double.Parse(displayString, CultureInfo.InvariantCulture) + double.Parse(displayInt, CultureInfo.InvariantCulture) / 60;
					}
				}
			}
            else
            {
				// An exponent still waiting for its digits is read as zero: "2E+" is parsed as
				// "2E+0", which is 2.
				string displayStr = state.DisplayString + (state.DisplayString.EndsWith("E+") || state.DisplayString.EndsWith("E-") ? "0" : "");
				state.Number = Methods.StringToNumber(displayStr);
            }
		}

        /// <summary>
        /// Adds a decimal point. This is refused after ")", in degree and fraction entries, and a
        /// second time in the same number or in an exponent. A new entry starts as "0.".
        /// </summary>
        void Dot_Click(object sender, RoutedEventArgs e)
        {
			if (genSettings.SoundEffects)
				SoundEffects.PlayStandard();

			if (!state.BracketJustPressed && !state.DisplayString.Contains("°") && !state.DisplayString.Contains("/"))
            {
				if (state.NewNumber)
				{
					if (state.EqualsJustPressed)
					{
						ResetHistory();
					}
					state.DisplayString = "0.";
					SetDisplay();
					state.NewNumber = false;
				}
				else
				{
					if (!state.DisplayString.Contains(".") && !state.DisplayString.Contains("E"))
					{
						state.DisplayString += ".";
						SetDisplay();
					}
				}
				state.PostFunction = "";
				state.EqualsJustPressed = false;
				state.OperationJustPressed = false;
				state.BracketJustPressed = false;
			}
        }

		/// <summary>
		/// Starts an exponent ("E+"). Trailing fractional zeros and a trailing point are removed
		/// first: "1.500" becomes "1.5E+" and "2.000" becomes "2E+". A mantissa equal to zero gets
		/// no exponent, so its original text is put back; for example, "0.0" stays "0.0".
		/// </summary>
		void Exp_Click(object sender, RoutedEventArgs e)
        {
			if (genSettings.SoundEffects)
				SoundEffects.PlayStandard();

			if (!state.BracketJustPressed && !state.DisplayString.Contains("E") && !state.DisplayString.Contains("°") && !state.DisplayString.Contains("/"))
			{
				string displayString = state.DisplayString;

				if (state.DisplayString.Contains(".") && state.DisplayString.EndsWith("0"))
				{
					int indOfDisplayInt = state.DisplayString.LastIndexOfAny(new char[] { '.', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
					state.DisplayString = state.DisplayString.Remove(indOfDisplayInt + 1);
				}
				if (state.DisplayString.EndsWith("."))
				{
					state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);
				}
				if (state.DisplayString != "0" && state.DisplayString != "-0")
                {
					if (state.EqualsJustPressed)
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
					state.DisplayString = displayString;
					SetDisplay();
				}
            }
        }

        void Equals_Click(object sender, RoutedEventArgs e)
        {
			if (genSettings.SoundEffects)
				SoundEffects.PlayReturn();

            // A repeated "=" does nothing until something else is entered.
            if (!state.EqualsJustPressed)
            {
				UpdateTempState();

				// A bracket result is already written in the history, so only a typed or computed
				// entry is appended here.
				if (!state.BracketJustPressed)
				{
					if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
					{
						state.HistoryString += " ";
					}
					state.HistoryString += state.UpdateHistory + state.PostFunction;
				}
				// Two-argument functions were written as "name(first," and need their closing
				// parenthesis.
				if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ")
				{
					state.HistoryString += ")";
				}
				// Bracket.Sum() counts the open brackets that are still unclosed; each of them
				// gets one ")" so the history line balances.
				for (int i = 0; i < math.Bracket.Sum(); i++)
				{
					state.HistoryString += ")";
				}

				// With no operator pending, only the queued prefix functions (such as sin) apply
				// to the number. Bracket markers are stripped first.
				if (math.Operation[0] == "")
				{
					state.PreFunction = state.PreFunction.Replace("(", "");

					string preFunction;
					double tmp;
					DoubleMath.EvaluateFunction(state.PreFunction, state.Number, degMode, out preFunction, out tmp);
					state.PreFunction = preFunction;
					state.Number = tmp;
				}
				else
				{
					// The final value is pushed with an "=" marker. Every bracket count is zeroed
					// and every "(" is stripped from the queued functions, so EvaluateExpression
					// reduces the whole expression into Operand[0].
					math.Operand.Add(state.Number);
					math.Operation.Add("=");
					math.Bracket.Add(0);
					math.Function.Add(state.PreFunction);
					for (int i = 0; i < math.Function.Count; i++)
					{
						math.Function[i] = math.Function[i].Replace("(", "");
						math.Bracket[i] = 0;
					}
					math.EvaluateExpression(opPrec, degMode);
					state.Number = math.Operand[0];

				}
				// The expression is cleared for the next calculation. Answer keeps the result for
				// "ans" and "%".
				math.Reset();
				state.Answer = state.Number;
				state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
				state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
				state.HistoryString += " =";
				UpdateHistory();
				SetDisplay();

				// The new equation goes to the top, and the 51st entry is dropped so at most 50
				// are kept.
				historyList.Insert(0, new Double_History());
				historyList[0].Equation = (state.HistoryString + " " + state.UpdateHistory).Trim();
				historyList[0].Result = state.Answer;

                if (historyList.Count > 50)
                {
					historyList.RemoveAt(50);
				}

				UpdateTiles();

				state.NewNumber = true;
				state.EqualsJustPressed = true;
				state.OperationJustPressed = false;
				state.BracketJustPressed = false;
				state.PreFunction = "";
				state.PostFunction = "";
			}
		}

        /// <summary>
        /// Builds the tile text from the five most recent equations, one per line; with no history
        /// the message is null.
        /// </summary>
        private void UpdateTiles()
        {
		    mainPage.tileCollection[1].Message = historyList.Count > 0 ? historyList[0].Equation : null;
		    if (historyList.Count > 1)
		    {
				mainPage.tileCollection[1].Message += "\n" + historyList[1].Equation;
		    }
		    if (historyList.Count > 2)
		    {
				mainPage.tileCollection[1].Message += "\n" + historyList[2].Equation;
		    }
		    if (historyList.Count > 3)
		    {
				mainPage.tileCollection[1].Message += "\n" + historyList[3].Equation;
		    }
		    if (historyList.Count > 4)
		    {
				mainPage.tileCollection[1].Message += "\n" + historyList[4].Equation;
		    }
            mainPage.UpdateTiles("scientific", false);
        }

        /// <summary>
        /// In swap mode, a tap exchanges label and font size between the held button and the tapped
        /// one and ends the mode. Tapping the held button itself just ends the mode. Otherwise the
        /// button's label is passed to ImplementFunction, so the labels must match its case names.
        /// </summary>
        void Function_Click(object sender, RoutedEventArgs e)
        {
			if (genSettings.SoundEffects)
				SoundEffects.PlaySpacebar();

			if (functionJustHeld)
			{
				var tmpContent = holdFunctionButton.Content.ToString();
				double tmpFont = holdFunctionButton.FontSize;
				var senderContent = (sender as Button).Content.ToString();
				double senderFont = (sender as Button).FontSize;
				holdFunctionButton.Content = senderContent;
				holdFunctionButton.FontSize = senderFont;
				holdFunctionButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
				holdFunctionButton.Background = buttonsColorBrush;
				(sender as Button).Content = tmpContent;
				(sender as Button).FontSize = tmpFont;
				(sender as Button).Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
				(sender as Button).Background = buttonsColorBrush;
				functionJustHeld = false;

				constants.Opacity = 1;
				memory.Opacity = 1;
				clear.Opacity = 1;
				calcDisplay.Opacity = 1;
				numberPad.Opacity = 1;
				equalsButton.Opacity = 1;

				constants.IsHitTestVisible = true;
				memory.IsHitTestVisible = true;
				clear.IsHitTestVisible = true;
				calcDisplay.IsHitTestVisible = true;
				numberPad.IsHitTestVisible = true;
				equalsButton.IsHitTestVisible = true;

				mainPage.ApplicationBar.IsVisible = true;
				if (functionPad.Opacity == 0)
					mainPage.calcPivot.IsLocked = false;
			}
			else
			{
				ImplementFunction((sender as Button).Content.ToString());
			}
        }

		/// <summary>
		/// Starts swap mode for the held button and blocks the rest of the pad until a second
		/// function tap or the back key ends it.
		/// </summary>
		private void Function_Hold(object sender, GestureEventArgs e)
        {
			if (genSettings.SoundEffects)
				SoundEffects.PlayReturn();

			holdFunctionButton = sender as Button;

			(sender as Button).Background = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;
			(sender as Button).Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
			functionJustHeld = true;

			constants.Opacity = 0.5;
			memory.Opacity = 0.5;
			clear.Opacity = 0.5;
			calcDisplay.Opacity = 0.5;
			numberPad.Opacity = 0.5;
			equalsButton.Opacity = 0.5;

			constants.IsHitTestVisible = false;
			memory.IsHitTestVisible = false;
			clear.IsHitTestVisible = false;
			calcDisplay.IsHitTestVisible = false;
			numberPad.IsHitTestVisible = false;
			equalsButton.IsHitTestVisible = false;

			mainPage.ApplicationBar.IsVisible = false;
			mainPage.calcPivot.IsLocked = true;
		}

		/// <summary>
		/// Carries out one function-pad label. Every call pushes an undo snapshot first. Binary
		/// operators and two-argument functions feed the DoubleMath; brackets move between nesting
		/// levels; prefix functions queue in PreFunction until the next operator, ")" or "=";
		/// postfix functions apply at once; F↔E and the degree toggle only reformat the display.
		/// The history text is rebuilt alongside each step.
		/// </summary>
		void ImplementFunction(string function)
		{
			UpdateTempState();

			// The two format toggles keep the finished result and its history; everything else
			// starts a new history line after "=".
			if (state.EqualsJustPressed && function != "F↔E" && function != "d↔° ' \"")
            {
				ResetHistory();
			}

			string displayString = "";

			switch(function)
            {
				case "+":
				case "-":
				case "×":
				case "÷":
				case "xⁿ":
					// Changes the last operator when a different one is pressed right after it.
					// This does not apply after a two-argument function, whose operator stays in
					// place.
					if (state.OperationJustPressed && function != math.Operation[math.Operation.Count - 1] && math.Operation[math.Operation.Count - 1] != "root" && math.Operation[math.Operation.Count - 1] != "logₓ" && math.Operation[math.Operation.Count - 1] != "mod" && math.Operation[math.Operation.Count - 1] != "ⁿCᵣ" && math.Operation[math.Operation.Count - 1] != "ⁿPᵣ")
					{
						// Cuts the history back to just after its last space, which removes the
						// old operator symbol.
						state.HistoryString = state.HistoryString.Remove(state.HistoryString.LastIndexOf(" ") + 1);
						bool comp = DoubleMath.CompareOperators(function, math.Operation[math.Operation.Count - 1], opPrec);
						// With precedence on, the history gets brackets around the earlier part.
						// Inside an open bracket, the scan finds the unmatched "(" and wraps from
						// just after it to the end. Outside any bracket, lastInd stays 0 and the
						// wrap starts at index 1, just after the space that begins every history
						// line. For example, " 8 - 2 " becomes " (8 - 2) ".
						if (opPrec && !state.OperationChanged && !comp)
						{
							state.HistoryString = state.HistoryString.TrimEnd();
							int isBracket;
							if (Methods.CountStringOccurrences(state.HistoryString, "(") > Methods.CountStringOccurrences(state.HistoryString, ")"))
								isBracket = 0;
							else
								isBracket = 1;
							bool ind = isBracket == 0;

							int lastInd = 0;
							int lastOpenBracket;
							int lastCloseBracket;
							if (ind)
                            {
								lastInd = 0;
								lastOpenBracket = 0;
								lastCloseBracket = 0;
								string tmpStr = state.HistoryString;
								int ct = 1;
								while (ct > 0)
								{
									lastCloseBracket = tmpStr.LastIndexOf(")");
									lastOpenBracket = tmpStr.LastIndexOf("(");
									ct = lastCloseBracket > lastOpenBracket ? ct + 1 : ct - 1;
									lastInd = lastCloseBracket > lastOpenBracket ? lastCloseBracket : lastOpenBracket;
									tmpStr = tmpStr.Substring(0, lastInd);
								}
							}
							state.HistoryString = state.HistoryString.Insert(lastInd + 1, "(");
							state.HistoryString += ") ";
						}
						// The power operator is shown as "^" in the history.
						state.HistoryString += function == "xⁿ" ? "^" : function;

						math.Operation[math.Operation.Count - 1] = function;
						UpdateHistory();
						state.OperationChanged = true;
						// The new operator can let the operands before it be reduced, as when an
						// operator arrives: after 8 - 2 ×, a + shows 6, and a × then brackets 8 - 2.
						int operations = math.Operation.Count;
						if (operations >= 2)
						{
							math.EvaluateExpression(opPrec, degMode);
							state.Number = math.Operand[math.Operand.Count - 1];
							state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
							state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
							SetDisplay();
							state.OperationChanged = math.Operation.Count == operations;
						}
					}
					else
					{
						// History spacing: a space goes before the entry unless the text ends in a
						// bracket, root or postfix mark, which attach to their operand directly.
						if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith(")") && !state.HistoryString.EndsWith("√") && !state.HistoryString.EndsWith("¹") && !state.HistoryString.EndsWith("²") && !state.HistoryString.EndsWith("³") && !state.HistoryString.EndsWith("!") && !state.HistoryString.EndsWith("%"))
						{
							state.HistoryString += " ";
						}
						if (!state.BracketJustPressed) 
							state.HistoryString += state.UpdateHistory + state.PostFunction;

						// A two-argument function without an open bracket at its level is closed
						// once its second argument is written.
						if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ")
						{
							if (math.Bracket[math.Bracket.Count - 1] == 0)
							{
								if (state.HistoryString.EndsWith(" "))
								{
									state.HistoryString = state.HistoryString.Remove(state.HistoryString.Length - 1);
								}
								state.HistoryString += ")";
							}
						}
						state.HistoryString += " ";
						state.HistoryString += function == "xⁿ" ? "^" : function;

						// The first operator fills the neutral slot 0 instead of appending. From
						// here on Bracket has one more entry than Operation, and its last entry
						// counts the "(" opened since the latest operator.
						if (math.Operation[0] == "")
						{
							string preFunction;
							double tmp;
							DoubleMath.EvaluateFunction(state.PreFunction, state.Number, degMode, out preFunction, out tmp);
							state.PreFunction = preFunction;
							state.Number = tmp;

							math.Operand[0] = state.Number;
							math.Operation[0] = function;
							math.Bracket.Add(0);
							math.Function[0] = state.PreFunction;
						}
						else
						{
							math.Operand.Add(state.Number);
							math.Operation.Add(function);
							math.Bracket.Add(0);
							math.Function.Add(state.PreFunction);
							// EvaluateExpression reduces whatever the precedence rules allow, and
							// the display shows the last operand that remains.
							math.EvaluateExpression(opPrec, degMode);
							state.Number = math.Operand[math.Operand.Count - 1];

						}
						UpdateHistory();

						state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
						state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
						SetDisplay();
						state.PostFunction = "";
						state.NewNumber = true;
						state.OperationJustPressed = true;
						state.BracketJustPressed = false;
						state.OperationChanged = false;
						state.PreFunction = "";
					}
					break;
				// Two-argument functions ("ⁿ√" is stored as "root"). A different one pressed right
				// after an operator is ignored.
				case "ⁿ√":
				case "logₓ":
				case "mod":
				case "ⁿCᵣ":
				case "ⁿPᵣ":
					if (function == "ⁿ√") function = "root";
					if (state.OperationJustPressed && function != math.Operation[math.Operation.Count - 1]) break;

					if (!state.BracketJustPressed) 
                    {
						if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√")) {
							state.HistoryString += " ";
						}

						// When the previous operation is also a two-argument function, the new
						// name wraps the earlier call as its first argument, so "mod(7, 3" becomes
						// "logₓ(mod(7, 3),".
						if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ")
						{
							if (math.Bracket[math.Bracket.Count - 1] == 0)
							{
								int indOfOperator = state.HistoryString.LastIndexOf(math.Operation[math.Operation.Count - 1]);
								state.HistoryString = state.HistoryString.Insert(indOfOperator, function + "(");
								state.HistoryString += state.UpdateHistory + state.PostFunction + "),";
							}
							else
							{
                                // Queued prefix functions belong inside the new call: with
                                // PreFunction " sin" and history ending " sin ", the tail becomes
                                // " mod(sin 30,". Only the names after the last "(" of PreFunction
                                // count, because earlier ones belong to outer brackets.
                                string lastPreFunction = "";
                                int lastOpenBracket = state.PreFunction.LastIndexOf("(");
                                lastPreFunction = ((lastOpenBracket != -1) ? (state.PreFunction.Substring(lastOpenBracket + 1)) : (state.PreFunction));
                                if (lastPreFunction.StartsWith(" "))
                                {
                                    lastPreFunction = lastPreFunction.Substring(1);
                                }
                                if (lastPreFunction == "")
                                {
                                    state.HistoryString += function + "(" + state.UpdateHistory + state.PostFunction + ",";
                                }
                                else
                                {
                                    if (!lastPreFunction.EndsWith("√")) lastPreFunction += " ";
                                    int indOfOperator = state.HistoryString.LastIndexOf(lastPreFunction);
                                    state.HistoryString = state.HistoryString.Substring(0, indOfOperator) + function + "(" + lastPreFunction + state.UpdateHistory + state.PostFunction + ",";
                                }
							}
						}
						else
                        {
                            string lastPreFunction = "";
                            int lastOpenBracket = state.PreFunction.LastIndexOf("(");
                            lastPreFunction = ((lastOpenBracket != -1) ? (state.PreFunction.Substring(lastOpenBracket + 1)) : (state.PreFunction));
                            if (lastPreFunction.StartsWith(" "))
                            {
                                lastPreFunction = lastPreFunction.Substring(1);
                            }
                            if (lastPreFunction == "")
                            {
                                state.HistoryString += function + "(" + state.UpdateHistory + state.PostFunction + ",";
                            }
                            else
                            {
                                if (!lastPreFunction.EndsWith("√")) lastPreFunction += " ";
                                int indOfOperator = state.HistoryString.LastIndexOf(lastPreFunction);
                                state.HistoryString = state.HistoryString.Substring(0, indOfOperator) + function + "(" + lastPreFunction + state.UpdateHistory + state.PostFunction + ",";
                            }
                        }
					} 
                    else
                    {
						int lastClosedBracket = state.HistoryString.LastIndexOf(")");
						int lastOpenBracket = 0;
						string tmpStr = state.HistoryString.Substring(0, lastClosedBracket);
						int lastInd = 0;
						int ct = 1;
                        while (ct > 0)
                        {
                            lastClosedBracket = tmpStr.LastIndexOf(")");
                            lastOpenBracket = tmpStr.LastIndexOf("(");
                            ct = (lastClosedBracket > lastOpenBracket) ? (ct + 1) : (ct - 1);
                            lastInd = ((lastClosedBracket > lastOpenBracket) ? lastClosedBracket : lastOpenBracket);
                            tmpStr = tmpStr.Substring(0, lastInd);
                        }

                        string lastPreFunction = "";
                        int lastOpenBracket1 = state.PreFunction.LastIndexOf("(");
                        lastPreFunction = ((lastOpenBracket1 != -1) ? (state.PreFunction.Substring(lastOpenBracket1 + 1)) : (state.PreFunction));
                        if (lastPreFunction.StartsWith(" "))
                        {
                            lastPreFunction = lastPreFunction.Substring(1);
                        }
                        if (lastPreFunction == "")
                        {
                            state.HistoryString = state.HistoryString.Insert(lastInd, function + "(") + ",";
                        }
                        else
                        {
                            int lastFuncInd = tmpStr.LastIndexOf(lastPreFunction);
                            state.HistoryString = state.HistoryString.Insert(lastFuncInd, function + "(") + ",";
                        }
                    }

					// Same expression bookkeeping as for binary operators: slot 0 is filled on the
					// first operator, otherwise the operation is appended and reduced.
					if (math.Operation[0] == "")
					{
						string preFunction;
						double tmp;
						DoubleMath.EvaluateFunction(state.PreFunction, state.Number, degMode, out preFunction, out tmp);
						state.PreFunction = preFunction;
						state.Number = tmp;
						math.Operand[0] = state.Number;
						math.Operation[0] = function;
						math.Bracket.Add(0);
						math.Function[0] = state.PreFunction;
					}
					else
					{
						math.Operand.Add(state.Number);
						math.Operation.Add(function);
						math.Bracket.Add(0);
						math.Function.Add(state.PreFunction);
						math.EvaluateExpression(opPrec, degMode);
						state.Number = math.Operand[math.Operand.Count - 1];

					}
					UpdateHistory();

					state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
					state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
					SetDisplay();
					state.PostFunction = "";
                    state.PreFunction = "";

					state.NewNumber = true;
					state.OperationJustPressed = true;
					state.BracketJustPressed = false;
					break;
				// Opens a bracket at the current level. A second "(" right after ")" is ignored.
				// The space is skipped after a prefix name so "sin(" stays together, and appending
				// "(" to PreFunction marks which queued functions lie outside the new bracket.
				case "(":
					if (state.BracketJustPressed)
						break;
					else
                    {
						math.Bracket[math.Bracket.Count - 1]++;

						if (state.PreFunction == "" || state.PreFunction.EndsWith("ⁿ"))
						{
							if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
							{
								state.HistoryString += " ";
							}
						}
						state.HistoryString += "(";
						UpdateHistory();
						if (state.PreFunction != "") 
							state.PreFunction += "(";
						state.OperationJustPressed = false;
					}
					break;
				// Closes a bracket. It is ignored right after an operator or when no bracket is
				// open. It writes the pending entry, collapses the bracket content into one value,
				// and sets BracketJustPressed so digits are refused until an operator.
				case ")":
					if (state.OperationJustPressed || math.Bracket.Sum() <= 0)
						break;
					else
                    {
						if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith(")") && !state.HistoryString.EndsWith("√") && !state.HistoryString.EndsWith("¹") && !state.HistoryString.EndsWith("²") && !state.HistoryString.EndsWith("³") && !state.HistoryString.EndsWith("!") && !state.HistoryString.EndsWith("%"))
						{
							state.HistoryString += " ";
						}

						if (!state.BracketJustPressed)
							state.HistoryString += state.UpdateHistory + state.PostFunction;
						if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ")
						{
							state.HistoryString += ")";
						}
						state.HistoryString += ")";

						if (math.Operation[0] == "")
						{
							string preFunction;
							double tmp;
							DoubleMath.EvaluateFunction(state.PreFunction, state.Number, degMode, out preFunction, out tmp);
							state.PreFunction = preFunction;
							state.Number = tmp;
							// One bracket level is left, so its "(" marker is removed from the
							// queued functions.
							int lastOpenBracket = state.PreFunction.LastIndexOf("(");
							if (lastOpenBracket != -1)
								state.PreFunction = state.PreFunction.Remove(lastOpenBracket) + state.PreFunction.Substring(lastOpenBracket + 1);
							math.Operand[0] = state.Number;
							math.Operation[0] = function;
							math.Bracket.Add(0);
							math.Function[0] = state.PreFunction;
						}
						else
						{
							// The bracket content is pushed with an "=" marker and reduced by
							// EvaluateExpression.
							math.Operand.Add(state.Number);
							math.Operation.Add("=");
							math.Bracket.Add(0);
							math.Function.Add(state.PreFunction);
							math.EvaluateExpression(opPrec, degMode);
							int lastOpenBracket = math.Function[math.Function.Count - 1].LastIndexOf("(");
							if (lastOpenBracket != -1)
								math.Function[math.Function.Count - 1] = math.Function[math.Function.Count - 1].Remove(lastOpenBracket) + math.Function[math.Function.Count - 1].Substring(lastOpenBracket + 1);
							state.Number = math.Operand[math.Operand.Count - 1];

						}
						// The top entry is then removed from Operation, Operand and Function. Its
						// queued prefix functions move back into state.PreFunction so they apply
						// to the bracket's value, and the open-bracket count one level down drops
						// by one.
						int lastInd = math.Operation.Count - 1;
						if (lastInd == 0)
						{
							state.PreFunction = math.Function[0];
							math.Operation[0] = "";
							math.Operand[0] = 0;
							math.Function[0] = "";
							math.Bracket.RemoveAt(1);
							math.Bracket[0]--;
						}
						else
						{
							state.PreFunction = math.Function[lastInd];
							math.Operation.RemoveAt(lastInd);
							math.Operand.RemoveAt(lastInd);
							math.Function.RemoveAt(lastInd);
							math.Bracket.RemoveAt(lastInd + 1);
							math.Bracket[lastInd]--;
						}
						UpdateHistory();
						state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
						state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
						SetDisplay();
						state.PostFunction = "";
						state.NewNumber = true;
						state.BracketJustPressed = true;
					}
					break;
				// After ")", the sign change is queued as a "negate" prefix for the whole bracket
				// and written before its matching "(". In a typed exponent it flips the exponent
				// sign instead. Otherwise it toggles a leading "-" on the display and history
				// text; NaN is left as it is.
				case "±":
					if (state.BracketJustPressed)
					{
						function = "negate";
					
						int lastClosedBracket = state.HistoryString.LastIndexOf(")");
						int lastOpenBracket = 0;
						string tmpStr = state.HistoryString.Substring(0, lastClosedBracket);
						int lastInd = 0;
						int ct = 1;
						while (ct > 0)
						{
							lastClosedBracket = tmpStr.LastIndexOf(")");
							lastOpenBracket = tmpStr.LastIndexOf("(");
							ct = lastClosedBracket > lastOpenBracket ? ct + 1 : ct - 1;
							lastInd = lastClosedBracket > lastOpenBracket ? lastClosedBracket : lastOpenBracket;
							tmpStr = tmpStr.Substring(0, lastInd);
						}

						if (state.PreFunction == "" || state.PreFunction.EndsWith("√") || state.PreFunction.EndsWith("ⁿ"))
						{
							state.HistoryString = state.HistoryString.Insert(lastOpenBracket, AppResources.FunctionNegate);
						}
						else
						{
							state.HistoryString = state.HistoryString.Insert(lastOpenBracket, " " + AppResources.FunctionNegate);
						}
						
						// Power-style prefix names are rewritten for the history: "10ⁿ" is shown
						// as "10 ^".
						state.HistoryString = state.HistoryString.Replace("eⁿ", "e ^");
						state.HistoryString = state.HistoryString.Replace("2ⁿ", "2 ^");
						state.HistoryString = state.HistoryString.Replace("8ⁿ", "8 ^");
						state.HistoryString = state.HistoryString.Replace("10ⁿ", "10 ^");
						state.HistoryString = state.HistoryString.Replace("16ⁿ", "16 ^");

						UpdateHistory();

						state.PreFunction += " " + function;
						state.OperationJustPressed = false;

						break;
					} 
                    else if (state.DisplayString.Contains("E") && !state.NewNumber)
                    {
						// Flips the exponent sign, so "2E+5" becomes "2E-5". If the exponent has
						// no digits yet, only the text changes; if the result will not parse, the
						// sign is flipped back.
						state.DisplayString = state.DisplayString.Contains("E+") ? state.DisplayString.Replace("E+", "E-") : state.DisplayString.Replace("E-", "E+");

						if (!state.DisplayString.EndsWith("+") && !state.DisplayString.EndsWith("-"))
						{
							try
							{
								state.Number = Methods.StringToNumber(state.DisplayString);
							}
							catch
							{
								state.DisplayString = state.DisplayString.Contains("E+") ? state.DisplayString.Replace("E+", "E-") : state.DisplayString.Replace("E-", "E+");
							}
							state.UpdateHistory = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
							state.UpdateHistory = Methods.SetDigitGrouping(state.UpdateHistory, digGroup, CultureInfo.CurrentCulture);
						}
					}
					else if (state.DisplayString.StartsWith("-"))
					{
						state.Number = -1 * state.Number;
						state.DisplayString = state.DisplayString.Remove(0, 1);
						state.UpdateHistory = state.UpdateHistory.Remove(0, 1);
					}
					else if (state.DisplayString != "NaN")
					{
						state.Number = -1 * state.Number;
						state.DisplayString = "-" + state.DisplayString;
						state.UpdateHistory = "-" + state.UpdateHistory;
					}
					SetDisplay();
					state.PostFunction = "";
					state.NewNumber = false;
					state.OperationJustPressed = false;
					break;
				// Toggles between fixed and exponent format, using settings.DecPlaces digits.
				// Infinity and NaN are ignored, and only the display text changes, never
				// state.Number.
				case "F↔E":
					if (state.Number == double.PositiveInfinity || state.Number == double.NegativeInfinity || double.IsNaN(state.Number))
						break;
					if (state.DisplayString.Contains("E"))
					{
						displayString = state.Number.ToString("F" + settings.DecPlaces.ToString(), CultureInfo.InvariantCulture);
					}
					else
					{
						displayString = state.Number.ToString("E" + settings.DecPlaces.ToString(), CultureInfo.InvariantCulture);
						// Removes leading zeros from the exponent while more than one exponent
						// digit remains: with 2 places, 1500 gives "1.50E+003", then "1.50E+3".
						while (displayString.Contains("E") && displayString.Substring(displayString.IndexOf("E") + 2, 1) == "0" && displayString.Substring(displayString.IndexOf("E")).Length > 3) 
						{
							displayString = displayString.Substring(0, displayString.IndexOf("E") + 2) + displayString.Substring(displayString.IndexOf("E") + 3);

						}
					}
					// Removes trailing zeros from the mantissa only, keeping the exponent:
					// "1.50E+3" becomes "1.5E+3", and "2.00" becomes "2".
					if (removeZeros)
                    {
						int indOfE = displayString.IndexOf("E");
						if (indOfE == -1)
						{
							indOfE = displayString.Length;
						}
						string displayStringPart = displayString.Substring(0, indOfE);
						string ePart = displayString.Substring(indOfE);
						if (displayStringPart.Contains("."))
						{
							while (displayStringPart.EndsWith("0"))
							{
								displayStringPart = displayStringPart.Remove(displayStringPart.Length - 1);
							}
							if (displayStringPart.EndsWith("."))
							{
								displayStringPart = displayStringPart.Remove(displayStringPart.Length - 1);
							}
							displayString = displayStringPart + ePart;
						}
					}
					state.DisplayString = displayString;
					SetDisplay();
					break;
				// Toggles degrees-minutes-seconds display without changing state.Number. Minutes
				// are floored and seconds rounded on the absolute value: 10.51 gives 10°,
				// floor(30.6) = 30' and round(36) = 36".
				case "d↔° ' \"":
					if (state.Number == double.PositiveInfinity || state.Number == double.NegativeInfinity || double.IsNaN(state.Number))
						break;
					if (state.DisplayString.Contains("°"))
					{	
						displayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
					}
					else
					{
						double deg = 0;
						double min = 0;
						double sec = 0;
						deg = Math.Floor(Math.Abs(state.Number));
						min = Math.Floor((Math.Abs(state.Number) - deg) * 60);
						sec = Math.Round((Math.Abs(state.Number) - deg - min / 60) * 3600);
						displayString = deg.ToString(CultureInfo.InvariantCulture) + "°" + min.ToString(CultureInfo.InvariantCulture) + "'" + sec.ToString(CultureInfo.InvariantCulture) + "\"";
						if (state.Number < 0)
							displayString = "-" + displayString;
					}

					state.DisplayString = displayString;
					SetDisplay();
					break;
				// Starts fraction entry. The first press makes "3" into "3/". A second press turns
				// a simple fraction into a mixed one, so "3/4" becomes "3 4/" and "3/" becomes "3
				// 0/". Further presses, decimals, exponents, degrees and bracket results are
				// ignored.
				case "a b/c":
					if (state.BracketJustPressed || state.DisplayString.Contains("°") || state.DisplayString.Contains(".") || state.DisplayString.Contains("E"))
						break;
					if (state.DisplayString.Contains(" ") || state.DisplayString.Contains("/"))
                    {
						if (!state.DisplayString.Contains(" ") && state.DisplayString.Contains("/"))
						{
							state.DisplayString = state.DisplayString.Replace("/", " ");
							if (state.DisplayString.EndsWith(" "))
							{
								state.DisplayString += "0";
							}
							state.DisplayString += "/";
							SetDisplay();
							state.NewNumber = false;
						}
						
                    }
                    else
                    {
						state.DisplayString += "/";
						SetDisplay();
						state.NewNumber = false;
					}
					break;
				// Degree entry: the first press appends "°", the second "'". Seconds follow the
				// "'" without a marker, and GetNumberFromDisplay reads them from there.
				case "° ' \"":
					if (state.BracketJustPressed || state.DisplayString.Contains("/") || state.DisplayString.Contains(".") || state.DisplayString.Contains("E"))
						break;
					if (state.DisplayString.Contains("°"))
					{	
						if (!state.DisplayString.Contains("'"))
						{
							state.DisplayString += "'";
							SetDisplay();
							state.UpdateHistory = state.DisplayString;
						}
					}
					else
					{
						state.DisplayString += "°";
						SetDisplay();
						state.UpdateHistory = state.DisplayString;
						state.NewNumber = false;
					}
					break;
                // Inserts a fixed value as a finished entry. The named constants show their symbol
                // in the history, while "ans" and "rand" show the formatted number.
                case "π":
                case "π/2":
				case "2π":
				case "e":
				case "ans":
				case "rand":
					if (state.BracketJustPressed)
						break;
					switch (function)
					{
						case "π":
							state.Number = Math.PI;
							state.UpdateHistory = "π";
							break;
						case "π/2":
							state.Number = Math.PI / 2;
							state.UpdateHistory = "π/2";
							break;
						case "2π":
							state.Number = Math.PI * 2;
							state.UpdateHistory = "2π";
							break;
						case "e":
							state.Number = Math.E;
							state.UpdateHistory = "e";
							break;
						case "ans":
							state.Number = state.Answer;
							state.UpdateHistory = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
							state.UpdateHistory = Methods.SetDigitGrouping(state.UpdateHistory, digGroup, CultureInfo.CurrentCulture);
							break;
						case "rand":
							state.Number = rand.NextDouble();
							state.UpdateHistory = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
							state.UpdateHistory = Methods.SetDigitGrouping(state.UpdateHistory, digGroup, CultureInfo.CurrentCulture);
							break;
					}
					state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
					SetDisplay();
                    state.PostFunction = "";
					state.NewNumber = true;
					state.OperationJustPressed = false;
					state.BracketJustPressed = false;
					break;
				// With no operator pending, the result is a percentage of the last answer, which
				// then becomes the new answer: answer 200 and 15 give 30. Otherwise it is a
				// percentage of the last operand: "50 + 10%" gives 5.
				case "%":
					if (math.Operation[0] == "")
					{
						state.Number = (state.Answer * state.Number) / 100;
						state.Answer = state.Number;
						math.Operand[0] = state.Number;
					}
					else
						state.Number = (math.Operand[math.Operand.Count - 1] * state.Number) / 100;
					state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
					SetDisplay();
					if (!state.BracketJustPressed) 
                    {
						state.PostFunction += function;
					}
                    else
                    {
						state.UpdateHistory = state.DisplayString;
						state.HistoryString += function;
						UpdateHistory();
					}
					state.NewNumber = true;
					state.OperationJustPressed = false;
					break;
				// Applied to the number at once. The superscript part of the label goes into
				// PostFunction, or straight into the history after ")"; a repeat is joined with
				// "˟", so x² followed by x³ shows "²˟³".
				case "x²":
				case "x³":
				case "x⁻¹":
					state.Number = DoubleFunctions.PostFunction(function, state.Number);
					state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
					SetDisplay();
					if (!state.BracketJustPressed) 
                    {
						if (state.PostFunction.EndsWith("²") || state.PostFunction.EndsWith("³") || state.PostFunction.EndsWith("⁻¹"))
						{
							state.PostFunction += "˟" + function.Substring(1);
						}
						else
                        {
							state.PostFunction += function.Substring(1);
						}
					} 
                    else
                    {
						state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
						if (state.HistoryString.EndsWith("²") || state.HistoryString.EndsWith("³") || state.HistoryString.EndsWith("⁻¹"))
						{
							state.HistoryString += "˟" + function.Substring(1);
						}
						else
						{
							state.HistoryString += function.Substring(1);
						}
						UpdateHistory();
					}
					state.NewNumber = true;
					state.OperationJustPressed = false;
					break;
				// Factorial is applied at once and shown as a trailing "!".
				case "n!":
					state.Number = DoubleFunctions.PostFunction(function, state.Number);
					state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
					SetDisplay();
					if (!state.BracketJustPressed)
					{
						state.PostFunction += function.Substring(1);
					}
					else
					{
						state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
						state.HistoryString += function.Substring(1);
						UpdateHistory();
					}
					state.NewNumber = true;
					state.OperationJustPressed = false;
					break;
				// Prefix functions such as sin or log are not evaluated yet. The name goes into
				// PreFunction and into the history, before the matching "(" when it follows a
				// bracket, and EvaluateFunction applies it at the next operator, ")" or "=".
				default:
					if (!state.BracketJustPressed)
                    {
						if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
						{
							state.HistoryString += " ";
						}
						state.HistoryString += function;
						state.HistoryString = state.HistoryString.Replace("eⁿ", "e ^");
						state.HistoryString = state.HistoryString.Replace("2ⁿ", "2 ^");
						state.HistoryString = state.HistoryString.Replace("8ⁿ", "8 ^");
						state.HistoryString = state.HistoryString.Replace("10ⁿ", "10 ^");
						state.HistoryString = state.HistoryString.Replace("16ⁿ", "16 ^");
					} 
                    else
                    {
						int lastIndOfClosedBracket = state.HistoryString.LastIndexOf(")");
						int lastIndOfOpenBracket = 0;
						string tmpStr = state.HistoryString.Substring(0, lastIndOfClosedBracket);
						int lastInd = 0;
						int numOfOpenBrackets = 1;
						while (numOfOpenBrackets > 0)
						{
							lastIndOfClosedBracket = tmpStr.LastIndexOf(")");
							lastIndOfOpenBracket = tmpStr.LastIndexOf("(");
							numOfOpenBrackets = lastIndOfClosedBracket > lastIndOfOpenBracket ? numOfOpenBrackets + 1 : numOfOpenBrackets - 1;
							lastInd = lastIndOfClosedBracket > lastIndOfOpenBracket ? lastIndOfClosedBracket : lastIndOfOpenBracket;
							tmpStr = tmpStr.Substring(0, lastInd);
						}

						if (state.PreFunction == "" || state.PreFunction.EndsWith("√") || state.PreFunction.EndsWith("ⁿ")) {
							state.HistoryString = state.HistoryString.Insert(lastIndOfOpenBracket, function);
						}
						else
						{
							state.HistoryString = state.HistoryString.Insert(lastIndOfOpenBracket, " " + function);
						}
						state.HistoryString = state.HistoryString.Replace("eⁿ", "e ^");
						state.HistoryString = state.HistoryString.Replace("2ⁿ", "2 ^");
						state.HistoryString = state.HistoryString.Replace("8ⁿ", "8 ^");
						state.HistoryString = state.HistoryString.Replace("10ⁿ", "10 ^");
						state.HistoryString = state.HistoryString.Replace("16ⁿ", "16 ^");
                    }

					UpdateHistory();
					state.PreFunction += " " + function;
					state.OperationJustPressed = false;
					break;
			}
			// Every function returns to the number keypad; only the format toggles keep
			// EqualsJustPressed.
			ResetKeypad();
			if (function != "F↔E" && function != "d↔° ' \"")
			{
				state.EqualsJustPressed = false;
			}
		}

        /// <summary>
        /// Inserts the tapped favourite as a finished entry showing its symbol. It is ignored in
        /// selection mode or right after ")".
        /// </summary>
        void InsertConstant_Tap(object sender, GestureEventArgs e)
        {
			if (!favouritesListBox.IsSelectionEnabled && !state.BracketJustPressed)
            {
				if (state.EqualsJustPressed)
				{
					ResetHistory();
				}

				ConstantItem item = (sender as FrameworkElement).DataContext as ConstantItem;
				state.Number = item.Value;
				state.UpdateHistory = item.Symbol;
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

        /// <summary>
        /// Same as InsertConstant_Tap for a search result, and it also closes the search view.
        /// </summary>
        void InsertConstantFromSearch_Tap(object sender, GestureEventArgs e)
        {
			if (!state.BracketJustPressed)
			{
				if (state.EqualsJustPressed)
				{
					ResetHistory();
				}

				ConstantItem item = (sender as FrameworkElement).DataContext as ConstantItem;
				state.Number = item.Value;
				state.UpdateHistory = item.Symbol;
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

        /// <summary>
        /// Dims all favourites and the surrounding controls while the held item's context menu is
        /// open; FavouritesMenu_Closed restores them.
        /// </summary>
        private void Favourites_Hold(object sender, GestureEventArgs e)
		{
			contextMenuOpen = true;

			for (int i = 0; i < favouritesConstants.Count; i++)
			{
				favouritesConstants[i].Opacity = 0.5;
				favouritesConstants[i].RectangleOpacity = 0.3;
			}
			(sender as StackPanel).Opacity = 1;

			mainPage.ApplicationBar.IsVisible = false;

			display.Opacity = 0.5;
			history.Opacity = 0.5;
			degModeListPicker.Opacity = 0.5;
			topButtons.Opacity = 0.5;
		}

		private void FavouritesMenu_Closed(object sender, RoutedEventArgs e)
		{
			contextMenuOpen = false;

			for (int i = 0; i < favouritesConstants.Count; i++)
			{
				favouritesConstants[i].Opacity = 1;
				favouritesConstants[i].RectangleOpacity = 0.6;
			}

			mainPage.ApplicationBar.IsVisible = true;

			display.Opacity = 1;
			history.Opacity = 1;
			degModeListPicker.Opacity = 1;
			topButtons.Opacity = 1;
		}

		/// <summary>
		/// Dims the full list for the context menu. The "add" entry is disabled if a favourite with
		/// the same Name already exists, and ConstantMenu_Closed enables it again.
		/// </summary>
		private void Constant_Hold(object sender, GestureEventArgs e)
		{
			contextMenuOpen = true;

			foreach (ConstantGroup item in constantsViewModel)
			{
				item.Opacity = 0.5;
				foreach (var item2 in item)
				{
					item2.Opacity = 0.5;
				}
			}
			(sender as StackPanel).Opacity = 1;

			mainPage.ApplicationBar.IsVisible = false;

			favouritesHeader.Opacity = 0.5;
			display.Opacity = 0.5;
			history.Opacity = 0.5;
			degModeListPicker.Opacity = 0.5;
			topButtons.Opacity = 0.5;

			ConstantItem item3 = (sender as FrameworkElement).DataContext as ConstantItem;
		    for (int i = 0; i < favouritesConstants.Count; i++)
			{
				if (favouritesConstants[i].Name == item3.Name)
				{
					item3.IsAddEnabled = false;
					break;
				}
			}
		}

		private void ConstantMenu_Closed(object sender, RoutedEventArgs e)
		{
			contextMenuOpen = false;

			foreach (ConstantGroup item in constantsViewModel)
			{
				item.Opacity = 1;
				foreach (var item2 in item)
				{
					item2.Opacity = 1;
				}
			}

			favouritesHeader.Opacity = 1;
			display.Opacity = 1;
			history.Opacity = 1;
			degModeListPicker.Opacity = 1;
			topButtons.Opacity = 1;
			// If the menu was opened from search results, the app bar stays hidden as the search
			// view requires.
			if (searchGrid.Opacity != 1)
			{
				mainPage.ApplicationBar.IsVisible = true;
			}

		    ConstantItem item3 = (sender as FrameworkElement).DataContext as ConstantItem;
            item3.IsAddEnabled = true;
		}

        /// <summary>
        /// Adds a favourite once per Name. It is inserted before the first entry whose name
        /// compares greater than or equal, so the list stays sorted: "Beta" goes between "Alpha"
        /// and "Gamma" at index 1. A duplicate returns before the toast is shown.
        /// </summary>
        private void AddFavourite_Click(object sender, RoutedEventArgs e)
        {
			ConstantItem item = (sender as FrameworkElement).DataContext as ConstantItem;

			if (favouritesConstants.Count == 0)
			{
				favouritesConstants.Add(item);
				selectButton.IsEnabled = true;
			}
			else
            {
				for (int i = 0; i < favouritesConstants.Count; i++)
				{
					if (favouritesConstants[i].Name == item.Name)
					{
						return;
					}
				}

				int j = 0;
				for (; j < favouritesConstants.Count; j++)
				{
					if (string.Compare(item.Name, favouritesConstants[j].Name) < 1)
						break;
				}

				favouritesConstants.Insert(j, item);
			}

			ToastPrompt toast = new ToastPrompt 
			{ 
				Title = AppResources.ToastMessageAdded, 
				Message = item.Name,
				ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/ApplicationBar.Fav.png", UriKind.Relative))	
			};
			toast.Show();
		}

		/// <summary>
		/// Removing the last favourite also disables selection.
		/// </summary>
		void DeleteFavourite_Click(object sender, RoutedEventArgs e)
		{
			ConstantItem item = (sender as FrameworkElement).DataContext as ConstantItem;
			favouritesConstants.Remove(item);
			if (favouritesConstants.Count == 0)
			{
				selectButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// When the last selected item is unselected, selection mode ends and the favourites bar
		/// comes back; any selection keeps a single enabled delete button.
		/// </summary>
		void Favourites_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{			
			if (favouritesListBox.SelectedItems.Count == 0)
			{
				favouritesListBox.IsSelectionEnabled = false;
				mainPage.ApplicationBar.Buttons.Clear();
				mainPage.ApplicationBar.MenuItems.Clear();
				mainPage.ApplicationBar.Buttons.Add(viewAllButton);
				mainPage.ApplicationBar.Buttons.Add(selectButton);
				mainPage.ApplicationBar.Buttons.Add(searchButton);
				selectButton.IsEnabled = favouritesConstants.Count == 0 ? false : true;
				deleteButton.IsEnabled = false;
			} 
			else
            {
				favouritesListBox.IsSelectionEnabled = true;
				if (mainPage.ApplicationBar.Buttons[0] != deleteButton)
				{
					mainPage.ApplicationBar.Buttons.Clear();
					mainPage.ApplicationBar.MenuItems.Clear();
					mainPage.ApplicationBar.Buttons.Add(deleteButton);
				}
				deleteButton.IsEnabled = true;
			}
		}

        /// <summary>
        /// The selection is cleared right away so that tapping the same item again still raises
        /// events; taps are handled by InsertConstant_Tap.
        /// </summary>
        void ConstantsListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			if (constantsListSelector.SelectedItem != null)
                constantsListSelector.SelectedItem = null;
        }

		void UnSelectConstants()
        {
			favouritesListBox.IsSelectionEnabled = false;
		}

		/// <summary>
		/// A constant matches only if every space-separated word, ignoring case, occurs in its
		/// name, units or symbol. Empty words from repeated spaces are skipped, and an empty box
		/// matches nothing.
		/// </summary>
		private void SearchConstantsViewModel_Filter(object sender, FilterEventArgs e)
        {
			ConstantItem item = e.Item as ConstantItem;

			string[] wordsToFind = searchTextBox.Text.ToLowerInvariant().Split(' ');

			if (wordsToFind.Length == 1 && wordsToFind[0] == "")
			{
				e.Accepted = false;
			}
			else
            {
				if (item != null)
				{
					e.Accepted = true;
					foreach (string word in wordsToFind)
					{
						if (!item.Name.ToLowerInvariant().Contains(word) && !item.Units.ToLowerInvariant().Contains(word) && !item.Symbol.ToLowerInvariant().Contains(word) && word != "")
						{
							e.Accepted = false;
							return;
						}
					}
				}
			}
        }

		/// <summary>
		/// Searching runs on Enter, or on Backspace once the box is empty. The view has no count of
		/// its own, so it is enumerated to decide whether to show "no results".
		/// </summary>
		private void Search_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter || (e.Key == Key.Back && searchTextBox.Text == ""))
			{
				searchConstantsViewModel.View.Refresh();
				
				int count = 0;
				foreach (var item in searchConstantsViewModel.View)
				{
					count++;
				}
				if (count == 0 && searchTextBox.Text != "")
				{
					noResults.Visibility = System.Windows.Visibility.Visible;
				
					var transition = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
					var slideUpTransition = transition.GetTransition(noResults);
					slideUpTransition.Completed += delegate
					{
						slideUpTransition.Stop();
					};
					slideUpTransition.Begin();
				}
				else
				{
					noResults.Visibility = System.Windows.Visibility.Collapsed;

                    var transition = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
					var slideUpTransition = transition.GetTransition(searchConstantsListSelector);
					slideUpTransition.Completed += delegate
					{
						slideUpTransition.Stop();
					};
					slideUpTransition.Begin();
				}
			}
		}

        /// <summary>
        /// Leaves search. The text is cleared and the view refreshed only after the animation, so
        /// the emptied list is never seen.
        /// </summary>
        void HideConstantsSearch()
        {
			ContentGrid.Opacity = 1;
			searchGrid.Opacity = 0;
			ContentGrid.IsHitTestVisible = true;
			searchGrid.IsHitTestVisible = false;
			mainPage.ApplicationBar.IsVisible = true;
			
			var transition = new SlideTransition { Mode = SlideTransitionMode.SlideDownFadeIn };
			var slideLeftTransition = transition.GetTransition(ContentGrid);
			slideLeftTransition.Completed += delegate
			{
				slideLeftTransition.Stop();
				searchTextBox.Text = "";
				searchConstantsViewModel.View.Refresh();
			};
			slideLeftTransition.Begin();
		}

        private void SearchConstantsListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			if (searchConstantsListSelector.SelectedItem != null)
				searchConstantsListSelector.SelectedItem = null;
		}

        void MemoryFunction_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
				SoundEffects.PlaySpacebar();

			ImplementMemoryFunction((sender as Button).Content.ToString());
		}

		/// <summary>
		/// Runs a statistics function over memory values. memoryList is rebuilt from the selected
		/// entries, or from all entries when none are selected, only when memoryChanged is set. If
		/// "mode" finds several values, repeated presses step through them and wrap back to the
		/// first. The function name is used as the history entry.
		/// </summary>
		void ImplementMemoryFunction(string function)
        {
			if (state.EqualsJustPressed)
			{
				ResetHistory();
			}

			if (!state.BracketJustPressed)
			{
				if (memoryChanged)
				{
					memoryList.Clear();
					int i = 0;
					if (memoryMultiselectList.SelectedItems.Count == 0)
					{
						for (i = 0; i < memoryViewModel.Count; i++)
						{
							memoryList.Add(memoryViewModel[i].Value);
						}
					}
					else
					{
						IList items = memoryMultiselectList.SelectedItems;
						for (i = 0; i < items.Count; i++)
						{
							memoryList.Add((items[i] as DoubleMemory).Value);
						}
					}
					modalIndex = 0;
				}
				if (function == "mode")
				{
					List<double> res = Methods.Mode(memoryList);
					state.Number = res[modalIndex];
					modalIndex = modalIndex == res.Count - 1 ? 0 : modalIndex + 1;
				}
				else
				{
					state.Number = DoubleFunctions.MemoryFunction(function, memoryList);
                }
				state.UpdateHistory = function;
				state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
				SetDisplay();

				state.PostFunction = "";
				state.NewNumber = true;
				state.OperationJustPressed = false;
				state.BracketJustPressed = false;
			}

			state.EqualsJustPressed = false;
			memoryChanged = false;
		}

        /// <summary>
        /// Inserts a tapped memory value as a finished entry, except in selection mode. After ")",
        /// the value is not inserted but the keypad still returns.
        /// </summary>
        private void InsertMemory_Tap(object sender, GestureEventArgs e)
        {
            if (!memoryMultiselectList.IsSelectionEnabled)
            {
				if (!state.BracketJustPressed)
				{
		            if (state.EqualsJustPressed)
		            {
			            ResetHistory();
		            }

		            DoubleMemory item = (sender as FrameworkElement).DataContext as DoubleMemory;
		            state.Number = item.Value;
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

        /// <summary>
        /// Dims every memory entry and the surrounding controls while the held entry's context menu
        /// is open.
        /// </summary>
        private void Memory_Hold(object sender, GestureEventArgs e)
		{
			contextMenuOpen = true;

			for (int i = 0; i < memoryViewModel.Count; i++)
			{
				memoryViewModel[i].Opacity = 0.5;
				memoryViewModel[i].ButtonOpacity = 0.5;
            }
            (sender as TextBlock).Opacity = 1;

            mainPage.ApplicationBar.IsVisible = false;

            display.Opacity = 0.5;
			history.Opacity = 0.5;
			degModeListPicker.Opacity = 0.5;
			topButtons.Opacity = 0.5;
			memoryFunctions.Opacity = 0.5;
		}

		private void MemoryMenu_Closed(object sender, RoutedEventArgs e)
		{
			contextMenuOpen = false;

			for (int i = 0; i < memoryViewModel.Count; i++)
			{
				memoryViewModel[i].Opacity = 1;
				memoryViewModel[i].ButtonOpacity = 1;
			}

			mainPage.ApplicationBar.IsVisible = true;

			display.Opacity = 1;
			history.Opacity = 1;
			degModeListPicker.Opacity = 1;
			topButtons.Opacity = 1;
			memoryFunctions.Opacity = 1;
		}

		/// <summary>
		/// Same split as Copy_Click: formatted text for the clipboard and an invariant number for
		/// pasting inside the app.
		/// </summary>
		private void CopyMemory_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(((sender as FrameworkElement).DataContext as DoubleMemory).String);
			mainPage.clipboardNumber = ((sender as FrameworkElement).DataContext as DoubleMemory).Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Removes one entry and updates the commands for the new count; the statistics list will
		/// be rebuilt on next use.
		/// </summary>
		private void DeleteMemory_Click(object sender, RoutedEventArgs e)
		{
			DoubleMemory item = (sender as FrameworkElement).DataContext as DoubleMemory;
			memoryViewModel.Remove(item);
			
			if (memoryViewModel.Count == 0)
			{
				memoryFunctions.Opacity = 0.5;
				memoryFunctions.IsHitTestVisible = false;
				selectButton.IsEnabled = false;
				clearMemoryMenuItem.IsEnabled = false;
			}

			sortAscMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
			sortDescMenuItem.IsEnabled = memoryViewModel.Count > 1 ? true : false;
			memoryChanged = true;
		}

        /// <summary>
        /// Entering selection mode replaces select with delete, and the Buttons[2] check skips the
        /// rebuild when delete is already there. Leaving selection mode restores the full memory
        /// bar and its count-based enablement.
        /// </summary>
        void Memory_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (memoryMultiselectList.IsSelectionEnabled)
            {
				if (mainPage.ApplicationBar.Buttons[2] != deleteButton)
				{
					mainPage.ApplicationBar.Buttons.Clear();
					mainPage.ApplicationBar.MenuItems.Clear();
					mainPage.ApplicationBar.Buttons.Add(addButton);
					mainPage.ApplicationBar.Buttons.Add(subtractButton);
					mainPage.ApplicationBar.Buttons.Add(deleteButton);
				}
				deleteButton.IsEnabled = memoryMultiselectList.SelectedItems.Count == 0 ? false : true;
			}
			else
            {
				mainPage.ApplicationBar.Buttons.Clear();
				mainPage.ApplicationBar.Buttons.Add(addButton);
				mainPage.ApplicationBar.Buttons.Add(subtractButton);
				mainPage.ApplicationBar.Buttons.Add(selectButton);
				mainPage.ApplicationBar.MenuItems.Add(clearMemoryMenuItem);
				mainPage.ApplicationBar.MenuItems.Add(sortAscMenuItem);
				mainPage.ApplicationBar.MenuItems.Add(sortDescMenuItem);
				if (memoryViewModel.Count == 0)
				{
					memoryFunctions.Opacity = 0.5;
					memoryFunctions.IsHitTestVisible = false;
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

        /// <summary>
        /// Statistics follow the selection, so any change marks memoryList for a rebuild.
        /// </summary>
        private void Memory_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			deleteButton.IsEnabled = memoryMultiselectList.SelectedItems.Count == 0 ? false : true;
		    memoryChanged = true;
		}

		void UnSelectMemory()
        {
			memoryMultiselectList.IsSelectionEnabled = false;
		}

		/// <summary>
		/// Shows the grouped display text and passes 90 and the display width to
		/// Methods.SetFontSize to choose the font size.
		/// </summary>
		void SetDisplay()
		{
			display.Text = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
			display.FontSize = Methods.SetFontSize(display.Text, 90, display.Width);
		}

		/// <summary>
		/// Layout is updated first so ActualWidth includes the new text; scrolling to that width
		/// keeps the latest part of the history visible.
		/// </summary>
		void UpdateHistory()
		{
			history.Text = state.HistoryString;
			historyScrollViewer.UpdateLayout();
			historyScrollViewer.ScrollToHorizontalOffset(history.ActualWidth);
		}

		void ResetHistory()
		{
			state.HistoryString = "";
			UpdateHistory();
		}

		/// <summary>
		/// Returns to the number keypad. It leaves both selection modes, restores the three
		/// mode-button colours and the default app bar, and unlocks the pivot.
		/// </summary>
		void ResetKeypad()
		{
			UnSelectConstants();
			UnSelectMemory();
			mainPage.ResetApplicationBar();

			shift.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
			shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
			constants.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
			constants.Background = new SolidColorBrush(Color.FromArgb(255, 0xA2, 0xC1, 0x39));
			memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
			memory.Background = new SolidColorBrush(Color.FromArgb(255, 0xF0, 0x96, 0x09));
			keypad.Opacity = 1;
			constantsGrid.Opacity = 0;
			functionPad.Opacity = 0;
			memoryPad.Opacity = 0;
			keypad.IsHitTestVisible = true;
			constantsGrid.IsHitTestVisible = false;
			functionPad.IsHitTestVisible = false;
			memoryPad.IsHitTestVisible = false;
			mainPage.calcPivot.IsLocked = false;
        }
    }
}
