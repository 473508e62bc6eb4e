// Stand-in for Revit's API (parameters and their definitions): not Revit, a plain in-memory model.
// Values are kept in Revit's internal units (feet, cubic feet per second, ...), as Revit does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
	/// <summary>
	/// Keeps each parameter's definition and one value slot per storage type. The getters return
	/// the slot of the parameter's own storage type, or a neutral value otherwise. Set checks that
	/// the document is modifiable, that the parameter is writable and that the type matches.
	/// SetInternal writes without these checks, as for values the model computes itself.
	/// </summary>
	public enum StorageType
	{
		None = 0,
		Integer = 1,
		Double = 2,
		String = 3,
		ElementId = 4,
	}

	public abstract class Definition
	{
		internal string m_name;
		internal ForgeTypeId m_spec = new ForgeTypeId("");
		internal ForgeTypeId m_group = new ForgeTypeId("");

		public string Name { get { return m_name; } }
		public ForgeTypeId GetDataType() { return m_spec; }
		public ForgeTypeId GetGroupTypeId() { return m_group; }

		internal abstract bool Matches(Definition other);
	}

	public class InternalDefinition : Definition
	{
		internal BuiltInParameter m_builtIn = BuiltInParameter.INVALID;
		internal bool m_variesAcrossGroups;

		internal InternalDefinition(string name, BuiltInParameter builtIn, ForgeTypeId spec)
		{
			m_name = name;
			m_builtIn = builtIn;
			m_spec = spec;
		}

		public BuiltInParameter BuiltInParameter { get { return m_builtIn; } }
		public bool VariesAcrossGroups { get { return m_variesAcrossGroups; } }

		public void SetAllowVaryBetweenGroups(Document document, bool allowVaryBetweenGroups)
		{
			document.CheckModifiable();
			m_variesAcrossGroups = allowVaryBetweenGroups;
		}

		internal override bool Matches(Definition other)
		{
			InternalDefinition i = other as InternalDefinition;
			return i != null && (ReferenceEquals(i, this) || i.m_builtIn != BuiltInParameter.INVALID && i.m_builtIn == m_builtIn || i.m_builtIn == BuiltInParameter.INVALID && i.m_name == m_name);
		}
	}

	public class ExternalDefinition : Definition
	{
		internal Guid m_guid;
		internal bool m_visible = true;
		internal string m_description = "";
		internal string m_groupName = "";

		internal ExternalDefinition(string name, Guid guid, ForgeTypeId spec)
		{
			m_name = name;
			m_guid = guid;
			m_spec = spec;
		}

		public Guid GUID { get { return m_guid; } }
		public bool Visible { get { return m_visible; } }
		public string Description { get { return m_description; } }

		internal override bool Matches(Definition other)
		{
			ExternalDefinition e = other as ExternalDefinition;
			return e != null && e.m_guid == m_guid;
		}
	}

	public partial class Parameter
	{
		internal Definition m_definition;
		internal StorageType m_storageType;
		internal bool m_readOnly;
		internal BuiltInParameter m_builtIn = BuiltInParameter.INVALID;
		internal Guid m_guid = Guid.Empty;
		internal long m_id;
		internal bool m_hasValue;
		internal double m_double;
		internal int m_integer;
		internal string m_string;
		internal long m_elementId = -1;
		[NonSerialized] internal Element m_element;

		internal Parameter(Definition definition, StorageType storageType, bool readOnly)
		{
			m_definition = definition;
			m_storageType = storageType;
			m_readOnly = readOnly;
			InternalDefinition i = definition as InternalDefinition;
			ExternalDefinition x = definition as ExternalDefinition;
			m_builtIn = i != null ? i.m_builtIn : BuiltInParameter.INVALID;
			m_guid = x != null ? x.m_guid : Guid.Empty;
			// Only a built-in parameter gets an id here, its enum value; every other parameter
			// gets 0, unlike Revit, where a shared or project parameter's Id is that of its
			// ParameterElement.
			m_id = m_builtIn != BuiltInParameter.INVALID ? (long)m_builtIn : 0;
		}

		public Definition Definition { get { return m_definition; } }
		public StorageType StorageType { get { return m_storageType; } }
		public bool IsReadOnly { get { return m_readOnly; } }
		public bool IsShared { get { return m_guid != Guid.Empty; } }
		public bool HasValue { get { return m_hasValue; } }
		public Element Element { get { return m_element; } }
		public ElementId Id { get { return new ElementId(m_id); } }

		public Guid GUID
		{
			get
			{
				if (!IsShared) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is not a shared parameter.");
				return m_guid;
			}
		}

		public ForgeTypeId GetUnitTypeId()
		{
			return Units.DisplayUnitOf(m_definition.m_spec);
		}

		public double AsDouble() { return m_storageType == StorageType.Double ? m_double : 0.0; }
		public int AsInteger() { return m_storageType == StorageType.Integer ? m_integer : 0; }
		public string AsString() { return m_storageType == StorageType.String ? m_string : null; }
		public ElementId AsElementId() { return new ElementId(m_storageType == StorageType.ElementId ? m_elementId : -1); }

		/// <summary>The value as the user sees it: doubles in the display unit of their kind, ids as element names.</summary>
		public string AsValueString()
		{
			switch (m_storageType)
			{
				case StorageType.Double:
					return Units.Format(m_definition.m_spec, m_double);
				case StorageType.Integer:
					return m_definition.m_spec == SpecTypeId.Boolean.YesNo ? (m_integer != 0 ? "Yes" : "No") : m_integer.ToString(CultureInfo.InvariantCulture);
				case StorageType.ElementId:
					Element e = m_element?.Document?.GetElement(new ElementId(m_elementId));
					return e == null ? "<None>" : e.Name;
				default:
					return m_string;
			}
		}

		private bool BeginSet(StorageType storageType)
		{
			m_element?.Document?.CheckModifiable();
			if (m_readOnly)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
			return storageType == m_storageType;
		}

		public bool Set(double value)
		{
			if (!BeginSet(StorageType.Double)) return false;
			m_double = value;
			return m_hasValue = true;
		}

		public bool Set(int value)
		{
			if (!BeginSet(StorageType.Integer)) return false;
			m_integer = value;
			return m_hasValue = true;
		}

		public bool Set(string value)
		{
			if (!BeginSet(StorageType.String)) return false;
			m_string = value;
			return m_hasValue = true;
		}

		public bool Set(ElementId value)
		{
			if (!BeginSet(StorageType.ElementId)) return false;
			m_elementId = value.Value;
			return m_hasValue = true;
		}

		/// <summary>Sets the value without the checks a user change gets (values that Revit computes itself).</summary>
		internal void SetInternal(object value)
		{
			switch (value)
			{
				case double d: m_double = d; break;
				case int i: m_integer = i; break;
				case string s: m_string = s; break;
				case ElementId id: m_elementId = id.Value; break;
			}
			m_hasValue = value != null;
		}
	}

	public class ParameterSet : IEnumerable<Parameter>
	{
		private readonly List<Parameter> m_items = new List<Parameter>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public bool Insert(Parameter item) { m_items.Add(item); return true; }
		public IEnumerator<Parameter> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
