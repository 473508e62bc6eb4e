// Stand-in for Revit's ribbon control (AdWindows.dll, Autodesk.Windows): not Revit. One ribbon per process, as Revit
// has one window: Revit's own tabs, the first of them active as Revit opens, and after them each tab that an add-in
// creates through UIControlledApplication.CreateRibbonTab. A tab's IsActive is a plain flag that the code sets.
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
	public static class ComponentManager
	{
		public static RibbonControl Ribbon { get; } = new RibbonControl();
	}

	public class RibbonControl
	{
		internal RibbonControl()
		{
			foreach (string title in new[] { "Architecture", "Systems", "Insert", "Annotate", "Analyze", "View", "Manage", Autodesk.Revit.UI.UIControlledApplication.AddInsTabTitle })
				Tabs.Add(new RibbonTab { Title = title });
			Tabs[0].IsActive = true;
		}

		public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();
	}

	public class RibbonTabCollection : Collection<RibbonTab>
	{
	}

	public class RibbonTab
	{
		public string Title { get; set; }
		public bool IsActive { get; set; }
	}
}
