// Part 010's AHU families of the plug-in (CPluginAhuCreator, as 002's BaseBelviLixAhu.InstallToPureRevit runs it): the
// unit's and its components' families made from the plug-in's AHU XML and its geometry models, their parameters, the
// XML kept on the elements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitCommonUtils.Plugins;
using Xunit;

public class Ahu010Tests
{
	/// <summary>
	/// The GmModel element carries the geometry model as Base64 of its UTF-8 bytes. So
	/// "&lt;CGmModel&gt;…" becomes the text that CPluginAhuCreator reads back.
	/// </summary>
	private static string Model(string gmModelXml)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(gmModelXml));
	}

	/// <summary>A unit as the plug-in serializes it: a supply connection 221 at x = 2000 mm, a silencer with a model and
	/// a damper without one.</summary>
	private static readonly string UnitXml = "<?xml version=\"1.0\" encoding=\"utf-16\"?>"
		+ "<BelviLixAhu xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ID>AHU-7</ID><Name>Unit 7</Name>"
		+ "<prop id=\"SFP\" d=\"SFP value\" v=\"1.5\" u=\"kW/(m3/s)\" visibility=\"true\" />"
		+ "<prop id=\"Qv\" d=\"Supply air flow\" v=\"800\" u=\"l/s\" visibility=\"true\" />"
		+ "<prop id=\"Internal\" d=\"Internal\" v=\"1\" u=\"\" visibility=\"false\" />"
		+ "<ProductCode>AHU-800-R</ProductCode><Vendor>TalneFen</Vendor>"
		+ "<Document d=\"Data sheet\" documenttype=\"url\">http://localhost/ahu7.pdf</Document>"
		+ "<Connection xsi:type=\"BelviLixAhuConnection\"><ID>C1</ID>"
		+ "<prop id=\"Qv_ls\" d=\"Air flow\" v=\"800\" u=\"l/s\" visibility=\"true\" /><prop id=\"Dp_Pa\" d=\"Pressure drop\" v=\"120\" u=\"Pa\" visibility=\"true\" />"
		+ "<SystemType>supply</SystemType><SystemTypeID>221</SystemTypeID><ConnectionType>duct</ConnectionType>"
		+ "<PositionInMainPartCS><X>2000</X><Y>0</Y><Z>0</Z></PositionInMainPartCS></Connection>"
		+ "<GmModel nNodes=\"2\">" + Model("<CGmModel><qmd_box x='0' y='-400' z='-500' nz='1' ax='1' length='2000' width='800' height='1000'/>"
			+ "<qmd_connectionpoint id='221' locR='2000' locTheta='90' locPhi='0' dirTheta='90' dirPhi='0' dim1='500' dim2='300'/></CGmModel>") + "</GmModel>"
		+ "<Components xsi:type=\"BelviLixAhuComponent\"><ID>S1</ID><Name>Silencer</Name>"
		+ "<prop id=\"L\" d=\"Length\" v=\"900\" u=\"mm\" visibility=\"true\" /><ProductCode>SIL-500x300</ProductCode>"
		+ "<GmModel nNodes=\"1\">" + Model("<CGmModel><qmd_box x='0' y='-250' z='-150' nz='1' ax='1' length='900' width='500' height='300'/></CGmModel>") + "</GmModel>"
		+ "<IsComponent>true</IsComponent></Components>"
		+ "<Components xsi:type=\"BelviLixAhuComponent\"><ID>D1</ID><Name>Damper</Name><IsComponent>true</IsComponent></Components>"
		+ "<IsComponent>false</IsComponent><PressureRiseSupply>350</PressureRiseSupply><PressureRiseExtract>250</PressureRiseExtract></BelviLixAhu>";

	/// <summary>
	/// Families are built from the repository's FamilyTemplates folder. The symbols come back in
	/// creation order, the unit first and then its modelled components.
	/// </summary>
	private static List<FamilySymbol> Install(Application app, Document project, string xml)
	{
		return new CPluginAhuCreator(app, project, FamilyCreatorTests.Repo("FamilyTemplates"), xml).CreateFamilies();
	}

	[Fact]
	public void CreateFamiliesLoadsTheUnitAndItsModelledComponentsWithTheirParametersAndXml()
	{
		Application app = new Application();
		Document project = app.NewProject();
		List<FamilySymbol> symbols = Install(app, project, UnitXml);

		// The damper D1 has no GmModel, so only the unit and the silencer get families. Each
		// family is named by its ProductCode.
		Assert.Equal(new[] { "AHU-800-R", "SIL-500x300" }, symbols.Select(s => s.Name).ToArray());
		Assert.Equal(BuiltInCategory.OST_MechanicalEquipment, ElemId.GetCategoryValue(symbols[0].Family.FamilyCategory.Id));
		Assert.Equal(BuiltInCategory.OST_DuctAccessory, ElemId.GetCategoryValue(symbols[1].Family.FamilyCategory.Id));
		Assert.Equal("AHU-800-R", symbols[0].LookupParameter("ProductCode").AsString());
		// A Document element becomes a parameter named by its d attribute, holding the element's
		// text.
		Assert.Equal("http://localhost/ahu7.pdf", symbols[0].LookupParameter("Data sheet").AsString());
		Document family = project.EditFamily(symbols[0].Family);
		ConnectorElement connector = family.m_data.m_elements.OfType<ConnectorElement>().Single();
		// Revit stores lengths in feet, and 304.8 mm make one foot. So dim1 = 500 of connection
		// point 221 must come back as 500 mm of width.
		Assert.Equal(500.0, connector.Width * 304.8, 6);
		// PositionInMainPartCS X = 2000 mm becomes 2000 / 304.8 ≈ 6.562 ft on the x axis.
		Assert.True(connector.Origin.IsAlmostEqualTo(new XYZ(2000 / 304.8, 0, 0)));
		// The connector's flow is tied to a family parameter named from the connection's system
		// type ("Supply"), its number among those connections (1) and the prop's d text ("Air
		// flow").
		Assert.Equal("Supply 1 Air flow", family.FamilyManager.GetAssociatedFamilyParameter(connector.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM)).Definition.Name);

		FamilyInstance unit, silencer;
		// Instances can be placed only inside a started transaction, and only after each symbol
		// has been activated.
		using (Transaction transaction = new Transaction(project, "Place"))
		{
			transaction.Start();
			symbols.ForEach(s => s.Activate());
			unit = project.Create.NewFamilyInstance(XYZ.Zero, symbols[0], StructuralType.NonStructural);
			silencer = project.Create.NewFamilyInstance(new XYZ(10, 0, 0), symbols[1], StructuralType.NonStructural);
			transaction.Commit();
		}
		// Qv with unit l/s becomes a flow parameter shown as "800 L/s". SFP keeps its value and
		// unit as the text "1.5 kW/(m3/s)".
		Assert.Equal("800 L/s", unit.LookupParameter("Supply air flow").AsValueString());
		Assert.Equal("800 L/s", unit.LookupParameter("Supply 1 Air flow").AsValueString());
		Assert.Equal("120 Pa", unit.LookupParameter("Supply 1 Pressure drop").AsValueString());
		// PressureRiseSupply 350 becomes a pressure parameter, "350 Pa".
		Assert.Equal("350 Pa", unit.LookupParameter("Pressure rise, supply").AsValueString());
		Assert.Equal("1.5 kW/(m3/s)", unit.LookupParameter("SFP value").AsString());
		// The prop with visibility="false" gives no parameter.
		Assert.Null(unit.LookupParameter("Internal"));
		// Length with unit mm is kept as text, so it is read with AsString.
		Assert.Equal("900 mm", silencer.LookupParameter("Length").AsString());
		// The whole unit XML is stored on the unit unchanged.
		Assert.Equal(UnitXml, CPluginAhuCreator.getXmlData(unit));
		// The silencer stores only its component's XML. It reads back with CAhuConnection as an
		// extra known type, and its ID S1 survives.
		CPluginAhuComponent component = CXmlSerializeUtils.DeserializeObject<CPluginAhuComponent>(CPluginAhuCreator.getXmlData(silencer), new[] { typeof(CAhuConnection) });
		Assert.Equal("S1", component.id);
	}

	[Fact]
	public void UnreadableXmlLoadsNothing()
	{
		Application app = new Application();
		Document project = app.NewProject();

		Assert.Empty(Install(app, project, "<BelviLixAhu><Width>wide</Width></BelviLixAhu>"));
		Assert.Empty(project.m_data.m_elements.OfType<Family>());
	}
}
