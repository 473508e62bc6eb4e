// The Braritec hood project import of part 007 (below its dialog): the components of each block placed on the chosen
// level through their families, the airflow of the supply and extract devices, the texts, one assembly per block and
// the hood tags.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.Braritec;
using Xunit;

public class BraritecImportTests
{
	private static string Samples()
	{
		DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
		while (!Directory.Exists(Path.Combine(d.FullName, "samples", "braritec"))) d = d.Parent;
		return Path.Combine(d.FullName, "samples", "braritec");
	}

	/// <summary>The sample project with a second block that lacks the light, so the blocks are no identical configuration.</summary>
	private static string ProjectZip()
	{
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(folder);
		foreach (string file in new[] { "Magiqpd.ddq", "Braritec.qpd" })
			File.Copy(Path.Combine(Samples(), file), Path.Combine(folder, file));
		string xml = File.ReadAllText(Path.Combine(Samples(), "Project.xml"));
		int secondLight = xml.LastIndexOf("<light ");
		xml = xml.Remove(secondLight, xml.IndexOf("</light>", secondLight) + "</light>".Length - secondLight);
		File.WriteAllText(Path.Combine(folder, "Project.xml"), xml);
		string zip = folder + ".zip";
		ZipFile.CreateFromDirectory(folder, zip);
		return zip;
	}

	private static void Set(CMcConn conn, string field, object value)
	{
		typeof(CMcConn).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(conn, value);
	}

	[Fact]
	public void BlocksBecomeComponentsOnTheLevelWithTextsAssembliesAndTags()
	{
		Application app = new Application();
		Document project = app.NewProject();
		Level level;
		using (Transaction t = new Transaction(project, "Level"))
		{
			t.Start();
			level = Level.Create(project, 10.0);
			t.Commit();
		}
		UIDocument uiDoc = new UIDocument(project) { ActiveView = project.Elements<ViewPlan>().First() };
		string telemetry = Path.Combine(Path.GetTempPath(), "BelviLixTelemetry", "braritec-revit-plugin.log");
		int eventsBefore = File.Exists(telemetry) ? File.ReadAllLines(telemetry).Length : 0;

		using (CMcConn conn = new CMcConn(app, uiDoc))
		{
			Assert.True(conn.CheckValidView());
			// What GetLevelAndProjectFile leaves behind once the user has chosen the zip and the level.
			Set(conn, "m_zipFilePath", ProjectZip());
			Set(conn, "m_selectedLevelId", (int)level.Id.Value);
			Assert.True(conn.SelectImportFile());
			Assert.True(conn.DeserializeXmlFile());
			Assert.True(conn.CreateAndInstallFamilies());
		}

		FamilyInstance[] components = project.Elements<FamilyInstance>().ToArray();
		Assert.Equal(7, components.Length);
		Assert.All(components, c => Assert.Equal(level.Id, c.LevelId));
		// Two hoods of other sizes (or ids) get families of their own; the devices and the light reuse theirs.
		Assert.Equal(5, project.Elements<Family>().Count(f => f.FamilyCategory.BuiltInCategory != BuiltInCategory.OST_AssemblyTags));
		FamilyInstance supply = components.First(c => c.Symbol.Family.Name == "BRT-SUP-250");
		Assert.True(((LocationPoint)supply.Location).Point.IsAlmostEqualTo(new XYZ(-600, 0, 2600) * 0.00328084));
		Assert.Equal(180.0, UnitUtils.ConvertFromInternalUnits(supply.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM).AsDouble(), UnitTypeId.LitersPerSecond), 6);
		// The supply device gets its extra quarter turn, the second hood faces along its direction.
		Assert.True(supply.FacingOrientation.IsAlmostEqualTo(XYZ.BasisX));
		Assert.True(components.Last(c => c.Category.BuiltInCategory == BuiltInCategory.OST_DuctAccessory).HandOrientation.IsAlmostEqualTo(XYZ.BasisY));
		Assert.Equal(220.0, UnitUtils.ConvertFromInternalUnits(components.Last(c => c.Symbol.Family.Name == "BRT-EXT-250").get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM).AsDouble(), UnitTypeId.LitersPerSecond), 6);

		Assert.Equal(new[] { "Kitchen hood K1", "K1", "Kitchen hood K2" }, project.Elements<TextNote>().Select(n => n.Text).ToArray());
		AssemblyInstance[] assemblies = project.Elements<AssemblyInstance>().ToArray();
		Assert.Equal(new[] { "Kitchen hood K1", "Kitchen hood K2" }, assemblies.Select(a => a.AssemblyTypeName).ToArray());
		Assert.Equal(new[] { 4, 3 }, assemblies.Select(a => a.GetMemberIds().Count).ToArray());
		Assert.Equal(2, project.Elements<View3D>().Count(v => v.AssociatedAssemblyInstanceId != ElementId.InvalidElementId));
		Assert.Equal(assemblies.Select(a => a.m_id), project.Elements<IndependentTag>().Select(t => t.m_taggedId));

		string[] events = File.ReadAllLines(telemetry).Skip(eventsBefore).ToArray();
		Assert.Equal(7, events.Length);
		Assert.Contains("ProductCode=BRT-SUP-250; VariantCode=; Discipline=Ventilation; ProductClass=dSupplyType; CustomClass=kitchenHood", events[1]);
	}
}
