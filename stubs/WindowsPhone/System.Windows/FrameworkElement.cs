// Stand-in for Silverlight's UIElement/FrameworkElement: the element tree, names, data context, bindings and life-cycle events.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    /// <summary>
    /// Elements form a tree through Adopt and Release. Adopting a child refreshes its bindings, and
    /// if the parent is shown, the whole subtree is marked shown and Loaded is queued on the
    /// dispatcher; Release queues Unloaded in the same way. DataContext is inherited up the Parent
    /// chain, and setting it refreshes bindings down through children that do not hold their own.
    /// </summary>
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public double Opacity { get { return Get(1.0); } set { Set(value); } }
        public Visibility Visibility { get { return Get(Visibility.Visible); } set { Set(value); } }
        public bool IsHitTestVisible { get { return Get(true); } set { Set(value); } }

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> Hold;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        /// <summary>
        /// Does nothing in this stub, whereas Silverlight runs a layout pass on the element here.
        /// </summary>
        public void UpdateLayout()
        {
        }

        internal void RaiseTap(GestureEventArgs e)
        {
            Tap?.Invoke(this, e);
        }

        internal void RaiseHold(GestureEventArgs e)
        {
            Hold?.Invoke(this, e);
        }

        internal void RaiseKeyUp(Key key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs { Key = key });
        }

        internal void RaiseGotFocus()
        {
            GotFocus?.Invoke(this, new RoutedEventArgs());
        }

        internal void RaiseLostFocus()
        {
            LostFocus?.Invoke(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// An element joins the shown tree when its parent is in it: Loaded is then queued on the UI
    /// thread, as Unloaded is when it leaves. A name lookup searches the name scope of the XAML (or
    /// template) that the element came from.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        readonly List<BindingExpression> bindings = new List<BindingExpression>();
        internal Dictionary<string, object> NameScope;
        internal bool IsInTree;

        public string Name { get { return Get<string>(); } set { Set(value); } }
        public object Tag { get { return Get<object>(); } set { Set(value); } }
        public double Width { get { return Get(double.NaN); } set { Set(value); } }
        public double Height { get { return Get(double.NaN); } set { Set(value); } }
        /// <summary>
        /// These always give 0 in this stub, unlike Silverlight, where they report the size the
        /// element was given by layout.
        /// </summary>
        public double ActualWidth { get { return 0; } }
        public double ActualHeight { get { return 0; } }
        public DependencyObject Parent { get; internal set; }

        ResourceDictionary resources;

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public Style Style
        {
            get { return Get<Style>(); }
            set
            {
                Set(value);
                value?.ApplyTo(this);
            }
        }

        /// <summary>Its own value, else the one it inherits from its parent.</summary>
        public object DataContext
        {
            get { return HasValue("DataContext") ? Get<object>() : (Parent as FrameworkElement)?.DataContext; }
            set
            {
                Set(value);
                RefreshBindings();
            }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        /// <summary>Its content, children or item containers, and the context menu attached to it.</summary>
        internal IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                var menu = Get<FrameworkElement>(null, "ContextMenuService.ContextMenu");
                return menu == null ? OwnChildren : OwnChildren.Concat(new[] { menu });
            }
        }

        internal virtual IEnumerable<FrameworkElement> OwnChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        internal virtual IEnumerable<FrameworkElement> VisualChildren
        {
            get { return OwnChildren; }
        }

        public object FindName(string name)
        {
            for (DependencyObject scope = this; scope != null; scope = (scope as FrameworkElement)?.Parent)
            {
                var element = scope as FrameworkElement;
                object found;
                if (element?.NameScope != null && element.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return SetBinding(dp.Name, binding);
        }

        internal BindingExpression SetBinding(string property, Binding binding)
        {
            bindings.RemoveAll(b => b.TargetProperty == property);
            var expression = new BindingExpression(this, property, binding);
            bindings.Add(expression);
            expression.Refresh();
            return expression;
        }

        /// <summary>Re-reads the bindings of this element and of the children that inherit its data context.</summary>
        internal void RefreshBindings()
        {
            foreach (var binding in bindings.ToArray())
                binding.Refresh();
            foreach (var child in LogicalChildren.ToArray())
                if (!child.HasValue("DataContext"))
                    child.RefreshBindings();
                else
                    foreach (var binding in child.bindings.Where(b => b.TargetProperty == "DataContext").ToArray())
                        binding.Refresh();
        }

        /// <summary>Replaces the one child held under a property's name: the old child leaves, the new one is adopted.</summary>
        internal void SetChild(object child, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            Release(Get<object>(null, name));
            Set(child, name);
            Adopt(this, child);
        }

        internal static IEnumerable<FrameworkElement> Single(object child)
        {
            var element = child as FrameworkElement;
            return element == null ? Enumerable.Empty<FrameworkElement>() : new[] { element };
        }

        /// <summary>Makes this element a child of parent (or of nothing), raising Loaded/Unloaded as the shown tree changes.</summary>
        internal static void Adopt(FrameworkElement parent, object child)
        {
            var element = child as FrameworkElement;
            if (element == null)
                return;
            element.Parent = parent;
            element.RefreshBindings();
            if (parent != null && parent.IsInTree)
                element.EnterTree();
        }

        internal static void Release(object child)
        {
            var element = child as FrameworkElement;
            if (element == null)
                return;
            element.Parent = null;
            if (element.IsInTree)
                element.LeaveTree();
        }

        internal void EnterTree()
        {
            var entered = Descendants().Where(e => !e.IsInTree).ToList();
            entered.ForEach(e => e.IsInTree = true);
            Dispatcher.BeginInvoke(() =>
            {
                foreach (var element in entered)
                    if (element.IsInTree)
                        element.OnLoaded();
            });
        }

        internal void LeaveTree()
        {
            var left = Descendants().Where(e => e.IsInTree).ToList();
            left.ForEach(e => e.IsInTree = false);
            Dispatcher.BeginInvoke(() =>
            {
                foreach (var element in left)
                    if (!element.IsInTree)
                        element.Unloaded?.Invoke(element, new RoutedEventArgs());
            });
        }

        internal virtual void OnLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>This element and everything below it, parents first.</summary>
        internal IEnumerable<FrameworkElement> Descendants()
        {
            yield return this;
            foreach (var child in LogicalChildren.ToArray())
                foreach (var element in child.Descendants())
                    yield return element;
        }
    }

    /// <summary>Its setters give the element values it does not set itself.</summary>
    [System.Windows.Markup.ContentProperty("Setters")]
    public class Style
    {
        public Style()
        {
            Setters = new List<Setter>();
        }

        public List<Setter> Setters { get; private set; }

        internal void ApplyTo(DependencyObject element)
        {
            foreach (var setter in Setters)
                if (!element.HasValue(setter.Property) && element.GetType().GetProperty(setter.Property) != null)
                    element.SetValue(setter.Property, setter.Value);
        }
    }

    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }
}
