// The parameter layer of part 010: values through CElementParameters with unit conversion, shared parameters by
// CSharedParamId from the shipped definitions, shared family parameters, family settings and the name rules.
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitAPI.Parameter;
using Welvidor.RevitCommonUtils;
using Xunit;

public class ParameterTests
{
	/// <summary>A mechanical equipment family document with one type "T".</summary>
	private static Document NewFamily(Application app)
	{
		// The template is a small XML data file with one family element and one type "T". It is
		// written to a temp file and deleted once the family document is built from it.
		string template = Path.GetTempFileName();
		File.WriteAllText(template, @"<DocumentData><isFamilyDocument>true</isFamilyDocument><nextId>100</nextId>
			<elements><Family><id>1</id><name>Unit</name><categoryId>-2001140</categoryId><typeId>-1</typeId><levelId>-1</levelId>
			<familyCategoryId>-2001140</familyCategoryId></Family></elements>
			<family><FamilyData><ownerFamilyId>1</ownerFamilyId><types><FamilyType><name>T</name></FamilyType></types>
			<currentType>T</currentType></FamilyData></family></DocumentData>");
		Document family = app.NewFamilyDocument(template);
		File.Delete(template);
		return family;
	}

	/// <summary>Loads the family into a new project and places one instance of its type.</summary>
	private static FamilyInstance Place(Document family)
	{
		Document project = family.Application.NewProject();
		// LoadFamily puts the family into the new project, and its first symbol is type "T".
		FamilySymbol symbol = (FamilySymbol)project.GetElement(family.LoadFamily(project).GetFamilySymbolIds().First());
		using (Transaction t = new Transaction(project, "Place"))
		{
			t.Start();
			symbol.Activate();
			FamilyInstance instance = project.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
			t.Commit();
			return instance;
		}
	}

	[Fact]
	public void ValueSetInAUnitIsStoredInInternalUnitsAndReadBackInIt()
	{
		Document family = NewFamily(new Application());
		using (Transaction t = new Transaction(family, "Flow"))
		{
			t.Start();
			// Adds an instance parameter of air-flow spec with an empty group id.
			family.FamilyManager.AddParameter("Flow", new ForgeTypeId(), SpecTypeId.AirFlow, true);
			t.Commit();
		}
		FamilyInstance instance = Place(family);

		double flow = 0.0;
		string text = null;
		using (Transaction t = new Transaction(instance.Document, "Set"))
		{
			t.Start();
			// setValue takes 250 in litres per second and converts it before storing.
			Assert.True(new CElementParameters(instance).setValue("Flow", 250.0, UnitTypeId.LitersPerSecond));
			t.Commit();
		}
		// Internal units are cubic feet per second: 250 × 0.001 m³ / 0.3048³ m³ ≈ 8.8287.
		Assert.Equal(250.0 * 0.001 / Math.Pow(0.3048, 3), instance.LookupParameter("Flow").AsDouble(), 9);
		// Reading by ParameterId in the same unit converts the stored value back to 250.
		Assert.True(new CElementParameters(instance).tryGetValue((ParameterId)"Flow", ref flow, UnitTypeId.LitersPerSecond));
		Assert.Equal(250.0, flow, 9);
		// The string overload returns the display text together with its unit.
		Assert.True(new CElementParameters(instance).tryGetValue("Flow", ref text));
		Assert.Equal("250 L/s", text);
	}

	[Fact]
	public void DefinitionsComeFromTheShippedFiles()
	{
		CParamDefs defs = CParamDefs.instance(new Application());
		CSharedParamDef productCode = defs.definition(CSharedParamId.ProductCode);
		Assert.Equal(new Guid("7a1159a2-a12f-4295-8668-5e98bfee981b"), productCode.guid);
		// The definition's GUID agrees with the external definition loaded from the shipped file.
		Assert.Equal(productCode.guid, productCode.externalDefinition.GUID);
		Assert.Equal("ProductCode", productCode.name);
		Assert.Equal(SpecTypeId.String.Text, productCode.externalDefinition.GetDataType());
		Assert.Equal("magiPartTypeId", defs.definition(CParamId.PartTypeId).name);
	}

	[Fact]
	public void SharedFamilyParameterIsFoundByItsIdInTheProject()
	{
		Document family = NewFamily(new Application());
		using (Transaction t = new Transaction(family, "Parameters"))
		{
			t.Start();
			// The parameter is added as a type parameter, so the value set on type "T" is read
			// from the symbol rather than from the instance.
			FamilyParameter productCode = new CParameterManager(family).addSharedFamilyParameter(CSharedParamId.ProductCode, BuiltInCategory.OST_MechanicalEquipment, 0);
			Assert.False(productCode.IsInstance);
			family.FamilyManager.Set(productCode, "NVG-10-R-LH");
			t.Commit();
		}
		FamilySymbol symbol = Place(family).Symbol;

		string code = null;
		Assert.True(new CElementParameters(symbol).tryGetValue(CSharedParamId.ProductCode, ref code));
		Assert.Equal("NVG-10-R-LH", code);
		// A shared id that the family never received reports as absent rather than throwing.
		Assert.False(new CElementParameters(symbol).paramExists(CSharedParamId.ProductId));
	}

	[Fact]
	public void UnknownParametersAreNotFound()
	{
		FamilyInstance instance = Place(NewFamily(new Application()));
		CElementParameters parameters = new CElementParameters(instance);
		double value = 1.0;
		// Unknown names make tryGetValue and setValue return false, while a shared id missing from
		// the element throws InternalDefinitionNotFound. In every case, value keeps its 1.0.
		Assert.False(parameters.tryGetValue("No such parameter", ref value, UnitTypeId.Millimeters));
		Assert.False(parameters.setValue("No such parameter", 2.0));
		EParamHandlingException e = Assert.Throws<EParamHandlingException>(() => parameters.tryGetValue(CSharedParamId.ActivePower, ref value));
		Assert.Equal(ParamHandlingStatus.InternalDefinitionNotFound, e.errorCode);
		Assert.Equal(1.0, value);
	}

	[Fact]
	public void ConnectorDataTravelsWithTheFamily()
	{
		Document family = NewFamily(new Application());
		// The connector data is serialized to XML and stored as a family setting, then read back
		// after the family is loaded into a project.
		CConnectorInfoArray data = new CConnectorInfoArray();
		data.connectorInfoSet.Add(new CConnectorInfo { id = 3, qpdSystemId = 51, isHeating = true });
		using (Transaction t = new Transaction(family, "Settings"))
		{
			t.Start();
			CFamilySettings settings = new CFamilySettings(family.OwnerFamily);
			settings.SetValue(CFamilySettingNames.QpdConnectorInfo, CXmlSerializeUtils.SerializeObject(data, null));
			settings.SaveSettings();
			t.Commit();
		}

		CConnectorInfo connector = StaticUtils.familyConnectorData(Place(family).Symbol.Family).connectorInfoSet.Single();
		Assert.Equal(3, connector.id);
		Assert.Equal(51, connector.qpdSystemId);
		Assert.True(connector.isHeating);
	}

	[Fact]
	public void IllegalCharactersAreRemovedFromNames()
	{
		// Revit names lose \ : { } [ ] | ; < > ? ` ~ but keep / * and the quote. File names lose \
		// : | < > ? / * and the quote but keep braces, brackets, ; ` and ~.
		string name = @"AHU\1:{a}[b]|c;<d>?`~/*""";
		string fileName = name;
		StaticUtils.RemoveIllegalRevitCharacters(ref name);
		StaticUtils.RemoveIllegalRfaCharacters(ref fileName);
		Assert.Equal(@"AHU1abcd/*""", name);
		Assert.Equal("AHU1{a}[b]c;d`~", fileName);
	}
}
