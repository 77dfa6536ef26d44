/*
 * Holds the bindable list of function entries with their font sizes.
 */
using System.Collections.ObjectModel;

namespace CalculatorLibrary
{
    public class FunctionViewModel
    {
        public ObservableCollection<FunctionViewModelItem> Collection { get; set; }
    }
}
