// Part 002's ribbon: the ShowConnectTab command (on the stand-in ribbon control, Autodesk.Windows).
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using BelviLix.Plugins.Revit.Ribbon;
using Xunit;

public class RibbonTests
{
	[Fact]
	public void ShowConnectTabLeavesTheConnectTabTheOnlyActiveOne()
	{
		Application app = new Application();
		RibbonTabCollection tabs = ComponentManager.Ribbon.Tabs;
		// ComponentManager.Ribbon is static and shared across tests, so the Connect tab is created
		// only when it is missing.
		if (!tabs.Any(t => t.Title == "BelviLix Connect"))
			new UIControlledApplication(app).CreateRibbonTab("BelviLix Connect");
		// Making the first tab active beforehand lets the final check prove that the command moved
		// activation, leaving exactly one tab active.
		tabs[0].IsActive = true;

		string message = "";
		Result result = new ShowConnectTab().Execute(new ExternalCommandData(new UIApplication(app)), ref message, new ElementSet());

		Assert.Equal(Result.Succeeded, result);
		Assert.Equal(new[] { "BelviLix Connect" }, tabs.Where(t => t.IsActive).Select(t => t.Title));
	}
}
