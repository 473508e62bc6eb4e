using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Parameter
{
	/// <summary>
	/// Identifies a parameter in one of three ways: a built-in parameter, a shared parameter GUID or a
	/// parameter name. Built from any of the three by implicit conversion.
	/// </summary>
	public class ParameterId
	{
		private readonly BuiltInParameter m_builtIn = BuiltInParameter.INVALID;
		private readonly Guid m_guid = Guid.Empty;
		private readonly string m_name;

		public ParameterId(BuiltInParameter builtIn) { m_builtIn = builtIn; }
		public ParameterId(Guid guid) { m_guid = guid; }
		public ParameterId(string name) { m_name = name; }

		public bool IsBuiltIn { get { return m_builtIn != BuiltInParameter.INVALID; } }
		public bool IsGuid { get { return m_guid != Guid.Empty; } }
		public bool IsName { get { return !string.IsNullOrEmpty(m_name); } }

		public BuiltInParameter BuiltIn { get { return m_builtIn; } }
		public Guid Guid { get { return m_guid; } }
		public string Name { get { return m_name; } }

		public static implicit operator ParameterId(BuiltInParameter builtIn) { return new ParameterId(builtIn); }
		public static implicit operator ParameterId(Guid guid) { return new ParameterId(guid); }
		public static implicit operator ParameterId(string name) { return name == null ? null : new ParameterId(name); }
	}

	/// <summary>
	/// A parameter value of any storage type: double (internal units), int, string or ElementId.
	/// </summary>
	public class ParameterValue
	{
		public ParameterValue(object value) { Value = value; }

		public object Value { get; private set; }
	}

	/// <summary>
	/// A parameter known by its identifier string (a number, a GUID or a name) and whether it is an
	/// instance or a type parameter.
	/// </summary>
	public interface IParameter
	{
		string IdentifierString { get; }
		bool IsInstance { get; }
	}
}
