/*
 * Runs a basic calculator panel with tax keys, a memory list, an undo stack and a list of recent
 * results. Button handlers edit one shared BasicStateTax record and one DoubleMath object. The
 * record holds the typed text, the number, the history line and flags such as NewNumber and
 * EqualsJustPressed; the math object holds parallel lists of pending operands, operations,
 * brackets and functions, which Equals_Click evaluates and then resets. Before most operations
 * UpdateTempState pushes copies of both onto two parallel stacks, and Undo_Click pops them
 * together. State, math, the undo stacks, history and memory are read from isolated storage in the
 * constructor and written back when the layout root unloads. LayoutRoot_Loaded re-reads settings
 * or state when the main page's flags show a return from settings or recent calculations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Coding4Fun.Phone.Controls;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using CalculatorLibrary;
using System.Net.NetworkInformation;
using MathLibrary;
using TranslationLibrary;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Info;
namespace Calculator
{
    public partial class Basic : UserControl
    {
        //Used to access the Silverlight app and Main Page
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Taken from the root frame's current content when the control is built; every app bar,
        /// pivot, tile and clipboard access below goes through it, so MainPage must be the frame's
        /// content at that time.
        /// </summary>
        MainPage mainPage = (System.Windows.Application.Current.RootVisual as PhoneApplicationFrame).Content as MainPage;

        //Settings for the calculator
        Basic_Settings settings = new Basic_Settings();
        /// <summary>
        /// Only its SoundEffects flag is read here, once before each key sound.
        /// </summary>
        General_Settings genSettings = new General_Settings();

        //String to keep track of tax settings
        string taxSetting = "";
        /// <summary>
        /// Local copies of the Basic_Settings values, taken in the constructor and refreshed in
        /// LayoutRoot_Loaded; keeping them lets Loaded compare against the stored settings and
        /// reformat only when a formatting option has changed.
        /// </summary>
        bool opPrec;
        bool digGroup;
        string displayMode;
        int decPlaces;
        bool removeZeros;

        //Calculator state
        BasicStateTax state = new BasicStateTax(0, 0, "0", "", "0", "", "", "", true, false, false, false, false);
        /// <summary>
        /// Undo stack of state snapshots, kept index-aligned with mathCollection: UpdateTempState
        /// pushes to both, Undo_Click reads and removes both at the same index, and ClearTempState
        /// empties both.
        /// </summary>
        Collection<BasicStateTax> stateCollection = new Collection<BasicStateTax>();

        //Expression evaluator
        DoubleMath math = new DoubleMath();
        /// <summary>
        /// Math half of each undo snapshot; entry i belongs with stateCollection entry i.
        /// </summary>
        Collection<DoubleMath> mathCollection = new Collection<DoubleMath>();

        //History list
        ObservableCollection<Double_History> historyList = new ObservableCollection<Double_History>();

        //Memory list
        SmartCollection<DoubleMemory> memoryViewModel = new SmartCollection<DoubleMemory>();

        //Context menu flag
        bool contextMenuOpen = false;

        //Application bar buttons and menu items
        ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
        /// <summary>
        /// These items are built once and swapped in and out of mainPage.ApplicationBar: the memory
        /// pad shows add, subtract and select, selection mode replaces select with deleteButton,
        /// and the three menu items appear with the memory pad.
        /// </summary>
        ApplicationBarIconButton selectButton = new ApplicationBarIconButton();
        ApplicationBarIconButton addButton = new ApplicationBarIconButton();
        ApplicationBarIconButton subtractButton = new ApplicationBarIconButton();
        ApplicationBarMenuItem clearMemoryMenuItem = new ApplicationBarMenuItem();
        ApplicationBarMenuItem sortAscMenuItem = new ApplicationBarMenuItem();
        ApplicationBarMenuItem sortDescMenuItem = new ApplicationBarMenuItem();

        public Basic()
        {
            // InitializeComponent has to run first because ReadState ends in UpdateHistory, which
            // writes to the history text block and its scroll viewer.
            InitializeComponent();

            //Read settings
            opPrec = settings.OpPrec;
            digGroup = settings.DigGroup;
            displayMode = settings.DisplayMode;
            decPlaces = settings.DecPlaces;
            removeZeros = settings.RemoveZeros;

            //Read files
            ReadHistory();
            // The Read methods catch failed reads, so a missing or unreadable file leaves the
            // field's starting value or a built-in default, and a first run starts from a cleared
            // calculator.
            ReadState();
            ReadMath();
            ReadTempState();
            // ReadMemory can replace memoryViewModel with the collection read from storage, which
            // is why ItemsSource is bound only after this call.
            ReadMemory();
            ReadTax();

            //Set MultiselectList ItemsSource to memoryViewModel collection
            memoryMultiselectList.ItemsSource = memoryViewModel;

            //Disable/Enable application bar buttons and menu items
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

            //Set decimalPoint content to decimal separator of culture
            decimalPoint.Content = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            //Prepare calculator display elements
            SetDisplay();
            // SetDisplay and SetTax redraw the entry and the tax line from the restored state;
            // SetTax also scrolls the history line to its end.
            SetTax();

            //Format memory strings
            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                // Stored memory entries are re-rendered with the current display mode, decimal
                // places and grouping, because these settings may have changed since the entries
                // were saved.
                string tempString = Methods.NumberToString(memoryViewModel[i].Value, displayMode, decPlaces, removeZeros);
                memoryViewModel[i].String = Methods.SetDigitGrouping(tempString, digGroup, CultureInfo.CurrentCulture);
            }

            //Re-format the history string if it holds a plain number
            try
            {
                // Only a plain number parses here; an UpdateHistory holding other text throws, and
                // the empty catch leaves it unchanged. If it does parse, it is rebuilt from
                // DisplayString with grouping applied.
                Double.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                state.UpdateHistory =
                    Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            }

            catch { }

            //Application bar buttons and menu items
            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
            deleteButton.Text = AppResources.AppBarDelete;
            deleteButton.Click += new EventHandler(DeleteButton_Click);

            selectButton.IconUri = new Uri("/Images/ApplicationBar.Select.png", UriKind.Relative);
            selectButton.Text = AppResources.AppBarSelect;
            selectButton.Click += new EventHandler(SelectButton_Click);
            selectButton.IsEnabled = false;

            addButton.IconUri = new Uri("/Images/ApplicationBar.Add.png", UriKind.Relative);
            addButton.Text = AppResources.AppBarAdd;
            addButton.Click += new EventHandler(AddButton_Click);

            subtractButton.IconUri = new Uri("/Images/ApplicationBar.Subtract.png", UriKind.Relative);
            subtractButton.Text = AppResources.AppBarMinus;
            subtractButton.Click += new EventHandler(SubtractButton_Click);

            clearMemoryMenuItem.Text = AppResources.AppBarMemClear;
            clearMemoryMenuItem.Click += new EventHandler(ClearMemoryMenuItem_Click);

            sortAscMenuItem.Text = AppResources.AppBarMemSortAsc;
            sortAscMenuItem.Click += new EventHandler(SortMenuItem_Click);

            sortDescMenuItem.Text = AppResources.AppBarMemSortDesc;
            sortDescMenuItem.Click += new EventHandler(SortMenuItem_Click);

            //Clear the applicationbar
            mainPage.ApplicationBar.MenuItems.Clear();
        }

        /// <summary>
        /// Used after sorting so the list shows its first entry; it scrolls the inner ScrollViewer
        /// that Methods.FindScrollViewer returns for the list.
        /// </summary>
        private void ScrollMemoryToStart()
        {
            ScrollViewer sv = Methods.FindScrollViewer(memoryMultiselectList);
            sv.ScrollToVerticalOffset(0);
        }

        private void ScrollMemoryToEnd()
        {
            // UpdateLayout runs first so that ScrollableHeight already counts the entry just
            // added; without it the scroll would use the height from before the add.
            memoryMultiselectList.UpdateLayout();
            ScrollViewer sv = Methods.FindScrollViewer(memoryMultiselectList);
            sv.ScrollToVerticalOffset(sv.ScrollableHeight);
        }

        //Refresh after returning from settings or recent calculations
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // navigatedToSettings is read from the main page and cleared below once handled. On a
            // return from settings, precedence and the tax rate are always reloaded, while the
            // reformatting runs only if one of the four display options changed.
            if (mainPage.navigatedToSettings == true)
            {
                opPrec = settings.OpPrec;
                ReadTax();

                if (digGroup != settings.DigGroup ||
                    displayMode != settings.DisplayMode ||
                    decPlaces != settings.DecPlaces ||
                    removeZeros != settings.RemoveZeros)
                {
                    digGroup = settings.DigGroup;
                    displayMode = settings.DisplayMode;
                    decPlaces = settings.DecPlaces;
                    removeZeros = settings.RemoveZeros;

                    // A finished number (NewNumber true) is re-rendered from state.Number; a
                    // number still being typed keeps its digits as entered.
                    if (state.NewNumber == true)
                        state.DisplayString = Methods.NumberToString(state.Number, displayMode, settings.DecPlaces, settings.RemoveZeros);

                    SetDisplay();

                    for (int i = 0; i < memoryViewModel.Count; i++)
                    {
                        string tempString = Methods.NumberToString(memoryViewModel[i].Value, displayMode, settings.DecPlaces, settings.RemoveZeros);
                        memoryViewModel[i].String = Methods.SetDigitGrouping(tempString, digGroup, CultureInfo.CurrentCulture);
                    }

                    SetTax();
                }
            }

            // After recent calculations, state and history are read back from storage, replacing
            // the copies in memory, and the live tile is rebuilt from the reloaded history.
            if (mainPage.navigatedToRecent == true)
            {
                ReadState();
                ReadHistory();
                UpdateTiles();

                //Re-evaluate number playing with the extremes of double
                string temp = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                string temp1 = "";

                try { temp1 = Methods.NumberToString(Double.Parse(state.DisplayString, CultureInfo.InvariantCulture), displayMode, decPlaces, removeZeros); }
                catch { }

                // temp is Number in the current format, and temp1 is DisplayString parsed and
                // formatted the same way. They differ when the two no longer agree, or when
                // DisplayString does not parse and temp1 stays empty; in either case the display
                // follows Number.
                if (temp != temp1)
                {
                    //Adjust display string to match number instead
                    state.DisplayString = temp;

                    //Reset tax, re-set display
                    ResetTax();
                    SetDisplay();
                }
            }

            // Shared tail for both kinds of return: regroup a plain-number history entry, restore
            // the root's opacity and clear both flags so this work runs once per return.
            if (mainPage.navigatedToSettings == true || mainPage.navigatedToRecent == true)
            {
                //Re-format the history string if it holds a plain number
                try
                {
                    Double.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                    state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                }

                catch { }

                LayoutRoot.Opacity = 1;
                mainPage.navigatedToSettings = false;
                mainPage.navigatedToRecent = false;
            }

            // The app bar is shown only while the first pivot item is selected.
            if (mainPage.calcPivot.SelectedIndex == 0)
            {
                mainPage.ApplicationBar.IsVisible = true;
            }

            // Subscribed on every Loaded and removed in Unloaded. Removing with a new delegate for
            // the same target and method detaches the earlier one, so one handler stays attached
            // across navigations.
            mainPage.BackKeyPress += new EventHandler<CancelEventArgs>(OnBackKeyPress);
        }

        //Store state info
        private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            // When leaving for recent calculations, history and state are not written here, so the
            // ReadState and ReadHistory calls in Loaded on return see the files as they then are
            // rather than this control's copies.
            if (mainPage.navigatedToRecent == false)
            {
                SaveHistory();
                SaveState();
            }

            // Math, both undo stacks and memory are written on every unload.
            SaveMath();
            SaveTempState();
            SaveMemory();

            mainPage.BackKeyPress -= new EventHandler<CancelEventArgs>(OnBackKeyPress);
        }

        //Close clear menu if it was pressed. If not, go back to the keypad
        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            // Back is handled in priority order: an open clear panel closes first, then memory
            // selection mode ends, then the memory pad gives way to the keypad. Each case cancels
            // the navigation; while a context menu is open none of them runs.
            if (clearButtons.Opacity == 1 && contextMenuOpen == false)
            {
                ResetClear();
                e.Cancel = true;
            }

            else if (memoryMultiselectList.IsSelectionEnabled == true && contextMenuOpen == false)
            {
                UnSelectMemory();

                // The bar goes back to add, subtract and select; sorting is enabled only with two
                // or more entries.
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
                    sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                    sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                }

                e.Cancel = true;
            }

            else if (keypad.Opacity == 0 && contextMenuOpen == false)
            {
                ResetKeypad();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Completion callback for Guide.BeginShowMessageBox; EndShowMessageBox finishes the call
        /// for the given result.
        /// </summary>
        private void MessageBoxClosed(IAsyncResult ar)
        {
            Guide.EndShowMessageBox(ar);
        }

        #region Memory Menu

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // The selected items are copied to a list first so that the removals below do not
            // change SelectedItems while it is being walked.
            System.Collections.IList selected = memoryMultiselectList.SelectedItems;

            List<DoubleMemory> list = new List<DoubleMemory>();

            for (int i = 0; i < selected.Count; i++)
            {
                list.Add(selected[i] as DoubleMemory);
            }

            foreach (DoubleMemory x in list)
            {
                memoryViewModel.Remove(x);
            }
        }

        private void SelectButton_Click(object sender, EventArgs e)
        {
            memoryMultiselectList.IsSelectionEnabled = true;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // With entries selected, the current number is added to each of them in place and each
            // display string is regenerated; with none selected, a new entry holding the number is
            // appended and scrolled into view. Example: a selected entry of 10 and a current
            // number of 2.5 give 12.5.
            if (memoryMultiselectList.SelectedItems.Count > 0)
            {
                System.Collections.IList selected = memoryMultiselectList.SelectedItems;

                for (int i = 0; i < selected.Count; i++)
                {
                    (selected[i] as DoubleMemory).Value += state.Number;
                    (selected[i] as DoubleMemory).String = Methods.SetDigitGrouping(Methods.NumberToString((selected[i] as DoubleMemory).Value, displayMode, decPlaces, removeZeros), digGroup, CultureInfo.CurrentCulture);
                }
            }

            else
            {
                string temp = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                memoryViewModel.Add(new DoubleMemory(state.Number, Methods.SetDigitGrouping(temp, digGroup, CultureInfo.CurrentCulture)));
                ScrollMemoryToEnd();
            }

            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
            // Sorting stays disabled until at least two entries exist.
            sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
            sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
        }

        private void SubtractButton_Click(object sender, EventArgs e)
        {
            // Works like AddButton_Click but subtracts; with nothing selected, the new entry holds
            // the negated number, so 7 on the display stores -7.
            if (memoryMultiselectList.SelectedItems.Count > 0)
            {
                System.Collections.IList selected = memoryMultiselectList.SelectedItems;

                for (int i = 0; i < selected.Count; i++)
                {
                    (selected[i] as DoubleMemory).Value -= state.Number;
                    (selected[i] as DoubleMemory).String = Methods.SetDigitGrouping(Methods.NumberToString((selected[i] as DoubleMemory).Value, displayMode, decPlaces, removeZeros), digGroup, CultureInfo.CurrentCulture);
                }
            }

            else
            {
                string temp = Methods.NumberToString(-state.Number, displayMode, decPlaces, removeZeros);
                memoryViewModel.Add(new DoubleMemory(-state.Number, Methods.SetDigitGrouping(temp, digGroup, CultureInfo.CurrentCulture)));
                ScrollMemoryToEnd();
            }

            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
            sortAscMenuItem.IsEnabled = true;
            sortDescMenuItem.IsEnabled = true;
        }

        private void ClearMemoryMenuItem_Click(object sender, EventArgs e)
        {
            // Empties the list, ends selection mode if it is on, and disables every item that
            // needs entries to work.
            memoryViewModel.Clear();

            if (mainPage.ApplicationBar.Buttons[0] == deleteButton)
            {
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
            }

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
            // The entries are copied out, sorted with DoubleMemory's default comparer and reversed
            // for the descending item; both menu items share this handler, and the sender picks
            // the direction.
            List<DoubleMemory> temp = new List<DoubleMemory>();
            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                temp.Add(memoryViewModel[i]);
            }

            temp.Sort();

            if ((ApplicationBarMenuItem)sender == sortDescMenuItem)
            {
                temp.Reverse();
            }

            // The collection is refilled in the new order, and the list scrolls back to its top.
            memoryViewModel.Clear();
            memoryViewModel.AddRange(temp);
            ScrollMemoryToStart();
        }

        #endregion

        #region Save and Load Settings

        /// <summary>
        /// History, state and math are stored under the Basic folder; memory is written to
        /// DoubleMemory.xml at the storage root.
        /// </summary>
        public void SaveHistory()
        {
            FileMethods.SaveToIsolatedStorage(historyList, "Basic/History1.xml");
        }

        public void SaveState()
        {
            FileMethods.SaveToIsolatedStorage(state, "Basic/StateTax.xml");
        }

        public void SaveMath()
        {
            FileMethods.SaveToIsolatedStorage(math, "Basic/Math.xml");
        }

        /// <summary>
        /// Both undo stacks are written together, and ReadTempState reads them back as a pair.
        /// </summary>
        public void SaveTempState()
        {
            FileMethods.SaveToIsolatedStorage(stateCollection, "Basic/TempStateTax.xml");
            FileMethods.SaveToIsolatedStorage(mathCollection, "Basic/TempMath.xml");
        }

        public void SaveMemory()
        {
            FileMethods.SaveToIsolatedStorage(memoryViewModel, "DoubleMemory.xml");
        }

        private void ReadHistory()
        {
            try
            {
                // If the read fails, historyList keeps the collection it already had.
                historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Double_History>>("Basic/History1.xml");
            }

            catch { }
        }

        private void ReadState()
        {
            // After loading, the history text block is refreshed from the restored HistoryString.
            try { state = FileMethods.ReadFromIsolatedStorage<BasicStateTax>("Basic/StateTax.xml"); }
            catch { }

            UpdateHistory();
        }

        private void ReadMath()
        {
            // If the read fails, math gets one slot in each of its four lists: a zero operand and
            // an empty operation and function. Code below indexes Operation[0] and Operand[0] and
            // treats an empty Operation[0] as no pending operation.
            try { math = FileMethods.ReadFromIsolatedStorage<DoubleMath>("Basic/Math.xml"); }
            catch
            {
                math.Bracket = new List<int> { 0 };
                math.Operand = new List<Double> { 0 };
                math.Operation = new List<String> { "" };
                math.Function = new List<String> { "" };
            }
        }

        private void ReadTempState()
        {
            try
            {
                // If either file fails to read, both undo stacks start empty so that their
                // lengths match.
                stateCollection = FileMethods.ReadFromIsolatedStorage<Collection<BasicStateTax>>("Basic/TempStateTax.xml");
                mathCollection = FileMethods.ReadFromIsolatedStorage<Collection<DoubleMath>>("Basic/TempMath.xml");
            }

            catch
            {
                stateCollection = new Collection<BasicStateTax>();
                mathCollection = new Collection<DoubleMath>();
            }
        }

        private void ReadMemory()
        {
            try { memoryViewModel = FileMethods.ReadFromIsolatedStorage<SmartCollection<DoubleMemory>>("DoubleMemory.xml"); }
            catch { }
        }

        private void ReadTax()
        {
            // A missing or unreadable tax file falls back to a rate of 20 percent; Tax_Click
            // parses this string with the invariant culture.
            try { taxSetting = FileMethods.ReadFromIsolatedStorage<string>("Basic/Tax.xml"); }
            catch { taxSetting = "20"; }
        }

        #endregion

        #region Display Elements

        /// <summary>
        /// Tapping the display toggles the clear panel. Opening it dims the history, the tax line
        /// and whichever pad is fully shown, routes taps to the clear buttons and canvas, hides the
        /// app bar and locks the pivot; a second tap closes it through ResetClear.
        /// </summary>
        private void Display_Tap(object sender, RoutedEventArgs e)
        {
            //Show Clear Options
            if (clearButtons.Opacity == 0)
            {
                clearButtons.Opacity = 1;
                topButtons.Opacity = 0;

                history.Opacity = 0.5;
                taxTextBlock.Opacity = 0.5;

                //Nice fade effect for keypad
                if (keypad.Opacity == 1)
                    keypad.Opacity = 0.5;

                //Nice fade effect for memory
                if (memoryPad.Opacity == 1)
                    memoryPad.Opacity = 0.5;

                clearButtons.IsHitTestVisible = true;
                clearCanvas.IsHitTestVisible = true;
                topButtons.IsHitTestVisible = false;

                mainPage.ApplicationBar.IsVisible = false;

                mainPage.calcPivot.IsLocked = true;
            }
            
            else
            {
                ResetClear();
            }
        }

        private void Display_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Paste is offered only when no bracket was just pressed and mainPage.clipboardNumber
            // parses as an invariant-culture number.
            if (state.BracketJustPressed == true)
                displayPaste.IsEnabled = false;

            else
            {
                displayPaste.IsEnabled = true;

                try { Double.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture); }
                catch { displayPaste.IsEnabled = false; }
            }

            // While this flag is set, OnBackKeyPress leaves the back key alone.
            contextMenuOpen = true;

            mainPage.ApplicationBar.IsVisible = false;

            //Nice fade effect
            history.Opacity = 0.5;
            taxTextBlock.Opacity = 0.5;

            // Only elements at full opacity are dimmed, so a hidden pad (opacity 0) stays hidden.
            if (topButtons.Opacity == 1)
                topButtons.Opacity = 0.5;

            if (clearButtons.Opacity == 1)
                clearButtons.Opacity = 0.5;

            if (keypad.Opacity == 1)
                keypad.Opacity = 0.5;

            if (memoryPad.Opacity == 1)
                memoryPad.Opacity = 0.5;
        }

        private void DisplayMenu_Closed(object sender, RoutedEventArgs e)
        {
            contextMenuOpen = false;

            history.Opacity = 1;
            taxTextBlock.Opacity = 1;

            // If the clear panel was not open, the normal view comes back and hidden pads stay
            // hidden; otherwise only the clear panel returns to full opacity.
            if (clearButtons.Opacity == 0)
            {
                mainPage.ApplicationBar.IsVisible = true;

                topButtons.Opacity = 1;

                if (keypad.Opacity != 0)
                    keypad.Opacity = 1;

                if (memoryPad.Opacity != 0)
                    memoryPad.Opacity = 1;
            }

            else
            {
                clearButtons.Opacity = 1;
            }
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // The clipboard gets the formatted display text, while the number itself is kept
            // separately in invariant form so that Paste_Click can parse it back without grouping
            // or display rounding.
            Clipboard.SetText(display.Text);
            mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            // A stored clipboard value that does not parse becomes NaN.
            try { state.Number = Double.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture); }
            catch { state.Number = Double.NaN; }

            state.NewNumber = true;
            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
            SetDisplay();
            state.UpdateHistory =
                Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);

            // Pasting straight after equals starts a new history line, which through ResetHistory
            // also clears the undo stack.
            if (state.EqualsJustPressed == true)
            {
                ResetHistory();
                state.EqualsJustPressed = false;
            }

            state.OperationJustPressed = false;
            ResetTax();
        }

        #endregion

        #region Keypad Methods

        /// <summary>
        /// taxPlus adds tax to the current number, and the other tax key removes tax already
        /// contained in it. With a rate of 20 percent, taxPlus on 100 computes a tax of 20 and
        /// gives 120; the other key on 120 computes 120 - 120 / 1.2 = 20 and gives 100. The tax
        /// amount is shown on its own line, and the history line records which key was used.
        /// </summary>
        private void Tax_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects == true)
                SoundEffects.PlaySpacebar();

            //Store the previous state so the user can undo
            UpdateTempState();

            //Get the tax value
            double tax = Double.Parse(taxSetting,CultureInfo.InvariantCulture);

            //Reset history if necessary
            if (state.EqualsJustPressed == true) ResetHistory();

            //Update tax string in case its needed in calculation (Tax + or -)
            double taxValue = ((Button)sender).Name == "taxPlus"
                              ?(state.Number * tax / 100)
                              : (state.Number) - (state.Number / (1 + (tax / 100)));

            //Store a nicely formated tax string (rounded)
            state.TaxString = Methods.NumberToString(taxValue, displayMode, decPlaces, removeZeros);

            //Update tax display
            SetTax();

            //Update number to include tax
            state.Number = ((Button)sender).Name == "taxPlus"
                            ? (state.Number + taxValue)
                            : (state.Number - taxValue);

            //Prepare display string
            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
            SetDisplay();

            //Update history string
            state.UpdateHistory += ((Button)sender).Name == "taxPlus" ? "+" : "-";
            state.UpdateHistory += AppResources.FunctionTax;

            //Reset the keypad
            ResetKeypad();

            //Let the new number begin...
            state.EqualsJustPressed = false;
            // The result counts as a finished number, so the next digit starts a new entry.
            state.NewNumber = true;
            state.OperationJustPressed = false;
        }

        private void Memory_Click(object sender, RoutedEventArgs e)
        {
            //Show Memory
            if (memoryPad.Opacity == 0)
            {
                // Opening the memory pad highlights the memory key, swaps the keypad for the
                // memory pad, installs the memory app bar buttons and menu items, and locks the
                // pivot; pressing the key again while the pad is shown goes back through
                // ResetKeypad.
                memory.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
                memory.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as Brush;

                keypad.Opacity = 0;
                memoryPad.Opacity = 1;

                keypad.IsHitTestVisible = false;
                memoryPad.IsHitTestVisible = true;

                //Animate
                SlideTransition transition = new SlideTransition();
                transition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition trans = transition.GetTransition(memoryPad);
                trans.Completed += delegate
                {
                    trans.Stop();  // To avoid re-triggering the Completed event.
                };
                trans.Begin();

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
                    sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                    sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                }

                mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;

                mainPage.calcPivot.IsLocked = true;
            }

            //Hide Memory
            else
                ResetKeypad();
        }

        /// <summary>
        /// Clears everything (pending math, the entry, the history line, the tax and the flags) and
        /// also the undo stack, so nothing before this point can be undone.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects == true)
                SoundEffects.PlayDelete();

            math.Reset();
            state.Number = 0;
            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
            state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
            SetDisplay();
            ResetHistory();
            ResetTax();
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
            if (genSettings.SoundEffects == true)
                SoundEffects.PlayDelete();

            // The clear keys do nothing right after a bracket key. The three clear buttons share
            // this handler and are told apart by Name.
            if (state.BracketJustPressed == false)
            {
                if (state.EqualsJustPressed == true)
                {
                    ResetHistory();
                    state.EqualsJustPressed = false;
                }

                // clearError always resets the entry to 0. The backspace keys do the same when one
                // character remains or when the display holds Infinity, -Infinity or NaN, which
                // cannot be edited one character at a time.
                if ((((Button)sender).Name).ToString() == "clearError" ||
                    state.DisplayString.Length == 1 ||
                    state.DisplayString == "Infinity" ||
                    state.DisplayString == "-Infinity" ||
                    state.DisplayString == "NaN")
                {
                    state.Number = 0;
                    state.DisplayString = "0";
                    state.UpdateHistory = "0";
                    state.NewNumber = true;
                    ResetClear();
                }

                else
                {
                    if ((((Button)sender).Name).ToString() == "clearForward" && state.DisplayString != "0")
                    {
                        // clearForward removes the first character and then strips any leading
                        // zeros this exposes. Example: 100 becomes 00, no point or non-zero digit
                        // is found, the string goes empty and is reset to 0 below; 10.5 becomes
                        // 0.5, which is cut to .5 and then gets its 0 back.
                        state.DisplayString = state.DisplayString.Remove(0, 1);

                        state.NewNumber = false;

                        if (state.DisplayString.Length != 1 && state.DisplayString.StartsWith("0") == true)
                        {
                            int index = state.DisplayString.IndexOfAny(new char[] { '.', '1', '2', '3', '4', '5', '6', '7', '8', '9' });

                            if (index == -1)
                                state.DisplayString = "";

                            else
                                state.DisplayString = state.DisplayString.Remove(0, index);

                            if (state.DisplayString.StartsWith(".") == true)
                                state.DisplayString = "0" + state.DisplayString;
                        }

                        // If the exponent marker is now first, the marker and its sign are both
                        // dropped: 5E+10 becomes E+10 and then 10.
                        if (state.DisplayString.StartsWith("E") == true)
                            state.DisplayString = state.DisplayString.Substring(2);
                    }

                    if ((((Button)sender).Name).ToString() == "clearBackward" && state.DisplayString != "0")
                    {
                        // clearBackward removes the last character and also removes an E that this
                        // leaves at the end: 5E+ becomes 5E and then 5.
                        state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);

                        if (state.DisplayString.EndsWith("E") == true)
                            state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1, 1);

                        state.NewNumber = false;
                    }

                    // An entry left as 0, a lone sign, nothing or a lone point counts as empty and
                    // goes back to 0 as a new number.
                    if (state.DisplayString == "0" || state.DisplayString == "-" || state.DisplayString == "" || state.DisplayString == ".")
                    {
                        state.DisplayString = "0";
                        state.NewNumber = true;
                        ResetClear();
                    }

                    // A trailing E+ or E- gets a 0 so that it parses: 5E+ is read as 5E+0, which
                    // is 5.
                    string temp = state.DisplayString + ((state.DisplayString.EndsWith("E+") || state.DisplayString.EndsWith("E-")) ? "0" : "");
                    state.Number = Double.Parse(temp, CultureInfo.InvariantCulture);
                    state.UpdateHistory = Methods.SetDigitGrouping(temp, digGroup, CultureInfo.CurrentCulture);
                }


                SetDisplay();
                ResetTax();
            }
        }

        /// <summary>
        /// Pops the latest snapshot from both stacks, rebuilds math from fresh copies of its lists,
        /// and redraws the history, the entry and the tax. With nothing left to undo it acts like
        /// Clear_Click and also closes the clear panel.
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects == true)
                SoundEffects.PlayDelete();

            //Pop state on stack
            if (stateCollection.Count > 0)
            {
                int lastIndex = stateCollection.Count - 1;

                state = new BasicStateTax(stateCollection[lastIndex].Number, 
                                          stateCollection[lastIndex].Answer,
                                          stateCollection[lastIndex].DisplayString,
                                          stateCollection[lastIndex].HistoryString,
                                          stateCollection[lastIndex].UpdateHistory,
                                          stateCollection[lastIndex].PostFunction,
                                          stateCollection[lastIndex].PreFunction,
                                          stateCollection[lastIndex].TaxString,
                                          stateCollection[lastIndex].NewNumber,
                                          stateCollection[lastIndex].BracketJustPressed,
                                          stateCollection[lastIndex].EqualsJustPressed,
                                          stateCollection[lastIndex].OperationJustPressed,
                                          stateCollection[lastIndex].OperationChanged);

                math = new DoubleMath(new List<int>(mathCollection[lastIndex].Bracket),
                                        new List<double>(mathCollection[lastIndex].Operand),
                                        new List<String>(mathCollection[lastIndex].Operation),
                                        new List<String>(mathCollection[lastIndex].Function));

                stateCollection.RemoveAt(stateCollection.Count - 1);
                mathCollection.RemoveAt(mathCollection.Count - 1);

                UpdateHistory();
                SetDisplay();
                SetTax();
            }

            //Reset everything
            else 
            {
                math.Reset();
                state.Number = 0;
                state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                SetDisplay();
                ResetHistory();
                ResetClear();
                ResetTax();
                state.NewNumber = true;
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
                state.PreFunction = "";
                state.PostFunction = "";
                ClearTempState();
            }
        }

        #endregion

        #region Clear Options

        //Push the current state so it can be undone
        private void UpdateTempState()
        {
            // The math lists are copied, so later edits to math cannot reach the snapshot. Tax,
            // function and equals keys push a snapshot; the digit, point, clear and paste keys do
            // not.
            stateCollection.Add(new BasicStateTax(state.Number,
                                                  state.Answer,
                                                  state.DisplayString,
                                                  state.HistoryString,
                                                  state.UpdateHistory,
                                                  state.PostFunction,
                                                  state.PreFunction,
                                                  state.TaxString,
                                                  state.NewNumber,
                                                  state.BracketJustPressed,
                                                  state.EqualsJustPressed,
                                                  state.OperationJustPressed,
                                                  state.OperationChanged));

            mathCollection.Add(new DoubleMath(new List<int>(math.Bracket),
                                              new List<double>(math.Operand),
                                              new List<String>(math.Operation),
                                              new List<String>(math.Function)));
        }

        //Clear the undo stack
        private void ClearTempState()
        {
            stateCollection.Clear();
            mathCollection.Clear();
        }


        private void ClearCanvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ResetClear();
        }

        private void ResetClear()
        {
            // A display that begins with a point, which clearForward can leave (1.5 becomes .5),
            // gets a leading 0 when the panel closes.
            if (state.DisplayString.StartsWith(".") == true)
                state.DisplayString = "0" + state.DisplayString;

            clearButtons.Opacity = 0;

            if (topButtons.Opacity != 0)
                topButtons.Opacity = 1;

            if (clearButtons.Opacity != 0)
                clearButtons.Opacity = 1;

            if (keypad.Opacity != 0)
                keypad.Opacity = 1;

            if (memoryPad.Opacity != 0)
                memoryPad.Opacity = 1;

            topButtons.Opacity = 1;
            history.Opacity = 1;
            taxTextBlock.Opacity = 1;

            clearButtons.IsHitTestVisible = false;
            clearCanvas.IsHitTestVisible = false;
            topButtons.IsHitTestVisible = true;

            mainPage.ApplicationBar.IsVisible = true;
            
            // The pivot is unlocked only while the keypad is showing; with the memory pad open it
            // stays locked.
            if (keypad.Opacity != 0)
                mainPage.calcPivot.IsLocked = false;
        }

        #endregion

        #region Number, Dot, and Equal Methods

        private void Number_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects == true)
                SoundEffects.PlayStandard();

            // Digits are ignored right after a bracket key.
            if (state.BracketJustPressed == false)
            {
                if (state.NewNumber == true)
                {
                    // For a new entry the digit replaces the display, except that a 0 typed onto a
                    // display of 0 is ignored and the entry stays new. A digit typed straight
                    // after equals also starts a new history line.
                    if (!(state.DisplayString == "0" && ((Button)sender).Content.ToString() == "0"))
                    {
                        if (state.EqualsJustPressed == true)
                            ResetHistory();

                        state.DisplayString = ((Button)sender).Content.ToString();
                        state.NewNumber = false;
                    }
                }

                else
                {
                    // A lone 0 or -0 loses its 0 before the digit is appended: 0 then 5 gives 5,
                    // and -0 then 5 gives -5.
                    if (state.DisplayString == "0" || state.DisplayString == "-0")
                        state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1);

                    state.DisplayString += ((Button)sender).Content.ToString();
                }


                // The digit is accepted only if the string still parses. If it does not, for
                // example because the number overflows, the last character is dropped again.
                try { state.Number = Methods.StringToNumber(state.DisplayString); }
                catch { state.DisplayString = state.DisplayString.Remove(state.DisplayString.Length - 1); }

                SetDisplay();
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);

                // Typing a digit drops any pending post-function text and clears the operator,
                // equals and bracket flags.
                state.PostFunction = "";
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;

                ResetTax();
            }
        }

        private void Dot_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects == true)
                SoundEffects.PlayStandard();

            if (state.BracketJustPressed == false)
            {
                // For a new entry the display becomes 0. with a point; otherwise a point is added
                // only if the entry has neither a point nor an exponent, so 5E+3 cannot take one.
                if (state.NewNumber == true)
                {
                    if (state.EqualsJustPressed == true)
                        ResetHistory();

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

                ResetTax();
            }
        }

        private void Equals_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects == true)
                SoundEffects.PlayReturn();

            // A second equals press in a row does nothing.
            if (state.EqualsJustPressed == false)
            {
                UpdateTempState();

                //Complete history string
                if (state.BracketJustPressed == false)
                {
                    // A space separates the entry from the text before it, unless the history ends
                    // with an opening bracket or the root sign.
                    if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("\u221A"))
                    {
                        state.HistoryString += " ";
                    }

                    state.HistoryString += state.UpdateHistory + state.PostFunction;
                }

                // When the last pending operation is one of these five, one extra closing bracket
                // is added.
                if (math.Operation[math.Operation.Count - 1] == "\u207F" + "C" + "\u1D63" ||
                    math.Operation[math.Operation.Count - 1] == "\u207F" + "P" + "\u1D63" ||
                    math.Operation[math.Operation.Count - 1] == "mod" ||
                    math.Operation[math.Operation.Count - 1] == "root" ||
                    math.Operation[math.Operation.Count - 1] == "log" + "\u2093")
                {
                    state.HistoryString += ")";
                }

                // Then one closing bracket is added for each unit in the sum of math.Bracket.
                for (int i = 0; i < math.Bracket.Sum(); i++)
                {
                    state.HistoryString += ")";
                }

                //Do operation
                if (math.Operation[0] == "")
                {
                    // No operation is pending, so only the entry's pre-function is applied, with
                    // its brackets removed, and its result becomes the answer.
                    state.PreFunction = state.PreFunction.Replace("(", "");

                    string preFunction;
                    double number;

                    DoubleMath.EvaluateFunction(state.PreFunction, state.Number, "RAD", out preFunction, out number);

                    state.PreFunction = preFunction;
                    state.Number = number;
                }

                else
                {
                    // Otherwise the entry closes the expression as the final operand with "=",
                    // every function loses its "(" text, every bracket count is set to zero, and
                    // EvaluateExpression leaves the result in Operand[0].
                    math.Operand.Add(state.Number);
                    math.Operation.Add("=");
                    math.Bracket.Add(0);
                    math.Function.Add(state.PreFunction);

                    for (int i = 0; i < math.Function.Count; i++)
                    {
                        math.Function[i] = math.Function[i].Replace("(", "");
                        math.Bracket[i] = 0;
                    }

                    math.EvaluateExpression(opPrec, "RAD");
                    state.Number = math.Operand[0];
                }

                //Cleanup
                math.Reset();
                // math is reset for the next calculation, and the result is kept as Answer, which
                // the percent key uses when no operation is pending.
                state.Answer = state.Number;
                state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                state.HistoryString += " =";
                UpdateHistory();
                SetDisplay();

                // The history list is newest first; when a 51st entry arrives, the oldest one at
                // index 50 is dropped, so at most 50 are kept.
                historyList.Insert(0, new Double_History());

                // The stored equation is the finished history line followed by the formatted
                // result.
                historyList[0].Equation = (state.HistoryString + " " + state.UpdateHistory).Trim();
                historyList[0].Result = state.Answer;

                if (historyList.Count > 50)
                {
                    historyList.RemoveAt(50);
                }

                UpdateTiles();

                // These flags make the next digit start both a new entry and a new history line.
                state.NewNumber = true;
                state.EqualsJustPressed = true;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
                state.PreFunction = "";
                state.PostFunction = "";
            }
        }

        #endregion

        #region Function Methods

        /// <summary>
        /// The first tile's message gets the newest equations, up to five and one per line, or null
        /// when there is no history; the main page then updates the basic tile.
        /// </summary>
        private void UpdateTiles()
        {
            mainPage.tileCollection[0].Message =
                (historyList.Count > 0)
                ? historyList[0].Equation
                : null;

            if (historyList.Count > 1)
                mainPage.tileCollection[0].Message += "\n" + historyList[1].Equation;

            if (historyList.Count > 2)
                mainPage.tileCollection[0].Message += "\n" + historyList[2].Equation;

            if (historyList.Count > 3)
                mainPage.tileCollection[0].Message += "\n" + historyList[3].Equation;

            if (historyList.Count > 4)
                mainPage.tileCollection[0].Message += "\n" + historyList[4].Equation;

            mainPage.UpdateTiles("basic", false);
        }

        private void Function_Click(object sender, RoutedEventArgs e)
        {
            if (genSettings.SoundEffects == true)
                SoundEffects.PlaySpacebar();

            // The button's caption is the function key passed to ImplementFunction.
            ImplementFunction(((Button)sender).Content.ToString());
        }

        private void ImplementFunction(string function)
        {
            // Every function key pushes an undo snapshot first, and a function pressed straight
            // after equals starts a new history line.
            UpdateTempState();

            if (state.EqualsJustPressed == true)
                ResetHistory();

            switch(function)
            {
                //Handle operation keys
                case "+":
                case "-":
                case "\u00D7":
                case "\u00F7":
                    // A different operator pressed right after an operator replaces it instead of
                    // adding a step. LastIndexOf(" ") + 1 cuts the history back to just after its
                    // last space, which removes the old symbol.
                    if (state.OperationJustPressed == true && function != math.Operation[math.Operation.Count - 1])
                    {
                        state.HistoryString =
                            state.HistoryString.Remove(state.HistoryString.LastIndexOf(" ") + 1);

                        bool operatorPrec = DoubleMath.CompareOperators(function, math.Operation[math.Operation.Count - 1], opPrec);

                        // With precedence on and no earlier change at this step, if
                        // CompareOperators returns false the expression typed so far is put in
                        // brackets in the history.
                        if (opPrec == true && state.OperationChanged == false && operatorPrec == false)
                        {
                            state.HistoryString = state.HistoryString.TrimEnd();

                            bool needBrackets =
                                Methods.CountStringOccurrences(state.HistoryString, "(") <=
                                Methods.CountStringOccurrences(state.HistoryString, ")")
                                ? false
                                : true;

                            // If every opening bracket is closed, placeInsert stays 0 and the new
                            // bracket goes in at index 1, just after the space the history begins
                            // with; otherwise it goes just inside the unclosed bracket.
                            int closeIndex = 0;
                            int openIndex = 0;
                            int placeInsert = 0;
                            string tempHistory = state.HistoryString;
                            int depth = 1;

                            if (needBrackets)
                            {
                                // Scans backward for the "(" that matches the unclosed bracket.
                                // Each ")" found raises depth and each "(" lowers it, so the loop
                                // stops at the match and placeInsert holds its index.
                                while (depth > 0)
                                {
                                    // Example: for "(1 + (2) - 3", the ")" at 7 raises depth to 2,
                                    // the "(" at 5 lowers it to 1, and the "(" at 0 lowers it to
                                    // 0, leaving placeInsert at 0.
                                    closeIndex = tempHistory.LastIndexOf(")");
                                    openIndex = tempHistory.LastIndexOf("(");
                                    depth = closeIndex > openIndex ? ++depth : --depth;
                                    placeInsert = closeIndex > openIndex ? closeIndex : openIndex;

                                    tempHistory = tempHistory.Substring(0, placeInsert);
                                }
                            }

                            // For that example the history becomes "((1 + (2) - 3) " followed by
                            // the new operator.
                            state.HistoryString = state.HistoryString.Insert(placeInsert + 1, "(");
                            state.HistoryString += ") ";
                        }

                        state.HistoryString += function;
                        math.Operation[math.Operation.Count - 1] = function;

                        UpdateHistory();

                        state.OperationChanged = true;
                        // The new operator can let the operands before it be reduced, as when an
                        // operator arrives: after 8 - 2 ×, a + shows 6, and a × then brackets 8 - 2.
                        int operations = math.Operation.Count;
                        // With two or more operations pending, the expression is evaluated again.
                        // OperationChanged stays true only if that left the operation count
                        // unchanged, so after a reduction a later change can add brackets again.
                        if (operations >= 2)
                        {
                            math.EvaluateExpression(opPrec, "RAD");
                            state.Number = math.Operand[math.Operand.Count - 1];
                            state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                            state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                            SetDisplay();
                            state.OperationChanged = math.Operation.Count == operations;
                        }
                    }

                    else
                    {
                        // A space goes in before the entry unless the history already ends with a
                        // bracket or one of the listed symbols that attach directly to it.
                        if (!state.HistoryString.EndsWith("(") &&
                            !state.HistoryString.EndsWith(")") &&
                            !state.HistoryString.EndsWith("\u221A") &&
                            !state.HistoryString.EndsWith("\u00B9") &&
                            !state.HistoryString.EndsWith("\u00B2") &&
                            !state.HistoryString.EndsWith("\u00B3") &&
                            !state.HistoryString.EndsWith("!") &&
                            !state.HistoryString.EndsWith("%"))
                            state.HistoryString += " ";

                        // Right after a bracket the entry is already in the history, so only the
                        // operator is added.
                        if (state.BracketJustPressed == false) state.HistoryString += state.UpdateHistory + state.PostFunction;
                        state.HistoryString += " ";
                        state.HistoryString += function;

                        // First operation: the pre-function is applied, and the result fills the
                        // empty slot 0 together with the operator and the function text.
                        if (math.Operation[0] == "")
                        {
                            string preFunction;
                            double number;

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
                            // Later operations append a step and evaluate it; the last operand is
                            // then shown, which is the running value whenever evaluation could
                            // reduce the steps before it.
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
                        // The operator leaves a finished number on the display, so the next digit
                        // starts a new entry.
                        state.NewNumber = true;
                        state.OperationJustPressed = true;
                        state.BracketJustPressed = false;
                        state.OperationChanged = false;
                        state.PreFunction = "";
                    }

                    break;

                    //Handle ± key
                case "\u00B1":
                    if (state.BracketJustPressed == false)
                    {
                        // While a number with an exponent is being typed, ± flips the exponent's
                        // sign instead: 5E+3 becomes 5E-3. If the flipped text fails to parse, the
                        // flip is reversed; if the text ends in a bare sign, the number stays as
                        // it was until more digits arrive.
                        if (state.DisplayString.Contains("E") == true && state.NewNumber == false)
                        {
                            state.DisplayString =
                                (state.DisplayString.Contains("E+"))
                                ? state.DisplayString.Replace("E+", "E-")
                                : state.DisplayString.Replace("E-", "E+");

                            if (state.DisplayString.EndsWith("+") == false &&
                                state.DisplayString.EndsWith("-") == false)
                            {
                                try { state.Number = Double.Parse(state.DisplayString, CultureInfo.InvariantCulture); }
                                catch
                                {
                                    state.DisplayString =
                                        (state.DisplayString.Contains("E+"))
                                         ? state.DisplayString.Replace("E+", "E-")
                                         : state.DisplayString.Replace("E-", "E+");
                                }

                                string displayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                                state.UpdateHistory = Methods.SetDigitGrouping(displayString, digGroup, CultureInfo.CurrentCulture);
                            }
                        }

                        else
                        {
                            // Otherwise the leading minus is toggled on both the display and the
                            // history text, and the number is negated; NaN is left without a sign.
                            if (state.DisplayString.StartsWith("-") == true)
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
                        }
                        

                        SetDisplay();
                        state.PostFunction = "";
                        // NewNumber false lets further digits extend the signed entry.
                        state.NewNumber = false;
                        state.OperationJustPressed = false;
                    }

                    break;

                    //Handle percentage key
                case "%":
                    // With no pending operation, the percent is taken of the last answer: an
                    // answer of 200 and an entry of 10 give 20, which also becomes the new answer.
                    // With an operation pending it is taken of the last operand: after 50 +, an
                    // entry of 10 gives 5.
                    if (math.Operation[0] == "")
                    {
                        state.Number = state.Answer * state.Number / 100;
                        state.Answer = state.Number;
                        math.Operand[0] = state.Number;
                    }

                    else
                    {
                        state.Number = math.Operand[math.Operand.Count - 1] * state.Number / 100;
                    }

                    state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                    SetDisplay();

                    // Normally the % sign is held in PostFunction and written after the entry when
                    // an operator or equals adds it to the history; right after a bracket it goes
                    // straight into the history.
                    if (state.BracketJustPressed == false) state.PostFunction += function;

                    else
                    {
                        state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                        state.HistoryString += function;
                        UpdateHistory();
                    }

                    state.NewNumber = true;
                    state.OperationJustPressed = false;

                    break;
            }

            // Every function key ends by showing the keypad, clearing the equals flag and dropping
            // the tax line.
            ResetKeypad();
            state.EqualsJustPressed = false;
            ResetTax();
        }

        #endregion

        #region Display Element Methods

        private void SetTax()
        {
            // A non-empty TaxString is shown as the tax label, "=" and the grouped amount; after
            // layout, the history viewer is scrolled to its end.
            if (state.TaxString.Length > 0)
            {
                taxTextBlock.Text =
                    AppResources.FunctionTax + " = " +
                    Methods.SetDigitGrouping(state.TaxString, digGroup, CultureInfo.CurrentCulture) + "     ";

            }

            else taxTextBlock.Text = "";

            taxTextBlock.UpdateLayout();
            historyScrollViewer.UpdateLayout();
            historyScrollViewer.ScrollToHorizontalOffset(history.ActualWidth);
        }

        /// <summary>
        /// Called by most keys, so the tax amount stays on screen only until the next change.
        /// </summary>
        private void ResetTax()
        {
            state.TaxString = "";
            taxTextBlock.Text = "";
        }

        #endregion

        #region Memory Methods

        private void InsertMemory_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping an entry inserts it only outside selection mode and not right after a
            // bracket; the inserted value becomes a finished number, and the keypad comes back in
            // either case.
            if (memoryMultiselectList.IsSelectionEnabled == false)
            {
                if (state.BracketJustPressed == false)
                {
                    if (state.EqualsJustPressed == true) ResetHistory();

                    // The tapped element's DataContext is the DoubleMemory it shows.
                    DoubleMemory temp = ((sender as FrameworkElement).DataContext as DoubleMemory);

                    state.Number = temp.Value;
                    state.DisplayString = Methods.NumberToString(state.Number, displayMode, decPlaces, removeZeros);
                    state.UpdateHistory = Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);
                    SetDisplay();
                    state.NewNumber = true;
                    state.EqualsJustPressed = false;
                    state.OperationJustPressed = false;
                    state.BracketJustPressed = false;
                    state.PreFunction = "";
                    state.PostFunction = "";
                    ResetTax();
                }

                ResetKeypad();
            }
        }

        private void Memory_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // While an entry's menu is open, every memory row is dimmed except the held text
            // block, the rest of the screen is dimmed, and OnBackKeyPress does nothing.
            contextMenuOpen = true;

            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                memoryViewModel[i].Opacity = 0.5;
                memoryViewModel[i].ButtonOpacity = 0.5;
            }

            ((TextBlock)sender).Opacity = 1;

            mainPage.ApplicationBar.IsVisible = false;

            display.Opacity = 0.5;
            history.Opacity = 0.5;
            taxTextBlock.Opacity = 0.5;
            topButtons.Opacity = 0.5;
        }

        private void MemoryMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Reverses the dimming from Memory_Hold and shows the app bar again.
            contextMenuOpen = false;

            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                memoryViewModel[i].Opacity = 1;
                memoryViewModel[i].ButtonOpacity = 1;
            }

            mainPage.ApplicationBar.IsVisible = true;

            display.Opacity = 1;
            history.Opacity = 1;
            taxTextBlock.Opacity = 1;
            topButtons.Opacity = 1;
        }

        private void CopyMemory_Click(object sender, RoutedEventArgs e)
        {
            // As in Copy_Click, the formatted string goes to the clipboard and the raw value is
            // kept in invariant form for pasting.
            Clipboard.SetText((((sender as FrameworkElement).DataContext as DoubleMemory).String));
            mainPage.clipboardNumber = (((sender as FrameworkElement).DataContext as DoubleMemory).Value).ToString(CultureInfo.InvariantCulture);
        }

        private void DeleteMemory_Click(object sender, RoutedEventArgs e)
        {
            DoubleMemory temp = (sender as FrameworkElement).DataContext as DoubleMemory;

            memoryViewModel.Remove(temp);

            // Select and clear stay enabled while any entry remains; sorting needs at least two.
            if (memoryViewModel.Count == 0)
            {
                selectButton.IsEnabled = false;
                clearMemoryMenuItem.IsEnabled = false;
            }

            sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
            sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
        }

        private void Memory_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Entering selection mode swaps select for delete unless slot 2 already holds it; that
            // index relies on the three-button bar Memory_Click installs. Delete is enabled only
            // while something is selected.
            if (memoryMultiselectList.IsSelectionEnabled == true)
            {
                //Does not need to update if app bar was already multiselect
                if (mainPage.ApplicationBar.Buttons[2] != deleteButton)
                {
                    mainPage.ApplicationBar.Buttons.Clear();
                    mainPage.ApplicationBar.MenuItems.Clear();

                    mainPage.ApplicationBar.Buttons.Add(addButton);
                    mainPage.ApplicationBar.Buttons.Add(subtractButton);
                    mainPage.ApplicationBar.Buttons.Add(deleteButton);
                }

                deleteButton.IsEnabled = (memoryMultiselectList.SelectedItems.Count == 0) ? false : true;
            }

            else
            {
                // Leaving selection mode restores the memory bar and its menu items with their
                // enabled states.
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
                    sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                    sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                }
            }
        }

        /// <summary>
        /// Keeps delete enabled only while at least one entry is selected.
        /// </summary>
        private void Memory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            deleteButton.IsEnabled = (memoryMultiselectList.SelectedItems.Count == 0) ?false :true ;
        }

        private void UnSelectMemory()
        {
            memoryMultiselectList.IsSelectionEnabled = false;
        }

        #endregion

        #region Text Element Methods

        //Sets the display for the number currently being typed
        private void SetDisplay()
        {
            //Formatting
            display.Text =
                Methods.SetDigitGrouping(state.DisplayString, digGroup, CultureInfo.CurrentCulture);

            //Scale font depending on number of digits
            display.FontSize = Methods.SetFontSize(display.Text, 90, display.Width);
        }

        //Update history text block
        private void UpdateHistory()
        {
            // Scrolling to the text's full width keeps the newest part of the history in view;
            // UpdateLayout runs first so that ActualWidth is current.
            history.Text = state.HistoryString;

            historyScrollViewer.UpdateLayout();
            historyScrollViewer.ScrollToHorizontalOffset(history.ActualWidth);
        }

        //Reset history
        private void ResetHistory()
        {
            // Clearing the history line also clears the undo stack, so a new calculation line
            // starts with nothing to undo.
            state.HistoryString = "";
            ClearTempState();
            UpdateHistory();
        }

        //Return to a defalt keypad screen
        private void ResetKeypad()
        {
            // Selection mode is ended before ResetApplicationBar runs, so any app bar changes made
            // on leaving selection mode are then replaced by the keypad bar.
            UnSelectMemory();

            this.mainPage.ResetApplicationBar();

            memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as Brush;
            // The memory key gets its normal colors back after being highlighted by Memory_Click.
            memory.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 240, 150, 9));

            keypad.Opacity = 1;
            memoryPad.Opacity = 0;

            keypad.IsHitTestVisible = true;
            memoryPad.IsHitTestVisible = false;
            
            mainPage.calcPivot.IsLocked = false;
        }

        #endregion
    }
}
