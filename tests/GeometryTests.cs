// Family geometry from the native geometry model (GmModelToRfa, the QMD builders, CAHUData.readGmModel) and the
// duct connectors a placed instance gets from its family.
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitCommonUtils;
using Xunit;

public class GeometryTests
{
	/// <summary>
	/// Converts millimetres to Revit's internal feet: 1 mm is 1/304.8 ft.
	/// </summary>
	private const double Mm = 1.0 / 304.8;

	/// <summary>
	/// Walks up from the test binary's folder to the first FamilyTemplates folder that holds the
	/// metric mechanical-equipment template.
	/// </summary>
	internal static string Template()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
		{
			string path = Path.Combine(d.FullName, "FamilyTemplates", "Metric Mechanical Equipment.rft");
			if (File.Exists(path)) return path;
		}
		throw new FileNotFoundException("Metric Mechanical Equipment.rft");
	}

	/// <summary>
	/// Reads the XML model into a CAHUData and builds its geometry into doc inside one committed
	/// transaction. It returns createGeometry's success flag and hands the converter out so its
	/// connector list can be checked.
	/// </summary>
	private static unsafe bool Convert(Application app, Document doc, string model, out GmModelToRfa converter)
	{
		using (CAHUData unit = new CAHUData())
		using (Transaction t = new Transaction(doc, "Geometry"))
		{
			unit.readGmModel(model);
			converter = new GmModelToRfa(app, doc);
			t.Start();
			bool result = converter.createGeometry(unit.gmModel);
			t.Commit();
			return result;
		}
	}

	/// <summary>
	/// Reads the radius of the first curve in the first loop of an extrusion's profile; that curve
	/// must be an arc for the cast to hold.
	/// </summary>
	private static double Radius(Extrusion e) { return ((Arc)e.Sketch.Profile.get_Item(0).get_Item(0)).Radius; }

	[Fact]
	public void ModelBecomesExtrusionsCurvesAndConnectors()
	{
		Application app = new Application();
		Document doc = app.NewFamilyDocument(Template());
		Assert.Equal(BuiltInCategory.OST_MechanicalEquipment, doc.OwnerFamily.FamilyCategory.BuiltInCategory);
		Assert.Equal("", doc.FamilyManager.CurrentType.Name);
		Assert.NotNull(doc.FamilyManager.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER));

		GmModelToRfa converter;
		Assert.True(Convert(app, doc, @"<CGmModel>
			<qmd_layer name='Casing'/>
			<qmd_box nz='1' ax='1' length='2400' width='1200' height='500' layer='Casing'/>
			<qmd_cyl x='1200' y='600' z='500' nz='1' diameter='250' height='100' faceThickness='10' geomType='3'/>
			<qmd_cccollar mx='3000' mz='250' mny='1' bx='3000' bz='600' bnz='1' diameterMain='300' diameterBranch='100' faceThickness='5'/>
			<qmd_circle nz='1' radius='100' layer='Casing'/>
			<qmd_connectionpoint id='221' locR='1000' locTheta='90' locPhi='90' dirTheta='90' dirPhi='90' typeCode='1' dim1='500' dim2='300'/>
			</CGmModel>", out converter));

		Extrusion[] e = doc.Elements<Extrusion>().ToArray();
		// The five extrusions in creation order are the box, the cylinder body, its void core, the
		// collar's branch tube and the collar's main cylinder.
		Assert.Equal(new[] { true, true, false, true, true }, e.Select(x => x.IsSolid));
		// The box: its rectangle in feet, extruded by its height, on its layer's subcategory.
		Assert.Equal(7200 * Mm, e[0].Sketch.Profile.get_Item(0).Sum(c => c.Length), 9);
		Assert.Equal(500 * Mm, e[0].EndOffset, 9);
		Assert.Equal("Casing", e[0].Subcategory.Name);
		// The cylinder (HeightUp): a solid body with a void core from 0 to height less the face, combined.
		Assert.Equal(125 * Mm, Radius(e[1]), 9);
		Assert.Equal(100 * Mm, e[1].EndOffset, 9);
		Assert.Equal(115 * Mm, Radius(e[2]), 9);
		Assert.Equal(90 * Mm, e[2].EndOffset, 9);
		// The collar: a ring-shaped branch tube down to the main axis, joined to the solid main cylinder.
		Assert.Equal(2, e[3].Sketch.Profile.Size);
		// The branch runs from bz = 600 down to mz = 250, that is 350 mm in the negative
		// direction.
		Assert.Equal(-350 * Mm, e[3].EndOffset, 9);
		Assert.Equal(-700 * Mm, e[4].StartOffset, 9);
		Assert.Equal(new[] { new[] { e[1].m_id, e[2].m_id }, new[] { e[3].m_id, e[4].m_id } },
			doc.Elements<GeomCombination>().Select(g => g.m_memberIds.ToArray()));

		ModelCurve curve = doc.Elements<ModelCurve>().Single(c => c.m_formId == -1);
		Assert.Equal("Casing", curve.Subcategory.GraphicsStyleCategory.Name);
		// The circle keeps its 100 mm radius, converted to feet.
		Assert.Equal(100 * Mm, ((Arc)curve.GeometryCurve).Radius, 9);

		CMagiConnector connector = converter.ConList.Single();
		Assert.Equal(221, connector.ConTypeID);
		// With locR at 1000 and both locTheta and locPhi at 90 degrees, the connector lies 1000 mm
		// along Y; the same direction angles point it along Y.
		Assert.True(connector.Origin.IsAlmostEqualTo(new XYZ(0, 1000 * Mm, 0)));
		Assert.True(connector.Direction.IsAlmostEqualTo(XYZ.BasisY));
		Assert.True(connector.Normal.IsAlmostEqualTo(XYZ.BasisZ));
	}

	[Fact]
	public void FailedPrimitiveIsReportedAndTheRestBuilt()
	{
		Application app = new Application();
		Document doc = app.NewFamilyDocument(Template());
		GmModelToRfa converter;
		// The circle names a layer that the model never declares, so createGeometry returns false
		// and journals the QMDCircle failure, yet the box after it is still built.
		Assert.False(Convert(app, doc, "<CGmModel><qmd_circle nz='1' radius='100' layer='Missing'/><qmd_box nz='1' ax='1' length='10' width='10' height='10'/></CGmModel>", out converter));
		Assert.Contains(app.m_journal, j => j.Contains("QMDCircle"));
		Assert.Single(doc.Elements<Extrusion>());
	}

	[Fact]
	public void InstanceConnectorsFollowLocationAndRotation()
	{
		Application app = new Application();
		Document family = app.NewFamilyDocument(Template());
		using (Transaction t = new Transaction(family, "Connector"))
		{
			t.Start();
			// The family connector's plane passes through (2, 0, 1) and faces X.
			SketchPlane plane = SketchPlane.Create(family, Plane.CreateByNormalAndOrigin(XYZ.BasisX, new XYZ(2, 0, 1)));
			ConnectorElement element = ConnectorElement.CreateDuctConnector(family, DuctSystemType.SupplyAir, ConnectorProfileType.Rectangular, plane.GetPlaneReference());
			element.Width = 1.5;
			element.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM).Set(0.5);
			t.Commit();
		}
		string path = Path.Combine(Path.GetTempPath(), "GeometryTests.rfa");
		family.SaveAs(path, new SaveAsOptions { OverwriteExistingFile = true });

		Document project = app.NewProject();
		FamilyInstance instance;
		using (Transaction t = new Transaction(project, "Place"))
		{
			t.Start();
			Family loaded;
			project.LoadFamily(path, out loaded);
			FamilySymbol symbol = (FamilySymbol)project.GetElement(loaded.GetFamilySymbolIds().Single());
			symbol.Activate();
			// Placed at (10,0,0), the connector sits at (12,0,1). A quarter turn about the
			// vertical line through (10,0,0) turns the offset (2,0) into (0,2), giving (10,2,1),
			// and the move adds 3 to Z, giving (10,2,4). The X normal turns to Y.
			instance = project.Create.NewFamilyInstance(new XYZ(10, 0, 0), symbol, StructuralType.NonStructural);
			ElementTransformUtils.RotateElement(project, instance.Id, Line.CreateUnbound(new XYZ(10, 0, 0), XYZ.BasisZ), Math.PI / 2);
			ElementTransformUtils.MoveElement(project, instance.Id, new XYZ(0, 0, 3));
			t.Commit();
		}
		File.Delete(path);

		Connector connector = instance.MEPModel.ConnectorManager.Connectors.Single();
		Assert.True(connector.Origin.IsAlmostEqualTo(new XYZ(10, 2, 4)));
		Assert.True(connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisY));
		Assert.Equal(DuctSystemType.SupplyAir, connector.DuctSystemType);
		Assert.Equal(1.5, connector.Width);
		// Width 1.5 and flow 0.5, set in the family, reach the instance connector unchanged.
		Assert.Equal(0.5, connector.Flow);
		Assert.Same(instance, connector.Owner);
	}
}
