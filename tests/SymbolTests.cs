// 2D symbols (Welvidor.SymbolUtils): a native symbol model becomes an annotation family through CSymbolParser.
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.SymbolUtils;
using Xunit;

public class SymbolTests
{
	private const double Mm = 1.0 / 304.8;

	/// <summary>A fan symbol, drawn in mm at 1:50: a line, a half circle, a filled triangle, a text and the product
	/// code attribute.</summary>
	private const string FanSymbol =
		"<CMcSymbolModel name='Fan'>" +
		"<CMcSymbolPrimitive type='Line'><CMcSymbolPoint x='-500' y='0'/><CMcSymbolPoint x='500' y='0'/></CMcSymbolPrimitive>" +
		"<CMcSymbolPrimitive type='Arc' radius='250' startAngle='0' endAngle='180'><CMcSymbolPoint x='0' y='0'/></CMcSymbolPrimitive>" +
		"<CMcSymbolPrimitive type='Shape' filled='true'><CMcSymbolPoint x='0' y='0'/><CMcSymbolPoint x='100' y='0'/><CMcSymbolPoint x='0' y='100'/></CMcSymbolPrimitive>" +
		"<CMcSymbolPrimitive type='Text' text='FAN' height='125' alignment='5'><CMcSymbolPoint x='0' y='-250'/></CMcSymbolPrimitive>" +
		"<CMcSymbolPrimitive type='Attribute' text='F-01' tag='PC' height='125' angle='90' alignment='32'><CMcSymbolPoint x='500' y='250'/></CMcSymbolPrimitive>" +
		"</CMcSymbolModel>";

	private static void Near(XYZ expected, XYZ actual)
	{
		Assert.True(expected.IsAlmostEqualTo(actual, 1e-6), "expected " + expected + ", got " + actual);
	}

	private static unsafe Document CreateSymbol(Application app, string xml)
	{
		CMcSymbolModel* model = NativeXml.Read<CMcSymbolModel>(xml);
		CSymbolParser parser = new CSymbolParser(app, symbolTemplateType.Annotation, 50.0, Path.GetDirectoryName(GeometryTests.Template()));
		Document symbol = parser.createSymbol(model, true, "Fan lines", "Arial", 0.8);
		NativeMethods.deleteSymbolModel(model, 1);
		return symbol;
	}

	[Fact]
	public void SymbolModelBecomesAnnotationFamilyWithCurvesRegionTextAndLabel()
	{
		Document symbol = CreateSymbol(new Application(), FanSymbol);
		Assert.NotNull(symbol);
		Assert.Equal("Fan", symbol.OwnerFamily.Name);

		// The line and the arc at 1:50, in the generic annotation's sheet view, with the subcategory's line style.
		DetailCurve[] curves = symbol.Elements<DetailCurve>().Where(c => c.m_regionId == -1).ToArray();
		Assert.Equal(2, curves.Length);
		Near(new XYZ(-10 * Mm, 0, 0), curves.OfType<DetailLine>().Single().GeometryCurve.GetEndPoint(0));
		Assert.Equal(5 * Mm, ((Arc)curves.OfType<DetailArc>().Single().GeometryCurve).Radius, 6);
		Assert.All(curves, c => Assert.Equal("Fan lines", c.LineStyle.GraphicsStyleCategory.Name));

		// The filled triangle: one region whose boundary is the triangle, its curves dependent on it.
		FilledRegion region = symbol.Elements<FilledRegion>().Single();
		Assert.Equal(new[] { XYZ.Zero, new XYZ(2 * Mm, 0, 0), new XYZ(0, 2 * Mm, 0) }.Select(p => p.ToString()),
			region.GetBoundaries().Single().Select(c => c.GetEndPoint(0).ToString()));
		Assert.Equal(3, region.GetDependentElements(new ElementClassFilter(typeof(DetailCurve))).Count);

		// The text: a text note label at its position; the note itself is in the label's nested text family, of a
		// type named after its height, centred.
		FamilyInstance[] labels = symbol.Elements<FamilyInstance>().ToArray();
		FamilyInstance noteLabel = labels.Single(l => l.Symbol.FamilyName == "MC_Label_TextNote");
		Near(new XYZ(0, -5 * Mm, 0), ((LocationPoint)noteLabel.Location).Point);
		Assert.Equal(1, noteLabel.LookupParameter("IsVisibleFAN").AsInteger());
		Document labelFamily = symbol.EditFamily(noteLabel.Symbol.Family);
		Document textFamily = labelFamily.EditFamily(labelFamily.Elements<FamilyInstance>().Single().Symbol.Family);
		TextNote note = textFamily.Elements<TextNote>().Single();
		Assert.Equal("FAN", note.Text);
		Assert.Equal("standard - 2.5 mm", note.Symbol.Name);
		Assert.Equal(2.5 * Mm, note.Symbol.get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble(), 9);
		Assert.Equal("Arial", note.Symbol.get_Parameter(BuiltInParameter.TEXT_FONT).AsString());
		Assert.Equal((int)TextAlignFlags.TEF_ALIGN_CENTER, note.get_Parameter(BuiltInParameter.TEXT_ALIGN_HORZ).AsInteger());
		Assert.Equal((int)TextAlignFlags.TEF_ALIGN_MIDDLE, note.get_Parameter(BuiltInParameter.TEXT_ALIGN_VERT).AsInteger());

		// The attribute: a text label at its position showing the family parameter named by its tag, switched by
		// "PC Visibility"; the template's own label instances and label settings are gone.
		FamilyInstance label = labels.Single(l => l.Symbol.FamilyName == "MC_Label_Text");
		Near(new XYZ(10 * Mm, 5 * Mm, 0), ((LocationPoint)label.Location).Point);
		FamilyParameter pc = symbol.FamilyManager.get_Parameter("PC");
		Assert.Equal("F-01", symbol.FamilyManager.CurrentType.AsString(pc));
		Assert.Equal("F-01", label.LookupParameter("Label").AsString());
		Assert.NotNull(symbol.FamilyManager.get_Parameter("PC Visibility"));
		Assert.Equal(2, labels.Length);
		Assert.Null(symbol.FamilyManager.get_Parameter("LabelIDs_Text"));
	}
}
