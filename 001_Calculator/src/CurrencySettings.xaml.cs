using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Calculator
{
    /// <summary>
    /// Shows settings that are relevant to the currency converter
    /// </summary>
    public partial class CurrencySettings : UserControl
    {
        // Constructor
        public CurrencySettings()
        {
            // The slider and checkbox carry no logic here; their values are handled by whatever
            // hosts this control.
            InitializeComponent();

        }
    }
}
