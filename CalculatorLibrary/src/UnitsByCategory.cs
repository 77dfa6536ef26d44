/*
 * Builds the fixed list of 17 unit categories. Each UnitGroup pairs a category code with a name
 * from UnitResources, the units returned by Units.CreateUnitGroup for that code, and a default
 * unit looked up in Units.Dict by key. Once all groups are added, the list is reordered by Name,
 * so the order of the Add calls does not decide the final order.
 */
using System;
using System.Collections.Generic;

namespace CalculatorLibrary
{
    public class UnitsByCategory : List<UnitGroup>
    {
        public UnitsByCategory()
        {
            // Each line gives its code twice, once to UnitGroup and once to CreateUnitGroup, and
            // names a default key that must exist in Units.Dict; adding a category means keeping
            // all three in step.
            this.Add(new UnitGroup("Acc", UnitResources.GroupAcceleration, Units.CreateUnitGroup("Acc"), Units.Dict["AccMetre"]));
            this.Add(new UnitGroup("Angle", UnitResources.GroupAngle, Units.CreateUnitGroup("Angle"), Units.Dict["AngleDe"]));
            this.Add(new UnitGroup("Area", UnitResources.GroupArea, Units.CreateUnitGroup("Area"), Units.Dict["AreaSqMe"]));
            this.Add(new UnitGroup("ElectricCharge", UnitResources.GroupElectricCharge, Units.CreateUnitGroup("ElectricCharge"), Units.Dict["ElectricChargeC"]));
            this.Add(new UnitGroup("ElectricDipole", UnitResources.GroupElectricDipole, Units.CreateUnitGroup("ElectricDipole"), Units.Dict["ElectricDipoleC"]));
            this.Add(new UnitGroup("Energy", UnitResources.GroupEnergy, Units.CreateUnitGroup("Energy"), Units.Dict["EnergyJ"]));
            this.Add(new UnitGroup("Force", UnitResources.GroupForce, Units.CreateUnitGroup("Force"), Units.Dict["ForceN"]));
            this.Add(new UnitGroup("Length", UnitResources.GroupLength, Units.CreateUnitGroup("Length"), Units.Dict["LengthMe"]));
            this.Add(new UnitGroup("Luminance", UnitResources.GroupLuminance, Units.CreateUnitGroup("Luminance"), Units.Dict["LuminanceCSqM"]));
            this.Add(new UnitGroup("Mass", UnitResources.GroupMass, Units.CreateUnitGroup("Mass"), Units.Dict["MassKil"]));
            this.Add(new UnitGroup("Power", UnitResources.GroupPower, Units.CreateUnitGroup("Power"), Units.Dict["PowerW"]));
            this.Add(new UnitGroup("Pressure", UnitResources.GroupPressure, Units.CreateUnitGroup("Pressure"), Units.Dict["PressurePa"]));
            this.Add(new UnitGroup("Radiation", UnitResources.GroupRadiation, Units.CreateUnitGroup("Radiation"), Units.Dict["RadiationB"]));
            this.Add(new UnitGroup("Temperature", UnitResources.GroupTemperature, Units.CreateUnitGroup("Temperature"), Units.Dict["TemperatureK"]));
            this.Add(new UnitGroup("Time", UnitResources.GroupTime, Units.CreateUnitGroup("Time"), Units.Dict["TimeS"]));
            this.Add(new UnitGroup("Velocity", UnitResources.GroupVelocity, Units.CreateUnitGroup("Velocity"), Units.Dict["VelocityMe"]));
            this.Add(new UnitGroup("Volume", UnitResources.GroupVolume, Units.CreateUnitGroup("Volume"), Units.Dict["VolumeCubMe"]));
            // Sorts by the resource name rather than Code, with culture-aware string.Compare;
            // List.Sort is not stable, so groups with equal names may appear in either order.
            this.Sort(new Comparison<UnitGroup>((x, y) => string.Compare(x.Name, y.Name)));
        }
    }
}
