// Stand-in for Revit's API (built-in categories and parameters): not Revit. Only the members the add-ins use;
// the numbers are Revit's where the code casts raw numbers, the stand-in's own otherwise.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public enum BuiltInCategory
	{
		INVALID = -1,
		OST_Levels = -2000240,
		OST_Views = -2000279,
		OST_GenericModel = -2000151,
		OST_MechanicalEquipment = -2001140,
		OST_DuctTerminal = -2008013,
		OST_DuctSystem = -2008015,
	}

	public enum BuiltInParameter
	{
		INVALID = -1,
		SYMBOL_NAME_PARAM = -1002002,
		ALL_MODEL_FAMILY_NAME = -1002003,
		ELEM_TYPE_PARAM = -1002052,
		ELEM_FAMILY_PARAM = -1002051,
		FAMILY_LEVEL_PARAM = -1001352,
		ALL_MODEL_DESCRIPTION = -1290001,
		ALL_MODEL_MODEL = -1290002,
		ALL_MODEL_MANUFACTURER = -1290003,
		ALL_MODEL_URL = -1290004,
		RBS_DUCT_FLOW_PARAM = -1290101,
		RBS_PRESSURE_DROP = -1290102,
		RBS_DUCT_FLOW_DIRECTION_PARAM = -1290103,
		RBS_DUCT_FLOW_CONFIGURATION_PARAM = -1290104,
		RBS_CONNECTOR_DESCRIPTION = -1290105,
	}

	/// <summary>The names Revit shows for the built-in categories the stand-in knows.</summary>
	internal static class CategoryNames
	{
		internal static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
		{
			{ BuiltInCategory.OST_Levels, "Levels" },
			{ BuiltInCategory.OST_Views, "Views" },
			{ BuiltInCategory.OST_GenericModel, "Generic Models" },
			{ BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment" },
			{ BuiltInCategory.OST_DuctTerminal, "Air Terminals" },
			{ BuiltInCategory.OST_DuctSystem, "Duct Systems" },
		};
	}
}
