// The products-in-spaces job below the insert-products view (a WPF window): the picked MEP spaces become the plug-in's
// spaces, the configurator's answer is placed, updated and deleted through SpaceRevitService and VentilationRevitService.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.Spaces;
using BelviLix.Plugins.Revit.Ventilation;
using BelviLix.Plugins.Services;
using Xunit;

public partial class VentilationTests
{
	/// <summary>
	/// Climbs from the test assembly folder until it finds a folder that contains samples. name may
	/// include a subfolder, such as ventilation/.
	/// </summary>
	private static string Sample(string name)
	{
		string folder = Path.GetDirectoryName(typeof(VentilationTests).Assembly.Location);
		while (!Directory.Exists(Path.Combine(folder, "samples")))
			folder = Path.GetDirectoryName(folder);
		return Path.Combine(folder, "samples", name);
	}

	/// <summary>The plug-in's services on a project, as VentilationRevitApplication's start and InitCommand set them up.</summary>
	private static SpaceRevitService Services(Document project, out VentilationRevitService ventilation)
	{
		// Customer data and platform settings are set before any service is built on the project.
		CustomerData.CreateCustomerData("Example", "<customer-id>", "Example Ventilation", "1.0", "example-ventilation", "Configurator", "<product-key>", "", "");
		PlatformSettings.Set(new PlatformSettings());
		// The ventilation service is initialised with the active UI document, and the space
		// service wraps that same instance, so both act on one project.
		UIApplication uiApp = OnPlan(project);
		ventilation = new VentilationRevitService(new UIControlledApplication(project.Application));
		ventilation.Initialize(project.Application, uiApp.ActiveUIDocument);
		var spaces = new SpaceRevitService(ventilation);
		spaces.Initialize(new ExternalCommandData(uiApp), new BelviLix.Plugins.Application.BasePluginApplication());
		return spaces;
	}

	/// <summary>
	/// Deserialises a configurator answer and prefixes each air device's QpdFileName with the
	/// ventilation sample folder, so its product data is found from any working directory.
	/// </summary>
	private static SpaceProject Answer(string name)
	{
		using (var reader = new StreamReader(Sample("ventilation/" + name)))
		{
			var answer = (SpaceProject)new XmlSerializer(typeof(SpaceProject)).Deserialize(reader);
			// ForEach mutates the deserialised devices in place before the answer is returned.
			answer.AirDevices.ForEach(d => d.QpdFileName = Sample("ventilation/" + d.QpdFileName));
			return answer;
		}
	}


	[Fact]
	public void ProductsOfTheConfiguratorArePlacedInThePickedSpaces()
	{
		Document project = new Application().OpenDocumentFile(Sample("project-with-spaces.xml"));
		SpaceRevitService spaces = Services(project, out VentilationRevitService ventilation);
		// Queued picks answer the coming pick prompts in order. Picks 116 and 117 yield the two
		// spaces in the order checked below.
		project.Application.m_picks.Enqueue("116");
		project.Application.m_picks.Enqueue("117");
		// Baseline count taken before SpaceSelection, for comparison after it.
		int views3D = project.Elements<View3D>().Count();

		SpaceProject picked = spaces.SpaceSelection("Select spaces", false, RoomSelectionType.PolygonalSpace, 0, SupportedRoomShapes.All);

		Assert.Equal(new[] { "Office 101", "Meeting 102" }, picked.SpaceList.Select(s => s.Name));
		Assert.Equal(120, picked.SpaceList[0].SupplyAirFlow, 3);
		// Both demands are rounded to three places and compared as one tuple.
		Assert.Equal((1500.0, 800.0), (System.Math.Round(picked.SpaceList[0].CoolingDemand, 3), System.Math.Round(picked.SpaceList[0].HeatingDemand, 3)));
		// The 3D views of the ceiling height search are removed again.
		Assert.Equal(views3D, project.Elements<View3D>().Count());
		// Office 101's boundary comes back as four curves.
		Assert.Equal(4, picked.SpaceList[0].Curves.Count);

		SpaceProject answer = Answer("spaces-answer.xml");
		// Each answered instance is placed in the picked space with the same Id. PlaceAirDevice
		// returns the type name: DIF-125-600 for the DIF-125 variant, DIF-160-600 for the others.
		foreach (Space space in answer.SpaceList)
			foreach (ProductInstance instance in space.ProductInstances)
				Assert.Equal(instance.VariantId == "DIF-125" ? "DIF-125-600" : "DIF-160-600",
					spaces.PlaceAirDevice(picked.SpaceList.First(s => s.Id == space.Id), answer.AirDevices[0], instance, ventilation));

		List<FamilyInstance> placed = project.Elements<FamilyInstance>().Where(i => i.Symbol.Family.Name == "DIF").ToList();
		Assert.Equal(3, placed.Count);
		// Positions are in feet. The first device's 1500 mm becomes 1500 / 304.8 ≈ 4.92, which is
		// why X below 6 singles it out.
		FamilyInstance first = placed.First(i => ((LocationPoint)i.Location).Point.X < 6);
		Assert.Equal("DIF-125-600", first.Symbol.Name);
		Assert.Equal(1500 / 304.8, ((LocationPoint)first.Location).Point.X, 6);
		Assert.Equal(2700, first.GetOffset(out _), 3);
		Assert.Equal(60, first.GetAirFlow(out _), 3);
		// The device's single connector shows the MEP system it was joined to.
		Assert.Equal("system-supply-air-1", first.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single().MEPSystem.UniqueId);
		// The placed family keeps the serialised product in its metadata under
		// XRecordVariableName, and deserialising it gives back an AirDevice.
		Assert.IsType<AirDevice>(BelviLix.Plugins.Utils.DeserializeToProduct(first.Symbol.Family.GetMetaData(CustomerSpecificData.XRecordVariableName)));
	}

}

public partial class VentilationTests
{
	/// <summary>
	/// Builds a VentilationRevitApplication and runs InitCommand with command data for the
	/// project's UI application.
	/// </summary>
	private static VentilationRevitApplication Application(Document project)
	{
		var application = new VentilationRevitApplication();
		application.InitCommand(new ExternalCommandData(OnPlan(project)));
		return application;
	}

	[Fact]
	public void ConfiguratorProjectLinkIsKeptOnTheProjectInformation()
	{
		Document project = new Application().NewProject();
		VentilationRevitApplication application = Application(project);
		// Because the storage GUID is fresh, the first read finds no link and returns false.
		string storage = System.Guid.NewGuid().ToString();

		Assert.False(application.GetSelectionToolCADProjectLink(new BelviLix.Plugins.Application.Ventilation.CADSelToolProjectLink { StorageGuid = storage }));
		// Linking stores both project ids under the GUID. Reading then fills a new link object
		// that arrives carrying only the GUID.
		Assert.True(application.LinkSelectionToolProjectToCADProject(new BelviLix.Plugins.Application.Ventilation.CADSelToolProjectLink { StorageGuid = storage, ProjectId = "VS-1", ProjectExternalId = "ext-1" }));
		var read = new BelviLix.Plugins.Application.Ventilation.CADSelToolProjectLink { StorageGuid = storage };

		Assert.True(application.GetSelectionToolCADProjectLink(read));
		Assert.Equal("VS-1", read.ProjectId);
		Assert.Equal("ext-1", read.ProjectExternalId);
	}

	[Fact]
	public void RoomSettingsOfTheRoomElementsAreMerged()
	{
		Document project = new Application().OpenDocumentFile(Sample("project-with-spaces.xml"));
		Services(project, out _);
		VentilationRevitApplication application = Application(project);
		using (var transaction = new Transaction(project, "Room settings"))
		{
			transaction.Start();
			// Room settings are stored per element as serialised XML metadata under the key from
			// GetElementDataKeyForRoomSettings, inside a transaction.
			project.GetElement("space-office-101").SetMetaData(RevitUtils.GetElementDataKeyForRoomSettings(), XmlSerializeUtils.SerializeObject(new RoomSettings { RoomHeight = 3000, MaxSoundLevel = 30 }));
			project.GetElement("space-meeting-102").SetMetaData(RevitUtils.GetElementDataKeyForRoomSettings(), XmlSerializeUtils.SerializeObject(new RoomSettings { RoomHeight = 3000, MaxSoundLevel = 40 }));
			transaction.Commit();
		}

		// Settings are merged over both spaces. The shared height of 3000 survives, while the
		// differing sound levels 30 and 40 fall back to the value of a new RoomSettings.
		RoomSettings settings = application.GetRoomSettings(new List<string> { "space-office-101", "space-meeting-102" });

		Assert.Equal(3000, settings.RoomHeight);
		Assert.Equal(new RoomSettings().MaxSoundLevel, settings.MaxSoundLevel);
		// An id that matches no element gives null rather than default settings.
		Assert.Null(application.GetRoomSettings(new List<string> { "no-such-room" }));
	}
}

public partial class VentilationTests
{
	[Fact]
	public void SecondRunUpdatesAndDeletesThePlacedDevicesAsTheConfiguratorSays()
	{
		Document project = new Application().OpenDocumentFile(Sample("project-with-spaces.xml"));
		SpaceRevitService spaces = Services(project, out VentilationRevitService ventilation);
		// Only the office space is picked, and the first answered space's two instances are placed
		// in it.
		project.Application.m_picks.Enqueue("116");
		SpaceProject picked = spaces.SpaceSelection("Select spaces", false, RoomSelectionType.PolygonalSpace, 0, SupportedRoomShapes.All);
		SpaceProject answer = Answer("spaces-answer.xml");
		foreach (ProductInstance instance in answer.SpaceList[0].ProductInstances)
			spaces.PlaceAirDevice(picked.SpaceList[0], answer.AirDevices[0], instance, ventilation);

		// The second run reads the placed devices back from the space...
		project.Application.m_picks.Enqueue("116");
		// Selecting the same space again reads the placed devices back as AirDeviceInstance
		// objects. Ordering by X fixes which one is first.
		SpaceProject second = spaces.SpaceSelection("Select spaces", false, RoomSelectionType.PolygonalSpace, 0, SupportedRoomShapes.All);
		List<AirDeviceInstance> placed = second.SpaceList[0].ProductInstances.Cast<AirDeviceInstance>().OrderBy(i => i.Position.X).ToList();
		Assert.Equal(2, placed.Count);
		Assert.Equal(new[] { "DIF-125", "DIF-125" }, placed.Select(i => i.VariantId));
		Assert.Equal("system-supply-air-1", placed[0].SystemId);
		Assert.Equal(60, placed[0].AirFlow, 3);

		// ...and the configurator's answer updates the first to the larger variant and deletes the second.
		AirDevice device = second.AirDevices.Single();
		// The device read back is given the answer's DIF-160 variant and product data path before
		// the update asks for DIF-160.
		device.Variants.Add(answer.AirDevices[0].Variants.Single(v => v.ID == "DIF-160"));
		device.QpdFileName = answer.AirDevices[0].QpdFileName;
		// The update keeps the placed element's Id and system and requests variant DIF-160 at
		// airflow 75.
		var update = new AirDeviceInstance { Id = placed[0].Id, VariantId = "DIF-160", AirFlow = 75, PressureDrop = 22, SystemId = placed[0].SystemId, Operation = ProductInstance.OperationType.Update };
		Assert.Equal("DIF-160-600", spaces.UpdateDevice(placed[0], update, device, ventilation, second.SpaceList[0]));
		// Deleting the same instance twice returns true the first time and false once it is gone.
		Assert.True(spaces.DeleteDevice(second.SpaceList[0], placed[1]));
		Assert.False(spaces.DeleteDevice(second.SpaceList[0], placed[1]));

		// The one DIF left has the first device's UniqueId, so UpdateDevice changed its type in
		// place rather than placing a new element.
		FamilyInstance left = project.Elements<FamilyInstance>().Single(i => i.Symbol.Family.Name == "DIF");
		Assert.Equal(placed[0].Id, left.UniqueId);
		Assert.Equal("DIF-160-600", left.Symbol.Name);
		Assert.Equal(75, left.GetAirFlow(out _), 3);
	}
}

public partial class VentilationTests
{
	[Fact]
	public void InstancesPlacedWhileTheDynamicModelUpdaterIsRegisteredAreCollected()
	{
		Document project = new Application().OpenDocumentFile(Sample("project-with-spaces.xml"));
		Services(project, out VentilationRevitService ventilation);
		// A point pick positions the device that InsertAirDevice inserts, and doing so loads the
		// DIF-125-600 type placed below.
		project.Application.m_picks.Enqueue("5,5,9");
		ventilation.InsertAirDevice(Answer("spaces-answer.xml").AirDevices[0], false, null, null, true);
		FamilySymbol symbol = project.Elements<FamilySymbol>().Single(s => s.Name == "DIF-125-600");
		UIDocument uiDoc = OnPlan(project).ActiveUIDocument;
		var updater = new DynamicModelUpdater(uiDoc.Application.ActiveAddInId);
		// Places one instance of that type at the given X in its own committed transaction, so
		// each placement is a separate change for the updater to see.
		FamilyInstance Place(double x)
		{
			using (var transaction = new Transaction(project, "Place"))
			{
				transaction.Start();
				FamilyInstance instance = project.Create.NewFamilyInstance(new XYZ(x, 5, 9), symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
				transaction.Commit();
				return instance;
			}
		}

		// Only the instance placed between Register and UnRegister is collected; the one at X 20
		// placed afterwards is not.
		updater.Register(project, BuiltInCategory.OST_DuctTerminal);
		FamilyInstance placed = Place(15);
		List<Element> collected = updater.GetCollectedElements();
		updater.UnRegister();
		Place(20);

		Assert.Equal(new[] { placed.Id }, collected.Select(e => e.Id));
		// The collected list still holds its one element after UnRegister, so unregistering does
		// not clear it.
		Assert.Single(updater.GetCollectedElements());
		Assert.False(UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()));
	}
}

public partial class VentilationTests
{
	[Fact]
	public void ClosedDrawnOutlineGoesToTheConfiguratorAsOneRoomAndItsLinesAreRemoved()
	{
		Document project = new Application().NewProject();
		Services(project, out VentilationRevitService ventilation);
		var application = new VentilationRevitApplication();
		UIApplication uiApp = OnPlan(project);
		// As the application's start sets them up.
		VentilationApplication.VentilationService = ventilation;
		VentilationApplication.SpaceService = new SpaceRevitService(ventilation);
		application.InitCommand(new ExternalCommandData(uiApp));
		// The application takes the global customer data and a new session GUID. The GUID names
		// the temporary .rooms file read at the end.
		application.CustomerData = CustomerData.CustomerSpecificData;
		application.CustomerData.SessionGuid = System.Guid.NewGuid();
		var lines = new List<Element>();
		using (var transaction = new Transaction(project, "Outline"))
		{
			transaction.Start();
			// Five points close the 20 by 13 rectangle by repeating the start point, so the loop
			// draws four detail lines, each from the previous point to the next.
			List<XYZ> corners = Points(0, 0, 20, 0, 20, 13, 0, 13, 0, 0);
			for (int i = 1; i < corners.Count; i++)
				lines.Add(project.Create.NewDetailCurve(uiApp.ActiveUIDocument.ActiveView, Line.CreateBound(corners[i - 1], corners[i])));
			transaction.Commit();
		}
		// The drawn lines are handed over as the room selection.
		application.RoomSelectionElements = lines;
		// These variables point the plug-in UI to the PluginUi executable in a stubs folder beside
		// samples and pass it cancel. The finally block clears them even if ViewRoom throws.
		System.Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", Path.Combine(Path.GetDirectoryName(Sample("")), "stubs/PluginUi/bin/Debug/PluginUi.exe"));
		System.Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", "cancel");
		try
		{
			// From system boundary lines and a height of 2700, ViewRoom sends the closed outline
			// as one room, writes it to the session's .rooms file and removes the drawn lines.
			application.ViewRoom(RoomSelectionType.SystemBoundaryLines, 2700);
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", null);
			System.Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", null);
		}

		Assert.Empty(project.Elements<DetailLine>());
		// The path is built from the session GUID set above, and the file is read back as the
		// SpaceProject that was sent.
		string rooms = application.CustomerData.GetApplicationTempFilePath(application.CustomerData.SessionGuid + ".rooms");
		using (var reader = new StreamReader(rooms))
		{
			var sent = (SpaceProject)new XmlSerializer(typeof(SpaceProject)).Deserialize(reader);
			Assert.Single(sent.SpaceList);
			Assert.Equal(4, sent.SpaceList[0].Curves.Count);
			Assert.Equal(2700, sent.SpaceList[0].Height);
		}
	}
}
