// Stand-in for Revit's API (Autodesk.Revit.DB.ElementId): not Revit, a plain in-memory model for running the add-ins.
using System;

namespace Autodesk.Revit.DB
{
	public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1L);

		public ElementId(long id) { Value = id; }
		public ElementId(BuiltInCategory id) { Value = (long)id; }
		public ElementId(BuiltInParameter id) { Value = (long)id; }

		public long Value { get; private set; }

		public bool Equals(ElementId other) { return !ReferenceEquals(other, null) && other.Value == Value; }
		public override bool Equals(object obj) { return Equals(obj as ElementId); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public int CompareTo(ElementId other) { return Value.CompareTo(other.Value); }
		public override string ToString() { return Value.ToString(System.Globalization.CultureInfo.InvariantCulture); }

		public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
		public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
	}
}
