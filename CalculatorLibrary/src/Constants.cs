/*
 * Builds a fixed table of numeric constants keyed by name and hands out sorted subsets of it
 * chosen by key prefix. Each entry carries a text taken from ConstantResources, a unit string, a
 * display symbol and a double value. The static constructor fills a local dictionary and only then
 * assigns it to Dict. Because C# runs a static constructor before the first access to any static
 * member, a caller reading Dict or calling CreateUnitGroup sees the finished table.
 * CreateUnitGroup scans every pair, keeps the values whose keys begin with the given code, and
 * sorts that list by Name before returning it.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace CalculatorLibrary
{
    /// <summary>
    /// Catalogue of constants keyed by name. The start of each key is its category (Adopt, Astro,
    /// Atom1, Chaos, Math, and so on), and CreateUnitGroup relies on that prefix.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Set only at the end of the static constructor, once every entry has been added. Each key
        /// is also passed as the first ConstantItem argument, so keep the two the same.
        /// </summary>
        public static Dictionary<string, ConstantItem> Dict;
        /// <summary>
        /// Returns a new list on each call, so callers may change it freely. Matching is by key
        /// prefix and is case-sensitive: "Atom" returns both Atom1 and Atom2 entries, and "Math"
        /// returns both Mathematical and MathAn entries. An empty code returns every entry, and a
        /// null code throws.
        /// </summary>
        public static List<ConstantItem> CreateUnitGroup(string code)
        {
            // The list is built fresh on each call and holds the same ConstantItem values that
            // Dict holds, so Dict itself is never reordered or trimmed by this method.
            var list = new List<ConstantItem>();
            // Dictionary enumeration order is not specified, so the order of this loop cannot be
            // relied on; the sort below is what gives the result its order.
            foreach (var item in Dict)
            {
                // StartsWith with a single string argument compares using the current culture. For
                // example, "Adopt" keeps the 4 Adopt entries, "Chaos" keeps 2, "MathAn" keeps 3,
                // and a code matching no key, such as "Xyz", leaves the list empty.
                if (item.Key.StartsWith(code))
                {
                    // Only the value is kept. The key is dropped here, so callers who need the key
                    // must read it from the item, which receives the same string as its first
                    // argument.
                    list.Add(item.Value);
                }
            }
            // string.Compare uses the current culture, so the order can change with the phone
            // language. List.Sort is not stable, so entries with equal names may come back in any
            // order.
            list.Sort(new Comparison<ConstantItem>((x, y) => string.Compare(x.Name, y.Name)));
            // An empty list is returned as is, never null, when no key matched the code.
            return list;
        }
        /// <summary>
        /// Entries are built into a local dictionary first so Dict never holds a half-filled set. A
        /// duplicate key makes Add throw, which fails type initialisation and leaves Constants
        /// unusable for the rest of the run.
        /// </summary>
        static Constants()
        {
            // Adding to this local dictionary costs nothing visible to other code, because nothing
            // outside the constructor can reach temp before the assignment at the end.
            var temp = new Dictionary<string, ConstantItem>();
            // Arguments are the key, the localised text, the unit written with Unicode
            // superscripts and a middle dot, the symbol, and the value in the listed unit.
            temp.Add("AdoptM", new ConstantItem("AdoptM", ConstantResources.AdoptM, "kg·mol⁻¹", "Mᵤ", 1e-3));
            // 12e-3 is 0.012, twelve times the 1e-3 stored on the entry above, in the same unit.
            temp.Add("AdoptMC12", new ConstantItem("AdoptMC12", ConstantResources.AdoptMC12, "kg·mol⁻¹", "M(C¹²)", 12e-3));
            // Unit strings are only shown text. Nothing in this class converts between units or
            // checks that a unit matches its value.
            temp.Add("AdoptSAcc", new ConstantItem("AdoptSAcc", ConstantResources.AdoptSAcc, "m·s⁻²", "g", 9.80665));
            temp.Add("AdoptSAt", new ConstantItem("AdoptSAt", ConstantResources.AdoptSAt, "Pa", "atm", 101325.0));

            temp.Add("AstroA", new ConstantItem("AstroA", ConstantResources.AstroA, "m", "au", 1.495978707e11));
            temp.Add("AstroC", new ConstantItem("AstroC", ConstantResources.AstroC, "K", "Tₒ", 2.725));
            // 8.616409053E4 is 86164.09053 seconds. The capital E in this literal and the
            // lowercase e elsewhere mean the same thing to the compiler.
            temp.Add("AstroED", new ConstantItem("AstroED", ConstantResources.AstroED, "s", "d", 8.616409053E4));
            temp.Add("AstroEM", new ConstantItem("AstroEM", ConstantResources.AstroEM, "kg", "Mₑ", 5.9722e24));
            temp.Add("AstroER", new ConstantItem("AstroER", ConstantResources.AstroER, "m", "Rₑ", 6.378137e6));
            // Several entries share a symbol, such as "yr" here and "Vm" further down. Only keys
            // have to be unique.
            temp.Add("AstroEYS", new ConstantItem("AstroEYS", ConstantResources.AstroEYS, "s", "yr", 3.155814980E7));
            // This value and the one above differ by 31558149.80 − 31556925.20 = 1224.6 seconds.
            // That difference is the only thing that tells the two entries apart, because both use
            // the "yr" symbol.
            temp.Add("AstroEYT", new ConstantItem("AstroEYT", ConstantResources.AstroEYT, "s", "yr", 3.155692520E7));
            temp.Add("AstroJ", new ConstantItem("AstroJ", ConstantResources.AstroJ, "W·m⁻²·Hz⁻¹", "Jy", 1e-26));
            // All values are stored in the unit string of their own entry. Here the unit is
            // metres, so the value is a plain count of metres and carries no scaling of its own.
            temp.Add("AstroLY", new ConstantItem("AstroLY", ConstantResources.AstroLY, "m", "ly", 9.4607304725808e15));
            temp.Add("AstroP", new ConstantItem("AstroP", ConstantResources.AstroP, "m", "pc", 3.08568025e16));
            temp.Add("AstroSchE", new ConstantItem("AstroSchE", ConstantResources.AstroSchE, "m", "2GMₑ/c²", 8.87005622e-3));
            temp.Add("AstroSchS", new ConstantItem("AstroSchS", ConstantResources.AstroSchS, "m", "2GMs/c²", 2.9532500800E3));
            temp.Add("AstroSL", new ConstantItem("AstroSL", ConstantResources.AstroSL, "W", "Ls", 3.839e26));
            temp.Add("AstroSM", new ConstantItem("AstroSM", ConstantResources.AstroSM, "kg", "Ms", 1.988920e30));
            temp.Add("AstroSR", new ConstantItem("AstroSR", ConstantResources.AstroSR, "m", "Rs", 6.955e8));
            temp.Add("AstroST", new ConstantItem("AstroST", ConstantResources.AstroST, "K", "Ts", 5.778e3));

            // Atom1 and Atom2 are separate groups only because of the digit. A lookup with "Atom"
            // alone merges them.
            temp.Add("Atom1B", new ConstantItem("Atom1B", ConstantResources.Atom1B, "m", "a₀", 5.29177210920e-11));
            temp.Add("Atom1Cl", new ConstantItem("Atom1Cl", ConstantResources.Atom1Cl, "m", "rₑ", 2.81794032670e-15));
            temp.Add("Atom1Co", new ConstantItem("Atom1Co", ConstantResources.Atom1Co, "m", "λₑ", 2.42631023890e-12));
            temp.Add("Atom1EMag", new ConstantItem("Atom1EMag", ConstantResources.Atom1EMag, "s⁻¹·T⁻¹", "γₑ", 1.760859708e11));
            temp.Add("Atom1EMass", new ConstantItem("Atom1EMass", ConstantResources.Atom1EMass, "kg", "mₑ", 9.10938291e-31));
            // The negative sign is part of the stored value for this and the other negative
            // moments below.
            temp.Add("Atom1EMom", new ConstantItem("Atom1EMom", ConstantResources.Atom1EMom, "J·T⁻¹", "μₑ", -9.28476430e-24));
            // The unit here is written in GeV rather than the base units used by most entries. Any
            // code that combines values from different entries must allow for that.
            temp.Add("Atom1Fe", new ConstantItem("Atom1Fe", ConstantResources.Atom1Fe, "GeV⁻²", "G/(ħc)³", 1.166364e-5));
            // The same symbol, α, also appears on ChaosA further down. So a symbol alone cannot
            // identify an entry; only the key can.
            temp.Add("Atom1Fi", new ConstantItem("Atom1Fi", ConstantResources.Atom1Fi, "", "α", 7.297352569800e-3));
            temp.Add("Atom1H", new ConstantItem("Atom1H", ConstantResources.Atom1H, "J", "Eh", 4.35974434e-18));
            temp.Add("Atom1Q", new ConstantItem("Atom1Q", ConstantResources.Atom1Q, "m²·s⁻¹", "h/2mₑ", 3.636947552e-4));
            // 10973731.568539 is written without an exponent, but it is stored as a double like
            // every other value.
            temp.Add("Atom1R", new ConstantItem("Atom1R", ConstantResources.Atom1R, "m⁻¹", "R∞", 10973731.568539));
            temp.Add("Atom1T", new ConstantItem("Atom1T", ConstantResources.Atom1T, "m²", "8πrₑ²/3", 6.65245873400e-29));
            // 22.23e-2 is 0.2223. The exponent form does not change the value.
            temp.Add("Atom1W", new ConstantItem("Atom1W", ConstantResources.Atom1W, "", "sin²θw", 22.23e-2));
            // The Atom2 block holds 20 entries and Atom1 holds 13, so CreateUnitGroup("Atom")
            // returns 33 items, sorted together by Name.
            temp.Add("Atom2A", new ConstantItem("Atom2A", ConstantResources.Atom2A, "kg", "mα", 6.644656750e-27));
            temp.Add("Atom2DMag", new ConstantItem("Atom2DMag", ConstantResources.Atom2DMag, "J·T⁻¹", "μd", 4.330734890e-27));
            temp.Add("Atom2DMass", new ConstantItem("Atom2DMass", ConstantResources.Atom2DMass, "kg", "md", 3.343583480e-27));
            temp.Add("Atom2HMag", new ConstantItem("Atom2HMag", ConstantResources.Atom2HMag, "J·T⁻¹", "μh", -1.074617486e-26));
            temp.Add("Atom2HMass", new ConstantItem("Atom2HMass", ConstantResources.Atom2HMass, "kg", "mh", 5.006412340e-27));
            temp.Add("Atom2MC", new ConstantItem("Atom2MC", ConstantResources.Atom2MC, "m", "λμ", 1.173444103e-14));
            temp.Add("Atom2MMag", new ConstantItem("Atom2MMag", ConstantResources.Atom2MMag, "J·T⁻¹", "μμ", -4.49044807e-26));
            temp.Add("Atom2MMass", new ConstantItem("Atom2MMass", ConstantResources.Atom2MMass, "kg", "mμ", 1.883531475e-28));
            temp.Add("Atom2NC", new ConstantItem("Atom2NC", ConstantResources.Atom2NC, "m", "λn", 1.319590906800e-15));
            temp.Add("Atom2NG", new ConstantItem("Atom2NG", ConstantResources.Atom2NG, "s⁻¹·T⁻¹", "γn", 1.832471790e8));
            temp.Add("Atom2NMag", new ConstantItem("Atom2NMag", ConstantResources.Atom2NMag, "J·T⁻¹", "μn", -9.6623647e-27));
            temp.Add("Atom2NMass", new ConstantItem("Atom2NMass", ConstantResources.Atom2NMass, "kg", "mn", 1.674927351e-27));
            temp.Add("Atom2PC", new ConstantItem("Atom2PC", ConstantResources.Atom2PC, "m", "λp", 1.321409856230e-15));
            // The explicit plus sign in e+08 gives the same value as e8 would, 267522200.5.
            temp.Add("Atom2PG", new ConstantItem("Atom2PG", ConstantResources.Atom2PG, "s⁻¹·T⁻¹", "γp", 2.675222005e+08));
            temp.Add("Atom2PMag", new ConstantItem("Atom2PMag", ConstantResources.Atom2PMag, "J·T⁻¹", "μp", 1.410606743e-26));
            temp.Add("Atom2PMass", new ConstantItem("Atom2PMass", ConstantResources.Atom2PMass, "kg", "mp", 1.672621777e-27));
            temp.Add("Atom2TauC", new ConstantItem("Atom2TauC", ConstantResources.Atom2TauC, "m", "λτ", 6.97787e-16));
            temp.Add("Atom2TauM", new ConstantItem("Atom2TauM", ConstantResources.Atom2TauM, "kg", "mτ", 3.16747e-27));
            temp.Add("Atom2TriMag", new ConstantItem("Atom2TriMag", ConstantResources.Atom2TriMag, "J·T⁻¹", "μt", 1.504609447e-26));
            temp.Add("Atom2TriMass", new ConstantItem("Atom2TriMass", ConstantResources.Atom2TriMass, "kg", "mt", 5.007356300e-27));

            // The Chaos group has only these two entries, so CreateUnitGroup("Chaos") returns a
            // two-item list.
            temp.Add("ChaosA", new ConstantItem("ChaosA", ConstantResources.ChaosA, "", "α", 2.5029078750958926));
            temp.Add("ChaosD", new ConstantItem("ChaosD", ConstantResources.ChaosD, "", "δ", 4.66920160910299));

            // A double keeps only about 15 to 17 significant digits. Digits beyond that in these
            // long literals are rounded away at compile time and change nothing.
            temp.Add("CombC", new ConstantItem("CombC", ConstantResources.CombC, "", "G", 0.915965594177219015054603514901720510429534897425788353318632723790633243502762953954329));
            // This symbol, λ, is also used by NumberG. Both entries are kept because their keys
            // differ.
            temp.Add("CombG", new ConstantItem("CombG", ConstantResources.CombG, "", "λ", 0.303663002898732658371654480259865238086338806744742667488312231849432788112358370082762));
            temp.Add("CombLe", new ConstantItem("CombLe", ConstantResources.CombLe, "", "Λ", 1.0986858055));
            temp.Add("CombLi", new ConstantItem("CombLi", ConstantResources.CombLi, "", "LSI", 1.5396007178));

            temp.Add("ElectroB", new ConstantItem("ElectroB", ConstantResources.ElectroB, "J·T⁻¹", "μB", 9.27400968e-24));
            temp.Add("ElectroCon", new ConstantItem("ElectroCon", ConstantResources.ElectroCon, "S", "G₀", 7.7480917346e-5));
            // Values are written out as literals rather than computed from other entries. Editing
            // a related entry elsewhere does not update this one.
            temp.Add("ElectroCou", new ConstantItem("ElectroCou", ConstantResources.ElectroCou, "N·m²·C⁻²", "kₑ", 8987551787.368176));
            temp.Add("ElectroElec", new ConstantItem("ElectroElec", ConstantResources.ElectroElec, "F·m⁻¹", "ε₀", 8.854187817620389e-12));
            temp.Add("ElectroElem", new ConstantItem("ElectroElem", ConstantResources.ElectroElem, "C", "e", 1.602176565e-19));
            temp.Add("ElectroIm", new ConstantItem("ElectroIm", ConstantResources.ElectroIm, "Ω", "Z₀", 376.73031346177066));
            // This value doubled is 12906.4037217 × 2 = 25812.8074434, the exact value of ElectroV
            // below. Both are separate literals, so a change to one must be repeated by hand in
            // the other.
            temp.Add("ElectroIn", new ConstantItem("ElectroIn", ConstantResources.ElectroIn, "Ω", "G₀⁻¹", 12906.4037217));
            temp.Add("ElectroJ", new ConstantItem("ElectroJ", ConstantResources.ElectroJ, "Hz·V⁻¹", "KJ", 4.83597870e14));
            // 1.2566370614359173e-6 has 17 significant digits, which is about as many as a double
            // holds, so this literal is not shortened when it is compiled.
            temp.Add("ElectroMC", new ConstantItem("ElectroMC", ConstantResources.ElectroMC, "N·A⁻²", "μ₀", 1.2566370614359173e-6));
            // 20.67833758e-16 equals 2.067833758e-15.
            temp.Add("ElectroMF", new ConstantItem("ElectroMF", ConstantResources.ElectroMF, "Wb", "ϕ₀", 20.67833758e-16));
            temp.Add("ElectroN", new ConstantItem("ElectroN", ConstantResources.ElectroN, "J·T⁻¹", "μN", 5.05078353e-27));
            temp.Add("ElectroV", new ConstantItem("ElectroV", ConstantResources.ElectroV, "Ω", "RK", 25812.8074434));

            // "Mathematical" and "MathAn" both begin with "Math", so only the longer prefix keeps
            // the two groups apart.
            temp.Add("MathematicalAp", new ConstantItem("MathematicalAp", ConstantResources.MathematicalAp, "", "ζ(3)", 1.20205690315959428539973816151144));
            // This literal has more digits than a double can hold, so the compiler rounds it to
            // the nearest double. That is the same double as Math.PI.
            temp.Add("MathematicalAr", new ConstantItem("MathematicalAr", ConstantResources.MathematicalAr, "", "π", 3.14159265358979323846264338327950));
            temp.Add("MathematicalB", new ConstantItem("MathematicalB", ConstantResources.MathematicalB, "", "B", 1.45607494858268967139959535111));
            temp.Add("MathematicalC", new ConstantItem("MathematicalC", ConstantResources.MathematicalC, "", "C", 0.6434105463));
            temp.Add("MathematicalEM", new ConstantItem("MathematicalEM", ConstantResources.MathematicalEM, "", "γ", 0.5772156649015328606065120900824024310421));
            temp.Add("MathematicalEN", new ConstantItem("MathematicalEN", ConstantResources.MathematicalEN, "", "e", 2.71828182845904523536028747135266));
            temp.Add("MathematicalG", new ConstantItem("MathematicalG", ConstantResources.MathematicalG, "", "φ", 1.61803398874989484820458683437));
            temp.Add("MathematicalL", new ConstantItem("MathematicalL", ConstantResources.MathematicalL, "", "L", 0.66274341934918158097474209710925));
            // The symbol K is shared with NumberLa, and γ on MathematicalEM is shared with
            // NumberLe. Code that looks entries up by symbol would find more than one match.
            temp.Add("MathematicalS", new ConstantItem("MathematicalS", ConstantResources.MathematicalS, "", "K", 2.58498175957925321706589358738317));
            temp.Add("MathematicalU", new ConstantItem("MathematicalU", ConstantResources.MathematicalU, "", "P₂", 2.295587149392638));

            // The MathAn block has 3 entries and sits after the Mathematical block in the source.
            // Source order does not affect results, because CreateUnitGroup sorts by Name.
            temp.Add("MathAnB", new ConstantItem("MathAnB", ConstantResources.MathAnB, "", "β", 0.28016949902386913303));
            temp.Add("MathAnF", new ConstantItem("MathAnF", ConstantResources.MathAnF, "", "F", 2.807770242028519365221501566721912880));
            // Only about the first 17 significant digits of this long literal affect the stored
            // double.
            temp.Add("MathAnO", new ConstantItem("MathAnO", ConstantResources.MathAnO, "", "Ω", 0.567143290409783872999968662210355549622494540505442996085732226092762309568402685130329));

            // The Natural group has 5 entries, each with a single base unit and a value written in
            // exponent form.
            temp.Add("NaturalC", new ConstantItem("NaturalC", ConstantResources.NaturalC, "C", "qᵨ", 1.875545956e-18));
            temp.Add("NaturalL", new ConstantItem("NaturalL", ConstantResources.NaturalL, "m", "lᵨ", 1.616199e-35));
            temp.Add("NaturalM", new ConstantItem("NaturalM", ConstantResources.NaturalM, "kg", "mᵨ", 2.17651e-8));
            temp.Add("NaturalTe", new ConstantItem("NaturalTe", ConstantResources.NaturalTe, "K", "Tᵨ", 1.416833e32));
            temp.Add("NaturalTi", new ConstantItem("NaturalTi", ConstantResources.NaturalTi, "s", "tᵨ", 5.39106e-44));

            temp.Add("NumberA", new ConstantItem("NumberA", ConstantResources.NumberA, "", "AG", 0.8093940205));
            temp.Add("NumberBP", new ConstantItem("NumberBP", ConstantResources.NumberBP, "", "B₄", 0.87058838));
            temp.Add("NumberBT", new ConstantItem("NumberBT", ConstantResources.NumberBT, "", "B₂", 1.9021605823));
            // 0.70258 has only five significant digits. The stored double is the nearest value to
            // that literal and has no extra precision.
            temp.Add("NumberEm", new ConstantItem("NumberEm", ConstantResources.NumberEm, "", "β*", 0.70258));
            temp.Add("NumberEr", new ConstantItem("NumberEr", ConstantResources.NumberEr, "", "E", 1.6066951524152917155802993988131685467877691257743524253196457853365379493477181151983));
            temp.Add("NumberG", new ConstantItem("NumberG", ConstantResources.NumberG, "", "λ", 0.6243299885435508710113577616672));
            temp.Add("NumberH", new ConstantItem("NumberH", ConstantResources.NumberH, "", "σ", 0.353236371854996));
            temp.Add("NumberK", new ConstantItem("NumberK", ConstantResources.NumberK, "", "K₀", 2.6854520010653062));
            // Like the long literals in the Comb group, everything past roughly the seventeenth
            // significant digit is rounded away when this literal is compiled.
            temp.Add("NumberLa", new ConstantItem("NumberLa", ConstantResources.NumberLa, "", "K", 0.7642236535892206085581634795628548569307635260987288407877412360473950531114616014688));
            temp.Add("NumberLe", new ConstantItem("NumberLe", ConstantResources.NumberLe, "", "γ", 3.27582291872181115978768188245384386402642647179108518694456561075935160911979885530));
            temp.Add("NumberMe", new ConstantItem("NumberMe", ConstantResources.NumberMe, "", "M₁", 0.26149721284764277721));
            temp.Add("NumberMi", new ConstantItem("NumberMi", ConstantResources.NumberMi, "", "θ", 1.3063778838630806));
            temp.Add("NumberMRB", new ConstantItem("NumberMRB", ConstantResources.NumberMRB, "", "M", 0.1878596424620671));
            temp.Add("NumberN", new ConstantItem("NumberN", ConstantResources.NumberN, "", "N", 1.70521114010536776428855145343450816151749536421989736123376399290771827649417200088969));
            temp.Add("NumberPl", new ConstantItem("NumberPl", ConstantResources.NumberPl, "", "ρ", 1.32471795724474602596090885447809734073440405690173336453401505030282785498050313141820));
            temp.Add("NumberPo", new ConstantItem("NumberPo", ConstantResources.NumberPo, "", "P", 1.4670780794));
            temp.Add("NumberRa", new ConstantItem("NumberRa", ConstantResources.NumberRa, "", "μ", 1.451369234883381050283968485892027449493014427192313174275650509));
            temp.Add("NumberT", new ConstantItem("NumberT", ConstantResources.NumberT, "", "C₂", 0.6601618158468696));
            // This is the last of the 19 Number entries, which is the whole result of
            // CreateUnitGroup("Number").
            temp.Add("NumberV", new ConstantItem("NumberV", ConstantResources.NumberV, "", "V", 1.13198824));

            // The Physico group runs to PhysicoW, 13 entries. It includes two pairs that share a
            // symbol with another entry: Vm here, and σ, which NumberH also uses.
            temp.Add("PhysicoAt", new ConstantItem("PhysicoAt", ConstantResources.PhysicoAt, "kg", "u", 1.660538921e-27));
            temp.Add("PhysicoAv", new ConstantItem("PhysicoAv", ConstantResources.PhysicoAv, "mol⁻¹", "NA", 6.02214129e23));
            temp.Add("PhysicoB", new ConstantItem("PhysicoB", ConstantResources.PhysicoB, "J·K⁻¹", "k", 1.3806488e-23));
            temp.Add("PhysicoFa", new ConstantItem("PhysicoFa", ConstantResources.PhysicoFa, "C·mol⁻¹", "F", 96485.3365));
            // This unit and the one on the next line differ only by sr⁻¹. Their values are
            // separate literals and are not derived from each other.
            temp.Add("PhysicoFi", new ConstantItem("PhysicoFi", ConstantResources.PhysicoFi, "W·m²", "c₁", 3.74177153e-16));
            temp.Add("PhysicoFiS", new ConstantItem("PhysicoFiS", ConstantResources.PhysicoFiS, "W·m²·sr⁻¹", "c₁L", 1.191042869e-16));
            temp.Add("PhysicoG", new ConstantItem("PhysicoG", ConstantResources.PhysicoG, "J·K⁻¹·mol⁻¹", "R", 8.3144621));
            temp.Add("PhysicoL", new ConstantItem("PhysicoL", ConstantResources.PhysicoL, "m⁻³", "n₀", 2.6867805e25));
            // This entry and the next share the unit m³·mol⁻¹ and the symbol Vm. Only the key and
            // the localised text set them apart.
            temp.Add("PhysicoMI", new ConstantItem("PhysicoMI", ConstantResources.PhysicoMI, "m³·mol⁻¹", "Vm", 0.022710953));
            temp.Add("PhysicoMN", new ConstantItem("PhysicoMN", ConstantResources.PhysicoMN, "m³·mol⁻¹", "Vm", 0.024055115));
            temp.Add("PhysicoSe", new ConstantItem("PhysicoSe", ConstantResources.PhysicoSe, "m·K", "c₂", 0.01438777));
            temp.Add("PhysicoSt", new ConstantItem("PhysicoSt", ConstantResources.PhysicoSt, "W·m⁻²·K⁻⁴", "σ", 5.670373e-8));
            temp.Add("PhysicoW", new ConstantItem("PhysicoW", ConstantResources.PhysicoW, "m·K", "b", 0.0028977721));

            // The Universal group has 4 entries, and its keys differ only in their last letter.
            // That keeps lookups such as CreateUnitGroup("UniversalP") down to a single item.
            temp.Add("UniversalN", new ConstantItem("UniversalN", ConstantResources.UniversalN, "m³·kg⁻¹·s⁻²", "G", 6.67384e-11));
            temp.Add("UniversalP", new ConstantItem("UniversalP", ConstantResources.UniversalP, "J·s", "h", 6.62606957e-34));
            // This entry and UniversalP share the unit J·s but are independent literals. Nothing
            // keeps their values in step if one of them is edited.
            temp.Add("UniversalR", new ConstantItem("UniversalR", ConstantResources.UniversalR, "J·s", "ħ", 1.054571726e-34));
            // This is the last Add. If any earlier Add threw, execution never reaches the
            // assignment below and Dict is not set.
            temp.Add("UniversalS", new ConstantItem("UniversalS", ConstantResources.UniversalS, "m·s⁻¹", "c", 2.99792458e8));
            // Published only after every Add has succeeded.
            Dict = temp;
        }
    }
}
