// Stand-in for XAML's default namespace: the CLR namespaces it names, shared by the markup compiler and the loader.
namespace XamlCompiler
{
    internal static class PresentationNamespaces
    {
        /// <summary>Searched in this order for an element of the presentation xmlns.</summary>
        internal static readonly string[] All =
        {
            "System.Windows.Controls", "System.Windows", "System.Windows.Shapes", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Controls.Primitives",
            "System.Windows.Documents", "System.Windows.Input"
        };
    }
}
