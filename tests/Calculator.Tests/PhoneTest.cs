using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calculator.Tests
{
    /// <summary>
    /// A test on the phone: a fresh install (an empty store) on a phone set to en-GB, launched as the host
    /// launches it, with the trial box answered. Gestures must succeed, and the app must end
    /// without an unhandled exception.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        protected readonly Handset Phone;

        protected PhoneTest()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-GB");
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.Remove();
            Phone = new Handset();
            Launch();
        }

        protected void Launch()
        {
            Phone.Launch();
            Assert.Null(Phone.Answer(0));
        }

        protected void Restart()
        {
            Phone.Quit();
            Launch();
        }

        /// <summary>Opens a calculator from its tile on the hub.</summary>
        protected void OpenFromHub(string tile)
        {
            Assert.Null(Phone.Select("calcPivot", 1));
            Tap(tile);
        }

        /// <summary>
        /// From an emptied history page: back to the calculator, 1 + 1 =, and on the history page
        /// that one entry is deleted from its menu, which leaves no history and delete-all disabled.
        /// </summary>
        protected void DeleteTheLastHistoryEntry(string entry)
        {
            Assert.Null(Phone.Back());
            Tap("1", "+", "1", "=", "recent");
            Assert.Null(Phone.Hold(entry));
            Tap("delete");
            Assert.Equal("no history", Shown("noHistory"));
            Assert.Equal("(disabled) delete", Shown("app bar"));
        }

        /// <summary>Taps each target in turn.</summary>
        protected void Tap(params string[] targets)
        {
            foreach (string target in targets)
                Assert.Null(Phone.Tap(target));
        }

        /// <summary>The text the screen shows for a named element (null when it is not shown).</summary>
        protected string Shown(string name)
        {
            string line = Phone.Show().Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "));
            return line?.Substring(name.Length + 2).TrimEnd('\r');
        }

        public virtual void Dispose()
        {
            Phone.Quit();
            Microsoft.Phone.Marketplace.LicenseInformation.SetPaidForTest(false);
            Assert.Empty(Phone.Errors);
        }
    }
}
