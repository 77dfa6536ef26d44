// Stand-in for Silverlight's Application, Deployment, MessageBox, Clipboard and the phone theme's resources.
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using PhoneStandIn;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        UIElement rootVisual;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            foreach (var pair in Theme)
                Resources.Add(pair.Key, pair.Value);
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public static Application Current { get; internal set; }
        public ResourceDictionary Resources { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public SilverlightHost Host { get; private set; }

        /// <summary>What the phone shows: setting it puts the element (a frame) into the shown tree.</summary>
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                rootVisual = value;
                (value as FrameworkElement)?.EnterTree();
            }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal bool RaiseUnhandledException(Exception exception)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(exception);
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlReader.LoadComponent(component, resourceLocator);
        }

        /// <summary>The phone theme's resources that the app's views and code read (dark theme, blue accent).</summary>
        internal static readonly ResourceDictionary Theme = new ResourceDictionary
        {
            { "PhoneAccentBrush", new SolidColorBrush(Color.FromArgb(255, 27, 161, 226)) },
            { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) },
            { "PhoneBackgroundBrush", new SolidColorBrush(Colors.Black) },
            { "PhoneContrastBackgroundBrush", new SolidColorBrush(Colors.White) },
            { "PhoneContrastForegroundBrush", new SolidColorBrush(Colors.Black) },
            { "PhoneSubtleBrush", new SolidColorBrush(Color.FromArgb(153, 255, 255, 255)) },
            { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
            { "PhoneFontSizeNormal", 20.0 },
            { "PhoneTextNormalStyle", new Style() },
            { "PhoneTextSubtleStyle", new Style() },
            { "PhoneTextLargeStyle", new Style() },
            { "PhoneTextTitle1Style", new Style() },
            { "PhoneTextAccentStyle", new Style() },
        };
    }

    /// <summary>The running app's deployment: its UI thread's dispatcher.</summary>
    public class Deployment
    {
        internal Deployment()
        {
            Dispatcher = new Dispatcher();
        }

        public static Deployment Current { get; internal set; }
        public Dispatcher Dispatcher { get; private set; }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    /// <summary>The phone shows the box and the UI thread waits until the user answers it.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var buttons = button == MessageBoxButton.OK ? new[] { "ok" } : new[] { "ok", "cancel" };
            int? answer = Handset.Current.ShowModal(caption, messageBoxText, buttons);
            if (answer == 0)
                return MessageBoxResult.OK;
            return button == MessageBoxButton.OK ? MessageBoxResult.None : MessageBoxResult.Cancel;
        }
    }

    /// <summary>The phone's clipboard: it keeps the last text set.</summary>
    public static class Clipboard
    {
        public static void SetText(string text)
        {
            Handset.Current.ClipboardText = text;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        /// <summary>
        /// The flag is only stored here; on the phone, setting it to true shows the frame-rate
        /// counters on the screen.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}
