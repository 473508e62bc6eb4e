// Stand-in for Revit's API (picking several elements): not Revit. The user picks elements until Finish: the element
// ids that come next among the host's answers are the picks (an element the filter refuses can't be picked and is
// passed over); a point answer or no answer left is Finish. Finish with nothing picked is Esc.
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
	public partial class Selection
	{
		public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
		{
			var references = new List<Reference>();
			System.Collections.Generic.Queue<string> picks = m_document.Application.m_picks;
			while (picks.Count > 0 && !picks.Peek().Contains(","))
			{
				Element element = m_document.GetElement(new ElementId(long.Parse(picks.Dequeue(), CultureInfo.InvariantCulture)));
				if (element != null && (selectionFilter == null || selectionFilter.AllowElement(element)))
					references.Add(new Reference(element));
			}
			if (references.Count == 0)
				throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation: " + statusPrompt);
			return references;
		}
	}
}
