// The parametric conversion (CQmd2013ToRfa.createRfa): a Q-model read from the native stand-in's XML becomes a
// family document with reference planes, labelled dimensions, forms, materials, connectors and parameters.
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Welvidor.RevitCommonUtils;
using Xunit;

/// <summary>
/// Lengths in these tests are compared in Revit's internal feet, and figures in millimetres from
/// the XML are converted with Mm.
/// </summary>
public class QmdConversionTests
{
	/// <summary>
	/// Feet per millimetre, since one foot is 304.8 mm: multiplying a model value in millimetres by
	/// it gives Revit's internal length, e.g. 400 * Mm ≈ 1.3123 ft for W.
	/// </summary>
	private const double Mm = 1.0 / 304.8;

	// A 400 x 300 box, 500 high, with a disc of radius 100 turned on its top, two duct connections on its ends.
	private const string Model = @"<CQmodel loadType='1'><CQmodelRfa type='SUBMODEL' id='0' partId='0'>
		<CQmrDsgPlane id='1' ny='1'/>
		<CQmrDsgPlane id='2' nx='1'/>
		<CQmrDsgPlane id='3' nz='1'/>
		<CQmrDsgPlane id='4' z='500' nz='1' basePlaneId='3' offsetVariable='H'/>
		<CQmrDsgPlane id='5' x='200' nx='1' basePlaneId='2' offsetVariable='HalfW'/>
		<CQmrVariable name='H' valueType='DOUBLE' value='500'/>
		<CQmrVariable name='W' valueType='DOUBLE' value='400'/>
		<CQmrVariable name='HalfW' valueType='DOUBLE' value='200' formula='W / 2'/>
		<CQmrVariable name='D' valueType='DOUBLE' value='200'/>
		<CQmrVariable name='Cover' valueType='BOOLEAN' value='1' isInstance='true'/>
		<CQmrMaterial id='1' name='Steel' acadColorNo='1' red='200' green='50' blue='50' transparency='37' shininess='60'/>
		<CQmrProfileCurve id='10' type='polygon' planeId='3'>
			<CQmrProfilePoint x='-200' y='-150'/><CQmrProfilePoint x='200' y='-150' planeId1='5'/>
			<CQmrProfilePoint x='200' y='150' planeId1='5'/><CQmrProfilePoint x='-200' y='150'/>
		</CQmrProfileCurve>
		<CQmrProfileCurve id='11' type='polygon' planeId='1'>
			<CQmrProfilePoint z='500' planeId1='2'/><CQmrProfilePoint x='100' z='500'/>
			<CQmrProfilePoint x='100' z='600'/><CQmrProfilePoint z='600' planeId1='2'/>
		</CQmrProfileCurve>
		<CQmrProfileCurve id='12' type='polygon' planeId='1'><CQmrProfilePoint z='500'/><CQmrProfilePoint z='600'/></CQmrProfileCurve>
		<CQmrSolid id='1' type='solid_Extrusion' materialId='1' length='500' profileIds='10' hasExistenceParam='true' existenceParamName='Cover'/>
		<CQmrSolid id='2' type='solid_Revolve' materialId='1' profileIds='11' pathId='12'/>
		<CQmrConnectionPoint pointIndex='1' id='221' shape='round' diameter='200' x='-200' z='250' dx='-1' diameterVariable='D'/>
		<CQmrConnectionPoint pointIndex='2' id='251' shape='rectangular' width='300' height='200' x='200' z='250' dx='1' hostPlaneId='5'/>
		</CQmodelRfa></CQmodel>";

	/// <summary>
	/// The folder of the geometry tests' template; createRfa receives it together with the two
	/// template file names it looks for there.
	/// </summary>
	private static string TemplateFolder { get { return Path.GetDirectoryName(GeometryTests.Template()); } }

	[Fact]
	public unsafe void QmodelBecomesParametricFamily()
	{
		Application app = new Application();
		Document project = app.NewProject();
		// The family is made from the same template that createRfa is later given by name, and it
		// is passed by ref, so every assertion below reads whatever document the call leaves in
		// this variable.
		Document family = app.NewFamilyDocument(Path.Combine(TemplateFolder, "NestedFamilyTemplate_GEN.rft"));
		// The model is unmanaged and read from the XML above, which is why the test is unsafe; the
		// finally block frees it whether the conversion returns or throws.
		CQmodel* qm = NativeXml.Read<CQmodel>(Model);
		try
		{
			// The journal is joined into the assertion message, so a false return shows what the
			// conversion logged.
			using (CQmd2013ToRfa conversion = new CQmd2013ToRfa())
				Assert.True(conversion.createRfa(project, null, qm, new CProductFamily { symbolName = "Box 400" }, TemplateFolder, "NestedFamilyTemplate_GEN.rft", "RadialArray.rft", ref family, true, true), string.Join("\n", app.m_journal));
		}
		finally
		{
			NativeXml.Free(qm);
		}
		FamilyManager fm = family.FamilyManager;
		// The current type takes its name from the product family's symbolName.
		Assert.Equal("Box 400", fm.CurrentType.Name);
		// A true return is not enough: no journal entry may mention an exception.
		Assert.DoesNotContain(app.m_journal, j => j.Contains("exception"));

		// Parameters from the variables: lengths in feet, the formula, the Yes/No switch driving the box.
		Assert.Equal(400 * Mm, fm.CurrentType.AsDouble(fm.get_Parameter("W")).Value, 9);
		// HalfW keeps its formula text rather than only its value 200, which is what W / 2 gives
		// for W = 400.
		Assert.Equal("W / 2", fm.get_Parameter("HalfW").Formula);
		// The BOOLEAN variable becomes a Yes/No parameter.
		Assert.Equal(SpecTypeId.Boolean.YesNo, fm.get_Parameter("Cover").Definition.GetDataType());

		// Reference planes named by the design planes, the offset ones dimensioned and labelled by their variables.
		ReferencePlane top = family.Elements<ReferencePlane>().Single(p => p.Name == "4");
		// Design plane 4 sits at z = 500 mm with normal +Z, so the plane's free end must lie at
		// 500 * Mm ft, within 1e-9.
		Assert.True(top.Normal.IsAlmostEqualTo(XYZ.BasisZ) && Math.Abs(top.FreeEnd.Z - 500 * Mm) < 1e-9);
		// Single requires exactly one dimension labelled H; it measures the 500 mm from base plane
		// 3 to plane 4.
		Dimension height = family.Elements<Dimension>().Single(d => d.FamilyLabel?.Definition.Name == "H");
		Assert.Equal(500 * Mm, height.m_value, 9);
		// Plane 5 is offset from its base plane 2 by x = 200, and the dimension between them is
		// labelled HalfW.
		Assert.Equal(200 * Mm, family.Elements<Dimension>().Single(d => d.FamilyLabel?.Definition.Name == "HalfW").m_value, 9);

		// The box: its profile and length, its top face locked to plane 4, visible by Cover, of the model's material.
		Extrusion box = family.Elements<Extrusion>().Single(e => e.EndOffset > 0);
		// The polygon's four points form a 400 by 300 rectangle, so the first loop's perimeter is
		// 400 + 300 + 400 + 300 = 1400 mm.
		Assert.Equal(1400 * Mm, box.Sketch.Profile.get_Item(0).Sum(c => c.Length), 9);
		// The solid's length 500 becomes the end offset; the EndOffset > 0 filter above expects
		// exactly one such extrusion.
		Assert.Equal(500 * Mm, box.EndOffset, 9);
		// The lock is an alignment dimension that references both plane 4 and the box.
		Assert.Contains(family.Elements<Dimension>(), d => d.m_isAlignment && d.m_references.Any(r => r.m_elementId == top.m_id) && d.m_references.Any(r => r.m_elementId == box.m_id));
		// The solid's existenceParamName ties its visibility to the Cover parameter, so clearing
		// Cover hides the box.
		Assert.Equal(fm.get_Parameter("Cover").m_id, box.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM).m_familyParameterId);
		// The material parameter is looked up by this exact name and must drive the box's
		// material.
		FamilyParameter materialParameter = fm.get_Parameter("MC Material1 0");
		Assert.Equal(materialParameter.m_id, box.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).m_familyParameterId);
		Material material = (Material)family.GetElement(fm.CurrentType.AsElementId(materialParameter));
		// The colour channels come through unchanged, while the XML's transparency of 37 is
		// expected as 40.
		Assert.Equal(new[] { 200, 50, 50, 40 }, new[] { material.Color.Red, material.Color.Green, material.Color.Blue, material.Transparency });
		Asset asset = ((AppearanceAssetElement)family.GetElement(material.AppearanceAssetId)).m_asset;
		// The diffuse colour is stored on a 0 to 1 scale: red 200 gives 200 / 255 ≈ 0.784.
		Assert.Equal(200 / 255.0, ((AssetPropertyDoubleArray4d)asset.FindByName("generic_diffuse")).m_values[0], 9);
		Assert.Equal("LOD300", box.Subcategory.Name);

		// The disc: its rectangle turned about the vertical axis.
		Revolution disc = family.Elements<Revolution>().Single();
		// Profile 11 is a 100 by 100 mm square (x 0 to 100, z 500 to 600), so its perimeter is 4 ×
		// 100 = 400 mm.
		Assert.Equal(400 * Mm, disc.Sketch.Profile.get_Item(0).Sum(c => c.Length), 9);
		// Path curve 12 runs from z = 500 to z = 600 at the origin, which makes the axis vertical.
		Assert.True(((Line)disc.Axis.GeometryCurve).Direction.IsAlmostEqualTo(XYZ.BasisZ));

		// The two duct connectors: shape, size, direction and system.
		ConnectorElement[] connectors = family.Elements<ConnectorElement>().OrderBy(c => c.Origin.X).ToArray();
		// Ordering by origin X puts the round connection (x = -200) first and the rectangular one
		// (x = 200) second.
		Assert.Equal(2, connectors.Length);
		Assert.Equal(ConnectorProfileType.Round, connectors[0].Shape);
		// Diameter 200 becomes radius 100.
		Assert.Equal(100 * Mm, connectors[0].Radius, 9);
		// The connector's Z axis follows the connection point's direction: dx = -1 gives -X here,
		// and dx = 1 gives +X for the second.
		Assert.True(connectors[0].CoordinateSystem.BasisZ.IsAlmostEqualTo(-XYZ.BasisX));
		// The XML names no system for either point; the test expects supply air for the first and
		// exhaust air for the second.
		Assert.Equal(MEPSystemClassification.SupplyAir, connectors[0].SystemClassification);
		Assert.Equal(ConnectorProfileType.Rectangular, connectors[1].Shape);
		// Width 300 and height 200 of the rectangular connection point, in feet.
		Assert.Equal(300 * Mm, connectors[1].Width, 9);
		Assert.Equal(200 * Mm, connectors[1].Height, 9);
		Assert.True(connectors[1].CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisX));
		Assert.Equal(MEPSystemClassification.ExhaustAir, connectors[1].SystemClassification);
		// The round connector's holder is sized by D.
		Assert.Contains(family.Elements<Dimension>(), d => d.m_styleType == DimensionStyleType.Diameter && d.FamilyLabel?.Definition.Name == "D" && Math.Abs(d.m_value - 200 * Mm) < 1e-9);
	}

	[Fact]
	public unsafe void SubModelBecomesNestedArrayedFamily()
	{
		Application app = new Application();
		Document project = app.NewProject();
		Document family = app.NewFamilyDocument(Path.Combine(TemplateFolder, "NestedFamilyTemplate_GEN.rft"));
		// A main model with L and N, a reference to submodel 5 placed at x = 1000, and a direct
		// copy array of that reference: three items 500 apart in Y, counted by N. Submodel 5
		// extrudes a circle of radius 50 by 300.
		CQmodel* qm = NativeXml.Read<CQmodel>(@"<CQmodel><CQmodelRfa type='MAIN'>
			<CQmrVariable name='L' valueType='DOUBLE' value='300'/><CQmrVariable name='N' valueType='INTEGER' value='3'/>
			<CQmrSubmodelRef id='7' subModelId='5' x='1000' dx='1'/>
			<CQmrCopyArray id='8' type='copyArray_Direct' itemId='7' count='3' countVariable='N' stepY='500'/>
			<CQmodelRfa type='SUBMODEL' id='5' partId='1'>
				<CQmrDsgPlane id='1' nz='1'/><CQmrVariable name='L' valueType='DOUBLE' value='300' isInstance='true'/>
				<CQmrProfileCurve id='2' type='circle' planeId='1' radius='50'><CQmrProfilePoint/></CQmrProfileCurve>
				<CQmrSolid id='3' type='solid_Extrusion' length='300' profileIds='2'/>
			</CQmodelRfa></CQmodelRfa></CQmodel>");
		try
		{
			using (CQmd2013ToRfa conversion = new CQmd2013ToRfa())
				Assert.True(conversion.createRfa(project, null, qm, new CProductFamily { symbolName = "Row" }, TemplateFolder, "NestedFamilyTemplate_GEN.rft", "RadialArray.rft", ref family, true, true), string.Join("\n", app.m_journal));
		}
		finally
		{
			NativeXml.Free(qm);
		}
		// The submodel is loaded as a nested family, which is found by the exact name 0_5.
		Family nested = family.Elements<Family>().Single(f => f.Name == "0_5");
		// The extrusion belongs to the nested family's own elements, and its length is 300 mm.
		Assert.Equal(300 * Mm, nested.m_familyData.m_elements.OfType<Extrusion>().Single().EndOffset, 9);
		FamilyInstance[] members = family.Elements<FamilyInstance>().OrderBy(i => ((LocationPoint)i.Location).Point.Y).ToArray();
		// Each Y is divided by Mm and rounded to six places, which removes the error of the feet
		// conversion and gives 0, 500 and 1000 for the three members.
		Assert.Equal(new[] { 0.0, 500.0, 1000.0 }, members.Select(i => Math.Round(((LocationPoint)i.Location).Point.Y / Mm, 6)).ToArray());
		// The first member's L parameter is associated with the host family's L parameter.
		Assert.Equal(family.FamilyManager.get_Parameter("L").m_id, members[0].LookupParameter("L").m_familyParameterId);
		// The linear array's count is labelled by N, so N sets the number of members.
		Assert.Equal("N", family.Elements<LinearArray>().Single().Label.Definition.Name);
	}

	[Fact]
	public void OffsetArcStaysArc()
	{
		// A line and an arc of radius 1.25 about (1.25, 1): offset, the loop runs back, the arc still an arc.
		CurveArray loop = new CurveArray();
		loop.Append(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(2, 0, 0)));
		loop.Append(Arc.Create(new XYZ(2, 0, 0), new XYZ(2, 2, 0), new XYZ(2.5, 1, 0)));
		// Offsets the curves by 0.25 in the plane whose normal is +Z.
		CurveArray offset = CQmdToRfaUtils.getOffsetedCurves(loop, XYZ.BasisZ, 0.25);
		// The first curve of the result is the offset arc.
		Arc arc = (Arc)offset.get_Item(0);
		// The radius changes by exactly 0.25; Abs leaves open which way.
		Assert.Equal(0.25, Math.Abs(arc.Radius - 1.25), 9);
		// The arc's end meets the next curve's start, so the loop stays joined there.
		Assert.True(arc.GetEndPoint(1).IsAlmostEqualTo(offset.get_Item(1).GetEndPoint(0), 1e-9));
		// The line moves from y = 0 to y = 0.25, toward the arc's centre at y = 1.
		Assert.Equal(0.25, offset.get_Item(1).GetEndPoint(1).Y, 9);
	}

	[Fact]
	public void TranslatedCircleIsAMovedCopy()
	{
		// A profile point at (1, 2, 0), used as the circle's centre.
		CRfaProfilePoint center = new CRfaProfilePoint(null, new XYZ(1, 2, 0), 0);
		// Radius 0.5 in the XY plane through that centre.
		CRfaCircle circle = new CRfaCircle(Plane.CreateByNormalAndOrigin(XYZ.BasisZ, center.rfaPoint), center, 0.5, false, 0);
		CRfaCircle moved = (CRfaCircle)circle.getTranslatedCurve(new XYZ(3, 0, 0));
		// The copy's centre is moved by (3, 0, 0) to (4, 2, 0).
		Assert.True(moved.center.rfaPoint.IsAlmostEqualTo(new XYZ(4, 2, 0)));
		// The original keeps its centre, so getTranslatedCurve returns a new curve instead of
		// moving this one.
		Assert.True(circle.center.rfaPoint.IsAlmostEqualTo(new XYZ(1, 2, 0)));
		// isEqual matches a full arc of radius 0.5 about the same centre, from angle 0 to 2π.
		Assert.True(circle.isEqual(Arc.Create(new XYZ(1, 2, 0), 0.5, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY)));
	}
}
