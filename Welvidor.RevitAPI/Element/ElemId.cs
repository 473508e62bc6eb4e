using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Element
{
	/// <summary>
	/// Element id helpers that hide the id's integer width.
	/// </summary>
	public static class ElemId
	{
		public static ElementId Create(long value)
		{
			return new ElementId(value);
		}

		public static long GetValue(ElementId id)
		{
			return id.Value;
		}

		/// <summary>
		/// The id's value as invariant text.
		/// </summary>
		public static string ValueToStr(ElementId id)
		{
			return id.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public static bool IsNullOrInvalid(ElementId id)
		{
			return id == null || id == ElementId.InvalidElementId;
		}

		/// <summary>
		/// The built-in category a category id stands for (ids of built-in categories are their enum values).
		/// </summary>
		public static BuiltInCategory GetCategoryValue(this ElementId id)
		{
			return (BuiltInCategory)id.Value;
		}
	}

	public static class ElementExtension
	{
		/// <summary>
		/// True for placed elements, false for types (which hold the type parameters of instances).
		/// </summary>
		public static bool IsInstance(this Autodesk.Revit.DB.Element element)
		{
			return !(element is ElementType);
		}
	}
}
