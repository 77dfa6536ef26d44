// Stand-in for Silverlight's System.Windows.Input: gestures, keys and input scopes.
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public enum Key { None, Back, Enter }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public enum InputScopeNameValue { Default, Number, Text, Search }

    [ContentProperty("Names")]
    public class InputScope
    {
        public InputScope()
        {
            Names = new List<InputScopeName>();
        }

        public List<InputScopeName> Names { get; private set; }
    }

    public class InputScopeName
    {
        public InputScopeNameValue NameValue { get; set; }
    }
}
