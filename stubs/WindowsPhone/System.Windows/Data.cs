// Stand-in for Silverlight's data binding (System.Windows.Data): Binding, converters and CollectionViewSource.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Data
{
    /// <summary>
    /// OneTime is absent here, whereas Silverlight's BindingMode also has OneTime.
    /// </summary>
    public enum BindingMode { OneWay, TwoWay }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public BindingMode Mode { get; set; }
        public string ElementName { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        /// <summary>Turns a value (often XAML text) into the type of the property it is given to.</summary>
        internal static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            var text = value as string;
            if (text != null)
            {
                if (type.IsEnum)
                    return Enum.Parse(type, text);
                if (typeof(Brush).IsAssignableFrom(type))
                    return new SolidColorBrush(Color.Parse(text));
                if (type == typeof(Color))
                    return Color.Parse(text);
                if (type == typeof(Uri))
                    return new Uri(text, UriKind.RelativeOrAbsolute);
                if (type == typeof(FontFamily))
                    return new FontFamily(text);
                if (type == typeof(Input.InputScope))
                    return new Input.InputScope { Names = { new Input.InputScopeName { NameValue = (Input.InputScopeNameValue)Enum.Parse(typeof(Input.InputScopeNameValue), text) } } };
                if (text == "Auto" && type == typeof(double))
                    return double.NaN;
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// Keeps one property of an element equal to a path read from its source (Source, ElementName
    /// or the data context), following changes of every object on the path; TwoWay writes changes
    /// of the property back.
    /// </summary>
    public class BindingExpression
    {
        readonly FrameworkElement target;
        readonly Binding binding;
        readonly List<Action> unsubscribe = new List<Action>();
        bool updating;

        internal BindingExpression(FrameworkElement target, string property, Binding binding)
        {
            this.target = target;
            this.binding = binding;
            TargetProperty = property;
            target.ValueChanged += OnTargetChanged;
        }

        internal string TargetProperty { get; private set; }

        string[] Segments
        {
            get
            {
                string path = binding.Path == null ? "" : binding.Path.Path;
                return path == "" || path == "." ? new string[0] : path.Split('.');
            }
        }

        object Source
        {
            get
            {
                if (binding.Source != null)
                    return binding.Source;
                if (binding.ElementName != null)
                    return target.FindName(binding.ElementName);
                if (TargetProperty == "DataContext")
                    return (target.Parent as FrameworkElement)?.DataContext;
                return target.DataContext;
            }
        }

        Type TargetType
        {
            get { return target.GetType().GetProperty(TargetProperty)?.PropertyType ?? typeof(object); }
        }

        internal void Refresh()
        {
            unsubscribe.ForEach(action => action());
            unsubscribe.Clear();

            object value = Source;
            foreach (string segment in Segments)
            {
                if (value == null)
                    break;
                Watch(value, segment);
                value = Read(value, segment);
            }
            if (value == null && Source == null && TargetType.IsValueType)
                return;
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, TargetType, binding.ConverterParameter, CultureInfo.CurrentCulture);

            updating = true;
            try
            {
                target.SetValue(TargetProperty, value);
            }
            finally
            {
                updating = false;
            }
        }

        void Watch(object source, string property)
        {
            var notifying = source as INotifyPropertyChanged;
            if (notifying != null)
            {
                PropertyChangedEventHandler handler = (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == property)
                        Refresh();
                };
                notifying.PropertyChanged += handler;
                unsubscribe.Add(() => notifying.PropertyChanged -= handler);
            }
            var element = source as DependencyObject;
            if (element != null)
            {
                Action<string> handler = name =>
                {
                    if (name == property)
                        Refresh();
                };
                element.ValueChanged += handler;
                unsubscribe.Add(() => element.ValueChanged -= handler);
            }
        }

        static object Read(object source, string property)
        {
            var element = source as DependencyObject;
            if (element != null)
                return element.GetValue(property);
            return source.GetType().GetProperty(property)?.GetValue(source);
        }

        void OnTargetChanged(string property)
        {
            // Each change of the target is written back at once here, TextBox.Text included,
            // whereas Silverlight writes TextBox.Text back by default only when the box loses
            // focus.
            if (updating || property != TargetProperty || binding.Mode != BindingMode.TwoWay || Segments.Length == 0)
                return;
            object owner = Source;
            string[] segments = Segments;
            for (int i = 0; i < segments.Length - 1 && owner != null; i++)
                owner = Read(owner, segments[i]);
            if (owner == null)
                return;

            object value = target.GetValue(TargetProperty);
            string last = segments[segments.Length - 1];
            var sourceProperty = owner.GetType().GetProperty(last);
            Type sourceType = sourceProperty?.PropertyType ?? typeof(object);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, sourceType, binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (owner is DependencyObject)
                ((DependencyObject)owner).SetValue(last, value);
            else
                sourceProperty?.SetValue(owner, Binding.ConvertTo(value, sourceType));
        }
    }

    public class FilterEventArgs : EventArgs
    {
        public object Item { get; internal set; }
        public bool Accepted { get; set; }
    }

    public delegate void FilterEventHandler(object sender, FilterEventArgs e);

    /// <summary>A filtered view over Source, rebuilt by Refresh.</summary>
    public class CollectionViewSource
    {
        readonly CollectionView view;

        public CollectionViewSource()
        {
            view = new CollectionView(this);
        }

        public object Source
        {
            get { return view.SourceItems; }
            set
            {
                // Changes inside the source collection are not followed here, so only setting
                // Source or calling Refresh rebuilds the view; Silverlight's view tracks a source
                // that raises collection-change notices.
                view.SourceItems = value as IEnumerable;
                view.Refresh();
            }
        }

        public ICollectionView View
        {
            get { return view; }
        }

        public event FilterEventHandler Filter;

        internal bool Accepts(object item)
        {
            if (Filter == null)
                return true;
            var e = new FilterEventArgs { Item = item, Accepted = true };
            Filter(this, e);
            return e.Accepted;
        }

        /// <summary>
        /// This view offers only enumeration, Refresh and a Reset notice, whereas Silverlight's
        /// collection view also offers sorting, grouping and a current item.
        /// </summary>
        class CollectionView : ICollectionView
        {
            readonly CollectionViewSource owner;
            List<object> items = new List<object>();

            public CollectionView(CollectionViewSource owner)
            {
                this.owner = owner;
            }

            public IEnumerable SourceItems;

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public void Refresh()
            {
                items = SourceItems == null ? new List<object>() : SourceItems.Cast<object>().Where(owner.Accepts).ToList();
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            public IEnumerator GetEnumerator()
            {
                return items.GetEnumerator();
            }
        }
    }
}

namespace System.ComponentModel
{
    public interface ICollectionView : System.Collections.IEnumerable, System.Collections.Specialized.INotifyCollectionChanged
    {
        void Refresh();
    }
}
