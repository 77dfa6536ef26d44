/*
 * Background agent that refreshes currency exchange rates and writes them onto live tiles while
 * the foreground app is closed. OnInvoke reads the app-open flag and last update time from
 * isolated storage and starts an asynchronous download only when the app is closed and the stored
 * rates are over an hour old. The completion handler parses the JSON rates into currencyRates,
 * builds tile text from the stored currency pairs, updates the tiles and saves rates and time back
 * to storage. Every read and write of shared files is wrapped in a named mutex. NotifyComplete
 * must run exactly once on every path through OnInvoke or its completion handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System.Collections.ObjectModel;
using System.Threading;
using Newtonsoft.Json;
using System.Reflection;
using CurrencyLibrary;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Threading;

namespace ScheduledTaskAgent1
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Static, so the handler is subscribed only once per process even if several agent
        /// instances are constructed.
        /// </summary>
        private static volatile bool _classInitialized;
        private bool appIsOpen;
        public ScheduledAgent()
        {
            /// <summary>
            /// ScheduledAgent constructor, initializes the UnhandledException handler
            /// </summary>
            if (!_classInitialized)
            {
                _classInitialized = true;
                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    // Subscription is posted to the dispatcher rather than done directly in the
                    // constructor.
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }
        DateTime updateTime;
        string defaultCalc = "";
        /// <summary>
        /// Agent that runs a scheduled task
        /// </summary>
        /// <param name="task">
        /// The invoked task
        /// </param>
        /// <remarks>
        /// This method is called when a periodic or resource intensive task is invoked
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {
            ReadAppStatus();
            ReadUpdateTime();

            if (!appIsOpen)
            {
                // A missing or unreadable UpdateTime.xml yields a fixed past date from
                // ReadUpdateTime, so this check passes and a download starts.
                if (DateTime.Now.Subtract(updateTime) > TimeSpan.FromHours(1))
                {
                    ReadDefaultCalc();
                    // NotifyComplete is deferred to the completion handler on this path, since the
                    // download finishes after OnInvoke returns.
                    web.DownloadStringCompleted += new DownloadStringCompletedEventHandler(web_DownloadStringCompleted);
                    web.DownloadStringAsync(RatesService.LatestRates,null);
                }
                else
                {
                    NotifyComplete();
                }
            }
            else
            {
                NotifyComplete();
            }
        }

        void web_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Re-read because the app may have been opened while the download was running; if so,
            // nothing is written.
            ReadAppStatus();
            if (e.Error == null)
            {
                if (appIsOpen == false)
                {
                    try
                    {
                        ReadLiveTileData();
                        JSONObject json = JsonConvert.DeserializeObject<JSONObject>(e.Result);
                        Type type = json.rates.GetType();
                        // Each public property of the rates object is one currency code; its value
                        // is unboxed to double, so a property of another type throws and the empty
                        // catch abandons the whole update.
                        foreach (PropertyInfo property in type.GetProperties())
                        {
                            currencyRates[property.Name] = (double)(property.GetValue(json.rates, null));
                        }
                        updateTime = DateTime.Now;
                        UpdateTile();
                        SaveRates();
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine(e.Error.Message);
            }
            // Runs on success, failure and swallowed exceptions alike, ending the agent's run.
            NotifyComplete();
        }

        private void UpdateTile()
        {
            // Needs at least six codes in liveTileViewModel, read as consecutive pairs (from, to);
            // the default list supplies eight.
            Collection<CurrencyItem> tileViewModel = new Collection<CurrencyItem>();
            foreach (string key in liveTileViewModel)
            {
                tileViewModel.Add(Currencies.Dict[key]);
            }
            String updateStr = updateTime.ToString("HH:mm") + " " + updateTime.ToShortDateString();
            String backText = tileViewModel[0].Code + "→" + tileViewModel[1].Code + "\n" + tileViewModel[0].PreSign + "1" + tileViewModel[0].PostSign + " =\n" + tileViewModel[1].PreSign;
            // Rates share a common base, so the cross rate is to/from: with GBP 0.8 and CAD 1.3, 1
            // GBP = 1.3 / 0.8 = 1.6250 CAD, formatted with four decimals in the target currency's
            // culture.
            backText += (currencyRates[tileViewModel[1].Code] / currencyRates[tileViewModel[0].Code]).ToString("N4", new System.Globalization.CultureInfo(tileViewModel[1].Culture));
            backText += tileViewModel[1].PostSign;
            String wideBackText = "";
            // Wide text covers pairs (0,1), (2,3) and (4,5), one line each; any entries after the
            // sixth are ignored.
            for (int i = 0; i < 3; i++)
            {
                wideBackText += tileViewModel[2 * i].Code + "→" + tileViewModel[2 * i + 1].Code + "    ";
                wideBackText += tileViewModel[2 * i].PreSign + "1" + tileViewModel[2 * i].PostSign + " = " + tileViewModel[2 * i + 1].PreSign;
                wideBackText += (currencyRates[tileViewModel[2 * i + 1].Code] / currencyRates[tileViewModel[2 * i].Code]).ToString("N4", new System.Globalization.CultureInfo(tileViewModel[2 * i + 1].Culture));
                wideBackText += tileViewModel[2 * i + 1].PostSign + "\n";
            }
            // On OS versions at or above TargetedVersion, FlipTileData and ShellTile.Update are
            // reached through reflection so that this code does not reference those types
            // directly; the wide back text is set only on this path.
            if (IsTargetedVersion)
            {
                Type tileDataType = Type.GetType("Microsoft.Phone.Shell.FlipTileData, Microsoft.Phone");
                Type shellTileType = Type.GetType("Microsoft.Phone.Shell.ShellTile, Microsoft.Phone");
                object data = tileDataType.GetConstructor(new Type[0]).Invoke(null);
                SetProperty(data, "BackTitle", updateStr);
                SetProperty(data, "BackContent", backText);
                SetProperty(data, "WideBackContent", wideBackText);
                // The secondary currency tile is identified by its navigation URI containing
                // "parameter=currency"; if none is pinned it is skipped.
                ShellTile CurrencyTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("parameter=currency"));
                if (CurrencyTile != null)
                {
                    shellTileType.GetMethod("Update").Invoke(CurrencyTile, new object[] { data });
                }

                // The first active tile is the app's main tile; it gets the rate readout only when
                // the user's default calculator is the currency converter.
                ShellTile mainTile = ShellTile.ActiveTiles.First();
                if (mainTile != null && defaultCalc == "Currency Converter")
                {
                    object mainTileData = tileDataType.GetConstructor(new Type[0]).Invoke(null);
                    SetProperty(mainTileData, "BackTitle", updateStr);
                    SetProperty(mainTileData, "BackContent", backText);
                    SetProperty(mainTileData, "WideBackContent", wideBackText);
                    shellTileType.GetMethod("Update").Invoke(mainTile, new object[] { mainTileData });
                }
            }
            else
            {
                // Fallback path: StandardTileData carries only a back title and back content, so
                // wideBackText is not used here.
                StandardTileData theData = new StandardTileData();
                ShellTile CurrencyTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("parameter=currency"));
                if (CurrencyTile != null)
                {
                    theData.BackTitle = updateStr;
                    theData.BackContent = backText;
                    CurrencyTile.Update(theData);
                }
                ShellTile mainTile = ShellTile.ActiveTiles.First();
                if (mainTile != null && defaultCalc == "Currency Converter")
                {
                    StandardTileData mainTileData = new StandardTileData();
                    mainTileData.BackTitle = updateStr;
                    mainTileData.BackContent = backText;
                    mainTile.Update(mainTileData);
                }
            }

            
        }

        private void SaveRates()
        {
            // Both files are written under the same "Rates" mutex that ReadUpdateTime holds, so a
            // reader never sees new rates paired with an old timestamp from a half-finished save.
            MutexRates.WaitOne();
            try
            {
                DictionaryProxy<string, double> proxy = new DictionaryProxy<string, double>(currencyRates);
                FileMethods.SaveToIsolatedStorage<DictionaryProxy<string, double>>(proxy, "Currency/RatesDictionary.xml");
                FileMethods.SaveToIsolatedStorage<DateTime>(updateTime, "Currency/UpdateTime.xml");
            }
            finally
            {
                MutexRates.ReleaseMutex();
            }
        }
        // read the global variable updateTime from isolated storage
        private void ReadUpdateTime()
        {
            MutexRates.WaitOne();
            try
            {
                updateTime = FileMethods.ReadFromIsolatedStorage<DateTime>("Currency/UpdateTime.xml");
            }
            catch
            {
                // A fixed past date, so the next check treats the rates as stale and forces a
                // download.
                updateTime = new DateTime(2011, 12, 18);
            }
            finally
            {
               MutexRates.ReleaseMutex();
            }
        }
        /// <summary>
        /// Named mutexes are shared across processes by name, so any code opening the same names
        /// serializes access to these files with this agent.
        /// </summary>
        Mutex MutexAppStatus = new Mutex(false, "AppStatus");
        Mutex MutexRates = new Mutex(false, "Rates");
        Mutex MutexCurrencies = new Mutex(false, "Currencies");
        Mutex MutexDefaultCalc = new Mutex(false, "DefaultCalc");

        // reads the data for which currency to show on the LiveTile
        private void ReadLiveTileData()
        {
            MutexCurrencies.WaitOne();
            try
            {
                // Replaces the collection with the stored list of currency codes, read as
                // consecutive pairs by UpdateTile.
                liveTileViewModel = FileMethods.ReadFromIsolatedStorage<Collection<string>>("Currency/LiveTileData.xml");
            }
            catch
            {
                // no file saved => set default
                liveTileViewModel.Add("GBP");
                // Default pairs: GBP→CAD, GBP→EUR, GBP→USD, GBP→CNY.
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
        Dictionary<string, double> currencyRates = InitialRates.Dict;
        Collection<string> liveTileViewModel = new Collection<string>();
        WebClient web = new WebClient();
        // checks if the app is open
        private void ReadAppStatus()
        {
            MutexAppStatus.WaitOne();
            try 
            {
                // A missing or unreadable file is treated as the app being closed.
                appIsOpen = FileMethods.ReadFromIsolatedStorage<Boolean>("AppStatus.xml");
            }
            catch
            {
                appIsOpen = false;
            }
            finally
            {
                MutexAppStatus.ReleaseMutex();
            }
        }
        // checks the default calc for a readout on the main tile
        private void ReadDefaultCalc()
        {
            MutexDefaultCalc.WaitOne();
            try
            {
                defaultCalc = FileMethods.ReadFromIsolatedStorage<String>("DefaultCalc.xml");
            }
            catch
            {
                // Any value other than "Currency Converter", including this default, leaves the
                // main tile untouched in UpdateTile.
                defaultCalc = "Basic";
            }
            finally
            {
                MutexDefaultCalc.ReleaseMutex();
            }
        }
        Version TargetedVersion = new Version(7, 10, 8858);

        private bool IsTargetedVersion
        {
            // Compares the running OS version with TargetedVersion to choose the flip-tile path in
            // UpdateTile.
            get { return Environment.OSVersion.Version >= TargetedVersion; }
        }
        private static void SetProperty(object instance, string name, object value)
        {
            // Looks up the property by name on the runtime type and calls its setter.
            var setMethod = instance.GetType().GetProperty(name).GetSetMethod();
            setMethod.Invoke(instance, new object[] { value });
        }
    }
}
