/*
 * Checks that the start-up calculator adds 7 + 8 to 15, logs the sum in its history and keeps 15
 * across a restart.
 */
using Xunit;

namespace Calculator.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void TheDefaultCalculatorAddsAndKeepsItsResultAcrossARestart()
        {
            Tap("7", "+", "8", "=");
            Assert.Equal("15", Shown("display"));
            Assert.Equal(" 7 + 8 =", Shown("history"));

            Restart();
            Assert.Equal("15", Shown("display"));
        }
    }
}
