/*
 * Drives the app through the Phone object and the Tap and Shown helpers it inherits from
 * PhoneTest, checking launch and resume, saved state, hub and Start tiles, settings, about tasks,
 * trial and review prompts, and the back key. Several tests also read the files the app writes to
 * isolated storage, to see what it leaves for the agent while running or after leaving.
 * LaunchInstalledAt and Restart quit and relaunch the app within one test, so stored files and
 * settings carry across those restarts.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using CalculatorLibrary;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace Calculator.Tests
{
    public class ShellTests : PhoneTest
    {
        /// <summary>The Start tile whose address ends with the given text, as the phone shows it.</summary>
        static string Tile(string address)
        {
            return ShellTile.ActiveTiles.Single(t => t.NavigationUri.ToString().EndsWith(address)).ToString();
        }

        /// <summary>Opens the settings page from the app bar, on its general tab.</summary>
        void OpenGeneralSettings()
        {
            Tap("settings");
            Assert.Null(Phone.Select("settingsPivot", 0));
        }

        /// <summary>Starts the app with the given launch date in its store, as an install of that age has it.</summary>
        void LaunchInstalledAt(DateTime launchDate)
        {
            // Quits before writing so the next launch reads the stored date afresh;
            // DateTime.Now.AddDays(-1), for example, makes the install a day old.
            Phone.Quit();
            FileMethods.SaveToIsolatedStorage(launchDate, "LaunchDate.xml");
            Phone.Launch();
        }

        [Fact]
        public void ANewStartOpensTheDefaultCalculatorOrThePinnedTilesOne()
        {
            OpenGeneralSettings();
            // Index 1 of defaultCalc makes the scientific calculator the default, which the DEG
            // angle picker after the restart confirms.
            Assert.Null(Phone.Select("defaultCalc", 1));
            Phone.Back();
            Restart();
            Assert.Equal("DEG", Shown("degModeListPicker"));

            Phone.Quit();
            Phone.Launch("/MainPage.xaml?parameter=converter");
            // A fresh launch shows the trial box; answering its first button, continue, dismisses
            // it before the converter is checked.
            Assert.Null(Phone.Answer(0));
            Assert.NotNull(Shown("convertFrom1"));
        }

        [Fact]
        public void LeavingSavesTheCalculatorAndTellsTheAgentAndResumingBringsItBack()
        {
            Tap("7", "+", "8", "=", "9");
            // AppStatus.xml reads true while the app runs in the foreground and false once it is
            // suspended or closed, so the flag is checked after each step below.
            Assert.True(FileMethods.ReadFromIsolatedStorage<bool>("AppStatus.xml"));

            Phone.Suspend();
            Assert.False(FileMethods.ReadFromIsolatedStorage<bool>("AppStatus.xml"));
            // Suspending writes the basic calculator's state, so the 9 typed after the finished
            // sum is on disk before the app resumes.
            Assert.Equal("9", FileMethods.ReadFromIsolatedStorage<BasicStateTax>("Basic/StateTax.xml").DisplayString);

            Phone.Resume();
            Assert.True(FileMethods.ReadFromIsolatedStorage<bool>("AppStatus.xml"));
            Assert.Equal("9", Shown("display"));

            Tap("+", "1");
            // Backing out of the main page closes the app; the unfinished 9 + 1 comes back on the
            // next launch, with 1 on the display and 9 + in the history line.
            Phone.Back();
            Assert.False(Phone.IsRunning);
            Assert.False(FileMethods.ReadFromIsolatedStorage<bool>("AppStatus.xml"));
            Launch();
            Assert.Equal("1", Shown("display"));
            Assert.Equal(" 9 +", Shown("history"));
        }

        [Fact]
        public void TheHubTilesSwitchCalculatorsAndShowTheirLatestResults()
        {
            Tap("7", "+", "8", "=");
            // Pivot page 1 holds the hub tiles, each showing its calculator's name and latest
            // finished sum.
            Assert.Null(Phone.Select("calcPivot", 1));
            Assert.Equal("Basic 7 + 8 = 15", Shown("basic"));

            Tap("scientific");
            Assert.Equal("DEG", Shown("degModeListPicker"));
            // On the scientific pad f2 enters multiplication, as the tile text 2 × 3 = 6 shows.
            Tap("2", "f2", "3", "=");
            Assert.Null(Phone.Select("calcPivot", 1));
            Assert.Equal("Scientific 2 × 3 = 6", Shown("scientific"));

            Tap("basic");
            Assert.Equal("15", Shown("display"));
            // The scientific tile's sum survives a restart, so each tile's latest result is kept
            // across launches.
            Restart();
            Assert.Null(Phone.Select("calcPivot", 1));
            Assert.Equal("Scientific 2 × 3 = 6", Shown("scientific"));
        }

        [Fact]
        public void TheSettingsPageOpensOnTheTabAskedFor()
        {
            // From the calculator page settings opens on the tax tab, showing a rate of 20; from
            // the hub page it opens on the general tab, and holding it offers the about entry.
            Tap("settings");
            Assert.Equal("20", Shown("taxTextBox"));
            Phone.Back();

            Assert.Null(Phone.Select("calcPivot", 1));
            Tap("settings");
            Assert.Equal("Basic", Shown("defaultCalc"));
            Phone.Back();

            Assert.Null(Phone.Select("calcPivot", 1));
            Assert.Null(Phone.Hold("settings"));
            Tap("about");
            Assert.Contains("contact support", Phone.Show());
        }

        [Fact]
        public void TheRecentButtonOpensTheCurrentCalculatorsHistory()
        {
            // The recent list shows the current calculator's finished sums in brackets; Back
            // returns with the result still on the display.
            Tap("7", "+", "8", "=", "recent");
            Assert.Equal("[7 + 8 = 15]", Shown("historyListBox"));
            Phone.Back();
            Assert.Equal("15", Shown("display"));
        }

        [Fact]
        public void PinningBasicAddsAStartTileWhoseBackShowsTheLastSums()
        {
            Tap("7", "+", "8", "=", "pin");
            // Tile text reads address, [front title], then back title | back content listing the
            // latest sums; once basic is pinned the pin button is disabled.
            Assert.Equal("/MainPage.xaml?parameter=basic [Basic] back: Basic | 7 + 8 = 15", Tile("parameter=basic"));
            Assert.Equal("pin is disabled", Phone.Tap("pin"));

            Assert.Null(Phone.Select("calcPivot", 1));
            Assert.Null(Phone.Hold("basic"));
            // The hub tile's menu also disables pinning for a calculator that already has a tile.
            Assert.Contains("menu: (disabled) pin to start", Phone.Show());
            Tap("scientific");
            Assert.Null(Phone.Hold("scientific"));
            Tap("pin to start");
            // A scientific tile pinned before any sum has an empty back title and content.
            Assert.Equal("/MainPage.xaml?parameter=scientific [Scientific] back:  | ", Tile("parameter=scientific"));
        }

        [Fact]
        public void TileBacksFollowTheLatestResultsAndThePrimaryTileTheDefaultCalculator()
        {
            Tap("7", "+", "8", "=", "pin", "2", "+", "2", "=");
            // Newer sums come first on the back, separated by a slash, and the primary tile at /
            // carries the same back while basic is the default calculator.
            Assert.Equal("/MainPage.xaml?parameter=basic [Basic] back: Basic | 2 + 2 = 4 / 7 + 8 = 15", Tile("parameter=basic"));
            Assert.Equal("/ [] back: Basic | 2 + 2 = 4 / 7 + 8 = 15", Tile("/"));

            OpenGeneralSettings();
            Assert.Null(Phone.Select("defaultCalc", 1));
            // Making scientific the default clears the primary tile's back at once, and later
            // basic sums leave it empty; only a scientific sum fills it again.
            Assert.Equal("/ [] back:  | ", Tile("/"));
            Phone.Back();
            Tap("3", "=");
            Assert.Equal("/ [] back:  | ", Tile("/"));

            Assert.Null(Phone.Select("calcPivot", 1));
            Tap("scientific", "2", "f2", "3", "=");
            Assert.Equal("/ [] back: Scientific | 2 × 3 = 6", Tile("/"));
        }

        [Fact]
        public void ChoosingTheDefaultCalculatorWritesItForTheAgent()
        {
            OpenGeneralSettings();
            Assert.Null(Phone.Select("defaultCalc", 3));
            Assert.Equal("Currency Converter", FileMethods.ReadFromIsolatedStorage<string>("DefaultCalc.xml"));
            Phone.Back();

            OpenGeneralSettings();
            Assert.Equal("Currency", Shown("defaultCalc"));
            Assert.Equal("Currency Converter", FileMethods.ReadFromIsolatedStorage<string>("DefaultCalc.xml"));
            Assert.Null(Phone.Select("defaultCalc", 4));
            Assert.Equal("Unit Converter", FileMethods.ReadFromIsolatedStorage<string>("DefaultCalc.xml"));
        }

        [Fact]
        public void TheHowToVideoOpensInTheBrowser()
        {
            OpenGeneralSettings();
            Tap("YouTube");
            Assert.Equal("browser: http://m.youtube.com/#/watch?v=VDLPT66t-Fs", Phone.Tasks.Single());
        }

        [Fact]
        public void KeysSoundUnlessTheSettingIsOff()
        {
            // Each key tap plays one sound, so 7 and + add two; with sound effects off, 8, = and C
            // add none, and the box stays unchecked after a restart.
            int played = Phone.SoundsPlayed;
            Tap("7", "+");
            Assert.Equal(played + 2, Phone.SoundsPlayed);

            OpenGeneralSettings();
            Assert.Equal("[x] sound effects", Shown("soundEffectsCheckBox"));
            Tap("soundEffectsCheckBox");
            Phone.Back();
            Tap("8", "=", "C");
            Assert.Equal(played + 2, Phone.SoundsPlayed);

            Restart();
            OpenGeneralSettings();
            Assert.Equal("[ ] sound effects", Shown("soundEffectsCheckBox"));
        }

        [Fact]
        public void EachAboutButtonHandsItsTaskToThePhone()
        {
            Tap("settings");
            // Tab 6 of settingsPivot is the about tab; each of the seven buttons adds one task,
            // and Phone.Tasks lists them in tap order.
            Assert.Null(Phone.Select("settingsPivot", 6));
            Tap("contact support", "more apps", "rate and review", "Windows 8 version", "change history", "help translating", "more apps by the co-author");
            Assert.Equal(new[]
            {
                "email to support@mail.example: Calculator³ support",
                "store search: Alex Sample",
                "store review",
                "browser: http://apps.microsoft.com/webpdp/app/calculator/ea13786d-2250-49d0-9116-78b16575b7ec",
                "browser: http://changelog.example/",
                "browser: http://www.getlocalization.com/calculator2/",
                "store search: Sam Example",
            }, Phone.Tasks);
        }

        [Fact]
        public void TheTrialBoxShowsTheTimeLeftAndOffersToBuy()
        {
            Phone.Quit();
            Phone.Launch();
            // A fresh launch starts a one-day trial; a few seconds of it are already gone, so 23
            // hours 59 minutes is floored to the largest whole unit, 23 hours.
            Assert.Equal("CALCULATOR PRO - Thank you for trying this app. 23 hours left in your trial.  [0] continue [1] buy now", Shown("box"));
            Assert.Null(Phone.Answer(1));
            Assert.Equal("store details (buy)", Phone.Tasks.Single());
            // Buying from the trial box opens the store, and the trial app registers no scheduled
            // action named Calculator2PT.
            Assert.Null(ScheduledActionService.Find("Calculator2PT"));
        }

        [Fact]
        public void ADayAfterTheFirstStartTheExpiredPanelShows()
        {
            // An install date a day old ends the trial: no box appears, the hub shows, and the
            // expired panel's buy now opens the store.
            LaunchInstalledAt(DateTime.Now.AddDays(-1));
            Assert.Null(Shown("box"));
            Assert.Equal("Basic", Shown("basic"));
            Tap("buy now");
            Assert.Equal("store details (buy)", Phone.Tasks.Single());
        }

        [Fact]
        public void TheTrialBoxCountsTheTimeLeftInItsLargestUnit()
        {
            // The time left is floored in its largest unit: 22.5 hours ago leaves 1.5 hours, shown
            // as 1 hour; 24 hours less 1.5 minutes ago leaves 1.5 minutes, shown as 1 minute; 30
            // seconds left falls to seconds, whose exact count depends on when the box is read.
            LaunchInstalledAt(DateTime.Now.AddHours(-22.5));
            Assert.Contains(" 1 hour left", Shown("box"));
            LaunchInstalledAt(DateTime.Now.AddMinutes(-24 * 60 + 1.5));
            Assert.Contains(" 1 minute left", Shown("box"));
            LaunchInstalledAt(DateTime.Now.AddSeconds(-24 * 3600 + 30));
            Assert.Matches(@" \d+ seconds left", Shown("box"));

            // An unreadable launch date counts as a first start, which begins the day again.
            Phone.Quit();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var file = store.CreateFile("LaunchDate.xml"))
                file.WriteByte(0);
            Launch();
            // The stored date must be within a minute of now, which shows the app wrote a new one
            // on this launch.
            Assert.True(DateTime.Now - FileMethods.ReadFromIsolatedStorage<DateTime>("LaunchDate.xml") < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void TheFullVersionRegistersItsAgentAndAsksForAReviewOnItsSeventhUseAfterTheFirstDay()
        {
            // With a paid licence no trial box appears and the scheduled action Calculator2PT is
            // registered.
            LicenseInformation.SetPaidForTest(true);
            Phone.Quit();
            Phone.Launch();
            Assert.Null(Shown("box"));
            Assert.NotNull(ScheduledActionService.Find("Calculator2PT"));

            Phone.Quit();
            // Setting the first-launch date to yesterday puts the app past its first day; launches
            // 1 to 6 in the loop show no box, and the seventh shows the review prompt.
            IsolatedStorageSettings.ApplicationSettings["Review_FirstLaunchedDate"] = DateTime.Today.AddDays(-1);
            IsolatedStorageSettings.ApplicationSettings.Save();
            for (int use = 1; use < 7; use++)
            {
                Phone.Launch();
                Assert.Null(Shown("box"));
                Phone.Quit();
            }
            Phone.Launch();
            Assert.Equal("CALCULATOR PRO - If you like this app, please take a moment to rate and review it in the Windows Phone Store.  [0] ok [1] cancel", Shown("box"));
            // Answering ok opens the store review task; the about tab's rate and review adds a
            // second one, since Phone.Tasks keeps every task from the test.
            Assert.Null(Phone.Answer(0));
            Assert.Equal("store review", Phone.Tasks.Single());

            Assert.Null(Phone.Select("calcPivot", 1));
            Assert.Null(Phone.Hold("settings"));
            Tap("rate and review");
            Assert.Equal(new[] { "store review", "store review" }, Phone.Tasks);
        }

        [Fact]
        public void TheBackKeyClosesTheKeyboardThenAnOpenSearchAndPadBeforeLeaving()
        {
            Assert.Null(Phone.Select("calcPivot", 1));
            Tap("scientific", "const", "search");
            // Opening search shows an empty box with the keyboard up; the first Back closes only
            // the keyboard, the second the search, the third the constants pad, and the fourth
            // leaves the app.
            Assert.Equal("", Shown("searchTextBox"));
            Phone.Back();
            Assert.Equal("", Shown("searchTextBox"));
            Phone.Back();
            Assert.Null(Shown("searchTextBox"));
            Assert.NotNull(Shown("constantsListSelector"));
            Phone.Back();
            Assert.Null(Shown("constantsListSelector"));
            Assert.Equal("0", Shown("display"));
            Phone.Back();
            Assert.False(Phone.IsRunning);
        }
    }
}
