/*
 * Runs the application lifetime: the constructor wires error handling and a frame whose root
 * visual is set after the first navigation, and the Launching, Activated, Deactivated and Closing
 * handlers keep a shared open or closed flag in AppStatus.xml. On activation it rechecks a trial
 * license that expires one day after the stored first launch date, and for the full version it
 * re-registers a periodic background task. On deactivation it saves the state of whichever
 * calculator is shown in the main pivot. Currency rates and the live tile currency list are saved
 * to and read from isolated storage, each group under its own named mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Scheduler;
using System.IO.IsolatedStorage;
using CalculatorLibrary;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using TranslationLibrary;
using System.Threading;
using Newtonsoft.Json;
using System.IO;
using Coding4Fun.Phone.Controls;

namespace Calculator
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Currency codes saved to Currency/LiveTileData.xml; both the read and the save take
        /// MutexCurrencies.
        /// </summary>
        public Collection<String> liveTileViewModel = new Collection<String>();

        // Private variables

        private Mutex MutexAppStatus = new Mutex(false, "AppStatus");
        /// <summary>
        /// Named mutexes that start unowned; each one serializes the file access for a single group
        /// of data (status, rates or live tile list).
        /// </summary>
        private Mutex MutexRates = new Mutex(false, "Rates");
        private Mutex MutexCurrencies = new Mutex(false, "Currencies");

        /// <summary>
        /// Written to AppStatus.xml by SaveAppStatus; set to true on launch and activation and to
        /// false on deactivation and closing.
        /// </summary>
        bool appIsOpen;
        private static bool hasExpired = false;
        /// <summary>
        /// Compared with the OS version in IsTargetedVersion.
        /// </summary>
        private Version TargetedVersion = new Version(7, 10, 8858);

        /// <summary>
        /// Filled by ReadRates, from storage or from the built-in table, and written by SaveRates
        /// together with updateTime.
        /// </summary>
        public Dictionary<String, Double> currencyRates;
        public DateTime updateTime;
        private DateTime launchDate;
        private static TimeSpan timeToExpiration;
        private static bool isTrial;


        public App()
        {
            // The handler is attached before InitializeComponent, so exceptions raised during XAML
            // loading also reach it.
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();
            // With a debugger attached, the frame rate counter is shown and idle detection is
            // turned off, so the screen does not lock during a debugging session.
            if (Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Only the flag is set here; it is persisted by the next SaveAppStatus call.
            appIsOpen = true;
            // One storage folder for each calculator mode; Currency must exist before the rates
            // and live tile files under it are written.
            FileMethods.CreateDirectory("Basic");
            FileMethods.CreateDirectory("Scientific");
            FileMethods.CreateDirectory("Programmer");
            FileMethods.CreateDirectory("UProgrammer");
            FileMethods.CreateDirectory("Currency");
            FileMethods.CreateDirectory("UnitConverter");
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            appIsOpen = true;
            // Marks the app as open in storage before the license is read.
            SaveAppStatus();
            // Must run before IsTrial is read below, because CheckLicense is what sets the static
            // trial flag.
            CheckLicense();
            // True when the process was kept in memory while deactivated; only in that case are
            // the rates reloaded from storage and the agent restarted here.
            if (e.IsApplicationInstancePreserved)
            {
                ReadRates();
                if(!IsTrial)
                {
                    StartPeriodicAgent();
                }
            }
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            try
            {
                // The frame content is cast to MainPage; if another page is showing, mainPage is
                // null and no calculator state is saved.
                MainPage mainPage = (Application.Current.RootVisual as PhoneApplicationFrame).Content as MainPage;
                if (mainPage != null)
                    switch (mainPage.currentApp)
                    {
                        // Each case casts the pivot content to the type matching currentApp; if
                        // that cast fails, the catch below skips the remaining saves for this
                        // page.
                        case "basic":
                            ((Basic)mainPage.mainPivotItem.Content).SaveHistory();
                            ((Basic)mainPage.mainPivotItem.Content).SaveState();
                            ((Basic)mainPage.mainPivotItem.Content).SaveMath();
                            ((Basic)mainPage.mainPivotItem.Content).SaveTempState();
                            ((Basic)mainPage.mainPivotItem.Content).SaveMemory();
                            break;
                        case "scientific":
                            ((Scientific)mainPage.mainPivotItem.Content).SaveHistory();
                            ((Scientific)mainPage.mainPivotItem.Content).SaveState();
                            ((Scientific)mainPage.mainPivotItem.Content).SaveMath();
                            ((Scientific)mainPage.mainPivotItem.Content).SaveTempState();
                            ((Scientific)mainPage.mainPivotItem.Content).SaveMemory();
                            ((Scientific)mainPage.mainPivotItem.Content).SaveConstants();
                            ((Scientific)mainPage.mainPivotItem.Content).SaveFunctionLayout();
                            break;
                        case "programmer":
                            // The Signed setting decides whether the pivot holds a Programmer or a
                            // UProgrammer control, so it has to be read again here to choose the
                            // cast.
                            Programmer_Settings settings = new Programmer_Settings();
                            if (settings.Signed)
                            {
                                ((Programmer)mainPage.mainPivotItem.Content).SaveHistory();
                                ((Programmer)mainPage.mainPivotItem.Content).SaveState();
                                ((Programmer)mainPage.mainPivotItem.Content).SaveMath();
                                ((Programmer)mainPage.mainPivotItem.Content).SaveTempState();
                                ((Programmer)mainPage.mainPivotItem.Content).SaveMemory();
                                ((Programmer)mainPage.mainPivotItem.Content).SaveFunctionLayout();
                            }
                            else
                            {
                                ((UProgrammer)mainPage.mainPivotItem.Content).SaveHistory();
                                ((UProgrammer)mainPage.mainPivotItem.Content).SaveState();
                                ((UProgrammer)mainPage.mainPivotItem.Content).SaveMath();
                                ((UProgrammer)mainPage.mainPivotItem.Content).SaveTempState();
                                ((UProgrammer)mainPage.mainPivotItem.Content).SaveMemory();
                                ((UProgrammer)mainPage.mainPivotItem.Content).SaveFunctionLayout();
                            }
                            break;
                        case "currency":
                            ((Currency)mainPage.mainPivotItem.Content).SaveHistory();
                            ((Currency)mainPage.mainPivotItem.Content).SaveState();
                            ((Currency)mainPage.mainPivotItem.Content).SaveMath();
                            ((Currency)mainPage.mainPivotItem.Content).SaveTempState();
                            ((Currency)mainPage.mainPivotItem.Content).SaveMemory();
                            ((Currency)mainPage.mainPivotItem.Content).SaveCurrencies();
                            ((Currency)mainPage.mainPivotItem.Content).SaveFavourites();
                            break;
                        case "converter":
                            ((UnitConverter)mainPage.mainPivotItem.Content).SaveHistory();
                            ((UnitConverter)mainPage.mainPivotItem.Content).SaveState();
                            ((UnitConverter)mainPage.mainPivotItem.Content).SaveMath();
                            ((UnitConverter)mainPage.mainPivotItem.Content).SaveTempState();
                            ((UnitConverter)mainPage.mainPivotItem.Content).SaveMemory();
                            ((UnitConverter)mainPage.mainPivotItem.Content).SaveConstants();
                            ((UnitConverter)mainPage.mainPivotItem.Content).SaveUnits();
                            break;
                    }
            }
            catch { }
            // The closed flag is saved after the page state, and even when that state could not be
            // saved.
            appIsOpen = false;
            SaveAppStatus();
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            try
            {
                // On closing, the pivot content is cleared, and none of the save methods called on
                // deactivation run here.
                MainPage mainPage = (Application.Current.RootVisual as PhoneApplicationFrame).Content as MainPage;
                if (mainPage != null)
                    mainPage.mainPivotItem.Content = null;
            }
            catch { }

            appIsOpen = false;
            SaveAppStatus();
        }

        // This method checks whether the app is a trial app.
        // If the app is a trial app, gets and converts the value of application time to expiration to the TimeSpan object.
        // Calculates whether the app expires.

        public TimeSpan TimeToExpiration
        {
            get
            {
                return timeToExpiration;
            }
        }

        public bool IsTrial
        {
            get
            {
                return isTrial;
            }
        }

        public bool HasExpired
        {
            get
            {
                return hasExpired;
            }
        }

        /// <summary>
        /// Reads the license and, for a trial, measures a one-day window from the stored launch
        /// date; for example, a launch 10 hours ago leaves 24h - 10h = 14h, so the trial has not
        /// expired, while 30 hours ago gives -6h, and hasExpired becomes true.
        /// </summary>
        public void CheckLicense()
        {
            LicenseInformation license = new LicenseInformation();
            isTrial = license.IsTrial();
            ReadLaunchDate();
            if (IsTrial)
            {
                timeToExpiration = TimeSpan.FromDays(1) - DateTime.Now.Subtract(launchDate);
                hasExpired = timeToExpiration < TimeSpan.FromSeconds(0);
            }
            else
            {
                // A full license is never expired, and timeToExpiration keeps whatever value it
                // had before.
                hasExpired = false;
            }
        }

        /// <summary>
        /// When LaunchDate.xml cannot be read, as on the first check, the current time is stored,
        /// so the trial window starts at that first check.
        /// </summary>
        private void ReadLaunchDate()
        {
            try
            {
                launchDate = FileMethods.ReadFromIsolatedStorage<DateTime>("LaunchDate.xml");
            }
            catch
            {
                launchDate = DateTime.Now;
                FileMethods.SaveToIsolatedStorage<DateTime>(launchDate, "LaunchDate.xml");
            }
        }

        /// <summary>
        /// Removes any periodic task already registered under this name and adds a new one, so each
        /// call leaves exactly one registration, provided the Add succeeds.
        /// </summary>
        public void StartPeriodicAgent()
        {
            string name = "Calculator2PT";
            PeriodicTask task;

            try
            {
                // If the lookup throws, that is treated as no task being found.
                task = ScheduledActionService.Find(name) as PeriodicTask;
            }
            catch
            {
                task = null;
            }

            if (task != null)
            {
                RemoveAgent(name);
            }

            task = new PeriodicTask(name);
            task.Description = TranslationLibrary.AppResources.PeriodicTask;

            try
            {
                // A failure to register is ignored, so the app goes on running without the
                // background task.
                ScheduledActionService.Add(task);
            }
            catch
            {
            }
        }

        private void RemoveAgent(string name)
        {
            try
            {
                ScheduledActionService.Remove(name);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the current appIsOpen value while holding the status mutex.
        /// </summary>
        public void SaveAppStatus()
        {
            MutexAppStatus.WaitOne();

            CalculatorLibrary.FileMethods.SaveToIsolatedStorage(appIsOpen, "AppStatus.xml");

            MutexAppStatus.ReleaseMutex();
        }

        public void SaveRates()
        {
            MutexRates.WaitOne();
            
            try
            {
                // The dictionary is wrapped in a proxy type before serialization; ReadRates
                // unwraps the same proxy type with ToDictionary.
                CurrencyLibrary.DictionaryProxy<String, Double> dictProxy = new CurrencyLibrary.DictionaryProxy<String, Double>(currencyRates);

                CalculatorLibrary.FileMethods.SaveToIsolatedStorage(dictProxy, "Currency/RatesDictionary.xml");
                CalculatorLibrary.FileMethods.SaveToIsolatedStorage(updateTime, "Currency/UpdateTime.xml");
            }
            finally
            {
                // Releasing in finally frees the mutex even when a write throws.
                MutexRates.ReleaseMutex();
            }
        }

        /// <summary>
        /// Loads the rates and their update time; if either file fails to read, both values are
        /// replaced by the built-in rate table and a fixed update time.
        /// </summary>
        public void ReadRates()
        {
            MutexRates.WaitOne();
            
            try
            {
                CurrencyLibrary.DictionaryProxy<String, Double> dictProxy = CalculatorLibrary.FileMethods.ReadFromIsolatedStorage<CurrencyLibrary.DictionaryProxy<String, Double>>("Currency/RatesDictionary.xml");
                currencyRates = dictProxy.ToDictionary();
                updateTime = FileMethods.ReadFromIsolatedStorage<DateTime>("Currency/UpdateTime.xml");
            }
            catch
            {
                currencyRates = CurrencyLibrary.InitialRates.Dict;
                updateTime = new DateTime(2013, 1, 4, 12, 0, 0);
            }
            finally
            {
                MutexRates.ReleaseMutex();
            }

            // Runs after the mutex is released, and whichever source the rates came from, it makes
            // sure a BTC entry exists.
            if (!currencyRates.ContainsKey("BTC"))
            {
                currencyRates.Add("BTC", 0.074958);
            }
        }

        public void SaveLiveTileData()
        {
            // Serializes the whole collection to the live tile file while holding the currencies
            // mutex.
            MutexCurrencies.WaitOne();

            FileMethods.SaveToIsolatedStorage<Collection<String>>(liveTileViewModel, "Currency/LiveTileData.xml");

            MutexCurrencies.ReleaseMutex();
        }

        public void ReadLiveTileData()
        {
            MutexCurrencies.WaitOne();

            try
            {
                liveTileViewModel = FileMethods.ReadFromIsolatedStorage<Collection<String>>("Currency/LiveTileData.xml");
            }
            catch
            {
                // On a failed read, eight codes are appended to whatever the collection already
                // holds rather than replacing it, so repeated failures add the same codes again.
                liveTileViewModel.Add("GBP");
                liveTileViewModel.Add("CAD");
                liveTileViewModel.Add("GBP");
                liveTileViewModel.Add("EUR");
                liveTileViewModel.Add("GBP");
                liveTileViewModel.Add("USD");
                liveTileViewModel.Add("GBP");
                liveTileViewModel.Add("CNY");
            }
            finally
            {
                MutexCurrencies.ReleaseMutex();
            }
        }

        /// <summary>
        /// True when the running OS version is equal to or later than TargetedVersion; Version
        /// compares major, then minor, then build.
        /// </summary>
        public bool IsTargetedVersion
        {
            get
            {
                return Environment.OSVersion.Version >= TargetedVersion;
            }
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The flag makes any repeated call a no-op, so the frame and its handlers are created
            // only once.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // The root visual is assigned in CompleteInitializePhoneApplication after the first
            // navigation finishes, and that handler then detaches itself.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
