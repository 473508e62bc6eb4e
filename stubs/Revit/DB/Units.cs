// Stand-in for Revit's API (units: ForgeTypeId, UnitTypeId, SpecTypeId, UnitUtils): not Revit, plain unit arithmetic.
// Internal units are Revit's: feet, cubic feet per second, kg/(ft*s^2) for pressure, kg*ft^2/s^3 for power,
// kelvin and radians.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class ForgeTypeId : IEquatable<ForgeTypeId>
	{
		public ForgeTypeId() : this("") { }
		public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }

		public string TypeId { get; private set; }
		public bool Empty() { return TypeId.Length == 0; }

		public bool Equals(ForgeTypeId other) { return !ReferenceEquals(other, null) && other.TypeId == TypeId; }
		public override bool Equals(object obj) { return Equals(obj as ForgeTypeId); }
		public override int GetHashCode() { return TypeId.GetHashCode(); }
		public override string ToString() { return TypeId; }

		public static bool operator ==(ForgeTypeId a, ForgeTypeId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
		public static bool operator !=(ForgeTypeId a, ForgeTypeId b) { return !(a == b); }
	}

	public static partial class UnitTypeId
	{
		private static ForgeTypeId U(string name) { return new ForgeTypeId("autodesk.unit.unit:" + name + "-1.0.1"); }

		public static ForgeTypeId Feet { get { return U("feet"); } }
		public static ForgeTypeId Millimeters { get { return U("millimeters"); } }
		public static ForgeTypeId LitersPerSecond { get { return U("litersPerSecond"); } }
		public static ForgeTypeId Pascals { get { return U("pascals"); } }
		public static ForgeTypeId Celsius { get { return U("celsius"); } }
		public static ForgeTypeId CelsiusInterval { get { return U("celsiusInterval"); } }
		public static ForgeTypeId Degrees { get { return U("degrees"); } }
		public static ForgeTypeId DegreesMinutes { get { return U("degreesMinutes"); } }
		public static ForgeTypeId General { get { return U("general"); } }
		public static ForgeTypeId Meters { get { return U("meters"); } }
		public static ForgeTypeId SquareMeters { get { return U("squareMeters"); } }
		public static ForgeTypeId CubicMeters { get { return U("cubicMeters"); } }
		public static ForgeTypeId Liters { get { return U("liters"); } }
		public static ForgeTypeId Kilograms { get { return U("kilograms"); } }
		public static ForgeTypeId KilogramsPerCubicMeter { get { return U("kilogramsPerCubicMeter"); } }
		public static ForgeTypeId Watts { get { return U("watts"); } }
		public static ForgeTypeId Kelvin { get { return U("kelvin"); } }
		public static ForgeTypeId Kilopascals { get { return U("kilopascals"); } }
		public static ForgeTypeId Megapascals { get { return U("megapascals"); } }
		public static ForgeTypeId Bars { get { return U("bars"); } }
		public static ForgeTypeId Atmospheres { get { return U("atmospheres"); } }
		public static ForgeTypeId PoundsForcePerSquareInch { get { return U("poundsForcePerSquareInch"); } }
		public static ForgeTypeId MillimetersOfWaterColumn { get { return U("millimetersOfWaterColumn"); } }
		public static ForgeTypeId MillimetersOfMercury { get { return U("millimetersOfMercury"); } }
		public static ForgeTypeId MetersOfWaterColumn { get { return U("metersOfWaterColumn"); } }
		public static ForgeTypeId InchesOfWater60DegreesFahrenheit { get { return U("inchesOfWater60DegreesFahrenheit"); } }
		public static ForgeTypeId InchesOfMercury32DegreesFahrenheit { get { return U("inchesOfMercury32DegreesFahrenheit"); } }
		public static ForgeTypeId FeetOfWater39_2DegreesFahrenheit { get { return U("feetOfWater39_2DegreesFahrenheit"); } }
		public static ForgeTypeId CubicMetersPerSecond { get { return U("cubicMetersPerSecond"); } }
		public static ForgeTypeId CubicMetersPerHour { get { return U("cubicMetersPerHour"); } }
		public static ForgeTypeId CubicFeetPerMinute { get { return U("cubicFeetPerMinute"); } }
		public static ForgeTypeId CubicFeetPerHour { get { return U("cubicFeetPerHour"); } }
		public static ForgeTypeId LitersPerMinute { get { return U("litersPerMinute"); } }
		public static ForgeTypeId UsGallonsPerMinute { get { return U("usGallonsPerMinute"); } }
		public static ForgeTypeId UsGallonsPerHour { get { return U("usGallonsPerHour"); } }
		public static ForgeTypeId Fahrenheit { get { return U("fahrenheit"); } }
		public static ForgeTypeId Rankine { get { return U("rankine"); } }
	}

	public static class SpecTypeId
	{
		private static ForgeTypeId S(string name) { return new ForgeTypeId("autodesk.spec.aec:" + name + "-2.0.0"); }

		public static ForgeTypeId Length { get { return S("length"); } }
		public static ForgeTypeId Number { get { return new ForgeTypeId("autodesk.spec:spec.float64-2.0.0"); } }
		public static ForgeTypeId Angle { get { return S("angle"); } }
		public static ForgeTypeId DuctSize { get { return new ForgeTypeId("autodesk.spec.aec.hvac:ductSize-2.0.0"); } }
		public static ForgeTypeId PipeSize { get { return new ForgeTypeId("autodesk.spec.aec.piping:pipeSize-2.0.0"); } }
		public static ForgeTypeId AirFlow { get { return new ForgeTypeId("autodesk.spec.aec.hvac:airFlow-2.0.0"); } }
		public static ForgeTypeId HvacPressure { get { return new ForgeTypeId("autodesk.spec.aec.hvac:pressure-2.0.0"); } }
		public static ForgeTypeId HvacPower { get { return new ForgeTypeId("autodesk.spec.aec.hvac:power-2.0.0"); } }
		public static ForgeTypeId Area { get { return S("area"); } }
		public static ForgeTypeId Volume { get { return S("volume"); } }
		public static ForgeTypeId Mass { get { return new ForgeTypeId("autodesk.spec.aec.structural:mass-2.0.0"); } }
		public static ForgeTypeId Flow { get { return new ForgeTypeId("autodesk.spec.aec.piping:flow-2.0.0"); } }
		public static ForgeTypeId PipingPressure { get { return new ForgeTypeId("autodesk.spec.aec.piping:pressure-2.0.0"); } }
		public static ForgeTypeId PipingTemperature { get { return new ForgeTypeId("autodesk.spec.aec.piping:temperature-2.0.0"); } }
		public static ForgeTypeId PipingDensity { get { return new ForgeTypeId("autodesk.spec.aec.piping:density-2.0.0"); } }

		public static class String
		{
			public static ForgeTypeId Text { get { return new ForgeTypeId("autodesk.spec:spec.string-2.0.0"); } }
		}

		public static class Boolean
		{
			public static ForgeTypeId YesNo { get { return new ForgeTypeId("autodesk.spec:spec.bool-1.0.0"); } }
		}

		public static class Int
		{
			public static ForgeTypeId Integer { get { return new ForgeTypeId("autodesk.spec:spec.int64-2.0.0"); } }
		}
	}

	public static class UnitUtils
	{
		public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId)
		{
			Units.Factor f = Units.FactorOf(unitTypeId);
			return (value + f.Offset) * f.Scale;
		}

		public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId)
		{
			Units.Factor f = Units.FactorOf(unitTypeId);
			return value / f.Scale - f.Offset;
		}


		/// <summary>The spec as a type catalog header names it: e.g. LENGTH, HVAC_DUCT_SIZE, PIPING_PIPE_SIZE.</summary>
		public static string GetTypeCatalogStringForSpec(ForgeTypeId specTypeId)
		{
			string id = specTypeId.TypeId;
			int colon = id.IndexOf(':');
			string space = id.Substring(0, colon), name = Units.Snake(id.Substring(colon + 1, id.LastIndexOf('-') - colon - 1));
			if (name == "FLOAT64") return "NUMBER";
			return space.StartsWith("autodesk.spec.aec.") ? space.Substring("autodesk.spec.aec.".Length).ToUpperInvariant() + "_" + name : name;
		}

		/// <summary>The unit as a type catalog header names it: e.g. MILLIMETERS, DEGREES, GENERAL.</summary>
		public static string GetTypeCatalogStringForUnit(ForgeTypeId unitTypeId)
		{
			string id = unitTypeId.TypeId;
			int colon = id.IndexOf(':');
			return Units.Snake(id.Substring(colon + 1, id.LastIndexOf('-') - colon - 1));
		}
	}

	/// <summary>The stand-in's unit table: how a unit relates to the internal unit, and which unit shows a kind of value.</summary>
	internal static class Units
	{
		internal struct Factor
		{
			public double Scale;
			public double Offset;
			public string Symbol;
		}

		private const double Foot = 0.3048;

		private static readonly Dictionary<string, Factor> s_units = new Dictionary<string, Factor>
		{
			{ "feet", new Factor { Scale = 1.0, Symbol = "ft" } },
			{ "millimeters", new Factor { Scale = 0.001 / Foot, Symbol = "mm" } },
			{ "litersPerSecond", new Factor { Scale = 0.001 / (Foot * Foot * Foot), Symbol = "L/s" } },
			{ "pascals", new Factor { Scale = Foot, Symbol = "Pa" } },
			{ "celsius", new Factor { Scale = 1.0, Offset = 273.15, Symbol = "°C" } },
			{ "celsiusInterval", new Factor { Scale = 1.0, Symbol = "delta°C" } },
			{ "degrees", new Factor { Scale = Math.PI / 180.0, Symbol = "°" } },
			{ "degreesMinutes", new Factor { Scale = Math.PI / 180.0, Symbol = "°" } },
			{ "general", new Factor { Scale = 1.0, Symbol = "" } },
			{ "meters", new Factor { Scale = 1.0 / Foot, Symbol = "m" } },
			{ "squareMeters", new Factor { Scale = 1.0 / (Foot * Foot), Symbol = "m²" } },
			{ "acres", new Factor { Scale = 43560.0, Symbol = "ac" } },
			{ "cubicMeters", new Factor { Scale = 1.0 / (Foot * Foot * Foot), Symbol = "m³" } },
			{ "liters", new Factor { Scale = 0.001 / (Foot * Foot * Foot), Symbol = "L" } },
			{ "kilograms", new Factor { Scale = 1.0, Symbol = "kg" } },
			{ "kilogramsPerCubicMeter", new Factor { Scale = Foot * Foot * Foot, Symbol = "kg/m³" } },
			{ "watts", new Factor { Scale = 1.0 / (Foot * Foot), Symbol = "W" } },
			{ "kelvin", new Factor { Scale = 1.0, Symbol = "K" } },
			{ "kilopascals", new Factor { Scale = 1000.0 * Foot, Symbol = "kPa" } },
			{ "megapascals", new Factor { Scale = 1e6 * Foot, Symbol = "MPa" } },
			{ "bars", new Factor { Scale = 1e5 * Foot, Symbol = "bar" } },
			{ "atmospheres", new Factor { Scale = 101325.0 * Foot, Symbol = "atm" } },
			{ "poundsForcePerSquareInch", new Factor { Scale = 6894.757293168 * Foot, Symbol = "psi" } },
			{ "millimetersOfWaterColumn", new Factor { Scale = 9.80665 * Foot, Symbol = "mmH2O" } },
			{ "millimetersOfMercury", new Factor { Scale = 133.322387415 * Foot, Symbol = "mmHg" } },
			{ "metersOfWaterColumn", new Factor { Scale = 9806.65 * Foot, Symbol = "mH2O" } },
			{ "inchesOfWater60DegreesFahrenheit", new Factor { Scale = 248.84 * Foot, Symbol = "inH2O" } },
			{ "inchesOfMercury32DegreesFahrenheit", new Factor { Scale = 3386.38 * Foot, Symbol = "inHg" } },
			{ "feetOfWater39_2DegreesFahrenheit", new Factor { Scale = 2988.98 * Foot, Symbol = "ftH2O" } },
			{ "cubicMetersPerSecond", new Factor { Scale = 1.0 / (Foot * Foot * Foot), Symbol = "m³/s" } },
			{ "cubicMetersPerHour", new Factor { Scale = 1.0 / (3600.0 * Foot * Foot * Foot), Symbol = "m³/h" } },
			{ "cubicFeetPerMinute", new Factor { Scale = 1.0 / 60.0, Symbol = "CFM" } },
			{ "cubicFeetPerHour", new Factor { Scale = 1.0 / 3600.0, Symbol = "CFH" } },
			{ "litersPerMinute", new Factor { Scale = 0.001 / (60.0 * Foot * Foot * Foot), Symbol = "L/min" } },
			{ "usGallonsPerMinute", new Factor { Scale = 0.003785411784 / (60.0 * Foot * Foot * Foot), Symbol = "GPM" } },
			{ "usGallonsPerHour", new Factor { Scale = 0.003785411784 / (3600.0 * Foot * Foot * Foot), Symbol = "GPH" } },
			{ "fahrenheit", new Factor { Scale = 5.0 / 9.0, Offset = 459.67, Symbol = "°F" } },
			{ "rankine", new Factor { Scale = 5.0 / 9.0, Symbol = "°R" } },
		};

		/// <summary>
		/// Display units here are fixed per spec, and any spec not listed falls back to General; in
		/// Revit, the display unit of a spec comes from the document's unit settings.
		/// </summary>
		private static readonly Dictionary<string, ForgeTypeId> s_display = new Dictionary<string, ForgeTypeId>
		{
			{ SpecTypeId.Length.TypeId, UnitTypeId.Millimeters },
			{ SpecTypeId.DuctSize.TypeId, UnitTypeId.Millimeters },
			{ SpecTypeId.PipeSize.TypeId, UnitTypeId.Millimeters },
			{ SpecTypeId.AirFlow.TypeId, UnitTypeId.LitersPerSecond },
			{ SpecTypeId.HvacPressure.TypeId, UnitTypeId.Pascals },
			{ SpecTypeId.Angle.TypeId, UnitTypeId.Degrees },
			{ SpecTypeId.Area.TypeId, UnitTypeId.SquareMeters },
			{ SpecTypeId.Volume.TypeId, UnitTypeId.CubicMeters },
			{ SpecTypeId.Mass.TypeId, UnitTypeId.Kilograms },
			{ SpecTypeId.Flow.TypeId, UnitTypeId.LitersPerSecond },
			{ SpecTypeId.PipingPressure.TypeId, UnitTypeId.Kilopascals },
			{ SpecTypeId.HvacPower.TypeId, UnitTypeId.Watts },
			{ SpecTypeId.PipingTemperature.TypeId, UnitTypeId.Celsius },
			{ SpecTypeId.PipingDensity.TypeId, UnitTypeId.KilogramsPerCubicMeter },
		};

		/// <summary>camelCase as UPPER_SNAKE_CASE; "spec.float64" (a spec of the autodesk.spec space) as FLOAT64.</summary>
		internal static string Snake(string camel)
		{
			camel = camel.Substring(camel.LastIndexOf('.') + 1);
			return string.Concat(camel.Select(c => char.IsUpper(c) ? "_" + c : char.ToUpperInvariant(c).ToString()));
		}

		private static string Name(ForgeTypeId unit)
		{
			string id = unit.TypeId;
			int colon = id.IndexOf(':'), dash = id.LastIndexOf('-');
			return colon < 0 || dash < colon ? id : id.Substring(colon + 1, dash - colon - 1);
		}

		internal static Factor FactorOf(ForgeTypeId unit)
		{
			Factor f;
			// A unit without an entry in s_units throws this ArgumentException here, even a unit
			// that Revit itself defines and converts, so a new unit needs a table entry before any
			// conversion or formatting uses it.
			if (unit == null || !s_units.TryGetValue(Name(unit), out f))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The unit " + unit + " is not a valid unit.");
			return f;
		}

		internal static ForgeTypeId DisplayUnitOf(ForgeTypeId spec)
		{
			ForgeTypeId unit;
			return spec != null && s_display.TryGetValue(spec.TypeId, out unit) ? unit : UnitTypeId.General;
		}

		internal static string Format(ForgeTypeId spec, double internalValue)
		{
			ForgeTypeId unit = DisplayUnitOf(spec);
			string symbol = FactorOf(unit).Symbol;
			string text = Math.Round(UnitUtils.ConvertFromInternalUnits(internalValue, unit), 3).ToString(CultureInfo.InvariantCulture);
			return symbol.Length == 0 ? text : text + " " + symbol;
		}
	}
}
