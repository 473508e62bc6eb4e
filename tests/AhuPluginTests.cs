// The AHU add-ins below their WPF views (parts 004, 005, 006, 008 on the framework's AHU side and 002's AHU folder): the
// selection file a command reads, the dimensioning software's run through the plug-in UI program, the unit's inputs
// from the picked ductwork, the pairing and validation rules, the unit's drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.AHU;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.DorsaNia.ConnectionModule;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.AHU;
using BelviLix.Plugins.Revit.UI;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Updater;
using BelviLix.Plugins.TalneFen.ConnectionModule;
using Xunit;

public class AhuPluginTests
{
	/// <summary>
	/// Walks up from the test's base directory through each parent and returns the first
	/// combination that exists as a file or folder, so samples resolve however deep the build
	/// output sits; reaching the root without a match throws FileNotFoundException.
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

	private static CustomerData Customer(string manufacturer)
	{
		// A fresh GUID goes into the customer's name, so each call gives customer data that
		// differs from every earlier one.
		CustomerData customer = CustomerData.CreateCustomerData(manufacturer, "<customer-id>", manufacturer + " AHU test " + Guid.NewGuid().ToString("N"),
			"1.0", "app", "dimensioning", "<product-key>", null, null);
		// Platform settings are set globally on every call, so each later Customer call overwrites
		// what an earlier test set.
		PlatformSettings.Set(new PlatformSettings { Platform = "Revit", PlatformVersion = "2026" });
		return customer;
	}

	/// <summary>The known types the add-ins give their connector and import (006, 008).</summary>
	private static List<Type> KnownTypes()
	{
		// The project's known types are extended with the unit types, so serialization can read
		// both project and unit elements; AddRange appends to the list GetKnownTypes returned.
		List<Type> knownTypes = AhuProject.GetKnownTypes();
		knownTypes.AddRange(BelviLixAhu.GetKnownTypes());
		return knownTypes;
	}

	private static AhuConnection Duct(string systemType, string id, double flow, double pressureDrop)
	{
		// Every duct is a 600 by 400 connection at the origin with zero direction vectors; the id
		// serves both as the identifier and as SystemTypeID, and the name is "S" plus the id.
		AhuConnection c = new AhuConnection(id, systemType, "S" + id, 600, 400, new Point3D(), new Vector3D(), new Vector3D(), "duct")
			{ SystemTypeID = id, ConnectionStatus = true };
		c.Qv_ls = flow;
		c.Dp_Pa = pressureDrop;
		return c;
	}

	private static PluginAhu Unit(string name, params AhuConnection[] connections)
	{
		// Pressure rises of 400 Pa supply and 300 Pa extract are what the validation compares the
		// ductwork's needs against.
		PluginAhu unit = new PluginAhu { Name = name, PressureRiseSupply = 400, PressureRiseExtract = 300 };
		unit.Connections.AddRange(connections);
		return unit;
	}

	[Fact]
	public void PickedDuctSystemsBecomeTheUnitsConnectionsForTheDimensioningSoftware()
	{
		AirSides sides = new AirSides();
		// The two "sup" systems are folded into one supply connection: the expected result keeps
		// the larger flow, 1500 over 1400, and the larger drop, 180 over 120.
		sides.AddSystem("sup", MagiDefines.EWA_SystemType.EWAS_Supply, 1500, 120);
		sides.AddSystem("sup", MagiDefines.EWA_SystemType.EWAS_Supply, 1400, 180);
		sides.AddSystem("out", MagiDefines.EWA_SystemType.EWAS_OutdoorAir, 1500, 60);
		sides.AddSystem("ext", MagiDefines.EWA_SystemType.EWAS_Extract, 1450, 150);
		// A heating system is not an air stream, so it yields no connection in either result.
		sides.AddSystem("other", MagiDefines.EWA_SystemType.Heating_Supply, 1, 1);
		PluginAhu separate = new PluginAhu();
		// With true, outdoor air keeps its own drop: supply 180, outdoor 60, extract 150.
		separate.SetConfiguratorInputValues(sides, true);
		PluginAhu combined = new PluginAhu();
		// With false, the outdoor drop is added to the supply side: 180 + 60 = 240 for supply, 0
		// for outdoor, extract unchanged at 150.
		combined.SetConfiguratorInputValues(sides, false);

		// Each stream gets its fixed SystemTypeID: 221 supply, 231 outdoor, 241 extract.
		Assert.Equal(new[] { "supply 221 sup 1500 180", "outdoor 231 out 1500 60", "extract 241 ext 1450 150" },
			separate.Connections.Select(c => c.SystemType + " " + c.SystemTypeID + " " + c.SystemID + " " + c.Qv_ls + " " + c.Dp_Pa).ToArray());
		Assert.Equal(new[] { 240.0, 0.0, 150.0 }, combined.Connections.Select(c => c.Dp_Pa).ToArray());
	}

	[Fact]
	public void UnitsArePairedByTheAirStreamsTheyServe()
	{
		PluginAhu supplyUnit = Unit("supply", Duct("supply", "221", 1, 1), Duct("outdoor", "231", 1, 1));
		PluginAhu extractUnit = Unit("extract", Duct("extract", "241", 1, 1), Duct("exhaust", "251", 1, 1));
		List<PluginAhu> returned = new List<PluginAhu> { Unit("new supply", Duct("supply", "222", 1, 1)), Unit("new extract", Duct("extract", "242", 1, 1), Duct("exhaust", "252", 1, 1)) };

		// The supply unit's supply stream matches the returned unit that has supply, not the one
		// with extract and exhaust.
		Assert.Equal("new supply", AhuPluginApplication.FindPairBySystemType(supplyUnit, returned).Name);
		Assert.Equal("new extract", AhuPluginApplication.FindPairBySystemType(extractUnit, returned).Name);
		// With a single candidate, even a unit without connections gets that candidate back.
		Assert.Same(returned[0], AhuPluginApplication.FindPairBySystemType(new PluginAhu(), returned.Take(1).ToList()));
		// With two candidates and nothing to match on, no pair is found and null comes back.
		Assert.Null(AhuPluginApplication.FindPairBySystemType(new PluginAhu(), returned));
	}

	/// <summary>A unit whose ductwork is measured: airflow and pressure drop per connection number.</summary>
	private class MeasuredUnit : PluginAhu
	{
		/// <summary>
		/// Measured values are keyed by SystemTypeID; a connection without an entry makes the
		/// indexer throw KeyNotFoundException.
		/// </summary>
		public readonly Dictionary<string, double> Flows = new Dictionary<string, double>();
		public readonly Dictionary<string, double> Drops = new Dictionary<string, double>();

		public override double GetAirflowFromDuct(AhuConnection connection) { return Flows[connection.SystemTypeID]; }
		/// <summary>
		/// The result is never below the drop passed in: max(passed, measured).
		/// </summary>
		public override double GetPressureDropFromDuct(AhuConnection connection, double pressureDrop) { return Math.Max(pressureDrop, Drops[connection.SystemTypeID]); }
	}

	[Fact]
	public void ValidationWarnsOfAirflowAndPressureTheUnitIsNotDimensionedFor()
	{
		MeasuredUnit unit = new MeasuredUnit { Name = "AHU 1", PressureRiseSupply = 400, PressureRiseExtract = 300 };
		unit.Connections.AddRange(new[] { Duct("supply", "221", 1500, 180), Duct("outdoor", "231", 1500, 60), Duct("extract", "241", 1450, 150), Duct("exhaust", "251", 1450, 50) });
		// The exhaust connection is marked unconnected, and it has no measured values in either
		// dictionary.
		unit.Connections[3].ConnectionStatus = false;
		// Limits are calculated first, so the extract's DpMax set on the next line is not
		// overwritten by them.
		unit.CalculateDpMinMaxLimits();
		unit.Connections[2].Properties.GetProperty("DpMax_pa").Value = "100";
		// Every connection accepts 1400 to 1600 l/s, so only the extract flow of 1300 is reported;
		// the supply's 1600.3 is expected to pass without a message.
		unit.Connections.ForEach(c => { c.Properties.SetPropertyValue("AirFlowMin_ls", "Air flow min", 1400, "l/s"); c.Properties.SetPropertyValue("AirFlowMax_ls", "Air flow max", 1600, "l/s"); });
		unit.Flows["221"] = 1600.3; unit.Flows["231"] = 1500; unit.Flows["241"] = 1300;
		// Supply side need: 380 Pa supply plus 60 Pa outdoor = 440 Pa, above the 400 Pa supply
		// rise; extract need 150 Pa stays below 300 Pa.
		unit.Drops["221"] = 380; unit.Drops["231"] = 60; unit.Drops["241"] = 150;

		// False checks pressure per air side against the unit's rise; true checks each
		// connection's drop against its own Dp limits.
		List<string> perSide = unit.Validate(Customer("Solribex"), false);
		List<string> perConnection = unit.Validate(Customer("Solribex"), true);

		Assert.Equal(new[] { "Extract 241: the ductwork airflow 1300 l/s is outside 1400…1600 l/s of the unit AHU 1.",
			"The supply side ductwork needs 440 Pa, the unit AHU 1 gives 400 Pa." }, perSide.ToArray());
		// Per connection the extract drop of 150 Pa exceeds the DpMax of 100 set above, and the
		// side-level supply message is not produced.
		Assert.Equal(new[] { "Extract 241: the ductwork airflow 1300 l/s is outside 1400…1600 l/s of the unit AHU 1.",
			"Extract 241: the ductwork pressure drop 150 Pa is outside 0…100 Pa of the unit AHU 1." }, perConnection.ToArray());
	}

	[Fact]
	public void SelectionFileOfTheImportIsReadWithItsDrawing()
	{
		CustomerData customer = Customer("Solribex");
		// The unit comes back typed by the known types, carrying the customer data that was passed
		// in.
		AhuProject project = AhuPluginApplication.ReadSelectionFile(Repo("samples/ahu/solribex-unit.xml"), customer, KnownTypes());

		Assert.Equal("Solribex project", project.ID);
		BelviLixAhu unit = Assert.IsType<BelviLixAhu>(project.Ahus.Single());
		Assert.Equal("Solribex AHU", unit.MagiPartType);
		Assert.Same(customer, unit.CustomerData);
		Assert.Equal(new[] { "221", "231", "241", "251" }, unit.Connections.Select(c => c.SystemTypeID).ToArray());
		Assert.IsType<BelviLixAhuConnection>(unit.Connections[0]);
		// The connection's position in the main part's coordinates is read from the file: 3000 on
		// X.
		Assert.Equal(3000.0, unit.Connections[0].PositionInMainPartCS.X);
		BelviLixAhuComponent silencer = Assert.IsType<BelviLixAhuComponent>(unit.Childs.Single());
		Assert.True(silencer.IsComponent);
		Assert.Equal("400", unit.Connections[0].Properties.GetProperty("DpMax_pa").Value);
		// The drawing is stored under the application's temporary folder, in a subfolder named by
		// the session GUID.
		string drawing = customer.GetApplicationTempFilePath(Path.Combine(customer.SessionGuid.ToString(), "solribex-unit.dxf"));
		// DxfFileName holds only the session-relative part of that path, with a backslash
		// separator.
		Assert.Equal(customer.SessionGuid + "\\solribex-unit.dxf", unit.DxfFileName);

		int nodes = 0;
		string model = null;
		// CreateGmModel reports the node count and a Base64-encoded model through its ref
		// arguments.
		Assert.True(new DxfService(drawing).CreateGmModel(ref nodes, ref model));
		Assert.Equal(5, nodes);
		Assert.Contains("<qmd_circle x=\"1500\" y=\"0\" z=\"500\"", Encoding.UTF8.GetString(Convert.FromBase64String(model)));
		// The setting is changed on the customer data and the next service run sees it: with
		// circles the drawing gives 5 nodes, without them 4.
		customer.DxfConverterSettings.DrawCircles = false;
		Assert.True(new DxfService(drawing).CreateGmModel(ref nodes, ref model));
		Assert.Equal(4, nodes);
		// A file that does not exist makes CreateGmModel return false, not throw.
		Assert.False(new DxfService(drawing + ".missing").CreateGmModel(ref nodes, ref model));
	}

	/// <summary>Runs a connector with the plug-in UI program answered up front (a selection file, or "cancel").</summary>
	private static AhuProject RunConnector(Func<AhuProject> run, string answer)
	{
		// The connector starts the plug-in UI program at this path, and the second variable
		// supplies its answer: a selection file or "cancel".
		Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", Repo("stubs/PluginUi/bin/Debug/PluginUi.exe"));
		Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", answer);
		try
		{
			// The run happens inside try so the finally block clears both variables even when it
			// throws, and later tests start without them.
			return run();
		}
		finally
		{
			Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE", null);
			Environment.SetEnvironmentVariable("BELVILIX_PLUGIN_UI", null);
		}
	}

	[Fact]
	public void DimensioningSoftwareSelectionComesBackAsTheProjectsUnits()
	{
		CustomerData customer = Customer("Solribex");
		TalneFenWebConnectorModule talneFen = new TalneFenWebConnectorModule(KnownTypes());
		AhuProject sent = new AhuProject();
		sent.Ahus.Add(Unit("placeholder", Duct("supply", "221", 1500, 120), Duct("extract", "241", 1450, 150)));
		// The out value starts null so the asserts show that the connector set it in each run.
		bool? done = null;
		// Inserting sends a placeholder unit and gets the unit of the selection file back, named
		// and tied to the project in that file.
		AhuProject project = RunConnector(() => talneFen.OpenDimensioningSoftware(sent, ConnectionMode.InsertAHU, out done), Repo("samples/ahu/solribex-unit.xml"));

		Assert.True(done);
		BelviLixAhu unit = Assert.IsType<BelviLixAhu>(project.Ahus.Single());
		Assert.Equal("Solribex AHU 1500", unit.Name);
		Assert.Equal("Solribex project", unit.ParentID);
		Assert.Equal("Solribex", unit.Vendor);
		Assert.Equal(customer.SessionGuid + "\\solribex-unit.dxf", unit.DxfFileName);
		// The drawing file is written to the session folder, matching the relative DxfFileName.
		Assert.True(File.Exists(customer.GetApplicationTempFilePath(Path.Combine(customer.SessionGuid.ToString(), "solribex-unit.dxf"))));
		// The extract connection's DpMax of 300 is read from the returned unit's connection 241.
		Assert.Equal("300", unit.Connections.Single(c => c.SystemTypeID == "241").Properties.GetProperty("DpMax_pa").Value);

		// A "cancel" answer yields no project and sets the out value to false.
		Assert.Null(RunConnector(() => talneFen.OpenDimensioningSoftware(sent, ConnectionMode.UpdateAHU, out done), "cancel"));
		Assert.False(done);

		// The result is unused; the call is kept for what creating customer data and setting the
		// platform settings do as it runs.
		Customer("Dorritor");
		DorsaNiaWebConnectorModule dorsaNia = new DorsaNiaWebConnectorModule("Dorritor ASTRA", KnownTypes());
		project = RunConnector(() => dorsaNia.OpenDimensioningSoftware(sent, ConnectionMode.Insert, out done), Repo("samples/ahu/dorritor-unit.xml"));
		Assert.True(done);
		Assert.Equal("ASTRA project", project.ID);
		// This vendor's selection gives no drawing, so DxfFileName is an empty string rather than
		// null.
		Assert.Equal(string.Empty, project.Ahus.Single().DxfFileName);
		Assert.Equal("Dorritor", project.Ahus.Single().Vendor);
	}

	/// <summary>The project with a supply, return, outdoor and exhaust air system, on its floor plan.</summary>
	private static UIDocument ProjectWithDuctSystems(Application app)
	{
		Document project = app.OpenDocumentFile(Repo("samples/project-with-duct-systems.xml"));
		// The first plan view is made active, since placing and picking work in the active view.
		return new UIDocument(project) { ActiveView = project.Elements<ViewPlan>().First() };
	}

	/// <summary>The project's duct systems as the platform offers them to the install dialog.</summary>
	private static List<BelviLixProjectSystem> Systems(Document project)
	{
		// The four system names of the sample project map to their air stream kinds; a system with
		// any other name makes the indexer throw.
		Dictionary<string, MagiDefines.EWA_SystemType> kinds = new Dictionary<string, MagiDefines.EWA_SystemType>
		{
			{ "Supply Air 1", MagiDefines.EWA_SystemType.EWAS_Supply }, { "Outdoor Air 1", MagiDefines.EWA_SystemType.EWAS_OutdoorAir },
			{ "Return Air 1", MagiDefines.EWA_SystemType.EWAS_Extract }, { "Exhaust Air 1", MagiDefines.EWA_SystemType.EWAS_Exhaust },
		};
		// Pipe system type is left undefined because only duct systems are offered.
		return project.Elements<MechanicalSystem>().Select(m => new BelviLixProjectSystem(m.UniqueId, m.Name, kinds[m.Name], BelviLix.Plugins.Utils.PipeSystemType.Undefined_PST)).ToList();
	}

	/// <summary>The unit of the selection file, confirmed in the install dialog with each connection joined to its system.</summary>
	private static BelviLixAhu ConfirmedUnit(Application app, UIDocument uiDoc, CustomerData customer)
	{
		AhuProject project = AhuPluginApplication.ReadSelectionFile(Repo("samples/ahu/solribex-unit.xml"), customer, KnownTypes());
		InstallViewModel dialog = new InstallViewModel(PluginPlatform.Revit, Systems(uiDoc.Document), project, InstallViewMode.Import, true, true);
		// Install is refused until each connection has a system chosen.
		Assert.False(dialog.CanInstall);
		foreach (ConnectionSystemViewModel connection in dialog.AhusAndComponentsVM[0].Connections)
			connection.SelectedSystem = connection.Systems.Single();
		Assert.True(dialog.CanInstall);
		BelviLixAhu unit = (BelviLixAhu)dialog.AhusAndComponentsVM[0].Ahu;
		// The command data must be attached before Install, which places the unit in that
		// document.
		unit.AddRevitCommandData(uiDoc, app);
		return unit;
	}

	[Fact]
	public void SelectedUnitIsInstalledWithItsComponentJoinedToTheDuctSystems()
	{
		Application app = new Application();
		UIDocument uiDoc = ProjectWithDuctSystems(app);
		BelviLixAhu unit = ConfirmedUnit(app, uiDoc, Customer("Solribex"));
		// Pick answers are queued in the order Install asks for them.
		app.m_picks.Enqueue("0,0,0");
		app.m_picks.Enqueue("20,0,0");

		Assert.True(unit.Install());

		Document project = uiDoc.Document;
		FamilyInstance placed = unit.Instance;
		Assert.Equal("SOL-1500", placed.Symbol.Name);
		Assert.Equal("400 Pa", placed.LookupParameter("Pressure rise, supply").AsValueString());
		Assert.Equal("1500 L/s", placed.LookupParameter("Supply 1 Air flow").AsValueString());
		// Every duct system now has the placed unit as its base equipment.
		foreach (MechanicalSystem system in project.Elements<MechanicalSystem>())
			Assert.Equal(placed.Id, system.BaseEquipmentConnector.Owner.Id);
		FamilyInstance silencer = project.Elements<FamilyInstance>().Single(i => i.Symbol.Name.StartsWith("SIL-600x400"));
		// ComponentId links the unit's child to the placed silencer instance.
		Assert.Equal(silencer.Id, ((BelviLixAhuComponent)unit.Childs.Single()).ComponentId);
		Assert.Equal("900 mm", silencer.LookupParameter("Length").AsString());
		// The unit is stored as XML on the placed instance and read back with the unit's known
		// types.
		BelviLixAhu stored = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(Welvidor.RevitCommonUtils.CPluginAhuCreator.getXmlData(placed), BelviLixAhu.GetKnownTypes().ToArray());
		Assert.Equal("Solribex AHU 1500", stored.Name);
		// The stored unit's own SystemID is "NOT IN USE".
		Assert.Equal("NOT IN USE", stored.SystemID);
	}

	/// <summary>The unit installed into the project, with a duct drawn from each of its four openings in the opening's
	/// system; the supply duct carries the given airflow, the others what the unit was dimensioned for.</summary>
	private static BelviLixAhu InstalledAndConnected(Application app, UIDocument uiDoc, CustomerData customer, double supplyFlow)
	{
		BelviLixAhu unit = ConfirmedUnit(app, uiDoc, customer);
		app.m_picks.Enqueue("0,0,0");
		app.m_picks.Enqueue("20,0,0");
		Assert.True(unit.Install());
		// Component ids are set after Install, once the children have been placed.
		unit.SetComponentIds();
		Document project = uiDoc.Document;
		using (Transaction transaction = new Transaction(project, "Draw ducts"))
		{
			// Creating ducts and changing systems modifies the model, so it runs inside a started
			// transaction.
			transaction.Start();
			DuctType type = DuctType.Create(project, "Rectangular", ConnectorProfileType.Rectangular);
			foreach (Connector opening in unit.Instance.MEPModel.ConnectorManager.Connectors)
			{
				MEPSystem system = opening.MEPSystem;
				// Each duct runs 3 internal units (feet) out from the opening along the opening's
				// Z axis, in the opening's system type, on the first level.
				Autodesk.Revit.DB.Mechanical.Duct duct = Autodesk.Revit.DB.Mechanical.Duct.Create(project, system.GetTypeId(), type.Id, project.Elements<Level>().First().Id, opening.Origin, opening.Origin.Add(opening.CoordinateSystem.BasisZ.Multiply(3)));
				// The duct end nearest the opening is the one joined to it.
				Connector end = duct.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(opening.Origin)).First();
				end.ConnectTo(opening);
				ConnectorSet members = new ConnectorSet();
				foreach (Connector c in duct.ConnectorManager.Connectors) members.Insert(c);
				// Both duct ends are added so the whole duct belongs to the opening's system.
				system.Add(members);
				// Supply gets the caller's flow, return and exhaust 1450 l/s, outdoor 1500 l/s.
				double flow = system.Name == "Supply Air 1" ? supplyFlow : system.Name.StartsWith("Return") || system.Name.StartsWith("Exhaust") ? 1450 : 1500;
				// The flow parameter is stored in internal units, so l/s is converted first.
				duct.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM).Set(UnitUtils.ConvertToInternalUnits(flow, UnitTypeId.LitersPerSecond));
			}
			transaction.Commit();
		}
		return unit;
	}

	[Fact]
	public void ValidateChecksThePlacedUnitAgainstItsDuctwork()
	{
		Application app = new Application();
		UIDocument uiDoc = ProjectWithDuctSystems(app);
		CustomerData customer = Customer("Solribex");
		BelviLixAhu unit = InstalledAndConnected(app, uiDoc, customer, 1000);

		Assert.True(unit.IsConnectedToDucts());
		Assert.True(unit.IsCalculated());
		// 1000 l/s on supply lies below the unit's 1200 to 1800 l/s range, giving the only
		// message.
		Assert.Equal(new[] { "Supply 221: the ductwork airflow 1000 l/s is outside 1200…1800 l/s of the unit Solribex AHU 1500." }, unit.Validate(customer, false).ToArray());
		// Validation updates the connection from the ductwork: Qv_ls becomes the drawn 1000 l/s
		// and the name becomes the system's.
		Assert.Equal(1000.0, unit.Connections.Single(c => c.SystemTypeID == "221").Qv_ls, 6);
		Assert.Equal("Supply Air 1", unit.Connections.Single(c => c.SystemTypeID == "221").Name);
	}

	[Fact]
	public void ViewReadsTheUnitBackFromThePickedInstance()
	{
		Application app = new Application();
		UIDocument uiDoc = ProjectWithDuctSystems(app);
		CustomerData customer = Customer("Solribex");
		BelviLixAhu installed = InstalledAndConnected(app, uiDoc, customer, 1600);
		// The pick answer is the placed instance's element id, so the selection picks that
		// instance.
		app.m_picks.Enqueue(installed.Instance.Id.Value.ToString());

		BaseBelviLixAhu unit = BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, "Select Solribex air handling unit", false, customer, true).Single();

		Assert.Equal(installed.Instance.Id, unit.Instance.Id);
		Assert.Equal("Solribex AHU 1500", unit.Name);
		Assert.Equal("Silencer", unit.Childs.Single().Name);
		// The airflow is read from the connected ductwork, 1600 l/s, not from the stored unit.
		Assert.Equal(1600.0, unit.Connections.Single(c => c.SystemTypeID == "221").Qv_ls, 6);
		// Copying from itself succeeds and fills each connection's SystemID with the system's
		// UniqueId.
		Assert.True(unit.CopyConnectionSystems(unit));
		Assert.Equal(uiDoc.Document.Elements<MechanicalSystem>().Single(m => m.Name == "Supply Air 1").UniqueId, unit.Connections.Single(c => c.SystemTypeID == "221").SystemID);
	}

	[Fact]
	public void UpdateOfAnUnchangedUnitTakesTheNewDataOnThePlacedUnit()
	{
		Application app = new Application();
		UIDocument uiDoc = ProjectWithDuctSystems(app);
		CustomerData customer = Customer("Solribex");
		BelviLixAhu installed = InstalledAndConnected(app, uiDoc, customer, 1500);
		RevitAhuPluginApplication application = new RevitAhuPluginApplication { CustomerData = customer };
		// InitCommand needs the active document, so the UI application carries it before the
		// update runs.
		application.InitCommand(new ExternalCommandData(new UIApplication(app) { m_activeUIDocument = uiDoc }));
		AhuProject sent = application.CommandUpdateAhu(new List<BaseBelviLixAhu> { installed }, customer, true);
		AhuProject returned = AhuPluginApplication.ReadSelectionFile(Repo("samples/ahu/solribex-unit.xml"), customer, KnownTypes());
		// Only the supply pressure rise differs from the installed unit.
		returned.Ahus[0].PressureRiseSupply = 450;

		application.CommandUpdateAhuPost(sent, returned, customer);

		FamilyInstance unit = uiDoc.Document.Elements<FamilyInstance>().Single(i => i.Symbol.Name.StartsWith("SOL-1500"));
		// The same instance stays in place; only its parameter takes the new value of 450 Pa.
		Assert.Equal(installed.Instance.Id, unit.Id);
		Assert.Equal("450 Pa", unit.LookupParameter("Pressure rise, supply").AsValueString());
		Assert.Equal(UpdateActions.RevitParameterUpdate, returned.Ahus[0].UpdateAction);
	}

	[Fact]
	public void StartRegistersTheAhuServiceWithTheBelviLixAddIn()
	{
		McRevClientTests.StartBelviLix();
		CustomerData customer = Customer("Solribex");
		UIControlledApplication uiApp = new UIControlledApplication(new Application());
		RevitAhuPluginApplication application = new RevitAhuPluginApplication { CustomerData = customer };

		// OnStartup must succeed before the initialized event is raised; the AHU service is shared
		// after that event.
		Assert.Equal(Result.Succeeded, application.OnStartup(uiApp));
		uiApp.ControlledApplication.RaiseApplicationInitialized();

		Assert.Same(application.AhuService, AhuPluginApplication.AhuService);
		Assert.True(McRevApiClient.ApiAccessGranted);
		string productId = "ahu-1";
		// Adding a product through the service's API must give a result that passes its own
		// verification.
		Assert.True(application.AhuService.McRevApi.AddProductToDataset(new MemoryStream(new byte[] { 1 }), 5461072, "AHU", ref productId, "<attributes/>").VerifyBelviLixApiResult());
	}

	[Fact]
	public void UpdateCheckFindsNoNewerVersionOnTheUpdateServerAndTheCommandGoesOn()
	{
		// The update server is the folder at that path, given as a file URI.
		Environment.SetEnvironmentVariable(Updater.ServerSetting, new Uri(Repo("stubs/UpdateServer")).AbsoluteUri);
		try
		{
			Updater updater = new Updater(AppDomain.CurrentDomain.BaseDirectory, "mcrev", "TalneFen BelviLix Cloud Plugin for Revit", "TalneFen", false);
			Assert.Equal(new Version(1, 0, 0, 0), updater.GetLatest().Version);
			Assert.False(new RevitAhuPluginApplication().CheckForUpdates(updater));
			// A plug-in name unknown to the server gives no latest entry at all.
			Assert.Null(new Updater(AppDomain.CurrentDomain.BaseDirectory, "mcrev", "No such plug-in", "TalneFen", false).GetLatest());
		}
		finally
		{
			// The setting is cleared in finally so later tests do not read this server.
			Environment.SetEnvironmentVariable(Updater.ServerSetting, null);
		}
	}

	[Fact]
	public void ReplaceOfAChangedUnitPutsTheNewUnitWhereTheOldOneStood()
	{
		Application app = new Application();
		UIDocument uiDoc = ProjectWithDuctSystems(app);
		CustomerData customer = Customer("Solribex");
		BelviLixAhu installed = InstalledAndConnected(app, uiDoc, customer, 1500);
		ElementId oldId = installed.Instance.Id;
		XYZ oldPoint = ((LocationPoint)installed.Instance.Location).Point;
		AhuProject returned = AhuPluginApplication.ReadSelectionFile(Repo("samples/ahu/solribex-unit.xml"), customer, KnownTypes());
		PluginAhu changed = returned.Ahus[0];
		// A width change alone makes the pair differ for Compare.
		changed.Width = 1400;

		// Pairing still finds the changed unit, because it matches by air streams, not by size.
		Assert.Same(changed, AhuPluginApplication.FindPairBySystemType(installed, returned.Ahus));
		Assert.False(installed.Compare(changed));
		// What the update dialog's OK does with a modified pair (005 OpenUpdateDialog), then its install.
		changed.UpdateAction = UpdateActions.Modify;
		// Replace is called on the old unit with the changed one before the new unit is installed.
		installed.Replace(changed);
		((BelviLixAhu)changed).AddRevitCommandData(uiDoc, app);
		RevitAhuPluginApplication application = new RevitAhuPluginApplication { CustomerData = customer };
		// Installing removes the old instance, places the new one at its point and joins the
		// systems to it.
		Assert.True(application.InstallProduct(changed));

		FamilyInstance unit = ((BelviLixAhu)changed).Instance;
		Assert.NotEqual(oldId, unit.Id);
		Assert.Null(uiDoc.Document.GetElement(oldId));
		Assert.True(((LocationPoint)unit.Location).Point.IsAlmostEqualTo(oldPoint));
		Assert.Equal(unit.Id, uiDoc.Document.Elements<MechanicalSystem>().Single(m => m.Name == "Supply Air 1").BaseEquipmentConnector.Owner.Id);
	}

	[Fact]
	public void OpeningLeftWithoutASystemIsClosedWithAPlug()
	{
		Application app = new Application();
		UIDocument uiDoc = ProjectWithDuctSystems(app);
		CustomerData customer = Customer("Solribex");
		AhuProject project = AhuPluginApplication.ReadSelectionFile(Repo("samples/ahu/solribex-unit.xml"), customer, KnownTypes());
		// Insert mode is opened with different flags from the import dialog, and here leaving a
		// connection without a system still allows install.
		InstallViewModel dialog = new InstallViewModel(PluginPlatform.Revit, Systems(uiDoc.Document), project, InstallViewMode.Insert, false, true);
		foreach (ConnectionSystemViewModel connection in dialog.AhusAndComponentsVM[0].Connections.Where(c => c.Connection.SystemType != "exhaust"))
			connection.SelectedSystem = connection.Systems.Single();
		// The exhaust connection is left without a system.
		dialog.AhusAndComponentsVM[0].Connections.Single(c => c.Connection.SystemType == "exhaust").SelectedSystem = null;
		Assert.True(dialog.CanInstall);
		BelviLixAhu unit = (BelviLixAhu)dialog.AhusAndComponentsVM[0].Ahu;
		unit.AddRevitCommandData(uiDoc, app);
		app.m_picks.Enqueue("0,0,0");
		app.m_picks.Enqueue("20,0,0");

		Assert.True(unit.Install());

		FamilyInstance plug = uiDoc.Document.Elements<FamilyInstance>().Single(i => i.Symbol.FamilyName == BelviLix.AHU.Plug.FamilyName);
		Connector exhaust = unit.Instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single(c => c.DuctSystemType == DuctSystemType.ExhaustAir);
		// The opening without a system is closed by a plug family instance connected to it.
		Assert.True(new BelviLix.AHU.Plug().IsPlugged(exhaust));
		Assert.True(plug.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single().IsConnected);
		// The exhaust system gets no base equipment, since the opening joined a plug instead.
		Assert.Null(uiDoc.Document.Elements<MechanicalSystem>().Single(m => m.Name == "Exhaust Air 1").BaseEquipmentConnector);
	}

	[Fact]
	public void WebApplicationGetsTheUnitsValuesAsFormData()
	{
		WebApplicationViewModel viewModel = new WebApplicationViewModel { AirFlowSupply_ls = "1500", PressureDropSupply_Pa = "120", PostAction = "open", AhuID = "A 1", SpecialName = "lang", SpecialValue = "en" };

		// Fields appear in a fixed order, the space in the id is encoded as %20, and the special
		// name and value become one extra pair.
		Assert.Equal("airFlowSupply=1500&pressureDropSupply=120&postAction=open&ahuId=A%201&lang=en", Encoding.UTF8.GetString(viewModel.GetPostData(false)));
	}
}
