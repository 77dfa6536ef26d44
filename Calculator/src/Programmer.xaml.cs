using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Phone.Shell;
using CalculatorLibrary;
using MathLibrary;
using System.Windows.Resources;
using System.Globalization;
using System.Text;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Calculator
{
	public partial class Programmer : UserControl
	{
		App app = Application.Current as App;
		/// <summary>
		/// Host page reached through the root frame. This control reads and writes its navigation
		/// flags, clipboardNumber, application bar, pivot lock and tile collection, so the page
		/// must be the frame's content when the control is created.
		/// </summary>
		MainPage mainPage = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as MainPage;
		/// <summary>
		/// Stored settings supply the mode, operator precedence, digit grouping and word size text;
		/// ToggleMode_Tap writes the chosen mode back.
		/// </summary>
		Programmer_Settings settings = new Programmer_Settings();
		General_Settings genSettings = new General_Settings();
		/// <summary>
		/// One of "HEX", "DEC", "OCT" or "BIN". It selects which display is read back and which
		/// base is used when digits are edited or appended.
		/// </summary>
		string mode;
		/// <summary>
		/// Passed to EvaluateExpression and CompareOperators. When an operator is replaced, it also
		/// decides whether the earlier part of the history gets wrapped in brackets.
		/// </summary>
		bool opPrec;
		/// <summary>
		/// When false, SetDigitGrouping returns its input untouched, so every display and memory
		/// string is shown ungrouped.
		/// </summary>
		bool digGroup;
		/// <summary>
		/// Set by Function_Hold and cleared by the next function tap or by Back. While it is set, a
		/// function tap swaps captions with holdFunctionButton instead of running the function.
		/// </summary>
		bool functionJustHeld = false;
		/// <summary>
		/// True while a hold context menu is open. OnBackKeyPress leaves the clear panel, memory
		/// selection and secondary pads alone while it is set.
		/// </summary>
		bool contextMenuOpen = false;
		/// <summary>
		/// Position in the list returned for the memory "mode" function, so repeated presses step
		/// through tied modes; it goes back to 0 whenever memoryList is rebuilt.
		/// </summary>
		int modalIndex;
		/// <summary>
		/// Application bar controls are built once in the constructor and swapped in and out of
		/// mainPage's bar by the memory handlers. Tests such as Buttons[2] != deleteButton depend
		/// on these staying the same instances.
		/// </summary>
		ApplicationBarIconButton deleteButton = new ApplicationBarIconButton();
		ApplicationBarIconButton selectButton = new ApplicationBarIconButton();
		ApplicationBarIconButton addButton = new ApplicationBarIconButton();
		ApplicationBarIconButton subtractButton = new ApplicationBarIconButton();
		ApplicationBarMenuItem clearMemoryMenuItem = new ApplicationBarMenuItem();
		ApplicationBarMenuItem sortAscMenuItem = new ApplicationBarMenuItem();
		ApplicationBarMenuItem sortDescMenuItem = new ApplicationBarMenuItem();
		/// <summary>
		/// Starts true so the first memory function builds memoryList. Every add, subtract, delete,
		/// clear or selection change sets it again.
		/// </summary>
		bool memoryChanged = true;
		/// <summary>
		/// True while the ASCII text box has focus; ASCII_TextChanged parses text only then.
		/// </summary>
		bool asciiFocus = false;
		Random rand = new Random();
		/// <summary>
		/// Pending expression held as parallel lists Operand, Operation, Function and Bracket. Slot
		/// 0 holds an empty Operation until the first operator arrives, and each operator added
		/// here also adds a Bracket counter for the operand that follows.
		/// </summary>
		IntMath math = new IntMath();
		/// <summary>
		/// Arguments follow the order used in UpdateTempState: number 0, answer 0, empty history,
		/// entry text "0", empty postfix and prefix, NewNumber true, and the bracket, equals,
		/// operation-pressed and operation-changed flags false.
		/// </summary>
		ProgrammerState state = new ProgrammerState(0, 0, "", "0", "", "", true, false, false, false, false);
		/// <summary>
		/// Undo stacks kept in step with mathCollection: entry j of each belongs to the same
		/// snapshot, and both are pushed, popped and cleared together.
		/// </summary>
		Collection<ProgrammerState> stateCollection = new Collection<ProgrammerState>();
		Collection<IntMath> mathCollection = new Collection<IntMath>();
		/// <summary>
		/// Results list, newest first. Equals_Click trims it to 50 entries, and UpdateTiles shows
		/// up to five of them on the tile.
		/// </summary>
		ObservableCollection<Long_History> historyList = new ObservableCollection<Long_History>();
		/// <summary>
		/// Function pad layout: functionsViewModelA is the single top row, functionsViewModelB
		/// holds two rows and functionsViewModel holds six. ReadFunctionLayout binds each button to
		/// one item by fixed index.
		/// </summary>
		ObservableCollection<FunctionViewModelItem> functionsViewModelA = new ObservableCollection<FunctionViewModelItem>();
		ObservableCollection<FunctionViewModel> functionsViewModelB = new ObservableCollection<FunctionViewModel>();
		ObservableCollection<FunctionViewModel> functionsViewModel = new ObservableCollection<FunctionViewModel>();
		/// <summary>
		/// Memory entries bound to memoryMultiselectList. memoryList below is the list of plain
		/// values that the memory functions actually compute on.
		/// </summary>
		SmartCollection<IntMemory> memoryViewModel = new SmartCollection<IntMemory>();
		List<long> memoryList = new List<long>();
		/// <summary>
		/// One view model per ASCII table row; the constructor creates 32 rows and ASCII_Checked
		/// relies on that count.
		/// </summary>
		Collection<ASCIIViewModel> asciiViewModel = new Collection<ASCIIViewModel>();
		SolidColorBrush buttonsColorBrush = new SolidColorBrush(Color.FromArgb(255, 187, 187, 187));
		/// <summary>
		/// The function button most recently held. A later function tap swaps its caption and font
		/// size with the tapped button.
		/// </summary>
		Button holdFunctionButton = new Button();
		/// <summary>
		/// Set false before this control's own SetDisplay rewrites asciiTextBox. The TextChanged
		/// raised by that rewrite then only sets it back to true and is not parsed again.
		/// </summary>
		bool asciiTextJustChanged = true;

		/////////////////////////////////
		///////// Constructor ///////////
		/////////////////////////////////

		#region Programmer Constructor

		public Programmer()
		{
			InitializeComponent();

			// Cached copies of the settings. LayoutRoot_Loaded refreshes opPrec and digGroup after
			// a visit to the settings page; mode changes only through ToggleMode_Tap.
			mode = settings.Mode;
			opPrec = settings.OpPrec;
			digGroup = settings.DigGroup;

			// Stored state is read before CheckWordLength so the saved word length can be compared
			// with the setting. When they differ, the math and undo stacks just read are reset
			// again.
			ReadHistory();
			ReadState();
			ReadMath();
			ReadTempState();
			ReadMemory();
			ReadFunctionLayout();
			// Runs after all reads. A word size changed elsewhere then refits the number and
			// answer and drops the loaded expression and undo history.
			CheckWordLength();
			// Display colours and the digit grid must match mode before SetDisplay draws the
			// values.
			SetMode();
			SetRegister();

			// Bound only after ReadMemory, because a successful read replaces the memoryViewModel
			// object and an earlier binding would point at the discarded empty one.
			memoryMultiselectList.ItemsSource = memoryViewModel;
			// With no memory entries, the memory function panel is dimmed and made untouchable,
			// and selecting, clearing and sorting are switched off.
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

			SetDisplay();

			// Stored entries may have been saved under another word size or grouping setting. Each
			// one is passed through CheckWordSize for the current width and its text is rebuilt.
			for (int i = 0; i < memoryViewModel.Count; i++)
			{
				memoryViewModel[i].Value = IntMath.CheckWordSize(memoryViewModel[i].Value, state.WordLength);
				memoryViewModel[i].String = SetDigitGrouping(memoryViewModel[i].Value.ToString("F0", CultureInfo.InvariantCulture), "DEC");
			}
			// long.Parse with only a culture uses the integer number style, which accepts no group
			// separators. So only an ungrouped number string is rebuilt with current grouping;
			// grouped text or a function label such as a memory function name throws and is left
			// as it was.
			try
			{
				long.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
				state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
			}
			catch { }

			// Creates 32 ASCII rows, and CreateCollection fills row x. ASCII_Checked later
			// switches the same rows between standard and extended sets.
			for (int x = 0; x < 32; x++)
			{
				asciiViewModel.Add(new ASCIIViewModel());
				asciiViewModel[x].CreateCollection(x);
			}
			asciiListBox.ItemsSource = asciiViewModel;

			// App bar buttons and menu items get icons, localized text and handlers here.
			// Memory_Click and the selection handlers decide when they appear on the page's bar.
			deleteButton.IconUri = new Uri("/Images/ApplicationBar.Delete.png", UriKind.Relative);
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
			// Both sort items share one handler, which tells them apart by comparing the sender
			// with sortDescMenuItem.
			sortAscMenuItem.Click += new EventHandler(SortMenuItem_Click);

			sortDescMenuItem.Text = TranslationLibrary.AppResources.AppBarMemSortDesc;
			sortDescMenuItem.Click += new EventHandler(SortMenuItem_Click);

			// Starts with an empty menu; Memory_Click adds the memory menu items when the memory
			// pad opens.
			mainPage.ApplicationBar.MenuItems.Clear();
		}
		#endregion

		#region Programmer Memory Events

		private void ScrollMemoryToStart()
		{
			// Finds the ScrollViewer inside the list template so the list can be scrolled by
			// offset.
			ScrollViewer scrollV = Methods.FindScrollViewer(memoryMultiselectList);
			scrollV.ScrollToVerticalOffset(0);
		}
		private void ScrollMemoryToEnd()
		{
			// Forces a layout pass first so a just-added entry counts in ScrollableHeight and the
			// scroll reaches it.
			memoryMultiselectList.UpdateLayout();
			ScrollViewer scrollV = Methods.FindScrollViewer(memoryMultiselectList);
			scrollV.ScrollToVerticalOffset(scrollV.ScrollableHeight);
		}

		#endregion

		/////////////////////////////////////////
		///////////// ASCII Events //////////////
		/////////////////////////////////////////

		#region ASCII Events
		private void ASCII_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Only edits made while the box has focus are parsed, so SetDisplay writing the box
			// while it is unfocused changes nothing else.
			if (asciiFocus && asciiTextJustChanged)
			{
				asciiTextJustChanged = false;
				// Read ascii string, convert into numbers, and return as hex
				string asciiString = asciiTextBox.Text;
				string asciiNumbers = "";
				// Each typed character is looked up in ASCII.List and its Byte is appended as hex
				// with no padding, so a byte below 16 adds one digit. Characters not in the list
				// are skipped.
				foreach (char charText in asciiString)
				{
					for (int i = 0; i < ASCII.List.Count; i++)
					{
						if (ASCII.List[i].Character == charText.ToString())
						{
							asciiNumbers += Convert.ToString(ASCII.List[i].Byte, 16);
							break;
						}
					}
				}
				// With nothing recognised the entry becomes 0 and NewNumber is set, so the next
				// digit starts a fresh number rather than appending.
				if (asciiNumbers == "")
				{
					asciiNumbers = "0";
					state.NewNumber = true;
				}
				else
				{
					state.NewNumber = false;
				}
				// Right after a closing bracket the entry holds the bracket's result, so typed
				// text does not overwrite it.
				if (!state.BracketJustPressed)
				{
					try
					{
						// The hex text is parsed at the word's width, so digits that fill the word
						// come out as two's complement. For example, "ff" at 8 bits gives -1. Too
						// many digits throw OverflowException, which is swallowed, leaving
						// state.Number as it was.
						switch (state.WordLength)
						{
							case 64:
								state.Number = Convert.ToInt64(asciiNumbers, 16);
								break;
							case 32:
								state.Number = (long)Convert.ToInt32(asciiNumbers, 16);
								break;
							case 16:
								state.Number = (long)Convert.ToInt16(asciiNumbers, 16);
								break;
							case 8:
								state.Number = (long)Convert.ToSByte(asciiNumbers, 16);
								break;
						}
					}
					catch { }
					// Redraws every display from the new number; this also rewrites asciiTextBox,
					// which raises the TextChanged that the flag above skips.
					SetDisplay();
					state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
					state.PostFunction = "";
					state.EqualsJustPressed = false;
					state.OperationJustPressed = false;
				}
			}
			else if (asciiFocus && !asciiTextJustChanged)
			{
				asciiTextJustChanged = true;
			}
		}
		private void ASCII_GotFocus(object sender, RoutedEventArgs e)
		{
			asciiFocus = true;
			// The system tray is hidden while the ASCII box has focus and shown again when focus
			// leaves.
			SystemTray.IsVisible = false;
		}
		private void ASCII_LostFocus(object sender, RoutedEventArgs e)
		{
			asciiFocus = false;
			SystemTray.IsVisible = true;
		}

		#endregion


		#region LayoutRoot Events
		private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
		{
			// Coming back from the settings page: precedence, grouping and word size may have
			// changed, so they are re-read and the register pad is rebuilt to match.
			if (mainPage.navigatedToSettings)
			{
				opPrec = settings.OpPrec;
				digGroup = settings.DigGroup;
				CheckWordLength();
				SetRegister();
				// Make Function pad regenerate preferences 
				if (!FileMethods.FileExists("Programmer/FunctionsA.xml"))
				{
					functionsViewModel.Clear();
					functionsViewModelA.Clear();
					functionsViewModelB.Clear();
					ReadFunctionLayout();
				}
				// Convert Displays
				SetDisplay();
				// Convert memory values
				for (int i = 0; i < memoryViewModel.Count; i++)
				{
					memoryViewModel[i].Value = IntMath.CheckWordSize(memoryViewModel[i].Value, state.WordLength);
					memoryViewModel[i].String = SetDigitGrouping(memoryViewModel[i].Value.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				}
			}

			// Coming back from the recent page: state and history are read from storage again.
			// LayoutRoot_Unloaded skips saving them in this case, so the stored copies were not
			// overwritten by this control.
			if (mainPage.navigatedToRecent)
			{
				ReadState();
				ReadHistory();
				UpdateTiles();
				SetDisplay();
			}

			if (mainPage.navigatedToSettings || mainPage.navigatedToRecent)
			{
				// Same regrouping rule as in the constructor: only an ungrouped number string is
				// rebuilt.
				try
				{
					long.Parse(state.UpdateHistory, CultureInfo.CurrentCulture);
					state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				}
				catch { }

				// Flags are cleared so the reload work runs once per return.
				LayoutRoot.Opacity = 1;
				mainPage.navigatedToSettings = false;
				mainPage.navigatedToRecent = false;
			}

			// The bar is shown only when the first pivot item is selected.
			if (mainPage.calcPivot.SelectedIndex == 0)
			{
				mainPage.ApplicationBar.IsVisible = true;
			}

			// Subscribed on every load and removed on unload. Removing through a new delegate
			// works because delegates with the same target and method compare equal.
			mainPage.BackKeyPress += new EventHandler<CancelEventArgs>(OnBackKeyPress);
		}

		private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
		{
			// When leaving for the recent page, history and state are not saved, so whatever that
			// page stores is read back on return.
			if (!mainPage.navigatedToRecent)
			{
				SaveHistory();
				SaveState();
			}
			SaveMath();
			SaveTempState();
			SaveMemory();
			SaveFunctionLayout();
			mainPage.BackKeyPress -= new EventHandler<CancelEventArgs>(OnBackKeyPress);
		}
		/// <summary>
		/// Back handling in priority order: end a function hold, close the clear panel, leave
		/// memory selection, then return from a secondary pad. Each handled case sets e.Cancel so
		/// the page does not navigate back.
		/// </summary>
		private void OnBackKeyPress(object sender, CancelEventArgs e)
		{
			if (functionJustHeld)
			{
				holdFunctionButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
				holdFunctionButton.Background = buttonsColorBrush;
				functionJustHeld = false;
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
				// The pivot is unlocked only if the numeric keypad is showing; a secondary pad
				// keeps it locked.
				if (keypad.Opacity != 0)
				{
					mainPage.calcPivot.IsLocked = false;
				}
				e.Cancel = true;
			}
			else if (clearButtons.Opacity == 1 && !contextMenuOpen)
			{
				ResetClear();
				e.Cancel = true;
			}
			else if (memoryMultiselectList.IsSelectionEnabled && !contextMenuOpen)
			{
				UnSelectMemory();
				// The normal memory bar is rebuilt: add, subtract and select.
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
					// Sorting needs at least two entries; a single entry enables select and clear
					// only.
					sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
					sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
				}
				e.Cancel = true;
			}
			else if (keypad.Opacity == 0 && !contextMenuOpen)
			{
				ResetKeypad();
				e.Cancel = true;
			}
		}
		private void MessageBoxClosed(IAsyncResult ar)
		{
			// Completes the asynchronous Guide message box whose callback this is.
			Guide.EndShowMessageBox(ar);
		}
		private void DeleteButton_Click(object sender, EventArgs e)
		{
			// Selected items are copied to a separate list first, because removing entries from
			// memoryViewModel while walking the live SelectedItems could change that list
			// mid-loop.
			IList itemsSelected = memoryMultiselectList.SelectedItems;
			List<IntMemory> deleteList = new List<IntMemory>();
			for (int x = 0; x < itemsSelected.Count; x++)
			{
				deleteList.Add(itemsSelected[x] as IntMemory);
			}
			foreach (IntMemory memory in deleteList)
			{
				memoryViewModel.Remove(memory);
			}
			// Marks memoryList as stale so the next memory function rebuilds it.
			memoryChanged = true;
		}
		private void SelectButton_Click(object sender, EventArgs e)
		{
			memoryMultiselectList.IsSelectionEnabled = true;
		}
		private void AddButton_Click(object sender, EventArgs e)
		{
			// With a selection, the current number is added to each selected entry, the sum goes
			// through CheckWordSize for the current width, and the text is regrouped. For example,
			// entry 100 plus 50 gives 150 before the width check. Without a selection, the number
			// becomes a new entry at the end.
			if (memoryMultiselectList.SelectedItems.Count > 0)
			{
				IList selectedItems = memoryMultiselectList.SelectedItems;
				for (int x = 0; x < selectedItems.Count; x++)
				{
					(selectedItems[x] as IntMemory).Value += state.Number;
					(selectedItems[x] as IntMemory).Value = IntMath.CheckWordSize((selectedItems[x] as IntMemory).Value, state.WordLength);
					(selectedItems[x] as IntMemory).String = SetDigitGrouping((selectedItems[x] as IntMemory).Value.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				}
			}
			else
			{
				// The new entry is passed through CheckWordSize, so it matches what the display
				// shows for this width.
				long newValue = IntMath.CheckWordSize(state.Number, state.WordLength);
				memoryViewModel.Add(new IntMemory(newValue, SetDigitGrouping(newValue.ToString("F0", CultureInfo.InvariantCulture), "DEC")));
				ScrollMemoryToEnd();
			}
			// Memory is now non-empty, so the function panel, select and clear are enabled.
			// Sorting waits for a second entry.
			memoryFunctions.Opacity = 1;
			memoryFunctions.IsHitTestVisible = true;
			selectButton.IsEnabled = true;
			clearMemoryMenuItem.IsEnabled = true;
			sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
			sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
			memoryChanged = true;
		}
		private void SubtractButton_Click(object sender, EventArgs e)
		{
			// Mirrors AddButton_Click: selected entries have the number subtracted, and with no
			// selection a new entry is stored.
			if (memoryMultiselectList.SelectedItems.Count > 0)
			{
				IList selectedItems = memoryMultiselectList.SelectedItems;
				for (int x = 0; x < selectedItems.Count; x++)
				{
					(selectedItems[x] as IntMemory).Value -= state.Number;
					(selectedItems[x] as IntMemory).Value = IntMath.CheckWordSize((selectedItems[x] as IntMemory).Value, state.WordLength);
					(selectedItems[x] as IntMemory).String = SetDigitGrouping((selectedItems[x] as IntMemory).Value.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				}
			}
			else
			{
				// A subtract with nothing selected stores the negated number, so it adds an entry
				// with the opposite sign rather than a copy.
				long newValue = IntMath.CheckWordSize(-state.Number, state.WordLength);
				memoryViewModel.Add(new IntMemory(newValue, SetDigitGrouping(newValue.ToString("F0", CultureInfo.InvariantCulture), "DEC")));
				ScrollMemoryToEnd();
			}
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
			// Removing every entry also ends selection mode and disables all memory actions, since
			// nothing is left to act on.
			memoryViewModel.Clear();
			if (mainPage.ApplicationBar.Buttons[0] == deleteButton)
			{
				mainPage.ApplicationBar.Buttons.Clear();
				mainPage.ApplicationBar.Buttons.Add(addButton);
				mainPage.ApplicationBar.Buttons.Add(subtractButton);
				mainPage.ApplicationBar.Buttons.Add(selectButton);
			}
			// Turning selection off raises IsSelectionEnabledChanged, whose handler rebuilds the
			// normal bar.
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
		private void SortMenuItem_Click(object sender, EventArgs e)
		{
			// Entries are copied into a List so List.Sort can order them by IntMemory's own
			// comparison. The descending item uses the same order reversed.
			List<IntMemory> sortedList = new List<IntMemory>();
			for (int x = 0; x < memoryViewModel.Count; x++)
			{
				sortedList.Add(memoryViewModel[x]);
			}
			sortedList.Sort();
			if ((sender as ApplicationBarMenuItem) == sortDescMenuItem)
			{
				sortedList.Reverse();
			}
			// Clear followed by AddRange replaces the contents in place, keeping the same
			// collection bound to the list. The view then scrolls back to the top.
			memoryViewModel.Clear();
			memoryViewModel.AddRange(sortedList);
			ScrollMemoryToStart();
		}

		#endregion

		////////////////////////////////
		///// Reading / Writing Data ///
		////////////////////////////////

		#region Read / Write // LoadData // SaveData

		public void SaveHistory()
		{
			// Each piece is stored under its own path; the memory list sits outside the Programmer
			// folder, unlike the rest.
			FileMethods.SaveToIsolatedStorage(historyList, "Programmer/History1.xml");
		}
		public void SaveState()
		{
			FileMethods.SaveToIsolatedStorage(state, "Programmer/State.xml");
		}
		public void SaveMath()
		{
			FileMethods.SaveToIsolatedStorage(math, "Programmer/Math.xml");
		}
		/// <summary>
		/// Both undo stacks are written together so their entries stay paired by index when read
		/// back.
		/// </summary>
		public void SaveTempState()
		{
			FileMethods.SaveToIsolatedStorage(stateCollection, "Programmer/TempState.xml");
			FileMethods.SaveToIsolatedStorage(mathCollection, "Programmer/TempMath.xml");
		}
		public void SaveMemory()
		{
			FileMethods.SaveToIsolatedStorage(memoryViewModel, "IntMemory.xml");
		}
		/// <summary>
		/// All three layout collections are saved. The settings return path in LayoutRoot_Loaded
		/// checks only FunctionsA.xml before rebuilding the layout.
		/// </summary>
		public void SaveFunctionLayout()
		{
			FileMethods.SaveToIsolatedStorage(functionsViewModelA, "Programmer/FunctionsA.xml");
			FileMethods.SaveToIsolatedStorage(functionsViewModelB, "Programmer/FunctionsB.xml");
			FileMethods.SaveToIsolatedStorage(functionsViewModel, "Programmer/Functions.xml");
		}

		///////////////////////////////////
		/////////// ReadData //////////////
		///////////////////////////////////
		private void ReadHistory()
		{
			// A failed read leaves historyList as its empty initial collection.
			try
			{
				historyList = FileMethods.ReadFromIsolatedStorage<ObservableCollection<Long_History>>("Programmer/History1.xml");
			}
			catch { }
		}
		private void ReadState()
		{
			try
			{
				// A successful read replaces state, including its stored WordLength. If the read
				// fails, the initial state is kept and its WordLength is taken from the word size
				// setting; text not in the switch leaves it unset.
				state = FileMethods.ReadFromIsolatedStorage<ProgrammerState>("Programmer/State.xml");
			}
			catch
			{
				switch (settings.WordSize)
				{
					case "Qword (64 bits)":
						state.WordLength = 64;
						break;
					case "Dword (32 bits)":
						state.WordLength = 32;
						break;
					case "Word (16 bits)":
						state.WordLength = 16;
						break;
					case "Byte (8 bits)":
						state.WordLength = 8;
						break;
				}
			}
			// Shows the restored history text in the history line.
			UpdateHistory();
		}
		private void ReadMath()
		{
			try
			{
				math = FileMethods.ReadFromIsolatedStorage<IntMath>("Programmer/Math.xml");
			}
			catch
			{
				// Default expression: one slot with operand 0, an empty operation (the marker for
				// no pending operator), an empty function and a bracket count of 0.
				math.Bracket = new List<int>() { 0 };
				math.Operand = new List<long>() { 0 };
				math.Operation = new List<string>() { "" };
				math.Function = new List<string>() { "" };
			}
		}
		private void ReadTempState()
		{
			try
			{
				// Both stacks are replaced together. If either read fails, both are reset, so the
				// two never hold different numbers of snapshots.
				stateCollection = FileMethods.ReadFromIsolatedStorage<Collection<ProgrammerState>>("Programmer/TempState.xml");
				mathCollection = FileMethods.ReadFromIsolatedStorage<Collection<IntMath>>("Programmer/TempMath.xml");
			}
			catch
			{
				stateCollection = new Collection<ProgrammerState>();
				mathCollection = new Collection<IntMath>();
			}
		}
		private void ReadMemory()
		{
			try
			{
				// A failed read keeps the empty collection created with the field.
				memoryViewModel = FileMethods.ReadFromIsolatedStorage<SmartCollection<IntMemory>>("IntMemory.xml");
			}
			catch { }
		}
		private void ReadFunctionLayout()
		{
			try
			{
				// A stored layout must hold at least four items in A, two rows in B and six rows
				// in the main set, each with four items. The bindings below index them directly,
				// outside the try.
				functionsViewModelA = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModelItem>>("Programmer/FunctionsA.xml");
				functionsViewModelB = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModel>>("Programmer/FunctionsB.xml");
				functionsViewModel = FileMethods.ReadFromIsolatedStorage<ObservableCollection<FunctionViewModel>>("Programmer/Functions.xml");
			}
			catch
			{
				// Default captions: row 0 goes to A, rows 1 and 2 to B, and rows 3 to 8 to the
				// main set. ImplementFunction switches on these exact strings, so changing a
				// caption changes which case a button runs.
				string[][] dString;
				dString = new string[][]{
					new string[]{ "÷", "×", "-", "+"},
					new string[]{ "RoL", "RoR", "And", "Or"},
					new string[]{ "±", "(", ")", "Not"},
					new string[]{ "ShL", "ShR", "Xor", "mod"},
					new string[]{ "ⁿCᵣ", "ⁿPᵣ", "n!", "%"},
					new string[]{ "x²", "xⁿ", "√", "ⁿ√"},
					new string[]{ "2ⁿ", "8ⁿ", "10ⁿ", "16ⁿ"},
					new string[]{ "log₂", "log₈", "log₁₀", "log₁₆"},
					new string[]{ "ans", "rand", "abs", "logₓ"}
				};
				// Font sizes paired with the captions above by row and column; every default
				// button uses 24.
				double[][] dSize;
				dSize = new double[][]{
					new double[]{ 24, 24, 24, 24 },
					new double[]{ 24, 24, 24, 24 },
					new double[]{ 24, 24, 24, 24 },
					new double[]{ 24, 24, 24, 24 },
					new double[]{ 24, 24, 24, 24 },
					new double[]{ 24, 24, 24, 24 },
					new double[]{ 24, 24, 24, 24 },
					new double[]{ 24, 24, 24, 24 },
					new double[]{ 24, 24, 24, 24 }
				};
				for (int x = 0; x < dString[0].Length; x++)
				{
					functionsViewModelA.Add(new FunctionViewModelItem(dString[0][x], dSize[0][x]));
				}
				// B gets two rows, taken from rows 1 and 2 of the tables (x + 1).
				for (int x = 0; x < 2; x++)
				{
					functionsViewModelB.Add(new FunctionViewModel());
					functionsViewModelB[x].Collection = new ObservableCollection<FunctionViewModelItem>();
					for (int y = 0; y < dString[1].Length; y++)
					{
						functionsViewModelB[x].Collection.Add(new FunctionViewModelItem(dString[x + 1][y], dSize[x + 1][y]));
					}
				}
				// The main set gets six rows, taken from rows 3 to 8 of the tables (x + 3).
				for (int x = 0; x < 6; x++)
				{
					functionsViewModel.Add(new FunctionViewModel());
					functionsViewModel[x].Collection = new ObservableCollection<FunctionViewModelItem>();
					for (int y = 0; y < dString[3].Length; y++)
					{
						functionsViewModel[x].Collection.Add(new FunctionViewModelItem(dString[x + 3][y], dSize[x + 3][y]));
					}
				}
			}
			// Insert Specs into buttons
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
		#endregion

		/////////////////////////////////////
		////// Mode Change and Display //////
		/////////////////////////////////////

		#region Mode_Display () Tap // Hold // Toggle

		private void ToggleMode_Tap(object sender, GestureEventArgs e)
		{
			// The tapped label's Name becomes the mode, so the four labels must be named HEX, DEC,
			// OCT and BIN to match the cases in SetMode. The choice is stored in settings.
			mode = (sender as TextBlock).Name.ToString();
			settings.Mode = mode;
			SetMode();
		}
		private void SetMode()
		{
			// Highlights the active base's label and display with the accent brush, shows only
			// that base's digit grid, and makes the other grids untouchable. A mode outside the
			// four cases changes nothing.
			switch (mode)
			{
				case "HEX":
					HEX.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
					DEC.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
					OCT.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
					BIN.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
					hexDisplay.Foreground = Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.Brush;
					display.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
					octDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
					binDisplay.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
					hexButtons.Opacity = 1;
					hexButtons.IsHitTestVisible = true;
					decButtons.Opacity = 0;
					decButtons.IsHitTestVisible = false;
					octButtons.Opacity = 0;
					octButtons.IsHitTestVisible = false;
					binButtons.Opacity = 0;
					binButtons.IsHitTestVisible = false;
					break;
				case "DEC":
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
				case "OCT":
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
				case "BIN":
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
		private void Display_Tap(object sender, RoutedEventArgs e)
		{
			// Opacity 0 means the clear panel is closed. Opening it dims only pads that are
			// visible (opacity 1), so pads at 0 stay hidden, and ResetClear's checks for "not 0"
			// later restore just the dimmed ones.
			if (clearButtons.Opacity == 0)
			{
				clearButtons.Opacity = 1;
				topButtons.Opacity = 0;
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
				clearCanvas.IsHitTestVisible = true;
				topButtons.IsHitTestVisible = false;
				// The app bar is hidden and the pivot locked while the clear panel is open;
				// ResetClear undoes both.
				mainPage.ApplicationBar.IsVisible = false;
				mainPage.calcPivot.IsLocked = true;
			}
			else
			{
				ResetClear();
			}
		}
		private void Display_Hold(object sender, GestureEventArgs e)
		{
			// Paste is offered only when the stored clipboard number fits the current word size
			// (see TestPaste). The other three labels and displays are dimmed so the held one
			// stands out while its menu is open.
			displayPaste.IsEnabled = TestPaste();
			contextMenuOpen = true;
			mainPage.ApplicationBar.IsVisible = false;
			history.Opacity = 0.5;
			HEX.Opacity = 0.5;
			OCT.Opacity = 0.5;
			BIN.Opacity = 0.5;
			hexDisplay.Opacity = 0.5;
			octDisplay.Opacity = 0.5;
			binDisplay.Opacity = 0.5;
			// Only panels at full opacity are dimmed. DisplayMenu_Closed then restores any panel
			// that is not at 0.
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
			// Same pattern as Display_Hold for the hex display: its paste item is gated by
			// TestPaste and the other bases are dimmed.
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
			// Same pattern as Display_Hold for the octal display.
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
			// Same pattern as Display_Hold for the binary display.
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
			// No paste right after a closing bracket, matching the number-entry handlers, which
			// also ignore input then.
			if (state.BracketJustPressed)
			{
				return false;
			}
			try
			{
				// The stored decimal text must parse in the word's signed range, e.g. "300" fails
				// at 8 bits because sbyte ends at 127. A word length outside the four cases skips
				// every parse and returns true.
				switch (state.WordLength)
				{
					case 64:
						long.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
						break;
					case 32:
						int.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
						break;
					case 16:
						short.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
						break;
					case 8:
						sbyte.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
						break;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		private void DisplayMenu_Closed(object sender, RoutedEventArgs e)
		{
			contextMenuOpen = false;
			history.Opacity = 1;
			DEC.Opacity = 1;
			HEX.Opacity = 1;
			OCT.Opacity = 1;
			BIN.Opacity = 1;
			display.Opacity = 1;
			hexDisplay.Opacity = 1;
			octDisplay.Opacity = 1;
			binDisplay.Opacity = 1;
			// If the clear panel is open, it goes back to full opacity and the method stops,
			// leaving the top buttons and app bar hidden as that panel requires.
			if (clearButtons.Opacity != 0)
			{
				clearButtons.Opacity = 1;
				return;
			}
			// Otherwise the bar and top buttons return, and each pad that was dimmed rather than
			// hidden goes back to full opacity.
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

		#endregion

		//////////////////////////////
		/////// Paste and Copy ///////
		//////////////////////////////

		#region Copy // Paste

		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			// The clipboard gets the text as shown, grouping included, while clipboardNumber keeps
			// the plain decimal value. Paste reads only clipboardNumber, so copying from any base
			// pastes the same number.
			Clipboard.SetText(display.Text);
			mainPage.clipboardNumber = state.Number.ToString(CultureInfo.InvariantCulture);
		}
		private void HexCopy_Click(object sender, RoutedEventArgs e)
		{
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
			try
			{
				// Parsed as a long whatever the word size; TestPaste has already hidden the paste
				// item when the value does not fit. Text that fails to parse gives 0.
				state.Number = long.Parse(mainPage.clipboardNumber, CultureInfo.InvariantCulture);
			}
			catch
			{
				state.Number = 0;
			}
			// NewNumber makes the next digit start a fresh entry instead of appending to the
			// pasted value.
			state.NewNumber = true;
			SetDisplay();
			state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
			// A paste right after equals starts a new calculation, so the finished history line is
			// cleared.
			if (state.EqualsJustPressed)
			{
				ResetHistory();
				state.EqualsJustPressed = false;
			}
			state.OperationJustPressed = false;
		}

		#endregion

		/////////////////////////////////
		/// Shift / Ascii / Register  ///
		/////////////////////////////////
		#region Shift // Ascii // Register Keypads

		private void Shift_Click(object sender, RoutedEventArgs e)
		{
			// Opens the function pad if it is hidden, otherwise returns to the keypad. Memory
			// selection is ended and the app bar reset first, the shift button gets inverted
			// colours, and the other pad buttons get their fixed colours back.
			if (functionPad.Opacity == 0)
			{
				UnSelectMemory();
				mainPage.ResetApplicationBar();
				shift.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				shift.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as System.Windows.Media.Brush;
				ascii.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				ascii.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
				wordType.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				wordType.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));
				memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));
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
				// The pivot stays locked while any secondary pad is open; ResetKeypad unlocks it.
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
				// Two slide-in animations run for the ASCII list and text grid. Each transition is
				// stopped in its own Completed handler.
				SlideTransition listMove = new SlideTransition { Mode = SlideTransitionMode.SlideLeftFadeIn };
				ITransition listTransition = listMove.GetTransition(asciiListBox);
				listTransition.Completed += delegate { listTransition.Stop(); };
				listTransition.Begin();

				SlideTransition gridMove = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
				ITransition transition = gridMove.GetTransition(asciiTextGrid);
				transition.Completed += delegate { transition.Stop(); };
				transition.Begin();

				UnSelectMemory();
				mainPage.ResetApplicationBar();
				ascii.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				ascii.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as System.Windows.Media.Brush;
				shift.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
				wordType.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				wordType.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));
				memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));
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
			// Same pattern as Ascii_Click for the bit pad, with one slide-up animation.
			if (bitsPad.Opacity == 0)
			{
				SlideTransition slideIn = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
				ITransition transition = slideIn.GetTransition(bitsPad);
				transition.Completed += delegate { transition.Stop(); };
				transition.Begin();

				UnSelectMemory();
				mainPage.ResetApplicationBar();
				wordType.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				wordType.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as System.Windows.Media.Brush;
				shift.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
				ascii.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				ascii.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
				memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));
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
				// Opening the memory pad also replaces the page's bar with add, subtract and
				// select and its menu with clear and the two sorts. Their enabled state follows
				// the number of entries.
				SlideTransition listMove = new SlideTransition { Mode = SlideTransitionMode.SlideLeftFadeIn };
				ITransition listTransition = listMove.GetTransition(memoryFunctionsScrollViewer);
				listTransition.Completed += delegate { listTransition.Stop(); };
				listTransition.Begin();

				SlideTransition collMove = new SlideTransition { Mode = SlideTransitionMode.SlideUpFadeIn };
				ITransition collTransition = collMove.GetTransition(memoryMultiselectList);
				collTransition.Completed += delegate { collTransition.Stop(); };
				collTransition.Begin();

				memory.Background = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				memory.Foreground = Application.Current.Resources["PhoneContrastForegroundBrush"] as System.Windows.Media.Brush;
				shift.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
				ascii.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
				ascii.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
				wordType.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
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
				// Forces the bar into its default mode so the memory buttons are shown in full.
				mainPage.ApplicationBar.Mode = ApplicationBarMode.Default;
				mainPage.calcPivot.IsLocked = true;
			}
			else
			{
				ResetKeypad();
			}
		}
		#endregion

		///////////////////////////////////////////////
		// Clear // Clear Error // Undo // Clear Canvas
		///////////////////////////////////////////////
		#region Clear // Clear Error // Undo // Clear Canvas

		private void Clear_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlayDelete();
			}
			// Reset everything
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
			ClearTempState();
		}
		private void ClearError_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlayDelete();
			}
			// Does nothing right after a closing bracket, since the entry then holds a computed
			// bracket value rather than typed digits.
			if (!state.BracketJustPressed)
			{
				if (state.EqualsJustPressed)
				{
					ResetHistory();
					state.EqualsJustPressed = false;
				}
				// The button named clearError zeroes the entry only and keeps the pending
				// expression.
				if ((sender as Button).Name.ToString() == "clearError")
				{
					// Reset to zero
					state.Number = 0;
					SetDisplay();
					state.UpdateHistory = "0";
					state.NewNumber = true;
					ResetClear();
				}
				else
				{
					// Digits are read back from the active base's display with grouping removed.
					// In DEC this is the culture group separator; in the other bases grouping uses
					// spaces.
					string numberString = "0";
					switch (mode)
					{
						case "HEX":
							numberString = hexDisplay.Text.Replace(" ", "");
							break;
						case "DEC":
							numberString = display.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "");
							break;
						case "OCT":
							numberString = octDisplay.Text.Replace(" ", "");
							break;
						case "BIN":
							numberString = binDisplay.Text.Replace(" ", "");
							break;
					}
					// A single character left means deleting it would empty the entry, so the
					// entry becomes 0 instead.
					if (numberString.Length == 1)
					{
						// Reset to zero
						state.Number = 0;
						SetDisplay();
						state.UpdateHistory = "0";
						state.NewNumber = true;
						ResetClear();
					}
					else
					{
						// Remove forward.
						if ((sender as Button).Name.ToString() == "clearForward")
						{
							if (numberString != "0")
							{
								numberString = numberString.Remove(0, 1);
								state.NewNumber = false;
								if (numberString.Length != 1)
								{
									if (numberString.StartsWith("0"))
									{
										// Only lowercase hex letters are searched, which matches
										// the lowercase output of Convert.ToString in SetDisplay.
										int i = numberString.IndexOfAny(new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' });
										if (i == -1)
										{
											numberString = "";
										}
										else
										{
											numberString = numberString.Remove(0, i);
										}
									}
								}
							}
						}
						// Remove backwards
						if ((sender as Button).Name.ToString() == "clearBackward")
						{
							if (numberString != "0")
							{
								// Backward delete drops the last character, e.g. "-5" becomes "-",
								// which the next check turns into 0.
								numberString = numberString.Remove(numberString.Length - 1, 1);
								state.NewNumber = false;
							}
						}
						// Set state
						if (numberString == "0" || numberString == "-" || numberString == "")
						{
							numberString = "0";
							state.NewNumber = true;
							ResetClear();
						}
						// The edited digits are parsed in the active base and width; if parsing
						// fails, state.Number keeps its old value.
						SetStateNumber(numberString);
						SetDisplay();
						state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
					}
				}
			}
		}
		private void Undo_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlayDelete();
			}
			// Pops the most recent snapshot. The state is rebuilt field by field, and WordLength
			// is not among those fields, so it is set again from the word size setting.
			if (stateCollection.Count > 0)
			{
				int j = stateCollection.Count - 1;
				state = new ProgrammerState(
					stateCollection[j].Number, stateCollection[j].Answer, stateCollection[j].HistoryString, stateCollection[j].UpdateHistory,
					stateCollection[j].PostFunction, stateCollection[j].PreFunction,
					stateCollection[j].NewNumber, stateCollection[j].BracketJustPressed, stateCollection[j].EqualsJustPressed,
					stateCollection[j].OperationJustPressed, stateCollection[j].OperationChanged);
				switch (settings.WordSize)
				{
					case "Qword (64 bits)":
						state.WordLength = 64;
						break;
					case "Dword (32 bits)":
						state.WordLength = 32;
						break;
					case "Word (16 bits)":
						state.WordLength = 16;
						break;
					case "Byte (8 bits)":
						state.WordLength = 8;
						break;
				}
				// The math lists are copied into a new IntMath from the snapshot before both
				// stacks drop their last entry together.
				math = new IntMath(
					new List<int>(mathCollection[j].Bracket),
				   new List<long>(mathCollection[j].Operand),
				   new List<string>(mathCollection[j].Operation),
					new List<string>(mathCollection[j].Function));
				stateCollection.RemoveAt(stateCollection.Count - 1);
				mathCollection.RemoveAt(mathCollection.Count - 1);
				UpdateHistory();
				SetDisplay();
			}
			else
			{
				// With nothing to undo, Undo acts like Clear and also closes the clear panel.
				math.Reset();
				state.Number = 0;
				state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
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
			// Copies each list into a new one, so later changes to math do not alter the saved
			// snapshot.
			stateCollection.Add(new ProgrammerState(state.Number, state.Answer, state.HistoryString, state.UpdateHistory, state.PostFunction, state.PreFunction, state.NewNumber, state.BracketJustPressed, state.EqualsJustPressed, state.OperationJustPressed, state.OperationChanged));
			mathCollection.Add(new IntMath(new List<int>(math.Bracket), new List<long>(math.Operand), new List<string>(math.Operation), new List<string>(math.Function)));
		}
		private void ClearTempState()
		{
			stateCollection.Clear();
			mathCollection.Clear();
		}
		private void ClearCanvas_Tap(object sender, GestureEventArgs e)
		{
			ResetClear();
		}
		private void ResetClear()
		{
			// clearButtons is set to 0 first, so the following test on it does nothing. Every pad
			// that was dimmed (neither 0 nor 1) returns to full opacity, and hidden pads stay
			// hidden.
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
			clearButtons.IsHitTestVisible = false;
			clearCanvas.IsHitTestVisible = false;
			topButtons.IsHitTestVisible = true;
			mainPage.ApplicationBar.IsVisible = true;
			// The pivot unlocks only if the numeric keypad is the visible pad.
			if (keypad.Opacity != 0)
			{
				mainPage.calcPivot.IsLocked = false;
			}
		}

		#endregion

		///////////////////////////////////////////
		////////////////// Input Pad //////////////
		///////////////////////////////////////////
		
		#region Number Click and input

		// Calls InputNumber Function
		private void Number_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlayStandard();
			}
			// The button's Content is the digit or hex letter it enters.
			InputNumber((sender as Button).Content.ToString());
		}

		// Determines and sets new state number
		private void InputNumber(string input)
		{
			// Digits are ignored right after a closing bracket, so the bracket's result cannot be
			// typed over.
			if (!state.BracketJustPressed)
			{
				string numberString = "0";
				// A new entry starts from the pressed digit unless both the current number and the
				// input are zero, which keeps "0" and leaves NewNumber set. The first digit after
				// equals also clears the old history line.
				if (state.NewNumber)
				{
					if (state.Number != 0 || input != "0")
					{
						if (state.EqualsJustPressed)
						{
							ResetHistory();
						}
						numberString = input;
						state.NewNumber = false;
					}
				}
				else
				{
					// Otherwise the digit is appended to the active display's text with grouping
					// removed. In DEC, for example, "1,234" plus "5" becomes "12345".
					switch (mode)
					{
						case "HEX":
							numberString = hexDisplay.Text.Replace(" ", "");
							break;
						case "DEC":
							numberString = display.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "");
							break;
						case "OCT":
							numberString = octDisplay.Text.Replace(" ", "");
							break;
						case "BIN":
							numberString = binDisplay.Text.Replace(" ", "");
							break;
					}
					// A lone zero is dropped before appending so it is replaced rather than kept
					// as a leading zero: "0" plus "7" gives "7", and "-0" plus "7" gives "-7".
					if (numberString == "0" || numberString == "-0")
					{
						numberString = numberString.Remove(numberString.Length - 1);
					}
					numberString += input;
				}
				// Parsing, redraw and resetting the entry text and flags follow every accepted
				// digit.
				SetStateNumber(numberString);
				SetDisplay();
				state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				state.PostFunction = "";
				state.EqualsJustPressed = false;
				state.OperationJustPressed = false;
			}
		}

		/// <summary>
		/// Parses the entry text in the active base at the word's width. Hex, octal and binary go
		/// through Convert, which reads a full-width pattern as two's complement ("ff" at 8 bits is
		/// -1). DEC uses Parse, which rejects out-of-range text. Any failure is swallowed and
		/// state.Number keeps its previous value, so an overflowing digit is simply not accepted.
		/// </summary>
		private void SetStateNumber(string numberString)
		{
			try
			{
				switch (mode)
				{
					case "HEX":
						switch (state.WordLength)
						{
							case 64:
								state.Number = Convert.ToInt64(numberString, 16);
								break;
							case 32:
								state.Number = Convert.ToInt32(numberString, 16);
								break;
							case 16:
								state.Number = Convert.ToInt16(numberString, 16);
								break;
							case 8:
								state.Number = Convert.ToSByte(numberString, 16);
								break;
						}
						break;
					case "DEC":
						switch (state.WordLength)
						{
							case 64:
								state.Number = long.Parse(numberString, CultureInfo.InvariantCulture);
								break;
							case 32:
								state.Number = int.Parse(numberString, CultureInfo.InvariantCulture);
								break;
							case 16:
								state.Number = short.Parse(numberString, CultureInfo.InvariantCulture);
								break;
							case 8:
								state.Number = sbyte.Parse(numberString, CultureInfo.InvariantCulture);
								break;
						}
						break;
					case "OCT":
						switch (state.WordLength)
						{
							case 64:
								state.Number = Convert.ToInt64(numberString, 8);
								break;
							case 32:
								state.Number = Convert.ToInt32(numberString, 8);
								break;
							case 16:
								state.Number = Convert.ToInt16(numberString, 8);
								break;
							case 8:
								state.Number = Convert.ToSByte(numberString, 8);
								break;
						}
						break;
					case "BIN":
						switch (state.WordLength)
						{
							case 64:
								state.Number = Convert.ToInt64(numberString, 2);
								break;
							case 32:
								state.Number = Convert.ToInt32(numberString, 2);
								break;
							case 16:
								state.Number = Convert.ToInt16(numberString, 2);
								break;
							case 8:
								state.Number = Convert.ToSByte(numberString, 2);
								break;
						}
						break;
				}
			}
			catch { }
		}
		#endregion

		///////////////////////
		////// Equals /////////
		///////////////////////
		#region Equals Click
		private void Equals_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlayReturn();
			}
			// A second equals in a row does nothing; the flag is cleared by the next input or
			// function.
			if (!state.EqualsJustPressed)
			{
				// The snapshot is taken before anything changes, so Undo returns to the expression
				// as it was just before equals.
				UpdateTempState();
				if (!state.BracketJustPressed)
				{
					// Unless a bracket just closed (its value is already written), the entry and
					// any postfix symbols are appended, with a space except after "(" or a root
					// sign.
					if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
					{
						state.HistoryString += " ";
					}
					state.HistoryString += state.UpdateHistory + state.PostFunction;
				}
				// A pending two-argument function is written as "name(a," and needs its closing
				// bracket before the result.
				if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ"
				|| math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "ShL" || math.Operation[math.Operation.Count - 1] == "ShR")
				{
					state.HistoryString += ")";
				}
				// One ")" is added for each bracket still open in math.Bracket, so the history
				// reads as a balanced expression.
				for (int x = 0; x < math.Bracket.Sum(); x++)
				{
					state.HistoryString += ")";
				}
				// With no operator pending, only the prefix functions collected in PreFunction are
				// applied to the entry, after their "(" markers are stripped.
				if (math.Operation[0] == "")
				{
					state.PreFunction = state.PreFunction.Replace("(", "");
					string preFunctionOut;
					long numberOut;
					IntMath.EvaluateFunction(state.PreFunction, state.Number, state.WordLength, out preFunctionOut, out numberOut);
					state.PreFunction = preFunctionOut;
					state.Number = numberOut;
				}
				else
				{
					// The last operand is pushed with "=" as its operation, every function loses
					// its bracket markers, and every bracket count is zeroed so nothing is left
					// pending. EvaluateExpression then leaves the result in Operand[0].
					math.Operand.Add(state.Number);
					math.Operation.Add("=");
					math.Bracket.Add(0);
					math.Function.Add(state.PreFunction);
					for (int x = 0; x < math.Function.Count; x++)
					{
						math.Function[x] = math.Function[x].Replace("(", "");
						math.Bracket[x] = 0;
					}
					math.EvaluateExpression(opPrec, state.WordLength);
					state.Number = math.Operand[0];
				}
				// The expression is cleared and the result is kept as Answer for the ans function.
				math.Reset();
				state.Answer = state.Number;
				state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				SetDisplay();

				// House Cleaning and reset
				state.HistoryString += " =";
				UpdateHistory();
				// The newest equation goes first. For example, history "12 + 3 =" with entry text
				// "15" is stored as "12 + 3 = 15". Once 51 entries exist, the one at index 50 is
				// dropped, keeping 50.
				historyList.Insert(0, new Long_History());
				historyList[0].Equation = (state.HistoryString + " " + state.UpdateHistory).Trim();
				historyList[0].Result = state.Answer;
				if (historyList.Count > 50)
				{
					historyList.RemoveAt(50);
				}
				UpdateTiles();
				// NewNumber and EqualsJustPressed make the next digit or function start a new
				// calculation and clear the history line.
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
			// The tile message holds up to the five newest equations, one per line, and is null
			// when there is no history. tileCollection[2] is the tile this view fills before
			// asking mainPage to refresh it.
			mainPage.tileCollection[2].Message = (historyList.Count > 0) ? historyList[0].Equation : null;
			if (historyList.Count > 1)
			{
				mainPage.tileCollection[2].Message += "\n" + historyList[1].Equation;
			}
			if (historyList.Count > 2)
			{
				mainPage.tileCollection[2].Message += "\n" + historyList[2].Equation;
			}
			if (historyList.Count > 3)
			{
				mainPage.tileCollection[2].Message += "\n" + historyList[3].Equation;
			}
			if (historyList.Count > 4)
			{
				mainPage.tileCollection[2].Message += "\n" + historyList[4].Equation;
			}
			mainPage.UpdateTiles("programmer", false);
		}

		#endregion

		///////////////////////////////////
		///////// Function Click //////////
		///////////////////////////////////
		#region Function Click

		private void Function_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlaySpacebar();
			}
			// Override function call if hold
			if (functionJustHeld)
			{
				// Copy button settings
				string holdContent = holdFunctionButton.Content.ToString();
				double holdSize = holdFunctionButton.FontSize;
				// Get Style values
				string senderContent = (sender as Button).Content.ToString();
				double senderSize = (sender as Button).FontSize;
				// Change hold button values
				holdFunctionButton.Content = senderContent;
				holdFunctionButton.FontSize = senderSize;
				holdFunctionButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
				holdFunctionButton.Background = buttonsColorBrush;
				// Change sender button values
				(sender as Button).Content = holdContent;
				(sender as Button).FontSize = holdSize;
				(sender as Button).Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
				(sender as Button).Background = buttonsColorBrush;
				// Switch to normal state
				functionJustHeld = false;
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
				// Unlike the Back path, this unlocks the pivot whichever pad is showing.
				mainPage.calcPivot.IsLocked = false;
			}
			else
			{
				ImplementFunction((sender as Button).Content.ToString());
			}
		}
		private void Function_Hold(object sender, GestureEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlayReturn();
			}
			// Marks the held button with inverted colours, then dims and disables everything
			// except the function buttons, so the next function tap picks the swap partner. Back
			// cancels the swap.
			holdFunctionButton = (sender as Button);
			(sender as Button).Background = Application.Current.Resources["PhoneContrastForegroundBrush"] as System.Windows.Media.Brush;
			(sender as Button).Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
			functionJustHeld = true;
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
			mainPage.calcPivot.IsLocked = true;
		}

		private void ImplementFunction(string function)
		{
			// Save program state before math
			UpdateTempState();
			// Any function after equals starts a new history line, although the result stays as
			// the entry and can be operated on.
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
				case "xⁿ":
				case "Or":
				case "Xor":
				case "And":
					// Replace operation if just pressed
					if (state.OperationJustPressed && function != math.Operation[math.Operation.Count - 1]
						&& math.Operation[math.Operation.Count - 1] != "root" && math.Operation[math.Operation.Count - 1] != "logₓ"
						&& math.Operation[math.Operation.Count - 1] != "mod" && math.Operation[math.Operation.Count - 1] != "ⁿCᵣ"
						&& math.Operation[math.Operation.Count - 1] != "ⁿPᵣ" && math.Operation[math.Operation.Count - 1] != "ShL"
						&& math.Operation[math.Operation.Count - 1] != "ShR")
					{
						// The history is cut back to just after its last space, removing the old
						// operator symbol: " 5 +" becomes " 5 " before the new symbol is appended.
						state.HistoryString = state.HistoryString.Remove(state.HistoryString.LastIndexOf(" ") + 1);
						bool priority = IntMath.CompareOperators(function, math.Operation[math.Operation.Count - 1], opPrec);
						// With precedence on, on the first change, and when CompareOperators
						// returns false for the new operator against the old one, the text before
						// the operator is wrapped in brackets so the history shows the grouping
						// that will be evaluated.
						if (opPrec && !state.OperationChanged && !priority)
						{
							state.HistoryString = state.HistoryString.TrimEnd();
							int strPos = 0;
							// With no unclosed "(", strPos stays 0 and the "(" goes in at index 1,
							// just after the space the history starts with. With an unclosed "(",
							// the loop walks back through brackets, counting depth in check, until
							// it reaches that unmatched "(", and the new "(" goes just after it.
							// For example, " (4 - 1" becomes " ((4 - 1) ".
							if (CalculatorLibrary.Methods.CountStringOccurrences(state.HistoryString, "(") > CalculatorLibrary.Methods.CountStringOccurrences(state.HistoryString, ")"))
							{
								int lastCloseBracket = 0;
								int lastOpenBracket = 0;
								string tmpStr = state.HistoryString;
								int check = 1;
								while (check > 0)
								{
									lastCloseBracket = tmpStr.LastIndexOf(")");
									lastOpenBracket = tmpStr.LastIndexOf("(");
									check = (lastCloseBracket > lastOpenBracket) ? check += 1 : check -= 1;
									strPos = (lastCloseBracket > lastOpenBracket) ? lastCloseBracket : lastOpenBracket;
									tmpStr = tmpStr.Substring(0, strPos);
								}
							}
							state.HistoryString = state.HistoryString.Insert(strPos + 1, "(");
							state.HistoryString += ") ";
						}
						// The power operator is written as "^" in the history.
						state.HistoryString += (function == "xⁿ") ? "^" : function;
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
							// OperationChanged stays true only when EvaluateExpression removed no
							// operations; if the change let operands be reduced, a later change
							// may bracket again.
							state.OperationChanged = math.Operation.Count == operations;
						}
					}
					else
					{
						// A space separates the operator from the text before it, except after
						// brackets, root signs, superscripts, "!" and "%", which sit directly
						// against their operand.
						if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith(")") && !state.HistoryString.EndsWith("√") && !state.HistoryString.EndsWith("¹") && !state.HistoryString.EndsWith("²") && !state.HistoryString.EndsWith("³") && !state.HistoryString.EndsWith("!") && !state.HistoryString.EndsWith("%"))
						{
							state.HistoryString += " ";
						}
						// After a closing bracket the bracketed value is already in the history,
						// so the entry is not written again.
						if (!state.BracketJustPressed)
						{
							state.HistoryString += state.UpdateHistory + state.PostFunction;
						}
						// A two-argument function whose second argument opened no bracket is
						// closed here, giving "name(a, b)" before the new operator.
						if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ"
						|| math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "ShL" || math.Operation[math.Operation.Count - 1] == "ShR")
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
						state.HistoryString += (function == "xⁿ") ? "^" : function;
						// For the first operator, the prefix functions are applied to the entry
						// and slot 0 takes the operand, operator and applied function text. A new
						// bracket counter is added for the operand that follows.
						if (math.Operation[0] == "")
						{
							string preFunctionOut;
							long numberOut;
							IntMath.EvaluateFunction(state.PreFunction, state.Number, state.WordLength, out preFunctionOut, out numberOut);
							state.PreFunction = preFunctionOut;
							state.Number = numberOut;
							math.Operand[0] = state.Number;
							math.Operation[0] = function;
							math.Bracket.Add(0);
							math.Function[0] = state.PreFunction;
						}
						else
						{
							// Later operators append all four parts and let EvaluateExpression
							// reduce what precedence allows. The last operand, the running result,
							// becomes the displayed number.
							math.Operand.Add(state.Number);
							math.Operation.Add(function);
							math.Bracket.Add(0);
							math.Function.Add(state.PreFunction);
							math.EvaluateExpression(opPrec, state.WordLength);
							state.Number = math.Operand[math.Operand.Count - 1];
						}
						SetDisplay();
						UpdateHistory();
						state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
						// The entry text is reset so the next digit starts a new operand, and
						// OperationJustPressed lets an immediate second operator replace this one.
						state.PostFunction = "";
						state.NewNumber = true;
						state.OperationJustPressed = true;
						state.BracketJustPressed = false;
						state.OperationChanged = false;
						state.PreFunction = "";
					}
					break;
				case "ⁿ√":
				case "logₓ":
				case "mod":
				case "ⁿCᵣ":
				case "ⁿPᵣ":
				case "ShL":
				case "ShR":
					if (function == "ⁿ√")
					{
						// The root function is stored and shown as "root" rather than its button
						// caption.
						function = "root";
					}
					// Runs unless a different operator was just pressed. Pressing the same
					// function again is allowed and nests it.
					if (!state.OperationJustPressed || function == math.Operation[math.Operation.Count - 1])
					{
						if (!state.BracketJustPressed)
						{
							if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
							{
								state.HistoryString += " ";
							}
							// When the pending operation is a two-argument function with no open
							// bracket, the new function wraps it. For example, " mod(7, " with
							// entry 3 and ShL becomes " ShL(mod(7, 3),".
							if ((math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ"
							|| math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "ShL" || math.Operation[math.Operation.Count - 1] == "ShR")
							&& math.Bracket[math.Bracket.Count - 1] == 0)
							{
								int pos = state.HistoryString.LastIndexOf(math.Operation[math.Operation.Count - 1]);
								state.HistoryString = state.HistoryString.Insert(pos, function + "(");
								state.HistoryString += state.UpdateHistory + state.PostFunction + "),";
							}
							else
							{
								// Otherwise the last prefix function group, the text after the
								// last "(" marker in PreFunction, is moved inside the new
								// function's bracket. With no prefix, "name(entry," is written.
								string preFunction = "";
								int i = state.PreFunction.LastIndexOf("(");
								if (i != -1)
								{
									preFunction = state.PreFunction.Substring(i + 1);
								}
								else
								{
									preFunction = state.PreFunction;
								}
								if (preFunction.StartsWith(" "))
								{
									preFunction = preFunction.Substring(1);
								}
								if (preFunction == "")
								{
									state.HistoryString += function + "(" + state.UpdateHistory + state.PostFunction + ",";
								}
								else
								{
									if (!preFunction.EndsWith("√"))
									{
										preFunction += " ";
									}
									// The prefix text is found from the end of the history and the
									// function name is placed in front of it, so the prefix
									// becomes part of the first argument.
									int pos = state.HistoryString.LastIndexOf(preFunction);
									state.HistoryString = state.HistoryString.Substring(0, pos) + function + "(" + preFunction + state.UpdateHistory + state.PostFunction + ",";
								}
							}
						}
						else
						{
							// After a closing bracket, the matching "(" is found by walking back
							// with a depth count; tmpStr starts just before the last ")" so that
							// bracket counts as depth 1. "name(" is inserted there and ","
							// appended after the bracketed group.
							int lastCloseBracket = state.HistoryString.LastIndexOf(")");
							int lastOpenBracket = 0;
							string tmpStr = state.HistoryString.Substring(0, lastCloseBracket);
							int strPos = 0, check = 1;
							while (check > 0)
							{
								lastCloseBracket = tmpStr.LastIndexOf(")");
								lastOpenBracket = tmpStr.LastIndexOf("(");
								check = (lastCloseBracket > lastOpenBracket) ? check += 1 : check -= 1;
								strPos = (lastCloseBracket > lastOpenBracket) ? lastCloseBracket : lastOpenBracket;
								tmpStr = tmpStr.Substring(0, strPos);
							}
							string preFunction = "";
							int i = state.PreFunction.LastIndexOf("(");
							if (i != -1)
							{
								preFunction = state.PreFunction.Substring(i + 1);
							}
							else
							{
								preFunction = state.PreFunction;
							}
							if (preFunction.StartsWith(" "))
							{
								preFunction = preFunction.Substring(1);
							}
							if (preFunction == "")
							{
								state.HistoryString = state.HistoryString.Insert(strPos, function + "(") + ",";
							}
							else
							{
								int pos = tmpStr.LastIndexOf(preFunction);
								state.HistoryString = state.HistoryString.Insert(pos, function + "(") + ",";
							}
						}

						// The operand, operator and prefix functions go into math the same way as
						// for binary operators; the function then takes its second argument as the
						// next operand.
						if (math.Operation[0] == "")
						{
							string preFunctionOut;
							long numberOut;
							IntMath.EvaluateFunction(state.PreFunction, state.Number, state.WordLength, out preFunctionOut, out numberOut);
							state.PreFunction = preFunctionOut;
							state.Number = numberOut;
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
							math.EvaluateExpression(opPrec, state.WordLength);
							state.Number = math.Operand[math.Operand.Count - 1];
						}
						SetDisplay();
						UpdateHistory();
						state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
						state.PostFunction = "";
						state.PreFunction = "";
						state.NewNumber = true;
						state.OperationJustPressed = true;
						state.BracketJustPressed = false;
					}
					break;
				case "(":
					// A "(" right after ")" is ignored. Otherwise the current operand's bracket
					// count goes up by one.
					if (!state.BracketJustPressed)
					{
						math.Bracket[math.Bracket.Count - 1]++;
						// A space goes before "(" only when no prefix function is pending or the
						// prefix ends with "ⁿ". Other prefixes such as a root sign sit directly
						// against the bracket.
						if (state.PreFunction == "" || state.PreFunction.EndsWith("ⁿ"))
						{
							if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith("√"))
							{
								state.HistoryString += " ";
							}
						}
						state.HistoryString += "(";
						UpdateHistory();
						// A "(" marker is added to PreFunction to record that the bracket opened
						// inside the prefix chain; the ")" case later removes the last such
						// marker.
						if (state.PreFunction != "")
						{
							state.PreFunction += "(";
						}
						state.OperationJustPressed = false;
					}
					break;
				case ")":
					// ")" needs at least one open bracket in math.Bracket and is refused right
					// after an operator, when no operand has been entered yet.
					if (!state.OperationJustPressed && math.Bracket.Sum() > 0)
					{
						if (!state.HistoryString.EndsWith("(") && !state.HistoryString.EndsWith(")") && !state.HistoryString.EndsWith("√") && !state.HistoryString.EndsWith("¹") && !state.HistoryString.EndsWith("²") && !state.HistoryString.EndsWith("³") && !state.HistoryString.EndsWith("!") && !state.HistoryString.EndsWith("%"))
						{
							state.HistoryString += " ";
						}
						if (!state.BracketJustPressed)
						{
							state.HistoryString += state.UpdateHistory + state.PostFunction;
						}
						// A two-argument function still open inside the bracket is closed first,
						// then the bracket itself.
						if (math.Operation[math.Operation.Count - 1] == "root" || math.Operation[math.Operation.Count - 1] == "logₓ" || math.Operation[math.Operation.Count - 1] == "mod" || math.Operation[math.Operation.Count - 1] == "ⁿCᵣ"
						|| math.Operation[math.Operation.Count - 1] == "ⁿPᵣ" || math.Operation[math.Operation.Count - 1] == "ShL" || math.Operation[math.Operation.Count - 1] == "ShR")
						{
							state.HistoryString += ")";
						}
						state.HistoryString += ")";
						// With no operator pending, the prefix functions are applied to the entry
						// and the last "(" marker is removed. Slot 0 holds the result only until
						// the pos == 0 branch below empties it again.
						if (math.Operation[0] == "")
						{
							string preFunctionOut;
							long numberOut;
							IntMath.EvaluateFunction(state.PreFunction, state.Number, state.WordLength, out preFunctionOut, out numberOut);
							state.PreFunction = preFunctionOut;
							state.Number = numberOut;
							int i = state.PreFunction.LastIndexOf("(");
							if (i != -1)
							{
								state.PreFunction = state.PreFunction.Remove(i) + state.PreFunction.Substring(i + 1);
							}
							math.Operand[0] = state.Number;
							math.Operation[0] = function;
							math.Bracket.Add(0);
							math.Function[0] = state.PreFunction;
						}
						else
						{
							// Otherwise the operand is pushed with "=" so EvaluateExpression
							// reduces the bracket's contents; the last function's "(" marker is
							// removed and the last operand, the bracket's value, becomes the
							// entry.
							math.Operand.Add(state.Number);
							math.Operation.Add("=");
							math.Bracket.Add(0);
							math.Function.Add(state.PreFunction);
							math.EvaluateExpression(opPrec, state.WordLength);
							int i = math.Function[math.Function.Count - 1].LastIndexOf("(");
							if (i != -1)
							{
								math.Function[math.Function.Count - 1] = math.Function[math.Function.Count - 1].Remove(i) + math.Function[math.Function.Count - 1].Substring(i + 1);
							}
							state.Number = math.Operand[math.Operand.Count - 1];
						}
						// The bracket's operand is popped back out of math into state: its
						// functions become PreFunction again, the bracket counter after it is
						// removed, and its own count drops by one. For slot 0 the entry is emptied
						// instead of removed, so one slot always remains.
						int pos = math.Operation.Count - 1;
						if (pos == 0)
						{
							state.PreFunction = math.Function[0];
							math.Operation[0] = "";
							math.Operand[0] = 0;
							math.Function[0] = "";
							math.Bracket.RemoveAt(1);
							math.Bracket[0] -= 1;
						}
						else
						{
							state.PreFunction = math.Function[pos];
							math.Operation.RemoveAt(pos);
							math.Operand.RemoveAt(pos);
							math.Function.RemoveAt(pos);
							math.Bracket.RemoveAt(pos + 1);
							math.Bracket[pos] -= 1;
						}
						SetDisplay();
						UpdateHistory();
						state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
						state.PostFunction = "";
						state.NewNumber = true;
						// BracketJustPressed makes digits, paste and bit taps ignored and keeps
						// the next operator from writing the value into the history again.
						state.BracketJustPressed = true;
					}
					break;
				case "±":
					// After a closing bracket, negation is queued as the prefix function "negate"
					// on the bracketed group. Its label is inserted before the matching "(" found
					// by the same depth walk used elsewhere.
					if (state.BracketJustPressed)
					{
						function = "negate";

						int lastCloseBracket = state.HistoryString.LastIndexOf(")");
						int lastOpenBracket = 0;
						string tmpStr = state.HistoryString.Substring(0, lastCloseBracket);
						int strPos = 0, check = 1;
						while (check > 0)
						{
							lastCloseBracket = tmpStr.LastIndexOf(")");
							lastOpenBracket = tmpStr.LastIndexOf("(");
							check = (lastCloseBracket > lastOpenBracket) ? check += 1 : check -= 1;
							strPos = (lastCloseBracket > lastOpenBracket) ? lastCloseBracket : lastOpenBracket;
							tmpStr = tmpStr.Substring(0, strPos);
						}
						// No space goes before the label when there is no prefix or the prefix
						// ends with a root or power sign.
						if (state.PreFunction == "" || state.PreFunction.EndsWith("√") || state.PreFunction.EndsWith("ⁿ"))
						{
							state.HistoryString = state.HistoryString.Insert(lastOpenBracket, TranslationLibrary.AppResources.FunctionNegate);
						}
						else
						{
							state.HistoryString = state.HistoryString.Insert(lastOpenBracket, " " + TranslationLibrary.AppResources.FunctionNegate);
						}
						// Power prefixes such as "2ⁿ" are rewritten as "2 ^" wherever they appear
						// in the history.
						state.HistoryString = state.HistoryString.Replace("eⁿ", "e ^");
						state.HistoryString = state.HistoryString.Replace("2ⁿ", "2 ^");
						state.HistoryString = state.HistoryString.Replace("8ⁿ", "8 ^");
						state.HistoryString = state.HistoryString.Replace("10ⁿ", "10 ^");
						state.HistoryString = state.HistoryString.Replace("16ⁿ", "16 ^");
						UpdateHistory();
						state.PreFunction += " " + function;
						state.OperationJustPressed = false;
					}
					else
					{
						// Otherwise the entry is negated and passed through CheckWordSize.
						// NewNumber is cleared so following digits append to the negated value.
						state.Number = (-1) * state.Number;
						state.Number = IntMath.CheckWordSize(state.Number, state.WordLength);
						SetDisplay();
						state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
						state.PostFunction = "";
						state.NewNumber = false;
						state.OperationJustPressed = false;
					}
					break;
				case "ans":
				case "rand":
					// ans and rand replace the entry and are ignored right after a closing
					// bracket.
					if (!state.BracketJustPressed)
					{
						switch (function)
						{
							case "ans":
								state.Number = state.Answer;
								state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
								break;
							case "rand":
								// For 64 and 32 bits, random bytes fill the whole word, so any
								// pattern including negatives can appear. For 16 and 8 bits,
								// Random.Next excludes its upper bound, giving -32768 to 32766 and
								// -128 to 126.
								switch (state.WordLength)
								{
									case 64:
										byte[] randBytes64 = new byte[8];
										rand.NextBytes(randBytes64);
										state.Number = BitConverter.ToInt64(randBytes64, 0);
										break;
									case 32:
										byte[] randBytes32 = new byte[4];
										rand.NextBytes(randBytes32);
										state.Number = BitConverter.ToInt32(randBytes32, 0);
										break;
									case 16:
										state.Number = rand.Next(-32768, 32767);
										break;
									case 8:
										state.Number = rand.Next(-128, 127);
										break;
								}
								state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
								break;
						}
						SetDisplay();
						state.PostFunction = "";
						state.NewNumber = true;
						state.OperationJustPressed = false;
						state.BracketJustPressed = false;
					}
					break;
				case "%":
					// With no operator pending, this is a percentage of the last answer in integer
					// arithmetic, and it becomes the new answer. For example, answer 200 and entry
					// 15 give 3000 / 100 = 30, while 7 and 3 give 0 because the division
					// truncates.
					if (math.Operation[0] == "")
					{
						state.Number = (state.Answer * state.Number) / 100;
						state.Number = IntMath.CheckWordSize(state.Number, state.WordLength);
						state.Answer = state.Number;
						math.Operand[0] = state.Number;
					}
					else
					{
						// With an operator pending, this is a percentage of the last pending
						// operand, e.g. 50 + 10 % gives 500 / 100 = 5 as the second operand.
						state.Number = (math.Operand[math.Operand.Count - 1] * state.Number) / 100;
						state.Number = IntMath.CheckWordSize(state.Number, state.WordLength);
					}
					SetDisplay();
					// "%" normally joins the entry's postfix text. After a closing bracket it is
					// written straight into the history, since the bracket's value is already
					// there.
					if (!state.BracketJustPressed)
					{
						state.PostFunction += function;
					}
					else
					{
						state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
						state.HistoryString += function;
						UpdateHistory();
					}
					state.NewNumber = true;
					state.OperationJustPressed = false;
					break;
				case "x²":
					// The square is computed at once through IntFunctions.PostFunction and the
					// result passed through CheckWordSize. Its symbol is the caption without its
					// first character, "²".
					state.Number = IntFunctions.PostFunction(function, state.Number);
					state.Number = IntMath.CheckWordSize(state.Number, state.WordLength);
					SetDisplay();
					if (!state.BracketJustPressed)
					{
						// Repeated powers are joined with "˟": a postfix of "²" becomes "²˟²" on a
						// second press.
						if (state.PostFunction.EndsWith("²") || state.PostFunction.EndsWith("³") || state.PostFunction.EndsWith("⁻¹"))
						{
							state.PostFunction = state.PostFunction + "˟" + function.Substring(1);
						}
						else
						{
							state.PostFunction += function.Substring(1);
						}
					}
					else
					{
						state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
						if (state.HistoryString.EndsWith("²") || state.HistoryString.EndsWith("³") || state.HistoryString.EndsWith("⁻¹"))
						{
							state.HistoryString = state.HistoryString + "˟" + function.Substring(1);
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
				case "n!":
					// Factorial is applied at once like the square; its symbol is "!", and it goes
					// into the postfix or, after a bracket, into the history.
					state.Number = IntFunctions.PostFunction(function, state.Number);
					state.Number = IntMath.CheckWordSize(state.Number, state.WordLength);
					SetDisplay();
					if (!state.BracketJustPressed)
					{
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
					break;
				default:
					// Any other caption is a prefix function. It is written into the history now
					// but only evaluated later, by EvaluateFunction, when an operator, ")" or "="
					// arrives.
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
						// After a closing bracket, the function name is inserted before the
						// matching "(" so it applies to the whole bracketed group.
						int lastCloseBracket = state.HistoryString.LastIndexOf(")");
						int lastOpenBracket = 0;
						string tmpStr = state.HistoryString.Substring(0, lastCloseBracket);
						int strPos = 0, check = 1;
						while (check > 0)
						{
							lastCloseBracket = tmpStr.LastIndexOf(")");
							lastOpenBracket = tmpStr.LastIndexOf("(");
							check = (lastCloseBracket > lastOpenBracket) ? check += 1 : check -= 1;
							strPos = (lastCloseBracket > lastOpenBracket) ? lastCloseBracket : lastOpenBracket;
							tmpStr = tmpStr.Substring(0, strPos);
						}
						if (state.PreFunction == "" || state.PreFunction.EndsWith("√") || state.PreFunction.EndsWith("ⁿ"))
						{
							state.HistoryString = state.HistoryString.Insert(lastOpenBracket, function);
						}
						else
						{
							state.HistoryString = state.HistoryString.Insert(lastOpenBracket, " " + function);
						}
						state.HistoryString = state.HistoryString.Replace("eⁿ", "e ^");
						state.HistoryString = state.HistoryString.Replace("2ⁿ", "2 ^");
						state.HistoryString = state.HistoryString.Replace("8ⁿ", "8 ^");
						state.HistoryString = state.HistoryString.Replace("10ⁿ", "10 ^");
						state.HistoryString = state.HistoryString.Replace("16ⁿ", "16 ^");
					}
					UpdateHistory();
					// Prefix functions build up in PreFunction separated by spaces, in the order
					// pressed.
					state.PreFunction += " " + function;
					state.OperationJustPressed = false;
					break;
			}

			// Any function press returns to the numeric keypad and clears EqualsJustPressed, so a
			// later equals is not skipped.
			ResetKeypad();
			state.EqualsJustPressed = false;
		}



		#endregion

		#region Programmer ASCII Pad

		private void ASCII_Checked(object sender, RoutedEventArgs e)
		{
			// Checked can fire while the XAML is still loading, before both radio buttons are
			// assigned, so nothing is done until both exist.
			if (standardRadioButton != null && extendedRadioButton != null)
			{
				if (extendedRadioButton.IsChecked == true)
				{
					for (int x = 0; x < 32; x++)
					{
						asciiViewModel[x].SetExtended(x);
					}
				}
				else
				{
					for (int x = 0; x < 32; x++)
					{
						asciiViewModel[x].SetStandard(x);
					}
				}
			}
		}
		private void AsciiNumber_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlayStandard();
			}
			// The button's Tag holds the character code in decimal, which is turned into hex
			// digits without padding.
			int x = Convert.ToInt32((sender as Button).Tag.ToString());
			string hexString = Convert.ToString(x, 16);
			if (!state.BracketJustPressed)
			{
				string numberString = "0";
				if (state.NewNumber)
				{
					if (state.Number != 0 || hexString != "0")
					{
						if (state.EqualsJustPressed)
						{
							ResetHistory();
						}
						numberString = hexString;
						state.NewNumber = false;
					}
				}
				else
				{
					// Appending to an existing non-zero hex entry pads the code to two digits, so
					// each character takes one byte; display "41" plus code 9 gives "4109". A zero
					// entry is replaced, and a new entry takes the code unpadded.
					numberString = hexDisplay.Text.Replace(" ", "");
					if (numberString == "0" || numberString == "-0")
					{
						numberString = numberString.Remove(numberString.Length - 1);
					}
					else
					{
						if (hexString.Length == 1)
						{
							hexString = "0" + hexString;
						}
					}
					numberString += hexString;
				}
				try
				{
					// Parsed at the word's width like typed hex digits; a value that no longer
					// fits throws, and the old number is kept.
					switch (state.WordLength)
					{
						case 64:
							state.Number = Convert.ToInt64(numberString, 16);
							break;
						case 32:
							state.Number = Convert.ToInt32(numberString, 16);
							break;
						case 16:
							state.Number = Convert.ToInt16(numberString, 16);
							break;
						case 8:
							state.Number = Convert.ToSByte(numberString, 16);
							break;
					}
				}
				catch { }
				SetDisplay();
				state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				state.PostFunction = "";
				state.EqualsJustPressed = false;
				state.OperationJustPressed = false;
			}
		}
		#endregion

		#region Programmer Bitwise Pad Events
		private void SetRegister()
		{
			// 64 and 32 bits share the 64-bit pad, with the upper-half row hidden for 32. 16 and 8
			// bits share the 16-bit pad, with its upper byte row hidden for 8.
			switch (state.WordLength)
			{
				case 64:
					SixtyFourBitPad.Visibility = Visibility.Visible;
					SixteenBitPad.Visibility = Visibility.Collapsed;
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
			// The binary display, with spaces removed, is left-padded with zeros to 64 characters,
			// so index 63 is bit 0 and index 0 is bit 63. Both bit pads are filled from it; the
			// 16-bit pad takes only the low 16 bits.
			string binString = binDisplay.Text.Replace(" ", "");
			int strLength = binString.Length;
			for (int x = 0; x < 64 - strLength; x++)
			{
				binString = "0" + binString;
			}
			b00.Text = binString[63].ToString();
			b01.Text = binString[62].ToString();
			b02.Text = binString[61].ToString();
			b03.Text = binString[60].ToString();
			b04.Text = binString[59].ToString();
			b05.Text = binString[58].ToString();
			b06.Text = binString[57].ToString();
			b07.Text = binString[56].ToString();
			b08.Text = binString[55].ToString();
			b09.Text = binString[54].ToString();
			b10.Text = binString[53].ToString();
			b11.Text = binString[52].ToString();
			b12.Text = binString[51].ToString();
			b13.Text = binString[50].ToString();
			b14.Text = binString[49].ToString();
			b15.Text = binString[48].ToString();
			b16.Text = binString[47].ToString();
			b17.Text = binString[46].ToString();
			b18.Text = binString[45].ToString();
			b19.Text = binString[44].ToString();
			b20.Text = binString[43].ToString();
			b21.Text = binString[42].ToString();
			b22.Text = binString[41].ToString();
			b23.Text = binString[40].ToString();
			b24.Text = binString[39].ToString();
			b25.Text = binString[38].ToString();
			b26.Text = binString[37].ToString();
			b27.Text = binString[36].ToString();
			b28.Text = binString[35].ToString();
			b29.Text = binString[34].ToString();
			b30.Text = binString[33].ToString();
			b31.Text = binString[32].ToString();
			b32.Text = binString[31].ToString();
			b33.Text = binString[30].ToString();
			b34.Text = binString[29].ToString();
			b35.Text = binString[28].ToString();
			b36.Text = binString[27].ToString();
			b37.Text = binString[26].ToString();
			b38.Text = binString[25].ToString();
			b39.Text = binString[24].ToString();
			b40.Text = binString[23].ToString();
			b41.Text = binString[22].ToString();
			b42.Text = binString[21].ToString();
			b43.Text = binString[20].ToString();
			b44.Text = binString[19].ToString();
			b45.Text = binString[18].ToString();
			b46.Text = binString[17].ToString();
			b47.Text = binString[16].ToString();
			b48.Text = binString[15].ToString();
			b49.Text = binString[14].ToString();
			b50.Text = binString[13].ToString();
			b51.Text = binString[12].ToString();
			b52.Text = binString[11].ToString();
			b53.Text = binString[10].ToString();
			b54.Text = binString[9].ToString();
			b55.Text = binString[8].ToString();
			b56.Text = binString[7].ToString();
			b57.Text = binString[6].ToString();
			b58.Text = binString[5].ToString();
			b59.Text = binString[4].ToString();
			b60.Text = binString[3].ToString();
			b61.Text = binString[2].ToString();
			b62.Text = binString[1].ToString();
			b63.Text = binString[0].ToString();
			w00.Text = binString[63].ToString();
			w01.Text = binString[62].ToString();
			w02.Text = binString[61].ToString();
			w03.Text = binString[60].ToString();
			w04.Text = binString[59].ToString();
			w05.Text = binString[58].ToString();
			w06.Text = binString[57].ToString();
			w07.Text = binString[56].ToString();
			w08.Text = binString[55].ToString();
			w09.Text = binString[54].ToString();
			w10.Text = binString[53].ToString();
			w11.Text = binString[52].ToString();
			w12.Text = binString[51].ToString();
			w13.Text = binString[50].ToString();
			w14.Text = binString[49].ToString();
			w15.Text = binString[48].ToString();
		}
		private void Bit_Tap(object sender, GestureEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlayStandard();
			}
			(sender as TextBlock).Text = ((sender as TextBlock).Text == "0") ? "1" : "0";
			string binString = binDisplay.Text.Replace(" ", "");
			int strLength = binString.Length;
			for (int x = 0; x < 64 - strLength; x++)
			{
				binString = "0" + binString;
			}
			// The digits after the control name's first letter give the bit number, and 63 minus
			// it is that bit's index in the padded string, e.g. "b05" maps to index 58.
			string bitNumber = ((sender as TextBlock).Name).ToString().Substring(1);
			int bitPosition = 63 - Convert.ToInt32(bitNumber);
			string newBinString = binString.Substring(0, bitPosition) + (sender as TextBlock).Text + binString.Substring(bitPosition + 1);
			// The number is re-parsed in binary at the word's width unless a bracket just closed.
			// A parse failure keeps the old value, and SetDisplay then redraws the bits from it.
			if (!state.BracketJustPressed)
			{
				if (state.EqualsJustPressed)
				{
					ResetHistory();
				}
				try
				{
					switch (state.WordLength)
					{
						case 64:
							state.Number = Convert.ToInt64(newBinString, 2);
							break;
						case 32:
							state.Number = Convert.ToInt32(newBinString, 2);
							break;
						case 16:
							state.Number = Convert.ToInt16(newBinString, 2);
							break;
						case 8:
							state.Number = Convert.ToSByte(newBinString, 2);
							break;
					}
				}
				catch { }
				SetDisplay();
				state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				state.PostFunction = "";
				state.NewNumber = false;
				state.EqualsJustPressed = false;
				state.OperationJustPressed = false;
			}
		}
		#endregion

		#region Programmer Memory Pad Events

		private void MemoryFunction_Click(object sender, RoutedEventArgs e)
		{
			if (genSettings.SoundEffects)
			{
				SoundEffects.PlaySpacebar();
			}
			ImplementMemoryFunction((sender as Button).Content.ToString());
		}
		private void ImplementMemoryFunction(string function)
		{
			if (state.EqualsJustPressed)
			{
				ResetHistory();
			}
			if (!state.BracketJustPressed)
			{
				// The list of values is rebuilt only when memory or the selection changed since
				// the last function. It uses the selected entries if any, otherwise all of them,
				// and resets the modal cycle.
				if (memoryChanged)
				{
					memoryList.Clear();
					int index = 0;
					if (memoryMultiselectList.SelectedItems.Count == 0)
					{
						for (index = 0; index < memoryViewModel.Count; index++)
						{
							memoryList.Add(memoryViewModel[index].Value);
						}
					}
					else
					{
						IList items = memoryMultiselectList.SelectedItems;
						for (index = 0; index < items.Count; index++)
						{
							memoryList.Add((items[index] as IntMemory).Value);
						}
					}
					modalIndex = 0;
				}
				if (function == "mode")
				{
					// Repeated "mode" presses step through the returned modes and wrap around,
					// e.g. modes [3, 7] give 3, then 7, then 3.
					List<long> modes = Methods.Mode(memoryList);
					state.Number = modes[modalIndex];
					modalIndex = (modalIndex == modes.Count - 1) ? 0 : modalIndex + 1;
				}
				else
				{
					state.Number = IntFunctions.MemoryFunction(function, memoryList);
				}
				// The result is passed through CheckWordSize, and the entry text becomes the
				// function's name, so the history shows the function rather than the number.
				state.Number = IntMath.CheckWordSize(state.Number, state.WordLength);
				state.UpdateHistory = function;
				SetDisplay();
				state.PostFunction = "";
				state.NewNumber = true;
				state.OperationJustPressed = false;
				state.BracketJustPressed = false;
			}
			state.EqualsJustPressed = false;
			// Cleared even when the press was ignored after a bracket, so memoryList is reused
			// until memory or the selection changes again.
			memoryChanged = false;
		}
		private void InsertMemory_Tap(object sender, GestureEventArgs e)
		{
			// Tapping an entry inserts its value only outside selection mode; in selection mode a
			// tap selects instead.
			if (!memoryMultiselectList.IsSelectionEnabled)
			{
				if (!state.BracketJustPressed)
				{
					if (state.EqualsJustPressed)
					{
						ResetHistory();
					}
					// The tapped element's DataContext is the memory entry. Its value replaces the
					// entry, pending prefix and postfix symbols are dropped, and the keypad
					// returns.
					IntMemory memory = (sender as FrameworkElement).DataContext as IntMemory;
					state.Number = memory.Value;
					state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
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
		private void Memory_Hold(object sender, GestureEventArgs e)
		{
			contextMenuOpen = true;
			// Every entry is dimmed through its view model, then the held text is set back to full
			// opacity so it stands out while its menu is open.
			for (int x = 0; x < memoryViewModel.Count; x++)
			{
				memoryViewModel[x].Opacity = 0.5;
				memoryViewModel[x].ButtonOpacity = 0.5;
			}
			(sender as TextBlock).Opacity = 1;
			mainPage.ApplicationBar.IsVisible = false;
			display.Opacity = 0.5;
			history.Opacity = 0.5;
			topButtons.Opacity = 0.5;
			memoryFunctionsScrollViewer.Opacity = 0.5;
		}
		private void MemoryMenu_Closed(object sender, RoutedEventArgs e)
		{
			contextMenuOpen = false;
			for (int x = 0; x < memoryViewModel.Count; x++)
			{
				memoryViewModel[x].Opacity = 1;
				memoryViewModel[x].ButtonOpacity = 1;
			}
			mainPage.ApplicationBar.IsVisible = true;
			display.Opacity = 1;
			history.Opacity = 1;
			topButtons.Opacity = 1;
			memoryFunctionsScrollViewer.Opacity = 1;
		}
		private void CopyMemory_Click(object sender, RoutedEventArgs e)
		{
			IntMemory memory = (sender as FrameworkElement).DataContext as IntMemory;
			// The grouped text goes to the clipboard and the plain decimal value to
			// clipboardNumber, matching the display copy items.
			Clipboard.SetText(memory.String);
			mainPage.clipboardNumber = memory.Value.ToString(CultureInfo.InvariantCulture);
		}
		private void DeleteMemory_Click(object sender, RoutedEventArgs e)
		{
			IntMemory memory = (sender as FrameworkElement).DataContext as IntMemory;
			memoryViewModel.Remove(memory);
			// The last deletion disables the memory function panel, select and clear; sorting
			// follows the count of entries left.
			if (memoryViewModel.Count == 0)
			{
				memoryFunctions.Opacity = 0.5;
				memoryFunctions.IsHitTestVisible = false;
				selectButton.IsEnabled = false;
				clearMemoryMenuItem.IsEnabled = false;
			}
			sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
			sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
			memoryChanged = true;
		}
		private void Memory_IsSelectionEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (memoryMultiselectList.IsSelectionEnabled)
			{
				// In selection mode the third bar slot should hold delete. If it does not, the bar
				// is rebuilt as add, subtract, delete and the menu emptied. Delete is enabled only
				// while something is selected.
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
				// Leaving selection mode restores add, subtract and select, adds the three menu
				// items back, and re-checks what the entry count allows.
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
					sortAscMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
					sortDescMenuItem.IsEnabled = (memoryViewModel.Count > 1) ? true : false;
				}
			}
		}
		private void Memory_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			deleteButton.IsEnabled = (memoryMultiselectList.SelectedItems.Count == 0) ? false : true;
			// A selection change marks memoryList stale, since memory functions work on the
			// selected entries when any exist.
			memoryChanged = true;
		}
		private void UnSelectMemory()
		{
			memoryMultiselectList.IsSelectionEnabled = false;
		}

		#endregion

		//////////////////////////////////
		///////// General Methods ////////
		//////////////////////////////////

		#region Programmer Methods

		private void SetDisplay()
		{
			// Decimal is drawn from the full long; the other bases are drawn at the word's width.
			// Convert.ToInt32 and Convert.ToInt16 throw if the number is outside that range, so
			// state.Number must already fit the word.
			display.Text = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
			switch (state.WordLength)
			{
				case 64:
					hexDisplay.Text = SetDigitGrouping(Convert.ToString(state.Number, 16), "HEX");
					octDisplay.Text = SetDigitGrouping(Convert.ToString(state.Number, 8), "OCT");
					binDisplay.Text = SetDigitGrouping(Convert.ToString(state.Number, 2), "BIN");
					break;
				case 32:
					hexDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToInt32(state.Number), 16), "HEX");
					octDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToInt32(state.Number), 8), "OCT");
					binDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToInt32(state.Number), 2), "BIN");
					break;
				case 16:
					hexDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToInt16(state.Number), 16), "HEX");
					octDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToInt16(state.Number), 8), "OCT");
					binDisplay.Text = SetDigitGrouping(Convert.ToString(Convert.ToInt16(state.Number), 2), "BIN");
					break;
				case 8:
					// There is no base-conversion overload for sbyte, so the low byte is read from
					// the long's bytes. With little-endian bytes, bString becomes 64 digits, most
					// significant first; Substring(56) keeps the low 8 and leading zeros are
					// stripped. For example, -1 gives "11111111", hex "ff", octal "377".
					byte[] bytes = BitConverter.GetBytes(state.Number);
					BitArray bits = new BitArray(bytes);
					string bString = "";
					for (int x = 0; x < bits.Length; x++)
					{
						bString = ((bits[x]) ? "1" : "0") + bString;
					}
					bString = bString.Substring(56);
					while (bString.StartsWith("0"))
					{
						bString = bString.Remove(0, 1);
					}
					if (bString == "")
					{
						bString = "0";
					}
					byte byteNumber = Convert.ToByte(bString, 2);
					hexDisplay.Text = SetDigitGrouping(Convert.ToString(byteNumber, 16), "HEX");
					octDisplay.Text = SetDigitGrouping(Convert.ToString(byteNumber, 8), "OCT");
					binDisplay.Text = SetDigitGrouping(bString, "BIN");
					break;
			}
			// Update ASCII Box
			byte[] byteBits = BitConverter.GetBytes(state.Number);
			if (state.WordLength < 64)
			{
				byteBits[7] = 0;
				byteBits[6] = 0;
				byteBits[5] = 0;
				byteBits[4] = 0;
			}
			if (state.WordLength < 32)
			{
				byteBits[3] = 0;
				byteBits[2] = 0;
			}
			if (state.WordLength < 16)
			{
				byteBits[1] = 0;
			}
			string newAsciiText = "";
			for (int x = byteBits.Length - 1; x >= 0; x--)
			{
				if (byteBits[x] > 31 && byteBits[x] != 127)
				{
					newAsciiText += ASCII.List[byteBits[x]].Character;
				}
			}
			asciiTextBox.Text = newAsciiText;
			// The caret is moved to the end of the rewritten text.
			asciiTextBox.SelectionStart = asciiTextBox.Text.Length;
			// Update Bitwise
			SetBits();

			// Set Display Font Size
			display.FontSize = Methods.SetFontSize(display.Text, 48, display.Width);
			hexDisplay.FontSize = Methods.SetFontSize(hexDisplay.Text, 48, hexDisplay.Width);
			octDisplay.FontSize = Methods.SetFontSize(octDisplay.Text, 48, octDisplay.Width);
			binDisplay.FontSize = Methods.SetFontSize(binDisplay.Text, 48, binDisplay.Width);
		}
		private string SetDigitGrouping(string numString, string numberBase)
		{
			// Groups are inserted from the right end towards the left. The loop stops before index
			// 1 when there is a minus sign, so no separator follows it.
			if (digGroup)
			{
				int strPos = numString.Length;
				int check;
				switch (numberBase)
				{
					case "DEC":
						CultureInfo cultureInfo = CultureInfo.CurrentCulture;
						var cultureGroupSeparator = cultureInfo.NumberFormat.NumberGroupSeparator;
						int cultureClusterLocation = 0;
						// DEC uses the culture's group sizes, moving to the next size while one
						// exists and repeating the last. For example, sizes [3] turn "-1234567"
						// into "-1,234,567", and sizes [3, 2] turn "1234567" into "12,34,567".
						strPos = strPos - cultureInfo.NumberFormat.NumberGroupSizes[cultureClusterLocation];
						check = (numString.StartsWith("-")) ? 1 : 0;
						while (strPos > check)
						{
							numString = numString.Insert(strPos, cultureGroupSeparator);
							if (cultureInfo.NumberFormat.NumberGroupSizes.Length > cultureClusterLocation + 1)
							{
								cultureClusterLocation++;
							}
							strPos -= cultureInfo.NumberFormat.NumberGroupSizes[cultureClusterLocation];
						}
						break;
					// Hex is grouped in pairs, octal in threes and binary in fours, separated by
					// spaces, e.g. binary "101101" becomes "10 1101".
					case "HEX":
						strPos = strPos - 2;
						check = (numString.StartsWith("-")) ? 1 : 0;
						while (strPos > check)
						{
							numString = numString.Insert(strPos, " ");
							strPos -= 2;
						}
						break;
					case "OCT":
						strPos = strPos - 3;
						check = (numString.StartsWith("-")) ? 1 : 0;
						while (strPos > check)
						{
							numString = numString.Insert(strPos, " ");
							strPos -= 3;
						}
						break;
					case "BIN":
						strPos = strPos - 4;
						check = (numString.StartsWith("-")) ? 1 : 0;
						while (strPos > check)
						{
							numString = numString.Insert(strPos, " ");
							strPos -= 4;
						}
						break;
				}
			}
			return numString;
		}
		private void CheckWordLength()
		{
			int newWordLength = 0;
			// The word size text from settings is mapped to a bit count. A change resets the
			// pending expression, undo stacks, flags and history, and refits the number and answer
			// to the new width.
			switch (settings.WordSize)
			{
				case "Qword (64 bits)":
					newWordLength = 64;
					break;
				case "Dword (32 bits)":
					newWordLength = 32;
					break;
				case "Word (16 bits)":
					newWordLength = 16;
					break;
				case "Byte (8 bits)":
					newWordLength = 8;
					break;
			}
			if (newWordLength != state.WordLength)
			{
				state.WordLength = newWordLength;
				math.Reset();
				ClearTempState();
				state.Number = IntMath.CheckWordSize(state.Number, state.WordLength);
				state.Answer = IntMath.CheckWordSize(state.Answer, state.WordLength);
				state.BracketJustPressed = false;
				state.EqualsJustPressed = false;
				state.HistoryString = "";
				state.NewNumber = true;
				state.OperationChanged = false;
				state.OperationJustPressed = false;
				state.PostFunction = "";
				state.PreFunction = "";
				state.UpdateHistory = SetDigitGrouping(state.Number.ToString("F0", CultureInfo.InvariantCulture), "DEC");
				ResetHistory();
			}
		}
		private void UpdateHistory()
		{
			history.Text = state.HistoryString;
			// Layout is updated first so ActualWidth includes the new text; the history is then
			// scrolled to its right end so the latest input stays in view.
			historyScrollViewer.UpdateLayout();
			historyScrollViewer.ScrollToHorizontalOffset(history.ActualWidth);
		}
		private void ResetHistory()
		{
			state.HistoryString = "";
			UpdateHistory();
		}
		private void ResetKeypad()
		{
			// Returns to the numeric keypad: memory selection ends, the page's bar is reset, the
			// four pad buttons get their normal colours, every other pad is hidden and
			// untouchable, and the pivot unlocks.
			UnSelectMemory();
			mainPage.ResetApplicationBar();
			shift.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
			shift.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
			ascii.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
			ascii.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
			wordType.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
			wordType.Background = new SolidColorBrush(Color.FromArgb(255, 162, 193, 57));
			memory.Foreground = Application.Current.Resources["PhoneContrastBackgroundBrush"] as System.Windows.Media.Brush;
			memory.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));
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
			mainPage.calcPivot.IsLocked = false;
		}

		#endregion
	}
}
