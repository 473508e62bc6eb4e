// The orchestration of part 010's product families: the two entry points (CPluginFamilyCreator.CreateFamily of a
// plug-in request, CFamilyCreator.CreateFamily of product settings), the builder they choose (parametric or static),
// the family saved, loaded into the project with its type, and validated against its model. Input: samples/products.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitCommonUtils.RFAValidation;
using Xunit;

public class FamilyCreatorTests
{
	/// <summary>
	/// Walks up from the test binary's folder to the first ancestor that holds the relative path.
	/// Unlike the device tests, it also accepts a folder, which the template folder needs. It
	/// throws FileNotFoundException when no ancestor up to the root has a match.
	/// </summary>
	internal static string Repo(string relative)
	{
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
		{
			string path = Path.Combine(d.FullName, relative);
			if (File.Exists(path) || Directory.Exists(path)) return path;
		}
		throw new FileNotFoundException(relative);
	}

	/// <summary>A request as 007 writes it: the stream left at its end.</summary>
	private static MemoryStream Request(string qpdPath, string classElement, string productId, string optional)
	{
		// The class element picks the product class either by name (QPDClass/Name) or by id
		// (QPDClass/Id). The optional text adds further children, such as RfaName and
		// QModelParams, just before the closing tag.
		string xml = "<CreateFamily>" + classElement + "<ProductID>" + productId + "</ProductID>"
			+ "<QPD><Filename>" + qpdPath + "</Filename></QPD><DDQ><Filename>" + Repo("samples/products/Products.ddq") + "</Filename></DDQ>"
			+ "<TemplateFolder>" + Repo("FamilyTemplates") + "</TemplateFolder>" + optional + "</CreateFamily>";
		MemoryStream stream = new MemoryStream();
		byte[] bytes = Encoding.UTF8.GetBytes(xml);
		stream.Write(bytes, 0, bytes.Length);
		return stream;
	}

	private static FamilySymbol CreateByRequest(Application app, Document project, MemoryStream request)
	{
		// The using block disposes the creator once CreateFamily returns, whether it returns a
		// symbol or, for a missing product, null.
		using (CPluginFamilyCreator creator = new CPluginFamilyCreator(app, project, request))
		{
			return creator.CreateFamily();
		}
	}

	private static COperationResult CreateBySettings(Application app, Document project, string productId, string variantId, ref FamilySymbol symbol)
	{
		CProductDataSettings settings = new CProductDataSettings
		{
			SourceQb = new MemoryStream(File.ReadAllBytes(Repo("samples/products/Products.qpd"))),
			Dictionary = Repo("samples/products/Products.ddq"),
			ProductID = productId,
			VariantID = variantId,
			RfaName = "Silencer",
		};
		using (Transaction transaction = new Transaction(project, "Create family"))
		{
			transaction.Start();
			COperationResult result = new CFamilyCreator(app, project, Repo("FamilyTemplates"), "Consolas", 1.161).CreateFamily(settings, transaction, ref symbol);
			// A FAILED result rolls the transaction back, so the project keeps nothing from the
			// attempt; any other result commits.
			if (result.result == COperationResult.ResultType.FAILED) transaction.RollBack(); else transaction.Commit();
			return result;
		}
	}

	private static string TypeText(FamilySymbol symbol, string name)
	{
		return symbol.LookupParameter(name).AsValueString();
	}

	[Fact]
	public void PluginRequestByClassNameMakesTheParametricFamilyWithTheRequestedValues()
	{
		Application app = new Application();
		Document project = app.NewProject();
		// QModelParams sets CollarLength to 150, which the type reads back as "150 mm", while L
		// keeps the product's own 600 mm.
		FamilySymbol symbol = CreateByRequest(app, project, Request(Repo("samples/products/Products.qpd"), "<QPDClass><Name>dSilencerType</Name></QPDClass>", "SRR",
			"<RfaName>Silencer</RfaName><QModelParams>CollarLength=150</QModelParams>"));

		Assert.Equal("Silencer", symbol.Family.Name);
		Assert.Equal("SRR", symbol.Name);
		Assert.Equal(BuiltInCategory.OST_DuctAccessory, ElemId.GetCategoryValue(symbol.Family.FamilyCategory.Id));
		Assert.Equal("SRR-250-300x200", TypeText(symbol, "ProductCode"));
		Assert.Equal("205", TypeText(symbol, "magiPartTypeId"));
		Assert.Equal("150 mm", TypeText(symbol, "CollarLength"));
		Assert.Equal("600 mm", TypeText(symbol, "L"));
		Document family = project.EditFamily(symbol.Family);
		// The parametric builder makes the body as a single revolution.
		Assert.Single(family.m_data.m_elements.OfType<Revolution>());
		// Ordering by description puts the round connector before the rectangular one, and the
		// shape array and index checks below rely on that order.
		ConnectorElement[] connectors = family.m_data.m_elements.OfType<ConnectorElement>().OrderBy(c => c.Description).ToArray();
		Assert.Equal(new[] { ConnectorProfileType.Round, ConnectorProfileType.Rectangular }, connectors.Select(c => c.Shape).ToArray());
		// Connector sizes are in feet: radius × 2 × 304.8 gives the diameter in millimetres (250
		// here), and width × 304.8 gives 300.
		Assert.Equal(250.0, connectors[0].Radius * 2 * 304.8, 6);
		Assert.Equal(300.0, connectors[1].Width * 304.8, 6);
		// The rectangular connector faces along X.
		Assert.True(connectors[1].CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisX));
		Assert.Equal(COperationResult.ResultType.Success, new RFAValidationManager(app).ValidateFamily(symbol.Family).result);
	}

	[Fact]
	public void StaticAirTerminalTakesSupplyAirIn()
	{
		// The product file is written to a temporary path with one cylinder and one connection
		// point, and it is deleted once the creator has returned.
		string qpd = Path.GetTempFileName();
		File.WriteAllText(qpd, "<QPD dictionary='BelviLix' version='2.0'><CQbProduct id='DIF' partClass='dSupplyType' productCode='DIF-160'><CGmModel>"
			+ "<qmd_cyl nz='1' diameter='300' height='50'/><qmd_connectionpoint id='221' locR='50' locTheta='0' dirTheta='0' dim1='160'/></CGmModel></CQbProduct></QPD>");
		Application app = new Application();
		Document project = app.NewProject();
		FamilySymbol symbol = CreateByRequest(app, project, Request(qpd, "<QPDClass><Name>dSupplyType</Name></QPDClass>", "DIF", ""));
		File.Delete(qpd);

		// Class dSupplyType yields a duct-terminal family, and its single connector takes flow in.
		Assert.Equal(BuiltInCategory.OST_DuctTerminal, ElemId.GetCategoryValue(symbol.Family.FamilyCategory.Id));
		ConnectorElement connector = project.EditFamily(symbol.Family).m_data.m_elements.OfType<ConnectorElement>().Single();
		Assert.Equal((int)FlowDirectionType.In, connector.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM).AsInteger());
	}

	[Fact]
	public void PluginRequestByClassIdMakesTheStaticFamilyWithItsSolidsAndConnector()
	{
		string qpd = Path.GetTempFileName();
		// A box and a downward cylinder under class SupportAndHanger; the request below names this
		// class by id rather than by name.
		File.WriteAllText(qpd, "<QPD dictionary='BelviLix' version='2.0'><CQbProduct id='BOX' partClass='SupportAndHanger' productCode='BOX-100'><CGmModel>"
			+ "<qmd_box x='-100' y='-50' nz='1' ax='1' length='200' width='100' height='10'/><qmd_cyl nz='-1' diameter='10' height='490'/>"
			+ "<qmd_connectionpoint id='221' locR='100' locTheta='90' dirTheta='90' dim1='100'/></CGmModel></CQbProduct></QPD>");
		Application app = new Application();
		Document project = app.NewProject();
		FamilySymbol symbol = CreateByRequest(app, project, Request(qpd, "<QPDClass><Id>751</Id></QPDClass>", "BOX", ""));
		File.Delete(qpd);

		Assert.Equal("BOX", symbol.Family.Name);
		// SupportAndHanger lands in the generic-model category, and the family takes the product
		// id as its name.
		Assert.Equal(BuiltInCategory.OST_GenericModel, ElemId.GetCategoryValue(symbol.Family.FamilyCategory.Id));
		Assert.Equal("BOX-100", TypeText(symbol, "ProductCode"));
		Document family = project.EditFamily(symbol.Family);
		// Both primitives become solid extrusions, two in all.
		Assert.Equal(2, family.m_data.m_elements.OfType<Extrusion>().Count(e => e.IsSolid));
		ConnectorElement connector = family.m_data.m_elements.OfType<ConnectorElement>().Single();
		// The product XML names no system, yet the connector is classified as supply air.
		Assert.Equal(MEPSystemClassification.SupplyAir, connector.SystemClassification);
		// dim1='100' is the round connector's diameter, so the radius is 50 mm.
		Assert.Equal(50.0, connector.Radius * 304.8, 6);
		// locR='100' with locTheta='90' places the connector 100 mm along X, and dirTheta='90'
		// points it along X as well.
		Assert.True(connector.Origin.IsAlmostEqualTo(new XYZ(100 / 304.8, 0, 0)));
		Assert.True(connector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisX));
	}

	[Fact]
	public void ProductSettingsAddEachSizeAsATypeNamedByItsProductCode()
	{
		Application app = new Application();
		Document project = app.NewProject();
		FamilySymbol first = null;
		FamilySymbol second = null;
		Assert.Equal(COperationResult.ResultType.Success, CreateBySettings(app, project, "SRR", "SRR", ref first).result);
		// The variant id "SRR;900;400" asks for another size of the same product; its length of
		// 900 shows in L below.
		Assert.Equal(COperationResult.ResultType.Success, CreateBySettings(app, project, "SRR", "SRR;900;400", ref second).result);

		Assert.Equal("SRR-250-300x200", first.Name);
		Assert.Equal("SRR-315-400x250", second.Name);
		// The second call adds its type to the family made by the first call, so the family holds
		// both types in creation order.
		Assert.Equal(new[] { "SRR-250-300x200", "SRR-315-400x250" }, second.Family.Symbols().Select(s => s.Name));
		Assert.Equal("900 mm", TypeText(second, "L"));
	}

	[Fact]
	public void MissingProductFailsWithTheCreatorsMessageAndLoadsNothing()
	{
		Application app = new Application();
		Document project = app.NewProject();
		FamilySymbol symbol = null;
		COperationResult result = CreateBySettings(app, project, "NO-SUCH", "NO-SUCH", ref symbol);
		// The settings path reports the missing product as a FAILED result with a single message
		// keyed by the product id, and it leaves the symbol null.
		Assert.Equal(COperationResult.ResultType.FAILED, result.result);
		Assert.Equal("NO-SUCH: The product is not in the product database", result.Select(m => m.objectId + ": " + m.description).Single());
		Assert.Null(symbol);

		// The request path instead returns null and writes an error line to the application
		// journal.
		Assert.Null(CreateByRequest(app, project, Request(Repo("samples/products/Products.qpd"), "<QPDClass><Name>dSilencerType</Name></QPDClass>", "NO-SUCH", "")));
		Assert.Contains(app.m_journal, line => line.EndsWith("Error: CPluginFamilyCreator: no product family of the product 'NO-SUCH' in the product database"));
		// Neither path leaves a family in the project.
		Assert.Empty(project.m_data.m_elements.OfType<Family>());
	}
}
