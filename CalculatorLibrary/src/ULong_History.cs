/*
 * Holds one history entry that pairs an equation string with its unsigned long result. Only
 * Opacity raises notifications.
 */
namespace CalculatorLibrary
{
    public class ULong_History : ObservableOpacityItem
    {
        public ULong_History(string equation, ulong result)
        {
            Equation = equation;
            Result = result;
        }
        public ULong_History() { }
        public string Equation { get; set; }
        public ulong Result { get; set; }
    }
}
