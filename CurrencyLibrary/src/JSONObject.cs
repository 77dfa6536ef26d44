/*
 * Maps the service's JSON reply onto plain C# objects: Json.NET creates a JSONObject, fills its
 * rates property from the reply's "rates" object, and sets each double in Rates whose name matches
 * a key there. Nothing here downloads, converts or stores rates; the two classes only hold what
 * the deserializer writes. Keys in the reply that match no property are ignored under Json.NET's
 * default settings, so extra currencies the service adds do no harm.
 */
namespace CurrencyLibrary
{
    /// <summary>
    /// The reply of the exchange-rates service (latest.json), as Json.NET fills it. Only the rates
    /// are read; the base currency and timestamp of the reply are left out.
    /// </summary>
    public class JSONObject
    {
        /// <summary>
        /// Named in lower case to match the reply's "rates" key; if the reply carries no such
        /// object this stays null, and reading any code through it then throws a
        /// NullReferenceException.
        /// </summary>
        public Rates rates { get; set; }
    }

    /// <summary>
    /// One property per currency code of InitialRates, in units per US dollar. Callers list them by
    /// reflection and take each name as the code, so every property must be a double named by its
    /// code; a code missing from the reply reads 0.
    /// </summary>
    public class Rates
    {
        /// <summary>
        /// Every code is an auto-implemented public get/set property, since Json.NET needs the
        /// setter to fill it and callers need the getter to read it by name. A JSON null here would
        /// fail deserialization, as a double cannot hold null.
        /// </summary>
        public double AED { get; set; }
        public double AFN { get; set; }
        public double ALL { get; set; }
        public double AMD { get; set; }
        public double ANG { get; set; }
        public double AOA { get; set; }
        public double ARS { get; set; }
        public double AUD { get; set; }
        public double AWG { get; set; }
        public double AZN { get; set; }
        public double BAM { get; set; }
        public double BBD { get; set; }
        public double BDT { get; set; }
        public double BGN { get; set; }
        public double BHD { get; set; }
        public double BIF { get; set; }
        public double BMD { get; set; }
        public double BND { get; set; }
        public double BOB { get; set; }
        public double BRL { get; set; }
        public double BSD { get; set; }
        public double BTC { get; set; }
        public double BTN { get; set; }
        public double BWP { get; set; }
        public double BYR { get; set; }
        public double BZD { get; set; }
        public double CAD { get; set; }
        public double CDF { get; set; }
        public double CHF { get; set; }
        public double CLF { get; set; }
        public double CLP { get; set; }
        public double CNY { get; set; }
        public double COP { get; set; }
        public double CRC { get; set; }
        public double CUP { get; set; }
        public double CVE { get; set; }
        public double CZK { get; set; }
        public double DJF { get; set; }
        public double DKK { get; set; }
        public double DOP { get; set; }
        public double DZD { get; set; }
        public double EGP { get; set; }
        public double ETB { get; set; }
        /// <summary>
        /// Each value is the amount of this currency one dollar buys: with 0.9 here, 10 dollars is
        /// 9 of it, and 100 of it is 100 / 0.9 ≈ 111.11 dollars.
        /// </summary>
        public double EUR { get; set; }
        public double FJD { get; set; }
        public double FKP { get; set; }
        public double GBP { get; set; }
        public double GEL { get; set; }
        public double GHS { get; set; }
        public double GIP { get; set; }
        public double GMD { get; set; }
        public double GNF { get; set; }
        public double GTQ { get; set; }
        public double GYD { get; set; }
        public double HKD { get; set; }
        public double HNL { get; set; }
        public double HRK { get; set; }
        public double HTG { get; set; }
        public double HUF { get; set; }
        public double IDR { get; set; }
        public double ILS { get; set; }
        public double INR { get; set; }
        public double IQD { get; set; }
        public double IRR { get; set; }
        public double ISK { get; set; }
        public double JMD { get; set; }
        public double JOD { get; set; }
        public double JPY { get; set; }
        public double KES { get; set; }
        public double KGS { get; set; }
        public double KHR { get; set; }
        public double KMF { get; set; }
        public double KPW { get; set; }
        public double KRW { get; set; }
        public double KWD { get; set; }
        public double KYD { get; set; }
        public double KZT { get; set; }
        public double LAK { get; set; }
        public double LBP { get; set; }
        public double LKR { get; set; }
        public double LRD { get; set; }
        public double LSL { get; set; }
        public double LTL { get; set; }
        public double LVL { get; set; }
        public double LYD { get; set; }
        public double MAD { get; set; }
        public double MDL { get; set; }
        public double MGA { get; set; }
        public double MKD { get; set; }
        public double MMK { get; set; }
        public double MNT { get; set; }
        public double MOP { get; set; }
        public double MRO { get; set; }
        public double MUR { get; set; }
        public double MVR { get; set; }
        public double MWK { get; set; }
        public double MXN { get; set; }
        public double MYR { get; set; }
        public double MZN { get; set; }
        public double NAD { get; set; }
        public double NGN { get; set; }
        public double NIO { get; set; }
        public double NOK { get; set; }
        public double NPR { get; set; }
        public double NZD { get; set; }
        public double OMR { get; set; }
        public double PAB { get; set; }
        public double PEN { get; set; }
        public double PGK { get; set; }
        public double PHP { get; set; }
        public double PKR { get; set; }
        public double PLN { get; set; }
        public double PYG { get; set; }
        public double QAR { get; set; }
        public double RON { get; set; }
        public double RSD { get; set; }
        public double RUB { get; set; }
        public double RWF { get; set; }
        public double SAR { get; set; }
        public double SBD { get; set; }
        public double SCR { get; set; }
        public double SDG { get; set; }
        public double SEK { get; set; }
        public double SGD { get; set; }
        public double SHP { get; set; }
        public double SLL { get; set; }
        public double SOS { get; set; }
        public double SRD { get; set; }
        public double STD { get; set; }
        public double SVC { get; set; }
        public double SYP { get; set; }
        public double SZL { get; set; }
        public double THB { get; set; }
        public double TJS { get; set; }
        public double TMT { get; set; }
        public double TND { get; set; }
        public double TOP { get; set; }
        /// <summary>
        /// The name is not a clash with the try keyword because C# keywords are case-sensitive;
        /// renaming it to lower case would need the @ prefix.
        /// </summary>
        public double TRY { get; set; }
        public double TTD { get; set; }
        public double TWD { get; set; }
        public double TZS { get; set; }
        public double UAH { get; set; }
        public double UGX { get; set; }
        /// <summary>
        /// As the base of the units-per-dollar rates, this code converts at 1 to the dollar; a
        /// reply that omits it still leaves 0 here like any other code.
        /// </summary>
        public double USD { get; set; }
        public double UYU { get; set; }
        public double UZS { get; set; }
        public double VEF { get; set; }
        public double VND { get; set; }
        public double VUV { get; set; }
        public double WST { get; set; }
        public double XAF { get; set; }
        public double XCD { get; set; }
        public double XDR { get; set; }
        public double XOF { get; set; }
        public double XPF { get; set; }
        public double YER { get; set; }
        public double ZAR { get; set; }
        /// <summary>
        /// To add a currency, add one more double property named exactly as its key in the reply;
        /// reflection callers pick it up with no other change, while a code the service stops
        /// sending reads 0.
        /// </summary>
        public double ZMK { get; set; }
    }
}
