using Autodesk.Revit.DB;
using System.Linq;

namespace Welvidor.RevitAPI.FamilyDocument
{
	/// <summary>
	/// Settings of the helpers that open family documents from a project.
	/// </summary>
	public static class FamilyDocumentLoader
	{
		/// <summary>
		/// Whether the family editor's ribbon tabs show while a family document is opened from the
		/// project; the family creators switch them off.
		/// </summary>
		public static bool IsFamilyEditorUIRibbonsVisibleAtProject { get; set; }
	}

	/// <summary>
	/// Facts about a family document.
	/// </summary>
	public static class FamilyDocumentData
	{
		/// <summary>
		/// The plan view of the family's reference level ("Ref. Level"), or its first plan view; false
		/// when it has none.
		/// </summary>
		public static bool getViewForRefLevel(Document familyDocument, ref View view)
		{
			ViewPlan[] plans = new FilteredElementCollector(familyDocument).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().ToArray();
			view = plans.FirstOrDefault(p => p.GenLevel != null && p.GenLevel.Name == "Ref. Level") ?? plans.FirstOrDefault();
			return view != null;
		}
	}
}
