/*
 * Builds a fixed catalogue of currency entries keyed by three-letter code, and a list of the same
 * entries ordered by country name. The static constructor of Currencies fills a local dictionary
 * with one CurrencyItem per code and then assigns it to the static Dict field. The runtime runs
 * that constructor once, before Dict is first read. CurrencyList relies on that order:
 * constructing one reads Currencies.Dict, copies its values into the list and then sorts them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Resources;
using System.Globalization;

namespace CurrencyLibrary
{
    /// <summary>
    /// Every catalogue entry sorted by country name. string.Compare uses the current culture, so
    /// the order can differ between phone languages.
    /// </summary>
    public class CurrencyList : List<CurrencyItem>
    {
        /// <summary>
        /// Each call builds a new, separate list, so reordering or removing items in one list
        /// leaves the dictionary and other lists as they were. Reading Currencies.Dict here
        /// triggers the static constructor on first use. If that constructor threw, this
        /// constructor throws a TypeInitializationException on every attempt, not just the first.
        /// </summary>
        public CurrencyList()
        {
            // Dictionary enumeration order is not defined, so items arrive in no particular order;
            // only the sort below fixes the final order. The list ends with exactly as many items
            // as Dict has keys. If Dict has been reassigned to null, the foreach throws a
            // NullReferenceException before any item is added.
            foreach (KeyValuePair<string, CurrencyItem> keyValue in Currencies.Dict)
                this.Add(keyValue.Value);

            // List.Sort is not a stable sort, so two items whose Country values compare as equal
            // can come out in either relative order. The anonymous delegate is converted to a
            // Comparison<CurrencyItem> and called on pairs of items during the sort.
            this.Sort(delegate(CurrencyItem x, CurrencyItem y)
            {
                // A negative result places x before y, zero means equal, and a positive result
                // places y first. For example, comparing "Albania" with "Algeria" gives a negative
                // value because 'b' sorts before 'g', so Albania comes first. A null Country
                // compares as less than any string, so such items sort to the front, and two nulls
                // compare as equal.
                return string.Compare(x.Country, y.Country);
            });
        }
    }

    /// <summary>
    /// The fixed catalogue keyed by ISO code. Constructor arguments are code, flag image name,
    /// formatting culture, negative prefix, positive prefix, suffix and localized country name. A
    /// currency uses either a prefix pair or a suffix; when the suffix is set both prefixes are "-"
    /// and "", so a negative amount reads like "-5 Kč" and a positive one "5 Kč".
    /// </summary>
    public class Currencies
    {
        /// <summary>
        /// The runtime runs this at most once, before the first access to Dict, and other threads
        /// that touch the type wait until it finishes. Every entry below is built during that
        /// single run; none is created later or on demand.
        /// </summary>
        static Currencies()
        {
            // No initial capacity is given, so the dictionary resizes as entries are added. The
            // default string comparer is ordinal and case-sensitive, so a lookup with "usd" finds
            // nothing even though "USD" is present.
            Dictionary<string, CurrencyItem> dict = new Dictionary<string, CurrencyItem>();

            // Dictionary.Add throws on a repeated code, so a duplicate entry fails the static
            // constructor and makes the whole type unusable.
            dict.Add("AED", new CurrencyItem("AED", "ae", "en-GB", "-", "", " DH", CurrencyResources.AED));
            // Each entry repeats its code, once as the key and once as the first constructor
            // argument. Nothing here checks that the two agree, so a mismatch would file an item
            // under a key that differs from its own code.
            dict.Add("AFN", new CurrencyItem("AFN", "af", "en-GB", "-", "", " Af", CurrencyResources.AFN));
            // The culture argument is chosen per entry: regional cultures such as sq-AL sit beside
            // the many entries that use en-GB. In every entry except INR, the symbol text is
            // written out in the prefix or suffix arguments rather than taken from a culture.
            dict.Add("ALL", new CurrencyItem("ALL", "al", "sq-AL", "-", "", " Lek", CurrencyResources.ALL));
            dict.Add("AMD", new CurrencyItem("AMD", "am", "en-GB", "-", "", " dr.", CurrencyResources.AMD));
            // For prefix currencies the negative prefix carries the sign, either before the symbol
            // ("-NAƒ") or after it ("$-"), following each region's own convention.
            dict.Add("ANG", new CurrencyItem("ANG", "an", "en-GB", "-NAƒ", "NAƒ", "", CurrencyResources.ANG));
            dict.Add("AOA", new CurrencyItem("AOA", "ao", "en-GB", "-", "", " Kz", CurrencyResources.AOA));
            dict.Add("ARS", new CurrencyItem("ARS", "ar", "es-AR", "$-", "$", "", CurrencyResources.ARS));
            dict.Add("AUD", new CurrencyItem("AUD", "au", "en-AU", "-$", "$", "", CurrencyResources.AUD));
            dict.Add("AWG", new CurrencyItem("AWG", "aw", "en-GB", "-ƒ", "ƒ", "", CurrencyResources.AWG));
            // Culture names may carry a script tag, as in az-Latn-AZ. Here the name is passed as a
            // plain string, unlike the INR entry, which builds CultureInfo objects inside this
            // constructor.
            dict.Add("AZN", new CurrencyItem("AZN", "az", "az-Latn-AZ", "-", "", " man.", CurrencyResources.AZN));
            dict.Add("BAM", new CurrencyItem("BAM", "ba", "en-GB", "-", "", " KM", CurrencyResources.BAM));
            // en-029 uses the UN M.49 area code 029, the Caribbean, in place of a country; BBD,
            // BMD, BSD and XCD use it.
            dict.Add("BBD", new CurrencyItem("BBD", "bb", "en-029", "-$", "$", "", CurrencyResources.BBD));
            dict.Add("BDT", new CurrencyItem("BDT", "bd", "en-GB", "-৳", "৳", "", CurrencyResources.BDT));
            dict.Add("BGN", new CurrencyItem("BGN", "bg", "bg-BG", "-", "", " лв", CurrencyResources.BGN));
            // The negative prefix is the positive prefix with "-" appended, so the sign sits after
            // the symbol and its space. DZD, IQD, JOD, KWD, LYD, TND and several others follow the
            // same pattern.
            dict.Add("BHD", new CurrencyItem("BHD", "bh", "en-GB", "BD -", "BD ", "", CurrencyResources.BHD));
            dict.Add("BIF", new CurrencyItem("BIF", "bi", "en-GB", "-", "", " Fbu", CurrencyResources.BIF));
            dict.Add("BMD", new CurrencyItem("BMD", "bm", "en-029", "-$", "$", "", CurrencyResources.BMD));
            dict.Add("BND", new CurrencyItem("BND", "bn", "ms-BN", "-$", "$", "", CurrencyResources.BND));
            dict.Add("BOB", new CurrencyItem("BOB", "bo", "es-BO", "Bs.-", "Bs. ", "", CurrencyResources.BOB));
            // Prefixes that end in a space keep the symbol apart from the digits, e.g. "R$ 10".
            dict.Add("BRL", new CurrencyItem("BRL", "br", "pt-BR", "-RS$ ", "R$ ", "", CurrencyResources.BRL));
            dict.Add("BSD", new CurrencyItem("BSD", "bs", "en-029", "-$", "$", "", CurrencyResources.BSD));
            // BTC uses the Bitcoin flag image and is put in the catch-all group by GetCountryKey
            // rather than under its country letter.
            dict.Add("BTC", new CurrencyItem("BTC", "Bitcoin", "en-US", "-", "", " BTC", CurrencyResources.BTC));
            dict.Add("BTN", new CurrencyItem("BTN", "bt", "en-GB", "-Nu.", "Nu.", "", CurrencyResources.BTN));
            dict.Add("BWP", new CurrencyItem("BWP", "bw", "en-GB", "-P", "P", "", CurrencyResources.BWP));
            dict.Add("BYR", new CurrencyItem("BYR", "by", "be-BY", "-", "", " p.", CurrencyResources.BYR));
            dict.Add("BZD", new CurrencyItem("BZD", "bz", "en-BZ", "-BZ$", "BZ$", "", CurrencyResources.BZD));
            dict.Add("CAD", new CurrencyItem("CAD", "ca", "en-CA", "-$", "$", "", CurrencyResources.CAD));
            dict.Add("CDF", new CurrencyItem("CDF", "cd", "fr-FR", "-", "", " FC", CurrencyResources.CDF));
            // Suffix currencies may still name a regional culture, here de-CH. The culture
            // argument therefore does not decide whether a prefix or a suffix is used; that comes
            // only from which of those strings are filled in.
            dict.Add("CHF", new CurrencyItem("CHF", "ch", "de-CH", "-", "", " Fr.", CurrencyResources.CHF));
            // Two codes may share a flag image, since the image name is not a key.
            dict.Add("CLF", new CurrencyItem("CLF", "cl", "es-CL", "-", "", " UF", CurrencyResources.CLF));
            // Both prefixes end in a space, so the gap after "$" is the same for negative and
            // positive amounts, unlike the ZAR entry.
            dict.Add("CLP", new CurrencyItem("CLP", "cl", "es-CL", "-$ ", "$ ", "", CurrencyResources.CLP));
            dict.Add("CNY", new CurrencyItem("CNY", "cn", "zh-CN", "¥-", "¥", "", CurrencyResources.CNY));
            dict.Add("COP", new CurrencyItem("COP", "co", "es-CO", "-$ ", "$ ", "", CurrencyResources.COP));
            dict.Add("CRC", new CurrencyItem("CRC", "cr", "es-CR", "-₡", "₡", "", CurrencyResources.CRC));
            dict.Add("CUP", new CurrencyItem("CUP", "cu", "es-CL", "-$", "$", "", CurrencyResources.CUP));
            dict.Add("CVE", new CurrencyItem("CVE", "cv", "en-GB", "-$", "$", "", CurrencyResources.CVE));
            dict.Add("CZK", new CurrencyItem("CZK", "cz", "cs-CZ", "-", "", " Kč", CurrencyResources.CZK));
            dict.Add("DJF", new CurrencyItem("DJF", "dj", "en-GB", "-", "", " FDj", CurrencyResources.DJF));
            dict.Add("DKK", new CurrencyItem("DKK", "dk", "da-DK", "kr. -", "kr. ", "", CurrencyResources.DKK));
            dict.Add("DOP", new CurrencyItem("DOP", "do", "es-DO", "-RD$", "RD$", "", CurrencyResources.DOP));
            dict.Add("DZD", new CurrencyItem("DZD", "dz", "en-GB", "Da -", "DA ", "", CurrencyResources.DZD));
            dict.Add("EGP", new CurrencyItem("EGP", "eg", "en-GB", "-£", "£", "", CurrencyResources.EGP));
            dict.Add("ETB", new CurrencyItem("ETB", "et", "en-GB", "-", "", " Br", CurrencyResources.ETB));
            // The image name need not be a country code; here it selects "/Flags/_European
            // Union.png".
            dict.Add("EUR", new CurrencyItem("EUR", "_European Union", "fr-FR", "-", "", " €", CurrencyResources.EUR));
            dict.Add("FJD", new CurrencyItem("FJD", "fj", "en-GB", "-FJ$", "FJ$", "", CurrencyResources.FJD));
            dict.Add("FKP", new CurrencyItem("FKP", "fk", "en-GB", "-£", "£", "", CurrencyResources.FKP));
            // Several codes share these exact symbol strings: EGP, FKP, GIP, LBP, SDG, SHP and SYP
            // also use "-£" and "£". The symbol alone cannot identify a currency; only the code
            // and the country text tell them apart.
            dict.Add("GBP", new CurrencyItem("GBP", "gb", "en-GB", "-£", "£", "", CurrencyResources.GBP));
            dict.Add("GEL", new CurrencyItem("GEL", "ge", "en-GB", "-", "", " lari", CurrencyResources.GEL));
            dict.Add("GHS", new CurrencyItem("GHS", "gh", "en-GB", "-¢", "¢", "", CurrencyResources.GHS));
            dict.Add("GIP", new CurrencyItem("GIP", "gi", "en-GB", "-£", "£", "", CurrencyResources.GIP));
            dict.Add("GMD", new CurrencyItem("GMD", "gm", "en-GB", "-D", "D", "", CurrencyResources.GMD));
            // Every entry that names fr-FR is a suffix currency: CDF, EUR, GNF, KMF, RWF, XAF, XOF
            // and XPF.
            dict.Add("GNF", new CurrencyItem("GNF", "gn", "fr-FR", "-", "", " FG", CurrencyResources.GNF));
            dict.Add("GTQ", new CurrencyItem("GTQ", "gt", "es-GT", "-Q", "Q", "", CurrencyResources.GTQ));
            dict.Add("GYD", new CurrencyItem("GYD", "gy", "en-GB", "-$", "$", "", CurrencyResources.GYD));
            dict.Add("HKD", new CurrencyItem("HKD", "hk", "zh-HK", "-HK$", "HK$", "", CurrencyResources.HKD));
            dict.Add("HNL", new CurrencyItem("HNL", "hn", "es-HN", "L. -", "L. ", "", CurrencyResources.HNL));
            dict.Add("HRK", new CurrencyItem("HRK", "hr", "hr-HR", "-", "", " kn", CurrencyResources.HRK));
            dict.Add("HTG", new CurrencyItem("HTG", "ht", "en-GB", "-G", "G", "", CurrencyResources.HTG));
            dict.Add("HUF", new CurrencyItem("HUF", "hu", "hu-HU", "-", "", " Ft", CurrencyResources.HUF));
            dict.Add("IDR", new CurrencyItem("IDR", "id", "id-ID", "-Rp ", "Rp ", "", CurrencyResources.IDR));
            dict.Add("ILS", new CurrencyItem("ILS", "il", "en-GB", "-₪", "₪", "", CurrencyResources.ILS));
            // The rupee prefix is the platform's own en-IN currency symbol, so that prefix stays
            // whatever symbol the phone renders. This needs the en-IN culture to exist when the
            // constructor runs, otherwise the constructor throws.
            dict.Add("INR", new CurrencyItem("INR", "in", "en-IN", new CultureInfo("en-IN").NumberFormat.CurrencySymbol + "-", new CultureInfo("en-IN").NumberFormat.CurrencySymbol, "", CurrencyResources.INR));
            dict.Add("IQD", new CurrencyItem("IQD", "iq", "en-GB", "ID -", "ID ", "", CurrencyResources.IQD));
            dict.Add("IRR", new CurrencyItem("IRR", "ir", "en-GB", "-", "", " IR", CurrencyResources.IRR));
            dict.Add("ISK", new CurrencyItem("ISK", "is", "is-IS", "-", "", " kr.", CurrencyResources.ISK));
            dict.Add("JMD", new CurrencyItem("JMD", "jm", "en-JM", "-J$", "J$", "", CurrencyResources.JMD));
            dict.Add("JOD", new CurrencyItem("JOD", "jo", "en-GB", "JD -", "JD ", "", CurrencyResources.JOD));
            dict.Add("JPY", new CurrencyItem("JPY", "jp", "ja-JP", "-¥", "¥", "", CurrencyResources.JPY));
            dict.Add("KES", new CurrencyItem("KES", "ke", "sw-KE", "KSh -", "KSh ", "", CurrencyResources.KES));
            dict.Add("KGS", new CurrencyItem("KGS", "kg", "ky-KG", "-", "", " som", CurrencyResources.KGS));
            dict.Add("KHR", new CurrencyItem("KHR", "kh", "en-GB", "-៛", "៛", "", CurrencyResources.KHR));
            dict.Add("KMF", new CurrencyItem("KMF", "km", "fr-FR", "-", "", " CF", CurrencyResources.KMF));
            dict.Add("KPW", new CurrencyItem("KPW", "kp", "ko-KR", "-₩", "₩", "", CurrencyResources.KPW));
            // KPW above has identical culture and prefix strings, so these two entries differ only
            // in code, image name and country text.
            dict.Add("KRW", new CurrencyItem("KRW", "kr", "ko-KR", "-₩", "₩", "", CurrencyResources.KRW));
            dict.Add("KWD", new CurrencyItem("KWD", "kw", "en-GB", "KD -", "KD ", "", CurrencyResources.KWD));
            dict.Add("KYD", new CurrencyItem("KYD", "ky", "en-GB", "-$", "$", "", CurrencyResources.KYD));
            dict.Add("KZT", new CurrencyItem("KZT", "kz", "en-GB", "-T", "T", "", CurrencyResources.KZT));
            dict.Add("LAK", new CurrencyItem("LAK", "la", "en-GB", "-₭", "₭", "", CurrencyResources.LAK));
            dict.Add("LBP", new CurrencyItem("LBP", "lb", "en-GB", "-£", "£", "", CurrencyResources.LBP));
            dict.Add("LKR", new CurrencyItem("LKR", "lk", "en-GB", "-₨", "₨", "", CurrencyResources.LKR));
            dict.Add("LRD", new CurrencyItem("LRD", "lr", "en-GB", "-L$", "L$", "", CurrencyResources.LRD));
            dict.Add("LSL", new CurrencyItem("LSL", "ls", "en-GB", "-L", "L", "", CurrencyResources.LSL));
            dict.Add("LTL", new CurrencyItem("LTL", "lt", "lt-LT", "-", "", " Lt", CurrencyResources.LTL));
            dict.Add("LVL", new CurrencyItem("LVL", "lv", "lv-LV", "-Ls ", "Ls ", "", CurrencyResources.LVL));
            dict.Add("LYD", new CurrencyItem("LYD", "ly", "en-GB", "LD -", "LD ", "", CurrencyResources.LYD));
            dict.Add("MAD", new CurrencyItem("MAD", "ma", "en-GB", "-", "", " dir.", CurrencyResources.MAD));
            dict.Add("MDL", new CurrencyItem("MDL", "md", "en-GB", "-", "", " lei", CurrencyResources.MDL));
            dict.Add("MGA", new CurrencyItem("MGA", "mg", "en-GB", "-Ar", "Ar", "", CurrencyResources.MGA));
            dict.Add("MKD", new CurrencyItem("MKD", "mk", "mk-MK", "-", "", " ден.", CurrencyResources.MKD));
            dict.Add("MMK", new CurrencyItem("MMK", "mm", "en-GB", "-K", "K", "", CurrencyResources.MMK));
            // Some suffixes have no leading space, so the symbol sits directly after the number,
            // e.g. "5₮".
            dict.Add("MNT", new CurrencyItem("MNT", "mn", "mn-MN", "-", "", "₮", CurrencyResources.MNT));
            dict.Add("MOP", new CurrencyItem("MOP", "mo", "zh-MO", "-MOP$", "MOP$", "", CurrencyResources.MOP));
            dict.Add("MRO", new CurrencyItem("MRO", "mr", "en-GB", "-", "", " UM", CurrencyResources.MRO));
            dict.Add("MUR", new CurrencyItem("MUR", "mu", "en-GB", "-₨", "₨", "", CurrencyResources.MUR));
            dict.Add("MVR", new CurrencyItem("MVR", "mv", "en-GB", "Rf. -", "Rf. ", "", CurrencyResources.MVR));
            dict.Add("MWK", new CurrencyItem("MWK", "mw", "en-GB", "MK -", "MK ", "", CurrencyResources.MWK));
            dict.Add("MXN", new CurrencyItem("MXN", "mx", "es-MX", "-$", "$", "", CurrencyResources.MXN));
            dict.Add("MYR", new CurrencyItem("MYR", "my", "ms-MY", "RM -", "RM ", "", CurrencyResources.MYR));
            dict.Add("MZN", new CurrencyItem("MZN", "mz", "en-GB", "-MT", "MT", "", CurrencyResources.MZN));
            dict.Add("NAD", new CurrencyItem("NAD", "na", "en-GB", "-$", "$", "", CurrencyResources.NAD));
            dict.Add("NGN", new CurrencyItem("NGN", "ng", "en-GB", "-₦", "₦", "", CurrencyResources.NGN));
            dict.Add("NIO", new CurrencyItem("NIO", "ni", "es-NI", "C$ -", "C$ ", "", CurrencyResources.NIO));
            dict.Add("NOK", new CurrencyItem("NOK", "no", "nb-NO", "kr -", "kr ", "", CurrencyResources.NOK));
            dict.Add("NPR", new CurrencyItem("NPR", "np", "en-GB", "-₨", "₨", "", CurrencyResources.NPR));
            dict.Add("NZD", new CurrencyItem("NZD", "nz", "en-NZ", "-$", "$", "", CurrencyResources.NZD));
            dict.Add("OMR", new CurrencyItem("OMR", "om", "en-GB", "-", "", " OR", CurrencyResources.OMR));
            dict.Add("PAB", new CurrencyItem("PAB", "pa", "es-PA", "B/. -", "B/. ", "", CurrencyResources.PAB));
            dict.Add("PEN", new CurrencyItem("PEN", "pe", "es-PE", "S/. -", "S/. ", "", CurrencyResources.PEN));
            dict.Add("PGK", new CurrencyItem("PGK", "pg", "en-GB", "-K", "K", "", CurrencyResources.PGK));
            dict.Add("PHP", new CurrencyItem("PHP", "ph", "en-PH", "-₱", "₱", "", CurrencyResources.PHP));
            dict.Add("PKR", new CurrencyItem("PKR", "pk", "en-GB", "-₨", "₨", "", CurrencyResources.PKR));
            dict.Add("PLN", new CurrencyItem("PLN", "pl", "pl-PL", "-", "", " zł", CurrencyResources.PLN));
            dict.Add("PYG", new CurrencyItem("PYG", "py", "es-PY", "Gs -", "Gs ", "", CurrencyResources.PYG));
            dict.Add("QAR", new CurrencyItem("QAR", "qa", "en-GB", "-", "", " QR", CurrencyResources.QAR));
            // MDL also uses the " lei" suffix, but with en-GB where this entry uses ro-RO.
            dict.Add("RON", new CurrencyItem("RON", "ro", "ro-RO", "-", "", " lei", CurrencyResources.RON));
            dict.Add("RSD", new CurrencyItem("RSD", "rs", "sr-Latn-CS", "-", "", " Din.", CurrencyResources.RSD));
            // Like MNT, VND and VUV, this suffix has no leading space.
            dict.Add("RUB", new CurrencyItem("RUB", "ru", "ru-RU", "-", "", "р.", CurrencyResources.RUB));
            dict.Add("RWF", new CurrencyItem("RWF", "rw", "fr-FR", "-", "", " FRw", CurrencyResources.RWF));
            dict.Add("SAR", new CurrencyItem("SAR", "sa", "en-GB", "-", "", " SR", CurrencyResources.SAR));
            dict.Add("SBD", new CurrencyItem("SBD", "sb", "en-GB", "-$", "$", "", CurrencyResources.SBD));
            dict.Add("SCR", new CurrencyItem("SCR", "sc", "en-GB", "-₨", "₨", "", CurrencyResources.SCR));
            dict.Add("SDG", new CurrencyItem("SDG", "sd", "en-GB", "-£", "£", "", CurrencyResources.SDG));
            dict.Add("SEK", new CurrencyItem("SEK", "se", "sv-SE", "-", "", " kr", CurrencyResources.SEK));
            dict.Add("SGD", new CurrencyItem("SGD", "sg", "zh-SG", "-$", "$", "", CurrencyResources.SGD));
            dict.Add("SHP", new CurrencyItem("SHP", "sh", "en-GB", "-£", "£", "", CurrencyResources.SHP));
            dict.Add("SLL", new CurrencyItem("SLL", "sl", "en-GB", "-", "", " Le", CurrencyResources.SLL));
            dict.Add("SOS", new CurrencyItem("SOS", "so", "en-GB", "-Sh.So.", "Sh.So.", "", CurrencyResources.SOS));
            dict.Add("SRD", new CurrencyItem("SRD", "sr", "en-GB", "-$", "$", "", CurrencyResources.SRD));
            dict.Add("STD", new CurrencyItem("STD", "st", "en-GB", "-Db", "Db", "", CurrencyResources.STD));
            dict.Add("SVC", new CurrencyItem("SVC", "sv", "es-SV", "-$", "$", "", CurrencyResources.SVC));
            dict.Add("SYP", new CurrencyItem("SYP", "sy", "en-GB", "-£", "£", "", CurrencyResources.SYP));
            dict.Add("SZL", new CurrencyItem("SZL", "sz", "en-GB", "-L", "L", "", CurrencyResources.SZL));
            dict.Add("THB", new CurrencyItem("THB", "th", "en-GB", "-฿", "฿", "", CurrencyResources.THB));
            dict.Add("TJS", new CurrencyItem("TJS", "tj", "en-GB", "-", "", " som", CurrencyResources.TJS));
            dict.Add("TMT", new CurrencyItem("TMT", "tm", "en-GB", "-", "", " m", CurrencyResources.TMT));
            dict.Add("TND", new CurrencyItem("TND", "tn", "en-GB", "TD -", "TD ", "", CurrencyResources.TND));
            dict.Add("TOP", new CurrencyItem("TOP", "to", "en-GB", "-T$", "T$", "", CurrencyResources.TOP));
            dict.Add("TRY", new CurrencyItem("TRY", "tr", "tr-TR", "-", "", " TL", CurrencyResources.TRY));
            dict.Add("TTD", new CurrencyItem("TTD", "tt", "en-TT", "-TT$", "TT$", "", CurrencyResources.TTD));
            dict.Add("TWD", new CurrencyItem("TWD", "tw", "zh-TW", "-NT$", "NT$", "", CurrencyResources.TWD));
            dict.Add("TZS", new CurrencyItem("TZS", "tz", "en-GB", "-Sh.", "Sh.", "", CurrencyResources.TZS));
            dict.Add("UAH", new CurrencyItem("UAH", "ua", "uk-UA", "-", "", " ₴", CurrencyResources.UAH));
            dict.Add("UGX", new CurrencyItem("UGX", "ug", "en-GB", "-USh", "USh", "", CurrencyResources.UGX));
            dict.Add("USD", new CurrencyItem("USD", "us", "en-US", "-$", "$", "", CurrencyResources.USD));
            dict.Add("UYU", new CurrencyItem("UYU", "uy", "es-UY", "$U -", "$U ", "", CurrencyResources.UYU));
            dict.Add("UZS", new CurrencyItem("UZS", "uz", "uz-Latn-UZ", "-", "", " som", CurrencyResources.UZS));
            dict.Add("VEF", new CurrencyItem("VEF", "ve", "es-VE", "Bs. -", "Bs. ", "", CurrencyResources.VEF));
            dict.Add("VND", new CurrencyItem("VND", "vn", "en-GB", "-", "", "₫", CurrencyResources.VND));
            dict.Add("VUV", new CurrencyItem("VUV", "vu", "en-GB", "-", "", "VT", CurrencyResources.VUV));
            dict.Add("WST", new CurrencyItem("WST", "ws", "en-GB", "-WS$", "WS$", "", CurrencyResources.WST));
            // X-codes have an empty image, so FlagUri gives "/Flags/.png"; they are also grouped
            // under '⚐' whatever their country name.
            dict.Add("XAF", new CurrencyItem("XAF", "", "fr-FR", "-", "", " CFA", CurrencyResources.XAF));
            // An empty image name does not imply a suffix currency: XCD is a prefix currency with
            // "-$" and "$".
            dict.Add("XCD", new CurrencyItem("XCD", "", "en-029", "-$", "$", "", CurrencyResources.XCD));
            dict.Add("XDR", new CurrencyItem("XDR", "", "en-GB", "-", "", " SDR", CurrencyResources.XDR));
            dict.Add("XOF", new CurrencyItem("XOF", "", "fr-FR", "-", "", " CFA", CurrencyResources.XOF));
            dict.Add("XPF", new CurrencyItem("XPF", "", "fr-FR", "-", "", " F", CurrencyResources.XPF));
            dict.Add("YER", new CurrencyItem("YER", "ye", "en-GB", "-", "", " YR", CurrencyResources.YER));
            // The prefixes differ by more than the sign: the positive one ends in a space and the
            // negative one does not, so only the positive prefix leaves a gap before the digits.
            dict.Add("ZAR", new CurrencyItem("ZAR", "za", "af-ZA", "R-", "R ", "", CurrencyResources.ZAR));
            // Entries run in alphabetical order of code from AED to ZMK. That order has no effect
            // on lookups or on CurrencyList, which sorts by country name.
            dict.Add("ZMK", new CurrencyItem("ZMK", "zm", "en-GB", "-", "", " ZK", CurrencyResources.ZMK));

            // Published only after every entry is added, so callers never see a partly filled
            // dictionary.
            Dict = dict;
        }

        /// <summary>
        /// Public and writable; CurrencyList reads whatever this holds at construction time, and
        /// entries are shared objects, so rate changes on one list show in every list.
        /// </summary>
        public static Dictionary<string, CurrencyItem> Dict;
    }
}
