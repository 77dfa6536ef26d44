// Stand-in for Silverlight's DependencyObject/DependencyProperty: a named value store that bindings can watch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Every property of the stand-in's elements lives in one store keyed by name, so bindings, styles
    /// and the XAML loader reach any of them (attached ones as "Owner.Property"), and a change of one
    /// is seen by the bindings that watch it.
    /// </summary>
    public class DependencyObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal event Action<string> ValueChanged;

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        protected T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
        {
            object value;
            return values.TryGetValue(name, out value) ? (T)value : defaultValue;
        }

        /// <summary>Stores a value; setting the value a property already has (its default too) changes nothing.</summary>
        protected void Set(object value, [CallerMemberName] string name = null)
        {
            object old;
            if (!values.TryGetValue(name, out old))
                old = GetType().GetProperty(name)?.GetValue(this);
            if (Equals(old, value) && (values.ContainsKey(name) || name != "DataContext"))
                return;
            values[name] = value;
            OnValueChanged(name, old, value);
            ValueChanged?.Invoke(name);
        }

        internal virtual void OnValueChanged(string name, object oldValue, object newValue)
        {
        }

        /// <summary>Keeps a value under a name the element's class does not declare, such as an attached property.</summary>
        internal void Store(string name, object value)
        {
            Set(value, name);
        }

        internal bool HasValue(string name)
        {
            return values.ContainsKey(name);
        }

        /// <summary>A property of the element's class by its name, else a stored value.</summary>
        internal object GetValue(string name)
        {
            var property = GetType().GetProperty(name);
            if (property != null && property.GetIndexParameters().Length == 0)
                return property.GetValue(this);
            object value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        internal void SetValue(string name, object value)
        {
            var property = GetType().GetProperty(name);
            if (property != null && property.CanWrite)
                property.SetValue(this, Data.Binding.ConvertTo(value, property.PropertyType));
            else
                Set(value, name);
        }
    }

    /// <summary>Names a property of an element, for SetBinding.</summary>
    public class DependencyProperty
    {
        internal readonly string Name;

        internal DependencyProperty(string name)
        {
            Name = name;
        }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);
}
