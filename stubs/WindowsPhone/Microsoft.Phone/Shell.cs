// Stand-in for Microsoft.Phone.Shell: the app bar, system tray, life-cycle service and Start tiles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using PhoneStandIn;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }

    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        ApplicationBarMode Mode { get; set; }
    }

    [System.Windows.Markup.ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            // Plain lists with no limit, while the phone's application bar throws once more than
            // four icon buttons are added.
            Buttons = new ArrayList();
            MenuItems = new ArrayList();
            IsVisible = true;
            IsMenuEnabled = true;
        }

        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public ApplicationBarMode Mode { get; set; }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }
        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    /// <summary>The tray's text: the phone notes each text it shows, since the app may hide it again before the screen is printed.</summary>
    public class ProgressIndicator : DependencyObject
    {
        public string Text { get { return Get<string>(); } set { Set(value); } }

        public bool IsVisible
        {
            get { return Get(false); }
            set
            {
                Set(value);
                if (value)
                    Handset.Current.Tray.Add(Text);
            }
        }

        public bool IsIndeterminate { get { return Get(false); } set { Set(value); } }
    }

    /// <summary>The tray of the page being shown: its progress indicator is the one the page declares.</summary>
    public static class SystemTray
    {
        public static bool IsVisible { get; set; }

        public static ProgressIndicator ProgressIndicator
        {
            get { return GetProgressIndicator(CurrentPage); }
            set { CurrentPage?.Store("SystemTray.ProgressIndicator", value); }
        }

        public static ProgressIndicator GetProgressIndicator(DependencyObject element)
        {
            return (ProgressIndicator)element?.GetValue("SystemTray.ProgressIndicator");
        }

        static DependencyObject CurrentPage
        {
            get { return (Application.Current.RootVisual as PhoneApplicationFrame)?.Content as DependencyObject; }
        }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool preserved)
        {
            IsApplicationInstancePreserved = preserved;
        }

        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>Raises the app's life-cycle events when the phone launches, leaves, resumes or closes it.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; internal set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated(bool preserved)
        {
            Activated?.Invoke(this, new ActivatedEventArgs(preserved));
        }

        internal void RaiseDeactivated()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        internal void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
    }

    /// <summary>The WP8 tile data, which the app reaches by reflection.</summary>
    public class FlipTileData : ShellTileData
    {
        public Uri SmallBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public string WideBackContent { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
    }

    /// <summary>
    /// A tile on the phone's Start screen. The phone starts with the app's own tile; Create pins
    /// another and Update changes the text on a tile's back (a field left null stays as it was).
    /// </summary>
    public class ShellTile
    {
        internal ShellTile(Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        public Uri NavigationUri { get; private set; }
        internal string Title, BackTitle, BackContent, WideBackContent;

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return Handset.Current.Tiles.ToList(); }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            // A second tile with the same navigation address is simply added here. The phone
            // throws InvalidOperationException for it, and pinning a tile there also takes the
            // user out of the app.
            var tile = new ShellTile(navigationUri);
            tile.Update(initialData);
            Handset.Current.Tiles.Add(tile);
        }

        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            // supportsWideTile is ignored, whereas the phone shows the wide size only when it is
            // true.
            Create(navigationUri, initialData);
        }

        public void Update(ShellTileData data)
        {
            // Only the text fields are kept; every image address in the tile data is dropped,
            // though the phone shows them on the tile.
            Title = data.Title ?? Title;
            BackTitle = data.BackTitle ?? BackTitle;
            BackContent = data.BackContent ?? BackContent;
            WideBackContent = (data as FlipTileData)?.WideBackContent ?? WideBackContent;
            if (!Handset.Current.ChangedTiles.Contains(this))
                Handset.Current.ChangedTiles.Add(this);
        }

        public override string ToString()
        {
            return NavigationUri + " [" + Title + "] back: " + BackTitle + " | " + (BackContent ?? "").Replace("\n", " / ");
        }
    }
}
