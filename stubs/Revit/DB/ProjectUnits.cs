// Stand-in for Revit's API (the project's units, language and build of the application, the active view of a
// document): not Revit. A project shows each kind of value in the stand-in's display unit of that kind
// (millimetres, litres per second, kilopascals for piping, degrees Celsius, ...).
using System;

namespace Autodesk.Revit.ApplicationServices
{
	public enum LanguageType
	{
		Unknown = -1,
		English_USA = 0,
		German = 1,
		Spanish = 2,
		French = 3,
		Italian = 4,
		Dutch = 5,
		Chinese_Simplified = 6,
		Chinese_Traditional = 7,
		Japanese = 8,
		Korean = 9,
		Russian = 10,
		Czech = 11,
		Polish = 12,
		Hungarian = 13,
		Brazilian_Portuguese = 14,
		English_GB = 15,
	}

	public partial class Application
	{
		public LanguageType Language { get { return LanguageType.English_USA; } }
		public string VersionBuild { get { return "26.0.0.0"; } }
	}
}

namespace Autodesk.Revit.DB
{
	/// <summary>How values of a kind are shown: in a unit.</summary>
	public class FormatOptions
	{
		private readonly ForgeTypeId m_unitTypeId;

		internal FormatOptions(ForgeTypeId unitTypeId) { m_unitTypeId = unitTypeId; }

		public ForgeTypeId GetUnitTypeId() { return m_unitTypeId; }
	}

	/// <summary>The units of a project (Revit's Units class; its name here is the stand-in's own, the stand-in's unit
	/// table being Units).</summary>
	public class ProjectUnits
	{
		public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
		{
			return new FormatOptions(Units.DisplayUnitOf(specTypeId));
		}
	}

	public static class LabelUtils
	{
		/// <summary>The unit's name as the user sees it, e.g. "Liters per second".</summary>
		public static string GetLabelForUnit(ForgeTypeId unitTypeId)
		{
			string id = unitTypeId.TypeId;
			int colon = id.IndexOf(':');
			string name = id.Substring(colon + 1, id.LastIndexOf('-') - colon - 1);
			System.Text.StringBuilder label = new System.Text.StringBuilder();
			foreach (char c in name)
			{
				if (char.IsUpper(c) && label.Length > 0)
					label.Append(' ').Append(char.ToLowerInvariant(c));
				else
					label.Append(label.Length == 0 ? char.ToUpperInvariant(c) : c);
			}
			return label.ToString();
		}
	}

	public partial class Document
	{
		[NonSerialized] internal long m_activeViewId = -1;

		public ProjectUnits GetUnits() { return new ProjectUnits(); }

		public View ActiveView { get { return GetElement(new ElementId(m_activeViewId)) as View; } }
	}
}
