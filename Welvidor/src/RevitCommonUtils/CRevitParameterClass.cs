/*
 * Holds parameter data as plain objects: a single typed value, a description of a family
 * parameter, and an element parameter that ties a name to a value or to a family parameter.
 * CRevParamValue carries one of four kinds of value, and the is_ flag that is true tells which
 * one. CRevFamilyParam records whether a parameter is built-in, loaded from a definition through
 * CParamDefs, or given by name, type and group. CRevElementParam pairs either a BuiltInParameter
 * or a string name with a CRevParamValue or a CRevFamilyParam. Apart from formula, every field is
 * set only in constructors, so an object does not change once it is built.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
	/// <summary>
	/// Each constructor sets exactly one value field and its flag. The other three flags stay false
	/// and their fields keep their defaults (0, 0.0, null), so callers must test the flags before
	/// reading a value.
	/// </summary>
	public class CRevParamValue
	{
		private int m_valueInt;

		private double m_valueDouble;

		private string m_valueString;

		private ElementId m_valueElementId;

		private bool m_is_int;

		private bool m_is_double;

		private bool m_is_String;

		private bool m_is_ElementId;

		public int valueInt => m_valueInt;

		public double valueDouble => m_valueDouble;

		public string valueString => m_valueString;

		public ElementId valueElementId => m_valueElementId;

		public bool is_int
		{
			// The U1 marshalling makes this bool cross to native code as one byte, and the other
			// flags here do the same.
			[return: MarshalAs(UnmanagedType.U1)]
			get => m_is_int;
		}

		public bool is_double
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get => m_is_double;
		}

		public bool is_String
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get => m_is_String;
		}

		public bool is_ElementId
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get => m_is_ElementId;
		}

		public CRevParamValue(ElementId value)
		{
			m_valueElementId = value;
			m_is_ElementId = true;
		}

		public CRevParamValue(string value)
		{
			// A null string still gives is_String true, so the flag says which constructor ran,
			// not that a value is present.
			m_valueString = value;
			m_is_String = true;
		}

		public CRevParamValue(int value)
		{
			m_valueInt = value;
			m_is_int = true;
		}

		public CRevParamValue(double value)
		{
			m_valueDouble = value;
			m_is_double = true;
		}
	}
	public class CRevFamilyParam
	{
		private string m_name;

		private BuiltInParameter m_builtInParameter;

		private ForgeTypeId m_type;

		private ForgeTypeId m_group;

		private bool m_isShared;

		private bool m_isBuiltIn;

		private bool m_isInstant;

		private string m_formula;

		private Guid m_guid;

		public string name => m_name;

		public ForgeTypeId type => m_type;

		public ForgeTypeId group => m_group;

		public bool isShared
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get => m_isShared;
		}

		public bool isBuiltIn
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get => m_isBuiltIn;
		}

		public bool isInstant
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get => m_isInstant;
		}

		public Guid guid => m_guid;

		public string formula
		{
			get
			{
				return m_formula;
			}
			set
			{
				m_formula = value;
			}
		}

		public CRevFamilyParam(BuiltInParameter builtInParam)
		{
			// A built-in parameter has no name, type, group or GUID here, so only builtInParameter
			// identifies it.
			m_name = "";
			m_builtInParameter = builtInParam;
			m_isBuiltIn = true;
			m_type = ForgeTypeIds.INVALID_VALUE;
			m_group = ForgeTypeIds.INVALID_VALUE;
			m_isShared = false;
			m_isInstant = false;
			m_formula = "";
			m_guid = Guid.Empty;
		}

		public CRevFamilyParam(Document doc, CParamId paramId)
		{
			CParamDef cParamDef = null;
			// The definition comes from CParamDefs for the document's application. Its name, type
			// and group are copied, and the definition object is not kept.
			cParamDef = CParamDefs.instance(doc.Application).definition(paramId);
			m_name = cParamDef.name;
			m_builtInParameter = BuiltInParameter.INVALID;
			m_type = cParamDef.parameterType;
			m_group = cParamDef.group;
			m_isShared = false;
			m_isInstant = false;
			m_isBuiltIn = false;
			m_formula = "";
			m_guid = Guid.Empty;
		}

		public CRevFamilyParam(Document doc, CSharedParamId paramId)
		{
			CSharedParamDef cSharedParamDef = null;
			// This is the same lookup as the CParamId overload but for a shared definition, so the
			// GUID is copied too and isShared is true.
			cSharedParamDef = CParamDefs.instance(doc.Application).definition(paramId);
			m_name = cSharedParamDef.name;
			m_builtInParameter = BuiltInParameter.INVALID;
			m_type = cSharedParamDef.parameterType;
			m_group = cSharedParamDef.group;
			m_isShared = true;
			m_isInstant = false;
			m_isBuiltIn = false;
			m_formula = "";
			Guid guid = cSharedParamDef.guid;
			m_guid = guid;
			GC.KeepAlive((object)this);
		}

		public CRevFamilyParam(string paramName)
		{
			m_name = paramName;
			m_builtInParameter = BuiltInParameter.INVALID;
			m_type = ForgeTypeIds.INVALID_VALUE;
			m_group = ForgeTypeIds.INVALID_VALUE;
			// A parameter given only by name is flagged shared, while its type and group stay
			// INVALID_VALUE and its GUID stays empty. Code that checks isShared alone cannot tell
			// it from one built from a CSharedParamId.
			m_isShared = true;
			m_isInstant = false;
			m_isBuiltIn = false;
			m_formula = "";
			m_guid = Guid.Empty;
		}

		/// <summary>
		/// This is the only constructor that sets a formula; the formula property can also change
		/// it later.
		/// </summary>
		public CRevFamilyParam(string paramName, ForgeTypeId paramType, ForgeTypeId paramGroup, [MarshalAs(UnmanagedType.U1)] bool isInstant, string formula)
		{
			m_name = paramName;
			m_builtInParameter = BuiltInParameter.INVALID;
			m_type = paramType;
			m_group = paramGroup;
			m_isShared = false;
			m_isInstant = isInstant;
			m_isBuiltIn = false;
			m_formula = formula;
			m_guid = Guid.Empty;
		}

		/// <summary>
		/// It matches the overload above, except that the formula stays an empty string.
		/// </summary>
		public CRevFamilyParam(string paramName, ForgeTypeId paramType, ForgeTypeId paramGroup, [MarshalAs(UnmanagedType.U1)] bool isInstant)
		{
			m_name = paramName;
			m_builtInParameter = BuiltInParameter.INVALID;
			m_type = paramType;
			m_group = paramGroup;
			m_isShared = false;
			m_isInstant = isInstant;
			m_isBuiltIn = false;
			m_formula = "";
			m_guid = Guid.Empty;
		}

		public BuiltInParameter builtInParameter
		{
			get { return m_builtInParameter; }
		}
	}
	public class CRevElementParam
	{
		private BuiltInParameter m_builtInParamName;

		private string m_name;

		private CRevParamValue m_value;

		private CRevFamilyParam m_associatedFamilyParam;

		public string name => m_name;

		public CRevParamValue value => m_value;

		public CRevFamilyParam associatedFamilyParam => m_associatedFamilyParam;

		/// <summary>
		/// Constructors that take a BuiltInParameter leave name null. Those that take a string
		/// leave builtInParamName at the enum's default value rather than BuiltInParameter.INVALID.
		/// </summary>
		public CRevElementParam(BuiltInParameter builtInParamName, CRevParamValue value)
		{
			m_builtInParamName = builtInParamName;
			m_value = value;
			m_associatedFamilyParam = null;
		}

		public CRevElementParam(string paramName, CRevParamValue value)
		{
			m_name = paramName;
			m_value = value;
			m_associatedFamilyParam = null;
		}

		public CRevElementParam(BuiltInParameter builtInParamName, CRevFamilyParam associatedFamilyP, CRevParamValue value)
		{
			m_builtInParamName = builtInParamName;
			m_associatedFamilyParam = associatedFamilyP;
			m_value = value;
		}

		/// <summary>
		/// When only a family parameter is given, value stays null, so callers must null-check
		/// value.
		/// </summary>
		public CRevElementParam(BuiltInParameter builtInParamName, CRevFamilyParam associatedFamilyP)
		{
			m_builtInParamName = builtInParamName;
			m_associatedFamilyParam = associatedFamilyP;
			m_value = null;
		}

		public CRevElementParam(string paramName, CRevFamilyParam associatedFamilyParam)
		{
			m_name = paramName;
			m_associatedFamilyParam = associatedFamilyParam;
			m_value = null;
		}

		public BuiltInParameter builtInParamName
		{
			get { return m_builtInParamName; }
		}
	}
}
