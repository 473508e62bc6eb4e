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
using BelviLix.Plugins.Application.Shunt;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Provision;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.ProvisionForVoid;
using BelviLix.Plugins.Revit.Shunt;
using Newtonsoft.Json;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;
using Xunit;

/// <summary>
/// The shunt tests build a heating project with four circuits, insert a configured shunt and read
/// it back. The provision tests build a wall crossed by a duct and a pipe with a provision around
/// each, then read those provisions and place fire seals in them. Every selection and point the
/// services ask for is taken from picks queued on the Application.
/// </summary>
public class ShuntProvisionTests
{
	/// <summary>
	/// Sample files sit in the samples folder three levels above the test binaries.
	/// </summary>
	private static string Sample(string name)
	{
		return Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "samples", name);
	}

	/// <summary>
	/// Reads the shared parameter file next to the test binaries. Each line is split on tabs, and
	/// the first PARAM row whose third column equals the name gives the GUID in its second column;
	/// First throws if the name is absent.
	/// </summary>
	private static Guid SharedGuid(string name)
	{
		return new Guid(File.ReadLines(Path.Combine(AppContext.BaseDirectory, "BelviLixSharedParameters.txt"))
			.Select(line => line.Split('\t')).First(p => p[0] == "PARAM" && p[2] == name)[1]);
	}

	/// <summary>
	/// Adds a shared parameter with that GUID and spec and sets its raw value; SetInternal takes
	/// internal units, so callers convert first.
	/// </summary>
	private static Parameter Shared(Element element, string name, ForgeTypeId spec, StorageType storage, object value)
	{
		Parameter p = element.AddParameter(new Parameter(new ExternalDefinition(name, SharedGuid(name), spec), storage, false));
		p.SetInternal(value);
		return p;
	}

	/// <summary>
	/// Services that select or place work on a UIDocument whose active view is the project's first
	/// plan.
	/// </summary>
	private static UIDocument OnPlan(Document project)
	{
		return new UIDocument(project) { ActiveView = project.Elements<ViewPlan>().First() };
	}

	/// <summary>
	/// Registers the customer data and platform settings; each plug-in test calls this first.
	/// </summary>
	internal static void Customer()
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
			// All pipes go on the first level.
			ElementId level = doc.Elements<Level>().First().Id;
			ElementId pipeType = PipeType.Create(doc, "Steel").Id;
			// Makes a system type whose fluid temperature is stored in kelvin (celsius + 273.15),
			// a system of that type, and one 10 ft pipe along X at the given y. The pipe carries
			// the flow and total pressure given here.
			void Circuit(string name, MEPSystemClassification classification, double celsius, double y, double pressurePa, double flowLs)
			{
				PipingSystemType type = doc.AddElement(new PipingSystemType { m_name = name, m_classification = classification, m_fluidTemperature = celsius + 273.15 });
				PipingSystem.Create(doc, type.Id, name);
				Pipe pipe = Pipe.Create(doc, type.Id, pipeType, level, new XYZ(0, y, 0), new XYZ(10, y, 0));
				// The flow is converted from l/s to internal units because SetInternal stores the
				// value as given.
				pipe.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_PARAM).SetInternal(UnitUtils.ConvertToInternalUnits(flowLs, UnitTypeId.LitersPerSecond));
				Shared(pipe, "PipingTotalPressure", SpecTypeId.PipingPressure, StorageType.Double, UnitUtils.ConvertToInternalUnits(pressurePa, UnitTypeId.Pascals));
			}
			// The primary pressures differ by 60000 − 30000 = 30000 Pa and the secondary ones by
			// 52000 − 47000 = 5000 Pa, which is the secondary pressure drop read back later.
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
		// First throws if no system has the name.
		return doc.Elements<PipingSystem>().First(s => s.Name == name);
	}

	/// <summary>The configurator's answer for the project's circuits (the sample selection, its database beside it).</summary>
	private static BelviLix.Plugins.Models.Shunt.Shunt Answer(Document doc, string file)
	{
		BelviLix.Plugins.Models.Shunt.Shunt shunt;
		// Deserialises the sample selection file named by the caller.
		using (var reader = new StreamReader(Sample(Path.Combine("shunt", file))))
			shunt = (BelviLix.Plugins.Models.Shunt.Shunt)new XmlSerializer(typeof(BelviLix.Plugins.Models.Shunt.Shunt)).Deserialize(reader);
		// The database name in the file is relative to the sample folder, so it is made absolute
		// before its text is read into Qpd.
		shunt.QpdFileName = Sample(Path.Combine("shunt", shunt.QpdFileName));
		shunt.Qpd = File.ReadAllText(shunt.QpdFileName);
		// The sample's system IDs are replaced by this document's UniqueIds, so both circuits
		// point at the four systems made above.
		shunt.PrimCircuit.SystemId1 = System(doc, "Primary supply").UniqueId;
		shunt.PrimCircuit.SystemId2 = System(doc, "Primary return").UniqueId;
		shunt.SecCircuit.SystemId1 = System(doc, "Secondary supply").UniqueId;
		shunt.SecCircuit.SystemId2 = System(doc, "Secondary return").UniqueId;
		return shunt;
	}

	private static ShuntRevitService Service(Application app, UIDocument uiDoc)
	{
		// Initialize must run with the application and UI document before the service is used.
		var service = new ShuntRevitService(new UIControlledApplication(app));
		service.Initialize(app, uiDoc);
		return service;
	}

	/// <summary>
	/// Reads a parameter by name from the instance, falling back to its type's parameters. An
	/// integer is returned as it is, and a double is converted from internal units to the given
	/// unit.
	/// </summary>
	private static double Value(Element element, string name, ForgeTypeId unit)
	{
		Parameter p = element.Parameters.Cast<Parameter>().FirstOrDefault(x => x.Definition.Name == name)
			?? (element as FamilyInstance)?.Symbol.Parameters.Cast<Parameter>().First(x => x.Definition.Name == name);
		return p.StorageType == StorageType.Integer ? p.AsInteger() : UnitUtils.ConvertFromInternalUnits(p.AsDouble(), unit);
	}

	private static FamilyInstance InsertedShunt(Application app, Document doc, UIDocument uiDoc)
	{
		// The point the insertion asks for, (5, 2, 0) in feet.
		app.m_picks.Enqueue("5,2,0");
		Assert.True(Service(app, uiDoc).InsertShunt(Answer(doc, "shunt-SH25.xml")));
		// Single also checks that the insertion placed exactly one family instance.
		return doc.Elements<FamilyInstance>().Single();
	}

	[Fact]
	public void ConfiguredShuntBecomesAFamilyPlacedWithItsDataSystemsAndXml()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		FamilyInstance shunt = InsertedShunt(app, doc, OnPlan(doc));

		// The family and type names come from the product code in the sample answer.
		Assert.Equal("SH-25", shunt.Symbol.Family.Name);
		Assert.Equal("SH-25-K4-CB", shunt.Symbol.Name);
		// Locations are compared as text, in the form XYZ.ToString prints them.
		Assert.Equal(new XYZ(5, 2, 0).ToString(), ((LocationPoint)shunt.Location).Point.ToString());
		Assert.Equal(0.25, Value(shunt, "MC_FIInCCHflow", UnitTypeId.LitersPerSecond), 6);
		// 0.5 l/s equals the flow given to the secondary pipes.
		Assert.Equal(0.5, Value(shunt, "MC_FIInCCWflow", UnitTypeId.LitersPerSecond), 6);
		// 5000 Pa equals the secondary supply pressure less the return pressure, 52000 − 47000.
		Assert.Equal(5000, Value(shunt, "MC_DPV103", UnitTypeId.Pascals), 6);
		Assert.Equal(4, Value(shunt, "MC_KV_REQUIRED", UnitTypeId.General), 6);
		// Balancing valve of Kv 2.5 at the smallest drop: 0.25 l/s = 0.9 m³/h, (0.9 / 2.5)² bar = 12.96 kPa.
		Assert.Equal(12.96, Value(shunt, "MC_DPV103_MIN", UnitTypeId.Kilopascals), 6);
		Assert.Equal(0, Value(shunt, "MC_VALVE_CONF", UnitTypeId.General));

		// The dimensioning XML is stored on the element under ShuntDimensioningXml, in the
		// element-settings schema.
		var stored = new ElementSettings(shunt, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings)).GetValue("ShuntDimensioningXml");
		Assert.Contains("<ProductCode>SH-25-K4-CB</ProductCode>", stored);

		// The primary connectors are in the primary systems, the secondary ones in the secondary systems.
		var systems = shunt.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToDictionary(c => c.Description, c => c.MEPSystem?.Name);
		// Connectors are keyed by Description, so ToDictionary needs each description on the shunt
		// to differ; a connector in no system maps to null.
		Assert.Equal("Primary supply", systems["331"]);
		Assert.Equal("Primary return", systems["361"]);
		Assert.Equal("Secondary supply", systems["332"]);
		Assert.Equal("Secondary return", systems["362"]);
	}

	[Fact]
	public void PressureIndependentValveKeepsItsPressureDropsInPascals()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		BelviLix.Plugins.Models.Shunt.Shunt answer = Answer(doc, "shunt-SH25.xml");
		// Valve type 2 with a minimum drop given in pascals: the 15000 Pa is kept and shown as 15
		// kPa, not computed from a Kv as the 12.96 kPa of the first test is.
		answer.CValve.Type = 2;
		answer.CValve.DPMinPa = 15000;
		app.m_picks.Enqueue("5,2,0");
		Assert.True(Service(app, OnPlan(doc)).InsertShunt(answer));

		Assert.Equal(15, Value(doc.Elements<FamilyInstance>().Single(), "MC_DPV103_MIN", UnitTypeId.Kilopascals), 6);
	}

	/// <summary>
	/// The subclass exposes ShuntSelection so the test can run the selection directly; the element
	/// it picks comes from the queued picks.
	/// </summary>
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
			// Values changed after placement, in their own transaction; the selection must return
			// these and not the answer's.
			placed.SetPrimaryFlow(0.4);
			placed.SetSecondaryPressureDrop(7000);
			t.Commit();
		}

		PickingShuntApplication application = ShuntCommand(app, uiDoc);
		// The selection consumes this id as the picked element.
		app.m_picks.Enqueue(placed.Id.ToString());
		BelviLix.Plugins.Models.Shunt.Shunt shunt = application.Pick();

		Assert.Equal("SH-25", shunt.ProductId);
		// The handle links the answer that is read back to the element's UniqueId.
		Assert.Equal(placed.UniqueId, shunt.Handle);
		// 0.4 l/s and 7000 Pa are the live values set above.
		Assert.Equal(0.4, shunt.PrimCircuit.Flow_ls, 6);
		Assert.Equal(7000, shunt.SecCircuit.PressureDrop_pa, 6);
		Assert.Equal(System(doc, "Primary supply").UniqueId, shunt.PrimCircuit.SystemId1);
		Assert.Equal(System(doc, "Secondary return").UniqueId, shunt.SecCircuit.SystemId2);
		// This is the same Kv of 2.5 that the first shunt test uses for the minimum drop.
		Assert.Equal(2.5, shunt.BValve.KvForMinDp);
	}

	/// <summary>The shunt application as the add-in's command makes it, on the document (its service made at start-up).</summary>
	private static PickingShuntApplication ShuntCommand(Application app, UIDocument uiDoc)
	{
		// The application gets its service from the static ShuntService, so that is assigned
		// before the application is made; Customer is called again after InitCommand.
		ShuntApplication.ShuntService = Service(app, uiDoc);
		var application = new PickingShuntApplication();
		application.InitCommand(new ExternalCommandData(new UIApplication(app) { m_activeUIDocument = uiDoc }));
		Customer();
		return application;
	}

	[Fact]
	public void CopyOfAShuntSavedInAnEarlierSessionHasItsValuesAndLeavesItsTypeUnchanged()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		BelviLix.Plugins.Models.Shunt.Shunt answer = Answer(doc, "shunt-SH25.xml");
		// A driving pressure and a valve position that must survive the save and the reopening.
		answer.PrimCircuit.DrivingPressure_Pa = 42000;
		answer.CValve.Position = 2;
		// The database it names was in the plug-in's temporary folder, which Revit's closing cleared.
		answer.QpdFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Shunts.qpd");
		app.m_picks.Enqueue("5,2,0");
		Assert.True(Service(app, OnPlan(doc)).InsertShunt(answer));
		// GetTempFileName creates the file, so SaveAs must be allowed to overwrite it.
		string saved = Path.GetTempFileName();
		doc.SaveAs(saved, new SaveAsOptions { OverwriteExistingFile = true });

		// A second Application opens the saved file as a later session.
		Application next = new Application();
		Document reopened = next.OpenDocumentFile(saved);
		FamilyInstance placed = reopened.Elements<FamilyInstance>().Single();
		// The copy command takes two picks: the shunt to copy, then the point (8, 2, 0) for the
		// copy.
		next.m_picks.Enqueue(placed.Id.ToString());
		next.m_picks.Enqueue("8,2,0");
		ShuntCommand(next, OnPlan(reopened)).CommandCopy();

		// The copy is the instance whose id differs from the original's.
		FamilyInstance copy = reopened.Elements<FamilyInstance>().Single(i => i.Id.Value != placed.Id.Value);
		Assert.Equal(new XYZ(8, 2, 0).ToString(), ((LocationPoint)copy.Location).Point.ToString());
		// The copy carries the 42000 Pa driving pressure even though the database folder named in
		// its data does not exist.
		Assert.Equal(42000, Value(copy, "MC_DPV103_p", UnitTypeId.Pascals), 6);
		// The original still reports valve location 2, read from the instance or else from its
		// type.
		Assert.Equal(2, Value(placed, "MC_VALVE_LOCATION", UnitTypeId.General));
	}

	[Fact]
	public void UnsetTemperatureDifferenceGivesTheSecondaryReturnOfTheSystem()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		UIDocument uiDoc = OnPlan(doc);
		FamilyInstance placed = InsertedShunt(app, doc, uiDoc);
		PickingShuntApplication application = ShuntCommand(app, uiDoc);
		app.m_picks.Enqueue(placed.Id.ToString());
		BelviLix.Plugins.Models.Shunt.Shunt shunt = application.Pick();
		var supplySystems = new List<BelviLixProjectSystem>();
		var returnSystems = new List<BelviLixProjectSystem>();
		// Both lists are filled through ref with the project's heating and cooling systems.
		application.GetHeatingAndCoolingSystems(ref supplySystems, ref returnSystems);

		// Given those lists, UpdateShuntData sets the secondary return temperature.
		ShuntApplication.ShuntService.UpdateShuntData(ref shunt, supplySystems, returnSystems);

		// "30" is the secondary return system's fluid temperature, 303.15 K less 273.15, as text.
		Assert.Equal("30", shunt.SecCircuit.TempReturn);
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
		// The handle names the placed unit that is to be replaced.
		old.Handle = placed.UniqueId;

		Assert.True(Service(app, uiDoc).ReplaceShuntUnit(old, Answer(doc, "shunt-SH32.xml")));

		// Single shows the old unit is gone; its successor stands at the old point, and its
		// connector 331 is in the primary supply system.
		FamilyInstance replaced = doc.Elements<FamilyInstance>().Single();
		Assert.Equal("SH-32", replaced.Symbol.Family.Name);
		Assert.Equal(new XYZ(5, 2, 0).ToString(), ((LocationPoint)replaced.Location).Point.ToString());
		Assert.Equal("Primary supply", replaced.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Description == "331").MEPSystem.Name);

		// A replacement whose product cannot be made leaves the unit standing.
		BelviLix.Plugins.Models.Shunt.Shunt unmade = Answer(doc, "shunt-SH25.xml");
		// With no database text and a file in a folder that does not exist, the product cannot be
		// made.
		unmade.Qpd = null;
		unmade.QpdFileName = Path.Combine(Path.GetTempPath(), "no-such-folder", "Shunts.qpd");
		// The first replacement made a new element, so the handle is moved to it.
		old.Handle = replaced.UniqueId;
		Assert.False(Service(app, uiDoc).ReplaceShuntUnit(old, unmade));
		// After the false return, the same element, matched by UniqueId, still stands.
		Assert.Equal(replaced.UniqueId, doc.Elements<FamilyInstance>().Single().UniqueId);
	}

	[Fact]
	public void SecondaryCircuitIsReadFromThePickedPipesAndPrimaryPressureIsWhatIsLeft()
	{
		Customer();
		Application app = new Application();
		Document doc = ShuntProject(app);
		ShuntRevitService service = Service(app, OnPlan(doc));
		// The first pipe in the named system.
		Pipe Of(string system) { return doc.Elements<Pipe>().First(p => p.MEPSystem.Name == system); }
		// The reading asks for the supply pipe first, then the return pipe.
		app.m_picks.Enqueue(Of("Secondary supply").Id.ToString());
		app.m_picks.Enqueue(Of("Secondary return").Id.ToString());

		// The lists of supply and return systems are passed empty.
		SecondaryCircuit circuit = service.ReadSecCircuitPipeData(new List<BelviLixProjectSystem>(), new List<BelviLixProjectSystem>());

		// 0.5 l/s is the flow set on the secondary pipes.
		Assert.Equal(0.5, circuit.Flow_ls, 6);
		// 52000 − 47000 = 5000 Pa between the supply and return total pressures.
		Assert.Equal(5000, circuit.PressureDrop_pa, 6);
		// The temperatures are the systems' kelvin values less 273.15, given as text: 35 and 30.
		Assert.Equal("35", circuit.TempSupply);
		Assert.Equal("30", circuit.TempReturn);
		Assert.Equal(System(doc, "Secondary return").UniqueId, circuit.SystemId2);

		var shunt = new BelviLix.Plugins.Models.Shunt.Shunt();
		shunt.PrimCircuit.DrivingPressure_Pa = 12000;
		// 30000 − 12000 = 18000: the driving pressure is what is left of the requirement after the
		// 12000 the shunt held.
		service.UpdateShuntPressureReq(ref shunt, 30000);
		Assert.Equal(18000, shunt.PrimCircuit.DrivingPressure_Pa);
		// 10000 is below the 18000 the shunt now holds, and the result stops at 0 instead of going
		// negative.
		service.UpdateShuntPressureReq(ref shunt, 10000);
		Assert.Equal(0, shunt.PrimCircuit.DrivingPressure_Pa);
	}

	[Fact]
	public void BalancingValvePressureDropsFollowTheFlowThroughItsKvs()
	{
		// The minimum drop uses KvForMinDp and the maximum drop uses KvForMaxDp.
		var valve = new BalancingValve { KvForMinDp = 1.8, KvForMaxDp = 0.9 };
		// 0.5 l/s = 1.8 m³/h, so Kv 1.8 gives (1.8 / 1.8)² bar = 1 bar = 100 kPa, and Kv 0.9 gives
		// (1.8 / 0.9)² = 4 bar = 400 kPa.
		Assert.Equal(100, valve.CalcMinPressureDropWithKv(0.5), 9);
		Assert.Equal(400, valve.CalcMaxPressureDropWithKv(0.5), 9);
		// A valve whose Kv values were never set gives 0.
		Assert.Equal(0, new BalancingValve().CalcMinPressureDropWithKv(0.5));
	}

	// ---- provisions for void and fire seals ----

	private static readonly ForgeTypeId Group = new ForgeTypeId("autodesk.parameter.group:mechanical-1.0.0");

	/// <summary>
	/// A concrete wall along Y at x = 10 ft (300 mm thick), crossed at 5 ft height by a round duct with 50 mm insulation
	/// (y = 0) and a pipe (y = 3 ft); a round horizontal provision for void in the wall around each of them, made for
	/// the wall and its duct or pipe.
	/// </summary>
	internal static Document ProvisionProject(Application app)
	{
		Document doc = app.NewProject();
		// The provision family starts from the geometry tests' template and becomes mechanical
		// equipment.
		Document family = app.NewFamilyDocument(GeometryTests.Template());
		using (Transaction t = new Transaction(family, "Provision for void family"))
		{
			t.Start();
			family.OwnerFamily.FamilyCategory = Category.GetCategory(family, BuiltInCategory.OST_MechanicalEquipment);
			FamilyManager manager = family.FamilyManager;
			// A type parameter (last argument false), set on the Round type below.
			FamilyParameter partType = manager.AddParameter("magiPartTypeId", Group, SpecTypeId.Int.Integer, false);
			// Shared instance parameters, with their GUIDs taken from the shared parameter file.
			foreach (string name in new[] { "ImpDiameter", "ImpLength", "RohaRadius" })
				manager.AddParameter(new ExternalDefinition(name, SharedGuid(name), SpecTypeId.Length), Group, true);
			foreach (string name in new[] { "MC_PROV_VOID_OWNER", "MC_CTRL_STATUS", "MC_FIRE_RATING_ID", "MC_REAL_ID", "MC_REAL_ID2", "AutomaticProvision" })
				manager.AddParameter(new ExternalDefinition(name, SharedGuid(name), SpecTypeId.String.Text), Group, true);
			manager.AddParameter(new ExternalDefinition("MC_PROVISION_LOCKED", SharedGuid("MC_PROVISION_LOCKED"), SpecTypeId.Int.Integer), Group, true);
			// The type must exist before Set, which writes to the current type.
			manager.NewType("Round");
			manager.Set(partType, 852);
			// Provisions finds the instances by this family name.
			family.OwnerFamily.Name = "Provision for void round";
			t.Commit();
		}

		Family pfvFamily = family.LoadFamily(doc);
		using (Transaction t = new Transaction(doc, "Wall, duct, pipe and provisions"))
		{
			t.Start();
			// The family's provision settings, version 3 and round horizontal; they give the read
			// provision its Type of Horizontal.
			var settings = new PFVFamilySettings(pfvFamily) { FamilyVersion = "3", FamilyType = PFVFamilySettings.FamilyTypes.RoundHorizontal };
			settings.SaveSettings();
			FamilySymbol pfvSymbol = pfvFamily.GetFamilySymbolIds().Select(id => (FamilySymbol)doc.GetElement(id)).First(symbol => symbol.Name == "Round");
			// A symbol must be active before instances of it are placed.
			pfvSymbol.Activate();

			Level level = doc.Elements<Level>().First();
			ElementId concrete = Material.Create(doc, "Concrete C30/37");
			var material = (Material)doc.GetElement(concrete);
			material.MaterialCategory = "Concrete";
			material.MaterialClass = "Concrete";
			// The density of 2400 kg/m³ is converted to internal units, and the provision's
			// structural element later reports it as 2400.
			material.StructuralAssetId = PropertySetElement.Create(doc, new StructuralAsset("Concrete", StructuralAssetClass.Concrete)
				{ Density = UnitUtils.ConvertToInternalUnits(2400, UnitTypeId.KilogramsPerCubicMeter) }).Id;
			// The wall stands on the line x = 10 from y = -10 to y = 10 and is 10 ft high.
			Wall wall = Wall.Create(doc, Line.CreateBound(new XYZ(10, -10, 0), new XYZ(10, 10, 0)), WallType.Create(doc, "Concrete 300", concrete).Id, level.Id, 10, 0, false, true);

			var ductSystem = doc.AddElement(new MechanicalSystemType { m_name = "Supply air", m_classification = MEPSystemClassification.SupplyAir });
			// A round duct along X at z = 5 from x = 0 to 20, crossing the wall at x = 10.
			Duct duct = Duct.Create(doc, ductSystem.Id, DuctType.Create(doc, "Round duct", ConnectorProfileType.Round).Id, level.Id, new XYZ(0, 0, 5), new XYZ(20, 0, 5));
			// 50 mm of insulation, given in feet.
			DuctInsulation.Create(doc, duct.Id, doc.AddElement(new DuctInsulationType { m_name = "Mineral wool 50" }).Id, 50 / 304.8);
			var pipeSystem = doc.AddElement(new PipingSystemType { m_name = "Heating supply", m_classification = MEPSystemClassification.SupplyHydronic });
			// The pipe runs parallel to the duct at y = 3 and crosses the wall the same way.
			Pipe pipe = Pipe.Create(doc, pipeSystem.Id, PipeType.Create(doc, "Steel").Id, level.Id, new XYZ(0, 3, 5), new XYZ(20, 3, 5));

			// The provision is 400 for the duct and 100 for the pipe.
			foreach (var (mep, diameter, y) in new (Element, double, double)[] { (duct, 400, 0), (pipe, 100, 3) })
			{
				// The insertion point is 150 mm, half the provision's 300 mm length, before the
				// wall line, so the provision's middle lies on x = 10.
				FamilyInstance pfv = doc.Create.NewFamilyInstance(new XYZ(10 - 150 / 304.8, y, 5), pfvSymbol, level, StructuralType.NonStructural);
				pfv.LookupParameter("ImpDiameter").Set(diameter / 304.8);
				pfv.LookupParameter("ImpLength").Set(300 / 304.8);
				pfv.LookupParameter("MC_PROV_VOID_OWNER").Set("HVAC");
				pfv.LookupParameter("MC_CTRL_STATUS").Set("Approved");
				pfv.LookupParameter("MC_FIRE_RATING_ID").Set("EI60");
				pfv.LookupParameter("AutomaticProvision").Set("Yes");
				// The elevation parameter is added to the instance at 5 ft, the height of the
				// crossings.
				pfv.AddBuiltIn(BuiltInParameter.RBS_GEOM_ELEVATION, "Elevation from Level", StorageType.Double, SpecTypeId.Length).SetInternal(5.0);
				// The source records the wall and the duct or pipe by UniqueId; reading the
				// provision resolves them.
				var source = new PFVElementSourceSettings(pfv) { Source = new PFVSource(new[] { wall.UniqueId }, new[] { mep.UniqueId }) };
				source.SaveSettings();
			}
			t.Commit();
		}
		return doc;
	}

	internal static ProvisionRevitService ProvisionService(Application app, Document doc)
	{
		var service = new ProvisionRevitService();
		// The service is initialised with a UI application whose active document shows the first
		// plan.
		service.Initialize(new UIApplication(app) { m_activeUIDocument = OnPlan(doc) });
		return service;
	}

	internal static List<FamilyInstance> Provisions(Document doc)
	{
		// Instances come in document order; the tests expect the duct's provision, made first, at
		// index 0.
		return doc.Elements<FamilyInstance>().Where(i => i.Symbol.Family.Name == "Provision for void round").ToList();
	}

	[Fact]
	public void PickedProvisionsAreReadWithTheirSizeCentreAndTheElementsTheyWereMadeFor()
	{
		Customer();
		Application app = new Application();
		Document doc = ProvisionProject(app);
		List<FamilyInstance> pfvs = Provisions(doc);
		app.m_picks.Enqueue(pfvs[0].Id.ToString());
		app.m_picks.Enqueue(pfvs[1].Id.ToString());

		ProvisionForVoids provisions = ProvisionService(app, doc).GetProvisions();

		// One provision is read per pick.
		Assert.Equal(2, provisions.Count);
		BelviLix.Plugins.Models.Provision.ProvisionForVoid duct = provisions[0];
		Assert.Equal("Horizontal", duct.Type);
		// Diameter 400 and length 300 mm are read from ImpDiameter and ImpLength.
		Assert.Equal(400, duct.Size.DiameterMm);
		Assert.Equal(300, duct.Size.LengthMm);
		Assert.Equal("EI60", duct.FireRating);
		// The text "Yes" in AutomaticProvision reads as true.
		Assert.True(duct.Automatic);
		// 3048 mm is 10 ft, the wall line: the location is the middle, half a length along +X from
		// the insertion point 150 mm before the wall.
		Assert.Equal(3048.0, duct.LocationMm.X);
		Assert.Equal(1, duct.Direction.X);
		MepElement mep = duct.MepElements.Single();
		Assert.Equal("OST_DuctCurves", mep.Category);
		// The duct's own diameter of 250 mm is read, not the provision's 400.
		Assert.Equal(250, mep.Size.DiameterMm);
		Assert.Equal(50, mep.Insulation.ThicknessMm);
		Assert.Equal(3048.0, mep.LocationMm.X);
		// The duct runs along X and the wall along Y; the angle read is 90.
		Assert.Equal(90, mep.AngleDeg);
		Assert.Equal(2400, duct.StructuralElements.Single().StructuralAsset.DensityKgM3, 6);
		// The pipe has no insulation, which is read as null rather than a zero thickness.
		Assert.Null(provisions[1].MepElements.Single().Insulation);

		// A structural element in no document: the void keeps neither list, not the MEP elements read before it.
		using (var t = new Transaction(doc, "Source"))
		{
			t.Start();
			// The source now names a wall that no element has, and the provision's MEP elements
			// are kept.
			new PFVElementSourceSettings(pfvs[1]) { Source = new PFVSource(new[] { "no-such-wall" }, pfvs[1].GetPfvSourceSettings().Source.MepElems) }.SaveSettings();
			t.Commit();
		}
		app.m_picks.Enqueue(pfvs[1].Id.ToString());
		BelviLix.Plugins.Models.Provision.ProvisionForVoid unread = ProvisionService(app, doc).GetProvisions().Single();
		// The unresolved wall empties both lists, not only the structural one.
		Assert.Empty(unread.MepElements);
		Assert.Empty(unread.StructuralElements);
	}

	[Fact]
	public void PickingNothingGivesNoProvisions()
	{
		Customer();
		Application app = new Application();
		Document doc = ProvisionProject(app);
		// With no picks queued, the result is null, not an empty collection.
		Assert.Null(ProvisionService(app, doc).GetProvisions());
	}

	internal static ProvisionProducts FireSeals(Document doc)
	{
		ProvisionProducts products;
		using (var reader = new StreamReader(Sample(Path.Combine("provision", "fire-seals.xml"))))
			products = (ProvisionProducts)new XmlSerializer(typeof(ProvisionProducts)).Deserialize(reader);
		List<FamilyInstance> pfvs = Provisions(doc);
		// The i-th product is tied to the i-th provision, in the order Provisions returns them;
		// more products than provisions would fail here.
		for (int i = 0; i < products.Count; i++)
			products.Products[i].UniqueId = pfvs[i].UniqueId;
		foreach (FamilyInfo info in products.FamilyInfo)
			info.FilePath = Sample(Path.Combine("provision", info.FilePath));
		return products;
	}

	[Fact]
	public void FireSealsArePlacedInTheProvisionsWithTheirSizeParametersAndProvisionData()
	{
		Customer();
		Application app = new Application();
		Document doc = ProvisionProject(app);
		ProvisionRevitService service = ProvisionService(app, doc);
		List<FamilyInstance> pfvs = Provisions(doc);
		app.m_picks.Enqueue(pfvs[0].Id.ToString());
		app.m_picks.Enqueue(pfvs[1].Id.ToString());
		ProvisionForVoids provisions = service.GetProvisions();

		// The returned map has one entry per family, whose value is the type of the last product
		// placed from that family.
		Dictionary<string, string> inserted = service.InsertProvisionProducts(false, provisions, FireSeals(doc), false);

		// One entry per family, with the type of its last product.
		Assert.Equal("FSC-100-300", inserted["Ventora fire seal round"]);
		List<FamilyInstance> seals = doc.Elements<FamilyInstance>().Where(i => i.Symbol.Family.Name == "Ventora fire seal round").ToList();
		// One seal is placed per provision.
		Assert.Equal(2, seals.Count);
		FamilyInstance seal = seals[0];
		Assert.Equal("FSC-400-300", seal.Symbol.Name);
		// The length of 300 mm and inner diameter of 350 mm come from the product's size.
		Assert.Equal(300, Value(seal, "Length", UnitTypeId.Millimeters), 6);
		Assert.Equal(350, Value(seal, "DiameterInner", UnitTypeId.Millimeters), 6);
		// The product code is also written to its own text parameter.
		Assert.Equal("FSC-400-300", seal.LookupParameter("Fire seal product code").AsString());
		// The seal's middle is the provision's: half its length further along the provision's axis.
		Assert.Equal(10, ((LocationPoint)seal.Location).Point.X, 6);
		// The provision takes the seal's size, relation and status, and is locked.
		Assert.Equal(200, UnitUtils.ConvertFromInternalUnits(pfvs[0].LookupParameter("RohaRadius").AsDouble(), UnitTypeId.Millimeters), 6);
		// The provision takes the seal's product code in MC_REAL_ID, the status Sealed in
		// MC_REAL_ID2, and 1 in MC_PROVISION_LOCKED.
		Assert.Equal("FSC-400-300", pfvs[0].LookupParameter("MC_REAL_ID").AsString());
		Assert.Equal("Sealed", pfvs[0].LookupParameter("MC_REAL_ID2").AsString());
		Assert.Equal(1, pfvs[0].LookupParameter("MC_PROVISION_LOCKED").AsInteger());

		// The seal carries the provision's data as JSON, stored under the customer's application
		// name.
		var metadata = JsonConvert.DeserializeObject<BelviLix.Plugins.Models.Provision.ProvisionForVoid>(seal.GetMetaData(CustomerSpecificData.XRecordApplicationName));
		// The metadata's UniqueId is the provision's, which links the seal to its void.
		Assert.Equal(pfvs[0].UniqueId, metadata.UniqueId);
		Assert.Equal(ProvisionInterface.Magi, metadata.MepElements.Single().Interface);
		// The insulation read from the duct is carried into the metadata.
		Assert.Equal(50, metadata.MepElements.Single().Insulation.ThicknessMm);
	}

	[Fact]
	public void FireSealShapeFollowsTheSizesItsProductGives()
	{
		// Builds an MEP product, or a reservation product when mep is false, with the given size.
		ProvisionProduct Seal(bool mep, ProvisionProductSize size) { return new ProvisionProduct { IsMepProduct = mep, IsReservationProduct = !mep, Size = size }; }
		var round = Seal(true, new ProvisionProductSize { LengthMm = 300, DiameterInnerMm = 350, DiameterOuterMm = 400 });
		// Length plus inner and outer diameter make a valid circular MEP seal, but not a
		// rectangular one with a round opening.
		Assert.True(round.IsValidCircular);
		Assert.False(round.IsValidRectangularCircular);
		// A reservation product needs only the length and the outer diameter.
		Assert.True(Seal(false, new ProvisionProductSize { LengthMm = 300, DiameterOuterMm = 400 }).IsValidCircularRes);
		var split = new ProvisionProductSize { LengthMm = 300, WidthInnerMm = 400, WidthOuterMm = 500, HeightInnerTopMm = 100, HeightInnerBottomMm = 100, HeightOuterTopMm = 150, HeightOuterBottomMm = 150 };
		// Widths with separate top and bottom heights are valid for both kinds, but not as the
		// legacy rectangle.
		Assert.True(Seal(true, split).IsValidRectangular);
		Assert.True(Seal(false, split).IsValidRectangularRes);
		Assert.False(Seal(true, split).IsValidRectangularLegacy);
		// The legacy rectangle takes single inner and outer heights instead.
		Assert.True(Seal(true, new ProvisionProductSize { LengthMm = 300, WidthInnerMm = 400, HeightInnerMm = 200, WidthOuterMm = 500, HeightOuterMm = 300 }).IsValidRectangularLegacy);
		// An inner diameter inside an outer rectangle that has top and bottom heights is valid as
		// a rectangle with a round opening.
		Assert.True(Seal(true, new ProvisionProductSize { LengthMm = 300, DiameterInnerMm = 110, WidthOuterMm = 300, HeightOuterMm = 300, HeightOuterTopMm = 150, HeightOuterBottomMm = 150 }).IsValidRectangularCircular);
		// Without LengthMm, the same diameters are not a valid circular seal.
		Assert.False(Seal(true, new ProvisionProductSize { DiameterInnerMm = 350, DiameterOuterMm = 400 }).IsValidCircular);
	}
}
