// The device job of the example add-in (examples/CustomerPlugins) below the configurator's dialog — the plug-in UI
// stand-in takes the user's selection from BELVILIX_PLUGIN_UI_FILE — and the rules it rests on: the duct or bend data
// read (BelviLixMgr.GetDataFromDuctOrBend) and the pick filter that refuses other elements (DuctFilter).
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.Filters;
using CustomerPlugins.RevitApplication;
using Xunit;

[Collection("PluginUi")]
public class DeviceTests
{
	private const long DuctId = 104, BendId = 108;

	private static string Repo(string relative)
	{
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, relative)))
				return Path.Combine(d.FullName, relative);
		throw new FileNotFoundException(relative);
	}

	/// <summary>The sample project (a round duct run of 250 mm, 350 L/s, with an elbow) on its floor plan, with the user's picks.</summary>
	private static UIDocument DuctAndBend(params string[] picks)
	{
		Application app = new Application();
		Document project = app.OpenDocumentFile(Repo("samples/duct-and-bend.xml"));
		foreach (string pick in picks)
			app.m_picks.Enqueue(pick);
		return new UIDocument(project) { ActiveView = project.Elements<ViewPlan>().First() };
	}

	[Fact]
	public void ConfiguredDeviceIsInstalledOnThePickedDuctWithTheDuctsFlow()
	{
		UIDocument uiDoc = DuctAndBend(DuctId.ToString(), "8,0,8.858267717");
		Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", Repo("stubs/PluginUi/bin/Debug/PluginUi.exe"));
		Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", Repo("samples/products/SRR-device.xml"));
		try
		{
			string message = "";
			Result result = new InsertDevice().Execute(new ExternalCommandData(new UIApplication(uiDoc.Document.Application) { m_activeUIDocument = uiDoc }), ref message, new ElementSet());

			Assert.Equal(Result.Succeeded, result);
			FamilyInstance device = uiDoc.Document.Elements<FamilyInstance>().Single(i => i.Symbol.Family.Name == "SRR");
			Assert.Equal((long)BuiltInCategory.OST_DuctAccessory, device.Category.Id.Value);
			Assert.Equal(new XYZ(8, 0, 8.858267717).ToString(), ((LocationPoint)device.Location).Point.ToString());
			Assert.Equal(350, UnitUtils.ConvertFromInternalUnits(device.LookupParameter("ExP_SharedParam_220_v").AsDouble(), UnitTypeId.LitersPerSecond), 6);
			Assert.Equal("SRR-250-300x200", device.Symbol.LookupParameter("ProductCode").AsString());
		}
		finally
		{
			Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", null);
			Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", null);
		}
	}

	[Fact]
	public void CancelInTheConfiguratorLeavesTheProjectAsItWas()
	{
		UIDocument uiDoc = DuctAndBend(DuctId.ToString(), "8,0,8.858267717");
		int elements = uiDoc.Document.Elements<Element>().Count();
		Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", Repo("stubs/PluginUi/bin/Debug/PluginUi.exe"));
		Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", "cancel");
		try
		{
			string message = "";
			Result result = new InsertDevice().Execute(new ExternalCommandData(new UIApplication(uiDoc.Document.Application) { m_activeUIDocument = uiDoc }), ref message, new ElementSet());

			Assert.Equal(Result.Cancelled, result);
			Assert.Equal(elements, uiDoc.Document.Elements<Element>().Count());
		}
		finally
		{
			Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", null);
			Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", null);
		}
	}

	[Fact]
	public void DuctGivesItsDiameterAndFlowAndBendIsTheElementToReplace()
	{
		CustomerData customer = new CustomerData { ApplicationName = "Test" };
		UIDocument uiDoc = DuctAndBend(DuctId.ToString());
		PluginDevice onDuct = new PluginDevice();
		BelviLixMgr.GetDataFromDuctOrBend(uiDoc, "Select duct", onDuct, customer, false);
		Assert.Equal(250, onDuct.Properties.GetPropertyValue<double>("Diameter_mm"));
		Assert.Equal(350, onDuct.Properties.GetPropertyValue<double>("AirFlow_ls"));
		Assert.Null(onDuct.ReplaceableElement);

		uiDoc = DuctAndBend(BendId.ToString());
		PluginDevice onBend = new PluginDevice();
		BelviLixMgr.GetDataFromDuctOrBend(uiDoc, "Select bend", onBend, customer, false);
		// A round bend's size comes from its connector as a diameter; the bend is the element the device replaces.
		Assert.Equal(250, onBend.Properties.GetPropertyValue<double>("Diameter_mm"));
		Assert.Equal(350, onBend.Properties.GetPropertyValue<double>("AirFlow_ls"));
		Assert.Equal(BendId, ((Element)onBend.ReplaceableElement).Id.Value);

		uiDoc = DuctAndBend();
		PluginDevice escaped = new PluginDevice();
		BelviLixMgr.GetDataFromDuctOrBend(uiDoc, "Esc", escaped, customer, false);
		Assert.Equal(0, escaped.Properties.GetPropertyValue<double>("AirFlow_ls"));
		Assert.Null(escaped.ReplaceableElement);
	}

	[Fact]
	public void DuctFilterTakesDuctsAndElbowsOnly()
	{
		Document project = DuctAndBend().Document;
		DuctFilter filter = new DuctFilter();
		Assert.True(filter.AllowElement(project.GetElement(new ElementId(DuctId))));
		Assert.True(filter.AllowElement(project.GetElement(new ElementId(BendId))));
		Assert.False(filter.AllowElement(project.Elements<Level>().First()));
		Assert.False(filter.AllowElement(project.Elements<ViewPlan>().First()));
		// The bend filter, called through the selection's filter interface as a pick calls it, takes the elbow only.
		Autodesk.Revit.UI.Selection.ISelectionFilter bendFilter = new BendDuctFilter();
		Assert.False(bendFilter.AllowElement(project.GetElement(new ElementId(DuctId))));
		Assert.True(bendFilter.AllowElement(project.GetElement(new ElementId(BendId))));

		// A pick of a refused element is passed over: the duct picked after the level is the one taken.
		UIDocument uiDoc = DuctAndBend("100", DuctId.ToString());
		PluginDevice device = new PluginDevice();
		BelviLixMgr.GetDataFromDuctOrBend(uiDoc, "Select duct", device, new CustomerData(), false);
		Assert.Equal(250, device.Properties.GetPropertyValue<double>("Diameter_mm"));
	}
}
