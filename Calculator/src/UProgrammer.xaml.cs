/*
 * Runs the programmer calculator page for unsigned whole numbers, shown at once in hexadecimal,
 * decimal, octal and binary and entered in one chosen base at a word length of 8, 16, 32 or 64
 * bits. Digit, bit, ASCII, memory and function keys all change the shared state object, and
 * operators and brackets build a pending expression in math that Equals_Click reduces to one
 * result. After each change SetDisplay redraws every display, the ASCII text and the bit pads from
 * state.Number. Before ImplementFunction or Equals_Click change anything, UpdateTempState pushes
 * copies of state and math onto two parallel undo stacks, which Undo_Click pops together. The
 * constructor reads history, state, math, undo stacks, memory and function layout from isolated
 * storage, Unloaded writes them back, and Loaded re-reads settings or the recent list when the
 * main page flags a return from those pages.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;
using System.Linq;
using MathLibrary;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.ComponentModel;
using System.Text;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Serialization;
using CalculatorLibrary;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Calculator
{
    public partial class UProgrammer : UserControl
    {
        // Class objects
        App app = Application.Current as App;
        /// <summary>
        /// The hosting page is reached through the root frame. Its application bar, pivot, tile
        /// collection, clipboard number and navigation flags are shared with the rest of the app
        /// and are changed from many handlers here, so this control expects to be shown inside that
        /// page.
        /// </summary>
        MainPage mainPage = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as MainPage;
        /// <summary>
        /// Programmer settings supply the starting base, the precedence and grouping switches and
        /// the word size. The base is also written back here whenever the user taps a mode label.
        /// </summary>
        Programmer_Settings settings = new Programmer_Settings();
        /// <summary>
        /// Read here for the sound effects switch, which each key handler checks before playing its
        /// sound.
        /// </summary>
        General_Settings genSettings = new General_Settings();

        // Application bar buttons
        ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
        /// <summary>
        /// Add, subtract and select make up the normal memory bar. While multiselect is on, the
        /// delete button takes the place of select. The same button objects are moved on and off
        /// the shared bar, so their enabled state carries over from one view to the next.
        /// </summary>
        ApplicationBarIconButton selectButton = new ApplicationBarIconButton();
        ApplicationBarIconButton addButton = new ApplicationBarIconButton();
        ApplicationBarIconButton subtractButton = new ApplicationBarIconButton();

        // Application bar menu items
        ApplicationBarMenuItem clearMemoryMenuItem = new ApplicationBarMenuItem();
        /// <summary>
        /// Both sort items use one click handler, which compares the sender with sortDescMenuItem
        /// to pick the direction.
        /// </summary>
        ApplicationBarMenuItem sortAscMenuItem = new ApplicationBarMenuItem();
        ApplicationBarMenuItem sortDescMenuItem = new ApplicationBarMenuItem();

        /// <summary>
        /// Starts true so the first memory function builds its value list. Adding, subtracting,
        /// deleting, clearing and selection changes set it again, and ImplementMemoryFunction
        /// clears it after using the list.
        /// </summary>
        bool memoryChanged = true;
        /// <summary>
        /// One generator for the lifetime of the control, used by the rand key.
        /// </summary>
        Random rand = new Random();



        // Setup class objects

        UIntMath math = new UIntMath();
        /// <summary>
        /// Fallback state when no saved state can be read: number and answer 0, an empty history, a
        /// displayed entry of "0" and NewNumber set, so the first digit starts a fresh entry. The
        /// word length is filled in later by the catch in ReadState.
        /// </summary>
        UProgrammerState state = new UProgrammerState(0, 0, "", "0", "", "", true, false, false, false, false);
        /// <summary>
        /// Undo stack of state copies. UpdateTempState adds one entry per step, and Undo_Click
        /// reads it at the same index as mathCollection.
        /// </summary>
        Collection<UProgrammerState> stateCollection = new Collection<UProgrammerState>();
        /// <summary>
        /// Undo stack of expression copies, pushed, popped and cleared together with
        /// stateCollection.
        /// </summary>
        Collection<UIntMath> mathCollection = new Collection<UIntMath>();
        /// <summary>
        /// Finished equations, newest first and at most 50. The live tile text and the saved
        /// history file are built from it.
        /// </summary>
        ObservableCollection<ULong_History> historyList = new ObservableCollection<ULong_History>();
        /// <summary>
        /// Labels and font sizes of the four buttons f0 to f3. Together with the two collections
        /// below it holds the function layout that the user can rearrange, and all three are saved
        /// on unload.
        /// </summary>
        ObservableCollection<FunctionViewModelItem> functionsViewModelA = new ObservableCollection<FunctionViewModelItem>();
        /// <summary>
        /// Two pages of four items each, bound to the buttons f00 to f13.
        /// </summary>
        ObservableCollection<FunctionViewModel> functionsViewModelB = new ObservableCollection<FunctionViewModel>();
        /// <summary>
        /// Six pages of four items each, bound to the buttons ff00 to ff53.
        /// </summary>
        ObservableCollection<FunctionViewModel> functionsViewModel = new ObservableCollection<FunctionViewModel>();
        /// <summary>
        /// Stored memory values with their grouped decimal strings. ReadMemory can replace this
        /// object with the one read from disk.
        /// </summary>
        SmartCollection<UIntMemory> memoryViewModel = new SmartCollection<UIntMemory>();
        /// <summary>
        /// The values the memory functions run on: every stored value, or only the selected ones.
        /// It is rebuilt only when memoryChanged is set, so repeated functions reuse it.
        /// </summary>
        List<ulong> memoryList = new List<ulong>();
        /// <summary>
        /// The 32 rows of the ASCII table pad, switched between standard and extended characters by
        /// ASCII_Checked.
        /// </summary>
        Collection<ASCIIViewModel> asciiViewModel = new Collection<ASCIIViewModel>();

        // Setup other variables

        string mode; // "HEX", "DEC", "OCT" or "BIN"

        /// <summary>
        /// Operator precedence switch, passed to EvaluateExpression and CompareOperators on each
        /// evaluation.
        /// </summary>
        bool opPrec;

        /// <summary>
        /// Digit grouping switch read by SetDigitGrouping. When it is false, numbers are shown
        /// without separators or spaces in every base.
        /// </summary>
        bool digGroup;

        /// <summary>
        /// The plain background that function buttons get back when a hold ends, either by a swap
        /// or by Back.
        /// </summary>
        SolidColorBrush buttonsColorBrush = new SolidColorBrush(Color.FromArgb(255, 187, 187, 187));
        /// <summary>
        /// True between a function hold and the next function tap or Back press. While it is set, a
        /// function tap swaps two buttons instead of running a function.
        /// </summary>
        bool functionJustHeld = false;
        /// <summary>
        /// The button held most recently. It starts as a detached placeholder and is replaced by
        /// the sender on the first hold.
        /// </summary>
        Button holdFunctionButton = new Button();
        /// <summary>
        /// Set while a display or memory context menu is open, so OnBackKeyPress skips its overlay
        /// branches for that press.
        /// </summary>
        bool contextMenuOpen = false;
        /// <summary>
        /// Position in the list of modes returned for the "mode" memory function. It advances on
        /// each press and goes back to 0 when the value list is rebuilt.
        /// </summary>
        int modalIndex;
        /// <summary>
        /// True while the ASCII text box has focus. Text changes made by SetDisplay while the box
        /// is unfocused are then ignored by the text handler.
        /// </summary>
        bool asciiFocus = false;
        /// <summary>
        /// Starts true, so the first user edit after the box gains focus is handled.
        /// </summary>
        bool asciiTextJustChanged = true;

        // Constructor

        public UProgrammer()
        {
            // The named XAML elements are used by almost every step below, so InitializeComponent
            // has to run before the reads and the layout binding.
            InitializeComponent();

            // Read application setings and restore previous state if applicable

            mode = settings.Mode;
            // Precedence and grouping are copied into fields. Later changes in settings reach them
            // only when LayoutRoot_Loaded sees a return from the settings page.
            opPrec = settings.OpPrec;
            digGroup = settings.DigGroup;

            // State is read before CheckWordLength, which compares the saved word length with the
            // setting and resets the calculation when they differ.
            ReadHistory();
            ReadState();
            // Unreadable math or undo files fall back to a fresh one-level expression and to two
            // empty undo stacks.
            ReadMath();
            ReadTempState();
            ReadMemory();
            // Also binds the function buttons. A layout read from disk must have the shape of the
            // default one, or the fixed indices fail.
            ReadFunctionLayout();

            // SetMode, SetRegister and SetDisplay all depend on the mode and word length read
            // above.
            CheckWordLength();
            SetMode();
            SetRegister();

            // ReadMemory may have replaced memoryViewModel with the collection read from disk, so
            // the list is bound here, after the read, to show that object rather than the empty
            // one created on the field.
            memoryMultiselectList.ItemsSource = memoryViewModel;

            // Check application bar availability
            if (memoryViewModel.Count == 0)
            {
                // With no stored values the memory functions are dimmed to half opacity and stop
                // taking taps, and select, clear and both sorts are disabled.
                memoryFunctions.Opacity = 0.5;
                memoryFunctions.IsHitTestVisible = false;
                selectButton.IsEnabled = false;
                clearMemoryMenuItem.IsEnabled = false;
                sortAscMenuItem.IsEnabled = false;
                sortDescMenuItem.IsEnabled = false;
            }
            else
            {
                // With at least one stored value the functions and all four commands are enabled.
                memoryFunctions.Opacity = 1;
                memoryFunctions.IsHitTestVisible = true;
                selectButton.IsEnabled = true;
                clearMemoryMenuItem.IsEnabled = true;
                sortAscMenuItem.IsEnabled = true;
                sortDescMenuItem.IsEnabled = true;
            }

            // Draws all four base displays, the ASCII text and the bit pads from the restored
            // number. It needs the word length that CheckWordLength has just settled.
            SetDisplay();

            // Update memory values for setting changes
            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                // Values saved under another word size are cut to fit the current one.
                memoryViewModel[i].Value = UIntMath.CheckWordSize(memoryViewModel[i].Value, state.WordLength);
                // The strings are rebuilt so they follow the current grouping setting as well as
                // the current word size.
                memoryViewModel[i].String = SetDigitGrouping(memoryViewModel[i].Value.ToString("F0", CultureInfo.InvariantCulture), "DEC");
            }

            // Update state values for setting changes

            try
            {
                // History text that parses as a plain number is regrouped, so a change of the
                // grouping setting shows. The catch leaves the text unchanged when it is something
                // else, such as a function name.
                ulong.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
            }
            catch
            {
                // == Do nothing == //
            }

            // Initialise ASCII objects

            for (int i = 0; i < 32; i++)
            {
                // 32 rows are created for the ASCII table. The radio buttons switch them between
                // standard and extended with the same indices.
                asciiViewModel.Add(new ASCIIViewModel());
                // CreateCollection fills row i. SetStandard and SetExtended later refill the same
                // rows by the same index.
                asciiViewModel[i].CreateCollection(i);
            }
            // Bound after all 32 rows exist, so the list shows the whole table at once.
            asciiListBox.ItemsSource = asciiViewModel;

            // Initialise application bar buttons

            deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
            // Captions come from the translation resources. Icons are relative paths to images in
            // the app package.
            deleteButton.Text = TranslationLibrary.AppResources.AppBarDelete;
            deleteButton.Click += new EventHandler(DeleteButton_Click);

            selectButton.IconUri = new Uri("/Images/ApplicationBar.Select.png", UriKind.Relative);
            selectButton.Text = TranslationLibrary.AppResources.AppBarSelect;
            selectButton.Click += new EventHandler(SelectButton_Click);
            selectButton.IsEnabled = false;

            addButton.IconUri = new Uri("/Images/ApplicationBar.Add.png", UriKind.Relative);
            addButton.Text = TranslationLibrary.AppResources.AppBarAdd;
            addButton.Click += new EventHandler(AddButton_Click);

            subtractButton.IconUri = new Uri("/Images/ApplicationBar.Subtract.png", UriKind.Relative);
            subtractButton.Text = TranslationLibrary.AppResources.AppBarMinus;
            subtractButton.Click += new EventHandler(SubtractButton_Click);

            clearMemoryMenuItem.Text = TranslationLibrary.AppResources.AppBarMemClear;
            clearMemoryMenuItem.Click += new EventHandler(ClearMemoryMenuItem_Click);

            sortAscMenuItem.Text = TranslationLibrary.AppResources.AppBarMemSortAsc;
            sortAscMenuItem.Click += new EventHandler(SortMenuItem_Click);

            sortDescMenuItem.Text = TranslationLibrary.AppResources.AppBarMemSortDesc;
            // Both sort items share this handler, and the sender decides between ascending and
            // descending.
            sortDescMenuItem.Click += new EventHandler(SortMenuItem_Click);

            // Clears menu items that other calculators may have left on the shared application
            // bar.
            mainPage.ApplicationBar.MenuItems.Clear();

        }

        /// <summary>
        /// Scrolls the memory list back to the top after a sort. Methods.FindScrollViewer supplies
        /// the scroll viewer inside the list.
        /// </summary>
        private void ScrollMemoryToStart()
        {
            ScrollViewer sw = Methods.FindScrollViewer(memoryMultiselectList);
            sw.ScrollToVerticalOffset(0);
        }

        /// <summary>
        /// Scrolls the memory list to its last item. Add and subtract call it right after they
        /// append a new value.
        /// </summary>
        private void ScrollMemoryToEnd()
        {
            // The layout is updated first, so ScrollableHeight includes the item just added.
            memoryMultiselectList.UpdateLayout();
            ScrollViewer sv = Methods.FindScrollViewer(memoryMultiselectList);
            sv.ScrollToVerticalOffset(sv.ScrollableHeight);
        }

        /// <summary>
        /// Turns text typed in the ASCII box into the current number. Each character is looked up
        /// in the ASCII table, the hex bytes are joined in typing order, and the result is parsed
        /// at the current word length, so the first character ends up in the highest byte that was
        /// filled.
        /// </summary>
        private void ASCII_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (asciiFocus)
            {
                // SetDisplay rewrites asciiTextBox.Text and raises this event again. The flag
                // ignores that echoed event and re-arms for the next user edit.
                if (asciiTextJustChanged)
                {
                    asciiTextJustChanged = false;

                    // Work out the bytes of the ASCII characters and set them as input

                    string s = asciiTextBox.Text;
                    // t collects the hex text. Bytes 0x41 and 0x42 give "4142", while a byte below
                    // 0x10 adds a single digit, because Convert.ToString adds no padding.
                    string t = "";

                    // Each typed character is looked up in the ASCII table, and its byte is
                    // appended as hex digits. Characters that are not found add nothing.
                    foreach (char c in s)
                    {
                        for (int i = 0; i < CalculatorLibrary.ASCII.List.Count; i++)
                        {
                            if (CalculatorLibrary.ASCII.List[i].Character == c.ToString())
                            {
                                t += Convert.ToString(CalculatorLibrary.ASCII.List[i].Byte, 16);
                                break;
                            }
                        }
                    }

                    // Clearing the ASCII box sets the value to 0 and starts a fresh number.
                    if (t == "")
                    {
                        t = "0";
                        state.NewNumber = true;
                    }
                    else
                    {
                        state.NewNumber = false;
                    }

                    // While a closing bracket result is shown, the typed text is not applied, and
                    // the number and history stay as they were.
                    if (state.BracketJustPressed == false)
                    {
                        try
                        {
                            // Text longer than the word allows fails to convert. The exception is
                            // swallowed, so the previous value stays.
                            switch (state.WordLength)
                            {
                                case (64):
                                    // Sixteen hex digits fit a 64-bit word, so up to eight
                                    // characters with two-digit bytes are taken. An 8-bit word
                                    // takes one character, and a second one makes four digits,
                                    // which Convert.ToByte rejects.
                                    state.Number = Convert.ToUInt64(t, 16);
                                    break;
                                case (32):
                                    state.Number = Convert.ToUInt32(t, 16);
                                    break;
                                case (16):
                                    state.Number = Convert.ToUInt16(t, 16);
                                    break;
                                case (8):
                                    state.Number = Convert.ToByte(t, 16);
                                    break;
                            }
                        }
                        catch { }

                        // SetDisplay rebuilds the ASCII text from the parsed number, so characters
                        // that were not found, or that did not fit the word, disappear from the
                        // box.
                        SetDisplay();

                        // UpdateHistory holds the entry as grouped decimal. An operator or equals
                        // later copies it into the history line.
                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

                        // Typing clears any post-function suffix and the just-pressed flags, so
                        // the next operator treats this value as a fresh operand.
                        state.PostFunction = "";
                        state.EqualsJustPressed = false;
                        state.OperationJustPressed = false;
                    }
                }
                else
                {
                    asciiTextJustChanged = true;
                }
            }
        }

        private void ASCII_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus turns on the text handling and hides the system tray. Losing focus turns both
            // back.
            asciiFocus = true;

            SystemTray.IsVisible = false;
        }

        private void ASCII_LostFocus(object sender, RoutedEventArgs e)
        {
            asciiFocus = false;

            SystemTray.IsVisible = true;
        }

        // ==? Button events ?== //

        // Layout root with default parameters (for events etc.)

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // A return from the settings page re-reads precedence, grouping and word size.
            // CheckWordLength may reset the calculation, so it runs before SetRegister picks the
            // matching bit pad and before the redraw below.
            if (mainPage.navigatedToSettings)
            {
                opPrec = settings.OpPrec;
                digGroup = settings.DigGroup;
                CheckWordLength();
                SetRegister();

                // Workaround for reset

                if (!FileMethods.FileExists("Programmer/FunctionsA.xml"))
                {
                    // The three layout collections are emptied because the default branch of
                    // ReadFunctionLayout appends to them. Without these clears, the defaults would
                    // be added after the old items, and the fixed bindings would still point at
                    // the old ones.
                    functionsViewModel.Clear();
                    functionsViewModelA.Clear();
                    functionsViewModelB.Clear();
                    ReadFunctionLayout();
                }

                SetDisplay();

                // Update memory values for setting changes
                for (int i = 0; i < memoryViewModel.Count; i++)
                {
                    memoryViewModel[i].Value = UIntMath.CheckWordSize(memoryViewModel[i].Value, state.WordLength);
                    // Memory values are cut and regrouped again, because the word size or the
                    // grouping may have changed on the settings page.
                    memoryViewModel[i].String = SetDigitGrouping(memoryViewModel[i].Value.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                }
            }

            // Returning from the recent list reloads the state and history, which were saved on
            // unload to be changed there.
            if (mainPage.navigatedToRecent)
            {
                ReadState();
                ReadHistory();
                // The tile text is rebuilt from the history that was just read back.
                UpdateTiles();
                SetDisplay();
            }

            if (mainPage.navigatedToSettings || mainPage.navigatedToRecent)
            {

                // Update state values for setting changes

                try
                {
                    // The same regrouping as in the constructor. Text that does not parse as a
                    // number throws, and it is left as it is.
                    ulong.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
                    state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                }
                catch
                {
                    // == Do nothing.  == //
                }

                // The opacity is set back to 1 on return from settings or the recent list.
                LayoutRoot.Opacity = 1;

                // Both flags are cleared, so a later load that is not a return from these pages
                // skips this work.
                mainPage.navigatedToSettings = false;
                mainPage.navigatedToRecent = false;
            }

            // Show application bar if on main page

            if (mainPage.calcPivot.SelectedIndex == 0)
            {
                // The bar is made visible when the first pivot item is selected. On other pivot
                // items it is left as it was.
                mainPage.ApplicationBar.IsVisible = true;
            }

            // The handler is added on every load and removed on unload, so only the visible
            // calculator handles Back. A new delegate for the same method still removes the
            // earlier one.
            mainPage.BackKeyPress += new EventHandler<System.ComponentModel.CancelEventArgs>(OnBackKeyPress);
        }

        /// <summary>
        /// Writes back what the constructor reads. Math, undo stacks, memory and function layout
        /// are saved on every unload, and state with history only when the recent list is not being
        /// opened.
        /// </summary>
        private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            // State and history are not saved when going to the recent list, because that page
            // writes them and Loaded reads them back.
            if (mainPage.navigatedToRecent != true)
            {
                SaveHistory();
                SaveState();
            }

            SaveMath();
            SaveTempState();
            SaveMemory();
            SaveFunctionLayout();

            mainPage.BackKeyPress -= new EventHandler<System.ComponentModel.CancelEventArgs>(OnBackKeyPress);
        }

        /// <summary>
        /// Back closes overlays in order: a held function button, then the clear buttons, then
        /// memory selection, then a secondary pad. It only leaves the page when none of these is
        /// open.
        /// </summary>
        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            if (functionJustHeld == true)
            {
                //Reset hold button

                holdFunctionButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                holdFunctionButton.Background = buttonsColorBrush;

                functionJustHeld = false;

                // Undoes the dimming and hit-test blocking that Function_Hold applied to the rest
                // of the page.
                ascii.Opacity = 1;
                wordType.Opacity = 1;
                memory.Opacity = 1;
                clear.Opacity = 1;
                calcDisplay.Opacity = 1;
                inputPad.Opacity = 1;
                equalsButton.Opacity = 1;

                ascii.IsHitTestVisible = true;
                wordType.IsHitTestVisible = true;
                memory.IsHitTestVisible = true;
                clear.IsHitTestVisible = true;
                calcDisplay.IsHitTestVisible = true;
                inputPad.IsHitTestVisible = true;
                equalsButton.IsHitTestVisible = true;

                mainPage.ApplicationBar.IsVisible = true;

                // The pivot stays locked while a secondary pad covers the keypad.
                if (keypad.Opacity != 0)
                {
                    mainPage.calcPivot.IsLocked = false;
                }

                // Cancelling keeps Back from leaving the page after it has closed an overlay.
                e.Cancel = true;
            }
            else if (clearButtons.Opacity == 1 && contextMenuOpen == false)
            {
                // These branches are skipped while a context menu is open, so for that press
                // e.Cancel stays unset.
                ResetClear();

                e.Cancel = true;
            }
            else if (memoryMultiselectList.IsSelectionEnabled == true && contextMenuOpen == false)
            {
                UnSelectMemory();

                // Leaving selection puts the select button back in place of delete.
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
                    // Sorting needs at least two values, so both sort items stay disabled with a
                    // single value.
                    sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                    sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                }

                e.Cancel = true;
            }
            else if (keypad.Opacity == 0 && contextMenuOpen == false)
            {
                // A secondary pad is open when the main keypad has opacity 0, so Back returns to
                // the main keypad.
                ResetKeypad();

                e.Cancel = true;
            }
        }

        // MessageBox closed callback //

        private void MessageBoxClosed(IAsyncResult ar)
        {
            // Completes an asynchronous Guide message box by ending the call that showed it.
            Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(ar);
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            IList lbItems = memoryMultiselectList.SelectedItems;
            // Selected items are copied first, because removing items changes SelectedItems while
            // iterating.
            List<UIntMemory> selectedItems = new List<UIntMemory>();

            for (int i = 0; i < lbItems.Count; ++i)
            {
                selectedItems.Add((UIntMemory)lbItems[i]);
            }

            foreach (var s in selectedItems)
            {
                // Each removal goes through the bound collection, so the list drops the items one
                // by one.
                memoryViewModel.Remove(s);
            }

            // Marks the memory function list as out of date, so it is rebuilt on its next use.
            memoryChanged = true;
        }

        private void SelectButton_Click(object sender, EventArgs e)
        {
            // Turns on multiselect, so memory items can be ticked for delete, add or subtract.
            memoryMultiselectList.IsSelectionEnabled = true;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // Increment selected memory items by the present number

            if (memoryMultiselectList.SelectedItems.Count > 0)
            {
                // Each selected value has the current number added, goes through CheckWordSize for
                // the current word length, and gets its grouped decimal string rebuilt so the list
                // shows the new value.
                IList lbItems = memoryMultiselectList.SelectedItems;

                for (int i = 0; i < lbItems.Count; ++i)
                {
                    (lbItems[i] as UIntMemory).Value += state.Number;
                    (lbItems[i] as UIntMemory).Value = UIntMath.CheckWordSize((lbItems[i] as UIntMemory).Value, state.WordLength);
                    (lbItems[i] as UIntMemory).String = SetDigitGrouping((lbItems[i] as UIntMemory).Value.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                }
            }
            else
            {
                // Stored values are cut to the current word length.
                ulong newValue = UIntMath.CheckWordSize(state.Number, state.WordLength);
                memoryViewModel.Add(new UIntMemory(newValue, SetDigitGrouping(newValue.ToString("F0", CultureInfo.InvariantCulture), "DEC")));
                ScrollMemoryToEnd();
            }

            // Memory is non-empty after an add, so the functions and the select and clear commands
            // are enabled. Sorting still waits for a second value.
            memoryFunctions.Opacity = 1;
            memoryFunctions.IsHitTestVisible = true;
            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
            sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
            sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;

            // Marks the memory function list as out of date.
            memoryChanged = true;
        }

        private void SubtractButton_Click(object sender, EventArgs e)
        {
            if (memoryMultiselectList.SelectedItems.Count > 0)
            {
                // Each selected value has the current number taken away, then it is cut to the
                // word length and regrouped, in the same steps as AddButton_Click.
                IList lbItems = memoryMultiselectList.SelectedItems;

                for (int i = 0; i < lbItems.Count; ++i)
                {
                    (lbItems[i] as UIntMemory).Value -= state.Number;
                    (lbItems[i] as UIntMemory).Value = UIntMath.CheckWordSize((lbItems[i] as UIntMemory).Value, state.WordLength);
                    (lbItems[i] as UIntMemory).String = SetDigitGrouping((lbItems[i] as UIntMemory).Value.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                }
            }
            else
            {
                // Subtracting from an empty slot stores the negated value. It wraps around in
                // unsigned arithmetic and is then cut to the word length. For example, 1 in an
                // 8-bit word gives 255.
                ulong newValue = UIntMath.CheckWordSize((0 - state.Number), state.WordLength);
                memoryViewModel.Add(new UIntMemory(newValue, SetDigitGrouping(newValue.ToString("F0", CultureInfo.InvariantCulture), "DEC")));
                ScrollMemoryToEnd();
            }

            // As after an add, memory now holds at least one value.
            memoryFunctions.Opacity = 1;
            memoryFunctions.IsHitTestVisible = true;
            selectButton.IsEnabled = true;
            clearMemoryMenuItem.IsEnabled = true;
            sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
            sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;

            memoryChanged = true;
        }

        private void ClearMemoryMenuItem_Click(object sender, EventArgs e)
        {
            // Clear removes every stored value from the bound list at once.
            memoryViewModel.Clear();

            // If selecting, deselect

            if (mainPage.ApplicationBar.Buttons[0] == deleteButton)
            {
                // The normal add, subtract and select set is put back when the delete button is at
                // the front of the bar.
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
            }

            if (memoryMultiselectList.IsSelectionEnabled == true)
            {
                // Multiselect is switched off because nothing is left to select.
                memoryMultiselectList.IsSelectionEnabled = false;
            }

            // An empty memory dims the functions and disables every command that needs stored
            // values.
            memoryFunctions.Opacity = 0.5;
            memoryFunctions.IsHitTestVisible = false;
            selectButton.IsEnabled = false;
            clearMemoryMenuItem.IsEnabled = false;
            sortAscMenuItem.IsEnabled = false;
            sortDescMenuItem.IsEnabled = false;

            memoryChanged = true;
        }

        private void SortMenuItem_Click(object sender, EventArgs e)
        {
            // Sort ascending, or descending for the descending menu item

            List<UIntMemory> sortedList = new List<UIntMemory>();

            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                // The values are copied into a plain List, which offers Sort and Reverse.
                sortedList.Add(memoryViewModel[i]);
            }

            // Sorts with the default comparer of UIntMemory, which must be comparable. Sorting
            // descending is done by reversing the ascending order.
            sortedList.Sort();

            // The sender is cast to a menu item and compared by reference with the descending
            // item.
            if ((ApplicationBarMenuItem)sender == sortDescMenuItem)
            {
                sortedList.Reverse();
            }

            // Clear and AddRange on the bound collection replace all items in one pass.
            memoryViewModel.Clear();
            memoryViewModel.AddRange(sortedList);

            // The view jumps to the top so the first value of the new order is visible.
            ScrollMemoryToStart();
        }

        // ==? Write/Read operations ?== //

        // Save function

        public void SaveHistory()
        {
            // Each save writes one object to a fixed isolated storage path, and the matching read
            // method uses the same path.
            FileMethods.SaveToIsolatedStorage<ObservableCollection<ULong_History>>(historyList, "UProgrammer/History1.xml");
        }

        public void SaveState()
        {
            FileMethods.SaveToIsolatedStorage<UProgrammerState>(state, "UProgrammer/State.xml");
        }

        public void SaveMath()
        {
            FileMethods.SaveToIsolatedStorage<UIntMath>(math, "UProgrammer/Math.xml");
        }

        public void SaveTempState()
        {
            FileMethods.SaveToIsolatedStorage<Collection<UProgrammerState>>(stateCollection, "UProgrammer/TempState.xml");
            FileMethods.SaveToIsolatedStorage<Collection<UIntMath>>(mathCollection, "UProgrammer/TempMath.xml");
        }

        public void SaveMemory()
        {
            // Memory is kept in a file at the storage root, outside the UProgrammer folder that
            // the other saves use.
            FileMethods.SaveToIsolatedStorage<SmartCollection<UIntMemory>>(memoryViewModel, "UIntMemory.xml");
        }

        public void SaveFunctionLayout()
        {
            // The layout lives in the Programmer folder. LayoutRoot_Loaded tests for
            // FunctionsA.xml there to tell whether the layout has been reset.
            FileMethods.SaveToIsolatedStorage<ObservableCollection<FunctionViewModelItem>>(functionsViewModelA, "Programmer/FunctionsA.xml");
            FileMethods.SaveToIsolatedStorage<ObservableCollection<FunctionViewModel>>(functionsViewModelB, "Programmer/FunctionsB.xml");
            FileMethods.SaveToIsolatedStorage<ObservableCollection<FunctionViewModel>>(functionsViewModel, "Programmer/Functions.xml");

        }

        // Read functions

        private void ReadHistory()
        {
            try
            {
                // A missing or unreadable file leaves the empty history created on the field.
                historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<ULong_History>>("UProgrammer/History1.xml");
            }
            catch
            {
                // == Do nothing == //
            }
        }

        private void ReadState()
        {
            try
            {
                // A successful read replaces the whole state object, word length included.
                state = FileMethods.ReadFromIsolatedStorage<UProgrammerState>("UProgrammer/State.xml");
            }
            catch
            {
                // Without a saved state, only the word length is taken from the settings. The
                // other fields keep the defaults set on the field.
                switch (settings.WordSize)
                {
                    // The setting strings are matched exactly. The same four names appear in
                    // Undo_Click and CheckWordLength, and a value matching none of them leaves the
                    // word length unchanged here.
                    case ("Qword (64 bits)"):
                        state.WordLength = 64;
                        break;
                    case ("Dword (32 bits)"):
                        state.WordLength = 32;
                        break;
                    case ("Word (16 bits)"):
                        state.WordLength = 16;
                        break;
                    case ("Byte (8 bits)"):
                        state.WordLength = 8;
                        break;
                    default:
                        break;
                }
            }
            // Shows the restored history string, or the empty one when nothing was read.
            UpdateHistory();
        }

        private void ReadMath()
        {
            try
            {
                // A successful read replaces the whole expression with the saved lists.
                math = FileMethods.ReadFromIsolatedStorage<UIntMath>("UProgrammer/Math.xml");
            }
            catch
            {
                // A fresh expression has one level with depth 0, operand 0 and an empty operation.
                // The empty first operation marks "no operator yet" throughout.
                math.Bracket = new List<int> { 0 };
                math.Operand = new List<ulong> { 0 };
                math.Operation = new List<string> { "" };
                math.Function = new List<string> { "" };
            }
        }

        private void ReadTempState()
        {
            try
            {
                // Both files are read in one try. If either read fails, the catch replaces both
                // with empty stacks, so a half-finished read cannot leave the two stacks with
                // different lengths.
                stateCollection = FileMethods.ReadFromIsolatedStorage<Collection<UProgrammerState>>("UProgrammer/TempState.xml");
                mathCollection = FileMethods.ReadFromIsolatedStorage<Collection<UIntMath>>("UProgrammer/TempMath.xml");
            }
            catch
            {
                stateCollection = new Collection<UProgrammerState>();
                mathCollection = new Collection<UIntMath>();
            }
        }

        private void ReadMemory()
        {
            try
            {
                // A failed read keeps the empty collection created on the field.
                memoryViewModel = FileMethods.ReadFromIsolatedStorage<SmartCollection<UIntMemory>>("UIntMemory.xml");
            }
            catch
            {
                // == Do nothing == //
            }
        }

        private void ReadFunctionLayout()
        {
            try
            {
                // The three files are read in order, and the defaults below are built when any of
                // the reads throws.
                functionsViewModelA = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModelItem>>("Programmer/FunctionsA.xml");
                functionsViewModelB = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModel>>("Programmer/FunctionsB.xml");
                functionsViewModel = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModel>>("Programmer/Functions.xml");
            }
            catch
            {
                // The labels are the same strings that ImplementFunction switches on, such as
                // "ⁿ√", "logₓ" and "±". A label that matches none of its cases falls through to
                // the prefix-function branch.
                string[][] defaultFunctionStrings = new string[][]
                {
                    new string[]{"÷", "×", "-", "+"}, // Seed layout1
                    new string[]{"RoL", "RoR", "And", "Or"}, // Seed layout2[0]
                    new string[]{"±", "(", ")", "Not"}, // Seed layout2[1]
                    new string[]{"ShL", "ShR", "Xor", "mod"}, // Seed layout3[0]
                    new string[]{"ⁿCᵣ", "ⁿPᵣ", "n!", "%"}, // Seed layout3[1]
                    new string[]{"x²", "xⁿ", "√", "ⁿ√"}, // Seed layout4[0]
                    new string[]{"2ⁿ", "8ⁿ", "10ⁿ", "16ⁿ"}, // Seed layout4[1]
                    new string[]{"log₂", "log₈", "log₁₀", "log₁₆"}, // Seed layout5[0]
                    new string[]{"ans", "rand", "abs", "logₓ"} // Seed layout5[1]
                };

                // Every default label gets font size 24. The size travels with its label when the
                // user swaps two buttons.
                double[][] defaultFontSizes = new double[][]
                {
                    new double[]{24,24,24,24},
                    new double[]{24,24,24,24},
                    new double[]{24,24,24,24},
                    new double[]{24,24,24,24},
                    new double[]{24,24,24,24},
                    new double[]{24,24,24,24},
                    new double[]{24,24,24,24},
                    new double[]{24,24,24,24},
                    new double[]{24,24,24,24},
                };

                // Default layout: the first row feeds pad A. The next two rows feed the two pages
                // of pad B, and the last six rows feed the six pages of the main function pad.
                for (int i = 0; i < defaultFunctionStrings[0].Length; i++) // Restores functionsViewModelA
                {
                    // Pad A takes the four labels of row 0 one by one.
                    functionsViewModelA.Add(new FunctionViewModelItem(defaultFunctionStrings[0][i], defaultFontSizes[0][i]));
                }

                for (int i = 0; i < 2; i++) // int = # of functionsViewModel items. / should be equal to defaultFunctionStrings[x].Length
                {
                    functionsViewModelB.Add(new FunctionViewModel());
                    functionsViewModelB[i].Collection = new ObservableCollection<FunctionViewModelItem>();
                    for (int j = 0; j < defaultFunctionStrings[1].Length; j++)
                    {
                        // Page i of pad B takes row i + 1, so page 0 holds RoL, RoR, And and Or,
                        // and page 1 holds ±, the two brackets and Not.
                        functionsViewModelB[i].Collection.Add(new FunctionViewModelItem(defaultFunctionStrings[i + 1][j], defaultFontSizes[i + 1][j]));
                    }
                }

                for (int i = 0; i < 6; i++)
                {
                    functionsViewModel.Add(new FunctionViewModel());
                    functionsViewModel[i].Collection = new ObservableCollection<FunctionViewModelItem>();
                    for (int j = 0; j < defaultFunctionStrings[3].Length; j++)
                    {
                        // Page i of the main pad takes row i + 3, so page 0 starts with ShL and
                        // page 5 with ans.
                        functionsViewModel[i].Collection.Add(new FunctionViewModelItem(defaultFunctionStrings[i + 3][j], defaultFontSizes[i + 3][j]));
                    }
                }
            }

            // In each control name the first digit after the prefix is the page and the last digit
            // is the position. So ff21 shows item 1 of page 2 of the main pad, and f02 shows item
            // 2 of page 0 of pad B.
            f0.DataContext = functionsViewModelA[0];
            f1.DataContext = functionsViewModelA[1];
            f2.DataContext = functionsViewModelA[2];
            f3.DataContext = functionsViewModelA[3];

            f00.DataContext = functionsViewModelB[0].Collection[0];
            f01.DataContext = functionsViewModelB[0].Collection[1];
            f02.DataContext = functionsViewModelB[0].Collection[2];
            f03.DataContext = functionsViewModelB[0].Collection[3];
            f10.DataContext = functionsViewModelB[1].Collection[0];
            f11.DataContext = functionsViewModelB[1].Collection[1];
            f12.DataContext = functionsViewModelB[1].Collection[2];
            f13.DataContext = functionsViewModelB[1].Collection[3];

            ff00.DataContext = functionsViewModel[0].Collection[0];
            ff01.DataContext = functionsViewModel[0].Collection[1];
            ff02.DataContext = functionsViewModel[0].Collection[2];
            ff03.DataContext = functionsViewModel[0].Collection[3];
            ff10.DataContext = functionsViewModel[1].Collection[0];
            ff11.DataContext = functionsViewModel[1].Collection[1];
            ff12.DataContext = functionsViewModel[1].Collection[2];
            ff13.DataContext = functionsViewModel[1].Collection[3];
            ff20.DataContext = functionsViewModel[2].Collection[0];
            ff21.DataContext = functionsViewModel[2].Collection[1];
            ff22.DataContext = functionsViewModel[2].Collection[2];
            ff23.DataContext = functionsViewModel[2].Collection[3];
            ff30.DataContext = functionsViewModel[3].Collection[0];
            ff31.DataContext = functionsViewModel[3].Collection[1];
            ff32.DataContext = functionsViewModel[3].Collection[2];
            ff33.DataContext = functionsViewModel[3].Collection[3];
            ff40.DataContext = functionsViewModel[4].Collection[0];
            ff41.DataContext = functionsViewModel[4].Collection[1];
            ff42.DataContext = functionsViewModel[4].Collection[2];
            ff43.DataContext = functionsViewModel[4].Collection[3];
            ff50.DataContext = functionsViewModel[5].Collection[0];
            ff51.DataContext = functionsViewModel[5].Collection[1];
            ff52.DataContext = functionsViewModel[5].Collection[2];
            ff53.DataContext = functionsViewModel[5].Collection[3];
        }

        // ==? Mode ?== //

        private void ToggleMode_Tap(object sender, GestureEventArgs e)
        {
            // The tapped label's name is the mode string itself: "HEX", "DEC", "OCT" or "BIN".
            mode = ((TextBlock)sender).Name.ToString();
            // Storing the mode in settings makes the next construction start in the same base.
            settings.Mode = mode;

            SetMode();
        }

        /// <summary>
        /// Highlights the chosen base label and its display in the accent brush, sets the other
        /// three to the contrast brush, and shows only that base's digit pad. A mode string outside
        /// the four cases changes nothing.
        /// </summary>
        private void SetMode()
        {
            switch (mode)
            {
                case ("HEX"):
                    HEX.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
                    DEC.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    OCT.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    BIN.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    hexDisplay.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
                    display.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    octDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    binDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    // The four digit pads overlap. Opacity hides a pad, and IsHitTestVisible stops
                    // a hidden pad from taking taps.
                    hexButtons.Opacity = 1;
                    hexButtons.IsHitTestVisible = true;
                    decButtons.Opacity = 0;
                    decButtons.IsHitTestVisible = false;
                    octButtons.Opacity = 0;
                    octButtons.IsHitTestVisible = false;
                    binButtons.Opacity = 0;
                    binButtons.IsHitTestVisible = false;
                    break;
                case ("DEC"):
                    HEX.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    DEC.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
                    OCT.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    BIN.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    hexDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    display.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
                    octDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    binDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    hexButtons.Opacity = 0;
                    hexButtons.IsHitTestVisible = false;
                    decButtons.Opacity = 1;
                    decButtons.IsHitTestVisible = true;
                    octButtons.Opacity = 0;
                    octButtons.IsHitTestVisible = false;
                    binButtons.Opacity = 0;
                    binButtons.IsHitTestVisible = false;
                    break;
                case ("OCT"):
                    HEX.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    DEC.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    OCT.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
                    BIN.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    hexDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    display.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    octDisplay.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
                    binDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    hexButtons.Opacity = 0;
                    hexButtons.IsHitTestVisible = false;
                    decButtons.Opacity = 0;
                    decButtons.IsHitTestVisible = false;
                    octButtons.Opacity = 1;
                    octButtons.IsHitTestVisible = true;
                    binButtons.Opacity = 0;
                    binButtons.IsHitTestVisible = false;
                    break;
                case ("BIN"):
                    HEX.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    DEC.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    OCT.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    BIN.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
                    hexDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    display.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    octDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
                    binDisplay.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
                    hexButtons.Opacity = 0;
                    hexButtons.IsHitTestVisible = false;
                    decButtons.Opacity = 0;
                    decButtons.IsHitTestVisible = false;
                    octButtons.Opacity = 0;
                    octButtons.IsHitTestVisible = false;
                    binButtons.Opacity = 1;
                    binButtons.IsHitTestVisible = true;
                    break;
            }
        }

        // ==? Display ?== //

        // Show clear buttons on Display tap //

        private void Display_Tap(object sender, RoutedEventArgs e)
        {
            // A tap on the display opens the clear buttons, or closes them when they are already
            // open.
            if (clearButtons.Opacity == 0)
            {
                clearButtons.Opacity = 1;
                topButtons.Opacity = 0;
                // The history and any fully shown pad are dimmed to 0.5, while hidden pads at
                // opacity 0 stay hidden.
                history.Opacity = 0.5;

                if (keypad.Opacity == 1)
                {
                    keypad.Opacity = 0.5;
                }

                if (functionPad.Opacity == 1)
                {
                    functionPad.Opacity = 0.5;
                }

                if (asciiPad.Opacity == 1)
                {
                    asciiPad.Opacity = 0.5;
                }

                if (memoryPad.Opacity == 1)
                {
                    memoryPad.Opacity = 0.5;
                }

                if (bitsPad.Opacity == 1)
                {
                    bitsPad.Opacity = 0.5;
                }

                clearButtons.IsHitTestVisible = true;
                // The clear canvas catches taps outside the buttons, and ClearCanvas_Tap turns
                // such a tap into a close.
                clearCanvas.IsHitTestVisible = true;
                topButtons.IsHitTestVisible = false;
                mainPage.ApplicationBar.IsVisible = false;
                // Locking the pivot stops a swipe from moving to another calculator while the
                // clear buttons are open.
                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetClear();
            }
        }

        // Show Display context menu on Display hold //

        private void Display_Hold(object sender, GestureEventArgs e)
        {
            // Paste is offered only when TestPaste finds a clipboard number that fits the current
            // word.
            displayPaste.IsEnabled = TestPaste();

            // Tells OnBackKeyPress to leave the overlays alone while this menu is open.
            contextMenuOpen = true;

            mainPage.ApplicationBar.IsVisible = false;

            // Every display except the held one is dimmed, along with the history and any visible
            // pad. DisplayMenu_Closed sets them back.
            history.Opacity = 0.5;
            HEX.Opacity = 0.5;
            OCT.Opacity = 0.5;
            BIN.Opacity = 0.5;
            hexDisplay.Opacity = 0.5;
            octDisplay.Opacity = 0.5;
            binDisplay.Opacity = 0.5;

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

            if (asciiPad.Opacity == 1)
            {
                asciiPad.Opacity = 0.5;
            }

            if (memoryPad.Opacity == 1)
            {
                memoryPad.Opacity = 0.5;
            }

            if (bitsPad.Opacity == 1)
            {
                bitsPad.Opacity = 0.5;
            }
        }

        private void HexDisplay_Hold(object sender, GestureEventArgs e)
        {
            // Same steps as Display_Hold, with the hex display left at full opacity.
            hexDisplayPaste.IsEnabled = TestPaste();

            contextMenuOpen = true;

            mainPage.ApplicationBar.IsVisible = false;

            history.Opacity = 0.5;
            DEC.Opacity = 0.5;
            OCT.Opacity = 0.5;
            BIN.Opacity = 0.5;
            display.Opacity = 0.5;
            octDisplay.Opacity = 0.5;
            binDisplay.Opacity = 0.5;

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

            if (asciiPad.Opacity == 1)
            {
                asciiPad.Opacity = 0.5;
            }

            if (memoryPad.Opacity == 1)
            {
                memoryPad.Opacity = 0.5;
            }

            if (bitsPad.Opacity == 1)
            {
                bitsPad.Opacity = 0.5;
            }
        }

        private void OctDisplay_Hold(object sender, GestureEventArgs e)
        {
            // Same steps as Display_Hold, with the octal display left at full opacity.
            octDisplayPaste.IsEnabled = TestPaste();

            contextMenuOpen = true;

            mainPage.ApplicationBar.IsVisible = false;

            history.Opacity = 0.5;
            HEX.Opacity = 0.5;
            DEC.Opacity = 0.5;
            BIN.Opacity = 0.5;
            hexDisplay.Opacity = 0.5;
            display.Opacity = 0.5;
            binDisplay.Opacity = 0.5;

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

            if (asciiPad.Opacity == 1)
            {
                asciiPad.Opacity = 0.5;
            }

            if (memoryPad.Opacity == 1)
            {
                memoryPad.Opacity = 0.5;
            }

            if (bitsPad.Opacity == 1)
            {
                bitsPad.Opacity = 0.5;
            }
        }

        private void BinDisplay_Hold(object sender, GestureEventArgs e)
        {
            // Same steps as Display_Hold, with the binary display left at full opacity.
            binDisplayPaste.IsEnabled = TestPaste();

            contextMenuOpen = true;

            mainPage.ApplicationBar.IsVisible = false;

            history.Opacity = 0.5;
            HEX.Opacity = 0.5;
            OCT.Opacity = 0.5;
            DEC.Opacity = 0.5;
            hexDisplay.Opacity = 0.5;
            octDisplay.Opacity = 0.5;
            display.Opacity = 0.5;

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

            if (asciiPad.Opacity == 1)
            {
                asciiPad.Opacity = 0.5;
            }

            if (memoryPad.Opacity == 1)
            {
                memoryPad.Opacity = 0.5;
            }

            if (bitsPad.Opacity == 1)
            {
                bitsPad.Opacity = 0.5;
            }
        }

        private bool TestPaste()
        {
            // Pasting is off while a closing bracket result is shown, and when the clipboard
            // number does not fit the current word size.
            if (state.BracketJustPressed == true)
            {
                // A bracket result has to be followed by an operator, so no pasted value may
                // replace it.
                return false;
            }

            try
            {
                // The clipboard number is decimal text, and parsing it at the word width tests the
                // range: "300" passes at 16 bits and fails at 8 bits, whose limit is 255.
                switch (state.WordLength)
                {
                    case 64:
                        ulong.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
                        break;
                    case 32:
                        uint.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
                        break;
                    case 16:
                        ushort.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
                        break;
                    case 8:
                        byte.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
                        break;
                }
                // A word length outside the four cases tests nothing, and paste is allowed.
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Context menu closed

        private void DisplayMenu_Closed(object sender, RoutedEventArgs e)
        {
            // The context menu has closed, so Back handles the overlays again.
            contextMenuOpen = false;

            // All base labels and displays return to full opacity, whichever one was held.
            history.Opacity = 1;
            DEC.Opacity = 1;
            HEX.Opacity = 1;
            OCT.Opacity = 1;
            BIN.Opacity = 1;
            display.Opacity = 1;
            hexDisplay.Opacity = 1;
            octDisplay.Opacity = 1;
            binDisplay.Opacity = 1;

            // While the clear buttons are open, the other controls keep their dimmed state.
            if (clearButtons.Opacity != 0)
            {
                clearButtons.Opacity = 1;
                return;
            }

            // The remaining steps undo the dimming for the normal view. Pads at opacity 0 stay
            // hidden.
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

            if (asciiPad.Opacity != 0)
            {
                asciiPad.Opacity = 1;
            }

            if (memoryPad.Opacity != 0)
            {
                memoryPad.Opacity = 1;
            }

            if (bitsPad.Opacity != 0)
            {
                bitsPad.Opacity = 1;
            }
        }

        // Copy and paste

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // The clipboard gets the decimal text as shown, grouping included.
            Clipboard.SetText(display.Text);
            // The invariant decimal value is kept alongside the shown text, so paste works
            // whatever base was copied.
            mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
        }

        private void HexCopy_Click(object sender, RoutedEventArgs e)
        {
            // The hex text goes to the clipboard. Paste reads clipboardNumber instead, so it still
            // gets the value and not the text.
            Clipboard.SetText(hexDisplay.Text);
            mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
        }

        private void OctCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(octDisplay.Text);
            mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
        }

        private void BinCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(binDisplay.Text);
            mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            // Paste reads clipboardNumber, the decimal value stored by the copy handlers, and not
            // the system clipboard text.
            try
            {
                // A clipboard value that cannot be parsed pastes as 0.
                state.Number = Convert.ToUInt64(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
            }
            catch
            {
                state.Number = 0;
            }

            // NewNumber makes the next digit start a new entry instead of appending to the pasted
            // value.
            state.NewNumber = true;

            SetDisplay();

            state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

            // A paste right after equals starts a new history line.
            if (state.EqualsJustPressed == true)
            {
                ResetHistory();
                state.EqualsJustPressed = false;
            }

            state.OperationJustPressed = false;
        }

        // ==? Keypad ?== //

        private void Shift_Click(object sender, RoutedEventArgs e)
        {
            // Each pad button toggles. With its pad hidden it shows that pad and hides the others,
            // and with the pad shown ResetKeypad brings back the main keypad.
            if (functionPad.Opacity == 0)
            {
                // Any memory selection is ended and the main page's bar is reset, because the
                // memory pad is being hidden.
                UnSelectMemory();

                mainPage.ResetApplicationBar();

                // The active pad button is drawn in inverted contrast colours, and the other three
                // get back their own fixed colours.
                shift.Background = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                shift.Foreground = (Application.Current.Resources["PhoneContrastForegroundBrush"]) as System.Windows.Media.Brush;
                ascii.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                ascii.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
                wordType.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                wordType.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));
                memory.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 09));
                keypad.Opacity = 0;
                functionPad.Opacity = 1;
                asciiPad.Opacity = 0;
                bitsPad.Opacity = 0;
                memoryPad.Opacity = 0;
                keypad.IsHitTestVisible = false;
                functionPad.IsHitTestVisible = true;
                asciiPad.IsHitTestVisible = false;
                bitsPad.IsHitTestVisible = false;
                memoryPad.IsHitTestVisible = false;

                // The pivot is locked while a secondary pad covers the keypad, so swipes do not
                // switch to another calculator.
                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetKeypad();
            }
        }

        private void Ascii_Click(object sender, RoutedEventArgs e)
        {
            if (asciiPad.Opacity == 0)
            {
                // Slide ASCII List
                SlideTransition slideAsciiListBoxTransition = new SlideTransition();
                // Each slide transition is stopped once it completes, in the Completed handler
                // attached here.
                slideAsciiListBoxTransition.Mode = SlideTransitionMode.SlideLeftFadeIn;
                ITransition transition = slideAsciiListBoxTransition.GetTransition(asciiListBox);
                transition.Completed += delegate
                {
                    transition.Stop();
                };
                transition.Begin();

                // Slide ASCII text
                SlideTransition slideAsciiTextTransition = new SlideTransition();
                slideAsciiTextTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition transition2 = slideAsciiTextTransition.GetTransition(asciiTextGrid);
                transition2.Completed += delegate
                {
                    transition2.Stop();
                };
                transition2.Begin();

                // Memory selection ends and the bar is reset, in the same way as for the function
                // pad.
                UnSelectMemory();

                mainPage.ResetApplicationBar();

                ascii.Background = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                ascii.Foreground = (Application.Current.Resources["PhoneContrastForegroundBrush"]) as System.Windows.Media.Brush;
                shift.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
                wordType.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                wordType.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));
                memory.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 09));
                keypad.Opacity = 0;
                functionPad.Opacity = 0;
                asciiPad.Opacity = 1;
                bitsPad.Opacity = 0;
                memoryPad.Opacity = 0;
                keypad.IsHitTestVisible = false;
                functionPad.IsHitTestVisible = false;
                asciiPad.IsHitTestVisible = true;
                bitsPad.IsHitTestVisible = false;
                memoryPad.IsHitTestVisible = false;

                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetKeypad();
            }
        }

        private void Bits_Click(object sender, RoutedEventArgs e)
        {
            if (bitsPad.Opacity == 0)
            {
                // The bits pad slides up into view.
                SlideTransition slideBitsTransition = new SlideTransition();
                slideBitsTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition transition = slideBitsTransition.GetTransition(bitsPad);
                transition.Completed += delegate
                {
                    transition.Stop();
                };
                transition.Begin();

                UnSelectMemory();

                mainPage.ResetApplicationBar();

                wordType.Background = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                wordType.Foreground = (Application.Current.Resources["PhoneContrastForegroundBrush"]) as System.Windows.Media.Brush;
                shift.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
                ascii.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                ascii.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
                memory.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 09));
                keypad.Opacity = 0;
                functionPad.Opacity = 0;
                asciiPad.Opacity = 0;
                bitsPad.Opacity = 1;
                memoryPad.Opacity = 0;
                keypad.IsHitTestVisible = false;
                functionPad.IsHitTestVisible = false;
                asciiPad.IsHitTestVisible = false;
                bitsPad.IsHitTestVisible = true;
                memoryPad.IsHitTestVisible = false;

                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetKeypad();
            }
        }

        private void Memory_Click(object sender, RoutedEventArgs e)
        {
            if (memoryPad.Opacity == 0)
            {
                // Slide memory functions
                SlideTransition slideMemoryFunctionsTransition = new SlideTransition();
                slideMemoryFunctionsTransition.Mode = SlideTransitionMode.SlideLeftFadeIn;
                ITransition transition = slideMemoryFunctionsTransition.GetTransition(memoryFunctionsScrollViewer);
                transition.Completed += delegate
                {
                    transition.Stop();
                };
                transition.Begin();

                // Slide memory list
                SlideTransition slideMemoryListTransition = new SlideTransition();
                slideMemoryListTransition.Mode = SlideTransitionMode.SlideUpFadeIn;
                ITransition transition2 = slideMemoryListTransition.GetTransition(memoryMultiselectList);
                transition2.Completed += delegate
                {
                    transition2.Stop();
                };
                transition2.Begin();

                memory.Background = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                memory.Foreground = (Application.Current.Resources["PhoneContrastForegroundBrush"]) as System.Windows.Media.Brush;
                shift.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
                ascii.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                ascii.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
                wordType.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
                wordType.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));
                keypad.Opacity = 0;
                functionPad.Opacity = 0;
                asciiPad.Opacity = 0;
                bitsPad.Opacity = 0;
                memoryPad.Opacity = 1;
                keypad.IsHitTestVisible = false;
                functionPad.IsHitTestVisible = false;
                asciiPad.IsHitTestVisible = false;
                bitsPad.IsHitTestVisible = false;
                memoryPad.IsHitTestVisible = true;

                // The bar is rebuilt with the memory commands, replacing whatever buttons and menu
                // items it held.
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.MenuItems.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                mainPage.ApplicationBar.MenuItems.Add(clearMemoryMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortAscMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortDescMenuItem);

                // Check application bar availability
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

                // Default mode shows the full bar with its icons and its menu.
                mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;

                mainPage.calcPivot.IsLocked = true;
            }
            else
            {
                ResetKeypad();
            }
        }

        // ==? Clear buttons ?== //


        // Clear button //

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Play sound //

            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlayDelete();
            }

            // Clear drops the pending expression, the entry, the history, every flag and all undo
            // steps.
            math.Reset();
            state.Number = 0;
            state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
            SetDisplay();

            ResetHistory();

            state.NewNumber = true;
            state.EqualsJustPressed = false;
            state.OperationJustPressed = false;
            state.BracketJustPressed = false;
            state.PreFunction = "";
            state.PostFunction = "";

            // With the undo stacks emptied, a later Undo acts as another full clear.
            ClearTempState();
        }

        private void ClearError_Click(object sender, RoutedEventArgs e)
        {
            // Play sound //

            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlayDelete();
            }

            // The three entry-edit buttons share this handler and are told apart by control name:
            // clearError, clearForward and clearBackward. None of them acts while a closing
            // bracket result is shown.
            if (state.BracketJustPressed == false)
            {
                if (state.EqualsJustPressed == true)
                {
                    // An edit right after equals starts a new history line.
                    ResetHistory();
                    state.EqualsJustPressed = false;
                }

                // The clearError button zeroes only the current entry. The pending expression and
                // history are kept.
                if (((Button)sender).Name.ToString() == "clearError")
                {
                    state.Number = 0;
                    SetDisplay();

                    state.UpdateHistory = "0";

                    state.NewNumber = true;

                    ResetClear();
                    return;
                }

                // s holds the entry digits, read back from the display of the active base.
                string s = "0";

                switch (mode)
                {
                    case ("HEX"):
                        // Display text is stripped of its grouping before it is parsed. The spaces
                        // used for hex, octal and binary are removed here, while decimal uses the
                        // culture separator.
                        s = hexDisplay.Text.Replace(" ", "");
                        break;
                    case ("DEC"):
                        s = display.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "");
                        break;
                    case ("OCT"):
                        s = octDisplay.Text.Replace(" ", "");
                        break;
                    case ("BIN"):
                        s = binDisplay.Text.Replace(" ", "");
                        break;
                }

                // A single remaining digit clears to zero instead of leaving an empty string.
                if (s.Length == 1)
                {
                    state.Number = 0;
                    SetDisplay();

                    state.UpdateHistory = "0";

                    state.NewNumber = true;

                    ResetClear();
                    return;
                }

                if (((Button)sender).Name.ToString() == "clearForward" && s != "0")
                {
                    // Clearing forward drops the leading digit and then the zeros exposed behind
                    // it. For example, "1005" becomes "005" and then "5", and "1000" becomes "".
                    s = s.Remove(0, 1);
                    state.NewNumber = false;

                    if (s.Length != 1)
                    {
                        if (s.StartsWith("0"))
                        {
                            // Hex digits from Convert.ToString are written in lower case, so only
                            // lower-case letters are searched for.
                            int i = s.IndexOfAny(new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' });

                            if (i == -1)
                            {
                                s = "";
                            }
                            else
                            {
                                s = s.Remove(0, i);
                            }
                        }
                    }
                }

                if (((Button)sender).Name.ToString() == "clearBackward" && s != "0")
                {
                    // Clearing backward drops the last digit, so "1234" becomes "123".
                    s = s.Remove(s.Length - 1, 1);
                    state.NewNumber = false;
                }

                // An empty or zero result resets to a fresh 0, so the next digit starts a new
                // number.
                if (s == "0" || s == "-" || s == "")
                {
                    s = "0";
                    state.NewNumber = true;
                    ResetClear();
                }

                // The edited digits are parsed in the current base, and SetDisplay redraws every
                // view from the result.
                SetStateNumber(s);

                SetDisplay();

                // The entry as grouped decimal replaces the displayed history entry.
                state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
            }
        }

        // Undo button clicked //

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            // Play sound //

            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlayDelete();
            }

            // An empty stack means there is no step to return to.
            if (stateCollection.Count > 0)
            {
                int index = stateCollection.Count - 1;

                // Undo pops the newest snapshot. stateCollection and mathCollection are pushed and
                // popped together, so the same index always refers to the same step.
                state = new UProgrammerState
                (
                stateCollection[index].Number,
                stateCollection[index].Answer,
                stateCollection[index].HistoryString,
                stateCollection[index].UpdateHistory,
                stateCollection[index].PostFunction,
                stateCollection[index].PreFunction,
                stateCollection[index].NewNumber,
                stateCollection[index].BracketJustPressed,
                stateCollection[index].EqualsJustPressed,
                stateCollection[index].OperationJustPressed,
                stateCollection[index].OperationChanged
                );

                // The snapshot constructor takes no word length, so it is reapplied from the
                // current setting. If the setting matches none of the cases, the new state keeps
                // whatever default its constructor gives.
                switch (settings.WordSize) // May have changed the word size setting
                {
                    case ("Qword (64 bits)"):
                        state.WordLength = 64;
                        break;
                    case ("Dword (32 bits)"):
                        state.WordLength = 32;
                        break;
                    case ("Word (16 bits)"):
                        state.WordLength = 16;
                        break;
                    case ("Byte (8 bits)"):
                        state.WordLength = 8;
                        break;
                    default:
                        break;
                }

                // The lists are copied so later edits to math cannot alter the snapshot, should it
                // be reused.
                math = new UIntMath
                (
                new List<int>(mathCollection[index].Bracket),
                new List<ulong>(mathCollection[index].Operand),
                new List<string>(mathCollection[index].Operation),
                new List<string>(mathCollection[index].Function)
                );

                // The pair just restored is removed from both stacks.
                stateCollection.RemoveAt(stateCollection.Count - 1);
                mathCollection.RemoveAt(mathCollection.Count - 1);

                // The restored history string is shown, and the display is redrawn from the
                // restored number.
                UpdateHistory();

                SetDisplay();
            }
            else
            {
                // With nothing left to undo, the button acts as a full clear.
                math.Reset();
                state.Number = 0;
                state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                SetDisplay();

                // History is cleared and the clear buttons closed, as for a full clear.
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

        // ==? Temporary state functions ?== //

        private void UpdateTempState()
        {
            // Records the state before each operation or equals, so Undo can restore it. Every
            // field is copied into a new object rather than storing a reference to the live state.
            stateCollection.Add(new UProgrammerState
            (
            state.Number,
            state.Answer,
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

            // The list copies keep the stored step independent of math, which EvaluateExpression
            // and Reset change afterwards.
            mathCollection.Add(new UIntMath
            (
            new List<int> (math.Bracket),
            new List<ulong> (math.Operand),
            new List<string> (math.Operation),
            new List<string> (math.Function)
            ));
        }

        /// <summary>
        /// Empties both undo stacks together, keeping them at the same length.
        /// </summary>
        private void ClearTempState()
        {
            stateCollection.Clear();
            mathCollection.Clear();
        }

        // ==? Clear canvas ?== //

        private void ClearCanvas_Tap(object sender, GestureEventArgs e)
        {
            // A tap outside the clear buttons closes them.
            ResetClear();
        }

        private void ResetClear()
        {
            // The clear buttons are hidden first, so the check below never restores them.
            clearButtons.Opacity = 0;

            // Elements that are visible go back to full opacity, while those at 0 stay hidden.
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

            if (asciiPad.Opacity != 0)
            {
                asciiPad.Opacity = 1;
            }

            if (memoryPad.Opacity != 0)
            {
                memoryPad.Opacity = 1;
            }

            if (bitsPad.Opacity != 0)
            {
                bitsPad.Opacity = 1;
            }

            topButtons.Opacity = 1;
            history.Opacity = 1;

            // The canvas stops catching taps once the clear buttons are gone.
            clearButtons.IsHitTestVisible = false;
            clearCanvas.IsHitTestVisible = false;
            topButtons.IsHitTestVisible = true;

            mainPage.ApplicationBar.IsVisible = true;

            // The pivot is unlocked only when the main keypad is shown.
            if (keypad.Opacity != 0)
            {
                mainPage.calcPivot.IsLocked = false;
            }
        }

        // Number click event //

        private void Number_Click(object sender, RoutedEventArgs e)
        {
            // Play sound //

            if (genSettings.SoundEffects == true)
            {
                // The button's content is the digit text, passed on as typed.
                SoundEffects.PlayStandard();
            }

            InputNumber(((Button)sender).Content.ToString());
        }

        private void InputNumber(string input)
        {
            // Digit entry is ignored while a closing bracket result is shown. An operator has to
            // come first.
            if (state.BracketJustPressed == false)
            {
                string s = "0";

                if (state.NewNumber == true)
                {
                    // On a fresh number, pressing 0 while the value is already 0 changes nothing.
                    if (state.Number != 0 || input != "0")
                    {
                        if (state.EqualsJustPressed == true)
                        {
                            // A digit after equals starts a new history line.
                            ResetHistory();
                        }

                        // The new entry begins with the pressed digit.
                        s = input;

                        state.NewNumber = false;
                    }
                }
                else
                {
                    // The entry so far is read back from the display of the active base with its
                    // grouping removed. A hex display of "1 2f" gives "12f", and pressing a then
                    // gives "12fa".
                    switch (mode)
                    {
                        case ("HEX"):
                            s = hexDisplay.Text.Replace(" ", "");
                            break;
                        case ("DEC"):
                            s = display.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "");
                            break;
                        case ("OCT"):
                            s = octDisplay.Text.Replace(" ", "");
                            break;
                        case ("BIN"):
                            s = binDisplay.Text.Replace(" ", "");
                            break;
                    }


                    // A lone zero is dropped before appending, so typing 7 after 0 gives "7" and
                    // not "07".
                    if (s == "0" || s == "-0")
                    {
                        s = s.Remove(s.Length - 1);
                    }

                    s += input;
                }

                // SetStateNumber swallows parse failures. A digit that would overflow the word, or
                // that is invalid in the base, leaves state.Number as it was, and SetDisplay then
                // redraws the old value.
                SetStateNumber(s);

                SetDisplay();

                // The entry as grouped decimal goes into UpdateHistory, ready for the next
                // operator.
                state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

                // A new digit discards any post-function suffix and the just-pressed flags.
                state.PostFunction = "";
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
            }
        }

        /// <summary>
        /// Parses the entered digits in the current base at the current word width. For example,
        /// "FF" in HEX gives 255 in every word length. "100" in HEX fails for 8 bits, and the value
        /// stays unchanged.
        /// </summary>
        private void SetStateNumber(string numberString)
        {
            try
            {
                // Each value is parsed as the word's own type, so digits that exceed the word make
                // the parse throw. DEC uses invariant parsing, so callers remove the culture
                // separator first.
                switch (mode)
                {
                    case ("HEX"):
                        switch (state.WordLength)
                        {
                            case 64:
                                state.Number = Convert.ToUInt64(numberString, 16);
                                break;
                            case 32:
                                state.Number = Convert.ToUInt32(numberString, 16);
                                break;
                            case 16:
                                state.Number = Convert.ToUInt16(numberString, 16);
                                break;
                            case 8:
                                state.Number = Convert.ToByte(numberString, 16);
                                break;
                        }
                        break;
                    case ("DEC"):
                        switch (state.WordLength)
                        {
                            case 64:
                                state.Number = ulong.Parse(numberString, CultureInfo.InvariantCulture);
                                break;
                            case 32:
                                state.Number = uint.Parse(numberString, CultureInfo.InvariantCulture);
                                break;
                            case 16:
                                state.Number = ushort.Parse(numberString, CultureInfo.InvariantCulture);
                                break;
                            case 8:
                                state.Number = byte.Parse(numberString, CultureInfo.InvariantCulture);
                                break;
                        }
                        break;
                    case ("OCT"):
                        switch (state.WordLength)
                        {
                            case 64:
                                state.Number = Convert.ToUInt64(numberString, 8);
                                break;
                            case 32:
                                state.Number = Convert.ToUInt32(numberString, 8);
                                break;
                            case 16:
                                state.Number = Convert.ToUInt16(numberString, 8);
                                break;
                            case 8:
                                state.Number = Convert.ToByte(numberString, 8);
                                break;

                        }
                        break;
                    case ("BIN"):
                        switch (state.WordLength)
                        {
                            case 64:
                                state.Number = Convert.ToUInt64(numberString, 2);
                                break;
                            case 32:
                                state.Number = Convert.ToUInt32(numberString, 2);
                                break;
                            case 16:
                                state.Number = Convert.ToUInt16(numberString, 2);
                                break;
                            case 8:
                                state.Number = Convert.ToByte(numberString, 2);
                                break;
                        }
                        break;
                }
            }
            catch { } //Do nothing
        }

        // Equals click event //
        private void Equals_Click(object sender, RoutedEventArgs e)
        {
            // Play sound //

            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlayReturn();
            }

            // A second equals right after the first does nothing. The result is not recomputed.
            if (state.EqualsJustPressed == false)
            {
                // The state is pushed to the undo stacks before equals changes anything.
                UpdateTempState();

                if (state.BracketJustPressed == false)
                {
                    if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
                    {
                        // No space is put after "(" or "√", so the entry sits against them.
                        state.HistoryString += " ";
                    }

                    // After a closing bracket, the history already ends with the bracket result,
                    // so the entry is added only when no bracket was just pressed.
                    state.HistoryString += state.UpdateHistory + state.PostFunction ;
                }

                // These operators take two arguments and are written as "name(a,b". Their closing
                // parenthesis is added here before the expression is finished.
                if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "ShL" || math.Operation[math.Operation.Count - 1] == "ShR")
                {
                    state.HistoryString += ")";

                }

                // Bracket.Sum() is the number of brackets still open, and each one gets a closing
                // parenthesis in the history. For example, "(2 + (3" gains "))".
                for (int i = 0; i < math.Bracket.Sum(); i++)
                {
                    state.HistoryString += ")";
                }

                // An empty first operation means no operator is pending. Only the prefix functions
                // are applied to the current number.
                if (math.Operation[0] == "")
                {
                    // Equals closes every bracket, so the "(" markers are dropped before the
                    // prefix functions are applied.
                    state.PreFunction = state.PreFunction.Replace("(", "");
                    string preFunction; ulong number;
                    // EvaluateFunction applies the stored prefix functions to the number at this
                    // word length, and hands back both the prefix string and the new number.
                    UIntMath.EvaluateFunction(state.PreFunction, state.Number, state.WordLength, out preFunction, out number);
                    state.PreFunction = preFunction;
                    state.Number = number;
                }
                else
                {
                    // Appends the last operand with "=" as the terminator. All bracket depths are
                    // zeroed, and the "(" markers are stripped from the functions, because every
                    // bracket is closed on equals.
                    math.Operand.Add(state.Number);
                    math.Operation.Add("=");
                    math.Bracket.Add(0);
                    math.Function.Add(state.PreFunction);

                    for (int i = 0; i < math.Function.Count; i++)
                    {
                        math.Function[i] = math.Function[i].Replace("(", "");
                        math.Bracket[i] = 0;
                    }

                    // EvaluateExpression reduces the whole list, using the precedence setting and
                    // the word length.
                    math.EvaluateExpression(opPrec, state.WordLength);
                    // After evaluation the whole expression has been reduced into Operand[0].
                    state.Number = math.Operand[0];
                }

                // The expression goes back to one empty level, ready for the next calculation.
                math.Reset();

                // Answer is what ans recalls, and what % uses when no operator is pending.
                state.Answer = state.Number;

                state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

                SetDisplay();

                // The history line ends with " =", and the result itself shows in the display.
                state.HistoryString += " =";

                UpdateHistory();

                // Newest result goes first. The list is capped at 50 entries by dropping the
                // oldest.
                historyList.Insert(0, new ULong_History());
                // The equation is the history followed by the result, so " 2 + 3 =" and "5" make
                // "2 + 3 = 5" once trimmed.
                historyList[0].Equation = (state.HistoryString + " " + state.UpdateHistory).Trim();
                historyList[0].Result = state.Answer;
                if (historyList.Count > 50)
                {
                    historyList.RemoveAt(50);
                }

                // The tile is refreshed with the new newest equation.
                UpdateTiles();

                // The entry and prefix state are reset, and EqualsJustPressed makes the next digit
                // start a new history line.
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
            // Tile 2 shows up to the five latest equations, one per line. It is set to null when
            // the history is empty.
            mainPage.tileCollection[2].Message = (historyList.Count > 0) ? historyList[0].Equation : null;

            if (historyList.Count > 1)
            {
                mainPage.tileCollection[2].Message += ("\n" + historyList[1].Equation);
            }

            if (historyList.Count > 2)
            {
                mainPage.tileCollection[2].Message += ("\n" + historyList[2].Equation);
            }

            if (historyList.Count > 3)
            {
                mainPage.tileCollection[2].Message += ("\n" + historyList[3].Equation);
            }

            if (historyList.Count > 4)
            {
                mainPage.tileCollection[2].Message += ("\n" + historyList[4].Equation);
            }

            // The tile data is handed to the main page under the key "programmer".
            mainPage.UpdateTiles("programmer", false);
        }

        private void Function_Click(object sender, RoutedEventArgs e)
        {
            // Play sound //

            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlaySpacebar();
            }

            // A tap after a hold swaps the held button's label and size with the tapped one. This
            // is how the function layout is rearranged, and it is saved on unload.
            if (functionJustHeld == true)
            {
                // The held button's label and size are saved first, and then each of the two
                // buttons takes the other's.
                string content = holdFunctionButton.Content.ToString();
                double fontSize = holdFunctionButton.FontSize;

                string newContent = ((Button)sender).Content.ToString();
                double newFontSize = ((Button)sender).FontSize;

                holdFunctionButton.Content = newContent;
                holdFunctionButton.FontSize = newFontSize;
                holdFunctionButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                holdFunctionButton.Background = buttonsColorBrush;

                ((Button)sender).Content = content;
                ((Button)sender).FontSize = fontSize;
                ((Button)sender).Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                ((Button)sender).Background = buttonsColorBrush;

                functionJustHeld = false;

                // Undoes the dimming from Function_Hold.
                ascii.Opacity = 1;
                wordType.Opacity = 1;
                memory.Opacity = 1;
                clear.Opacity = 1;
                calcDisplay.Opacity = 1;
                inputPad.Opacity = 1;
                equalsButton.Opacity = 1;

                ascii.IsHitTestVisible = true;
                wordType.IsHitTestVisible = true;
                memory.IsHitTestVisible = true;
                clear.IsHitTestVisible = true;
                calcDisplay.IsHitTestVisible = true;
                inputPad.IsHitTestVisible = true;
                equalsButton.IsHitTestVisible = true;

                mainPage.ApplicationBar.IsVisible = true;

                mainPage.calcPivot.IsLocked = false;
            }
            else
            {
                // A plain tap runs the function named by the button's label.
                ImplementFunction(((Button)sender).Content.ToString());
            }
        }

        // Function holds //

        private void Function_Hold(object sender, GestureEventArgs e)
        {
            // Play sound //

            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlayReturn();
            }

            // The held button is kept so the next tap knows which button to swap with.
            holdFunctionButton = sender as Button;

            ((Button)sender).Background = (Application.Current.Resources["PhoneContrastForegroundBrush"]) as System.Windows.Media.Brush;
            ((Button)sender).Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;

            functionJustHeld = true;

            // The rest of the page is dimmed and blocked so the next tap goes to a function
            // button. Back undoes this.
            ascii.Opacity = 0.5;
            wordType.Opacity = 0.5;
            memory.Opacity = 0.5;
            clear.Opacity = 0.5;
            calcDisplay.Opacity = 0.5;
            inputPad.Opacity = 0.5;
            equalsButton.Opacity = 0.5;

            ascii.IsHitTestVisible = false;
            wordType.IsHitTestVisible = false;
            memory.IsHitTestVisible = false;
            clear.IsHitTestVisible = false;
            calcDisplay.IsHitTestVisible = false;
            inputPad.IsHitTestVisible = false;
            equalsButton.IsHitTestVisible = false;

            mainPage.ApplicationBar.IsVisible = false;

            // Locking the pivot keeps a swipe from moving away in the middle of a swap.
            mainPage.calcPivot.IsLocked = true;
        }

        /// <summary>
        /// Handles one function key. Binary operators and two-argument functions add a level to
        /// math and evaluate it, brackets change the nesting, post-functions change the entry at
        /// once, and any other key is kept as a prefix function. Each call pushes an undo step
        /// first, and ends back on the main keypad with EqualsJustPressed cleared.
        /// </summary>
        private void ImplementFunction(string function)
        {
            // Update temp state
            UpdateTempState();

            // Clear history if equals just pressed
            if (state.EqualsJustPressed == true)
            {
                // A function after equals starts a new history line.
                ResetHistory();
            }

            // Perform function depending on component of state pressed
            switch (function)
            {
                case "+":
                case "-":
                case "×":
                case "÷":
                case "xⁿ":
                case "Or":
                case "Xor":
                case "And":
                    #region Scientific operator

                    // An operator pressed right after another replaces it, unless the previous one
                    // is a two-argument function, which has already opened its own parentheses.
                    if (state.OperationJustPressed == true
                        && function != math.Operation[math.Operation.Count - 1]
                        && math.Operation[math.Operation.Count - 1] != "root"
                        && math.Operation[math.Operation.Count - 1] != "logₓ"
                        && math.Operation[math.Operation.Count - 1] != "mod"
                        && math.Operation[math.Operation.Count - 1] != "ⁿCᵣ"
                        && math.Operation[math.Operation.Count - 1] != "ⁿPᵣ"
                        && math.Operation[math.Operation.Count - 1] != "ShL"
                        && math.Operation[math.Operation.Count - 1] != "ShR")
                    {
                        // Replace the operator that was just pressed

                        state.HistoryString = state.HistoryString.Remove(state.HistoryString.LastIndexOf(" ") + 1);

                        // The history has just been cut back to the character after its last
                        // space, which drops the operator symbol being replaced, so " 8 - 2 ×"
                        // becomes " 8 - 2 ". The comparison is made between the new operator and
                        // the stored one.
                        bool comparison = UIntMath.CompareOperators(function, math.Operation[math.Operation.Count - 1], opPrec);

                        // With operator precedence on, swapping to an operator that
                        // CompareOperators reports false for wraps the existing history in
                        // parentheses, so the display matches the evaluation order. This happens
                        // only once per operand, as OperationChanged blocks repeats.
                        if (opPrec && !state.OperationChanged && !comparison)
                        {
                            // Trailing spaces are trimmed first, so the closing ") " follows the
                            // last operand directly.
                            state.HistoryString = state.HistoryString.TrimEnd();

                            // With no bracket open, index stays 0 and "(" is inserted at position
                            // 1, just after the space that starts the history.
                            int index = 0;

                            // If brackets are still open, the wrap must start after the innermost
                            // unmatched "(" and not at the start of the string.
                            if (Methods.CountStringOccurrences(state.HistoryString, "(") > Methods.CountStringOccurrences(state.HistoryString, ")"))
                            {
                                string s = state.HistoryString;
                                int j = 1;

                                // Scans back from the end, counting ")" up and "(" down from 1. It
                                // stops at the unmatched "(" and leaves its position in index.
                                while (j > 0)
                                {
                                    int x = s.LastIndexOf(")");
                                    int y = s.LastIndexOf("(");

                                    j = (x > y) ? j + 1 : j - 1;

                                    index = (x > y) ? x : y;

                                    s = s.Substring(0, index);
                                }
                            }

                            // The "(" goes right after the unmatched "(" found above, or after the
                            // leading space.
                            state.HistoryString = state.HistoryString.Insert(index + 1, "(");
                            state.HistoryString += ") ";
                        }

                        // The power key is written as "^" in the history.
                        state.HistoryString += (function == "xⁿ") ? "^" : function;

                        // The last operator is replaced in place, and no new level is added.
                        math.Operation[math.Operation.Count - 1] = function;

                        UpdateHistory();

                        state.OperationChanged = true;

                        // The new operator can let the operands before it be reduced, as when an
                        // operator arrives: after 8 - 2 ×, a + shows 6, and a × then brackets 8 - 2.
                        int operations = math.Operation.Count;
                        if (operations >= 2)
                        {
                            math.EvaluateExpression(opPrec, state.WordLength);
                            state.Number = math.Operand[math.Operand.Count - 1];
                            SetDisplay();
                            state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                            // The flag stays true only when evaluation removed no level. When a
                            // level was collapsed, the flag resets, so a later swap can bracket
                            // the history again.
                            state.OperationChanged = math.Operation.Count == operations;
                        }
                    }
                    else
                    {
                        // No space is added after an open bracket, a root sign, a superscript, "!"
                        // or "%", so they stay attached to what follows.
                        if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith(")") && !state.HistoryString.EndsWith("√") && !state.HistoryString.EndsWith("¹") && !state.HistoryString.EndsWith("²") && !state.HistoryString.EndsWith("³") && !state.HistoryString.EndsWith("!") && !state.HistoryString.EndsWith("%"))
                        {
                            state.HistoryString += " ";
                        }

                        if (state.BracketJustPressed == false)
                        {
                            state.HistoryString += state.UpdateHistory + state.PostFunction;
                        }

                        // A value typed as the second argument of a two-argument function closes
                        // that function's parenthesis before the new operator.
                        if ((math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "ShL" || math.Operation[math.Operation.Count - 1] == "ShR")
                            && math.Bracket[math.Bracket.Count - 1] == 0)
                        {
                            // A trailing space is removed so the ")" follows the second argument
                            // directly.
                            if (state.HistoryString.EndsWith(" "))
                            {
                                state.HistoryString = state.HistoryString.Remove(state.HistoryString.Length - 1);
                            }

                            state.HistoryString += ")";
                        }

                        // The operator is written after a space, with "^" for the power key.
                        state.HistoryString += " ";
                        state.HistoryString += (function == "xⁿ") ? "^" : function;

                        // For the first operator, slot 0 already holds a placeholder, so it is
                        // overwritten and not appended. A new bracket counter is still added for
                        // the next level.
                        if (math.Operation[0] == "")
                        {
                            string preFunction; ulong number;
                            // The stored prefix functions are applied to the first operand before
                            // it is stored.
                            UIntMath.EvaluateFunction(state.PreFunction, state.Number, state.WordLength, out preFunction, out number);
                            state.PreFunction = preFunction;
                            state.Number = number;
                            math.Operand[0] = state.Number;
                            math.Operation[0] = function;
                            // Bracket keeps one more entry than Operation once slot 0 holds an
                            // operator. The extra last entry is the depth of the level still being
                            // typed, which "(" raises.
                            math.Bracket.Add(0);
                            math.Function[0] = state.PreFunction;
                        }
                        else
                        {
                            // Each later operator appends a level: operand, operator, a new
                            // bracket depth, and the prefix string that belongs to that operand.
                            math.Operand.Add(state.Number);
                            math.Operation.Add(function);
                            math.Bracket.Add(0);
                            math.Function.Add(state.PreFunction);
                            // Evaluation collapses what it can, and the rightmost operand is the
                            // running result shown on the display.
                            math.EvaluateExpression(opPrec, state.WordLength);
                            state.Number = math.Operand[math.Operand.Count - 1];
                        }

                        // The display shows the running result after evaluation.
                        SetDisplay();

                        UpdateHistory();

                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

                        // The entry state is reset for the next operand, and OperationJustPressed
                        // lets a following operator replace this one.
                        state.PostFunction = "";
                        state.NewNumber = true;
                        state.OperationJustPressed = true;
                        state.BracketJustPressed = false;
                        state.OperationChanged = false;
                        state.PreFunction = "";
                    }
                    #endregion
                    break;
                case "ⁿ√":
                case "logₓ":
                case "mod":
                case "ⁿCᵣ":
                case "ⁿPᵣ":
                case "ShL":
                case "ShR":
                    #region Statistical Scientific Operator

                    // The root key is stored as "root" internally, which is the name the other
                    // checks test for.
                    if (function == "ⁿ√")
                    {
                        function = "root";
                    }

                    // Pressing a different two-argument function straight after an operator is
                    // ignored.
                    if (state.OperationJustPressed == true && function != math.Operation[math.Operation.Count - 1])
                    {
                        // == Do nothing == //
                    }
                    else
                    {
                        // Outside a bracket result, the history gains the entry and the function
                        // call. After a bracket result, the call wraps the bracketed group
                        // instead.
                        if (state.BracketJustPressed == false)
                        {
                            if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
                            {
                                state.HistoryString += " ";
                            }

                            if ((math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "ShL" || math.Operation[math.Operation.Count - 1] == "ShR")
                                && math.Bracket[math.Bracket.Count - 1] == 0)
                            {
                                // Chaining the same kind of function nests it around the previous
                                // call. For example, "mod(a,b" followed by mod again becomes
                                // "mod(mod(a,b),".
                                int index = state.HistoryString.LastIndexOf(math.Operation[math.Operation.Count - 1]);
                                // index is the start of the previous function's name, and the new
                                // name with its "(" goes in front of it.
                                state.HistoryString = state.HistoryString.Insert(index, function + "(");
                                // The entry closes the inner call, and the comma opens the second
                                // argument of the new one.
                                state.HistoryString += (state.UpdateHistory + state.PostFunction + "),");
                            }
                            else
                            {
                                string s = "";

                                // Prefix functions typed before the argument are pulled inside the
                                // new call's parenthesis, so "√ 9" becomes "mod(√ 9,".
                                int i = state.PreFunction.LastIndexOf("(");
                                // Only the prefix text after the last "(" belongs to this
                                // argument. For example, " log₂( √" gives " √", which the next
                                // line trims to "√".
                                s = (i != -1) ? state.PreFunction.Substring(i + 1) : state.PreFunction;
                                if (s.StartsWith(" ")) { s = s.Substring(1); }

                                if (s == "")
                                {
                                    // Without a prefix, the call opens right before the entry, as
                                    // in "mod(" + "7" + ",".
                                    state.HistoryString += (function + "(" + state.UpdateHistory + state.PostFunction + ",");
                                }
                                else
                                {
                                    if (!s.EndsWith("√")) { s += " "; }
                                    // x is the last place the prefix text appears in the history.
                                    // The history is cut there and rebuilt with the call name,
                                    // "(", the prefix and the entry, so the prefix moves inside
                                    // the call.
                                    int x = state.HistoryString.LastIndexOf(s);
                                    state.HistoryString = state.HistoryString.Substring(0, x) + function + "(" + s + state.UpdateHistory + state.PostFunction + ",";
                                }
                            }
                        }
                        else
                        {
                            // After a closing bracket, the function wraps the whole bracketed
                            // group. The loop finds the "(" that matches the last ")".
                            int j = state.HistoryString.LastIndexOf(")");
                            // The search starts just before the last ")", the one that closes the
                            // group the function wraps.
                            int x = 0;
                            string s = state.HistoryString.Substring(0, j);

                            int y = 0;
                            int i = 1;
                            while (i > 0)
                            {
                                j = s.LastIndexOf(")");
                                x = s.LastIndexOf("(");

                                // Walking back, each ")" raises the count and each "(" lowers it.
                                // The loop ends at the "(" that brings it to 0, and y keeps its
                                // index. In "(a+(b))", cut before the last ")", the inner pair is
                                // skipped and y ends at 0.
                                i = (j > x) ? i + 1 : i - 1;

                                y = (j > x) ? j : x;

                                s = s.Substring(0, y);
                            }

                            string t = "";
                            int k = state.PreFunction.LastIndexOf("(");
                            t = (k != -1) ? state.PreFunction.Substring(k + 1) : state.PreFunction;
                            if (t.StartsWith(" ")) { t = t.Substring(1); }

                            if (t == "")
                            {
                                // y is the matching "(", so the call opens right before the
                                // bracketed group.
                                state.HistoryString = state.HistoryString.Insert(y, function + "(") + ",";
                            }
                            else
                            {
                                x = s.LastIndexOf(t);
                                // With a prefix in front of the group, the call opens where that
                                // prefix text last appears before it.
                                state.HistoryString = state.HistoryString.Insert(x, function + "(") + ",";
                            }
                        }

                        // The level is stored with the same steps as for a binary operator.
                        if (math.Operation[0] == "")
                        {
                            string preFunction; ulong number;
                            UIntMath.EvaluateFunction(state.PreFunction, state.Number, state.WordLength, out preFunction, out number);
                            state.PreFunction = preFunction;
                            state.Number = number;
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
                            // The level is evaluated, and the rightmost operand is shown as the
                            // running result.
                            math.EvaluateExpression(opPrec, state.WordLength);
                            state.Number = math.Operand[math.Operand.Count - 1];
                        }

                        SetDisplay();

                        UpdateHistory();

                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

                        // Unlike the operator branch, this one leaves OperationChanged as it was.
                        state.PostFunction = "";
                        state.PreFunction = "";
                        state.NewNumber = true;
                        state.OperationJustPressed = true;
                        state.BracketJustPressed = false;
                    }
                    #endregion
                    break;
                case "(":
                    #region OpenBracket
                    // A bracket cannot open right after a closing bracket result. An operator has
                    // to come first.
                    if (state.BracketJustPressed == true)
                    {
                        // == Do nothing == //
                    }
                    else
                    {
                        // Opening a bracket raises the depth of the newest level. Close and equals
                        // read that depth back.
                        math.Bracket[math.Bracket.Count - 1]++;

                        // The space before "(" is added only when no prefix is pending or the
                        // prefix ends in "ⁿ". Otherwise the bracket sits against the function
                        // name.
                        if (state.PreFunction == "" || state.PreFunction.EndsWith("ⁿ"))
                        {
                            if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
                            {
                                state.HistoryString += " ";
                            }
                        }

                        state.HistoryString += "(";

                        UpdateHistory();

                        // A pending prefix function records the bracket, so it applies to the
                        // bracketed result after the close.
                        if (state.PreFunction != "")
                        {
                            state.PreFunction += "(";
                        }

                        // After "(" the next operator is not a replacement, so
                        // OperationJustPressed is cleared.
                        state.OperationJustPressed = false;
                    }
                    #endregion
                    break;
                case ")":
                    #region CloseBracket
                    // A close bracket needs an operand before it and at least one open bracket.
                    if (state.OperationJustPressed == true
                        || math.Bracket.Sum() <= 0)
                    { /* == Do nothing == */ }
                    else
                    {
                        // A space goes before the entry unless the history ends in a mark that
                        // should stay attached.
                        if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith(")") && !state.HistoryString.EndsWith("√") && !state.HistoryString.EndsWith("¹") && !state.HistoryString.EndsWith("²") && !state.HistoryString.EndsWith("³") && !state.HistoryString.EndsWith("!") && !state.HistoryString.EndsWith("%"))
                        {
                            state.HistoryString += " ";
                        }

                        if (state.BracketJustPressed == false)
                        {
                            // The entry is written before the ")" unless a bracket result is
                            // already there.
                            state.HistoryString += (state.UpdateHistory + state.PostFunction);
                        }

                        // A two-argument call that is still open in this bracket gets its own ")"
                        // first.
                        if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ" || math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "ShL" || math.Operation[math.Operation.Count - 1] == "ShR")
                        {
                            state.HistoryString += ")";
                        }

                        state.HistoryString += ")";

                        // With slot 0 empty, the bracket held only a number. Its prefix functions
                        // are applied, and one "(" marker is dropped from them.
                        if (math.Operation[0] == "")
                        {
                            string preFunction; ulong number;
                            UIntMath.EvaluateFunction(state.PreFunction, state.Number, state.WordLength, out preFunction, out number);
                            state.PreFunction = preFunction;
                            state.Number = number;

                            int index = state.PreFunction.LastIndexOf("(");
                            if (index != -1)
                            {
                                state.PreFunction = state.PreFunction.Remove(index) + state.PreFunction.Substring(index + 1);
                            }

                            math.Operand[0] = state.Number;
                            // The ")" written into slot 0 does not stay. opIndex below is 0, so
                            // slot 0 is set back to the empty placeholder.
                            math.Operation[0] = function;
                            math.Bracket.Add(0);
                            math.Function[0] = state.PreFunction;
                        }
                        else
                        {
                            math.Operand.Add(state.Number);
                            // The bracket's level ends with "=", so evaluation reduces it like a
                            // finished expression.
                            math.Operation.Add("=");
                            math.Bracket.Add(0);
                            math.Function.Add(state.PreFunction);
                            math.EvaluateExpression(opPrec, state.WordLength);

                            // One "(" marker is removed from the closing level's function, so that
                            // function now applies to the finished bracket value.
                            int index = math.Function[math.Function.Count - 1].LastIndexOf("(");
                            if (index != -1)
                            {
                                math.Function[math.Function.Count - 1] = math.Function[math.Function.Count - 1].Remove(index) + math.Function[math.Function.Count - 1].Substring(index + 1);
                            }

                            // The reduced bracket value is the rightmost operand.
                            state.Number = math.Operand[math.Operand.Count - 1];
                        }

                        // The level opened by the bracket is popped and its prefix function is
                        // restored to the state. For example, with "2 + (3 × 4", the level closes
                        // to 12 and "2 +" remains pending.
                        int opIndex = math.Operation.Count - 1;

                        // When the bracket was the whole expression, slot 0 goes back to the empty
                        // "no operator" placeholder.
                        if (opIndex == 0)
                        {
                            // The function saved with the slot-0 level becomes the pending prefix
                            // again.
                            state.PreFunction = math.Function[0];

                            math.Operation[0] = "";
                            math.Operand[0] = 0;
                            math.Function[0] = "";
                            math.Bracket.RemoveAt(1);
                            math.Bracket[0]--;
                        }
                        else
                        {
                            state.PreFunction = math.Function[opIndex];

                            math.Operation.RemoveAt(opIndex);
                            math.Operand.RemoveAt(opIndex);
                            math.Function.RemoveAt(opIndex);

                            // The depth entry after the removed level goes, and the depth of the
                            // level below drops by one.
                            math.Bracket.RemoveAt(opIndex + 1);
                            math.Bracket[opIndex]--;
                        }

                        SetDisplay();

                        UpdateHistory();

                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                        state.PostFunction = "";
                        state.NewNumber = true;
                        // BracketJustPressed makes digit, paste, bit and ASCII entry wait until an
                        // operator is pressed.
                        state.BracketJustPressed = true;
                    }
                    #endregion
                    break;
                case ("ans"):
                    #region ans
                    // ans is ignored after a closing bracket result.
                    if (state.BracketJustPressed == false)
                    {
                        // The last answer becomes a new entry, so the next digit replaces it
                        // instead of appending.
                        state.Number = state.Answer;
                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                        SetDisplay();
                        state.PostFunction = "";
                        state.NewNumber = true;
                        state.OperationJustPressed = false;
                        state.BracketJustPressed = false;
                    }
                    #endregion
                    break;
                case ("rand"):
                    #region rand
                    if (state.BracketJustPressed == false)
                    {
                        switch (state.WordLength)
                        {
                            case 64:
                                // Wide words take random bytes so the full range can appear.
                                byte[] a = new byte[8];
                                rand.NextBytes(a);
                                // BitConverter joins the eight random bytes into one value, so any
                                // 64-bit value can come out.
                                state.Number = System.BitConverter.ToUInt64(a, 0);
                                break;
                            case 32:
                                byte[] b = new byte[4];
                                rand.NextBytes(b);
                                // Four random bytes cover the full 32-bit range.
                                state.Number = System.BitConverter.ToUInt32(b, 0);
                                break;
                            case 16:
                                // Random.Next with an exclusive bound gives 0 to 65534 here and 0
                                // to 254 for 8 bits.
                                state.Number = Convert.ToUInt64(rand.Next(65535));
                                break;
                            case 8:
                                state.Number = Convert.ToUInt64(rand.Next(255));
                                break;
                        }
                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                        SetDisplay();
                        state.PostFunction = "";
                        state.NewNumber = true;
                        state.OperationJustPressed = false;
                        state.BracketJustPressed = false;
                    }
                    #endregion
                    break;
                case ("%"):
                    #region Percent
                    if (math.Operation[0] != "")
                    {
                        // Takes a percentage of the pending operand, e.g. 200 and 15 give 30, with
                        // integer division truncating. Without a pending operator, the percentage
                        // is taken of the last answer.
                        state.Number = (math.Operand[math.Operand.Count - 1] * state.Number) / 100;
                        // The percentage is cut to the word length.
                        state.Number = UIntMath.CheckWordSize(state.Number, state.WordLength);
                    }
                    else
                    {
                        state.Number = (state.Answer * state.Number) / 100;
                        state.Number = UIntMath.CheckWordSize(state.Number, state.WordLength);
                        // Without a pending operator, the percentage also replaces the answer and
                        // the first operand.
                        state.Answer = state.Number;
                        math.Operand[0] = state.Number;
                    }

                    SetDisplay();

                    if (state.BracketJustPressed == false)
                    {
                        // Outside a bracket result, "%" joins the entry's suffix and is written
                        // into the history along with the entry later.
                        state.PostFunction += function;
                    }
                    else
                    {
                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                        // After a bracket result, the symbol goes straight into the history after
                        // the group.
                        state.HistoryString += function;
                        UpdateHistory();
                    }

                    state.NewNumber = true;
                    state.OperationJustPressed = false;
                    #endregion
                    break;
                case ("x²"):
                    #region Square
                    // UIntFunctions.PostFunction applies the key to the entry, and the result is
                    // cut to the word length.
                    state.Number = UIntFunctions.PostFunction(function, state.Number);
                    state.Number = UIntMath.CheckWordSize(state.Number, state.WordLength);

                    SetDisplay();

                    if (state.BracketJustPressed == false)
                    {
                        // A separator mark is placed between stacked superscripts so "²" and "²"
                        // do not read as one power.
                        if (state.PostFunction.EndsWith("²") || state.PostFunction.EndsWith("³") || state.PostFunction.EndsWith("⁻¹"))
                        {
                            state.PostFunction += "˟" + function.Substring(1);
                        }
                        else
                        {
                            // "x²".Substring(1) is "²", the suffix written after the entry.
                            state.PostFunction += function.Substring(1);
                        }
                    }
                    else
                    {
                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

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
                    #endregion
                    break;
                case ("n!"):
                    #region Factorial
                    // The factorial result is cut to the word length.
                    state.Number = UIntFunctions.PostFunction(function, state.Number);
                    state.Number = UIntMath.CheckWordSize(state.Number, state.WordLength);
                    SetDisplay();

                    if (state.BracketJustPressed == false)
                    {
                        // "n!".Substring(1) is "!", which is added to the entry's suffix.
                        state.PostFunction += function.Substring(1);
                    }
                    else
                    {
                        state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                        state.HistoryString += function.Substring(1);
                        UpdateHistory();
                    }

                    state.NewNumber = true;
                    state.OperationJustPressed = false;
                    #endregion
                    break;
                // The sign key changes nothing, since all values are unsigned.
                case ("±"):
                    break;
                default:
                    #region MathFunction
                    // Any other key is a prefix function. It is only recorded in PreFunction and
                    // the history here, and is applied later when an operator, bracket or equals
                    // evaluates.
                    if (state.BracketJustPressed == false)
                    {
                        // A space separates the function name unless the history ends in "(" or
                        // "√".
                        if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
                        {
                            state.HistoryString += " ";
                        }

                        state.HistoryString += function;

                        // Power keys such as "2ⁿ" are shown as "2 ^" in the history.
                        state.HistoryString = state.HistoryString.Replace("eⁿ", "e ^" );
                        state.HistoryString = state.HistoryString.Replace("2ⁿ", "2 ^");
                        state.HistoryString = state.HistoryString.Replace("8ⁿ", "8 ^");
                        state.HistoryString = state.HistoryString.Replace("10ⁿ", "10 ^");
                        state.HistoryString = state.HistoryString.Replace("16ⁿ", "16 ^");
                    }
                    else
                    {
                        // After a bracket result the function wraps the group, and this search
                        // finds the "(" that matches the last ")".
                        int j = state.HistoryString.LastIndexOf(")");
                        int x = 0;
                        string s = state.HistoryString.Substring(0, j);

                        int y = 0;
                        int i = 1;
                        while (i > 0)
                        {
                            j = s.LastIndexOf(")");
                            x = s.LastIndexOf("(");

                            // The count rises for each ")" and falls for each "(" while walking
                            // back. When it reaches 0, x holds the index of the matching "(".
                            i = (j > x) ? i + 1 : i - 1;

                            y = (j > x) ? j : x;

                            s = s.Substring(0, y);
                        }

                        // After a bracket, the function name is inserted before the matching "(",
                        // so it applies to the whole group.
                        if (state.PreFunction == "" || state.PreFunction.EndsWith("√") || state.PreFunction.EndsWith("ⁿ"))
                        {
                            // The name goes right before the matching "(", attached to it.
                            state.HistoryString = state.HistoryString.Insert(x, function);
                        }
                        else
                        {
                            // A space keeps the new name apart from a prefix name already in
                            // front.
                            state.HistoryString = state.HistoryString.Insert(x, " " + function);
                        }

                        state.HistoryString = state.HistoryString.Replace("eⁿ", "e ^");
                        state.HistoryString = state.HistoryString.Replace("2ⁿ", "2 ^");
                        state.HistoryString = state.HistoryString.Replace("8ⁿ", "8 ^");
                        state.HistoryString = state.HistoryString.Replace("10ⁿ", "10 ^");
                        state.HistoryString = state.HistoryString.Replace("16ⁿ", "16 ^");
                    }

                    UpdateHistory();
                    // Each name is added after a space, so log₂ followed by √ gives " log₂ √".
                    state.PreFunction += " " + function;
                    state.OperationJustPressed = false;
                    #endregion
                    break;
            }

            // Reset keypad
            ResetKeypad();

            // Restore equals just pressed
            state.EqualsJustPressed = false;
        }

        // ==? ASCII Buttons ?== //
        private void ASCII_Checked(object sender, RoutedEventArgs e)
        {
            // The null check skips calls made before both radio buttons exist.
            if (standardRadioButton != null && extendedRadioButton != null)
            {
                if (extendedRadioButton.IsChecked == true)
                {
                    for (int i = 0; i < 32; i++)
                    {
                        // Each row is refilled for the chosen table by its index.
                        asciiViewModel[i].SetExtended(i);
                    }
                }
                else
                {
                    for (int i = 0; i < 32; i++)
                    {
                        asciiViewModel[i].SetStandard(i);
                    }
                }
            }
        }

        // ==? ASCII Buttons ?== //

        private void AsciiNumber_Click(object sender, RoutedEventArgs e)
        {
            // Play sound //
            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlayStandard();
            }

            // The button Tag holds the character code in decimal, and it is turned into hex text,
            // so 65 gives "41".
            int charCode = Convert.ToInt32((((sender as Button).Tag).ToString()));
            string hexASCII = Convert.ToString(charCode, 16);

            // Nothing is entered while a closing bracket result is shown.
            if (state.BracketJustPressed == false)
            {
                string s = "0";

                if (state.NewNumber == true)
                {
                    // An ASCII code of 0 entered on a zero value starts no new number.
                    if (state.Number != 0 || hexASCII != "0")
                    {
                        if (state.EqualsJustPressed == true)
                        {
                            ResetHistory();
                        }

                        // The entry starts with the character's hex byte.
                        s = hexASCII;

                        state.NewNumber = false;
                    }
                }
                else
                {
                    // The entry so far is read from the hex display whatever base is active,
                    // because the bytes are joined in hex.
                    s = hexDisplay.Text.Replace(" ", "");

                    // Each typed character adds exactly one byte. A single hex digit is padded to
                    // two, so "41" followed by 0x0A becomes "410a". This padding is skipped when
                    // replacing a lone zero.
                    if (s == "0" || s == "-0")
                    {
                        s = s.Remove(s.Length - 1);
                    }
                    else if (hexASCII.Length == 1)
                    {
                        hexASCII = "0" + hexASCII;
                    }

                    s += hexASCII;
                }

                try
                {
                    switch (state.WordLength)
                    {
                        case 64:
                            // The parse fails when the bytes exceed the word, and the old value
                            // then stays.
                            state.Number = Convert.ToUInt64(s, 16);
                            break;
                        case 32:
                            state.Number = Convert.ToUInt32(s, 16);
                            break;
                        case 16:
                            state.Number = Convert.ToUInt16(s, 16);
                            break;
                        case 8:
                            state.Number = Convert.ToByte(s, 16);
                            break;
                    }
                }
                catch { }

                SetDisplay();

                // The entry as grouped decimal goes into UpdateHistory.
                state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

                state.PostFunction = "";
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
            }
        }

        // ==? Register buttons ?== //

        // Shows only the relevant word size register
        private void SetRegister()
        {
            // The 64-bit pad also serves 32 bits with the upper half hidden. The 16-bit pad
            // likewise serves 8 bits.
            switch (state.WordLength)
            {
                case 64:
                    SixtyFourBitPad.Visibility = Visibility.Visible;
                    SixteenBitPad.Visibility = Visibility.Collapsed;
                    // qwordBits is shown at 64 bits. At 32 bits the same pad is shown without it.
                    qwordBits.Visibility = Visibility.Visible;
                    break;
                case 32:
                    SixtyFourBitPad.Visibility = Visibility.Visible;
                    SixteenBitPad.Visibility = Visibility.Collapsed;
                    qwordBits.Visibility = Visibility.Collapsed;
                    break;
                case 16:
                    SixtyFourBitPad.Visibility = Visibility.Collapsed;
                    SixteenBitPad.Visibility = Visibility.Visible;
                    // wordBits is shown at 16 bits and hidden at 8 bits.
                    wordBits.Visibility = Visibility.Visible;
                    break;
                case 8:
                    SixtyFourBitPad.Visibility = Visibility.Collapsed;
                    SixteenBitPad.Visibility = Visibility.Visible;
                    wordBits.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void SetBits()
        {
            // The binary text is left-padded to 64 characters so that s[63] is always bit 0. For
            // example, "101" becomes 61 zeros followed by "101", and b00 then shows "1".
            string s = binDisplay.Text.Replace(" ", "");

            int length = s.Length;

            for (int i = 0; i < (64 - length); i++)
            {
                s = "0" + s;
            }

            // Both pads are filled on each call, including the one SetRegister has collapsed, and
            // the 16-bit pad reuses the lowest 16 characters.
            b00.Text = s[63].ToString();
            b01.Text = s[62].ToString();
            b02.Text = s[61].ToString();
            b03.Text = s[60].ToString();
            b04.Text = s[59].ToString();
            b05.Text = s[58].ToString();
            b06.Text = s[57].ToString();
            b07.Text = s[56].ToString();
            b08.Text = s[55].ToString();
            b09.Text = s[54].ToString();
            b10.Text = s[53].ToString();
            b11.Text = s[52].ToString();
            b12.Text = s[51].ToString();
            b13.Text = s[50].ToString();
            b14.Text = s[49].ToString();
            b15.Text = s[48].ToString();
            b16.Text = s[47].ToString();
            b17.Text = s[46].ToString();
            b18.Text = s[45].ToString();
            b19.Text = s[44].ToString();
            b20.Text = s[43].ToString();
            b21.Text = s[42].ToString();
            b22.Text = s[41].ToString();
            b23.Text = s[40].ToString();
            b24.Text = s[39].ToString();
            b25.Text = s[38].ToString();
            b26.Text = s[37].ToString();
            b27.Text = s[36].ToString();
            b28.Text = s[35].ToString();
            b29.Text = s[34].ToString();
            b30.Text = s[33].ToString();
            b31.Text = s[32].ToString();
            b32.Text = s[31].ToString();
            b33.Text = s[30].ToString();
            b34.Text = s[29].ToString();
            b35.Text = s[28].ToString();
            b36.Text = s[27].ToString();
            b37.Text = s[26].ToString();
            b38.Text = s[25].ToString();
            b39.Text = s[24].ToString();
            b40.Text = s[23].ToString();
            b41.Text = s[22].ToString();
            b42.Text = s[21].ToString();
            b43.Text = s[20].ToString();
            b44.Text = s[19].ToString();
            b45.Text = s[18].ToString();
            b46.Text = s[17].ToString();
            b47.Text = s[16].ToString();
            b48.Text = s[15].ToString();
            b49.Text = s[14].ToString();
            b50.Text = s[13].ToString();
            b51.Text = s[12].ToString();
            b52.Text = s[11].ToString();
            b53.Text = s[10].ToString();
            b54.Text = s[9].ToString();
            b55.Text = s[8].ToString();
            b56.Text = s[7].ToString();
            b57.Text = s[6].ToString();
            b58.Text = s[5].ToString();
            b59.Text = s[4].ToString();
            b60.Text = s[3].ToString();
            b61.Text = s[2].ToString();
            b62.Text = s[1].ToString();
            b63.Text = s[0].ToString();

            // Lower 16 bits
            w00.Text = s[63].ToString();
            w01.Text = s[62].ToString();
            w02.Text = s[61].ToString();
            w03.Text = s[60].ToString();
            w04.Text = s[59].ToString();
            w05.Text = s[58].ToString();
            w06.Text = s[57].ToString();
            w07.Text = s[56].ToString();
            w08.Text = s[55].ToString();
            w09.Text = s[54].ToString();
            w10.Text = s[53].ToString();
            w11.Text = s[52].ToString();
            w12.Text = s[51].ToString();
            w13.Text = s[50].ToString();
            w14.Text = s[49].ToString();
            w15.Text = s[48].ToString();
        }

        private void Bit_Tap(object sender, GestureEventArgs e)
        {
            // Play sound //
            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlayStandard();
            }

            (sender as TextBlock).Text = ((sender as TextBlock).Text == "0") ? "1" : "0";

            // binDisplay still holds the value from before the tap, since only the tapped
            // TextBlock has changed.
            string s = binDisplay.Text.Replace(" ", "");

            int length = s.Length;

            for (int i = 0; i < (64 - length); i++)
            {
                s = "0" + s;
            }

            // The bit index comes from the control name after its first letter. For example, "b05"
            // gives 5, which is string position 58 counted from the most significant end.
            string st = ((sender as TextBlock).Name).ToString().Substring(1);

            int pos = 63 - Convert.ToInt32(st);

            // Swaps in the toggled character at that position. The result is parsed at the current
            // word width. If the toggled bit lies outside the word, the parse throws, the
            // exception is swallowed, and state.Number keeps its old value.
            string l = s.Substring(0, pos) + (sender as TextBlock).Text + s.Substring(pos + 1);

            // While a closing bracket result is shown, the number is not replaced. Only the tapped
            // TextBlock changes until the next SetDisplay.
            if (state.BracketJustPressed == false)
            {
                if (state.EqualsJustPressed == true)
                {
                    // A bit edit after equals starts a new history line.
                    ResetHistory();
                }

                try
                {
                    switch (state.WordLength)
                    {
                        case 64:
                            state.Number = Convert.ToUInt64(l, 2);
                            break;
                        case 32:
                            state.Number = Convert.ToUInt32(l, 2);
                            break;
                        case 16:
                            state.Number = Convert.ToUInt16(l, 2);
                            break;
                        case 8:
                            state.Number = Convert.ToByte(l, 2);
                            break;
                    }
                }
                catch { }

                SetDisplay();

                state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

                state.PostFunction = "";
                // NewNumber is cleared, so the next digit appends to the edited value.
                state.NewNumber = false;
                state.EqualsJustPressed = false;
                state.OperationJustPressed = false;
            }
        }

        // ==? Memory functions ?== //

        // Memory function on tap //

        private void MemoryFunction_Click(object sender, RoutedEventArgs e)
        {
            // Play sound //
            if (genSettings.SoundEffects == true)
            {
                SoundEffects.PlaySpacebar();
            }

            ImplementMemoryFunction(((Button)sender).Content.ToString());
        }

        // Implement memory function on tap //

        private void ImplementMemoryFunction(string function)
        {
            // A memory function after equals starts a new history line.
            if (state.EqualsJustPressed == true)
            {
                ResetHistory();
            }

            if (state.BracketJustPressed == false)
            {
                // The value list is rebuilt only after memory or selection changes, so repeated
                // "mode" presses keep their place.
                if (memoryChanged)
                {
                    memoryList.Clear();

                    // With nothing selected, the memory functions use every stored value.
                    // Otherwise they use only the selected ones.
                    if (memoryMultiselectList.SelectedItems.Count == 0)
                    {
                        for (int i = 0; i < memoryViewModel.Count; i++)
                        {
                            memoryList.Add(memoryViewModel[i].Value);
                        }
                    }
                    else
                    {
                        IList lbItems = memoryMultiselectList.SelectedItems;

                        for (int i = 0; i < lbItems.Count; ++i)
                        {
                            memoryList.Add((lbItems[i] as UIntMemory).Value);
                        }
                    }
                    // The mode cycle starts again at the first mode for the new list.
                    modalIndex = 0;
                }

                if (function == "mode")
                {
                    // Repeated "mode" presses cycle through all modes in turn and wrap back to the
                    // first.
                    List<ulong> modeList = Methods.Mode<ulong>(memoryList);

                    // The mode at modalIndex is shown.
                    state.Number = modeList[modalIndex];

                    // modalIndex wraps to 0 after the last mode.
                    modalIndex = (modalIndex == modeList.Count - 1) ? 0 : modalIndex + 1;
                }
                else
                {
                    // UIntFunctions.MemoryFunction computes the named function over the value
                    // list.
                    state.Number = UIntFunctions.MemoryFunction(function, memoryList);
                }

                // Memory results are cut to the current word length before they are shown.
                state.Number = UIntMath.CheckWordSize(state.Number, state.WordLength);

                // The history shows the function name rather than the value.
                state.UpdateHistory = function;

                SetDisplay();

                state.PostFunction = "";
                state.NewNumber = true;
                state.OperationJustPressed = false;
                state.BracketJustPressed = false;
            }

            // EqualsJustPressed is cleared and the list is marked current, even when a bracket
            // result blocked the function.
            state.EqualsJustPressed = false;

            memoryChanged = false;
        }

        // Insert memory's number //

        private void InsertMemory_Tap(object sender, GestureEventArgs e)
        {
            if (memoryMultiselectList.IsSelectionEnabled == false)
            {
                if (state.BracketJustPressed == false)
                {
                    state.NewNumber = true;

                    if (state.EqualsJustPressed == true)
                    {
                        ResetHistory();
                    }

                    // Tapping a memory value inserts it as a new number, except during
                    // multiselect, where the tap selects instead.
                    UIntMemory m = (sender as FrameworkElement).DataContext as UIntMemory;
                    // The tapped element's DataContext is the memory item it shows.
                    state.Number = m.Value;
                    state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
                    SetDisplay();

                    state.EqualsJustPressed = false;
                    state.OperationJustPressed = false;
                    state.BracketJustPressed = false;
                    state.PreFunction = "";
                    state.PostFunction = "";
                }

                // The keypad is reset after the tap, even when a bracket result blocked the
                // insert.
                ResetKeypad();
            }
        }

        // ==? Memory Context Menu ?== //

        private void Memory_Hold(object sender, GestureEventArgs e)
        {
            // Marks a context menu as open for OnBackKeyPress.
            contextMenuOpen = true;

            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                // Every item and its buttons are dimmed, and the held text is then brought back to
                // full opacity.
                memoryViewModel[i].Opacity = 0.5;
                memoryViewModel[i].ButtonOpacity = 0.5;
            }

            (sender as TextBlock).Opacity = 1;

            // The bar is hidden while the menu is open, and MemoryMenu_Closed shows it again.
            mainPage.ApplicationBar.IsVisible = false;

            display.Opacity = 0.5;
            history.Opacity = 0.5;
            topButtons.Opacity = 0.5;
            memoryFunctionsScrollViewer.Opacity = 0.5;
        }

        private void MemoryMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Undoes each step of Memory_Hold.
            contextMenuOpen = false;

            for (int i = 0; i < memoryViewModel.Count; i++)
            {
                memoryViewModel[i].Opacity = 1;
                memoryViewModel[i].ButtonOpacity = 1;
            }

            mainPage.ApplicationBar.IsVisible = true;

            display.Opacity = 1;
            history.Opacity = 1;
            topButtons.Opacity = 1;
            memoryFunctionsScrollViewer.Opacity = 1;
        }

        private void CopyMemory_Click(object sender, RoutedEventArgs e)
        {
            UIntMemory m = (sender as FrameworkElement).DataContext as UIntMemory;
            // The clipboard gets the grouped string, while clipboardNumber keeps the invariant
            // decimal value for paste.
            Clipboard.SetText(m.String);
            mainPage.clipboardNumber = m.Value.ToString(CultureInfo.InvariantCulture);
        }

        private void DeleteMemory_Click(object sender, RoutedEventArgs e)
        {
            UIntMemory m = (sender as FrameworkElement).DataContext as UIntMemory;
            // The item comes from the DataContext of the menu item that was clicked.
            memoryViewModel.Remove(m);

            // Clearing the last value greys out the memory functions. Sorting needs at least two
            // values.
            if (memoryViewModel.Count == 0)
            {
                // Grey out the functions //
                memoryFunctions.Opacity = 0.5;
                memoryFunctions.IsHitTestVisible = false;
                selectButton.IsEnabled = false;
                clearMemoryMenuItem.IsEnabled = false;
            }

            // Check application bar availability
            sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
            sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;

            // Marks the memory function list as out of date.
            memoryChanged = true;
        }

        // ==? Other memory options ?== //

        // Check if 'done' is pressed //
        private void Memory_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Sort buttons //

            if (memoryMultiselectList.IsSelectionEnabled)
            {
                // The delete button is added to the bar only once while selecting.
                if (mainPage.ApplicationBar.Buttons[2] != deleteButton)
                {
                    // The bar is rebuilt with delete in the third place. The test above reads
                    // Buttons[2], so the bar needs at least three buttons when selection turns on.
                    mainPage.ApplicationBar.Buttons.Clear();
                    mainPage.ApplicationBar.MenuItems.Clear();
                    mainPage.ApplicationBar.Buttons.Add(addButton);
                    mainPage.ApplicationBar.Buttons.Add(subtractButton);
                    mainPage.ApplicationBar.Buttons.Add(deleteButton);
                }

                // Delete is enabled only when items are selected.
                deleteButton.IsEnabled = (memoryMultiselectList.SelectedItems.Count == 0) ? false : true;
            }
            else
            {
                // Leaving selection rebuilds the normal memory bar with its menu items.
                mainPage.ApplicationBar.Buttons.Clear();
                mainPage.ApplicationBar.Buttons.Add(addButton);
                mainPage.ApplicationBar.Buttons.Add(subtractButton);
                mainPage.ApplicationBar.Buttons.Add(selectButton);
                mainPage.ApplicationBar.MenuItems.Add(clearMemoryMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortAscMenuItem);
                mainPage.ApplicationBar.MenuItems.Add(sortDescMenuItem);

                if (memoryViewModel.Count == 0)
                {
                    // Grey out the functions //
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
                    // Check application bar availability
                    sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                    sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
                }
            }
        }

        // Check if any items are selected //
        private void Memory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete is enabled only when something is selected.
            deleteButton.IsEnabled = (memoryMultiselectList.SelectedItems.Count == 0) ? false : true;
            // A change of selection changes the set that the memory functions use.
            memoryChanged = true;
        }

        // Cancel selection //
        private void UnSelectMemory()
        {
            // Called whenever another pad, ResetKeypad or Back leaves the memory view.
            memoryMultiselectList.IsSelectionEnabled = false;
        }

        // ==? Set display ?== //

        private void SetDisplay()
        {
            // Builds the binary text from the raw bytes. BitArray lists bits least significant
            // first, so each bit is prepended to put the most significant bit on the left. For
            // example, 5 gives "101" once the leading zeros are stripped.
            byte[] bytes = BitConverter.GetBytes(state.Number);

            // A BitArray over the eight bytes gives all 64 bits of the number.
            BitArray bits = new BitArray(bytes);
            string binaryString = "";

            for (int i = 0; i < bits.Length; i++)
            {
                binaryString = ((bits[i]) ? "1" : "0") + binaryString;
            }

            // Leading zeros are stripped so the binary text is as short as the value.
            while (binaryString.StartsWith("0"))
            {
                binaryString = binaryString.Remove(0, 1);
            }

            if (binaryString == "")
            {
                // A zero value leaves an empty string, which is shown as "0".
                binaryString = "0";
            }

            // The bit pattern is read back as a signed 64-bit value. Above long.MaxValue,
            // signedBits turns negative, and Convert.ToString(signedBits, 16 or 8) then prints the
            // two's complement form, which has the same digits as the unsigned value. For example,
            // ulong.MaxValue prints as "ffffffffffffffff".
            long signedBits = Convert.ToInt64(binaryString, 2);

            // The decimal display comes straight from the unsigned number, grouped for the current
            // culture.
            display.Text = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

            // The narrower cases convert signedBits to the word type. They rely on state.Number
            // already fitting the current word length, since a wider value cannot be converted.
            switch (state.WordLength)
            {
                case 64:
                    // At 64 bits the hex and octal text comes from signedBits, and the binary text
                    // is the string built above.
                    hexDisplay.Text = SetDigitGrouping(Convert.ToString(signedBits, 16), "HEX");
                    octDisplay.Text = SetDigitGrouping(Convert.ToString(signedBits, 8), "OCT");
                    binDisplay.Text = SetDigitGrouping(binaryString, "BIN");
                    break;
                case 32:
                    hexDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToUInt32(signedBits), 16), "HEX");
                    octDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToUInt32(signedBits), 8), "OCT");
                    binDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToUInt32(signedBits), 2), "BIN");
                    break;
                case 16:
                    hexDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToUInt16(signedBits), 16), "HEX");
                    octDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToUInt16(signedBits), 8), "OCT");
                    binDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToUInt16(signedBits), 2), "BIN");
                    break;
                case 8:
                    byte[] bytes2 = BitConverter.GetBytes(signedBits);

                    BitArray bits2 = new BitArray(bytes2);
                    string binaryString2 = "";

                    for (int i = 0; i < bits2.Length; i++)
                    {
                        binaryString2 = ((bits2[i]) ? "1" : "0") + binaryString2;
                    }

                    // Keeps only the lowest 8 of the 64 bit characters, the byte that an 8-bit
                    // word shows. For example, 0x1FF gives "11111111".
                    binaryString2 = binaryString2.Substring(56);

                    while (binaryString2.StartsWith("0"))
                    {
                        binaryString2 = binaryString2.Remove(0, 1);
                    }

                    if (binaryString2 == "")
                    {
                        binaryString2 = "0";
                    }

                    // The lowest byte is parsed back so hex and octal are printed from it.
                    byte byteNumber = Convert.ToByte(binaryString2, 2);

                    hexDisplay.Text = SetDigitGrouping(Convert.ToString(byteNumber, 16), "HEX");
                    octDisplay.Text = SetDigitGrouping(Convert.ToString(byteNumber, 8), "OCT");
                    binDisplay.Text = SetDigitGrouping(binaryString2, "BIN");
                    break;
            }

            // Bytes above the word length are zeroed so the ASCII view only shows characters from
            // the active word.
            byte[] b = BitConverter.GetBytes(state.Number);

            if (state.WordLength < 64)
            {
                b[7] = 0;
                b[6] = 0;
                b[5] = 0;
                b[4] = 0;
            }

            if (state.WordLength < 32)
            {
                b[3] = 0;
                b[2] = 0;
            }

            if (state.WordLength < 16)
            {
                b[1] = 0;
            }

            string t = "";

            // Walks from the most significant byte down so the text reads in the same order as the
            // hex display. Bytes below 32 and byte 127 are left out because they have no printable
            // character.
            for (int i = b.Length - 1; i >= 0; i--)
            {
                if (b[i] > 31 && b[i] != 127)
                {
                    // ASCII.List is indexed by byte value, and only printable bytes reach this
                    // lookup.
                    t += CalculatorLibrary.ASCII.List[b[i]].Character;
                }
            }

            // Setting the text raises TextChanged, and ASCII_TextChanged acts on it only while the
            // box has focus.
            asciiTextBox.Text = t;
            // Puts the caret at the end so typing in the ASCII box keeps appending characters.
            asciiTextBox.SelectionStart = asciiTextBox.Text.Length;

            // SetBits reads binDisplay.Text, so it must run after the binary text above has been
            // set.
            SetBits();

            // Methods.SetFontSize picks each display's font size from its text, a base size of 48
            // and the display width.
            display.FontSize = Methods.SetFontSize(display.Text, 48, display.Width);
            hexDisplay.FontSize = Methods.SetFontSize(hexDisplay.Text, 48, hexDisplay.Width);
            octDisplay.FontSize = Methods.SetFontSize(octDisplay.Text, 48, octDisplay.Width);
            binDisplay.FontSize = Methods.SetFontSize(binDisplay.Text, 48, binDisplay.Width);
        }



        private string SetDigitGrouping(string numString, string numberBase)
        {
            // Returns the text unchanged when digit grouping is off.
            if (digGroup)
            {
                // length counts down from the right to each insertion point.
                int length = numString.Length;

                switch (numberBase)
                {
                    case ("DEC"):
                        CultureInfo culture = CultureInfo.CurrentCulture;

                        int i = 0;

                        // The separator is inserted from the right, one culture group size at a
                        // time. When the size list runs out, the last size repeats. For example,
                        // with sizes {3} and ",", "1234567" becomes "1,234,567".
                        length -= culture.NumberFormat.NumberGroupSizes[i];

                        int c;

                        // c keeps a separator from being placed right after a leading minus sign.
                        if (numString.StartsWith("-"))
                        {
                            // c is 1 for a leading minus sign, so no separator goes between the
                            // sign and the first digit.
                            c = 1;
                        }
                        else
                        {
                            c = 0;
                        }

                        while (length > c)
                        {
                            numString = numString.Insert(length, culture.NumberFormat.NumberGroupSeparator);

                            // The group size index stops at the last entry, which then repeats.
                            // With sizes {3, 2}, "12345678" becomes "1,23,45,678".
                            if (culture.NumberFormat.NumberGroupSizes.Length > i + 1)
                            {
                                i++;
                            }

                            length -= culture.NumberFormat.NumberGroupSizes[i];
                        }
                        break;
                    case ("HEX"):
                        // Hex groups two digits from the right. For example, "12345" becomes "1 23
                        // 45". Octal uses groups of three and binary groups of four, e.g. "101101"
                        // becomes "10 1101".
                        length -= 2;

                        int t;

                        if (numString.StartsWith("-"))
                        {
                            t = 1;
                        }
                        else
                        {
                            t = 0;
                        }

                        for (int j = t; j < length; length -= 2)
                        {
                            numString = numString.Insert(length, " ");
                        }
                        break;
                    case ("OCT"):
                        // Octal groups three digits from the right, so "1234567" becomes "1 234
                        // 567".
                        length -= 3;

                        int m;

                        if (numString.StartsWith("-"))
                        {
                            m = 1;
                        }
                        else
                        {
                            m = 0;
                        }

                        for (int j = m; j < length; length -= 3)
                        {
                            numString = numString.Insert(length, " ");
                        }
                        break;
                    case ("BIN"):
                        length -= 4;

                        int n;

                        if (numString.StartsWith("-"))
                        {
                            n = 1;
                        }
                        else
                        {
                            n = 0;
                        }

                        for (int j = n; j < length; length -= 4)
                        {
                            numString = numString.Insert(length, " ");
                        }
                        break;
                }
            }
            return numString;
        }

        // ==? Read settings functions ?== //

        private void CheckWordLength()
        {
            // A setting that matches none of the four names leaves newWordLength at 0, which then
            // differs from the stored length and is stored.
            int newWordLength = 0;
            switch (settings.WordSize)
            {
                case ("Qword (64 bits)"):
                    newWordLength = 64;
                    break;
                case ("Dword (32 bits)"):
                    newWordLength = 32;
                    break;
                case ("Word (16 bits)"):
                    newWordLength = 16;
                    break;
                case ("Byte (8 bits)"):
                    newWordLength = 8;
                    break;
            }

            // A change of word length clears the pending expression, undo steps and history, and
            // cuts the number and answer to fit. Old operands could exceed the new width.
            if (newWordLength != state.WordLength)
            {
                state.WordLength = newWordLength;

                // math.Reset clears the pending expression, and ClearTempState clears the undo
                // stacks.
                math.Reset();

                ClearTempState();

                state.Number = UIntMath.CheckWordSize(state.Number, state.WordLength);
                state.Answer = UIntMath.CheckWordSize(state.Answer, state.WordLength);

                state.BracketJustPressed = false;
                state.EqualsJustPressed = false;
                state.HistoryString = "";
                state.NewNumber = true;
                state.OperationChanged = false;
                state.OperationJustPressed = false;
                state.PostFunction = "";
                state.PreFunction = "";

                state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");

                // The history line is cleared and redrawn empty.
                ResetHistory();
            }
        }

        // ==? Other keypad methods ?== //

        // Update the history display //

        private void UpdateHistory()
        {
            // The history text is replaced in full and then scrolled to its end.
            history.Text = state.HistoryString;
            // The layout is updated first, so ActualWidth includes the new text before scrolling
            // to its end.
            historyScrollViewer.UpdateLayout();
            historyScrollViewer.ScrollToHorizontalOffset(history.ActualWidth);
        }

        // Reset history //

        private void ResetHistory()
        {
            // Clears the history line and redraws it.
            state.HistoryString = "";
            UpdateHistory();
        }

        // Reset keypad appearance //

        private void ResetKeypad()
        {
            // Restores the main keypad, hides the other pads, and turns off memory selection.
            UnSelectMemory();

            // The main page restores its normal bar, since the memory commands belong to the
            // memory pad.
            mainPage.ResetApplicationBar();

            shift.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
            shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));

            ascii.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
            ascii.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));

            wordType.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
            wordType.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));

            memory.Foreground = (Application.Current.Resources["PhoneContrastBackgroundBrush"]) as System.Windows.Media.Brush;
            memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 09));

            // The main keypad is the one pad left visible and tappable.
            keypad.Opacity = 1;
            functionPad.Opacity = 0;
            asciiPad.Opacity = 0;
            bitsPad.Opacity = 0;
            memoryPad.Opacity = 0;
            keypad.IsHitTestVisible = true;
            functionPad.IsHitTestVisible = false;
            asciiPad.IsHitTestVisible = false;
            bitsPad.IsHitTestVisible = false;
            memoryPad.IsHitTestVisible = false;

            // The pivot is unlocked, so swipes move between calculators again.
            mainPage.calcPivot.IsLocked = false;
        }
    }
}
