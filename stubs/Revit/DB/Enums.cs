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
		OST_Assemblies = -2000267,
		OST_AssemblyTags = -2000268,
		OST_Sprinklers = -2008099,
		OST_GenericAnnotation = -2000150,
		OST_DetailComponents = -2002000,
		OST_Lines = -2000051,
		OST_CLines = -2000083,
		OST_Sheets = -2003100,
		OST_ProjectInformation = -2003101,
		OST_MEPSpaces = -2003600,
		OST_AnnotationSymbols = -2009001,
		OST_DuctAccessory = -2008016,
		OST_PipeAccessory = -2008055,
		OST_PlumbingFixtures = -2001160,
		OST_LightingFixtures = -2001120,
		OST_ElectricalFixtures = -2001060,
		OST_ElectricalEquipment = -2001040,
		OST_TextNotes = -2000300,
		OST_SketchLines = -2000045,
		// The code casts -2000190 for the category of filled regions.
		OST_FilledRegion = -2000190,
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
		// The code casts -1012833 and -1012808 to set a family work-plane based and not always vertical, and
		// -1006205 and -1001808 for the visibility and the visibility settings of family elements.
		FAMILY_WORK_PLANE_BASED = -1012833,
		FAMILY_ALWAYS_VERTICAL = -1012808,
		IS_VISIBLE_PARAM = -1006205,
		GEOM_VISIBILITY_PARAM = -1001808,
		FAMILY_SHARED = -1290201,
		FAMILY_KEEP_TEXT_READABLE = -1290202,
		ALL_MODEL_IS_INSTANCE = -1290203,
		ELEMENT_IS_PINNED = -1290204,
		ELEM_CATEGORY_PARAM_MT = -1290205,
		ELEM_IS_INSTANCE_TEXT_VISIBLE_PARAM = -1290206,
		SYMBOL_ASM_PRODUCT_DESC_PARAM = -1290207,
		CURVE_ELEM_LENGTH = -1290208,
		EXTRUSION_START_PARAM = -1290209,
		EXTRUSION_END_PARAM = -1290210,
		BLEND_START_PARAM = -1290211,
		BLEND_END_PARAM = -1290212,
		VIEW_FIXED_SKETCH_PLANE = -1290213,
		TEXT_TEXT = -1290220,
		TEXT_FONT = -1290221,
		TEXT_SIZE = -1290222,
		TEXT_WIDTH_SCALE = -1290223,
		TEXT_BACKGROUND = -1290224,
		TEXT_ALIGN_HORZ = -1290225,
		TEXT_ALIGN_VERT = -1290226,
		// The code casts -1007005 and -1006503 for a label's border and note lines.
		TEXT_SHOW_BORDER = -1007005,
		TEXT_SHOW_NOTE_LINES = -1006503,
		LEADER_OFFSET_SHEET = -1290229,
		CONNECTOR_SYMBOL_TYPE = -1290230,
		RBS_ELEC_APPARENT_LOAD = -1290240,
		RBS_ELEC_NUMBER_OF_POLES = -1290241,
		RBS_ELEC_POWER_FACTOR = -1290242,
		RBS_ELEC_VOLTAGE = -1290243,
		RBS_ELEC_LOAD_CLASSIFICATION = -1290244,
		MATERIAL_ID_PARAM = -1290300,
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
			{ BuiltInCategory.OST_Assemblies, "Assemblies" },
			{ BuiltInCategory.OST_AssemblyTags, "Assembly Tags" },
			{ BuiltInCategory.OST_Sprinklers, "Sprinklers" },
			{ BuiltInCategory.OST_GenericAnnotation, "Generic Annotations" },
			{ BuiltInCategory.OST_DetailComponents, "Detail Items" },
			{ BuiltInCategory.OST_Lines, "Lines" },
			{ BuiltInCategory.OST_CLines, "Reference Planes" },
			{ BuiltInCategory.OST_Sheets, "Sheets" },
			{ BuiltInCategory.OST_ProjectInformation, "Project Information" },
			{ BuiltInCategory.OST_MEPSpaces, "Spaces" },
			{ BuiltInCategory.OST_AnnotationSymbols, "Annotation Symbols" },
			{ BuiltInCategory.OST_DuctAccessory, "Duct Accessories" },
			{ BuiltInCategory.OST_PipeAccessory, "Pipe Accessories" },
			{ BuiltInCategory.OST_PlumbingFixtures, "Plumbing Fixtures" },
			{ BuiltInCategory.OST_LightingFixtures, "Lighting Fixtures" },
			{ BuiltInCategory.OST_ElectricalFixtures, "Electrical Fixtures" },
			{ BuiltInCategory.OST_ElectricalEquipment, "Electrical Equipment" },
			{ BuiltInCategory.OST_TextNotes, "Text Notes" },
			{ BuiltInCategory.OST_SketchLines, "<Sketch>" },
			{ BuiltInCategory.OST_FilledRegion, "Filled region" },
		};
	}
}
