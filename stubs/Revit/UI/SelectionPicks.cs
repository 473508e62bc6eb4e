// Stand-in for Revit's API (picking elements and the current selection): not Revit. An element pick takes the next
// answer of the host's command line (an element id); an element the pick's filter refuses can't be picked, as in Revit,
// so that answer is passed over and the next one is taken. None left: the user has pressed Esc.
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
	public enum ObjectType
	{
		Nothing,
		Element,
		PointOnElement,
		Edge,
		Face,
		LinkedElement,
		Subelement
	}

	public interface ISelectionFilter
	{
		bool AllowElement(Element elem);
		bool AllowReference(Reference reference, XYZ position);
	}

	public partial class Selection
	{
		public Reference PickObject(ObjectType objectType, string statusPrompt)
		{
			return PickObject(objectType, null, statusPrompt);
		}

		public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
		{
			while (true)
			{
				Element element = m_document.GetElement(new ElementId(long.Parse(m_document.Application.NextPick(statusPrompt), CultureInfo.InvariantCulture)));
				if (element != null && (selectionFilter == null || selectionFilter.AllowElement(element)))
					return new Reference(element);
			}
		}

		public ICollection<ElementId> GetElementIds() { return new List<ElementId>(m_document.m_selectedIds); }

		public void SetElementIds(ICollection<ElementId> elementIds)
		{
			m_document.m_selectedIds.Clear();
			m_document.m_selectedIds.AddRange(elementIds);
		}
	}
}

namespace Autodesk.Revit.DB
{
	public partial class Document
	{
		/// <summary>The elements the user has selected (not saved with the document).</summary>
		[System.NonSerialized]
		internal readonly List<ElementId> m_selectedIds = new List<ElementId>();
	}
}
