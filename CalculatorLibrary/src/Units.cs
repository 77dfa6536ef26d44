/*
 * Builds a fixed catalogue of measurement units and their groups the first time the Units class is
 * touched, and hands out per-group unit lists on request. The static constructor fills two
 * lookups: unit key to UnitItem, and group code to a display name taken from UnitResources. Every
 * unit key begins with its group code, and each group has one entry whose factor is 1.0 and whose
 * symbol matches the group's common base symbol. CreateUnitGroup relies on that key prefix to
 * collect a group's units, then sorts them by Name. Callers can pass a GroupsDict key straight to
 * CreateUnitGroup to get that group's list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace CalculatorLibrary
{
	public static class Units
	{
		/// <summary>
		/// Unit key to unit entry. Filled once by the static constructor with every unit below, so
		/// it is never empty when read through this class. It is a public mutable field, so other
		/// code can add to it or replace it, and later CreateUnitGroup calls will see those
		/// changes.
		/// </summary>
		public static Dictionary<string, UnitItem> Dict;
		/// <summary>
		/// Group code to display name. Each key is also the prefix of that group's unit keys and
		/// the last UnitItem argument of those units. This lets the UI list group names and then
		/// pass the chosen key to CreateUnitGroup.
		/// </summary>
		public static Dictionary<string, string> GroupsDict;
		
		/// <summary>
		/// Returns a new list of every unit whose key starts with code, ordered by Name. Matching
		/// is a plain prefix test on the key, not on the group argument stored in UnitItem. For
		/// each GroupsDict key, no other group's keys share that prefix, so for example
		/// "Temperature" returns exactly the three temperature entries. An empty code matches every
		/// key and returns the whole catalogue. A code that matches nothing gives an empty list,
		/// and a null code makes StartsWith throw.
		/// </summary>
		public static List<UnitItem> CreateUnitGroup (string code)
		{
			// A fresh list on each call, so sorting or changing it never reorders Dict or another
			// caller's list.
			List<UnitItem> units = new List<UnitItem>();
			// Dictionary enumeration order is not defined. Any order seen here is incidental,
			// which is why the sort below is needed for a stable display order.
			foreach (KeyValuePair<string, UnitItem> entry in Dict)
			{
				// StartsWith(string) compares under the current culture. Keys are plain ASCII, so
				// "Acc" matches "AccC" through "AccSG" but not "Angle…".
				if (entry.Key.StartsWith(code)) units.Add(entry.Value);
			}
			// string.Compare without a comparison type is culture-sensitive, so the order follows
			// the current culture's collation. A null Name sorts first. List.Sort is not stable,
			// so entries with equal names may come back in either order.
			units.Sort((x,y) => string.Compare(x.Name, y.Name));
			return units;
		}
		
		static Comparison<UnitItem> w;
		/// <summary>
		/// Runs once, before the first use of any Units member, and builds both tables before
		/// publishing them. Dictionary.Add throws on a repeated key, so every key below must stay
		/// unique. If this constructor throws, the type fails to initialise and every later access
		/// to Units raises TypeInitializationException.
		/// </summary>
		static Units ()
		{
			#region Create Dictionary
			// Each entry passes its own key again as the first argument. The second argument is
			// the UnitResources member of the same name. The third is the unit's symbol and the
			// fourth is the group's common base symbol. The fifth is how many base units one unit
			// makes, the sixth is an additive offset, and the last is the group code. Two factors
			// in one group give their ratio, e.g. mile over foot is 1609.344 / 0.3048 = 5280.
			Dictionary<string, UnitItem> d = new Dictionary<string, UnitItem>();
			// Acceleration group, base m·s⁻². The centimetre and gal entries share factor 0.01,
			// and the metre entry is the 1.0 base.
			d.Add("AccC", new UnitItem("AccC", UnitResources.AccC, " cm·s⁻²", " m·s⁻²", 0.01, 0, "Acc"));
			d.Add("AccF", new UnitItem("AccF", UnitResources.AccF, " ft·s⁻²", " m·s⁻²", 0.3048, 0, "Acc"));
			d.Add("AccG", new UnitItem("AccG", UnitResources.AccG, " gal", " m·s⁻²", 0.01, 0, "Acc"));
			d.Add("AccI", new UnitItem("AccI", UnitResources.AccI, " in·s⁻²", " m·s⁻²", 0.0254, 0, "Acc"));
			d.Add("AccKilo", new UnitItem("AccKilo", UnitResources.AccKilo, " km·s⁻²", " m·s⁻²", 1000.0, 0, "Acc"));
			// Same factor as the knot in the velocity group (1852 m / 3600 s ≈ 0.5144), because
			// this entry is knots gained per second.
			d.Add("AccKnot", new UnitItem("AccKnot", UnitResources.AccKnot, " kn·s⁻¹", " m·s⁻²", 0.5144444444444444, 0, "Acc"));
			d.Add("AccMetre", new UnitItem("AccMetre", UnitResources.AccMetre, " m·s⁻²", " m·s⁻²", 1.0, 0, "Acc"));
			d.Add("AccMile", new UnitItem("AccMile", UnitResources.AccMile, " mph·s⁻¹", " m·s⁻²", 0.44704, 0, "Acc"));
			// 9.80665 is also the kilogram-force factor in the force group, since one kgf is one
			// kilogram times this acceleration.
			d.Add("AccSG", new UnitItem("AccSG", UnitResources.AccSG, " g", " m·s⁻²", 9.80665, 0, "Acc"));
			// Angle group, measured in degrees. Several angle units pass an empty symbol, so
			// nothing is appended for them. Factors are degrees per unit, e.g. 360 for a full turn
			// and 0.9 for a grad (360 / 400).
			d.Add("AngleBi", new UnitItem("AngleBi", UnitResources.AngleBi, "", "°", 1.40625, 0, "Angle"));
			d.Add("AngleC", new UnitItem("AngleC", UnitResources.AngleC, "", "°", 3.6, 0, "Angle"));
			// The 1.0 base entry of the angle group. Its symbol "°" has no leading space, unlike
			// most other symbols.
			d.Add("AngleDe", new UnitItem("AngleDe", UnitResources.AngleDe, "°", "°", 1.0, 0, "Angle"));
			d.Add("AngleDi", new UnitItem("AngleDi", UnitResources.AngleDi, "", "°", 0.954929658551372, 0, "Angle"));
			d.Add("AngleGr", new UnitItem("AngleGr", UnitResources.AngleGr, " grad", "°", 0.9, 0, "Angle"));
			d.Add("AngleH", new UnitItem("AngleH", UnitResources.AngleH, "", "°", 15.0, 0, "Angle"));
			d.Add("AngleMil", new UnitItem("AngleMil", UnitResources.AngleMil, "", "°", 0.05625, 0, "Angle"));
			d.Add("AngleMilli", new UnitItem("AngleMilli", UnitResources.AngleMilli, "", "°", 0.36, 0, "Angle"));
			// Arc minute and arc second use the prime and double-prime marks with no space. The
			// factors are 1/60 and 1/3600 of a degree.
			d.Add("AngleMinA", new UnitItem("AngleMinA", UnitResources.AngleMinA, "'", "°", 0.016666666666666666, 0, "Angle"));
			d.Add("AngleMinT", new UnitItem("AngleMinT", UnitResources.AngleMinT, "", "°", 0.25, 0, "Angle"));
			d.Add("AngleOct", new UnitItem("AngleOct", UnitResources.AngleOct, "", "°", 45.0, 0, "Angle"));
			d.Add("AngleP", new UnitItem("AngleP", UnitResources.AngleP, "", "°", 11.25, 0, "Angle"));
			d.Add("AngleQuad", new UnitItem("AngleQuad", UnitResources.AngleQuad, "", "°", 90.0, 0, "Angle"));
			d.Add("AngleQP", new UnitItem("AngleQP", UnitResources.AngleQP, "", "°", 2.8125, 0, "Angle"));
			// 57.29577951308232 is 180 / π, the degrees in one radian.
			d.Add("AngleR", new UnitItem("AngleR", UnitResources.AngleR, " rad", "°", 57.29577951308232, 0, "Angle"));
			d.Add("AngleSecA", new UnitItem("AngleSecA", UnitResources.AngleSecA, "\"", "°", 0.0002777777777777778, 0, "Angle"));
			d.Add("AngleSecT", new UnitItem("AngleSecT", UnitResources.AngleSecT, "", "°", 0.004166666666666667, 0, "Angle"));
			d.Add("AngleSex", new UnitItem("AngleSex", UnitResources.AngleSex, "", "°", 60.0, 0, "Angle"));
			d.Add("AngleSi", new UnitItem("AngleSi", UnitResources.AngleSi, "", "°", 30.0, 0, "Angle"));
			d.Add("AngleT", new UnitItem("AngleT", UnitResources.AngleT, "", "°", 360.0, 0, "Angle"));
			// Area group, base m². Most factors are squares of length factors, e.g. square foot
			// 0.3048² = 0.09290304.
			d.Add("AreaAc", new UnitItem("AreaAc", UnitResources.AreaAc, " acre", " m²", 4046.8564224, 0, "Area"));
			d.Add("AreaAr", new UnitItem("AreaAr", UnitResources.AreaAr, " a", " m²", 100.0, 0, "Area"));
			d.Add("AreaB", new UnitItem("AreaB", UnitResources.AreaB, " b", " m²", 1E-28, 0, "Area"));
			d.Add("AreaH", new UnitItem("AreaH", UnitResources.AreaH, " ha", " m²", 10000.0, 0, "Area"));
			d.Add("AreaSqCe", new UnitItem("AreaSqCe", UnitResources.AreaSqCe, " cm²", " m²", 0.0001, 0, "Area"));
			d.Add("AreaSqCh", new UnitItem("AreaSqCh", UnitResources.AreaSqCh, " sq ch", " m²", 404.68564224, 0, "Area"));
			d.Add("AreaSqF", new UnitItem("AreaSqF", UnitResources.AreaSqF, " sq ft", " m²", 0.09290304, 0, "Area"));
			d.Add("AreaSqI", new UnitItem("AreaSqI", UnitResources.AreaSqI, " sq in", " m²", 0.00064516, 0, "Area"));
			d.Add("AreaSqK", new UnitItem("AreaSqK", UnitResources.AreaSqK, " km²", " m²", 1000000.0, 0, "Area"));
			d.Add("AreaSqL", new UnitItem("AreaSqL", UnitResources.AreaSqL, " sq lnk", " m²", 0.040468564224, 0, "Area"));
			d.Add("AreaSqMe", new UnitItem("AreaSqMe", UnitResources.AreaSqMe, " m²", " m²", 1.0, 0, "Area"));
			d.Add("AreaSqMil", new UnitItem("AreaSqMil", UnitResources.AreaSqMil, " sq mil", " m²", 6.4516E-10, 0, "Area"));
			// Square mile is 1609.344², matching the mile in the length group.
			d.Add("AreaSqMile", new UnitItem("AreaSqMile", UnitResources.AreaSqMile, " sq mi", " m²", 2589988.110336, 0, "Area"));
			d.Add("AreaSqMilli", new UnitItem("AreaSqMilli", UnitResources.AreaSqMilli, " mm²", " m²", 0.000001, 0, "Area"));
			d.Add("AreaSqR", new UnitItem("AreaSqR", UnitResources.AreaSqR, " sq rd", " m²", 25.29285264, 0, "Area"));
			d.Add("AreaSqY", new UnitItem("AreaSqY", UnitResources.AreaSqY, " sq yd", " m²", 0.83612736, 0, "Area"));
			// Electric charge group, base coulomb. Its entries vary by many orders of magnitude.
			d.Add("ElectricChargeA", new UnitItem("ElectricChargeA", UnitResources.ElectricChargeA, " au", " C", 1.602176565E-19, 0, "ElectricCharge"));
			d.Add("ElectricChargeC", new UnitItem("ElectricChargeC", UnitResources.ElectricChargeC, " C", " C", 1.0, 0, "ElectricCharge"));
			d.Add("ElectricChargeF", new UnitItem("ElectricChargeF", UnitResources.ElectricChargeF, " F", " C", 96485.3383, 0, "ElectricCharge"));
			d.Add("ElectricChargeP", new UnitItem("ElectricChargeP", UnitResources.ElectricChargeP, " qᵨ", " C", 1.875545956E-18, 0, "ElectricCharge"));
			// Electric dipole moment group. It has only two entries: the base C·m and one other.
			d.Add("ElectricDipoleC", new UnitItem("ElectricDipoleC", UnitResources.ElectricDipoleC, " C·m", " C·m", 1.0, 0, "ElectricDipole"));
			d.Add("ElectricDipoleD", new UnitItem("ElectricDipoleD", UnitResources.ElectricDipoleD, " D", " C·m", 3.33564095E-30, 0, "ElectricDipole"));
			// Energy group, base joule. Symbols are not unique across entries: both
			// horsepower-hour entries show " hp·h", so the key is the only identifier.
			d.Add("EnergyBtu", new UnitItem("EnergyBtu", UnitResources.EnergyBtu, " Btu", " J", 1055.05585262, 0, "Energy"));
			d.Add("EnergyC", new UnitItem("EnergyC", UnitResources.EnergyC, " cal", " J", 4.1868, 0, "Energy"));
			d.Add("EnergyEV", new UnitItem("EnergyEV", UnitResources.EnergyEV, " eV", " J", 1.60217653E-19, 0, "Energy"));
			d.Add("EnergyErg", new UnitItem("EnergyErg", UnitResources.EnergyErg, " erg", " J", 1E-07, 0, "Energy"));
			d.Add("EnergyFP", new UnitItem("EnergyFP", UnitResources.EnergyFP, " ft·lb", " J", 1.3558179483314, 0, "Energy"));
			// Equals the power group's 745.6998715822702 W × 3600 s. The next entry is likewise
			// 735.49875 × 3600 = 2647795.5.
			d.Add("EnergyH", new UnitItem("EnergyH", UnitResources.EnergyH, " hp·h", " J", 2684519.537696173, 0, "Energy"));
			d.Add("EnergyHMet", new UnitItem("EnergyHMet", UnitResources.EnergyHMet, " hp·h", " J", 2647795.5, 0, "Energy"));
			d.Add("EnergyIP", new UnitItem("EnergyIP", UnitResources.EnergyIP, " in·lb", " J", 0.1129848290276167, 0, "Energy"));
			d.Add("EnergyJ", new UnitItem("EnergyJ", UnitResources.EnergyJ, " J", " J", 1.0, 0, "Energy"));
			d.Add("EnergyKC", new UnitItem("EnergyKC", UnitResources.EnergyKC, " kcal", " J", 4186.8, 0, "Energy"));
			d.Add("EnergyKJ", new UnitItem("EnergyKJ", UnitResources.EnergyKJ, " kJ", " J", 1000.0, 0, "Energy"));
			// 1000 W × 3600 s = 3600000 J.
			d.Add("EnergyKWH", new UnitItem("EnergyKWH", UnitResources.EnergyKWH, " kWh", " J", 3600000.0, 0, "Energy"));
			d.Add("EnergyR", new UnitItem("EnergyR", UnitResources.EnergyR, " Ry", " J", 2.17987217036804E-18, 0, "Energy"));
			d.Add("EnergyTNT", new UnitItem("EnergyTNT", UnitResources.EnergyTNT, " tTNT", " J", 4184000000.0, 0, "Energy"));
			// Force group, base newton. The ton-force is 2000 × the pound-force factor
			// (4.4482216152605 × 2000 = 8896.443230521).
			d.Add("ForceD", new UnitItem("ForceD", UnitResources.ForceD, " dyn", " N", 0.00001, 0, "Force"));
			d.Add("ForceKilF", new UnitItem("ForceKilF", UnitResources.ForceKilF, " kgf", " N", 9.80665, 0, "Force"));
			d.Add("ForceKipF", new UnitItem("ForceKipF", UnitResources.ForceKipF, " kipf", " N", 4448.2216152605, 0, "Force"));
			d.Add("ForceM", new UnitItem("ForceM", UnitResources.ForceM, " mGf", " N", 0.00980665, 0, "Force"));
			d.Add("ForceN", new UnitItem("ForceN", UnitResources.ForceN, " N", " N", 1.0, 0, "Force"));
			d.Add("ForcePF", new UnitItem("ForcePF", UnitResources.ForcePF, " lbf", " N", 4.4482216152605, 0, "Force"));
			d.Add("ForceTF", new UnitItem("ForceTF", UnitResources.ForceTF, " tnf", " N", 8896.443230521, 0, "Force"));
			// Length group, base metre. Several factors are exact definitions, e.g. yard 0.9144,
			// foot 0.3048, inch 0.0254.
			d.Add("LengthAng", new UnitItem("LengthAng", UnitResources.LengthAng, " Å", " m", 1E-10, 0, "Length"));
			d.Add("LengthAs", new UnitItem("LengthAs", UnitResources.LengthAs, " AU", " m", 149597870700, 0, "Length"));
			d.Add("LengthB", new UnitItem("LengthB", UnitResources.LengthB, " a₀", " m", 5.2917721092E-11, 0, "Length"));
			d.Add("LengthCe", new UnitItem("LengthCe", UnitResources.LengthCe, " cm", " m", 0.01, 0, "Length"));
			d.Add("LengthCh", new UnitItem("LengthCh", UnitResources.LengthCh, " ch", " m", 20.11684, 0, "Length"));
			d.Add("LengthE", new UnitItem("LengthE", UnitResources.LengthE, " Rₑ", " m", 6371009.0, 0, "Length"));
			d.Add("LengthFa", new UnitItem("LengthFa", UnitResources.LengthFa, " ftm", " m", 1.8288, 0, "Length"));
			d.Add("LengthFe", new UnitItem("LengthFe", UnitResources.LengthFe, " fm", " m", 0.000000000000001, 0, "Length"));
			// Foot and inch use the prime and escaped double-quote symbols, again with no leading
			// space.
			d.Add("LengthFo", new UnitItem("LengthFo", UnitResources.LengthFo, "'", " m", 0.3048, 0, "Length"));
			d.Add("LengthFu", new UnitItem("LengthFu", UnitResources.LengthFu, " fur", " m", 201.168, 0, "Length"));
			d.Add("LengthH", new UnitItem("LengthH", UnitResources.LengthH, " h", " m", 0.1016, 0, "Length"));
			d.Add("LengthI", new UnitItem("LengthI", UnitResources.LengthI, "\"", " m", 0.0254, 0, "Length"));
			d.Add("LengthK", new UnitItem("LengthK", UnitResources.LengthK, " km", " m", 1000.0, 0, "Length"));
			d.Add("LengthLe", new UnitItem("LengthLe", UnitResources.LengthLe, " len", " m", 2.4384, 0, "Length"));
			// Integer literals here and for the parsec are passed where the other entries pass
			// decimals. Both values are even, so they fit a double exactly.
			d.Add("LengthLight", new UnitItem("LengthLight", UnitResources.LengthLight, " ly", " m", 9460730472580800, 0, "Length"));
			d.Add("LengthLink", new UnitItem("LengthLink", UnitResources.LengthLink, " lnk", " m", 0.201168, 0, "Length"));
			d.Add("LengthMe", new UnitItem("LengthMe", UnitResources.LengthMe, " m", " m", 1.0, 0, "Length"));
			d.Add("LengthMic", new UnitItem("LengthMic", UnitResources.LengthMic, " µm", " m", 0.000001, 0, "Length"));
			d.Add("LengthMil", new UnitItem("LengthMil", UnitResources.LengthMil, " mil", " m", 0.0000254, 0, "Length"));
			d.Add("LengthMile", new UnitItem("LengthMile", UnitResources.LengthMile, " mi", " m", 1609.344, 0, "Length"));
			d.Add("LengthMilli", new UnitItem("LengthMilli", UnitResources.LengthMilli, " mm", " m", 0.001, 0, "Length"));
			d.Add("LengthNan", new UnitItem("LengthNan", UnitResources.LengthNan, " nm", " m", 0.000000001, 0, "Length"));
			d.Add("LengthNauL", new UnitItem("LengthNauL", UnitResources.LengthNauL, " nl", " m", 5556.0, 0, "Length"));
			d.Add("LengthNauM", new UnitItem("LengthNauM", UnitResources.LengthNauM, " NM", " m", 1852.0, 0, "Length"));
			d.Add("LengthPa", new UnitItem("LengthPa", UnitResources.LengthPa, " pc", " m", 30856802500000000, 0, "Length"));
			// This symbol "P" has no leading space either.
			d.Add("LengthPI", new UnitItem("LengthPI", UnitResources.LengthPI, "P", " m", 0.004233333333333333, 0, "Length"));
			d.Add("LengthPl", new UnitItem("LengthPl", UnitResources.LengthPl, " lᵨ", " m", 1.616199E-35, 0, "Length"));
			d.Add("LengthR", new UnitItem("LengthR", UnitResources.LengthR, " rd", " m", 5.0292, 0, "Length"));
			d.Add("LengthS", new UnitItem("LengthS", UnitResources.LengthS, " span", " m", 0.2286, 0, "Length"));
			d.Add("LengthY", new UnitItem("LengthY", UnitResources.LengthY, " yd", " m", 0.9144, 0, "Length"));
			// Luminance group, base cd·m⁻².
			d.Add("LuminanceCSqF", new UnitItem("LuminanceCSqF", UnitResources.LuminanceCSqF, " cd·ft⁻²", " cd·m⁻²", 10.763910417, 0, "Luminance"));
			d.Add("LuminanceCSqI", new UnitItem("LuminanceCSqI", UnitResources.LuminanceCSqI, " cd·in⁻²", " cd·m⁻²", 1550.0031, 0, "Luminance"));
			d.Add("LuminanceCSqM", new UnitItem("LuminanceCSqM", UnitResources.LuminanceCSqM, " cd·m⁻²", " cd·m⁻²", 1.0, 0, "Luminance"));
			d.Add("LuminanceFL", new UnitItem("LuminanceFL", UnitResources.LuminanceFL, " fL", " cd·m⁻²", 3.4262590996, 0, "Luminance"));
			d.Add("LuminanceL", new UnitItem("LuminanceL", UnitResources.LuminanceL, " L", " cd·m⁻²", 3183.0988618, 0, "Luminance"));
			d.Add("LuminanceS", new UnitItem("LuminanceS", UnitResources.LuminanceS, " sb", " cd·m⁻²", 10000.0, 0, "Luminance"));
			// Mass group, base kilogram. Long and short ton both show " t" and both hundredweights
			// show " cwt", so displays cannot tell them apart by symbol alone.
			d.Add("MassA", new UnitItem("MassA", UnitResources.MassA, " u", " kg", 1.660538921E-27, 0, "Mass"));
			d.Add("MassCa", new UnitItem("MassCa", UnitResources.MassCa, " ct", " kg", 0.0002, 0, "Mass"));
			d.Add("MassCe", new UnitItem("MassCe", UnitResources.MassCe, " cg", " kg", 0.00001, 0, "Mass"));
			d.Add("MassDec", new UnitItem("MassDec", UnitResources.MassDec, " dg", " kg", 0.0001, 0, "Mass"));
			d.Add("MassDek", new UnitItem("MassDek", UnitResources.MassDek, " dag", " kg", 0.01, 0, "Mass"));
			d.Add("MassEM", new UnitItem("MassEM", UnitResources.MassEM, " mₑ", " kg", 9.10938291E-31, 0, "Mass"));
			d.Add("MassEV", new UnitItem("MassEV", UnitResources.MassEV, " eV", " kg", 1.7826E-36, 0, "Mass"));
			d.Add("MassGrain", new UnitItem("MassGrain", UnitResources.MassGrain, " gr", " kg", 0.00006479891, 0, "Mass"));
			d.Add("MassGram", new UnitItem("MassGram", UnitResources.MassGram, " g", " kg", 0.001, 0, "Mass"));
			d.Add("MassHe", new UnitItem("MassHe", UnitResources.MassHe, " hg", " kg", 0.1, 0, "Mass"));
			d.Add("MassHWL", new UnitItem("MassHWL", UnitResources.MassHWL, " cwt", " kg", 50.80234544, 0, "Mass"));
			d.Add("MassHWS", new UnitItem("MassHWS", UnitResources.MassHWS, " cwt", " kg", 45.359237, 0, "Mass"));
			d.Add("MassKil", new UnitItem("MassKil", UnitResources.MassKil, " kg", " kg", 1.0, 0, "Mass"));
			d.Add("MassKip", new UnitItem("MassKip", UnitResources.MassKip, " kip", " kg", 453.59237, 0, "Mass"));
			d.Add("MassM", new UnitItem("MassM", UnitResources.MassM, " mg", " kg", 0.000001, 0, "Mass"));
			d.Add("MassO", new UnitItem("MassO", UnitResources.MassO, " oz", " kg", 0.028349523125, 0, "Mass"));
			d.Add("MassPe", new UnitItem("MassPe", UnitResources.MassPe, " pwt", " kg", 0.00155517384, 0, "Mass"));
			d.Add("MassPl", new UnitItem("MassPl", UnitResources.MassPl, " mᵨ", " kg", 2.17651E-08, 0, "Mass"));
			// The pound factor 0.45359237 also sets the kip entry above (× 1000) and the short ton
			// (× 2000 = 907.18474).
			d.Add("MassPo", new UnitItem("MassPo", UnitResources.MassPo, " lb", " kg", 0.45359237, 0, "Mass"));
			d.Add("MassQ", new UnitItem("MassQ", UnitResources.MassQ, " q", " kg", 100.0, 0, "Mass"));
			d.Add("MassSc", new UnitItem("MassSc", UnitResources.MassSc, " s", " kg", 0.0012959782, 0, "Mass"));
			d.Add("MassSl", new UnitItem("MassSl", UnitResources.MassSl, " slug", " kg", 14.593903, 0, "Mass"));
			d.Add("MassSt", new UnitItem("MassSt", UnitResources.MassSt, " st", " kg", 6.35029318, 0, "Mass"));
			d.Add("MassTonL", new UnitItem("MassTonL", UnitResources.MassTonL, " t", " kg", 1016.0469088, 0, "Mass"));
			d.Add("MassTonS", new UnitItem("MassTonS", UnitResources.MassTonS, " t", " kg", 907.18474, 0, "Mass"));
			d.Add("MassTonne", new UnitItem("MassTonne", UnitResources.MassTonne, " ton", " kg", 1000.0, 0, "Mass"));
			// Power group, base watt. Here kilowatt is 1000 and watt is the 1.0 base.
			d.Add("PowerBTU", new UnitItem("PowerBTU", UnitResources.PowerBTU, " Btu·min⁻¹", " W", 17.58426666666667, 0, "Power"));
			d.Add("PowerC", new UnitItem("PowerC", UnitResources.PowerC, " cal·s⁻¹", " W", 4.1868, 0, "Power"));
			d.Add("PowerE", new UnitItem("PowerE", UnitResources.PowerE, " erg·s⁻¹", " W", 0.0000001, 0, "Power"));
			d.Add("PowerFP", new UnitItem("PowerFP", UnitResources.PowerFP, " ft·lb·min⁻¹", " W", 0.0225969658055233, 0, "Power"));
			d.Add("PowerH", new UnitItem("PowerH", UnitResources.PowerH, " hp", " W", 745.6998715822702, 0, "Power"));
			d.Add("PowerHMet", new UnitItem("PowerHMet", UnitResources.PowerHMet, " hp", " W", 735.49875, 0, "Power"));
			d.Add("PowerK", new UnitItem("PowerK", UnitResources.PowerK, " kW", " W", 1000.0, 0, "Power"));
			d.Add("PowerW", new UnitItem("PowerW", UnitResources.PowerW, " W", " W", 1.0, 0, "Power"));
			// Pressure group, base pascal. The ksi factor is 1000 × the psi factor 6894.757.
			d.Add("PressureA", new UnitItem("PressureA", UnitResources.PressureA, " atm", " Pa", 101325.0, 0, "Pressure"));
			d.Add("PressureB", new UnitItem("PressureB", UnitResources.PressureB, " bar", " Pa", 100000.0, 0, "Pressure"));
			d.Add("PressureKil", new UnitItem("PressureKil", UnitResources.PressureKil, " kPa", " Pa", 1000.0, 0, "Pressure"));
			d.Add("PressureKip", new UnitItem("PressureKip", UnitResources.PressureKip, " ksi", " Pa", 6894757.0, 0, "Pressure"));
			d.Add("PressurePa", new UnitItem("PressurePa", UnitResources.PressurePa, " Pa", " Pa", 1.0, 0, "Pressure"));
			d.Add("PressurePo", new UnitItem("PressurePo", UnitResources.PressurePo, " psi", " Pa", 6894.757, 0, "Pressure"));
			d.Add("PressureT", new UnitItem("PressureT", UnitResources.PressureT, " Torr", " Pa", 133.3, 0, "Pressure"));
			// Radiation group, base becquerel. It has only three entries.
			d.Add("RadiationB", new UnitItem("RadiationB", UnitResources.RadiationB, " Bq", " Bq", 1.0, 0, "Radiation"));
			d.Add("RadiationC", new UnitItem("RadiationC", UnitResources.RadiationC, " Ci", " Bq", 37000000000.0, 0, "Radiation"));
			d.Add("RadiationR", new UnitItem("RadiationR", UnitResources.RadiationR, " rd", " Bq", 1000000.0, 0, "Radiation"));
			// Temperature is the only group with a non-zero sixth argument. The factor and offset
			// pair fit base = value × factor + offset, e.g. 0 °C × 1.0 + 273.15 = 273.15 K.
			d.Add("TemperatureC", new UnitItem("TemperatureC", UnitResources.TemperatureC, " °C", " K", 1.0, 273.15, "Temperature"));
			// 5.0 / 9 is evaluated in double because 5.0 is a double; an integer 5 / 9 would be 0.
			// Check: 32 °F × 5/9 + 255.3722222222222 ≈ 17.7778 + 255.3722 = 273.15 K, the same as
			// 0 °C.
			d.Add("TemperatureF", new UnitItem("TemperatureF", UnitResources.TemperatureF, " °F", " K", 5.0 / 9, 255.3722222222222, "Temperature"));
			// The kelvin base entry, with factor 1.0 and offset 0.
			d.Add("TemperatureK", new UnitItem("TemperatureK", UnitResources.TemperatureK, " K", " K", 1.0, 0, "Temperature"));
			// Time group, base second. Factors are seconds per unit, e.g. 3600 per hour and 86400
			// per day.
			d.Add("TimeA", new UnitItem("TimeA", UnitResources.TimeA, " au", " s", 2.418884254E-17, 0, "Time"));
			d.Add("TimeC", new UnitItem("TimeC", UnitResources.TimeC, " c", " s", 3155695200, 0, "Time"));
			d.Add("TimeDay", new UnitItem("TimeDay", UnitResources.TimeDay, " d", " s", 86400.0, 0, "Time"));
			// The year entry below is 365.2425 × 86400 = 31556952 s. Decade and century are 10×
			// and 100× that, and the month entry is one twelfth of it (2629746).
			d.Add("TimeDec", new UnitItem("TimeDec", UnitResources.TimeDec, " dec", " s", 315569520, 0, "Time"));
			d.Add("TimeF", new UnitItem("TimeF", UnitResources.TimeF, " fn", " s", 1209600, 0, "Time"));
			d.Add("TimeH", new UnitItem("TimeH", UnitResources.TimeH, " h", " s", 3600.0, 0, "Time"));
			d.Add("TimeJ", new UnitItem("TimeJ", UnitResources.TimeJ, " j", " s", 0.016666666666666666, 0, "Time"));
			d.Add("TimeMic", new UnitItem("TimeMic", UnitResources.TimeMic, " μs", " s", 0.000001, 0, "Time"));
			d.Add("TimeMilli", new UnitItem("TimeMilli", UnitResources.TimeMilli, " ms", " s", 0.001, 0, "Time"));
			d.Add("TimeMin", new UnitItem("TimeMin", UnitResources.TimeMin, " min", " s", 60.0, 0, "Time"));
			d.Add("TimeMon", new UnitItem("TimeMon", UnitResources.TimeMon, " mo", " s", 2629746.0, 0, "Time"));
			d.Add("TimeP", new UnitItem("TimeP", UnitResources.TimeP, " tᵨ", " s", 5.39106E-44, 0, "Time"));
			d.Add("TimeS", new UnitItem("TimeS", UnitResources.TimeS, " s", " s", 1.0, 0, "Time"));
			d.Add("TimeW", new UnitItem("TimeW", UnitResources.TimeW, " wk", " s", 604800.0, 0, "Time"));
			d.Add("TimeY", new UnitItem("TimeY", UnitResources.TimeY, " yr", " s", 31556952.0, 0, "Time"));
			// Velocity group, base m·s⁻¹. The km·h⁻¹ factor is 1000 / 3600 ≈ 0.2778, and the mph
			// factor 0.44704 equals the mile divided by 3600 s.
			d.Add("VelocityC", new UnitItem("VelocityC", UnitResources.VelocityC, " cm·s⁻¹", " m·s⁻¹", 0.01, 0, "Velocity"));
			d.Add("VelocityF", new UnitItem("VelocityF", UnitResources.VelocityF, " ft·s⁻¹", " m·s⁻¹", 0.3048, 0, "Velocity"));
			d.Add("VelocityI", new UnitItem("VelocityI", UnitResources.VelocityI, " in·s⁻¹", " m·s⁻¹", 0.0254, 0, "Velocity"));
			d.Add("VelocityKi", new UnitItem("VelocityKi", UnitResources.VelocityKi, " km·h⁻¹", " m·s⁻¹", 0.2777777777777778, 0, "Velocity"));
			d.Add("VelocityKn", new UnitItem("VelocityKn", UnitResources.VelocityKn, " kn", " m·s⁻¹", 0.5144444444444444, 0, "Velocity"));
			d.Add("VelocityMa", new UnitItem("VelocityMa", UnitResources.VelocityMa, " M", " m·s⁻¹", 340.2933, 0, "Velocity"));
			d.Add("VelocityMe", new UnitItem("VelocityMe", UnitResources.VelocityMe, " m·s⁻¹", " m·s⁻¹", 1.0, 0, "Velocity"));
			d.Add("VelocityMile", new UnitItem("VelocityMile", UnitResources.VelocityMile, " mph", " m·s⁻¹", 0.44704, 0, "Velocity"));
			// The speed-of-light factor is an integer literal, in the same way as the large length
			// entries.
			d.Add("VelocityS", new UnitItem("VelocityS", UnitResources.VelocityS, " c", " m·s⁻¹", 299792458, 0, "Velocity"));
			// Volume group, base m³. UK and US variants share symbols (" gal", " pt", " qt", "
			// tbsp" and others), so only the key distinguishes them.
			d.Add("VolumeA", new UnitItem("VolumeA", UnitResources.VolumeA, " ac·ft", " m³", 1233.48183754752, 0, "Volume"));
			d.Add("VolumeBaUK", new UnitItem("VolumeBaUK", UnitResources.VolumeBaUK, " bl", " m³", 0.16365924, 0, "Volume"));
			d.Add("VolumeBaUS", new UnitItem("VolumeBaUS", UnitResources.VolumeBaUS, " bl", " m³", 0.1192404711960, 0, "Volume"));
			d.Add("VolumeBuc", new UnitItem("VolumeBuc", UnitResources.VolumeBuc, " bkt", " m³", 0.01818436, 0, "Volume"));
			d.Add("VolumeBus", new UnitItem("VolumeBus", UnitResources.VolumeBus, " bu", " m³", 0.03636872, 0, "Volume"));
			d.Add("VolumeCubF", new UnitItem("VolumeCubF", UnitResources.VolumeCubF, " cu ft", " m³", 0.028316846592, 0, "Volume"));
			d.Add("VolumeCubI", new UnitItem("VolumeCubI", UnitResources.VolumeCubI, " cu in", " m³", 0.000016387064, 0, "Volume"));
			d.Add("VolumeCubMe", new UnitItem("VolumeCubMe", UnitResources.VolumeCubMe, " m³", " m³", 1.0, 0, "Volume"));
			// Cubic mile is 1609.344³ ≈ 4168181825.44, matching the mile length factor.
			d.Add("VolumeCubMi", new UnitItem("VolumeCubMi", UnitResources.VolumeCubMi, " cu mi", " m³", 4168181825.4405794, 0, "Volume"));
			d.Add("VolumeCubMilli", new UnitItem("VolumeCubMilli", UnitResources.VolumeCubMilli, " mm³", " m³", 0.000000001, 0, "Volume"));
			d.Add("VolumeCubY", new UnitItem("VolumeCubY", UnitResources.VolumeCubY, " cu yd", " m³", 0.764554857984, 0, "Volume"));
			d.Add("VolumeCupC", new UnitItem("VolumeCupC", UnitResources.VolumeCupC, " c", " m³", 0.00022730450, 0, "Volume"));
			d.Add("VolumeCupM", new UnitItem("VolumeCupM", UnitResources.VolumeCupM, " c", " m³", 0.00025, 0, "Volume"));
			d.Add("VolumeCupUS", new UnitItem("VolumeCupUS", UnitResources.VolumeCupUS, " c", " m³", 0.0002365882365, 0, "Volume"));
			d.Add("VolumeDrUK", new UnitItem("VolumeDrUK", UnitResources.VolumeDrUK, " gtt", " m³", 0.000000098656467013888, 0, "Volume"));
			d.Add("VolumeDrUS", new UnitItem("VolumeDrUS", UnitResources.VolumeDrUS, " gtt", " m³", 0.000000082148693229166, 0, "Volume"));
			d.Add("VolumeFDUK", new UnitItem("VolumeFDUK", UnitResources.VolumeFDUK, " fl dr", " m³", 0.0000035516328125, 0, "Volume"));
			d.Add("VolumeFDUS", new UnitItem("VolumeFDUS", UnitResources.VolumeFDUS, " fl dr", " m³", 0.0000036966911953125, 0, "Volume"));
			d.Add("VolumeFOUK", new UnitItem("VolumeFOUK", UnitResources.VolumeFOUK, " fl oz", " m³", 0.0000284130625, 0, "Volume"));
			d.Add("VolumeFOUS", new UnitItem("VolumeFOUS", UnitResources.VolumeFOUS, " fl oz", " m³", 0.0000295735295625, 0, "Volume"));
			d.Add("VolumeFS", new UnitItem("VolumeFS", UnitResources.VolumeFS, " fl s", " m³", 0.0000011838776041666, 0, "Volume"));
			// UK gallon 0.00454609 m³. The UK pint and quart entries are 1/8 and 1/4 of it, and
			// the UK fluid ounce is 1/160 (0.0000284130625).
			d.Add("VolumeGaUK", new UnitItem("VolumeGaUK", UnitResources.VolumeGaUK, " gal", " m³", 0.00454609, 0, "Volume"));
			// US gallon 0.003785411784 m³. The US quart is 1/4 of it (0.000946352946) and the US
			// pint 1/8 (0.000473176473).
			d.Add("VolumeGaUS", new UnitItem("VolumeGaUS", UnitResources.VolumeGaUS, " gal", " m³", 0.003785411784, 0, "Volume"));
			d.Add("VolumeGiUK", new UnitItem("VolumeGiUK", UnitResources.VolumeGiUK, " gi", " m³", 0.00014206531250, 0, "Volume"));
			d.Add("VolumeGiUS", new UnitItem("VolumeGiUS", UnitResources.VolumeGiUS, " gi", " m³", 0.00011829411825, 0, "Volume"));
			d.Add("VolumeHUK", new UnitItem("VolumeHUK", UnitResources.VolumeHUK, " hhd", " m³", 0.32731848, 0, "Volume"));
			d.Add("VolumeHUS", new UnitItem("VolumeHUS", UnitResources.VolumeHUS, " hhd", " m³", 0.238480942392, 0, "Volume"));
			d.Add("VolumeL", new UnitItem("VolumeL", UnitResources.VolumeL, " l", " m³", 0.001, 0, "Volume"));
			d.Add("VolumeMilli", new UnitItem("VolumeMilli", UnitResources.VolumeMilli, " ml", " m³", 0.000001, 0, "Volume"));
			d.Add("VolumeMinUK", new UnitItem("VolumeMinUK", UnitResources.VolumeMinUK, " min", " m³", 0.000000059193880208333, 0, "Volume"));
			d.Add("VolumeMinUS", new UnitItem("VolumeMinUS", UnitResources.VolumeMinUS, " min", " m³", 0.000000061611519921875, 0, "Volume"));
			d.Add("VolumePec", new UnitItem("VolumePec", UnitResources.VolumePec, " pk", " m³", 0.00909218, 0, "Volume"));
			d.Add("VolumePer", new UnitItem("VolumePer", UnitResources.VolumePer, " per", " m³", 0.700841953152, 0, "Volume"));
			d.Add("VolumePiUK", new UnitItem("VolumePiUK", UnitResources.VolumePiUK, " pt", " m³", 0.00056826125, 0, "Volume"));
			d.Add("VolumePiUS", new UnitItem("VolumePiUS", UnitResources.VolumePiUS, " pt", " m³", 0.000473176473, 0, "Volume"));
			d.Add("VolumePoJF", new UnitItem("VolumePoJF", UnitResources.VolumePoJF, " lb", " m³", 0.000564169614427859, 0, "Volume"));
			d.Add("VolumeQUK", new UnitItem("VolumeQUK", UnitResources.VolumeQUK, " qt", " m³", 0.0011365225, 0, "Volume"));
			d.Add("VolumeQUS", new UnitItem("VolumeQUS", UnitResources.VolumeQUS, " qt", " m³", 0.000946352946, 0, "Volume"));
			d.Add("VolumeTaC", new UnitItem("VolumeTaC", UnitResources.VolumeTaC, " tbsp", " m³", 0.000014206531250, 0, "Volume"));
			d.Add("VolumeTaM", new UnitItem("VolumeTaM", UnitResources.VolumeTaM, " tbsp", " m³", 0.000015, 0, "Volume"));
			d.Add("VolumeTaUK", new UnitItem("VolumeTaUK", UnitResources.VolumeTaUK, " tbsp", " m³", 0.0000177581640625, 0, "Volume"));
			d.Add("VolumeTaUS", new UnitItem("VolumeTaUS", UnitResources.VolumeTaUS, " tbsp", " m³", 0.0000147867647825, 0, "Volume"));
			d.Add("VolumeTeaC", new UnitItem("VolumeTeaC", UnitResources.VolumeTeaC, " tsp", " m³", 0.0000047355104166666, 0, "Volume"));
			d.Add("VolumeTeaM", new UnitItem("VolumeTeaM", UnitResources.VolumeTeaM, " tsp", " m³", 0.000005, 0, "Volume"));
			d.Add("VolumeTeaUK", new UnitItem("VolumeTeaUK", UnitResources.VolumeTeaUK, " tsp", " m³", 0.0000059193880208333, 0, "Volume"));
			d.Add("VolumeTeaUS", new UnitItem("VolumeTeaUS", UnitResources.VolumeTeaUS, " tsp", " m³", 0.000004928921595, 0, "Volume"));
			// Dict stays unassigned until every Add above has succeeded, so the fields are only
			// set once the whole table has been built.
			CalculatorLibrary.Units.Dict = d;

			// Group table. Each key here is a group code used above, and every code used above has
			// a key here, so each listed group yields a non-empty CreateUnitGroup result.
			Dictionary<string, string> g = new Dictionary<string, string>();
			g.Add("Acc", UnitResources.GroupAcceleration);
			g.Add("Angle", UnitResources.GroupAngle);
			g.Add("Area", UnitResources.GroupArea);
			g.Add("ElectricCharge", UnitResources.GroupElectricCharge);
			g.Add("ElectricDipole", UnitResources.GroupElectricDipole);
			g.Add("Energy", UnitResources.GroupEnergy);
			g.Add("Force", UnitResources.GroupForce);
			g.Add("Length", UnitResources.GroupLength);
			g.Add("Luminance", UnitResources.GroupLuminance);
			g.Add("Mass", UnitResources.GroupMass);
			g.Add("Power", UnitResources.GroupPower);
			g.Add("Pressure", UnitResources.GroupPressure);
			g.Add("Radiation", UnitResources.GroupRadiation);
			g.Add("Temperature", UnitResources.GroupTemperature);
			g.Add("Time", UnitResources.GroupTime);
			g.Add("Velocity", UnitResources.GroupVelocity);
			g.Add("Volume", UnitResources.GroupVolume);
			// Set last. Both tables are therefore in place before the constructor finishes and any
			// caller can read them.
			CalculatorLibrary.Units.GroupsDict = g;
			#endregion
		}
	}
}
