// Piping and hood products: the jobs of 002's piping and hood applications as the example add-in joins
// them — a pump for the picked pipe (without and with the BelviLix add-in), a valve with its actuator below the
// insert dialog, a hood — and the pipe data the pump's pick reads. Input: samples/piping, samples/hood.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.Piping;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.Hood;
using BelviLix.Plugins.Revit.Piping;
using BelviLix.Plugins.Application.Hood;
using BelviLix.Plugins.Application.ProductDesigner.Design;
using BelviLix.Plugins.Models.Piping;
using BelviLix.Plugins.QPD;
using Welvidor.RevitCommonUtils;
using BelviLix.Plugins.Models;
using Xunit;

/// <summary>
/// Tests that run the piping and hood commands end to end. Each test builds a project with
/// ProjectWithSystems and queues the user's answers on Application.m_picks in the order the command
/// reads them: an element id for an element pick, "x,y,z" in feet for a point, and no answer left
/// counts as Esc. Configured supplies the configurator's answer through environment variables and
/// clears them afterwards. StartPiping sets the process-wide service and the API access flag before
/// a piping command runs. The valve test builds the combined valve-and-actuator QPD stream step by
/// step and then places it with the product service.
/// </summary>
public class PipingHoodTests
{
	/// <summary>
	/// Walks up from the test's base directory until the relative path exists as a file or a
	/// folder, and returns the first match. If it reaches the root without a match, it throws
	/// FileNotFoundException.
	/// </summary>
	private static string Repo(string relative)
	{
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
		{
			string path = Path.Combine(d.FullName, relative);
			if (File.Exists(path) || Directory.Exists(path)) return path;
		}
		throw new FileNotFoundException(relative);
	}

	/// <summary>
	/// A project with a heating supply pipe (DN 25 along x at y = 10 ft, 9 ft up; 0.65 l/s, 24 kPa) in the system
	/// "Heating supply 1" (water, 60 °C), the systems "Drainage 1" and "Domestic cold water 1", and the air systems
	/// "Supply air 1" and "Exhaust air 1", and a 3D view; the host runs use it saved as
	/// samples/piping/project-with-pipe-and-air-systems.xml.
	/// </summary>
	internal static Document ProjectWithSystems(Application app, out Pipe pipe)
	{
		Document project = app.NewProject();
		// All the systems, the pipe and the 3D view are created inside one committed transaction.
		using (Transaction transaction = new Transaction(project, "Systems"))
		{
			transaction.Start();
			FluidType water = project.AddElement(new FluidType { m_name = "Water" });
			// Each call makes a system type of its own, all sharing the one water fluid type, and
			// a system named after that type.
			PipingSystem Piping(string type, MEPSystemClassification classification, double celsius, string name)
			{
				// The fluid temperature is stored in kelvin, so the 60 °C of the heating system
				// becomes 333.15. PickedPipeGivesItsSystemFlowAndPressureAndEscGivesNothing reads
				// it back as a supply temperature of 60.
				PipingSystemType systemType = project.AddElement(new PipingSystemType { m_name = type, m_classification = classification, m_fluidTypeId = water.m_id, m_fluidTemperature = celsius + 273.15 });
				return PipingSystem.Create(project, systemType.Id, name);
			}
			PipingSystem heating = Piping("Heating supply", MEPSystemClassification.SupplyHydronic, 60, "Heating supply 1");
			Piping("Sanitary", MEPSystemClassification.Sanitary, 20, "Drainage 1");
			Piping("Domestic cold water", MEPSystemClassification.DomesticColdWater, 10, "Domestic cold water 1");
			// The two air systems are added as plain elements. The hood test later expects its
			// devices to join them by name.
			foreach (var (type, classification, name) in new[] { ("Supply air", MEPSystemClassification.SupplyAir, "Supply air 1"), ("Exhaust air", MEPSystemClassification.ExhaustAir, "Exhaust air 1") })
			{
				MechanicalSystemType systemType = project.AddElement(new MechanicalSystemType { m_name = type, m_classification = classification });
				project.AddElement(new MechanicalSystem { m_name = name, m_typeId = systemType.m_id });
			}
			// The pipe runs 20 ft along x from (0, 10, 9) on the project's first level, inside the
			// heating system's type.
			pipe = Pipe.Create(project, heating.GetTypeId(), PipeType.Create(project, "Steel").Id, project.Elements<Level>().First().Id, new XYZ(0, 10, 9), new XYZ(20, 10, 9));
			// The flow of 0.65 L/s is stored in internal units, and the pump's pipe read converts
			// it back to 0.65.
			pipe.SetFlow(BuiltInParameter.RBS_PIPE_FLOW_PARAM, SpecTypeId.Flow, UnitUtils.ConvertToInternalUnits(0.65, UnitTypeId.LitersPerSecond));
			// 24000 Pa is stored as the pipe's total pressure loss, and the pipe read reports it
			// as 24 (kPa).
			pipe.AddBuiltIn(BuiltInParameter.RBS_PIPE_TOTAL_PRESSURE_LOSS, "Pressure Drop", StorageType.Double, SpecTypeId.PipingPressure).SetInternal(UnitUtils.ConvertToInternalUnits(24000, UnitTypeId.Pascals));
			project.AddElement(new View3D { m_name = "{3D}" });
			transaction.Commit();
		}
		return project;
	}

	private static MemoryStream Sample(string name)
	{
		return new MemoryStream(File.ReadAllBytes(Repo("samples/piping/" + name)));
	}

	/// <summary>
	/// Loads a copy of the stream's bytes, so the caller's stream keeps its position. Single throws
	/// unless exactly one CQbProduct carries the id.
	/// </summary>
	private static XElement Record(MemoryStream qpd, string id)
	{
		return XDocument.Load(new MemoryStream(qpd.ToArray())).Root.Elements("CQbProduct").Single(p => (string)p.Attribute("id") == id);
	}

	/// <summary>
	/// Commands pick against the active view, so the first floor plan is made active.
	/// </summary>
	private static UIDocument OnPlan(Document project)
	{
		return new UIDocument(project) { ActiveView = project.Elements<ViewPlan>().First() };
	}

	/// <summary>Runs the job with the plug-in UI program answered up front (a selection file, or "cancel").</summary>
	private static void Configured(string answer, Action job)
	{
		// Both variables are set before the job and cleared in finally. This way a failing job
		// still leaves later tests in the process without an answer.
		Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", Repo("stubs/PluginUi/bin/Debug/PluginUi.exe"));
		Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", answer);
		try
		{
			job();
		}
		finally
		{
			Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", null);
			Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", null);
		}
	}

	/// <summary>The piping application as the customer's add-in starts it (its service made at start-up) and
	/// as a command makes it; the BelviLix add-in's access (a process-wide state of its client) as the test
	/// sets it.</summary>
	private static PipingRevitApplication StartPiping(UIDocument uiDoc, bool withBelviLix = false)
	{
		// Access is cleared before start-up, so only a test that asks for the add-in starts with
		// it.
		McRevApiClient.ApiAccessGranted = false;
		CustomerData customer = CustomerData.CreateCustomerData("Ventora", "<customer-id>", "Ventora piping", "1.0", "<application-id>", "Ventora piping configurator", "<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>");
		customer.WebApplicationUrl = "http://localhost/ventora/piping";
		customer.UseBelviLixDataSetDialog = true;
		if (withBelviLix)
			McRevClientTests.StartBelviLix();
		var uiControlled = new UIControlledApplication(uiDoc.Document.Application);
		// The piping service is put on the application's static field before the initialized and
		// document-opened events are raised.
		BelviLix.Plugins.Application.Piping.PipingApplication.PipingService = new PipingRevitService(uiControlled);
		uiControlled.ControlledApplication.RaiseApplicationInitialized();
		uiControlled.ControlledApplication.RaiseDocumentOpened(uiDoc.Document);
		// The BelviLix add-in stays registered for the process once a test started it; without it, no access.
		if (!withBelviLix)
			McRevApiClient.ApiAccessGranted = false;
		var application = new PipingRevitApplication();
		// The command data carries a UIApplication whose active document is the test's, and the
		// command's picks read from it.
		application.InitCommand(new ExternalCommandData(new UIApplication(uiDoc.Document.Application) { m_activeUIDocument = uiDoc }));
		return application;
	}

	[Fact]
	public void PumpForThePickedPipeIsMadeFromItsDatabaseAndPlacedInThePipesSystem()
	{
		Application app = new Application();
		Document project = ProjectWithSystems(app, out Pipe pipe);
		UIDocument uiDoc = OnPlan(project);
		// Two answers are queued for the command: the pipe id for the pipe pick, then the point
		// where the pump goes.
		app.m_picks.Enqueue(pipe.Id.ToString());
		app.m_picks.Enqueue("5,5,0");
		Configured(Repo("samples/piping/pump.xml"), () => StartPiping(uiDoc).CommandInsertPumpProduct());

		// Single proves the command placed exactly one family instance.
		FamilyInstance pump = project.Elements<FamilyInstance>().Single();
		Assert.Equal(("CIRC", "CIRC 25-60"), (pump.Symbol.Family.Name, pump.Symbol.Name));
		Assert.Equal(new XYZ(5, 5, 0).ToString(), ((LocationPoint)pump.Location).Point.ToString());
		Assert.Equal("300 mm", pump.LookupParameter("Offset").AsValueString());
		Assert.Equal("http://localhost/ventora/piping-configurator/products/CIRC-25-60", pump.Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_URL).AsString());
		// Every pump connector ends up in the system of the picked pipe.
		Assert.All(pump.MEPModel.ConnectorManager.Connectors.Cast<Connector>(), c => Assert.Equal("Heating supply 1", c.MEPSystem.Name));
	}

	[Fact]
	public void EscAtThePumpsPointLeavesNoFamily()
	{
		Application app = new Application();
		Document project = ProjectWithSystems(app, out Pipe pipe);
		int before = project.Elements<Element>().Count();
		// Only the pipe pick is answered. The point pick finds no answer left, so it acts as Esc,
		// and the unchanged element count shows that no family or symbol stayed behind.
		app.m_picks.Enqueue(pipe.Id.ToString());
		Configured(Repo("samples/piping/pump.xml"), () => StartPiping(OnPlan(project)).CommandInsertPumpProduct());

		Assert.Equal(before, project.Elements<Element>().Count());
	}

	[Fact]
	public void PickedPipeGivesItsSystemFlowAndPressureAndEscGivesNothing()
	{
		Application app = new Application();
		Document project = ProjectWithSystems(app, out Pipe pipe);
		McRevApiClient.ApiAccessGranted = false;
		// The platform settings are set before the service reads the pipe, and access is cleared
		// so the service works without the add-in.
		PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(new UIApplication(app)));
		var service = new PipingRevitService();
		service.Initialize(app, OnPlan(project));
		var systems = RevitSystemsService.GetHeatingAndCoolingSystems(project, true);
		app.m_picks.Enqueue(pipe.Id.ToString());

		// The first call takes the queued pipe id. The second call at 805 finds no answer left and
		// returns null.
		PumpPipeworkData data = service.ReadPumpPipeData(systems);
		Assert.Equal((pipe.MEPSystem.UniqueId, MagiDefines.EWA_SystemType.System_Heating), (data.SystemUniqueId, data.PumpSystemType));
		Assert.Equal((0.65, 24.0, 60.0), (Math.Round(data.Flow, 6), Math.Round(data.PressureDrop, 6), Math.Round(data.SupplyTemp, 6)));
		Assert.Null(service.ReadPumpPipeData(systems));
	}

	[Fact]
	public void HoodBecomesItsDevicesAtThePickedFrameInOneAssemblyAndEscLeavesNothing()
	{
		Application app = new Application();
		Document project = ProjectWithSystems(app, out _);
		UIDocument uiDoc = OnPlan(project);
		CustomerData.CreateCustomerData("Ventora", "<customer-id>", "Ventora hoods", "1.0", "<application-id>", "Ventora hood configurator", "<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>").WebApplicationUrl = "http://localhost/ventora/hood";
		HoodApplication.HoodService = new HoodRevitService(new UIControlledApplication(app));
		var hood = new HoodRevitApplication();
		hood.InitCommand(new ExternalCommandData(new UIApplication(app) { m_activeUIDocument = uiDoc }));
		int before = project.Elements<Element>().Count();
		// No point is queued yet, so this first insert is escaped and the element count must be
		// unchanged.
		Configured(Repo("samples/hood/hood.xml"), () => hood.CommandInsert());
		Assert.Equal(before, project.Elements<Element>().Count());

		app.m_picks.Enqueue("10,20,0");
		Configured(Repo("samples/hood/hood.xml"), () => hood.CommandInsert());

		// No family named HoodFrame remains in the project.
		Assert.DoesNotContain(project.Elements<Family>(), f => f.Name == "HoodFrame");
		var devices = project.Elements<FamilyInstance>().ToList();
		Assert.Equal(new[] { "KH-M1-E : HX-EXT-250", "KH-M1-S : HX-SUP-200", "KH-M2-E : HX-EXT-250" }, devices.Select(d => d.Symbol.Family.Name + " : " + d.Symbol.Name));
		// The offsets from the frame's picked x of 10 ft are given in millimetres. For example, a
		// device at x = 10 + 600/304.8 ≈ 11.9685 ft gives (11.9685 − 10) × 304.8 = 600.
		Assert.Equal(new[] { 600.0, 600, 1800 }, devices.Select(d => Math.Round((((LocationPoint)d.Location).Point.X - 10) * 304.8, 6)));
		Assert.Equal(new[] { "2600 mm", "2600 mm", "2600 mm" }, devices.Select(d => d.LookupParameter("Offset").AsValueString()));
		Assert.Equal(new[] { "350 L/s", "300 L/s", "350 L/s" }, devices.Select(d => d.LookupParameter("Flow").AsValueString()));
		// Each device joins the system the hood names for its side.
		Assert.Equal(new[] { "Exhaust air 1", "Supply air 1", "Exhaust air 1" }, devices.Select(d => d.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single().MEPSystem?.Name));
		AssemblyInstance assembly = project.Elements<AssemblyInstance>().Single();
		Assert.Equal("KH-2400", assembly.Name);
		// The assembly's member ids, sorted, must equal the device ids in the order the project
		// lists them.
		Assert.Equal(devices.Select(d => d.Id.Value), assembly.GetMemberIds().Select(id => id.Value).OrderBy(id => id));

		// One device a frame, two frames: no assembly, and none that joins the devices of two frames.
		string single = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hood-" + Guid.NewGuid())).FullName;
		// The devices' database goes into the same temporary folder as the edited answer.
		File.Copy(Repo("samples/hood/hood-devices.qpd"), Path.Combine(single, "hood-devices.qpd"));
		XDocument answer = XDocument.Load(Repo("samples/hood/hood.xml"));
		// After these edits the answer keeps only the first hood module, with no supply device, so
		// each frame gets a single device.
		answer.Descendants("HoodModule").Skip(1).Remove();
		answer.Descendants("SupplyDeviceId").Remove();
		answer.Save(Path.Combine(single, "hood.xml"));
		// Two points mean two frames. Two devices are added and the assembly count stays at one.
		app.m_picks.Enqueue("40,20,0");
		app.m_picks.Enqueue("60,20,0");
		Configured(Path.Combine(single, "hood.xml"), () => hood.CommandInsert());
		Assert.Equal(devices.Count + 2, project.Elements<FamilyInstance>().Count());
		Assert.Single(project.Elements<AssemblyInstance>());
	}

	[Fact]
	public void WithTheBelviLixAddInThePumpGoesToItsDataSet()
	{
		Application app = new Application();
		Document project = ProjectWithSystems(app, out Pipe pipe);
		UIDocument uiDoc = OnPlan(project);
		app.m_picks.Enqueue(pipe.Id.ToString());
		// This call starts the data-set add-in, so the pump goes into its data set instead of the
		// project. Only the pipe pick is queued, because no point is asked for.
		PipingRevitApplication piping = StartPiping(uiDoc, true);
		Configured(Repo("samples/piping/pump.xml"), () => piping.CommandInsertPumpProduct());

		Assert.Empty(project.Elements<FamilyInstance>());
		MemoryStream dataset = null;
		// The data set is read back through the same static service that the command used.
		Assert.True(((PipingRevitService)BelviLix.Plugins.Application.Piping.PipingApplication.PipingService).McRevApi.GetDataset(ref dataset).VerifyBelviLixApiResult());
		XElement product = XElement.Load(dataset).Elements("Product").Last();
		Assert.Equal("Pump", (string)product.Attribute("DeviceType"));
		Assert.Equal("P-25-60", (string)product.Element("Installation").Attribute("VariantId"));
		// The embedded QPD is Base64 text. Its variant P-25-60 carries the product code CIRC
		// 25-60, the same code as the family type in the direct insert.
		Assert.Equal("CIRC 25-60", new MemoryStream(Convert.FromBase64String((string)product.Element("Qpd"))).GetVariantProductCodeAll("P-25-60"));
	}

	/// <summary>
	/// Insert a valve with its actuator, below the insert dialog (a WPF window, which Mono can't make): the
	/// configured valve (samples/piping/valve.xml) combined with its actuator as PipingRevitService.InsertValveAndActuator
	/// does it, then inserted as its ProductToRevit does.
	/// </summary>
	[Fact]
	public void ValveWithItsActuatorBecomesOneFamilyPlacedAtThePick()
	{
		Valve valve = CXmlSerializeUtils.DeserializeObject<Valve>(File.ReadAllText(Repo("samples/piping/valve.xml")), new Type[0]);
		// The QPD file names in valve.xml are relative to samples/piping and are made absolute
		// here.
		valve.QpdFileName = Repo("samples/piping/" + valve.QpdFileName);
		valve.Actuator.QpdFileName = Repo("samples/piping/" + valve.Actuator.QpdFileName);
		Assert.False(valve.ShouldCreateDatabase());
		valve.QpdMemoryStream = QPDManager.SetFamilyAndVariantIdsWithProductCodeAll(valve);
		valve.Actuator.QpdMemoryStream = QPDManager.SetFamilyAndVariantIdsWithProductCodeAll(valve.Actuator);
		// models holds the valve's model first and the actuator's second, which is the order used
		// when they are combined at 892.
		Assert.True(valve.CombineModels(out List<MemoryStream> models));
		Assert.True(valve.CombineData());
		MemoryStream actuator = valve.Actuator.QpdMemoryStream;
		string valveId = valve.GetSelectedVariant().ID, actuatorId = valve.Actuator.GetSelectedVariantId();
		Assert.Equal(("H3V-20", "ACT-24"), (valveId, actuatorId));
		// The actuator's H, ECE and DCE values are copied into the valve's QPD as HPC1, ECE1 and
		// DCE1. The check at 900 finds HPC1 = 90.
		MemoryStream qpd = QPDManager.CopyGeometryModelParameterValues(new Dictionary<string, string> { { "H", "HPC1" }, { "ECE", "ECE1" }, { "DCE", "DCE1" } }, actuator, actuatorId, valve.QpdMemoryStream);
		QPDManager.GetGeometryModelParameters(qpd, valveId, out var valveParams);
		QPDManager.GetGeometryModelParameters(actuator, actuatorId, out var actuatorParams);
		// The valve is the main model, with its design-plane variables. The actuator is a
		// sub-model for both platforms, with its variant's flags.
		MemoryStream combined = CompositeQmodelService.CombineModels(new QmdMainModel(models[0], valveParams, valve.GetDesignPlaneVariables()),
			new List<QmdSubModel> { new QmdSubModel(models[1], actuatorParams, valve.Actuator.GetSelectedVariant().GetSubModelFlags(), QmdSubModelPlatforms.Mc | QmdSubModelPlatforms.Rvt) });
		// The combined geometry is stored in the family under a newly made model id.
		qpd = QPDManager.SetGeometryModelToFamily(combined, qpd, Guid.NewGuid().ToQmdId());
		qpd = QPDManager.CopyElectricalConnectorData(actuator, actuatorId, qpd, qpd.GetFirstElectricalConnectionId());
		// The merges run from the inside out: weights first, then product codes, then family
		// descriptions, each taking the previous call's stream. The result is a weight of 1.5 and
		// the single description "Three-port valve, Actuator 24 V".
		qpd = QPDManager.CombineFamilyDescriptions(actuator, QPDManager.CombineProductCodes(actuator, actuatorId, QPDManager.CombineWeights(actuator, actuatorId, qpd)));
		XElement record = Record(qpd, valveId);
		XElement rfa = record.Element("CQmodel").Element("CQmodelRfa");
		// The nested model part has id 1, and the actuator sub-model sits on host plane 5 at z =
		// 40.
		Assert.Equal(("1", "5", "40"), ((string)rfa.Element("CQmodelRfa").Attribute("partId"), (string)rfa.Element("CQmrSubmodelRef").Attribute("hostPlaneId"), (string)rfa.Element("CQmrSubmodelRef").Attribute("z")));
		Assert.Equal("90", (string)rfa.Elements("CQmrVariable").Single(v => (string)v.Attribute("name") == "HPC1").Attribute("value"));
		Assert.Equal("1.5", (string)record.Elements("CQbValue").Single(v => (string)v.Attribute("name") == "weight").Attribute("value"));
		Assert.Equal("24", (string)record.Element("ElectricalConnection").Attribute("Voltage"));
		Assert.Equal(new[] { "Three-port valve, Actuator 24 V" }, qpd.GetFamilyDescriptions());
		// The combined stream and its product codes go back onto the valve, so the insert below
		// makes the combined family H3V+ACT with the type H3V-20+ACT-24.
		valve.QpdMemoryStream = qpd;
		valve.ProductCodeAll = qpd.GetFamilyProductCodeAll();
		valve.GetSelectedVariant().ProductCodeAll = qpd.GetVariantProductCodeAll(valveId);

		Application app = new Application();
		Document project = ProjectWithSystems(app, out _);
		// The one queued point is where the combined valve is placed.
		app.m_picks.Enqueue("3,4,0");
		Assert.True(new RevitPipingProductService(app, OnPlan(project), valve, string.Empty).AddProduct(out _, false));

		FamilyInstance placed = project.Elements<FamilyInstance>().Single();
		Assert.Equal(("H3V+ACT", "H3V-20+ACT-24"), (placed.Symbol.Family.Name, placed.Symbol.Name));
		Assert.Equal(new XYZ(3, 4, 0).ToString(), ((LocationPoint)placed.Location).Point.ToString());
	}
}
