// The shunt and fire-seal jobs of part 002 below the configurator (its answers are the samples' selection files)
// and the rules they rest on: the shunt's XML kept in the element with the live values of its parameters and
// connectors, the primary and secondary circuits of the shunt's connectors, the provisions read with their MEP and
// structural elements, and the fire seals sized and placed in them with their JSON metadata.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Provision;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.Shunt;
using Newtonsoft.Json;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;
using Xunit;

public class ShuntProvisionTests
{
	private static string Sample(string name)
	{
		return Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "samples", name);
	}

	private static Guid SharedGuid(string name)
	{
		return new Guid(File.ReadLines(Path.Combine(AppContext.BaseDirectory, "BelviLixSharedParameters.txt"))
			.Select(line => line.Split('\t')).First(p => p[0] == "PARAM" && p[2] == name)[1]);
	}

	private static Parameter Shared(Element element, string name, ForgeTypeId spec, StorageType storage, object value)
	{
		Parameter p = element.AddParameter(new Parameter(new ExternalDefinition(name, SharedGuid(name), spec), storage, false));
		p.SetInternal(value);
		return p;
	}

	private static UIDocument OnPlan(Document project)
	{
		return new UIDocument(project) { ActiveView = project.Elements<ViewPlan>().First() };
	}

	private static void Customer()
	{
		CustomerData.CreateCustomerData("Ventora", "<customer-id>", "Ventora tests", "1.0.0.0", "<application-id>", "configurator",
			"<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>");
		PlatformSettings.Set(new PlatformSettings { Platform = "Revit", BelviLix = true });
	}

	// ---- shunt ----

	/// <summary>
	/// A heating network: primary supply 70 °C and return 40 °C, secondary supply 35 °C and return 30 °C, each system with
	/// one pipe (its total pressure and flow as the piping calculation left them).
	/// </summary>
	internal static Document ShuntProject(Application app)
	{
		Document doc = app.NewProject();
		using (Transaction t = new Transaction(doc, "Heating network"))
		{
			t.Start();
			ElementId level = doc.Elements<Level>().First().Id;
			ElementId pipeType = PipeType.Create(doc, "Steel").Id;
			void Circuit(string name, MEPSystemClassification classification, double celsius, double y, double pressurePa, double flowLs)
			{
				PipingSystemType type = doc.AddElement(new PipingSystemType { m_name = name, m_classification = classification, m_fluidTemperature = celsius + 273.15 });
				PipingSystem.Create(doc, type.Id, name);
				Pipe pipe = Pipe.Create(doc, type.Id, pipeType, level, new XYZ(0, y, 0), new XYZ(10, y, 0));
				pipe.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_PARAM).SetInternal(UnitUtils.ConvertToInternalUnits(flowLs, UnitTypeId.LitersPerSecond));
				Shared(pipe, "PipingTotalPressure", SpecTypeId.PipingPressure, StorageType.Double, UnitUtils.ConvertToInternalUnits(pressurePa, UnitTypeId.Pascals));
			}
			Circuit("Primary supply", MEPSystemClassification.SupplyHydronic, 70, 0, 60000, 0.3);
			Circuit("Primary return", MEPSystemClassification.ReturnHydronic, 40, 1, 30000, 0.3);
			Circuit("Secondary supply", MEPSystemClassification.SupplyHydronic, 35, 3, 52000, 0.5);
			Circuit("Secondary return", MEPSystemClassification.ReturnHydronic, 30, 4, 47000, 0.5);
			t.Commit();
		}
		return doc;
	}

	private static PipingSystem System(Document doc, string name)
	{
		return doc.Elements<PipingSystem>().First(s => s.Name == name);
	}

	/// <summary>The configurator's answer for the project's circuits (the sample selection, its database beside it).</summary>
	private static BelviLix.Plugins.Models.Shunt.Shunt Answer(Document doc, string file)
	{
		BelviLix.Plugins.Models.Shunt.Shunt shunt;
		using (var reader = new StreamReader(Sample(Path.Combine("shunt", file))))
			shunt = (BelviLix.Plugins.Models.Shunt.Shunt)new XmlSerializer(typeof(BelviLix.Plugins.Models.Shunt.Shunt)).Deserialize(reader);
		shunt.QpdFileName = Sample(Path.Combine("shunt", shunt.QpdFileName));
		shunt.PrimCircuit.SystemId1 = System(doc, "Primary supply").UniqueId;
		shunt.PrimCircuit.SystemId2 = System(doc, "Primary return").UniqueId;
		shunt.SecCircuit.SystemId1 = System(doc, "Secondary supply").UniqueId;
		shunt.SecCircuit.SystemId2 = System(doc, "Secondary return").UniqueId;
		return shunt;
	}

	private static ShuntRevitService Service(Application app, UIDocument uiDoc)
	{
		var service = new ShuntRevitService(new UIControlledApplication(app));
		service.Initialize(app, uiDoc);
		return service;
	}

	private static double Value(Element element, string name, ForgeTypeId unit)
	{
		Parameter p = element.Parameters.Cast<Parameter>().FirstOrDefault(x => x.Definition.Name == name)
			?? (element as FamilyInstance)?.Symbol.Parameters.Cast<Parameter>().First(x => x.Definition.Name == name);
		return p.StorageType == StorageType.Integer ? p.AsInteger() : UnitUtils.ConvertFromInternalUnits(p.AsDouble(), unit);
	}

	private static FamilyInstance InsertedShunt(Application app, Document doc, UIDocument uiDoc)
	{
		app.m_picks.Enqueue("5,2,0");
		Assert.True(Service(app, uiDoc).InsertShunt(Answer(doc, "shunt-SH25.xml")));
		return doc.Elements<FamilyInstance>().Single();
	}

	[Fact]
	public void ConfiguredShuntBecomesAFamilyPlacedWithItsDataSystemsAndXml()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		FamilyInstance shunt = InsertedShunt(app, doc, OnPlan(doc));

		Assert.Equal("SH-25", shunt.Symbol.Family.Name);
		Assert.Equal("SH-25-K4-CB", shunt.Symbol.Name);
		Assert.Equal(new XYZ(5, 2, 0).ToString(), ((LocationPoint)shunt.Location).Point.ToString());
		Assert.Equal(0.25, Value(shunt, "MC_FIInCCHflow", UnitTypeId.LitersPerSecond), 6);
		Assert.Equal(0.5, Value(shunt, "MC_FIInCCWflow", UnitTypeId.LitersPerSecond), 6);
		Assert.Equal(5000, Value(shunt, "MC_DPV103", UnitTypeId.Pascals), 6);
		Assert.Equal(4, Value(shunt, "MC_KV_REQUIRED", UnitTypeId.General), 6);
		// Balancing valve of Kv 2.5 at the smallest drop: 0.25 l/s = 0.9 m³/h, (0.9 / 2.5)² bar = 12.96 kPa.
		Assert.Equal(12.96, Value(shunt, "MC_DPV103_MIN", UnitTypeId.Kilopascals), 6);
		Assert.Equal(0, Value(shunt, "MC_VALVE_CONF", UnitTypeId.General));

		var stored = new ElementSettings(shunt, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings)).GetValue("ShuntDimensioningXml");
		Assert.Contains("<ProductCode>SH-25-K4-CB</ProductCode>", stored);

		// The primary connectors are in the primary systems, the secondary ones in the secondary systems.
		var systems = shunt.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToDictionary(c => c.Description, c => c.MEPSystem?.Name);
		Assert.Equal("Primary supply", systems["331"]);
		Assert.Equal("Primary return", systems["361"]);
		Assert.Equal("Secondary supply", systems["332"]);
		Assert.Equal("Secondary return", systems["362"]);
	}

	private class PickingShuntApplication : ShuntRevitApplication
	{
		public BelviLix.Plugins.Models.Shunt.Shunt Pick() { return ShuntSelection("Select the shunt"); }
	}

	[Fact]
	public void PickedShuntIsReadBackFromItsXmlWithTheLiveValuesOfItsParametersAndConnectors()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		UIDocument uiDoc = OnPlan(doc);
		FamilyInstance placed = InsertedShunt(app, doc, uiDoc);
		using (Transaction t = new Transaction(doc, "Live values"))
		{
			t.Start();
			placed.SetPrimaryFlow(0.4);
			placed.SetSecondaryPressureDrop(7000);
			t.Commit();
		}

		var application = new PickingShuntApplication();
		application.InitCommand(new ExternalCommandData(new UIApplication(app) { m_activeUIDocument = uiDoc }));
		app.m_picks.Enqueue(placed.Id.ToString());
		BelviLix.Plugins.Models.Shunt.Shunt shunt = application.Pick();

		Assert.Equal("SH-25", shunt.ProductId);
		Assert.Equal(placed.UniqueId, shunt.Handle);
		Assert.Equal(0.4, shunt.PrimCircuit.Flow_ls, 6);
		Assert.Equal(7000, shunt.SecCircuit.PressureDrop_pa, 6);
		Assert.Equal(System(doc, "Primary supply").UniqueId, shunt.PrimCircuit.SystemId1);
		Assert.Equal(System(doc, "Secondary return").UniqueId, shunt.SecCircuit.SystemId2);
		Assert.Equal(2.5, shunt.BValve.KvForMinDp);
	}

	[Fact]
	public void RecalculatedShuntOfAnotherProductReplacesTheUnitWhereItStood()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		UIDocument uiDoc = OnPlan(doc);
		FamilyInstance placed = InsertedShunt(app, doc, uiDoc);
		BelviLix.Plugins.Models.Shunt.Shunt old = Answer(doc, "shunt-SH25.xml");
		old.Handle = placed.UniqueId;

		Assert.True(Service(app, uiDoc).ReplaceShuntUnit(old, Answer(doc, "shunt-SH32.xml")));

		FamilyInstance replaced = doc.Elements<FamilyInstance>().Single();
		Assert.Equal("SH-32", replaced.Symbol.Family.Name);
		Assert.Equal(new XYZ(5, 2, 0).ToString(), ((LocationPoint)replaced.Location).Point.ToString());
		Assert.Equal("Primary supply", replaced.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Description == "331").MEPSystem.Name);
	}

	[Fact]
	public void SecondaryCircuitIsReadFromThePickedPipesAndPrimaryPressureIsWhatIsLeft()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		ShuntRevitService service = Service(app, OnPlan(doc));
		Pipe Of(string system) { return doc.Elements<Pipe>().First(p => p.MEPSystem.Name == system); }
		app.m_picks.Enqueue(Of("Secondary supply").Id.ToString());
		app.m_picks.Enqueue(Of("Secondary return").Id.ToString());

		SecondaryCircuit circuit = service.ReadSecCircuitPipeData(new List<BelviLixProjectSystem>(), new List<BelviLixProjectSystem>());

		Assert.Equal(0.5, circuit.Flow_ls, 6);
		Assert.Equal(5000, circuit.PressureDrop_pa, 6);
		Assert.Equal("35", circuit.TempSupply);
		Assert.Equal("30", circuit.TempReturn);
		Assert.Equal(System(doc, "Secondary return").UniqueId, circuit.SystemId2);

		var shunt = new BelviLix.Plugins.Models.Shunt.Shunt();
		shunt.PrimCircuit.DrivingPressure_Pa = 12000;
		service.UpdateShuntPressureReq(ref shunt, 30000);
		Assert.Equal(18000, shunt.PrimCircuit.DrivingPressure_Pa);
		service.UpdateShuntPressureReq(ref shunt, 10000);
		Assert.Equal(0, shunt.PrimCircuit.DrivingPressure_Pa);
	}

	[Fact]
	public void BalancingValvePressureDropsFollowTheFlowThroughItsKvs()
	{
		var valve = new BalancingValve { KvForMinDp = 1.8, KvForMaxDp = 0.9 };
		Assert.Equal(100, valve.CalcMinPressureDropWithKv(0.5), 9);
		Assert.Equal(400, valve.CalcMaxPressureDropWithKv(0.5), 9);
		Assert.Equal(0, new BalancingValve().CalcMinPressureDropWithKv(0.5));
	}
}
