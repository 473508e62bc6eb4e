// The Novagg AHU import of part 003 (below its file dialog) and the rules it rests on: reading the .nvcd file into
// families (CAhuFamilyCreator), the connector roles and the systems the units can be attached to (CAhuSystems).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Welvidor.Ixsabex;
using Welvidor.RevitCommonUtils;
using Xunit;

public class AhuImportTests
{
	/// <summary>
	/// One duct connection as the .nvcd file writes it. The size is fixed at 500 x 300 mm and the
	/// normal at +Z. Position and direction are comma-separated texts, position in mm.
	/// </summary>
	private static string Connection(string id, int systemType, string position, string direction, double flow, double pressureDrop)
	{
		return "<DuctConnection><ConnectionId>" + id + "</ConnectionId><SystemType>" + systemType + "</SystemType><Dimension_mm>500,300,0</Dimension_mm>" +
			"<Position_mm>" + position + "</Position_mm><Direction>" + direction + "</Direction><Normal>0,0,1</Normal>" +
			"<Flow_ls>" + flow + "</Flow_ls><PressureDrop_pa>" + pressureDrop + "</PressureDrop_pa></DuctConnection>";
	}

	/// <summary>
	/// One unit block. Its geometry is a 3000 x 1200 x 1500 mm box, and ProductId and ProductCode
	/// are given separately so the test can tell them apart.
	/// </summary>
	private static string Block(string productId, string productCode, string connections)
	{
		return "<Block><AppName>Novagg</AppName><BlockId>B</BlockId><ProductId>" + productId + "</ProductId><ProductCode>" + productCode + "</ProductCode>" +
			"<Description>Unit " + productCode + "</Description><UnitSize>10</UnitSize>" +
			"<Geometry><CGmModel><qmd_box nz='1' ax='1' length='3000' width='1200' height='1500'/></CGmModel></Geometry>" +
			"<DuctConnections>" + connections + "</DuctConnections></Block>";
	}

	/// <summary>A unit with its four connections: supply and extract at one end, outdoor and exhaust at the other.</summary>
	private static readonly string FourConnections =
		Connection("SUP", 51, "3000,300,1100", "1,0,0", 800, 120) + Connection("EXT", 52, "3000,900,400", "1,0,0", 750, 110) +
		Connection("ODA", 53, "0,300,1100", "-1,0,0", 800, 90) + Connection("EHA", 54, "0,900,400", "-1,0,0", 750, 95);

	/// <summary>
	/// Each call writes a new temporary file wrapped in a Novagg root element, and returns its
	/// path.
	/// </summary>
	private static string NvcdFile(string blocks)
	{
		string path = Path.GetTempFileName();
		File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Novagg>" + blocks + "</Novagg>");
		return path;
	}

	/// <summary>
	/// The templates are looked up in the folder that holds the template file GeometryTests uses.
	/// </summary>
	private static string TemplateFolder { get { return Path.GetDirectoryName(GeometryTests.Template()); } }

	private static UIDocument OnPlan(Document project)
	{
		return new UIDocument(project) { ActiveView = project.Elements<ViewPlan>().First() };
	}

	[Fact]
	public void NovaggFileBecomesPlacedUnitsWithDuctConnectorsAndTelemetry()
	{
		Application app = new Application();
		Document project = app.NewProject();
		UIDocument uiDoc = OnPlan(project);
		app.m_picks.Enqueue("0,0,0");
		app.m_picks.Enqueue("20,0,0");
		// The telemetry file gets lines appended across runs. Only the lines added after this
		// count belong to this test.
		string telemetry = Path.Combine(Path.GetTempPath(), "BelviLixTelemetry", "<telemetry-client-id>.log");
		int eventsBefore = File.Exists(telemetry) ? File.ReadAllLines(telemetry).Length : 0;

		using (CMcConn conn = new CMcConn())
		{
			Assert.True(conn.checkValidView(uiDoc));
			Assert.True(conn.initialize());
			// What selectImportFile leaves behind once the user has picked the file.
			typeof(CMcConn).GetField("m_xmlFilePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(conn,
				NvcdFile(Block("NVG-AHU-10", "NVG-10-R-LH", FourConnections) + Block("NVG-AHU-04", "NVG-04-S", Connection("SUP", 51, "1800,400,450", "1,0,0", 300, 80))));
			Assert.True(conn.createAndInstallFamily(uiDoc, app));
		}

		List<FamilyInstance> units = project.Elements<FamilyInstance>().ToList();
		// Units appear in block order, each family named by its block's ProductCode.
		Assert.Equal(new[] { "NVG-10-R-LH", "NVG-04-S" }, units.Select(u => u.Symbol.Family.Name));
		Assert.Equal("NVG-10-R-LH", units[0].Symbol.LookupParameter("ProductCode").AsString());
		Assert.Equal("Unit NVG-04-S", units[1].Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
		Assert.Equal(new XYZ(20, 0, 0).ToString(), ((LocationPoint)units[1].Location).Point.ToString());

		List<Connector> connectors = units[0].MEPModel.ConnectorManager.Connectors.ToList();
		// System type 51 gives supply air out, 52 return air in, and 53 (outdoor) supply air in.
		// 54 gives exhaust air out.
		Assert.Equal(new[] { DuctSystemType.SupplyAir, DuctSystemType.ReturnAir, DuctSystemType.SupplyAir, DuctSystemType.ExhaustAir }, connectors.Select(c => c.DuctSystemType).ToArray());
		Assert.Equal(new[] { FlowDirectionType.Out, FlowDirectionType.In, FlowDirectionType.In, FlowDirectionType.Out }, connectors.Select(c => c.AssignedFlowDirection).ToArray());
		Connector supply = connectors[0];
		// Flow and pressure drop are stored in internal units, so they are converted back to L/s
		// and Pa before comparing with 800 and 120.
		Assert.Equal(800.0, UnitUtils.ConvertFromInternalUnits(supply.Flow, UnitTypeId.LitersPerSecond), 6);
		Assert.Equal(120.0, UnitUtils.ConvertFromInternalUnits(supply.PressureDrop, UnitTypeId.Pascals), 6);
		Assert.Equal(500.0, UnitUtils.ConvertFromInternalUnits(supply.Width, UnitTypeId.Millimeters), 6);
		// Position 3000,300,1100 mm is divided by 304.8 to get the origin in feet.
		Assert.True(supply.Origin.IsAlmostEqualTo(new XYZ(3000, 300, 1100) / 304.8));
		// The ODA connection's direction -1,0,0 becomes the connector's Z axis.
		Assert.True(connectors[2].CoordinateSystem.BasisZ.IsAlmostEqualTo(-XYZ.BasisX));

		string[] events = File.ReadAllLines(telemetry).Skip(eventsBefore).ToArray();
		// One event per inserted unit. The first event carries ProductId as ProductCode and the
		// block's ProductCode as VariantCode.
		Assert.Equal(2, events.Length);
		Assert.Contains("BELVILIXPLUGIN_INSERT_PRODUCT", events[0]);
		Assert.Contains("ProductCode=NVG-AHU-10; VariantCode=NVG-10-R-LH", events[0]);
	}

	[Fact]
	public void FileWithoutUnitsOrWithABadConnectionCreatesNoFamily()
	{
		Application app = new Application();
		Document project = app.NewProject();
		// A file with no Block elements gives no symbols.
		using (CAhuFamilyCreator creator = new CAhuFamilyCreator(app, project, TemplateFolder, NvcdFile("")))
			Assert.Empty(creator.CreateFamilies());

		string bad = Block("NVG-AHU-10", "NVG-10-R-LH", Connection("SUP", 51, "3000,300", "1,0,0", 800, 120));
		using (CAhuFamilyCreator creator = new CAhuFamilyCreator(app, project, TemplateFolder, NvcdFile(bad)))
			Assert.Empty(creator.CreateFamilies());
		Assert.Empty(project.Elements<Family>());
		Assert.Contains(app.m_journal, j => j.Contains("connection SUP has no valid position"));
	}

	/// <summary>
	/// A project with one AHU placed and, for each role, a duct system feeding one terminal device. The outdoor air
	/// system is a supply air system whose device blows out.
	/// </summary>
	private static Document ProjectWithSystems(out List<Element> units)
	{
		Application app = new Application();
		Document project = app.NewProject();
		// Besides the unit, a "Terminals" block with the same four connection ids, system type 0,
		// serves as the terminal device that every system is fed through.
		using (CAhuFamilyCreator creator = new CAhuFamilyCreator(app, project, TemplateFolder, NvcdFile(Block("NVG-AHU-10", "NVG-10-R-LH", FourConnections) +
			Block("T", "Terminals", Connection("SUP", 0, "0,0,0", "1,0,0", 0, 0) + Connection("EXT", 0, "0,0,0", "1,0,0", 0, 0) +
				Connection("ODA", 0, "0,0,0", "1,0,0", 0, 0) + Connection("EHA", 0, "0,0,0", "1,0,0", 0, 0)))))
			creator.CreateFamilies();
		FamilySymbol[] symbols = project.Elements<FamilySymbol>().ToArray();
		using (Transaction t = new Transaction(project, "Systems"))
		{
			t.Start();
			// Both symbols must be active before their instances are placed.
			symbols[0].Activate();
			symbols[1].Activate();
			units = new List<Element> { project.Create.NewFamilyInstance(XYZ.Zero, symbols[0], StructuralType.NonStructural) };
			FamilyInstance terminals = project.Create.NewFamilyInstance(new XYZ(30, 0, 0), symbols[1], StructuralType.NonStructural);
			// The terminals' connectors: supply air in, return air, outdoor air (supply air out), exhaust air.
			List<Connector> c = terminals.m_connectors;
			// The terminal's connectors are set to the four roles. Index 0 takes supply air in.
			// Index 2 blows out, which marks the outdoor air system. Indexes 1 and 3 get the
			// return and exhaust classifications.
			c[0].m_flowDirection = FlowDirectionType.In;
			c[1].m_classification = MEPSystemClassification.ReturnAir;
			c[2].m_flowDirection = FlowDirectionType.Out;
			c[3].m_classification = MEPSystemClassification.ExhaustAir;
			string[] names = { "Supply Air 1", "Return Air 1", "Outdoor Air 1", "Exhaust Air 1" };
			for (int i = 0; i < 4; i++)
			{
				// Each system's type takes the classification of the connector it is built around,
				// and both share one name, so the roles follow the connectors.
				MechanicalSystemType type = project.AddElement(new MechanicalSystemType { m_name = names[i], m_classification = c[i].m_classification });
				MechanicalSystem system = project.AddElement(new MechanicalSystem { m_name = names[i], m_typeId = type.m_id });
				ConnectorSet set = new ConnectorSet();
				// The owner is set before the connector joins a system, so the system knows which
				// instance it feeds.
				c[i].m_owner = terminals;
				set.Insert(c[i]);
				system.Add(set);
			}
			t.Commit();
		}
		return project;
	}

	[Fact]
	public void UnitConnectorsAreSortedByRoleAndOfferedTheSystemsOfThatRole()
	{
		List<Element> units;
		Document project = ProjectWithSystems(out units);
		using (CAhuSystems systems = new CAhuSystems(project, units))
		{
			// A unit connector's Description is "<connection id>;<system type>". The four role
			// lists are sorted by those system types.
			Assert.Equal(new[] { "SUP;51" }, systems.supplyConnectors.Select(c => c.Description));
			Assert.Equal(new[] { "ODA;53" }, systems.outdoorConnectors.Select(c => c.Description));
			Assert.Equal(new[] { "EXT;52" }, systems.extractConnectors.Select(c => c.Description));
			Assert.Equal(new[] { "EHA;54" }, systems.exhaustConnectors.Select(c => c.Description));

			// Systems are offered per role only after readSystems. Each list holds just the one
			// system made for that role.
			systems.readSystems();
			Assert.Equal(new[] { "Supply Air 1" }, systems.supplySystems.Select(s => s.Name));
			Assert.Equal(new[] { "Outdoor Air 1" }, systems.outdoorSystems.Select(s => s.Name));
			Assert.Equal(new[] { "Return Air 1" }, systems.extractSystems.Select(s => s.Name));
			Assert.Equal(new[] { "Exhaust Air 1" }, systems.exhaustSystems.Select(s => s.Name));

			// Only supply and exhaust are chosen. The extract and outdoor connectors stay
			// unattached, yet setSystems still succeeds.
			systems.setSelectedSupplySystem("Supply Air 1");
			systems.setSelectedExhaustSystem("Exhaust Air 1");
			Assert.True(systems.setSystems(systems));
		}
		MechanicalSystem supply = project.Elements<MechanicalSystem>().First(s => s.Name == "Supply Air 1");
		// Attaching makes the unit the base equipment of the supply system.
		Assert.Equal(units[0].Id, supply.BaseEquipmentConnector.Owner.Id);
		Assert.Equal("Exhaust Air 1", ((FamilyInstance)units[0]).MEPModel.ConnectorManager.Connectors.First(c => c.Description == "EHA;54").MEPSystem.Name);

		// A system with base equipment is offered no more.
		using (CAhuSystems systems = new CAhuSystems(project, units))
		{
			// Supply Air 1 now has base equipment, so it is no longer offered. Return Air 1 is
			// still offered.
			systems.readSystems();
			Assert.Empty(systems.supplySystems);
			Assert.Single(systems.extractSystems);
		}
	}

	[Fact]
	public void ConnectorOfAnotherClassificationIsNotAttachedAndNothingChanges()
	{
		List<Element> units;
		Document project = ProjectWithSystems(out units);
		using (CAhuSystems systems = new CAhuSystems(project, units))
		{
			systems.readSystems();
			systems.setSelectedSupplySystem("Supply Air 1");
			// The extract connector (return air) offered the exhaust air system.
			systems.extractSystems.Clear();
			systems.extractSystems.Add(systems.exhaustSystems[0]);
			systems.setSelectedExtractSystem("Exhaust Air 1");
			Assert.False(systems.setSystems(systems));
		}
		// The failing pair makes setSystems change nothing at all. Even the valid supply choice
		// leaves Supply Air 1 without base equipment.
		Assert.All(project.Elements<MechanicalSystem>(), s => Assert.Null(s.BaseEquipmentConnector));
	}
}
