/*
 * Copies every UnitItem value held in Units.Dict into one list, then sorts it by Name with
 * culture-aware string.Compare, where null names sort first.
 */
using System;
using System.Collections.Generic;

namespace CalculatorLibrary
{
    public class CompleteUnitsList : List<UnitItem>
    {
        public CompleteUnitsList()
        {
            foreach (KeyValuePair<string, UnitItem> unit in Units.Dict)
            {
                this.Add(unit.Value);
            }
            this.Sort(new Comparison<UnitItem>((x, y) => string.Compare(x.Name, y.Name)));
        }
    }
}
