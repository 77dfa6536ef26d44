// Stand-in for Silverlight's System.Windows.Shapes: shapes are stored, never drawn.
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get { return Get<Brush>(); } set { Set(value); } }
    }
}
