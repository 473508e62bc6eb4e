// Stand-in for the maker's native C++ library: the product database (QPD) reader and its dictionary (DDQ). Not the
// native file formats: the stand-in's own plain XML, in NativeXml's form (element = struct, attribute = field).
//
// Product database (.qpd):
//   <QPD dictionary="NAME" version="V">            the DDQ it is written against (its name), and its version
//     <CQbProduct id="ID" partClass="CLASS" name="…" productCode="CODE" hostType="0" sizingMode="0"
//                 deviceType="" qmodelVersion="1">
//       <CQbValue name="PARAM" value="…"/>        record values; PARAM is a parameter of CLASS in the DDQ
//       <CQbSize id="S" productCode="CODE" width="" height="" length="" diameter="" params="A=1;B=2"/>
//                                                  the product's sizes (types); the first is the product's own;
//                                                  params: the Q-model variable values of the size
//       <CQmodel>…</CQmodel>                       parametric product: its Q-model (QModel.cs structs), values as
//                                                  evaluated for its first size
//       <CGmModel>…</CGmModel>                     static product: its geometry model (GmModel.cs structs)
//       <CQpdDuctSize …/> <CQpdSize …/>            duct connection size, outer dimensions (mm)
//       <CMcSymbolModel>…</CMcSymbolModel>         a 2D symbol model (the air arrow of an air terminal)
//     </CQbProduct>
//   </QPD>
// CLASS is a part class name (QpdUtils.partClassNameToId). Lengths are in mm, angles in degrees.
// Dictionary (.ddq):
//   <DDQ name="NAME"><Class name="CLASS"><Parameter name="PARAM"/>…</Class>…</DDQ>
// the part classes and the record parameters a database written against it may hold; QB_open checks the
// database against it.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

/// <summary>A product record of the database (its CQbProduct element, without its models).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQbProduct
{
	public fixed char id[64];
	/// <summary>The part class name (QpdUtils.partClassNameToId gives its number).</summary>
	public fixed char partClass[64];
	public fixed char name[128];
	public fixed char productCode[64];
	/// <summary>The Revit host type (200: face based) and the sizing mode.</summary>
	public short hostType;
	public short sizingMode;
	public fixed char deviceType[16];
	/// <summary>The version of the product's Q-model.</summary>
	public short qmodelVersion;
	public CQbValue* values;
	public int valuesCount;
	public CQbSize* sizes;
	public int sizesCount;
}

/// <summary>A record value: a parameter of the product's class and its value as text.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQbValue
{
	public fixed char name[64];
	public fixed char value[256];
}

/// <summary>A size (type) of a product: its product code, dimensions (mm, 0 for none) and the Q-model variable
/// values of the size ("name=value;…").</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQbSize
{
	public fixed char id[64];
	public fixed char productCode[64];
	public short width, height, length, diameter;
	public fixed char @params[512];
}

public static unsafe partial class NativeMethods
{
	/// <summary>Opens the product database file qpdPath with its dictionary ddqPath into qb: the dictionary must be
	/// a DDQ, the database a QPD written against it (its dictionary name), and each product's part class and
	/// record values must stand in the dictionary. False when a file cannot be read or does not match.</summary>
	public static bool QB_open(CQbase* qb, string ddqPath, string qpdPath, bool isReadOnly)
	{
		XElement ddq, qpd;
		try
		{
			ddq = XDocument.Load(ddqPath).Root;
			qpd = XDocument.Load(qpdPath).Root;
		}
		catch (System.Exception)
		{
			return false;
		}
		if (qpdPath.Length >= 1024 || ddqPath.Length >= 1024 || ddq.Name != "DDQ" || qpd.Name != "QPD" || (string)qpd.Attribute("dictionary") != (string)ddq.Attribute("name"))
			return false;
		foreach (XElement product in qpd.Elements("CQbProduct"))
		{
			XElement cls = ddq.Elements("Class").FirstOrDefault(c => (string)c.Attribute("name") == (string)product.Attribute("partClass"));
			if (cls == null)
				return false;
			if (product.Elements("CQbValue").Any(v => !cls.Elements("Parameter").Any(p => (string)p.Attribute("name") == (string)v.Attribute("name"))))
				return false;
		}
		*qb = default(CQbase);
		Write(qb->qpdPath, 1024, qpdPath);
		Write(qb->ddqPath, 1024, ddqPath);
		Write(qb->version, 32, (string)qpd.Attribute("version") ?? "");
		qb->isReadOnly = isReadOnly;
		return true;
	}

	/// <summary>The record of the product (values and sizes), null when the database has no such product.
	/// Released with NativeXml.Free.</summary>
	public static CQbProduct* QB_getProduct(CQbase* qb, string productId)
	{
		XElement product = Product(qb, productId);
		if (product == null)
			return null;
		XElement record = new XElement(product.Name, product.Attributes(), product.Elements("CQbValue"), product.Elements("CQbSize"));
		return NativeXml.Read<CQbProduct>(record.ToString());
	}

	/// <summary>The XML text of the product's item named itemName (its CQmodel, CGmModel, CQpdDuctSize, CQpdSize
	/// or CMcSymbolModel element), to be read by NativeXml or createQmodel; null when it has none.</summary>
	public static string QB_getProductItem(CQbase* qb, string productId, string itemName)
	{
		XElement product = Product(qb, productId);
		XElement item = product == null ? null : product.Element(itemName);
		return item == null ? null : item.ToString();
	}

	/// <summary>A product database of the products named (in the QPD form, with the same dictionary and
	/// version); a product whose Q-model is newer than qmodelMaxVersion is written without it.</summary>
	public static string QB_writeProducts(CQbase* qb, IEnumerable<string> productIds, short qmodelMaxVersion)
	{
		XElement qpd = XDocument.Load(new string(qb->qpdPath)).Root;
		XElement copy = new XElement(qpd.Name, qpd.Attributes());
		foreach (string id in productIds)
		{
			XElement product = new XElement(Product(qb, id));
			if ((int?)product.Attribute("qmodelVersion") > qmodelMaxVersion)
				product.Elements("CQmodel").Remove();
			copy.Add(product);
		}
		return copy.ToString();
	}

	private static XElement Product(CQbase* qb, string productId)
	{
		return XDocument.Load(new string(qb->qpdPath)).Root.Elements("CQbProduct").FirstOrDefault(p => (string)p.Attribute("id") == productId);
	}

	private static void Write(char* text, int length, string value)
	{
		for (int i = 0; i < value.Length && i < length - 1; i++) text[i] = value[i];
	}
}
