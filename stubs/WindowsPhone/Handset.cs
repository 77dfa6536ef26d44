// Stand-in for the phone itself: it launches the app, takes the user's gestures, shows boxes and tiles, runs the agent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    /// <summary>
    /// One phone with one app on it. Launch starts the app as the phone does (App, Launching, then
    /// the manifest's first page); each gesture runs on the app's UI thread, and returns once the
    /// app has nothing left to do or waits for the user to answer a box. Tiles, scheduled tasks,
    /// the clipboard and the isolated store outlive a launch, as they do on a phone.
    /// </summary>
    public class Handset
    {
        public Handset(string appAssembly = "Calculator")
        {
            Current = this;
            manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            this.appAssembly = appAssembly;
            Tiles.Add(new ShellTile(new Uri("/", UriKind.Relative)));
        }

        public static Handset Current { get; private set; }

        readonly XElement manifest;
        readonly string appAssembly;
        Dispatcher dispatcher;
        Application app;
        int tasksShown, errorsShown;
        string clipboard;
        bool clipboardSet;

        internal readonly List<ShellTile> Tiles = new List<ShellTile>();
        internal readonly List<ShellTile> ChangedTiles = new List<ShellTile>();
        internal readonly Dictionary<string, ScheduledAction> ScheduledActions = new Dictionary<string, ScheduledAction>();
        internal readonly List<string> Toasts = new List<string>();
        internal readonly List<string> Tray = new List<string>();
        internal ContextMenu OpenMenu;
        internal LongListSelector OpenGroupView;
        internal PhoneApplicationFrame Frame;
        internal Box OpenBox;

        /// <summary>What the app handed to the phone: tasks shown, the clipboard, sounds played, errors.</summary>
        public List<string> Tasks { get; } = new List<string>();
        public string ClipboardText { get { return clipboard; } internal set { clipboard = value; clipboardSet = true; } }
        public int SoundsPlayed { get; internal set; }
        public List<string> Errors { get; } = new List<string>();
        public bool IsRunning { get; private set; }
        public bool IsDormant { get; private set; }

        string DefaultPage
        {
            get { return "/" + (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage"); }
        }

        internal class Box
        {
            internal string Title, Text;
            internal string[] Buttons;
            internal Action<int?> Answered;
        }

        /// <summary>Starts the app, as a tap on its tile does, and opens the given address (else the first page).</summary>
        public void Launch(string address = null)
        {
            System.IO.IsolatedStorage.IsolatedStorageSettings.Forget();
            Control.Focused = null;
            OpenMenu = null;
            OpenGroupView = null;
            OpenBox = null;
            Frame = null;
            Deployment.Current = new Deployment();
            dispatcher = Deployment.Current.Dispatcher;
            dispatcher.Start(Report);
            IsRunning = true;
            Do(() =>
            {
                Assembly assembly = Assembly.Load(appAssembly);
                Type type = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
                app = (Application)Activator.CreateInstance(type);
                PhoneApplicationService.Current.RaiseLaunching();
                Frame.Navigate(new Uri(address ?? DefaultPage, UriKind.Relative));
            });
        }

        /// <summary>A tap on the Start tile of the address ("/" is the app's own tile): an app still running is ended, then started there. Null, or why not.</summary>
        public string LaunchTile(string address)
        {
            if (!Tiles.Any(t => t.NavigationUri.ToString() == address))
                return "no tile on Start opens " + address;
            Quit();
            Launch(address == "/" ? null : address);
            return null;
        }

        /// <summary>The user leaves the app and the phone ends it: the page is left, Deactivated, Closing, then the app's last work.</summary>
        public void Quit()
        {
            if (!IsRunning)
                return;
            Do(() =>
            {
                if (!IsDormant)
                {
                    Frame?.Leave();
                    PhoneApplicationService.Current.RaiseDeactivated();
                }
                PhoneApplicationService.Current.RaiseClosing();
            });
            Close();
        }

        /// <summary>The Start key: the page is left and the app deactivated; it stays in memory, dormant, until Resume.</summary>
        public void Suspend()
        {
            if (!IsRunning || IsDormant)
                return;
            Do(() =>
            {
                Frame.Leave();
                PhoneApplicationService.Current.RaiseDeactivated();
            });
            IsDormant = true;
        }

        /// <summary>The user returns to the dormant app: it is activated with its instance kept, and its page is shown again.</summary>
        public void Resume()
        {
            if (!IsDormant)
                return;
            IsDormant = false;
            Do(() =>
            {
                PhoneApplicationService.Current.RaiseActivated(true);
                Frame.Return();
            });
        }

        void Close()
        {
            dispatcher.Stop();
            IsRunning = false;
            IsDormant = false;
        }

        void Report(Exception e)
        {
            if (app == null || !app.RaiseUnhandledException(e))
                Errors.Add(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }

        void Do(Action action)
        {
            dispatcher.Do(action);
        }

        // The boxes the app shows. MessageBox holds the UI thread until the answer comes.

        internal int? ShowModal(string title, string text, string[] buttons)
        {
            int? answer = null;
            using (var answered = new ManualResetEventSlim())
            {
                OpenBox = new Box { Title = title, Text = text, Buttons = buttons, Answered = button => { answer = button; answered.Set(); } };
                dispatcher.Waiting = true;
                dispatcher.Pulse();
                answered.Wait();
            }
            return answer;
        }

        internal void ShowBox(string title, string text, string[] buttons, Action<int?> answered)
        {
            OpenBox = new Box { Title = title, Text = text, Buttons = buttons, Answered = button => dispatcher.BeginInvoke(() => answered(button)) };
        }

        /// <summary>Presses button n (from 0) of the open box; null, as the back key does, answers none.</summary>
        public string Answer(int? button)
        {
            var box = OpenBox;
            if (box == null)
                return "no box is open";
            if (button != null && (button < 0 || button >= box.Buttons.Length))
                return "the box has " + box.Buttons.Length + " buttons";
            OpenBox = null;
            dispatcher.Waiting = false;
            box.Answered(button);
            Do(null);
            return null;
        }

        // Gestures. Each returns null, or what stopped it.

        public string Tap(string target)
        {
            if (OpenBox != null)
                return "a box is open: answer it";
            string result = null;
            Do(() => result = TapOnUI(target));
            return result;
        }

        string TapOnUI(string target)
        {
            if (OpenMenu != null)
            {
                var menu = OpenMenu;
                var item = menu.Containers.OfType<MenuItem>().FirstOrDefault(m => Text(m) == target);
                if (item == null)
                {
                    menu.IsOpen = false;
                    return null;
                }
                if (!item.IsEnabled)
                    return target + " is disabled";
                item.OnClick();
                return null;
            }
            if (OpenGroupView != null)
            {
                var group = OpenGroupView.GroupView.Containers.FirstOrDefault(g => Row(g) == target && IsHitTestable(g));
                if (group == null)
                    return "the group view is open: tap a group";
                OpenGroupView.CloseGroupView(group);
                return null;
            }
            var bar = AppBarItems().FirstOrDefault(b => b.Text == target);
            if (bar != null)
            {
                if (!bar.IsEnabled)
                    return target + " is disabled";
                bar.RaiseClick();
                return null;
            }
            var element = Find(target);
            if (element == null)
                return "nothing to tap called " + target;
            if (!IsHitTestable(element))
                return target + " cannot be tapped now";
            (element as Control)?.Focus();
            var list = Ancestors(element).OfType<MultiselectList>().FirstOrDefault();
            if (list != null && list.IsSelectionEnabled && list != element)
            {
                list.Toggle(list.ItemOf(element));
                return null;
            }
            if (element is ButtonBase)
                ((ButtonBase)element).OnClick();
            var tap = new GestureEventArgs();
            foreach (var e in Ancestors(element))
            {
                e.RaiseTap(tap);
                if (tap.Handled)
                    break;
            }
            var selector = Ancestors(element).OfType<Selector>().FirstOrDefault(s => s != element && !(s is Pivot));
            if (selector != null && selector.SelectableItems.Contains(selector.ItemOf(element)))
                selector.SelectedItem = selector.ItemOf(element);
            return null;
        }

        /// <summary>Holds a finger on an element: its Hold handlers run, then its context menu opens.</summary>
        public string Hold(string target)
        {
            if (OpenBox != null)
                return "a box is open: answer it";
            string result = null;
            Do(() =>
            {
                OpenMenu = null;
                var element = Find(target);
                if (element == null || !IsHitTestable(element))
                {
                    result = "nothing to hold called " + target;
                    return;
                }
                var hold = new GestureEventArgs();
                foreach (var e in Ancestors(element))
                {
                    e.RaiseHold(hold);
                    if (hold.Handled)
                        break;
                }
                var owner = Ancestors(element).FirstOrDefault(e => ContextMenuService.GetContextMenu(e) != null);
                if (owner != null)
                    ContextMenuService.GetContextMenu(owner).IsOpen = true;
            });
            return result;
        }

        /// <summary>Types into a text box: it takes the focus, gets the text, then the Enter key.</summary>
        public string Type(string target, string text)
        {
            string result = null;
            Do(() =>
            {
                var box = Find(target) as TextBox;
                if (box == null || !IsHitTestable(box))
                {
                    result = "no text box called " + target;
                    return;
                }
                box.Focus();
                box.Text = text;
                box.RaiseKeyUp(Key.Enter);
            });
            return result;
        }

        /// <summary>Picks item n (from 0) of a pivot, picker or list (in a multi-select list, checks or unchecks it), or moves a slider to n.</summary>
        public string Select(string target, int index)
        {
            string result = null;
            Do(() =>
            {
                var element = Find(target);
                var slider = element as Slider;
                if (slider != null)
                {
                    slider.Value = index;
                    return;
                }
                var multiselect = element as MultiselectList;
                var selector = element as Selector;
                var items = multiselect != null ? multiselect.ShownItems.ToList() : selector?.SelectableItems.ToList();
                if (items == null || index < 0 || index >= items.Count)
                {
                    result = "no item " + index + " in " + target;
                    return;
                }
                if (multiselect != null)
                    multiselect.Toggle(items[index]);
                else
                    selector.SelectedIndex = index;
            });
            return result;
        }

        /// <summary>The back key: it answers an open box with none, closes a menu, the group view or the keyboard (the text box loses the focus), else goes to the page; at the first page the app closes.</summary>
        public string Back()
        {
            if (OpenBox != null)
                return Answer(null);
            bool handled = true;
            Do(() =>
            {
                var keyboard = Control.Focused as TextBox;
                if (OpenMenu != null)
                    OpenMenu.IsOpen = false;
                else if (OpenGroupView != null)
                    OpenGroupView.CloseGroupView(null);
                else if (keyboard != null)
                {
                    Control.Focused = null;
                    keyboard.RaiseLostFocus();
                }
                else
                    handled = Frame.BackKey();
            });
            if (!handled)
            {
                Do(() =>
                {
                    Frame.Leave();
                    PhoneApplicationService.Current.RaiseClosing();
                });
                Close();
            }
            return null;
        }

        /// <summary>The scheduler runs the app's periodic task once: it builds the manifest's agent and waits for NotifyComplete.</summary>
        public string RunAgent()
        {
            var task = ScheduledActions.Values.OfType<PeriodicTask>().FirstOrDefault();
            if (task == null)
                return "no task is registered";
            XElement agent = manifest.Descendants("BackgroundServiceAgent").First();
            bool running = IsRunning;
            if (!running)
            {
                Deployment.Current = new Deployment();
                dispatcher = Deployment.Current.Dispatcher;
                dispatcher.Start(Report);
                Do(() => new Application());
            }
            ScheduledTaskAgent instance = null;
            Do(() =>
            {
                Type type = Assembly.Load((string)agent.Attribute("Source")).GetType((string)agent.Attribute("Type"), true);
                instance = (ScheduledTaskAgent)Activator.CreateInstance(type);
                instance.Invoke(task);
            });
            if (!running)
                dispatcher.Stop();
            return instance.Completed ? "the agent completed" : "the agent did not complete";
        }

        // What the phone shows.

        IEnumerable<ApplicationBarMenuItem> AppBarItems()
        {
            var bar = (Frame?.Content as PhoneApplicationPage)?.ApplicationBar;
            if (bar == null || !bar.IsVisible)
                return Enumerable.Empty<ApplicationBarMenuItem>();
            return bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>());
        }

        /// <summary>The elements on the screen, parents first: only the selected pivot item, no closed menus, nothing hidden.</summary>
        static IEnumerable<FrameworkElement> Shown(FrameworkElement element)
        {
            if (element == null || element.Visibility != Visibility.Visible || element.Opacity <= 0)
                yield break;
            yield return element;
            var pivot = element as Pivot;
            foreach (var child in element.LogicalChildren)
            {
                if (child is ContextMenu || pivot != null && child != pivot.SelectedItem)
                    continue;
                foreach (var shown in Shown(child))
                    yield return shown;
            }
        }

        IEnumerable<FrameworkElement> Screen
        {
            get { return Shown(Frame?.Content as FrameworkElement); }
        }

        /// <summary>The shown element of that name, else the key, list item or other element that shows that text; X#N is the Nth key that shows X.</summary>
        FrameworkElement Find(string target)
        {
            var shown = Screen.ToList();
            int hash = target.LastIndexOf('#'), n;
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out n))
                return shown.Where(e => e is ButtonBase && Text(e) == target.Substring(0, hash) && IsHitTestable(e)).ElementAtOrDefault(n - 1);
            return shown.FirstOrDefault(e => e.Name == target && IsHitTestable(e))
                ?? shown.FirstOrDefault(e => e.Name == target)
                ?? shown.FirstOrDefault(e => e is ButtonBase && Text(e) == target && IsHitTestable(e))
                ?? shown.FirstOrDefault(e => Ancestors(e).Any(a => IsList(a.Parent)) && Text(e) == target && IsHitTestable(e))
                ?? shown.FirstOrDefault(e => !(e is Panel) && Text(e) == target && IsHitTestable(e));
        }

        /// <summary>A list of items: a pivot's items are pages, not list items.</summary>
        static bool IsList(DependencyObject element)
        {
            return element is ItemsControl && !(element is Pivot);
        }

        static IEnumerable<FrameworkElement> Ancestors(FrameworkElement element)
        {
            for (var e = element; e != null; e = e.Parent as FrameworkElement)
                yield return e;
        }

        static bool IsHitTestable(FrameworkElement element)
        {
            return Ancestors(element).All(e => e.IsHitTestVisible && !(e is Control && !((Control)e).IsEnabled));
        }

        static string Text(FrameworkElement element)
        {
            if (element is TextBlock)
                return ((TextBlock)element).Text;
            if (element is TextBox)
                return ((TextBox)element).Text;
            if (element is MenuItem)
                return Convert.ToString(((MenuItem)element).Header);
            if (element is ListPicker)
                return Convert.ToString(((ListPicker)element).SelectedItem);
            if (element is Slider)
                return ((Slider)element).Value.ToString();
            if (element is ToggleButton)
                return (((ToggleButton)element).IsChecked == true ? "[x] " : "[ ] ") + ((ToggleButton)element).Content;
            var content = element as ContentControl;
            if (content == null || content is PivotItem || content is ScrollViewer)
                return null;
            if (content.Content is FrameworkElement)
                return Row((FrameworkElement)content.Content);
            return content.Content == null ? null : Convert.ToString(content.Content);
        }

        /// <summary>The texts shown in an element and below it, as one line.</summary>
        static string Row(FrameworkElement element)
        {
            return string.Join(" ", Shown(element).Select(Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>The screen as text: the page, each shown named element, texts with no name (in quotes), keys, lists, the tray's texts, the open box, menu or group view, the app bar, and what changed outside the app.</summary>
        public string Show()
        {
            var text = new StringBuilder();
            if (IsDormant)
                text.AppendLine("(the app is in the background)");
            else if (IsRunning && dispatcher.Waiting)
                Describe(text); // the UI thread is held by a box until it is answered
            else if (IsRunning)
                Do(() => Describe(text));
            else
                text.AppendLine("(the app is closed)");
            foreach (var tile in ChangedTiles)
                text.AppendLine("tile: " + tile);
            ChangedTiles.Clear();
            foreach (var toast in Toasts)
                text.AppendLine("toast: " + toast);
            Toasts.Clear();
            if (clipboardSet)
                text.AppendLine("clipboard: " + ClipboardText.Replace("\n", " / "));
            clipboardSet = false;
            foreach (var task in Tasks.Skip(tasksShown))
                text.AppendLine("task: " + task);
            tasksShown = Tasks.Count;
            foreach (var error in Errors.Skip(errorsShown))
                text.AppendLine("error: " + error);
            errorsShown = Errors.Count;
            return text.ToString();
        }

        void Describe(StringBuilder text)
        {
            text.AppendLine("== " + Frame?.Content?.GetType().Name + " ==");
            var keys = new List<string>();
            foreach (var element in Screen)
            {
                var list = element as ItemsControl;
                if (IsList(element) && !(element is ListPicker) && element.Name != null)
                {
                    var rows = list.Containers.Skip((list as LongListSelector)?.FirstShown ?? 0)
                        .Where(c => c.Visibility == Visibility.Visible).Select(Row).ToList();
                    text.AppendLine(element.Name + ": [" + string.Join(" | ", rows.Take(40)) + (rows.Count > 40 ? " | (" + (rows.Count - 40) + " more)" : "") + "]");
                }
                string shown = Text(element);
                if (shown == null || element is MenuItem)
                    continue;
                if (element.Name != null)
                    text.AppendLine(element.Name + ": " + shown);
                else if (element is ButtonBase && IsHitTestable(element))
                    keys.Add(shown);
                else if (element is TextBlock && shown != "" && Ancestors(element).Skip(1).All(a => a == Frame || Text(a) == null && !IsList(a)))
                    text.AppendLine("\"" + shown + "\"");
            }
            if (keys.Count > 0)
                text.AppendLine("keys: " + string.Join(" ", keys));
            foreach (var tray in Tray)
                text.AppendLine("tray: " + tray);
            Tray.Clear();
            if (OpenMenu != null)
                text.AppendLine("menu: " + string.Join(" | ", OpenMenu.Containers.Select(m => (((Control)m).IsEnabled ? "" : "(disabled) ") + Text(m))));
            if (OpenGroupView != null)
                text.AppendLine("groups: " + string.Join(" | ", OpenGroupView.GroupView.Containers.Select(Row)));
            var bar = AppBarItems().ToList();
            if (bar.Count > 0)
                text.AppendLine("app bar: " + string.Join(" | ", bar.Select(b => (b.IsEnabled ? "" : "(disabled) ") + b.Text)));
            var box = OpenBox;
            if (box != null)
                text.AppendLine("box: " + box.Title + " - " + box.Text + "  " + string.Join(" ", box.Buttons.Select((b, i) => "[" + i + "] " + b)));
        }
    }
}
