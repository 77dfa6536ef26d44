// Stand-in for the Windows Phone Toolkit: pickers, lists, context menus and page transitions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PhoneStandIn;

namespace Microsoft.Phone.Controls
{
    /// <summary>Always shows one of its items: filling an empty picker selects the first.</summary>
    public class ListPicker : Selector
    {
        public static readonly DependencyProperty SelectedIndexProperty = new DependencyProperty("SelectedIndex");

        public object Header { get { return Get<object>(); } set { Set(value); } }

        internal override void OnItemsChanged()
        {
            if (SelectedIndex < 0 && ShownItems.Any())
                SelectedIndex = 0;
        }
    }

    /// <summary>A list whose items can be checked one by one once selection is enabled.</summary>
    public class MultiselectList : ItemsControl
    {
        readonly ScrollViewer scrollViewer = new ScrollViewer();

        public MultiselectList()
        {
            SelectedItems = new List<object>();
        }

        public IList SelectedItems { get; private set; }

        public bool IsSelectionEnabled
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;
        public event DependencyPropertyChangedEventHandler IsSelectionEnabledChanged;

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return new FrameworkElement[] { scrollViewer }.Concat(OwnChildren); }
        }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name != "IsSelectionEnabled")
                return;
            if (!(bool)newValue && SelectedItems.Count > 0)
            {
                var removed = SelectedItems.Cast<object>().ToList();
                SelectedItems.Clear();
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed, new List<object>()));
            }
            IsSelectionEnabledChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(oldValue, newValue));
        }

        internal override void OnItemsChanged()
        {
            var gone = SelectedItems.Cast<object>().Where(i => !ShownItems.Contains(i)).ToList();
            gone.ForEach(SelectedItems.Remove);
            if (gone.Count > 0)
                OnSelectionChanged(gone, new List<object>());
        }

        /// <summary>As the toolkit does: selection ends when the last checked item goes, then SelectionChanged.</summary>
        void OnSelectionChanged(IList removed, IList added)
        {
            if (SelectedItems.Count == 0)
                IsSelectionEnabled = false;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed, added));
        }

        /// <summary>Checks or unchecks an item, enabling selection first as the phone does.</summary>
        internal void Toggle(object item)
        {
            IsSelectionEnabled = true;
            bool selected = SelectedItems.Contains(item);
            if (selected)
                SelectedItems.Remove(item);
            else
                SelectedItems.Add(item);
            var changed = new List<object> { item };
            OnSelectionChanged(selected ? changed : new List<object>(), selected ? new List<object>() : changed);
        }
    }

    public class GroupViewOpenedEventArgs : EventArgs
    {
    }

    public class GroupViewClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A long list, grouped unless IsFlatList: each group shows its header (GroupHeaderTemplate)
    /// and then its items. Selecting an item raises SelectionChanged. A tap on a header opens the
    /// group view, the groups through GroupItemTemplate; choosing one scrolls the list to it.
    /// </summary>
    public class LongListSelector : Selector
    {
        object scrolledTo;

        public bool IsFlatList { get { return Get(false); } set { Set(value); Regenerate(); } }
        public DataTemplate GroupHeaderTemplate { get { return Get<DataTemplate>(); } set { Set(value); } }
        public DataTemplate GroupItemTemplate { get { return Get<DataTemplate>(); } set { Set(value); } }

        public event EventHandler<GroupViewOpenedEventArgs> GroupViewOpened;
        public event EventHandler<GroupViewClosingEventArgs> GroupViewClosing;

        internal override IEnumerable<object> ShownItems
        {
            get
            {
                if (ItemsSource == null || IsFlatList)
                    return base.ShownItems;
                return ItemsSource.Cast<object>().SelectMany(group => new[] { new Group(group) }.Concat(((IEnumerable)group).Cast<object>()));
            }
        }

        /// <summary>The group view last opened: the groups, each through GroupItemTemplate.</summary>
        internal ItemsControl GroupView { get; private set; }

        /// <summary>The first container shown: the header of the group last chosen in the group view, else the top.</summary>
        internal int FirstShown
        {
            get { return Math.Max(0, ShownItems.ToList().IndexOf(new Group(scrolledTo))); }
        }

        internal override FrameworkElement CreateContainer(object item)
        {
            var group = item as Group;
            if (group == null)
                return base.CreateContainer(item);
            if (GroupHeaderTemplate == null)
                return null;
            var header = GroupHeaderTemplate.Build(group.Value);
            header.Tap += (sender, e) => OpenGroupView();
            return header;
        }

        void OpenGroupView()
        {
            GroupView = new ItemsControl { ItemTemplate = GroupItemTemplate, ItemsSource = ItemsSource.Cast<object>().ToList() };
            Handset.Current.OpenGroupView = this;
            GroupViewOpened?.Invoke(this, new GroupViewOpenedEventArgs());
        }

        /// <summary>Closes the group view on the chosen group's container (null, as the back key does: where the list was).</summary>
        internal void CloseGroupView(FrameworkElement chosen)
        {
            Handset.Current.OpenGroupView = null;
            GroupViewClosing?.Invoke(this, new GroupViewClosingEventArgs());
            scrolledTo = GroupView.ItemOf(chosen) ?? scrolledTo;
        }

        internal override IEnumerable<object> SelectableItems
        {
            get { return ShownItems.Where(item => !(item is Group)); }
        }

        /// <summary>Marks a group's place among the items, so the group shows its header there.</summary>
        class Group
        {
            internal readonly object Value;

            internal Group(object value)
            {
                Value = value;
            }

            public override bool Equals(object obj)
            {
                return obj is Group && ((Group)obj).Value == Value;
            }

            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }
        }
    }

    [System.Windows.Markup.ContentProperty("Items")]
    public class ContextMenu : ItemsControl
    {
        public bool IsOpen
        {
            get { return Get(false); }
            set { Set(value); }
        }

        public event RoutedEventHandler Closed;

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name != "IsOpen")
                return;
            if ((bool)newValue)
            {
                Handset.Current.OpenMenu = this;
            }
            else
            {
                if (Handset.Current.OpenMenu == this)
                    Handset.Current.OpenMenu = null;
                Closed?.Invoke(this, new RoutedEventArgs());
            }
        }
    }

    public class MenuItem : ButtonBase
    {
        public object Header { get { return Get<object>(); } set { Set(value); } }

        internal override void OnClick()
        {
            base.OnClick();
            var menu = Parent as ContextMenu;
            if (menu != null)
                menu.IsOpen = false;
        }
    }

    public static class ContextMenuService
    {
        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue("ContextMenuService.ContextMenu");
        }
    }

    public interface ITransition
    {
        event EventHandler Completed;
        void Begin();
        void Stop();
    }

    /// <summary>Animations do not animate here: Begin completes on the UI queue.</summary>
    class CompletedTransition : ITransition
    {
        public event EventHandler Completed;

        public void Begin()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => Completed?.Invoke(this, EventArgs.Empty));
        }

        public void Stop()
        {
        }
    }

    public abstract class TransitionElement
    {
        public ITransition GetTransition(UIElement element)
        {
            return new CompletedTransition();
        }
    }

    public enum SlideTransitionMode { SlideUpFadeIn, SlideUpFadeOut, SlideDownFadeIn, SlideDownFadeOut, SlideLeftFadeIn }

    public enum SwivelTransitionMode { In, BackwardIn, BackwardOut, ForwardIn, ForwardOut, FullScreenOut }

    public enum TurnstileTransitionMode { BackwardIn, BackwardOut, ForwardIn }

    public class SlideTransition : TransitionElement
    {
        public SlideTransitionMode Mode { get; set; }
    }

    public class SwivelTransition : TransitionElement
    {
        public SwivelTransitionMode Mode { get; set; }
    }

    public class TurnstileTransition : TransitionElement
    {
        public TurnstileTransitionMode Mode { get; set; }
    }
}
