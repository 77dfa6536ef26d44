/*
 * Holds one calculator history entry, an equation string with its double result, and a subclass
 * that adds a conversion label and a converted value. Only Opacity, inherited from
 * ObservableOpacityItem, raises change notifications.
 */
namespace CalculatorLibrary
{
    public class Double_History : ObservableOpacityItem
    {
        public Double_History(string equation, double result)
        {
            Equation = equation;
            Result = result;
        }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when reading
        /// them back.
        /// </summary>
        public Double_History() { }
        public string Equation { get; set; }
        public double Result { get; set; }
    }
    public class Double_History_C : Double_History
    {
        public Double_History_C(string equation, double result, string conversion, double convertedResult)
        {
            Equation = equation;
            Result = result;
            Conversion = conversion;
            ConvertedResult = convertedResult;
        }
        public Double_History_C() { }
        public string Conversion { get; set; }
        public double ConvertedResult { get; set; }
    }
}
