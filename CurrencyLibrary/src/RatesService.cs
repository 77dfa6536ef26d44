using System;

namespace CurrencyLibrary
{
    /// <summary>
    /// The address of the exchange-rates service's latest.json, asked by the app's sync and by the
    /// background agent. The environment variable CALCULATOR_RATES_SERVER, when set (for example
    /// http://127.0.0.1:5000), names another server that answers the same path in its place.
    /// </summary>
    public static class RatesService
    {
        const string serverVariable = "CALCULATOR_RATES_SERVER";
        const string defaultServer = "http://openexchangerates.org";
        const string appId = "YOUR_APP_ID";

        /// <summary>
        /// Read at every call, so a change of the variable applies to the next download.
        /// </summary>
        public static Uri LatestRates
        {
            get
            {
                string server = Environment.GetEnvironmentVariable(serverVariable);
                if (string.IsNullOrEmpty(server))
                {
                    server = defaultServer;
                }
                return new Uri(server.TrimEnd('/') + "/api/latest.json?app_id=" + appId);
            }
        }
    }
}
