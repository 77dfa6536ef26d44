/*
 * Holds one history entry that pairs an equation string with its long result. Only Opacity raises
 * notifications.
 */
namespace CalculatorLibrary
{
    public class Long_History : ObservableOpacityItem
    {
        public Long_History(string equation, long result)
        {
            Equation = equation;
            Result = result;
        }
        public Long_History() { }
        public string Equation { get; set; }
        public long Result { get; set; }
    }
}
