/*
 * Holds constants (code, name, units, symbol, numeric value) in items that raise change
 * notifications for their add-enabled and opacity state, and gathers those items into named
 * groups. ConstantsByCategory builds one ConstantGroup per category key from the items
 * Constants.CreateUnitGroup returns for that key, then orders the groups by display name.
 * CompleteConstantsList instead puts every value of Constants.Dict into one flat list ordered by
 * item name. Each item and group raises PropertyChanged only for its own notifying properties.
 */
using System;
using System.Collections.Generic;

namespace CalculatorLibrary
{
    public class ConstantItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so a new item reports adding as enabled until a caller sets it otherwise.
        /// </summary>
        bool isAddEnabled = true;

        double opacity = 1.0;
        /// <summary>
        /// The rectangle's default opacity differs from the item's overall opacity of 1.0.
        /// </summary>
        double rectangleOpacity = .6;

        /// <summary>
        /// The parameter order puts units before symbol. No notifications are raised, since nothing
        /// can have subscribed yet.
        /// </summary>
        public ConstantItem(string code, string name, string units,
            string symbol, double value)
        {
            this.Code = code;
            this.Name = name;
            this.Symbol = symbol;
            this.Units = units;
            this.Value = value;
        }

        /// <summary>
        /// Leaves the strings null and Value at 0, so ValueUnits then reads "0 ".
        /// </summary>
        public ConstantItem()
        {
        }

        /// <summary>
        /// These plain properties raise no PropertyChanged, so bound views do not refresh when they
        /// change.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }
        public string Units { get; set; }
        public string Symbol { get; set; }
        public double Value { get; set; }

        /// <summary>
        /// Built on every read with current-culture number formatting: Value 9.81 and Units "m/s"
        /// give "9.81 m/s". Changing Value or Units raises no notification for it.
        /// </summary>
        public string ValueUnits
        {
            get
            {
                return Value.ToString() + " " + Units;
            }
        }

        public bool IsAddEnabled
        {
            set
            {
                // Comparing first means assigning the same value again raises no event.
                if (value != isAddEnabled)
                {
                    isAddEnabled = value;
                    NotifyPropertyChanged("IsAddEnabled");
                }
            }
            get
            {
                return isAddEnabled;
            }
        }

        public double Opacity
        {
            set
            {
                // The doubles are compared exactly, so any difference at all counts as a change
                // and notifies.
                if (value != opacity)
                {
                    opacity = value;
                    NotifyPropertyChanged("Opacity");
                }
            }
            get
            {
                return opacity;
            }
        }

        public double RectangleOpacity
        {
            set
            {
                if (value != rectangleOpacity)
                {
                    rectangleOpacity = value;
                    NotifyPropertyChanged("RectangleOpacity");
                }
            }
            get
            {
                return rectangleOpacity;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached. The string passed must
        /// match the property's name for bindings to react.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// A collection of items plus a group key, a display name and its own notifying opacity.
    /// </summary>
    public class ConstantGroup : System.Collections.ObjectModel.Collection<ConstantItem>,
        System.ComponentModel.INotifyPropertyChanged
    {
        double opacity = 1.0;

        /// <summary>
        /// Copies items in list order. An empty list gives an empty group, and a null list throws
        /// at the foreach.
        /// </summary>
        public ConstantGroup(string group, string name, List<ConstantItem> collection)
        {
            this.Group = group;
            this.Name = name;

            foreach (var r in collection)
                Add(r);
        }

        /// <summary>
        /// <remarks> Key for the Group </remarks>
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// The display name that ConstantsByCategory sorts on.
        /// </summary>
        public string Name { get; set; }

        public double Opacity
        {
            set
            {
                if (value != opacity)
                {
                    opacity = value;
                    NotifyPropertyChanged("Opacity");
                }
            }
            get
            {
                return opacity;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }

    public class ConstantsByCategory : System.Collections.Generic.List<ConstantGroup>
    {
        public ConstantsByCategory()
        {
            // Each key is passed both as the group's Group and to CreateUnitGroup, so the two must
            // match for each of the thirteen groups.
            Add(new ConstantGroup("Adopt", ConstantResources.GroupAdopt,
                Constants.CreateUnitGroup("Adopt")));
            Add(new ConstantGroup("Astro", ConstantResources.GroupAstro,
                Constants.CreateUnitGroup("Astro")));
            Add(new ConstantGroup("Atom1", ConstantResources.GroupAtom1,
                Constants.CreateUnitGroup("Atom1")));
            Add(new ConstantGroup("Atom2", ConstantResources.GroupAtom2,
                Constants.CreateUnitGroup("Atom2")));
            Add(new ConstantGroup("Chaos", ConstantResources.GroupChaos,
                Constants.CreateUnitGroup("Chaos")));
            Add(new ConstantGroup("Comb", ConstantResources.GroupComb,
                Constants.CreateUnitGroup("Comb")));
            Add(new ConstantGroup("Electro", ConstantResources.GroupElectro,
                Constants.CreateUnitGroup("Electro")));
            Add(new ConstantGroup("Mathematical", ConstantResources.GroupMathematical,
                Constants.CreateUnitGroup("Mathematical")));
            Add(new ConstantGroup("MathAn", ConstantResources.GroupMathAn,
                Constants.CreateUnitGroup("MathAn")));
            Add(new ConstantGroup("Natural", ConstantResources.GroupNatural,
                Constants.CreateUnitGroup("Natural")));
            Add(new ConstantGroup("Number", ConstantResources.GroupNumber,
                Constants.CreateUnitGroup("Number")));
            Add(new ConstantGroup("Physico", ConstantResources.GroupPhysico,
                Constants.CreateUnitGroup("Physico")));
            Add(new ConstantGroup("Universal", ConstantResources.GroupUniversal,
                Constants.CreateUnitGroup("Universal")));

            // string.Compare is culture-sensitive, so the order follows the display names rather
            // than the keys. List.Sort is unstable, so groups with equal names may land in either
            // order.
            Sort(delegate(ConstantGroup x, ConstantGroup y)
            {
                return string.Compare(x.Name, y.Name);
            });
        }
    }

    public class CompleteConstantsList : System.Collections.Generic.List<ConstantItem>
    {
        public CompleteConstantsList()
        {
            // Only the dictionary values are kept; the keys are dropped.
            foreach (var item in Constants.Dict)
                Add(item.Value);

            // Uses the same culture-sensitive name ordering as the groups, so items with equal
            // names may also land in either order.
            Sort(delegate(ConstantItem x, ConstantItem y)
            {
                return string.Compare(x.Name, y.Name);
            });
        }
    }
}
