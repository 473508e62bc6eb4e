// The native product data of part 010: the product database and its dictionary (QpdUtils.openQb), the product
// families made from it by part class (CProductFamily.createProductFamily), the Q-model and its parameter overrides,
// the static geometry model, and the type values written from the product record. Input: samples/products.
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;
using Xunit;

public unsafe class ProductDataTests
{
	private const int Silencer = 205;
	private const int Hanger = 751;

	private static string Sample(string name)
	{
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
		{
			string path = Path.Combine(d.FullName, "samples", "products", name);
			if (File.Exists(path)) return path;
		}
		throw new FileNotFoundException(name);
	}

	private static CQbase Open()
	{
		CQbase qb;
		Assert.True(QpdUtils.openQb(&qb, Sample("Products.ddq"), Sample("Products.qpd"), true));
		return qb;
	}

	[Fact]
	public void DatabaseOpensOnlyWithItsDictionary()
	{
		CQbase qb = Open();
		Assert.Equal("1.0", new string(qb.version));
		string otherDictionary = Path.GetTempFileName();
		File.WriteAllText(otherDictionary, "<DDQ name='Other'><Class name='dSilencerType'/></DDQ>");
		Assert.False(QpdUtils.openQb(&qb, otherDictionary, Sample("Products.qpd"), true));
		File.WriteAllText(otherDictionary, "<DDQ name='BelviLix'><Class name='dSilencerType'/><Class name='SupportAndHanger'/></DDQ>");
		Assert.False(QpdUtils.openQb(&qb, otherDictionary, Sample("Products.qpd"), true));
		File.Delete(otherDictionary);
	}

	[Fact]
	public void ProductFamilyIsOfItsPartClassAndSize()
	{
		CQbase qb = Open();
		using (CProductFamily family = CProductFamily.createProductFamily(&qb, Silencer, "SRR", "Silencer", "SRR 250"))
		{
			CDuctComponentFamily duct = Assert.IsType<CDuctComponentFamily>(family);
			Assert.Equal(BuiltInCategory.OST_DuctAccessory, family.builtInCategory);
			Assert.Equal(Silencer, family.partClassId);
			Assert.True(family.isParametric);
			Assert.Equal("SRR-250-300x200", family.qpdProductCode);
			Assert.Equal(300, duct.ductSize->width);
			Assert.Equal(600.0, duct.dimensions->length);
		}
		using (CProductFamily family = CProductFamily.createProductFamily(&qb, Silencer, "SRR", 400, 900, "Silencer", "SRR 315"))
		{
			Assert.Equal("SRR-315-400x250", family.qpdProductCode);
			Assert.Contains("L=900", family.qmodelParamValues);
		}
		using (CProductFamily family = CProductFamily.createProductFamily(&qb, Hanger, "HNG-M10", "Hanger", "M10"))
		{
			Assert.Equal(typeof(CProductFamily), family.GetType());
			Assert.Equal(BuiltInCategory.OST_GenericModel, family.builtInCategory);
			Assert.True(family.isStatic);
			Assert.Equal("HNG-M10-500", family.qpdProductCode);
		}
	}

	[Fact]
	public void MissingProductWrongClassOrSizeMakesNoFamily()
	{
		CQbase qb = Open();
		Assert.Null(CProductFamily.createProductFamily(&qb, Silencer, "NO-SUCH-ID", "F", "T"));
		Assert.Null(CProductFamily.createProductFamily(&qb, Hanger, "SRR", "F", "T"));
		Assert.Null(CProductFamily.createProductFamily(&qb, Silencer, "SRR", 123, 456, "F", "T"));
	}

	[Fact]
	public void QmodelHoldsTheProductsGeometryAndTheOverriddenValues()
	{
		CQbase qb = Open();
		using (CProductFamily family = CProductFamily.createProductFamily(&qb, Silencer, "SRR", "Silencer", "SRR 250"))
		{
			Assert.True(family.overrideQModelParams(&qb, "L=750;W=320"));
			Assert.False(family.overrideQModelParams(&qb, "NoSuchVariable=1"));
			Assert.False(family.overrideQModelParams(&qb, "L=long"));
			CQmodel* qm = NativeMethods.createQmodel(family.qpdProductQmodelStr, (int)family.qGeometryLevelForConversion, family.qmodelParamValues);
			CQmodelRfa* rfa = qm->rfa;
			Assert.Equal(5, rfa->designPlanesCount);
			Assert.Equal("L", new string(rfa->designPlanes[1].offsetVariable));
			CQmrSolid* revolution = MagiQCore.QmrNative.getFirstSolid(rfa);
			Assert.Equal(CQmrSolid.solidTypeId.solid_Revolve, revolution->type);
			Assert.Equal(2, revolution->pathId);
			CQmrSolid* extrusion = revolution->nextSolid;
			Assert.Equal(500.0, extrusion->length);
			Assert.Equal(3, MagiQCore.QmrNative.getIdAt(&extrusion->profileIds, 0));
			Assert.True(extrusion->nextSolid == null);
			CQmrConnectionPoint* inlet = MagiQCore.QmrNative.getFirstConnectionPoint(rfa);
			Assert.True(MagiQCore.QmrNative.isRoundConnection(inlet));
			Assert.True(MagiQCore.QmrNative.isRectangularConnection(inlet->nextConnectionPoint));
			Assert.Equal(200.0, inlet->nextConnectionPoint->height);
			Assert.Equal(750.0, rfa->variables[0].value);
			Assert.Equal(320.0, rfa->variables[2].value);
			Assert.Equal(250.0, rfa->variables[1].value);
			NativeMethods.destroyQmodel(qm);
		}
	}

	[Fact]
	public void SolidSwitchedOffIsDroppedWithNonExistingItems()
	{
		string model = "<CQmodel><CQmodelRfa><CQmrVariable name='Cover' valueType='BOOLEAN' value='1'/>" +
			"<CQmrSolid id='1' hasExistenceParam='true' existenceParamName='Cover'/><CQmrSolid id='2'/></CQmodelRfa></CQmodel>";
		CQmodel* on = NativeMethods.createQmodel(model, (int)QmodelGeometryBuildFalg.DropAllNotExistingItems, null);
		CQmodel* off = NativeMethods.createQmodel(model, (int)QmodelGeometryBuildFalg.DropAllNotExistingItems, "Cover=false");
		CQmodel* kept = NativeMethods.createQmodel(model, 0, "Cover=false");
		Assert.Equal(2, on->rfa->solidsCount);
		Assert.Equal(1, off->rfa->solidsCount);
		Assert.Equal(2, off->rfa->solids->id);
		Assert.Equal(2, kept->rfa->solidsCount);
		NativeMethods.destroyQmodel(on);
		NativeMethods.destroyQmodel(off);
		NativeMethods.destroyQmodel(kept);
	}

	[Fact]
	public void StaticProductHasItsBoxAndCylinder()
	{
		CQbase qb = Open();
		using (CProductFamily family = CProductFamily.createProductFamily(&qb, Hanger, "HNG-M10", "Hanger", "M10"))
		{
			CGmModel* gm = family.gmModel;
			Assert.Equal(1, gm->boxCount);
			Assert.Equal(200.0, gm->box->length);
			Assert.Equal(490.0, gm->box->z);
			Assert.Equal(1, gm->cylCount);
			Assert.Equal(10.0, gm->cyl->diameter);
			Assert.Equal(490.0, gm->cyl->height);
		}
		CGmModel* none = NativeXml.New<CGmModel>();
		fixed (char* id = "SRR")
		{
			Assert.False(new CGmModelBuilder(&qb).buildGmModel((CQpd.partClassId)Silencer, id, none, false));
		}
		NativeXml.Free(none);
	}

	[Fact]
	public void TypeGetsTheProductCodeAndRecordValues()
	{
		CQbase qb = Open();
		string template = Path.GetTempFileName();
		File.WriteAllText(template, @"<DocumentData><isFamilyDocument>true</isFamilyDocument><nextId>100</nextId>
			<elements><Family><id>1</id><name>Silencer</name><categoryId>-2008016</categoryId><typeId>-1</typeId><levelId>-1</levelId>
			<familyCategoryId>-2008016</familyCategoryId></Family></elements>
			<family><FamilyData><ownerFamilyId>1</ownerFamilyId><types><FamilyType><name>SRR 315</name></FamilyType></types>
			<currentType>SRR 315</currentType></FamilyData></family></DocumentData>");
		Document document = new Application().NewFamilyDocument(template);
		File.Delete(template);
		using (CProductFamily family = CProductFamily.createProductFamily(&qb, Silencer, "SRR", 400, 900, "Silencer", "SRR 315"))
		using (Transaction t = new Transaction(document, "Type"))
		{
			t.Start();
			Assert.True(family.setFamilyTypeParameters(&qb, document, document.FamilyManager.CurrentType));
			t.Commit();
		}
		FamilyManager manager = document.FamilyManager;
		CParamDefs defs = CParamDefs.instance(document.Application);
		Assert.Equal("SRR-315-400x250", manager.CurrentType.AsString(manager.get_Parameter(defs.definition(CSharedParamId.ProductCode).guid)));
		Assert.Equal("Round to rectangular silencer", manager.CurrentType.AsString(manager.get_Parameter(defs.definition("description_short").guid)));
	}
}
