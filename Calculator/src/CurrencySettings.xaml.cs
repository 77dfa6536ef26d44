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
            // The slider and check boxes carry no logic here; the XAML binds them two-way to
            // Currency_Settings.
            InitializeComponent();

        }
    }
}
