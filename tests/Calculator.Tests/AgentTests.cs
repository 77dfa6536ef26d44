/*
 * Drives the full and trial builds through the scheduled background agent, using the rates server
 * from RatesTest to check which downloads the agent makes and which tiles it rewrites. The full
 * build has to be launched with the converter pinned before the agent has a task or a secondary
 * tile to work on.
 */
using CalculatorLibrary;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Scheduler;
using Xunit;

namespace Calculator.Tests
{
    public class AgentTests : RatesTest
    {
        /// <summary>The full version on the same phone, with the currency converter pinned.</summary>
        void LaunchFullVersionAndPinTheConverter()
        {
            Phone.Quit();
            // The paid flag is set while the app is quit, so the next launch starts as the full
            // version and registers the periodic task.
            LicenseInformation.SetPaidForTest(true);
            Phone.Launch();
            OpenFromHub("currency");
            Tap("pin");
        }

        [Fact]
        public void TheAgentOfTheFullVersionRefreshesTheRatesAndTheCurrencyTiles()
        {
            LaunchFullVersionAndPinTheConverter();
            Assert.Equal("Updates exchange rates and live tiles.", ((PeriodicTask)ScheduledActionService.Find("Calculator2PT")).Description);
            Phone.Quit();
            Phone.Show();
            // With the currency converter saved as the default calculator, the agent also rewrites
            // the primary tile, as the second match below expects.
            FileMethods.SaveToIsolatedStorage("Currency Converter", "DefaultCalc.xml");

            StartRatesServer();
            Assert.Equal("the agent completed", Phone.RunAgent());
            string screen = Phone.Show();
            // The server gives 0.8 for GBP and 1.25 for CAD, so £1 = 1.25 / 0.8 = $1.5625.
            Assert.Matches(@"tile: /MainPage.xaml\?parameter=currency \[Currency\] back: \d\d:\d\d \d\d/\d\d/\d{4} \| GBP→CAD / £1 = / \$1.5625\n", screen);
            Assert.Matches(@"tile: / \[\] back: .* \| GBP→CAD / £1 = / \$1.5625\n", screen);

            Phone.Launch();
            OpenFromHub("currency");
            Assert.Equal("$1.56", Shown("convertToDisplay"));
        }

        [Fact]
        public void TheAgentDownloadsNothingWhileTheAppIsOpenOrTheRatesAreFresh()
        {
            LaunchFullVersionAndPinTheConverter();
            StartRatesServer();
            Assert.Equal("the agent completed", Phone.RunAgent());
            // Rates were just loaded by the open app, so the agent downloads nothing. After the
            // manual update the rates are fresh, so the count stays at the one download that the
            // update made.
            Assert.Equal(0, Server.RatesSent);

            Tap("update");
            Phone.Quit();
            Assert.Equal("the agent completed", Phone.RunAgent());
            Assert.Equal(1, Server.RatesSent);
        }

        [Fact]
        public void TheTrialRegistersNoTask()
        {
            // Without the paid flag the app stays a trial and registers no task for the agent.
            Assert.Equal("no task is registered", Phone.RunAgent());
        }
    }
}
