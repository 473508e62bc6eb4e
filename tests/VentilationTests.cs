// Ventilation and spaces (002 Ventilation/*, Spaces/*, the room outline's updater and idling handler) and the rules
// they rest on: the product XML on the families, room settings, the systems selection.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System.IO;
using BelviLix.Plugins.Models.CustomerData;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.Spaces;
using BelviLix.Plugins.Revit.Ventilation;
using BelviLix.Plugins.Services;
using Xunit;
using Utils = BelviLix.Plugins.Utils;

public partial class VentilationTests
{
	private static UIApplication OnPlan(Document project)
	{
		var uiDoc = new UIDocument(project) { ActiveView = project.Elements<ViewPlan>().First() };
		return new UIApplication(project.Application) { m_activeUIDocument = uiDoc };
	}

	/// <summary>
	/// Pairs a flat list of coordinates into points at z = 0: Points(0, 0, 10, 0) gives (0,0,0) and
	/// (10,0,0). An odd count makes xy[i + 1] run past the end and throw.
	/// </summary>
	private static List<XYZ> Points(params double[] xy)
	{
		var points = new List<XYZ>();
		for (int i = 0; i < xy.Length; i += 2)
			points.Add(new XYZ(xy[i], xy[i + 1], 0));
		return points;
	}

	/// <summary>
	/// The outline takes two steps after the command: the posted line tool draws it, and then the
	/// idling handler passes the collected lines to the callback.
	/// </summary>
	[Fact]
	public void DrawnOutlineReachesTheRoomJobThroughTheUpdaterAndTheIdlingHandler()
	{
		Document project = new Application().NewProject();
		UIApplication uiApp = OnPlan(project);
		List<Element> lines = null;
		RoomSelectionType? selectionType = null;
		double height = 0;

		// The callback records what the selection reports. The height of 2700 is passed in and is
		// expected back unchanged.
		RoomSelection.PolygonDraw(new ExternalCommandData(uiApp), (type, elements, roomHeight) => { selectionType = type; lines = elements; height = roomHeight; }, 2700);
		// What Revit does after the command: the posted line tool draws the outline, then Revit idles.
		uiApp.RunPostedCommand(Points(0, 0, 10, 0, 10, 8, 0, 8, 0, 0));
		// Revit idles once right after the posted tool runs, and nothing is delivered on that
		// idle.
		uiApp.RaiseIdling();
		Assert.Null(lines); // the first idle after the command is passed over
		// The second idle hands the collected lines to the callback.
		uiApp.RaiseIdling();

		Assert.Equal(RoomSelectionType.FromModelElements, selectionType);
		Assert.Equal(2700, height);
		// The five points close back on the first, so they give four segments, the sides of the 10
		// × 8 rectangle.
		Assert.Equal(4, lines.Count);
		Assert.All(lines, line => Assert.IsType<DetailLine>(line));
		// The handler and the updater are gone: more lines and idles reach nobody.
		Assert.False(UpdaterRegistry.IsUpdaterRegistered(new CustomUpdater(uiApp.ActiveAddInId).GetUpdaterId()));
		// Resetting the field lets the later null check show that the callback was not called
		// again.
		lines = null;
		// A new detail curve in a committed transaction would reach the callback or the updater's
		// collection if either were still attached.
		using (var transaction = new Transaction(project, "More lines"))
		{
			transaction.Start();
			project.Create.NewDetailCurve(uiApp.ActiveUIDocument.ActiveView, Line.CreateBound(XYZ.Zero, new XYZ(5, 5, 0)));
			transaction.Commit();
		}
		uiApp.RaiseIdling();
		Assert.Null(lines);
		Assert.Empty(new CustomUpdater(uiApp.ActiveAddInId).GetCollectedElements());
	}

	[Fact]
	public void SystemsSelectionListsEachKindAndStartsAtTheDefaults()
	{
		// Two supply-air systems, one exhaust system, and a hydronic heating supply and return. No
		// system here is typed as cooling.
		var systems = new List<BelviLixProjectSystem>
		{
			new BelviLixProjectSystem("S1", "Supply 1", MagiDefines.EWA_SystemType.SupplyAir, Utils.PipeSystemType.Undefined),
			new BelviLixProjectSystem("S2", "Supply 2", MagiDefines.EWA_SystemType.SupplyAir, Utils.PipeSystemType.Undefined),
			new BelviLixProjectSystem("E1", "Exhaust 1", MagiDefines.EWA_SystemType.Exhaust, Utils.PipeSystemType.Undefined),
			new BelviLixProjectSystem("H1", "Heating 1", MagiDefines.EWA_SystemType.Heating_Supply, Utils.PipeSystemType.HydronicWater),
			new BelviLixProjectSystem("R1", "Return 1", MagiDefines.EWA_SystemType.Heating_Return, Utils.PipeSystemType.HydronicWater),
		};
		// The Supply default names an existing ID. The Extract default matches no system, so the
		// extract choice falls back to E1.
		var defaults = new Dictionary<PluginSystemTypes, string> { { PluginSystemTypes.Supply, "S2" }, { PluginSystemTypes.Extract, "missing" } };

		var viewModel = new VentilationSystemsSelectionViewModel(defaults, systems);

		// Only supply-air systems are listed, in their input order.
		Assert.Equal(new[] { "S1", "S2" }, viewModel.VentilationSupplySystems.Select(s => s.ID));
		Assert.Equal("S2", viewModel.SelectedVentilationSupplySystem.ID);
		Assert.Equal("E1", viewModel.SelectedVentilationExtractSystem.ID);
		// The expected cooling supply choice is H1, the heating supply system, because no system
		// here is typed as cooling.
		Assert.Equal("H1", viewModel.SelectedCoolingSupplySystem.ID);
		Assert.Equal("R1", viewModel.SelectedHeatingReturnSystem.ID);
	}
}

public partial class VentilationTests
{
	[Fact]
	public void ConfiguredAirDeviceIsMadeAFamilyAndPlacedAtThePickedPoint()
	{
		Document project = new Application().OpenDocumentFile(Sample("project-with-spaces.xml"));
		Services(project, out VentilationRevitService ventilation);
		AirDevice device = Answer("spaces-answer.xml").AirDevices[0];
		device.SelectedVariantId = "DIF-160";
		// The queued text is consumed as the picked point when the device is inserted.
		project.Application.m_picks.Enqueue("10,5,9");

		// The call returns the type name of the placed family, which is the variant ID followed by
		// "-600".
		Assert.Equal("DIF-160-600", ventilation.InsertAirDevice(device, false, null, "system-supply-air-1", true));

		FamilyInstance placed = project.Elements<FamilyInstance>().Single(i => i.Symbol.Family.Name == "DIF");
		Assert.Equal("DIF-160-600", placed.Symbol.Name);
		Assert.True(new XYZ(10, 5, 9).IsAlmostEqualTo(((LocationPoint)placed.Location).Point));
		// The air flow is read back from the placed instance, with 80 as the expected value.
		Assert.Equal(80, placed.GetAirFlow(out _), 3);
		Assert.Equal("system-supply-air-1", placed.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single().MEPSystem.UniqueId);

		// Two instances placed at once: each keeps the variant's instance properties, not only the first.
		device.Variants.Find(v => v.ID == "DIF-160").AdditionalInstanceProperties = new List<KeyValueItem> { new KeyValueItem { Item = "Room", Value = "A-12" } };
		// Two queued picks make a single insert call place two instances.
		project.Application.m_picks.Enqueue("20,5,9");
		project.Application.m_picks.Enqueue("30,5,9");
		ventilation.InsertAirDevice(device, false, null, "system-supply-air-1");
		// The metadata key is derived from the type name that the first call returned.
		string key = RevitUtils.GetElementDataKeyForAdditionalInstanceParams("DIF-160-600");
		// Skip(1) passes over the instance from the first call, so the count of 2 covers only this
		// call's picks.
		FamilyInstance[] both = project.Elements<FamilyInstance>().Where(i => i.Symbol.Family.Name == "DIF").Skip(1).ToArray();
		Assert.Equal(2, both.Length);
		Assert.All(both, i => Assert.Contains("A-12", i.GetMetaData(key)));
	}
}

public partial class VentilationTests
{
	/// <summary>The application with the systems the WPF systems dialog would hand on (each tagged with its role).</summary>
	private class SystemsChosen : VentilationRevitApplication
	{
		public List<BelviLixProjectSystem> Chosen;
		/// <summary>
		/// The dialog is replaced with the prepared list, and the values handed to it are ignored.
		/// </summary>
		public override List<BelviLixProjectSystem> VentilationSystemsSelection(object[] values) => Chosen;
	}

	[Fact]
	public void ConfiguredFanCoilIsPlacedAtThePointWithItsPowersFlowsAndPipeSystems()
	{
		Document project = new Application().OpenDocumentFile(Sample("project-with-spaces.xml"));
		Services(project, out VentilationRevitService ventilation);
		using (var transaction = new Transaction(project, "Pipe systems"))
		{
			transaction.Start();
			FluidType water = project.AddElement(new FluidType { m_name = "Water" });
			// The supply and return temperatures set the temperature differences used in the flow
			// checks: 60 − 40 = 20 for heating and 12 − 7 = 5 for cooling.
			foreach (var (name, classification, celsius) in new[] { ("Heating supply 1", MEPSystemClassification.SupplyHydronic, 60.0), ("Heating return 1", MEPSystemClassification.ReturnHydronic, 40.0),
				("Cooling supply 1", MEPSystemClassification.SupplyHydronic, 7.0), ("Cooling return 1", MEPSystemClassification.ReturnHydronic, 12.0) })
			{
				// Fluid temperatures are stored in kelvin, so 60 °C becomes 333.15.
				PipingSystemType type = project.AddElement(new PipingSystemType { m_name = name, m_classification = classification, m_fluidTypeId = water.m_id, m_fluidTemperature = celsius + 273.15 });
				// A density of 1000 kg/m³ is stored in internal units under the built-in parameter
				// id as given.
				type.AddBuiltIn((BuiltInParameter)(-1140214), "Fluid Density", StorageType.Double, SpecTypeId.PipingDensity).SetInternal(UnitUtils.ConvertToInternalUnits(1000, UnitTypeId.KilogramsPerCubicMeter));
				// The specific heat capacity the plug-in keeps on the fluid type (the standalone edition's fluids have none).
				water.SetMetaData("storage_key_heat_specifc_capacity_temp_" + type.GetFluidTemperature(out _), "4.2");
				PipingSystem.Create(project, type.Id, name);
			}
			transaction.Commit();
		}
		List<BelviLixProjectSystem> pipeSystems = RevitSystemsService.GetHeatingAndCoolingSystems(project);
		// Each role is parsed from the system name. "Heating supply 1" loses " 1", and then " s"
		// becomes "S", which gives HeatingSupply. "Cooling return 1" gives CoolingReturn in the
		// same way.
		foreach (BelviLixProjectSystem system in pipeSystems)
			system.PluginSystemType = (PluginSystemTypes)System.Enum.Parse(typeof(PluginSystemTypes), system.Name.Replace(" 1", "").Replace(" s", "S").Replace(" r", "R"));
		BelviLixProjectSystem supply = RevitSystemsService.GetVentilationSystems(project).First(s => s.ID == "system-supply-air-1");
		supply.PluginSystemType = PluginSystemTypes.Supply;
		// The chosen list holds the four pipe systems followed by the supply-air system, each
		// tagged with its role.
		var application = new SystemsChosen { Chosen = pipeSystems.Append(supply).ToList() };
		// The service is set on the static property before InitCommand, so the command uses the
		// test's service.
		VentilationApplication.VentilationService = ventilation;
		application.InitCommand(new ExternalCommandData(OnPlan(project)));
		application.CustomerData = CustomerData.CustomerSpecificData;
		application.CustomerData.SessionGuid = System.Guid.NewGuid();
		project.Application.m_picks.Enqueue("10,5,9");
		// The plug-in UI is launched from the exe under stubs/PluginUi and given the file
		// ventilation/fancoil.xml.
		System.Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", Path.Combine(Path.GetDirectoryName(Sample("")), "stubs/PluginUi/bin/Debug/PluginUi.exe"));
		System.Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", Sample("ventilation/fancoil.xml"));
		try
		{
			application.CommandInsertFanCoil(InsertMode.SelectedVariant, false);
		}
		finally
		{
			// Both variables are cleared in finally, even if the command throws, so later tests in
			// the same process do not see them.
			System.Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", null);
			System.Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", null);
		}

		FamilyInstance placed = project.Elements<FamilyInstance>().Single(i => i.Symbol.Family.Name == "FCU");
		Assert.Equal("FCU-2-1200", placed.Symbol.Name);
		Assert.Equal((long)BuiltInCategory.OST_MechanicalEquipment, placed.Category.Id.Value);
		Assert.True(new XYZ(10, 5, 9).IsAlmostEqualTo(((LocationPoint)placed.Location).Point));
		// The heating power parameter is held in internal units and converted to watts: 1200 W,
		// matching the plug-in's own reading on the next line.
		Assert.Equal(1200, UnitUtils.ConvertFromInternalUnits(placed.LookupParameter("PipingHeatingPower").AsDouble(), UnitTypeId.Watts), 3);
		Assert.Equal(1200, placed.GetMcHeatingPower(out _), 3);
		Assert.Equal(1500, UnitUtils.ConvertFromInternalUnits(placed.LookupParameter("PipingCoolingPower").AsDouble(), UnitTypeId.Watts), 3);
		Assert.Equal(100, UnitUtils.ConvertFromInternalUnits(placed.LookupParameter("DuctFlow").AsDouble(), UnitTypeId.LitersPerSecond), 3);
		// Calculations: power / (density × specific heat × temperature difference), from the supply system's fluid.
		Assert.Equal(1200 / (1000 * 4.2 * 20), UnitUtils.ConvertFromInternalUnits(placed.LookupParameter("PipingHeatingFlow").AsDouble(), UnitTypeId.LitersPerSecond), 6);
		// Cooling flow is 1500 / (1000 × 4.2 × 5) = 1500 / 21000 ≈ 0.0714 l/s. Heating flow works
		// out the same way as 1200 / 84000 ≈ 0.0143 l/s.
		Assert.Equal(1500 / (1000 * 4.2 * 5), UnitUtils.ConvertFromInternalUnits(placed.LookupParameter("PipingCoolingFlow").AsDouble(), UnitTypeId.LitersPerSecond), 6);
		// Each piping connector is expected to be joined to the system of its role. Ordering the
		// "description name" strings puts them as 331, 341, 361, 371.
		Assert.Equal(new[] { "331 Heating supply 1", "341 Cooling supply 1", "361 Heating return 1", "371 Cooling return 1" },
			placed.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.Domain == Domain.DomainPiping).Select(c => c.Description + " " + c.MEPSystem?.Name).OrderBy(t => t));
	}
}
