using System.Windows.Controls;

namespace PhoneCalcLibrary
{
    /// <summary>
    /// A hub tile: content that tilts under the finger when pressed. The tilt only draws; taps and
    /// holds reach the page's handlers as for any element.
    /// </summary>
    public class TiltContentControl : ContentControl
    {
    }
}
