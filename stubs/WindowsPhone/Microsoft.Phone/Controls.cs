// Stand-in for Microsoft.Phone.Controls: the phone's frame, pages, navigation and Pivot.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using PhoneStandIn;

namespace System.Windows.Navigation
{
    /// <summary>
    /// The phone's NavigationEventArgs carries the Uri, Content and NavigationMode of the
    /// navigation; this stub's carries nothing, so a page cannot tell a back navigation from a
    /// forward one here.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    /// <summary>
    /// The phone's NavigationFailedEventArgs also gives the Exception and the Uri; in this stub the
    /// handler only sees Handled.
    /// </summary>
    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Shows one page at a time. Navigate builds the page whose .xaml lies at the address (with
    /// its query string), GoBack returns to the page kept before it; both run on the UI queue, as
    /// the phone's navigation does.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            Service = new NavigationService(this);
            Handset.Current.Frame = this;
        }

        internal NavigationService Service { get; private set; }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                PhoneApplicationPage page;
                try
                {
                    page = CreatePage(source);
                }
                catch (Exception)
                {
                    var failed = new NavigationFailedEventArgs();
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled)
                        throw;
                    return;
                }
                // Unlike the phone, the stub calls no OnNavigatingFrom on the old page before it
                // leaves, so a navigation cannot be cancelled here.
                var old = Content as PhoneApplicationPage;
                if (old != null)
                {
                    old.NavigatedFrom(new NavigationEventArgs());
                    backStack.Push(old);
                }
                Show(page);
            });
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                var old = (PhoneApplicationPage)Content;
                var page = backStack.Pop();
                old.NavigatedFrom(new NavigationEventArgs());
                Show(page);
            });
        }

        void Show(PhoneApplicationPage page)
        {
            Content = page;
            var e = new NavigationEventArgs();
            page.NavigatedTo(e);
            Navigated?.Invoke(this, e);
        }

        /// <summary>The page class is the x:Class of the .xaml at that address in the app's assembly.</summary>
        PhoneApplicationPage CreatePage(Uri source)
        {
            string[] address = source.OriginalString.Split(new[] { '?' }, 2);
            Assembly assembly = Application.Current.GetType().Assembly;
            XElement xaml = XamlReader.Read(assembly, address[0].TrimStart('/'));
            string className = (string)xaml.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(className, true));
            var query = new Dictionary<string, string>();
            if (address.Length > 1)
                foreach (string pair in address[1].Split('&').Where(p => p != ""))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
                }
            page.NavigationContext = new NavigationContext(query);
            page.NavigationService = Service;
            return page;
        }

        /// <summary>The user leaves the app (to Start, or closing it): the page shown is navigated from, to outside the app.</summary>
        internal void Leave()
        {
            (Content as PhoneApplicationPage)?.NavigatedFrom(new NavigationEventArgs());
        }

        /// <summary>The user returns to the dormant app: the page left is navigated to again.</summary>
        internal void Return()
        {
            ((PhoneApplicationPage)Content).NavigatedTo(new NavigationEventArgs());
        }

        /// <summary>The back key: the page may cancel it; else the frame goes back, or the app closes at its first page.</summary>
        internal bool BackKey()
        {
            var page = Content as PhoneApplicationPage;
            var e = new CancelEventArgs();
            page?.BackKey(e);
            if (e.Cancel)
                return true;
            if (!CanGoBack)
                return false;
            GoBack();
            return true;
        }
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            State = new Dictionary<string, object>();
        }

        /// <summary>
        /// A plain dictionary that can be read at any time and is lost with the page, unlike the
        /// phone's State. The phone's State throws outside the span from OnNavigatedTo to
        /// OnNavigatedFrom and is kept while the app is dormant.
        /// </summary>
        public IDictionary<string, object> State { get; private set; }
        public NavigationContext NavigationContext { get; internal set; }
        public NavigationService NavigationService { get; internal set; }
        public IApplicationBar ApplicationBar { get { return Get<IApplicationBar>(); } set { Set(value); } }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void BackKey(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get { return Get<object>(); } set { Set(value); } }
    }

    public class PivotItemEventArgs : EventArgs
    {
        internal PivotItemEventArgs(PivotItem item)
        {
            Item = item;
        }

        public PivotItem Item { get; private set; }
    }

    /// <summary>
    /// Its items are PivotItems; selecting one (and the pivot's own Loaded) raises
    /// LoadingPivotItem at once and LoadedPivotItem from the UI queue.
    /// </summary>
    public class Pivot : Selector
    {
        public Pivot()
        {
            Set(0, "SelectedIndex");
            SelectionChanged += (sender, e) =>
            {
                if (IsInTree)
                    LoadItem();
            };
        }

        public object Title { get { return Get<object>(); } set { Set(value); } }
        public bool IsLocked { get { return Get(false); } set { Set(value); } }

        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;

        internal override void OnLoaded()
        {
            base.OnLoaded();
            LoadItem();
        }

        internal override void OnItemsChanged()
        {
            if (SelectedItem == null && SelectedIndex >= 0)
                Set(ShownItems.ElementAtOrDefault(SelectedIndex), "SelectedItem");
        }

        void LoadItem()
        {
            var item = SelectedItem as PivotItem;
            if (item == null)
                return;
            LoadingPivotItem?.Invoke(this, new PivotItemEventArgs(item));
            Dispatcher.BeginInvoke(() => LoadedPivotItem?.Invoke(this, new PivotItemEventArgs(item)));
        }
    }
}
