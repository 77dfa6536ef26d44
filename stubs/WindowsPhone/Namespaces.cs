// Stand-in for namespaces of the phone's frameworks that the app imports but takes nothing from.
namespace System.Windows.Ink { internal static class Imported { } }
namespace System.Windows.Documents { internal static class Imported { } }
namespace System.Windows.Resources { internal static class Imported { } }
namespace System.Windows.Controls.Primitives { internal static class Imported { } }
namespace System.Windows.Media.Animation { internal static class Imported { } }
namespace Microsoft.Devices { internal static class Imported { } }
namespace Microsoft.Phone.Info { internal static class Imported { } }
namespace Coding4Fun.Phone.Controls.Toolkit { internal static class Imported { } }
