// Stand-in for Silverlight's System.Windows.Controls: panels, text, buttons, lists and templates.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        internal static Control Focused;

        public double FontSize { get { return Get(20.0); } set { Set(value); } }
        public FontFamily FontFamily { get { return Get<FontFamily>(); } set { Set(value); } }
        public Brush Foreground { get { return Get<Brush>(); } set { Set(value); } }
        public Brush Background { get { return Get<Brush>(); } set { Set(value); } }
        public bool IsEnabled { get { return Get(true); } set { Set(value); } }

        /// <summary>Moves the focus here: the element that had it gets LostFocus, this one GotFocus.</summary>
        public bool Focus()
        {
            // Focus always succeeds here, even for a disabled control or one outside the shown
            // tree, whereas Silverlight returns false when the control cannot take focus.
            if (Focused == this)
                return true;
            var previous = Focused;
            Focused = this;
            previous?.RaiseLostFocus();
            RaiseGotFocus();
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content
        {
            get { return Get<object>(); }
            set { SetChild(value); }
        }

        internal override IEnumerable<FrameworkElement> OwnChildren
        {
            get { return Single(Content); }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content
        {
            get { return Get<UIElement>(); }
            set { SetChild(value); }
        }

        internal override IEnumerable<FrameworkElement> OwnChildren
        {
            get { return Single(Content); }
        }
    }

    public class Page : UserControl
    {
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase
    {
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked
        {
            get { return Get<bool?>(false); }
            set { Set(value); }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name != "IsChecked")
                return;
            // A null IsChecked raises Unchecked here; Silverlight raises its Indeterminate event
            // for null instead.
            if ((bool?)newValue == true)
            {
                OnChecked();
                Checked?.Invoke(this, new RoutedEventArgs());
            }
            else
                Unchecked?.Invoke(this, new RoutedEventArgs());
        }

        internal virtual void OnChecked()
        {
        }

        internal virtual void Toggle()
        {
            IsChecked = IsChecked != true;
        }

        internal override void OnClick()
        {
            Toggle();
            base.OnClick();
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    /// <summary>Checking one unchecks the others of its group under the same parent.</summary>
    public class RadioButton : ToggleButton
    {
        public string GroupName { get { return Get<string>(); } set { Set(value); } }

        internal override void OnChecked()
        {
            var parent = Parent as FrameworkElement;
            if (parent == null)
                return;
            // Only siblings under the same parent are unchecked here, whereas in Silverlight
            // buttons sharing a GroupName form one group wherever they sit under the same root.
            foreach (var other in parent.LogicalChildren.OfType<RadioButton>())
                if (other != this && other.GroupName == GroupName)
                    other.IsChecked = false;
        }

        internal override void Toggle()
        {
            IsChecked = true;
        }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get { return Get(""); } set { Set(value ?? ""); } }
        public double FontSize { get { return Get(20.0); } set { Set(value); } }
        public FontFamily FontFamily { get { return Get<FontFamily>(); } set { Set(value); } }
        public Brush Foreground { get { return Get<Brush>(); } set { Set(value); } }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    /// <summary>Setting Text raises TextChanged, even when the text stays the same, as the phone's text box does.</summary>
    public class TextBox : Control
    {
        public string Text
        {
            get { return Get(""); }
            set
            {
                Set(value ?? "");
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        public int SelectionStart { get { return Get(0); } set { Set(value); } }
        public InputScope InputScope { get { return Get<InputScope>(); } set { Set(value); } }

        public event TextChangedEventHandler TextChanged;
    }

    public class Slider : Control
    {
        public double Value { get { return Get(0.0); } set { Set(Math.Max(Minimum, Math.Min(Maximum, value))); } }
        public double Minimum { get { return Get(0.0); } set { Set(value); } }
        public double Maximum { get { return Get(10.0); } set { Set(value); } }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get { return Get(false); } set { Set(value); } }
    }

    /// <summary>A list that adopts what is put in it and releases what is taken out.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement.Adopt(owner, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            FrameworkElement.Release(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            items.ForEach(FrameworkElement.Release);
        }

        protected override void SetItem(int index, UIElement item)
        {
            FrameworkElement.Release(this[index]);
            base.SetItem(index, item);
            FrameworkElement.Adopt(owner, item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get { return Get<Brush>(); } set { Set(value); } }

        internal override IEnumerable<FrameworkElement> OwnChildren
        {
            get { return Children.OfType<FrameworkElement>(); }
        }
    }

    public class Grid : Panel
    {
    }

    /// <summary>Grid rows and columns are kept, not laid out.</summary>
    public class RowDefinition : DependencyObject
    {
    }

    public class ColumnDefinition : DependencyObject
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public UIElement Child
        {
            get { return Get<UIElement>(); }
            set { SetChild(value); }
        }

        public Brush Background { get { return Get<Brush>(); } set { Set(value); } }

        internal override IEnumerable<FrameworkElement> OwnChildren
        {
            get { return Single(Child); }
        }
    }

    /// <summary>Nothing is laid out, so there is nothing to scroll.</summary>
    public class ScrollViewer : ContentControl
    {
        public double ScrollableHeight { get { return 0; } }

        public void ScrollToVerticalOffset(double offset)
        {
        }

        public void ScrollToHorizontalOffset(double offset)
        {
        }
    }

    /// <summary>
    /// XAML held back and built afresh each time it is used, with the name scope, resources and
    /// event handlers of the XAML that declared it.
    /// </summary>
    public class FrameworkTemplate
    {
        internal XamlReader.Template Source;

        internal FrameworkElement Build(object dataContext)
        {
            var root = Source.Build();
            if (root != null)
                root.DataContext = dataContext;
            return root;
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return Source.Build();
        }
    }

    public class ItemsPanelTemplate : FrameworkTemplate
    {
    }

    public class ItemCollection : ObservableCollection<object>
    {
    }

    /// <summary>
    /// Shows Items, or else ItemsSource, each item realised once through ItemTemplate with the item
    /// as its data context (an element item is shown as itself), and kept in step with the
    /// collection's changes.
    /// </summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        readonly List<FrameworkElement> containers = new List<FrameworkElement>();
        INotifyCollectionChanged watched;

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += (sender, e) => Regenerate();
        }

        public ItemCollection Items { get; private set; }
        public DataTemplate ItemTemplate { get { return Get<DataTemplate>(); } set { Set(value); Regenerate(); } }
        /// <summary>
        /// ItemsPanel is only stored here: containers are adopted straight into the control and no
        /// panel is built from the template, unlike Silverlight, which hosts the items in that
        /// panel.
        /// </summary>
        public ItemsPanelTemplate ItemsPanel { get { return Get<ItemsPanelTemplate>(); } set { Set(value); } }

        public IEnumerable ItemsSource
        {
            get { return Get<IEnumerable>(); }
            set
            {
                if (watched != null)
                    watched.CollectionChanged -= OnSourceChanged;
                Set(value);
                watched = value as INotifyCollectionChanged;
                if (watched != null)
                    watched.CollectionChanged += OnSourceChanged;
                Regenerate();
            }
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Regenerate();
        }

        internal virtual IEnumerable<object> ShownItems
        {
            // When ItemsSource is set, Items is ignored here, whereas Silverlight refuses to set
            // ItemsSource while Items holds entries and throws InvalidOperationException.
            get { return ItemsSource != null ? ItemsSource.Cast<object>() : Items; }
        }

        internal IList<FrameworkElement> Containers
        {
            get { return containers; }
        }

        internal override IEnumerable<FrameworkElement> OwnChildren
        {
            get { return containers; }
        }

        internal void Regenerate()
        {
            containers.ForEach(Release);
            containers.Clear();
            foreach (object item in ShownItems.ToList())
            {
                var container = CreateContainer(item);
                if (container == null)
                    continue;
                containers.Add(container);
                Adopt(this, container);
            }
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged()
        {
        }

        /// <summary>
        /// A ListBox makes no ListBoxItem wrappers here, whereas Silverlight wraps each item of a
        /// ListBox that is not already a ListBoxItem in one.
        /// </summary>
        internal virtual FrameworkElement CreateContainer(object item)
        {
            if (item is FrameworkElement)
                return (FrameworkElement)item;
            if (ItemTemplate != null)
                return ItemTemplate.Build(item);
            return new TextBlock { Text = Convert.ToString(item), DataContext = item };
        }

        /// <summary>The item that a container (or an element inside one) shows.</summary>
        internal object ItemOf(FrameworkElement element)
        {
            for (var e = element; e != null; e = e.Parent as FrameworkElement)
            {
                int index = containers.IndexOf(e);
                if (index >= 0)
                    return ShownItems.ElementAt(index);
            }
            return null;
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>A list with one selected item; SelectedIndex and SelectedItem follow each other.</summary>
    public class Selector : ItemsControl
    {
        internal virtual IEnumerable<object> SelectableItems
        {
            get { return ShownItems; }
        }

        public int SelectedIndex
        {
            get { return Get(-1); }
            set
            {
                var items = SelectableItems.ToList();
                object old = SelectedItem;
                Set(value);
                Set(value >= 0 && value < items.Count ? items[value] : null, "SelectedItem");
                if (!Equals(old, SelectedItem))
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Listed(old), Listed(SelectedItem)));
            }
        }

        public object SelectedItem
        {
            get { return Get<object>(); }
            set { SelectedIndex = SelectableItems.ToList().IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        static IList Listed(object item)
        {
            return item == null ? new List<object>() : new List<object> { item };
        }
    }

    public class ListBox : Selector
    {
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
