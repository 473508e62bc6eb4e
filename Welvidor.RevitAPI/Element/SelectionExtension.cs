/*
 * Empties the selection by setting an empty id list, or adds one element by reading the selected
 * ids, appending its id and writing the list back.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI.Selection;

namespace Welvidor.RevitAPI.Element
{
	/// <summary>
	/// Changes the user's current selection one element at a time.
	/// </summary>
	public static class SelectionExtension
	{
		public static void ClearSelection(Selection selection)
		{
			selection.SetElementIds(new List<Autodesk.Revit.DB.ElementId>());
		}

		public static void AddToSelection(Selection selection, Autodesk.Revit.DB.Element element)
		{
			ICollection<Autodesk.Revit.DB.ElementId> ids = selection.GetElementIds();
			// An already selected element is skipped, so no id is listed twice and the selection
			// is not rewritten.
			if (!ids.Contains(element.Id))
			{
				ids.Add(element.Id);
				selection.SetElementIds(ids);
			}
		}
	}
}
