// Stand-in for Revit's API (element filters, collector filtering, element iterators, dependent elements): not
// Revit, plain predicates over the elements a document holds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public abstract class ElementFilter
	{
		internal abstract bool Passes(Element element);
	}

	public class ElementClassFilter : ElementFilter
	{
		private readonly Type m_type;

		/// <summary>
		/// Any type is taken here and matched by inheritance. Revit's class filter throws for some
		/// Element subclasses it does not support, such as rooms, which need other filters.
		/// </summary>
		public ElementClassFilter(Type type) { m_type = type; }

		internal override bool Passes(Element element) { return m_type.IsInstanceOfType(element); }
	}

	public class ElementCategoryFilter : ElementFilter
	{
		private readonly long m_categoryId;

		public ElementCategoryFilter(BuiltInCategory category) { m_categoryId = (long)category; }
		public ElementCategoryFilter(ElementId categoryId) { m_categoryId = categoryId.Value; }

		internal override bool Passes(Element element) { return element.m_categoryId == m_categoryId; }
	}

	public class LogicalOrFilter : ElementFilter
	{
		private readonly ElementFilter[] m_filters;

		public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) { m_filters = new[] { filter1, filter2 }; }
		public LogicalOrFilter(IList<ElementFilter> filters) { m_filters = filters.ToArray(); }

		internal override bool Passes(Element element) { return m_filters.Any(f => f.Passes(element)); }
	}

	public partial class FilteredElementCollector
	{
		public FilteredElementCollector OfCategory(BuiltInCategory category)
		{
			return WherePasses(new ElementCategoryFilter(category));
		}

		public FilteredElementCollector WherePasses(ElementFilter filter)
		{
			m_elements = m_elements.Where(filter.Passes).ToList();
			return this;
		}

		public IList<Element> ToElements() { return m_elements.ToList(); }
		public FilteredElementIterator GetElementIterator() { return new FilteredElementIterator(m_elements.ToList()); }
	}

	public class FilteredElementIterator : IEnumerator<Element>
	{
		private readonly List<Element> m_elements;
		private int m_index = -1;

		internal FilteredElementIterator(List<Element> elements) { m_elements = elements; }

		public Element Current { get { return m_elements[m_index]; } }
		object System.Collections.IEnumerator.Current { get { return Current; } }
		public bool MoveNext() { return ++m_index < m_elements.Count; }
		public void Reset() { m_index = -1; }
		public void Dispose() { }
	}

	public partial class Element
	{
		/// <summary>The ids of the elements that are deleted with this one and pass the filter.</summary>
		public IList<ElementId> GetDependentElements(ElementFilter filter)
		{
			return m_document.m_data.m_elements.Where(e => e != this && e.DependsOn(m_id) && (filter == null || filter.Passes(e))).Select(e => e.Id).ToList();
		}
	}
}
