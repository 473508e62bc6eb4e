// Stand-in for Revit's API (Autodesk.Revit.DB.FilteredElementCollector): not Revit, a filter over the elements a
// document holds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class FilteredElementCollector : IEnumerable<Element>
	{
		private IEnumerable<Element> m_elements;

		public FilteredElementCollector(Document document) { m_elements = document.Elements<Element>().ToList(); }

		public FilteredElementCollector OfClass(Type type)
		{
			m_elements = m_elements.Where(type.IsInstanceOfType);
			return this;
		}

		/// <summary>The id of the first element that passes, InvalidElementId when none does.</summary>
		public ElementId FirstElementId()
		{
			Element first = m_elements.FirstOrDefault();
			return first == null ? ElementId.InvalidElementId : first.Id;
		}

		public IEnumerator<Element> GetEnumerator() { return m_elements.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
