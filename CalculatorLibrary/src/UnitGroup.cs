/*
 * Wraps a list of units as one named category, carrying a Code, a display Name and a Default unit
 * alongside the items.
 */
using System.Collections.Generic;

namespace CalculatorLibrary
{
    public class UnitGroup : List<UnitItem>
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public UnitItem Default { get; set; }

        public UnitGroup(string code, string name, List<UnitItem> collection, UnitItem _default)
        {
            this.Code = code;
            this.Name = name;
            this.Default = _default;
            // The items are copied from collection, so later changes to it don't reach this group;
            // a null collection throws here.
            foreach (UnitItem unit in collection)
            {
                this.Add(unit);
            }
        }
    }



}
