/*
 * Builds, once per program run, a shared lookup table of 256 ASCIIKey entries that pairs each byte
 * value from 0 to 255 with a string to display for it. The static constructor fills the public
 * List in ascending byte order, so an entry's position in the list equals its Byte. ASCIIViewModel
 * relies on this: it indexes List directly with computed offsets instead of searching by Byte.
 * Codes 0–31 and 127 get their control-code abbreviations, and the printable codes get the
 * character itself.
 */
using System.Collections.ObjectModel;

namespace CalculatorLibrary
{
    /// <summary>
    /// Static, so the table exists once and every view model instance shares it; there is nothing
    /// to construct or pass around.
    /// </summary>
    public static class ASCII
    {
        /// <summary>
        /// Public, mutable and not read-only. The constructor leaves it with 256 entries at indexes
        /// 0 to 255. Any code that adds, removes, reorders or replaces the collection breaks the
        /// index-equals-Byte rule the view model depends on, or makes its indexing go out of range.
        /// </summary>
        public static Collection<ASCIIKey> List;

        /// <summary>
        /// The runtime runs this static constructor once, before the first access to ASCII.List, so
        /// callers never see a partly filled or null list. If it threw, every later use of ASCII
        /// would throw TypeInitializationException.
        /// </summary>
        static ASCII()
        {
            // The indexer of Collection<T> throws ArgumentOutOfRangeException for an index below 0
            // or at least Count. That is how a bad offset from the view model shows up.
            ASCII.List = new Collection<ASCIIKey>();
            // Entry n must be the n-th Add. Inserting or dropping a line anywhere shifts every
            // later entry, so List[65] would no longer hold the key whose Byte is 65.
            ASCII.List.Add(new ASCIIKey("NUL", 000));
            ASCII.List.Add(new ASCIIKey("SOH", 001));
            ASCII.List.Add(new ASCIIKey("STX", 002));
            ASCII.List.Add(new ASCIIKey("ETX", 003));
            ASCII.List.Add(new ASCIIKey("EOT", 004));
            ASCII.List.Add(new ASCIIKey("ENQ", 005));
            ASCII.List.Add(new ASCIIKey("ACK", 006));
            ASCII.List.Add(new ASCIIKey("BEL", 007));
            // The leading zeros only pad the column for alignment. C# has no octal literals, so
            // 008 and 009 compile as decimal eight and nine, and 010 below is ten. Each literal is
            // an int constant that fits in a byte, so it converts implicitly; a value above 255
            // would not compile.
            ASCII.List.Add(new ASCIIKey("BS",  008));
            ASCII.List.Add(new ASCIIKey("TAB", 009));
            // Decimal ten, not octal eight, for the reason given at 008.
            ASCII.List.Add(new ASCIIKey("LF",  010));
            ASCII.List.Add(new ASCIIKey("VT",  011));
            ASCII.List.Add(new ASCIIKey("FF",  012));
            ASCII.List.Add(new ASCIIKey("CR",  013));
            ASCII.List.Add(new ASCIIKey("SO",  014));
            ASCII.List.Add(new ASCIIKey("SI",  015));
            ASCII.List.Add(new ASCIIKey("DLE", 016));
            ASCII.List.Add(new ASCIIKey("DC1", 017));
            ASCII.List.Add(new ASCIIKey("DC2", 018));
            ASCII.List.Add(new ASCIIKey("DC3", 019));
            ASCII.List.Add(new ASCIIKey("DC4", 020));
            ASCII.List.Add(new ASCIIKey("NAK", 021));
            ASCII.List.Add(new ASCIIKey("SYN", 022));
            ASCII.List.Add(new ASCIIKey("ETB", 023));
            ASCII.List.Add(new ASCIIKey("CAN", 024));
            ASCII.List.Add(new ASCIIKey("EM",  025));
            ASCII.List.Add(new ASCIIKey("SUB", 026));
            ASCII.List.Add(new ASCIIKey("ESC", 027));
            ASCII.List.Add(new ASCIIKey("FS",  028));
            ASCII.List.Add(new ASCIIKey("GS",  029));
            ASCII.List.Add(new ASCIIKey("RS",  030));
            // From 0 up to here each Character is the two- or three-letter name of the control
            // code, not the code itself, since these codes have no visible glyph.
            ASCII.List.Add(new ASCIIKey("US",  031));
            // Character is a single space, so a bound display shows nothing visible for 32 even
            // though the string is not empty.
            ASCII.List.Add(new ASCIIKey(" ",   032));         // SPACE
            ASCII.List.Add(new ASCIIKey("!",   033));         // Exclamation Mark
            // The backslash escapes the quote, so the string holds one character, a double quote.
            ASCII.List.Add(new ASCIIKey("\"",  034));         // Quotation Mark
            ASCII.List.Add(new ASCIIKey("#",   035));         // Number Sign
            ASCII.List.Add(new ASCIIKey("$",   036));         // Dollar Sign
            ASCII.List.Add(new ASCIIKey("%",   037));         // Percent Sign
            ASCII.List.Add(new ASCIIKey("&",   038));         // Ampersand
            ASCII.List.Add(new ASCIIKey("'",   039));         // Apostrophe
            ASCII.List.Add(new ASCIIKey("(",   040));         // Left Parenthesis              
            ASCII.List.Add(new ASCIIKey(")",   041));         // Right Parenthesis
            ASCII.List.Add(new ASCIIKey("*",   042));         // Asterisk   
            ASCII.List.Add(new ASCIIKey("+",   043));         // Plus Sign
            ASCII.List.Add(new ASCIIKey(",",   044));         // Comma
            ASCII.List.Add(new ASCIIKey("-",   045));         // Hyphen
            ASCII.List.Add(new ASCIIKey(".",   046));         // Period
            ASCII.List.Add(new ASCIIKey("/",   047));         // Solidus
            // The digits run from 48 to 57 in order, so a digit's numeric value is its Byte minus
            // 48. For "7", 55 − 48 = 7.
            ASCII.List.Add(new ASCIIKey("0",   048));
            ASCII.List.Add(new ASCIIKey("1",   049));
            ASCII.List.Add(new ASCIIKey("2",   050));
            ASCII.List.Add(new ASCIIKey("3",   051));
            ASCII.List.Add(new ASCIIKey("4",   052));
            ASCII.List.Add(new ASCIIKey("5",   053));
            ASCII.List.Add(new ASCIIKey("6",   054));
            ASCII.List.Add(new ASCIIKey("7",   055));
            ASCII.List.Add(new ASCIIKey("8",   056));
            ASCII.List.Add(new ASCIIKey("9",   057));
            ASCII.List.Add(new ASCIIKey(":",   058));         // Colon
            ASCII.List.Add(new ASCIIKey(";",   059));         // Semicolon
            ASCII.List.Add(new ASCIIKey("<",   060));         // Less-Than
            ASCII.List.Add(new ASCIIKey("=",   061));         // Equals Sign
            ASCII.List.Add(new ASCIIKey(">",   062));         // Greater-Than
            ASCII.List.Add(new ASCIIKey("?",   063));         // Question Mark
            ASCII.List.Add(new ASCIIKey("@",   064));         // Commercial at
            // Capital letters run from 65 to 90. In the view model's rows of 32, m = 1 reads
            // indexes 1, 33, 65 and 97, which are SOH, "!", "A" and "a".
            ASCII.List.Add(new ASCIIKey("A",   065));
            ASCII.List.Add(new ASCIIKey("B",   066));
            ASCII.List.Add(new ASCIIKey("C",   067));
            ASCII.List.Add(new ASCIIKey("D",   068));
            ASCII.List.Add(new ASCIIKey("E",   069));
            ASCII.List.Add(new ASCIIKey("F",   070));
            ASCII.List.Add(new ASCIIKey("G",   071));
            ASCII.List.Add(new ASCIIKey("H",   072));
            ASCII.List.Add(new ASCIIKey("I",   073));
            ASCII.List.Add(new ASCIIKey("J",   074));
            ASCII.List.Add(new ASCIIKey("K",   075));
            ASCII.List.Add(new ASCIIKey("L",   076));
            ASCII.List.Add(new ASCIIKey("M",   077));
            ASCII.List.Add(new ASCIIKey("N",   078));
            ASCII.List.Add(new ASCIIKey("O",   079));
            ASCII.List.Add(new ASCIIKey("P",   080));
            ASCII.List.Add(new ASCIIKey("Q",   081));
            ASCII.List.Add(new ASCIIKey("R",   082));
            ASCII.List.Add(new ASCIIKey("S",   083));
            ASCII.List.Add(new ASCIIKey("T",   084));
            ASCII.List.Add(new ASCIIKey("U",   085));
            ASCII.List.Add(new ASCIIKey("V",   086));
            ASCII.List.Add(new ASCIIKey("W",   087));
            ASCII.List.Add(new ASCIIKey("X",   088));
            ASCII.List.Add(new ASCIIKey("Y",   089));
            ASCII.List.Add(new ASCIIKey("Z",   090));
            ASCII.List.Add(new ASCIIKey("[",   091));
            // The doubled backslash is the C# escape for one backslash character.
            ASCII.List.Add(new ASCIIKey("\\",    092));         // Revers Solidus
            ASCII.List.Add(new ASCIIKey("]",   093));
            ASCII.List.Add(new ASCIIKey("^",   094));         // Circumflex Accent
            ASCII.List.Add(new ASCIIKey("_",   095));         // Low Line
            ASCII.List.Add(new ASCIIKey("`",   096));         // Grave Accent
            // Lower-case letters sit exactly 32 above their capitals: "a" at 97 is "A" at 65 plus
            // 32. This puts each pair in the same view-model row, in Character2 and Character3.
            ASCII.List.Add(new ASCIIKey("a",   097));
            ASCII.List.Add(new ASCIIKey("b",   098));
            ASCII.List.Add(new ASCIIKey("c",   099));
            ASCII.List.Add(new ASCIIKey("d",   100));
            ASCII.List.Add(new ASCIIKey("e",   101));
            ASCII.List.Add(new ASCIIKey("f",   102));
            ASCII.List.Add(new ASCIIKey("g",   103));
            ASCII.List.Add(new ASCIIKey("h",   104));
            ASCII.List.Add(new ASCIIKey("i",   105));
            ASCII.List.Add(new ASCIIKey("j",   106));
            ASCII.List.Add(new ASCIIKey("k",   107));
            ASCII.List.Add(new ASCIIKey("l",   108));
            ASCII.List.Add(new ASCIIKey("m",   109));
            ASCII.List.Add(new ASCIIKey("n",   110));
            ASCII.List.Add(new ASCIIKey("o",   111));
            ASCII.List.Add(new ASCIIKey("p",   112));
            ASCII.List.Add(new ASCIIKey("q",   113));
            ASCII.List.Add(new ASCIIKey("r",   114));
            ASCII.List.Add(new ASCIIKey("s",   115));
            ASCII.List.Add(new ASCIIKey("t",   116));
            ASCII.List.Add(new ASCIIKey("u",   117));
            ASCII.List.Add(new ASCIIKey("v",   118));
            ASCII.List.Add(new ASCIIKey("w",   119));
            ASCII.List.Add(new ASCIIKey("x",   120));
            ASCII.List.Add(new ASCIIKey("y",   121));
            ASCII.List.Add(new ASCIIKey("z",   122));
            ASCII.List.Add(new ASCIIKey("{",   123));         // Left Curly Bracket
            ASCII.List.Add(new ASCIIKey("|",   124));         // Vertical Line
            ASCII.List.Add(new ASCIIKey("}",   125));         // Right Curly Bracket
            ASCII.List.Add(new ASCIIKey("~",   126));         // Tilde
            // DEL closes the 7-bit range and, like 0–31, is stored by name. It is the last entry
            // the standard view reaches for m = 31, because 31 + 96 = 127.
            ASCII.List.Add(new ASCIIKey("DEL", 127));
            // Entries 128 to 255 are what SetASCIIKeysExtended reads, since it adds 128 to every
            // index. In the band from 128 to 159 the characters' Unicode code points differ from
            // their Byte; this one is U+20AC, not 128. So converting Byte straight to char does
            // not reproduce Character here.
            ASCII.List.Add(new ASCIIKey("€",  128));
            ASCII.List.Add(new ASCIIKey("",  129));
            ASCII.List.Add(new ASCIIKey("‚",  130));         // low left single quote
            ASCII.List.Add(new ASCIIKey("ƒ",  131));
            ASCII.List.Add(new ASCIIKey("„",  132));         // low left double quote
            ASCII.List.Add(new ASCIIKey("…",  133));         // ellipsis
            ASCII.List.Add(new ASCIIKey("†",  134));   
            ASCII.List.Add(new ASCIIKey("‡",  135));
            ASCII.List.Add(new ASCIIKey("ˆ",  136));         // circumflex
            ASCII.List.Add(new ASCIIKey("‰",  137));         // % per mille
            ASCII.List.Add(new ASCIIKey("Š",  138));
            ASCII.List.Add(new ASCIIKey("‹",  139));
            ASCII.List.Add(new ASCIIKey("Œ",  140));
            ASCII.List.Add(new ASCIIKey("",  141));
            ASCII.List.Add(new ASCIIKey("Ž",  142));
            ASCII.List.Add(new ASCIIKey("",  143));
            ASCII.List.Add(new ASCIIKey("",  144));
            ASCII.List.Add(new ASCIIKey("‘",  145));         // smart left quote
            ASCII.List.Add(new ASCIIKey("’",  146));         // smart right quote
            ASCII.List.Add(new ASCIIKey("“",  147));         // smart left double quote
            ASCII.List.Add(new ASCIIKey("”",  148));         // smart right double quote
            ASCII.List.Add(new ASCIIKey("•",  149));         // bullet
            ASCII.List.Add(new ASCIIKey("–",  150));         // EN Dash (between character widths)
            ASCII.List.Add(new ASCIIKey("—",  151));         // EM Dash (1 character width)
            ASCII.List.Add(new ASCIIKey("˜",  152));         // Small Tilde
            ASCII.List.Add(new ASCIIKey("™",  153));         // Trademark Sign (Ligature TM)
            ASCII.List.Add(new ASCIIKey("š",  154));
            ASCII.List.Add(new ASCIIKey("›",  155));
            ASCII.List.Add(new ASCIIKey("œ",  156));         // Ligature oe
            ASCII.List.Add(new ASCIIKey("",  157));
            ASCII.List.Add(new ASCIIKey("ž",  158));     
            ASCII.List.Add(new ASCIIKey("Ÿ",  159));         // Latin capital letter y with diaeresis
            ASCII.List.Add(new ASCIIKey("",  160));
            // From here on the visible characters have Unicode code points equal to their Byte (¡
            // is U+00A1, which is 161), so (char)Byte and Character agree.
            ASCII.List.Add(new ASCIIKey("¡",  161));         // inverted exclamation point
            ASCII.List.Add(new ASCIIKey("¢",  162));         // cent symbol
            ASCII.List.Add(new ASCIIKey("£",  163));         // GBP pound/sterling symbol
            ASCII.List.Add(new ASCIIKey("¤",  164));
            ASCII.List.Add(new ASCIIKey("¥",  165));         // yen symbol
            ASCII.List.Add(new ASCIIKey("¦",  166));         // Broken bar
            ASCII.List.Add(new ASCIIKey("§",  167));         // section sign
            ASCII.List.Add(new ASCIIKey("¨",  168));         // Spacing diaeresis
            ASCII.List.Add(new ASCIIKey("©",  169));         // COPYRIGHT SIGN
            ASCII.List.Add(new ASCIIKey("ª",  170));         // feminine ordinal indicator
            ASCII.List.Add(new ASCIIKey("«",  171));         // double angle quotes
            ASCII.List.Add(new ASCIIKey("¬",  172));         // NOT SIGN
            ASCII.List.Add(new ASCIIKey("",  173));
            ASCII.List.Add(new ASCIIKey("®",  174));         // Registered Trademark
            ASCII.List.Add(new ASCIIKey("¯",  175));         // Spacing Macron
            ASCII.List.Add(new ASCIIKey("°",  176));         // Degree Sign
            ASCII.List.Add(new ASCIIKey("±",  177));         // Plus Or Minus
            ASCII.List.Add(new ASCIIKey("²",  178));         // Superscript two
            ASCII.List.Add(new ASCIIKey("³",  179));
            ASCII.List.Add(new ASCIIKey("´",  180));
            ASCII.List.Add(new ASCIIKey("µ",  181));
            ASCII.List.Add(new ASCIIKey("¶",  182));
            ASCII.List.Add(new ASCIIKey("·",  183));
            ASCII.List.Add(new ASCIIKey("¸",  184));
            ASCII.List.Add(new ASCIIKey("¹",  185));
            ASCII.List.Add(new ASCIIKey("º",  186));
            ASCII.List.Add(new ASCIIKey("»",  187));
            ASCII.List.Add(new ASCIIKey("¼",  188));
            ASCII.List.Add(new ASCIIKey("½",  189));
            ASCII.List.Add(new ASCIIKey("¾",  190));
            ASCII.List.Add(new ASCIIKey("¿",  191));
            // Accented capitals start at 192. In the extended view, m = 4 reads 132, 164, 196 and
            // 228, so "Ä" and "ä" share a row 32 apart, as the plain letters do.
            ASCII.List.Add(new ASCIIKey("À",  192));
            ASCII.List.Add(new ASCIIKey("Á",  193));
            ASCII.List.Add(new ASCIIKey("Â",  194));
            ASCII.List.Add(new ASCIIKey("Ã",  195));
            ASCII.List.Add(new ASCIIKey("Ä",  196));
            ASCII.List.Add(new ASCIIKey("Å",  197));
            ASCII.List.Add(new ASCIIKey("Æ",  198));
            ASCII.List.Add(new ASCIIKey("Ç",  199));
            ASCII.List.Add(new ASCIIKey("È",  200));
            ASCII.List.Add(new ASCIIKey("É",  201));
            ASCII.List.Add(new ASCIIKey("Ê",  202));
            ASCII.List.Add(new ASCIIKey("Ë",  203));
            ASCII.List.Add(new ASCIIKey("Ì",  204));
            ASCII.List.Add(new ASCIIKey("Í",  205));
            ASCII.List.Add(new ASCIIKey("Î",  206));
            ASCII.List.Add(new ASCIIKey("Ï",  207));
            ASCII.List.Add(new ASCIIKey("Ð",  208));
            ASCII.List.Add(new ASCIIKey("Ñ",  209));
            ASCII.List.Add(new ASCIIKey("Ò",  210));
            ASCII.List.Add(new ASCIIKey("Ó",  211));
            ASCII.List.Add(new ASCIIKey("Ô",  212));
            ASCII.List.Add(new ASCIIKey("Õ",  213));
            ASCII.List.Add(new ASCIIKey("Ö",  214));
            // "×", like "÷" at 247, breaks the run of letters. Extended row m = 23 reads 151, 183,
            // 215 and 247, which are "—", "·", "×" and "÷".
            ASCII.List.Add(new ASCIIKey("×",  215));
            ASCII.List.Add(new ASCIIKey("Ø",  216));
            ASCII.List.Add(new ASCIIKey("Ù",  217));
            ASCII.List.Add(new ASCIIKey("Ú",  218));
            ASCII.List.Add(new ASCIIKey("Û",  219));
            ASCII.List.Add(new ASCIIKey("Ü",  220));
            ASCII.List.Add(new ASCIIKey("Ý",  221));         // Y Acute
            ASCII.List.Add(new ASCIIKey("Þ",  222));
            ASCII.List.Add(new ASCIIKey("ß",  223));
            ASCII.List.Add(new ASCIIKey("à",  224));
            ASCII.List.Add(new ASCIIKey("á",  225));
            ASCII.List.Add(new ASCIIKey("â",  226));
            ASCII.List.Add(new ASCIIKey("ã",  227));
            ASCII.List.Add(new ASCIIKey("ä",  228));
            ASCII.List.Add(new ASCIIKey("å",  229));
            ASCII.List.Add(new ASCIIKey("æ",  230));
            ASCII.List.Add(new ASCIIKey("ç",  231));
            ASCII.List.Add(new ASCIIKey("è",  232));
            ASCII.List.Add(new ASCIIKey("é",  233));
            ASCII.List.Add(new ASCIIKey("ê",  234));
            ASCII.List.Add(new ASCIIKey("ë",  235));
            ASCII.List.Add(new ASCIIKey("ì",  236));
            ASCII.List.Add(new ASCIIKey("í",  237));
            ASCII.List.Add(new ASCIIKey("î",  238));
            ASCII.List.Add(new ASCIIKey("ï",  239));
            ASCII.List.Add(new ASCIIKey("ð",  240));
            ASCII.List.Add(new ASCIIKey("ñ",  241));
            ASCII.List.Add(new ASCIIKey("ò",  242));
            ASCII.List.Add(new ASCIIKey("ó",  243));
            ASCII.List.Add(new ASCIIKey("ô",  244));
            ASCII.List.Add(new ASCIIKey("õ",  245));
            ASCII.List.Add(new ASCIIKey("ö",  246));
            ASCII.List.Add(new ASCIIKey("÷",  247));
            ASCII.List.Add(new ASCIIKey("ø",  248));
            ASCII.List.Add(new ASCIIKey("ù",  249));
            ASCII.List.Add(new ASCIIKey("ú",  250));
            ASCII.List.Add(new ASCIIKey("û",  251));
            ASCII.List.Add(new ASCIIKey("ü",  252));
            ASCII.List.Add(new ASCIIKey("ý",  253));
            ASCII.List.Add(new ASCIIKey("þ",  254));
            // This is the final entry, index 255, the largest value a byte holds. After it Count
            // is 256, and the extended view's highest read, 31 + 96 + 128, lands exactly here.
            ASCII.List.Add(new ASCIIKey("ÿ",  255));
        }
    }
}
