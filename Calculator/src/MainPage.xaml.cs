/*
 * Hosts the calculator hub: a pivot whose main item shows one of five calculators picked by
 * currentApp, next to a hub of tiles for switching calculators, pinning Start tiles and opening
 * settings, history or about. On the first load, LayoutRoot_Loaded reads licence, rates, live-tile
 * data and the saved tile collection, builds the application bar and picks currentApp from the
 * launch query string or the default setting. PivotItem_Loading then builds the calculator control
 * whenever the main item's content is null. Tapping a hub tile starts a 25 ms timer that plays a
 * cascade of turnstile animations across the tiles; the last one either shows the calculator or
 * navigates to settings. The six-entry tileCollection, addressed by fixed index, feeds the hub
 * bindings, the live-tile text and the Start tiles, and is saved to Tiles.xml when leaving the
 * page.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Navigation;
using System.Collections.ObjectModel;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.GamerServices;
using CalculatorLibrary;
using CurrencyLibrary;
using PhoneCalcLibrary;
using TranslationLibrary;

namespace Calculator
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Shown both from the trial message box callback and from the Buy Now button.
        /// </summary>
        MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
        /// <summary>
        /// Shared application object; supplies licence flags, currency rates, the rates' update
        /// time and the currency codes shown on the live tile.
        /// </summary>
        App app                                     = (Application.Current as App);
        /// <summary>
        /// Signed decides whether the programmer page is Programmer or UProgrammer, and it is
        /// compared against programmerSigned to detect a change made while away from this page.
        /// </summary>
        Programmer_Settings progSettings            = new Programmer_Settings();
        /// <summary>
        /// Position is meaning: 0 basic, 1 scientific, 2 programmer, 3 currency, 4 converter, 5
        /// settings. Code all through the page indexes by these positions, so the order must match
        /// the defaults built in ReadTiles.
        /// </summary>
        public Collection<TileItem> tileCollection  = new Collection<TileItem>();
        /// <summary>
        /// DefaultCalc holds display names such as "Basic" or "Unit Converter", which are mapped to
        /// the lower-case calculator keys in two places.
        /// </summary>
        General_Settings genSettings                = new General_Settings();
        MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
        /// <summary>
        /// Drives the tile cascade: every tick animates the tile named by tileToAnimate and then
        /// advances it to the next tile.
        /// </summary>
        DispatcherTimer dispatcherTimer             = new DispatcherTimer();
        
        /// <summary>
        /// The three bar buttons are created once, added on the first load and re-added by
        /// ResetApplicationBar.
        /// </summary>
        public ApplicationBarIconButton pinButton       = new ApplicationBarIconButton();
        public ApplicationBarIconButton settingsButton  = new ApplicationBarIconButton();
        public ApplicationBarIconButton recentButton    = new ApplicationBarIconButton();

        /// <summary>
        /// Makes the launch parameter or default calculator apply only once; it is also restored
        /// from page State, so a resumed page does not re-pick the calculator.
        /// </summary>
        bool justLaunched   = true;
        /// <summary>
        /// LayoutRoot_Loaded fires again each time the page is returned to, so the one-time setup
        /// (handlers, bar buttons, timer hookup) is guarded by this flag to avoid doing it twice.
        /// </summary>
        bool firstLoad      = true;
        /// <summary>
        /// Element name of the next tile to animate; an empty value matches no case in the tick
        /// switch, so the cascade does nothing more until a tap sets it again.
        /// </summary>
        string tileToAnimate;
        /// <summary>
        /// Key of the calculator in the main pivot item; also used as the "parameter=" value in
        /// Start tile URIs and in the settings URI.
        /// </summary>
        public string currentApp = "basic";
        /// <summary>
        /// Target of the running cascade, either a calculator key or "settings"; the tick and
        /// PostAnimationLogic skip this tile and animate it last, and its completion ends the
        /// cascade.
        /// </summary>
        string currentAppTemp;
        /// <summary>
        /// Value of progSettings.Signed seen on the previous load, used to rebuild the programmer
        /// page when it changes.
        /// </summary>
        bool programmerSigned;
        
        public string clipboardNumber;
        /// <summary>
        /// Set just before navigating to settings or about and kept in State across navigation.
        /// </summary>
        public bool navigatedToSettings;
        /// <summary>
        /// Set just before navigating to a history page and kept in State across navigation.
        /// </summary>
        public bool navigatedToRecent;

        // Constructor
        public MainPage()
        {
            InitializeComponent();
        }

        #region Tile Management

        /// <summary>
        /// Rebinds the hub tile for name, builds Start tile data for it, updates a pinned tile with
        /// that key or creates one when create is true, and mirrors the back text onto the app's
        /// primary tile when name is the default calculator. With IsTargetedVersion true it builds
        /// FlipTileData through reflection; otherwise it builds StandardTileData. Every exception
        /// is swallowed, so a missing type, a short tileCollection or a failed create leaves the
        /// tiles as they were without any error. A name outside the five keys matches no case,
        /// which leaves the tile data unfilled.
        /// </summary>
        public void UpdateTiles(string name, bool create)
        {
            // Update the individual tiles.
            try
            {
                // Rebinding makes the hub tile show the item's current Message; the index follows
                // the fixed tileCollection order.
                switch (name)
                {
                    case "basic":
                        basic.DataContext = tileCollection[0];
                        break;
                    case "scientific":
                        scientific.DataContext = tileCollection[1];
                        break;
                    case "programmer":
                        programmer.DataContext = tileCollection[2];
                        break;
                    case "currency":
                        currency.DataContext = tileCollection[3];
                        break;
                    case "converter":
                        converter.DataContext = tileCollection[4];
                        break;
                }

                // Find out which tile is on the hub tile.
                string hubTile = "";
                // An unmatched DefaultCalc leaves hubTile empty, so no calculator name equals it
                // and the primary tile is left alone.
                switch (genSettings.DefaultCalc)
                {
                    case "Basic":
                        hubTile = "basic";
                        break;
                    case "Scientific":
                        hubTile = "scientific";
                        break;
                    case "Programmer":
                        hubTile = "programmer";
                        break;
                    case "Currency Converter":
                        hubTile = "currency";
                        break;
                    case "Unit Converter":
                        hubTile = "converter";
                        break;
                }

                // The flip-tile types are looked up by name at run time, so this code needs no
                // compile-time reference to them; if a lookup returns null, the resulting
                // exception lands in the outer catch.
                if (app.IsTargetedVersion)
                {
                    // WP8 in WP7 application, using reflection.
                    Type flipTileDataType = Type.GetType("Microsoft.Phone.Shell.FlipTileData, Microsoft.Phone");
                    Type shellTileType = Type.GetType("Microsoft.Phone.Shell.ShellTile, Microsoft.Phone");
                    // Created with its parameterless constructor; every value is then written
                    // through SetProperty.
                    object tileData =
						flipTileDataType.GetConstructor(new Type[] { }).Invoke(null);
                    
                    // Kept for copying onto the primary tile later; wideBackContent is only filled
                    // for currency, so the other calculators give it an empty wide back.
                    string backTitle = "";
                    string backContent = "";
                    string wideBackContent = "";
                    switch (name)
                    {
                        case "basic":
                            SetTileDataWP8(tileData, AppResources.TileBasic, "Red", AppResources.TileBasic, tileCollection[0]);
                            backTitle = AppResources.TileBasic;
                            backContent = tileCollection[0].Message;
                            break;
                        case "scientific":
                            SetTileDataWP8(tileData, AppResources.TileScientific, "Green", AppResources.TileScientific, tileCollection[1]);
                            backTitle = AppResources.TileScientific;
                            backContent = tileCollection[1].Message;
                            break;
                        case "programmer":
                            SetTileDataWP8(tileData, AppResources.TileProgrammer, "Blue", AppResources.TileProgrammer, tileCollection[2]);
                            backTitle = AppResources.TileProgrammer;
                            backContent = tileCollection[2].Message;
                            break;
                        case "currency":
                            // For currency, the back title is the rates' update time as "HH:mm"
                            // (e.g. 14:05) followed by the short date in the current culture,
                            // rather than the calculator's name.
                            SetTileDataWP8(tileData, AppResources.TileCurrency, "Mango", app.updateTime.ToString("HH:mm") + " " + app.updateTime.ToShortDateString(), tileCollection[3]);
                            backTitle = AppResources.TileCurrency;
                            backContent = tileCollection[3].Message;
                            wideBackContent = tileCollection[3].WideMessage;
                            break;
                        case "converter":
                            SetTileDataWP8(tileData, AppResources.TileUnit, "Purple", AppResources.TileUnit, tileCollection[4]);
                            backTitle = AppResources.TileUnit;
                            backContent = tileCollection[4].Message;
                            break;
                    }

                    // Find if there is a tile already pinned.
                    var currentTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("parameter=" + name));
                    // Pinned tiles are found by "parameter=" plus the key inside their navigation
                    // URI, the same form that the create branch builds.
                    if (currentTile != null)
                    {
                        // Update the tile.
						shellTileType.GetMethod("Update").Invoke(currentTile, new object[] { tileData });
                    }
                    else if (create)
                    {
                        // Create a new tile.
                        MethodInfo m = shellTileType.GetMethod("Create",
                            new Type[] { typeof(Uri), typeof(ShellTileData), typeof(bool) });
                        // The overload with a bool is resolved by its exact parameter types;
                        // passing true allows the new tile to be resized to wide.
                        m.Invoke(null, new object[] { new Uri("/MainPage.xaml?parameter=" + name, UriKind.Relative), tileData, true });
                    }

                    // Find the tile that is on the Start screen.
                    var activeTile = ShellTile.ActiveTiles.First();

                    // If the hub tile is available, update it.
                    if (activeTile != null && name == hubTile)
                    {
						// A fresh object is used so the primary tile keeps the plain app logos on
						// its front and only receives the calculator's back title and content.
						object hubTileData = flipTileDataType.GetConstructor(new Type[] { }).Invoke(null);
                        SetProperty(hubTileData, "BackTitle", backTitle);
                        SetProperty(hubTileData, "BackContent", backContent);
                        SetProperty(hubTileData, "WideBackContent", wideBackContent);
                        SetProperty(hubTileData, "SmallBackgroundImage", new Uri("/Logos/Logo99.png", UriKind.Relative));
                        SetProperty(hubTileData, "WideBackgroundImage", new Uri("/Logos/Logo432x210.png", UriKind.Relative));
                        SetProperty(hubTileData, "BackBackgroundImage", new Uri("", UriKind.Relative));
                        SetProperty(hubTileData, "WideBackBackgroundImage", new Uri("", UriKind.Relative));

                        // The primary tile is taken as the first entry of ActiveTiles; if that
                        // list were empty, First would throw and the catch would end the update.
                        shellTileType.GetMethod("Update").Invoke(activeTile, new object[] { hubTileData });
                    }
                }
                else
                {
                    // WP7 tiles.
                    StandardTileData standardTileData = new StandardTileData();
                    // Here only the front image and back title and content are set, because
                    // StandardTileData has no small or wide images.
                    switch (name)
                    {
                        case "basic":
                            standardTileData = SetTileData(AppResources.TileBasic, "Red",
                                AppResources.TileBasic, tileCollection[0].Message);
                            break;
                        case "scientific":
                            standardTileData = SetTileData(AppResources.TileScientific, "Green",
                                AppResources.TileScientific, tileCollection[1].Message);
                            break;
                        case "programmer":
                            standardTileData = SetTileData(AppResources.TileProgrammer, "Blue",
                                AppResources.TileProgrammer, tileCollection[2].Message);
                            break;
                        case "currency":
                            standardTileData = SetTileData(AppResources.TileCurrency, "Mango",
                                app.updateTime.ToString("HH:mm") + " " + app.updateTime.ToShortDateString(), tileCollection[3].Message);
                            break;
                        case "converter":
                            standardTileData = SetTileData(AppResources.TileUnit, "Purple",
                                AppResources.TileUnit, tileCollection[4].Message);
                            break;
                    }

                    // Find if there is a tile already pinned.
                    var currentTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("parameter=" + name));
                    if (currentTile != null)
                    {
                        // Update the tile.
                        currentTile.Update(standardTileData);
                    }
                    else if (create)
                    {
                        // Create a new tile.
                        ShellTile.Create(new Uri("/MainPage.xaml?parameter=" + name, UriKind.Relative), standardTileData);
                    }

                    // Find the tile that is on the Start screen.
                    var activeTile = ShellTile.ActiveTiles.First();

                    // If the hub tile is available, update it.
                    if (activeTile != null && name == hubTile)
                    {
                        // Only the back title and content are copied, so the primary tile's front
                        // stays as it is.
                        StandardTileData hubTileData = new StandardTileData();
                        hubTileData.BackTitle = standardTileData.BackTitle;
                        hubTileData.BackContent = standardTileData.BackContent;
                        activeTile.Update(hubTileData);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a standard tile from a colour name, e.g. "Red" gives "/Logos/Logo210_Red.png" on
        /// the front and "/Logos/Background210_Red.png" on the back. The back side is filled only
        /// when backContent is non-empty; otherwise the back title and content are set empty.
        /// </summary>
        private StandardTileData SetTileData(string title, string colour, string backTitle, string backContent)
        {
            StandardTileData tileData = new StandardTileData();
            tileData.Title = title;
            tileData.BackgroundImage = new Uri("/Logos/Logo210_" + colour + ".png", UriKind.Relative);
            if (!String.IsNullOrEmpty(backContent))
            {
                tileData.BackTitle = backTitle;
                tileData.BackContent = backContent;
                tileData.BackBackgroundImage = new Uri("/Logos/Background210_" + colour + ".png", UriKind.Relative);
            }
            else
            {
                tileData.BackTitle = "";
                tileData.BackContent = "";
                tileData.BackBackgroundImage = new Uri("", UriKind.Relative);
            }
            return tileData;
        }
        
        /// <summary>
        /// Fills the reflection-built tile object for small, medium and wide sizes from the colour
        /// name, e.g. "Blue" gives "/Logos/Logo99_Blue.png", "/Logos/Logo210_Blue.png" and
        /// "/Logos/Logo432x210_Blue.png". The back uses tileItem.Message and WideMessage only when
        /// Message is non-empty; otherwise the back texts are set empty.
        /// </summary>
        private void SetTileDataWP8(object tileData, string title, string colour, string backTitle, TileItem tileItem)
        {
            SetProperty(tileData, "Title", title);
            SetProperty(tileData, "SmallBackgroundImage", new Uri("/Logos/Logo99_" + colour + ".png", UriKind.Relative));
            SetProperty(tileData, "BackgroundImage", new Uri("/Logos/Logo210_" + colour + ".png", UriKind.Relative));
            SetProperty(tileData, "WideBackgroundImage", new Uri("/Logos/Logo432x210_" + colour + ".png", UriKind.Relative));
            if (!String.IsNullOrEmpty(tileItem.Message))
            {
                SetProperty(tileData, "BackTitle", backTitle);
                SetProperty(tileData, "BackContent", tileItem.Message);
                SetProperty(tileData, "WideBackContent", tileItem.WideMessage);
                SetProperty(tileData, "BackBackgroundImage", new Uri("/Logos/Background210_" + colour + ".png", UriKind.Relative));
                SetProperty(tileData, "WideBackBackgroundImage", new Uri("/Logos/Background432x210_" + colour + ".png", UriKind.Relative));
            }
            else
            {
                SetProperty(tileData, "BackTitle", "");
                SetProperty(tileData, "BackContent", "");
                SetProperty(tileData, "WideBackContent", "");
                SetProperty(tileData, "BackBackgroundImage", new Uri(colour + ".png", UriKind.Relative));
                SetProperty(tileData, "WideBackBackgroundImage", new Uri(colour + ".png", UriKind.Relative));
            }
        }
        
        /// <summary>
        /// Finds a public property by name and calls its setter; an unknown name yields null and
        /// throws, which UpdateTiles catches.
        /// </summary>
        private static void SetProperty(object instance, string name, object value)
        {
			instance.GetType().GetProperty(name).GetSetMethod().Invoke(instance, new object[] { value });
        }

        #endregion

        #region Event Handling
        
        /// <summary>
        /// Runs on every load of the page. The first-load block does one-time setup; the rest
        /// (expiry panel, currency tile refresh, programmer reload, restoring opacity) repeats each
        /// time the page comes back into view.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Do on first load.
            if (firstLoad == true)
            {
                // The licence must be checked before IsTrial and HasExpired are read below, and
                // rates and live-tile codes must be loaded before UpdateCurrencyHubTile divides
                // rates later in this method.
                app.SaveAppStatus();
                app.CheckLicense();
                app.ReadRates();

                app.ReadLiveTileData();

                // The background agent is only started for a full licence.
                if (app.IsTrial == false)
                    app.StartPeriodicAgent();

                // BeginShowMessageBox cannot run while another Guide dialog is showing, hence the
                // IsVisible check. The buttons are Continue at index 0 and Buy Now at index 1,
                // which TrialMessageBoxClosed relies on.
                if (app.IsTrial == true && app.HasExpired == false && !Guide.IsVisible)
                {
                    // Message box for the middle of the trial.
                    Guide.BeginShowMessageBox(AppResources.AppTitlePro,
                                              AppResources.MessageBoxThankYou + " " + ShowTimeToExpiration(),
                                              new string[] { AppResources.MessageBoxContinue, AppResources.MessageBoxBuyNow },
                                              1,
                                              MessageBoxIcon.None,
                                              new AsyncCallback(TrialMessageBoxClosed),
                                              null);
                }

                // Tile stuff.
                ReadTiles();

                // Assign the updated DataContext for the tiles.
                basic.DataContext = tileCollection[0];
                // Currency is not bound here; UpdateCurrencyHubTile does it further down after
                // building the currency message.
                scientific.DataContext = tileCollection[1];
                programmer.DataContext = tileCollection[2];
                converter.DataContext = tileCollection[4];
                settings.DataContext = tileCollection[5];

                // Start the dispatcher timer.
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(25);
                // Attached only inside the first-load block, so repeated loads do not add the
                // handler twice.
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);

                // Check if the programmer page setting has changed.
                programmerSigned = progSettings.Signed;
                
                // Set the tags, icons and event handlers for application bar buttons.
                pinButton.IconUri = new Uri("/Images/ApplicationBar.Pin.png", UriKind.RelativeOrAbsolute);
                pinButton.Text = AppResources.AppBarPin;
                pinButton.Click += new EventHandler(Pin_Click);

                settingsButton.IconUri = new Uri("/Images/ApplicationBar.Settings.png", UriKind.RelativeOrAbsolute);
                settingsButton.Text = AppResources.AppBarSettings;
                settingsButton.Click += new EventHandler(Settings_Click);

                recentButton.IconUri = new Uri("/Images/ApplicationBar.Folder.png", UriKind.RelativeOrAbsolute);
                recentButton.Text = AppResources.AppBarRecent;
                recentButton.Click += new EventHandler(History_Click);

                // Add buttons to the application bar.
                ApplicationBar.Buttons.Add(pinButton);
                ApplicationBar.Buttons.Add(settingsButton);
                ApplicationBar.Buttons.Add(recentButton);

                // Check if the app has just launched.
                if (justLaunched == true)
                {
                    // Check if there are any parameters passed.
                    if (NavigationContext.QueryString.Keys.Count() > 0)
                    {
                        // Read the parameter and navigate to the selected calculator.
                        currentApp = NavigationContext.QueryString["parameter"];
                    }
                    else // Open the pivot based on the setting
                    {
                        // Used when no query string is present, i.e. when launching from the app's
                        // own tile; an unknown setting keeps the initial "basic".
                        switch (genSettings.DefaultCalc)
                        {
                            case "Basic":
                                currentApp = "basic";
                                break;
                            case "Scientific":
                                currentApp = "scientific";
                                break;
                            case "Programmer":
                                currentApp = "programmer";
                                break;
                            case "Currency Converter":
                                currentApp = "currency";
                                break;
                            case "Unit Converter":
                                currentApp = "converter";
                                break;
                        }
                    }
                    // Set just launched to false.
                    justLaunched = false;
                }

                // Cleared at the end so every setup step above runs exactly once per page
                // instance.
                firstLoad = false;

                // Ask for review.
                if (app.IsTrial == false)
                    new MarketplaceReviewRequestor(AppResources.AppTitlePro, string.Format(AppResources.MessageBoxRequestReview, "Windows Phone"), AppResources.MessageBoxOk, AppResources.MessageBoxCancel);
            }

            // Hide expired stack panel.
            expiredStackPanel.Visibility = Visibility.Collapsed;

            // Check if the app has expired.
            if (app.HasExpired == true)
            {
                // Show the expired stack panel.
                calcPivot.SelectedIndex = 1;
                // Index 1 is the hub pivot item, where the expired panel sits alongside the tiles.
                expiredStackPanel.Visibility = Visibility.Visible;

                // If there's no content it's possible the programmer page was locked, switch to the basic page.
                if (mainPivotItem.Content == null)
                {
                    // Falls back to the basic calculator so the main item is never left empty
                    // while expired.
                    currentApp = "basic";
                    mainPivotItem.Content = new Basic();
                }
            }

            // Repeated on every load so the currency tile reflects rates or currency pairs changed
            // on other pages.
            UpdateCurrencyHubTile();

            // When Signed changed while away and the programmer page is current, the other
            // programmer variant must be built. Clearing the content and moving the selection to 1
            // and back to 0 makes PivotItem_Loading create it again; the loading screen and hidden
            // bar cover the switch until PivotItem_Loaded restores them.
            if ((programmerSigned != progSettings.Signed) && currentApp == "programmer")
            {
                // The pivot must be unlocked for the SelectedIndex changes below to take effect.
                calcPivot.IsLocked = false;
                mainPivotItem.IsHitTestVisible = false;
                this.ApplicationBar.IsVisible = false;

                loadingScreen.Visibility = Visibility.Visible;
                loadingProgressBar.IsIndeterminate = true;
                calcPivot.Visibility = Visibility.Collapsed;
                calcPivot.SelectedIndex = 1;
                mainPivotItem.Content = null;
                calcPivot.SelectedIndex = 0;

                // If the last cascade was heading to settings, the hub item is selected again
                // instead of the calculator.
                if (currentAppTemp == "settings")
                {
                    calcPivot.SelectedIndex = 1;
                    currentAppTemp = "";
                }
            }
            // Refreshed after the check, so a change in Signed triggers only one rebuild.
            programmerSigned = progSettings.Signed;

            // Undoes the zero opacity set just before navigating to settings, history or about.
            LayoutRoot.Opacity = 1.0;
        }

        /// <summary>
        /// Hides the loading screen once the pivot exists and sets the pin button for the current
        /// calculator.
        /// </summary>
        private void PivotControl_Loaded(object sender, RoutedEventArgs e)
        {
            loadingScreen.Visibility = Visibility.Collapsed;
            loadingProgressBar.IsIndeterminate = false;
            calcPivot.Visibility = Visibility.Visible;

            SetPinButton();
        }
        
        /// <summary>
        /// Re-enables input that PivotItem_Loading disabled; from now on Pivot_SelectionChanged
        /// toggles the application bar again.
        /// </summary>
        private void PivotItem_Loaded(object sender, PivotItemEventArgs e)
        {
            mainPivotItem.IsHitTestVisible = true;
            loadingScreen.Visibility = Visibility.Collapsed;
            loadingProgressBar.IsIndeterminate = false;
            calcPivot.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Ends a tile cascade that targets a calculator: shows the loading screen (coloured in
        /// HubTile_Tap), stops the timer, and plays a turnstile on the loading screen. When it
        /// completes, every tile's opacity, set to 0 by AnimateTile, is restored and item 0 is
        /// selected, which makes PivotItem_Loading build the new calculator. The pin button is
        /// recomputed for the new currentApp.
        /// </summary>
        private void SwitchToCalculator()
        {
            loadingScreen.Visibility = Visibility.Visible;
            loadingProgressBar.IsIndeterminate = true;
            calcPivot.Visibility = Visibility.Collapsed;

            dispatcherTimer.Stop();

            TurnstileTransition turnstileTransition = new TurnstileTransition();
            turnstileTransition.Mode = TurnstileTransitionMode.BackwardIn;
            ITransition trans = turnstileTransition.GetTransition(loadingScreen);
            trans.Completed += delegate
            {
                trans.Stop();

                basic.Opacity = 1.0;
                scientific.Opacity = 1.0;
                programmer.Opacity = 1.0;
                currency.Opacity = 1.0;
                converter.Opacity = 1.0;
                settings.Opacity = 1.0;

                calcPivot.SelectedIndex = 0;
            };
            trans.Begin();

            SetPinButton();
        }
        
        // Message box for the trial period.
        private void TrialMessageBoxClosed(IAsyncResult ar)
        {
            // Index 1 is the Buy Now button.
            if (Guide.EndShowMessageBox(ar) == 1)
            {               
                marketPlaceDetailTask.Show();
            }
        }

        /// <summary>
        /// Any failure to open the store page is ignored.
        /// </summary>
        private void BuyNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                marketPlaceDetailTask.Show();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Picks the largest non-zero component of TimeToExpiration, from days down to seconds, and
        /// uses the singular resource only for exactly 1. Components rather than totals are read,
        /// so 1 day and 23 hours gives the day text with "1", and 0 days 5 hours 30 minutes gives
        /// the plural hour text with "5". Zero seconds falls to the plural seconds text.
        /// </summary>
        private string ShowTimeToExpiration()
        {
            string format = "";
            if (app.TimeToExpiration.Days != 0)
            {
                format = app.TimeToExpiration.Days == 1 ? AppResources.MessageBoxTrialDay : AppResources.MessageBoxTrialDays;
                format = string.Format(format, app.TimeToExpiration.Days.ToString(CultureInfo.InvariantCulture));
            }
            else if (app.TimeToExpiration.Hours != 0)
            {
                format = app.TimeToExpiration.Hours == 1 ? AppResources.MessageBoxTrialHour : AppResources.MessageBoxTrialHours;
                format = string.Format(format, app.TimeToExpiration.Hours.ToString(CultureInfo.InvariantCulture));
            }
            else if (app.TimeToExpiration.Minutes != 0)
            {
                format = app.TimeToExpiration.Minutes == 1 ? AppResources.MessageBoxTrialMinute : AppResources.MessageBoxTrialMinutes;
                format = string.Format(format, app.TimeToExpiration.Minutes.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                format = app.TimeToExpiration.Seconds == 1 ? AppResources.MessageBoxTrialSecond : AppResources.MessageBoxTrialSeconds;
                format = string.Format(format, app.TimeToExpiration.Seconds.ToString(CultureInfo.InvariantCulture));
            }

            return format;
        }

        #endregion

        #region Page Navigation

        /// <summary>
        /// Restores the values saved in OnNavigatedFrom from page State; the keys must match those
        /// written there.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Read the values from State.
            if (State.ContainsKey("CurrentAppData"))
            {
                currentApp = (string)State["CurrentAppData"];
            }
            if (State.ContainsKey("JustLaunchedData"))
            {
                justLaunched = (bool)State["JustLaunchedData"];
            }
            if (State.ContainsKey("NavigatedToSettingsData"))
            {
                navigatedToSettings = (bool)State["NavigatedToSettingsData"];
            }
            if (State.ContainsKey("NavigatedToRecentData"))
            {
                navigatedToRecent = (bool)State["NavigatedToRecentData"];
            }

            // Reset the pin button.
            SetPinButton();

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Any failure while writing State is ignored so that the tiles are still saved below.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Save these values in case the program is quit without warning.
            try
            {
                // Keys read back in OnNavigatedTo.
                State["CurrentAppData"] = currentApp;
                State["JustLaunchedData"] = justLaunched;
                State["NavigatedToSettingsData"] = navigatedToSettings;
                State["NavigatedToRecentData"] = navigatedToRecent;
            }
            catch { }

            // Only save tiles when navigating away.
            SaveTiles();
        }

        #endregion

        #region Page Changed Methods

        /// <summary>
        /// Builds the calculator for currentApp only when the main item has no content; callers
        /// force a rebuild by setting Content to null. Input stays off until PivotItem_Loaded.
        /// </summary>
        private void PivotItem_Loading(object sender, PivotItemEventArgs e)
        {
            // Ignore if the content is already set.
            if (e.Item.Content != null)
                return;

            // Only set the content for the main pivot item.
            if (e.Item == mainPivotItem)
            {
                mainPivotItem.IsHitTestVisible = false;

                // Set the content depending on the selected calculator.
                switch (currentApp)
                {
                    case "basic":
                        mainPivotItem.Content = new Basic();
                        break;
                    case "scientific":
                        mainPivotItem.Content = new Scientific();
                        break;
                    case "programmer":
                        // History_Click makes the same Signed test, so it casts the content to the
                        // same type that was created here.
                        if (progSettings.Signed == true)
                            mainPivotItem.Content = new Programmer();
                        else
                            mainPivotItem.Content = new UProgrammer();
                        break;
                    case "currency":
                        mainPivotItem.Content = new Currency();
                        break;
                    case "converter":
                        mainPivotItem.Content = new UnitConverter();
                        break;
                }
            }
        }

        /// <summary>
        /// Skipped while the main item is loading (not hit-test visible); otherwise the bar is
        /// shown only on the main item.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Show the application bar when the main pivot item is selected.
            if (mainPivotItem.IsHitTestVisible == true)
            {
                ApplicationBar.IsVisible = (calcPivot.SelectedItem == mainPivotItem);
            }
        }

        #endregion

        #region Application Bar

        /// <summary>
        /// Pins the current calculator, or refreshes its tile if already pinned, then disables the
        /// button because a tile now exists.
        /// </summary>
        public void Pin_Click(object sender, EventArgs e)
        {
            UpdateTiles(currentApp, true);
            pinButton.IsEnabled = false;
        }

        /// <summary>
        /// The button is enabled only when no Start tile URI contains "parameter=" plus currentApp.
        /// </summary>
        private void SetPinButton()
        {
            // Find if there is a tile already pinned.
            var currentTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("parameter=" + currentApp));
            pinButton.IsEnabled = (currentTile != null) ? false : true;
        }

        /// <summary>
        /// Plays a turnstile out on the frame's current page and, on completion, hides this page
        /// and opens settings with the current calculator as parameter. The bar is hidden at once
        /// so it does not show during the animation.
        /// </summary>
        public void Settings_Click(object sender, EventArgs e)
        {
            navigatedToSettings = true;

            // Turnstile transition.
            TurnstileTransition turnstileTransition = new TurnstileTransition();
            turnstileTransition.Mode = TurnstileTransitionMode.BackwardOut;

            var parent = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
            ITransition trans = turnstileTransition.GetTransition(parent);
            trans.Completed += delegate
            {
                trans.Stop();

                LayoutRoot.Opacity = 0.0;
                // Navigating inside the completion handler lets the animation finish first;
                // LayoutRoot_Loaded restores the opacity on return.
                NavigationService.Navigate(new Uri(string.Format("/SettingsPage.xaml?parameter={0}", currentApp), UriKind.Relative));
            };
            trans.Begin();

            this.ApplicationBar.IsVisible = false;
        }

        /// <summary>
        /// Makes the current calculator save its history and state, then swivels out and opens the
        /// matching history page. The casts expect the content type PivotItem_Loading created for
        /// the same currentApp and Signed value.
        /// </summary>
        public void History_Click(object sender, EventArgs e)
        {
            navigatedToRecent = true;

            // Fill in the URI depending on the selected calculator.
            var historyPage = "";
            switch (currentApp)
            {
                case "basic":
                    (mainPivotItem.Content as Basic).SaveHistory();
                    (mainPivotItem.Content as Basic).SaveState();
                    historyPage = "/History/BasicHistory.xaml";
                    break;
                case "scientific":
                    (mainPivotItem.Content as Scientific).SaveHistory();
                    (mainPivotItem.Content as Scientific).SaveState();
                    historyPage = "/History/ScientificHistory.xaml";
                    break;
                case "programmer":
                    // Must match the Signed test in PivotItem_Loading so the cast finds the right
                    // type.
                    if (progSettings.Signed == true)
                    {
                        (mainPivotItem.Content as Programmer).SaveHistory();
                        (mainPivotItem.Content as Programmer).SaveState();
                        historyPage = "/History/ProgrammerHistory.xaml";
                    }
                    else
                    {
                        (mainPivotItem.Content as UProgrammer).SaveHistory();
                        (mainPivotItem.Content as UProgrammer).SaveState();
                        historyPage = "/History/UProgrammerHistory.xaml";
                    }
                    break;
                case "currency":
                    (mainPivotItem.Content as Currency).SaveHistory();
                    (mainPivotItem.Content as Currency).SaveState();
                    historyPage = "/History/CurrencyHistory.xaml";
                    break;
                case "converter":
                    (mainPivotItem.Content as UnitConverter).SaveHistory();
                    (mainPivotItem.Content as UnitConverter).SaveState();
                    historyPage = "/History/UnitConverterHistory.xaml";
                    break;
            }

            // Swivel transition.
            SwivelTransition swivelTransition = new SwivelTransition();
            swivelTransition.Mode = SwivelTransitionMode.ForwardOut;

            var parent = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
            ITransition trans = swivelTransition.GetTransition(parent);
            // As in Settings_Click, navigation waits for the transition to finish.
            trans.Completed += delegate
            {
                trans.Stop();

                LayoutRoot.Opacity = 0.0;
                NavigationService.Navigate(new Uri(historyPage, UriKind.Relative));
            };
            trans.Begin();

            this.ApplicationBar.IsVisible = false;
        }

        /// <summary>
        /// Only in Default mode: removes all buttons and menu items, adds back the three main
        /// buttons and minimizes the bar.
        /// </summary>
        public void ResetApplicationBar()
        {
            // Clear the buttons and their event handlers.
            if (ApplicationBar.Mode == ApplicationBarMode.Default)
            {
                ApplicationBar.Buttons.Clear();
                ApplicationBar.MenuItems.Clear();
                ApplicationBar.Buttons.Add(pinButton);
                ApplicationBar.Buttons.Add(settingsButton);
                ApplicationBar.Buttons.Add(recentButton);

                ApplicationBar.Mode = ApplicationBarMode.Minimized;
            }
        }
        
        #endregion

        #region Tiles

        /// <summary>
        /// Saves only a full six-entry collection, the same count ReadTiles accepts.
        /// </summary>
        public void SaveTiles()
        {
            // Only save the tiles if the count is right.
            if (tileCollection.Count == 6)
                FileMethods.SaveToIsolatedStorage<Collection<TileItem>>(tileCollection, "Tiles.xml");
        }

        /// <summary>
        /// A failed read (for example no file yet) is ignored; any collection whose count is not
        /// six is replaced by six default items in the fixed index order.
        /// </summary>
        private void ReadTiles()
        {
            // Read the tiles.
            try
            {
                tileCollection = FileMethods.ReadFromIsolatedStorage<Collection<TileItem>>("Tiles.xml");
            }
            catch
            {
            }

            // Reset the tiles if the saved collection is invalid.
            if (tileCollection.Count != 6)
            {
                tileCollection.Clear();

                tileCollection.Add(new TileItem() { Name = "basic" });
                tileCollection.Add(new TileItem() { Name = "scientific" });
                tileCollection.Add(new TileItem() { Name = "programmer" });
                tileCollection.Add(new TileItem() { Name = "currency" });
                tileCollection.Add(new TileItem() { Name = "converter" });
                tileCollection.Add(new TileItem() { Name = "settings" });
            }
        }

        /// <summary>
        /// Each 25 ms tick turns over one tile, going settings, converter, currency, programmer,
        /// scientific, basic, while skipping currentAppTemp. Tapping currency: settings, converter,
        /// programmer, scientific, basic, then ""; basic's completion animates currency in
        /// PostAnimationLogic, and currency's completion calls SwitchToCalculator. Tile element
        /// names must equal the calculator keys for FindName to find them.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Find the converted control.
            TiltContentControl tiltControl = tileGrid.FindName(tileToAnimate) as TiltContentControl;
            if (tiltControl != null)
            {
                AnimateTile(tiltControl);
            }

            // Figure out which tile should be animated next.
            switch (tileToAnimate)
            {
                case "settings":
                    if (currentAppTemp == "converter")
                        tileToAnimate = "currency";
                    else
                        tileToAnimate = "converter";
                    break;
                case "converter":
                    if (currentAppTemp == "currency")
                        tileToAnimate = "programmer";
                    else
                        tileToAnimate = "currency";
                    break;
                case "currency":
                    if (currentAppTemp == "programmer")
                        tileToAnimate = "scientific";
                    else
                        tileToAnimate = "programmer";
                    break;
                case "programmer":
                    if (currentAppTemp == "scientific")
                        tileToAnimate = "basic";
                    else
                        tileToAnimate = "scientific";
                    break;
                case "scientific":
                    // With basic as target, basic is skipped here and animated after scientific by
                    // PostAnimationLogic.
                    if (currentAppTemp == "basic")
                        tileToAnimate = "";
                    else
                        tileToAnimate = "basic";
                    break;
                case "basic":
                    tileToAnimate = "";
                    break;
            }
        }
        
        /// <summary>
        /// Turns the control out with a turnstile; after Stop, opacity 0 keeps it hidden until
        /// SwitchToCalculator or GoToSettings restores it, and then PostAnimationLogic decides what
        /// comes next.
        /// </summary>
        private void AnimateTile(TiltContentControl control)
        {
            // Turnstile transition.
            TurnstileTransition turnstileTransition = new TurnstileTransition();
            turnstileTransition.Mode = TurnstileTransitionMode.BackwardOut;
            ITransition animation = turnstileTransition.GetTransition(control);
            animation.Completed += delegate
            {
                animation.Stop();

                control.Opacity = 0.0;
                PostAnimationLogic(control);
            };
            animation.Begin();
        }

        /// <summary>
        /// Finishes the cascade by animating the skipped target tile last. A target of basic
        /// follows scientific; any other target follows basic. When the target tile itself
        /// completes, control moves to settings or to the calculator. Example with target
        /// "settings": basic completes, settings animates, then GoToSettings runs.
        /// </summary>
        private void PostAnimationLogic(TiltContentControl control)
        {
            // If scientific was just updated, set the old value back.
            if (control == scientific)
            {
                if (currentAppTemp == "basic")
                    AnimateTile(basic);
            }

            // If the basic tile didn't go back, animate the old tile.
            if (control == basic)
            {
                if (currentAppTemp != "basic")
                {
                    TiltContentControl oldControl = tileGrid.FindName(currentAppTemp) as TiltContentControl;
                    if (oldControl != null)
                        AnimateTile(oldControl);
                }
            }

            if (control.Name == currentAppTemp)
            {
                // Navigate to the settings page.
                if (currentAppTemp == "settings")
                    GoToSettings();
                else
                    SwitchToCalculator();
            }
        }

        /// <summary>
        /// Restores every tile's opacity, opens settings without a parameter, hides this page and
        /// stops the timer.
        /// </summary>
        private void GoToSettings()
        {
            basic.Opacity = 1.0;
            scientific.Opacity = 1.0;
            programmer.Opacity = 1.0;
            currency.Opacity = 1.0;
            converter.Opacity = 1.0;
            settings.Opacity = 1.0;
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
            LayoutRoot.Opacity = 0.0;
            dispatcherTimer.Stop();
        }

        // Open the page depending on the tile tapped.
        private void HubTile_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Three cases: the settings tile starts a cascade toward settings, a different
            // calculator starts a cascade toward it, and the current calculator just returns to
            // the main item.
            if (((sender as FrameworkElement).DataContext as TileItem).Name == "settings")
            {
                currentAppTemp = "settings";
                // The cascade starts at converter because settings is the target and is animated
                // last.
                tileToAnimate = "converter";
                navigatedToSettings = true;
                this.ApplicationBar.IsVisible = false;
                dispatcherTimer.Start();
            }
            else if (((sender as FrameworkElement).DataContext as TileItem).Name != currentApp)
            {
                // Reset the content of the main pivot item.
                mainPivotItem.Content = null;

                // Select the correct page depending on which one was selected.
                currentApp = ((sender as FrameworkElement).DataContext as TileItem).Name;
                // Stores the target for the cascade logic in the tick and PostAnimationLogic.
                currentAppTemp = currentApp;

                // Set the background color according to the currently selected pivot item
                switch (currentApp)
                {
                    case "basic":
                        // The loading screen takes a per-calculator background before
                        // SwitchToCalculator shows it.
                        loadingScreen.Background = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
                        break;
                    case "scientific":
                        loadingScreen.Background = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51));
                        break;
                    case "programmer":
                        loadingScreen.Background = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
                        break;
                    case "currency":
                        loadingScreen.Background = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));
                        break;
                    case "converter":
                        loadingScreen.Background = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
                        break;
                }

                // Animate tiles.
                tileToAnimate = "settings";
                dispatcherTimer.Start();
            }
            else // If the current app was selected.
            {
                // Item 0 already holds this calculator, so no rebuild is needed.
                calcPivot.SelectedIndex = 0;
            }
        }
        
        // Make selected tile opaque.
        private void HubTile_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Turn all of the tiles opacity down.
            for (int i = 0; i < tileCollection.Count; i++)
            {
                // Dims every tile before raising the held one back to full opacity.
                tileCollection[i].Opacity = 0.5;
            }

            TileItem item = (sender as FrameworkElement).DataContext as TileItem;
            item.Opacity = 1.0;

            // Determine whether or not to enable the pin button in the context menu.
            var currentTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("parameter=" + (sender as TiltContentControl).Name));
            // The menu's pin entry uses item.IsEnabled; the lookup uses the element's Name, so
            // element names must match the "parameter=" keys.
            item.IsEnabled = (currentTile != null) ? false : true;
        }

        // Restore the settings page opacity after closing the context menu.
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Undoes the dimming from HubTile_Hold.
            for (int i = 0; i < tileCollection.Count; i++)
            {
                tileCollection[i].Opacity = 1.0;
            }
        }

        // Pin the selected calculator to the Start screen.
        private void PinToStart_Click(object sender, RoutedEventArgs e)
        {
            // Uses the tile item's Name as the calculator key for UpdateTiles.
            UpdateTiles(((sender as FrameworkElement).DataContext as TileItem).Name, true);
        }
        
        /// <summary>
        /// Same turnstile-then-navigate pattern as Settings_Click, opening the settings page with
        /// "about" as parameter.
        /// </summary>
        private void About_Click(object sender, RoutedEventArgs e)
        {
            navigatedToSettings = true;

            // Turnstile transition.
            TurnstileTransition turnstileTransition = new TurnstileTransition();
            turnstileTransition.Mode = TurnstileTransitionMode.BackwardOut;

            var parent = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
            ITransition trans = turnstileTransition.GetTransition(parent);
            trans.Completed += delegate
            {
                trans.Stop();

                LayoutRoot.Opacity = 0.0;
                NavigationService.Navigate(new Uri(string.Format("/SettingsPage.xaml?parameter={0}", "about"), UriKind.Relative));
            };
            trans.Begin();
        }

        #endregion

        #region Rate and Review
        
        private void RateReview_Click(object sender, RoutedEventArgs e)
        {
            marketplaceReviewTask.Show();
        }

        #endregion
        #region Live Tiles

        /// <summary>
        /// Recomputes the currency text, then rebinds tile 3 so the hub tile shows it.
        /// </summary>
        private void UpdateCurrencyHubTile()
        {
            SetCurrencyTileMessage();
            currency.DataContext = tileCollection[3];
        }

        /// <summary>
        /// Reads currency codes from liveTileViewModel in pairs: codes 2i and 2i+1 form pair i. The
        /// wide text needs at least six codes. Each rate is rates[to] divided by rates[from], shown
        /// with "N4" in the target currency's culture, e.g. 1.25 divided by 1.0 gives "1.2500".
        /// </summary>
        public void SetCurrencyTileMessage()
        {
            Collection<CurrencyItem> displayCurrencies = new Collection<CurrencyItem>();
            foreach (string code in app.liveTileViewModel)
            {
                displayCurrencies.Add(Currencies.Dict[code]);
            }

            // The medium tile shows only the first pair, across three lines: the codes, then "1 ="
            // with the from currency's signs, then the value.
            tileCollection[3].Message = displayCurrencies[0].Code + "→" + displayCurrencies[1].Code + "\n";
            tileCollection[3].Message += displayCurrencies[0].PreSign + "1" + displayCurrencies[0].PostSign + " =\n" + displayCurrencies[1].PreSign;
            tileCollection[3].Message += (app.currencyRates[displayCurrencies[1].Code] / app.currencyRates[displayCurrencies[0].Code]).ToString("N4", new CultureInfo(displayCurrencies[1].Culture));
            tileCollection[3].Message += displayCurrencies[1].PostSign;

            tileCollection[3].WideMessage = "";
            // The wide text holds three pairs, one per line, with the codes and the value on the
            // same line separated by four spaces.
            for (int i = 0; i < 3; i++)
            {
                tileCollection[3].WideMessage += displayCurrencies[2 * i].Code + "→" + displayCurrencies[2 * i + 1].Code + "    ";
                tileCollection[3].WideMessage += displayCurrencies[2 * i].PreSign + "1" + displayCurrencies[2 * i].PostSign + " = " + displayCurrencies[2 * i + 1].PreSign;
                tileCollection[3].WideMessage += (app.currencyRates[displayCurrencies[2 * i + 1].Code] / app.currencyRates[displayCurrencies[2 * i].Code]).ToString("N4", new CultureInfo(displayCurrencies[2 * i + 1].Culture));
                tileCollection[3].WideMessage += displayCurrencies[2 * i + 1].PostSign + "\n";
            }
        }

        #endregion
    }
}
