// Stand-in for the maker's native C++ library: the product database handle CQbase, the parametric product model
// CQmodel and its Revit-shaped form CQmodelRfa with its CQmr* items, and the small native arrays the managed code
// passes around. Not the native library: plain structs in unmanaged memory, filled from the stand-in's own XML
// product file (phase B). Lengths are in mm and angles in degrees, as the native library gives them; positions and
// directions are in the model's coordinates (x right, y back, z up). A model's items are arrays (a pointer field and
// its length in the field of the same name plus "Count", as NativeXml fills them); the reader links each item to the
// next one of its array through its next* field.
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

/// <summary>An open product database (a QPD file read with its DDQ dictionary, NativeMethods.QB_open): the files
/// it was opened from and the database's version; its products are read from the file when asked for
/// (Qbase.cs).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQbase
{
	public fixed char qpdPath[1024];
	public fixed char ddqPath[1024];
	/// <summary>The version the QPD file states.</summary>
	public fixed char version[32];
	/// <summary>True when opened without writing back.</summary>
	public bool isReadOnly;
}

/// <summary>A parametric product model (QMD) of one product, evaluated for one size; its Revit-shaped form is the
/// CQmodelRfa it holds. Its other fields are the reader's own (phase B).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmodel
{
	/// <summary>Load-type bits of the model (NativeMethods.getQmodelLoadType): 1 detailed, 2 symbolic parts.</summary>
	public int loadType;
	/// <summary>The detail mode set by NativeMethods.setQmodelDetailMode.</summary>
	public short detailMode;
	public short semiShowPlus;
	public short semiShowMinus;
	/// <summary>The model shaped for Revit (one).</summary>
	public CQmodelRfa* rfa;
	public int rfaCount;
}

/// <summary>A product model shaped for Revit: the main model or one of its sub-models (nested families).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmodelRfa
{
	public enum Type
	{
		MAIN = 0,
		SUBMODEL = 1,
	}

	/// <summary>MAIN for the product's own model, SUBMODEL for a nested one.</summary>
	public Type type;
	/// <summary>The model's id within its parent (0 for the main model); CQmdToRfaUtils.buildUniqueName joins the ids of a path.</summary>
	public int id;
	/// <summary>The sub-model's part id; above 0 for a sub-model that is a product part of its own.</summary>
	public int partId;
	/// <summary>The connection points; the first one, the next ones follow nextConnectionPoint.</summary>
	public CQmrConnectionPoint* connectors;
	public int connectorsCount;
	public CQmrSolid* solids;
	public int solidsCount;
	/// <summary>Profile and path curves, found by id (QmrNative.findProfileCurve).</summary>
	public CQmrProfileCurve* profileCurves;
	public int profileCurvesCount;
	/// <summary>Design planes, found by id (CQmdToRfaUtils.QmdRfaMdl_DesignPlane).</summary>
	public CQmrDsgPlane* designPlanes;
	public int designPlanesCount;
	public CQmrSubmodelRef* submodelRefs;
	public int submodelRefsCount;
	public CQmrCopyArray* copyArrays;
	public int copyArraysCount;
	public CQmrVariable* variables;
	public int variablesCount;
	public CQmrMaterial* materials;
	public int materialsCount;
	/// <summary>The sub-models (nested families) the sub-model references place.</summary>
	public CQmodelRfa* subModels;
	public int subModelsCount;
}

/// <summary>A solid of a model: an extrusion, blend, revolution, sweep or swept blend of its profiles.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrSolid
{
	public enum solidTypeId
	{
		solid_Extrusion = 1,
		solid_Blend = 2,
		solid_Revolve = 3,
		solid_Sweep = 4,
		solid_SweptBlend = 5,
	}

	/// <summary>The solid's id in the model (the QmdPrimitiveId of the Revit form).</summary>
	public int id;
	public solidTypeId type;
	/// <summary>True for a void form.</summary>
	public bool isVoid;
	/// <summary>The id of the model's material the solid is made of; 0 for none.</summary>
	public int materialId;
	/// <summary>True when a Yes/No variable of the model switches the solid on and off.</summary>
	public bool hasExistenceParam;
	/// <summary>The name of that variable.</summary>
	public fixed char existenceParamName[64];
	/// <summary>Extrusion length, mm (QmrNative.getSolidLength).</summary>
	public double length;
	/// <summary>The ids of its profile curves: one for an extrusion, revolution or sweep, bottom and top for blends.</summary>
	public CQmrIdArray profileIds;
	/// <summary>The id of its path curve (sweeps, swept blends) or axis curve (revolutions); 0 for none.</summary>
	public int pathId;
	/// <summary>The next solid of the model; null after the last.</summary>
	public CQmrSolid* nextSolid;
}

/// <summary>A list of item ids (QmrNative.getIdCount, getIdAt).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrIdArray
{
	public int* id;
	public int idCount;
}

/// <summary>A connection point (connector) of a model.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrConnectionPoint
{
	public enum shapeTypeId
	{
		round = 1,
		rectangular = 2,
	}

	/// <summary>The point's number in the model (CQmdToRfaConnectorManager.getExistingConnectorSet lists them).</summary>
	public int pointIndex;
	/// <summary>The connector type id, 201 to 719, which gives its system (CGmModelBuilder.connectionPointIdToType);
	/// the Revit connector is named by it.</summary>
	public short id;
	public shapeTypeId shape;
	/// <summary>Sizes in mm: diameter of a round, width and height of a rectangular connection.</summary>
	public double diameter, width, height;
	/// <summary>The variables driving the sizes (empty for none).</summary>
	public fixed char diameterVariable[64];
	public fixed char widthVariable[64];
	public fixed char heightVariable[64];
	/// <summary>Position (mm) and outward direction.</summary>
	public double x, y, z;
	public double dx, dy, dz;
	/// <summary>The id of the design plane the connector's face lies on; 0 for none.</summary>
	public int hostPlaneId;
	/// <summary>The next connection point of the model; null after the last.</summary>
	public CQmrConnectionPoint* nextConnectionPoint;
}

/// <summary>A placement of a sub-model (nested family) in a model.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrSubmodelRef
{
	public int id;
	/// <summary>The id of the placed CQmodelRfa among the model's subModels.</summary>
	public int subModelId;
	/// <summary>The design plane the instance is hosted on (its reference plane is named by this number).</summary>
	public int hostPlaneId;
	/// <summary>Insertion point (mm) and the direction of the sub-model's x axis.</summary>
	public double x, y, z;
	public double dx, dy, dz;
	public CQmrSubmodelRef* nextSubmodelRef;
}

/// <summary>A linear (direct) or radial (sector) array of copies of a model item.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrCopyArray
{
	public enum arrayTypeId
	{
		copyArray_Direct = 1,
		copyArray_Sector = 2,
	}

	public int id;
	public arrayTypeId type;
	/// <summary>The id of the copied item (a sub-model reference).</summary>
	public int itemId;
	/// <summary>Number of members, and the variable that drives it (empty for none).</summary>
	public int count;
	public fixed char countVariable[64];
	/// <summary>Step between members: a vector in mm for direct arrays, an angle in degrees about (dx, dy, dz) for sector arrays.</summary>
	public double stepX, stepY, stepZ;
	public double angle;
	public double dx, dy, dz;
	public CQmrCopyArray* nextCopyArray;
}

/// <summary>A curve of a solid's profile or path: a closed loop of points for profiles, an open one for paths, or a
/// circle or ellipse around its first point.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrProfileCurve
{
	public enum curveTypeId
	{
		polygon = 1,
		circle = 2,
		ellipse = 3,
	}

	public int id;
	public curveTypeId type;
	/// <summary>The design plane the curve is drawn on.</summary>
	public int planeId;
	/// <summary>Radius (circle) or radii (ellipse, radiusY across), mm.</summary>
	public double radius, radiusY;
	public CQmrProfilePoint* points;
	public int pointsCount;
}

/// <summary>A point of a profile curve: a vertex, or the middle point of an arc to the next vertex.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrProfilePoint
{
	/// <summary>Position, mm.</summary>
	public double x, y, z;
	/// <summary>1 for a vertex, 2 for an arc's middle point (CRfaProfilePoint.cuveType).</summary>
	public int pointType;
	/// <summary>The design planes the point lies on (dimensioned to), 0 for none, with the variables driving them.</summary>
	public int planeId1, planeId2;
	public fixed char variable1[64];
	public fixed char variable2[64];
}

/// <summary>A variable (parameter) of a model.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrVariable
{
	public enum valueTypeId
	{
		DOUBLE = 1,
		BOOLEAN = 2,
		ANGLE = 3,
		INTEGER = 4,
		ENUMERATION = 5,
	}

	/// <summary>The variable's name (the family parameter's name).</summary>
	public fixed char name[64];
	/// <summary>What kind of value it holds: a length (DOUBLE, mm), an angle (degrees), a Yes/No, a number.</summary>
	public valueTypeId valueType;
	/// <summary>The value for the evaluated size (mm, degrees, 0/1, number).</summary>
	public double value;
	/// <summary>Its formula in other variables, empty when it is given.</summary>
	public fixed char formula[256];
	/// <summary>True for an instance parameter.</summary>
	public bool isInstance;
}

/// <summary>A design plane of a model (a reference plane of the family, named by its id).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrDsgPlane
{
	public int id;
	/// <summary>A point of the plane (mm) and its normal.</summary>
	public double x, y, z;
	public double nx, ny, nz;
	/// <summary>The plane it is offset from (0 for none) and the variable driving the offset (empty for none).</summary>
	public int basePlaneId;
	public fixed char offsetVariable[64];
}

/// <summary>A material of a model.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQmrMaterial
{
	public int id;
	public fixed char name[64];
	/// <summary>The AutoCAD colour number (for 255-colour approximation) and the true colour, 0 to 255.</summary>
	public int acadColorNo;
	public int red, green, blue;
	/// <summary>Transparency and shininess, 0 to 100.</summary>
	public int transparency;
	public int shininess;
}

/// <summary>A native array of wide strings (e.g. the names of the model parameters accepted for all sizes).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CWszArray
{
	public CWszItem* item;
	public int itemCount;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CWszItem
{
	public fixed char text[128];
}

/// <summary>A native array of floats (operating-area radii in mm, angles in degrees).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CFloatArray
{
	public float* value;
	public int valueCount;
}

/// <summary>The duct connection size of a product, mm: width and height, or a round diameter (height 0).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQpdDuctSize
{
	public short width;
	public short height;
	public short diameter;
}

/// <summary>The outer dimensions of a product, mm.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CQpdSize
{
	public double length, width, height;
}

/// <summary>Product database names.</summary>
public static class CQpd
{
	/// <summary>A product's part class (QpdUtils.partClassNameToId gives the numbers).</summary>
	public enum partClassId
	{
	}
}

/// <summary>A Win32 window handle.</summary>
public struct HWND__
{
}

public static unsafe partial class NativeMethods
{
	/// <summary>The window that has the focus; the stand-in has none (null).</summary>
	public static HWND__* GetActiveWindow()
	{
		return null;
	}

	/// <summary>Releases an array the library allocated (a marshalled string).</summary>
	public static void DeleteArray(void* array)
	{
		if (array != null) Marshal.FreeHGlobal((System.IntPtr)array);
	}

	/// <summary>The Q-model of a product, read from its QMD text (CProductFamily.qpdProductQmodelStr, the
	/// stand-in's XML form of a CQmodel with its CQmodelRfa) and evaluated with the build flags
	/// (QmodelGeometryBuildFalg bits) and the "name=value;…" parameter overrides (null for none): each override
	/// sets the value of the model's variables of that name (a number, or true/false for Yes/No); the stand-in
	/// has no expression evaluator, so what the text computed from a variable stays as the text gives it. With
	/// DropAllNotExistingItems (4) a solid whose existence variable is 0 is left out. Null when the text is no
	/// model or an override names no variable or gives no number. Released with destroyQmodel.</summary>
	public static CQmodel* createQmodel(string qmodelText, int buildFlags, string paramValues)
	{
		XElement model;
		try
		{
			model = XElement.Parse(qmodelText);
		}
		catch (System.Exception)
		{
			return null;
		}
		if (model.Name != "CQmodel")
			return null;
		foreach (string pair in (paramValues ?? "").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
		{
			string[] nameValue = pair.Split('=');
			double value;
			if (nameValue.Length != 2 || !QmodelValue(nameValue[1].Trim(), out value))
				return null;
			XAttribute[] variables = model.Descendants("CQmrVariable").Select(v => v.Attribute("name")).Where(n => n != null && n.Value == nameValue[0].Trim()).ToArray();
			if (variables.Length == 0)
				return null;
			foreach (XAttribute name in variables)
				name.Parent.SetAttributeValue("value", value.ToString("R", CultureInfo.InvariantCulture));
		}
		if ((buildFlags & 4) != 0)
		{
			foreach (XElement solid in model.Descendants("CQmrSolid").ToList())
			{
				XElement variable = solid.Parent.Elements("CQmrVariable").FirstOrDefault(v => (string)v.Attribute("name") == (string)solid.Attribute("existenceParamName"));
				if (IsTrue((string)solid.Attribute("hasExistenceParam")) && variable != null && (double?)variable.Attribute("value") == 0)
					solid.Remove();
			}
		}
		return NativeXml.Read<CQmodel>(model.ToString());
	}

	/// <summary>A variable value of a Q-model parameter: a number, or true (1) / false (0).</summary>
	public static bool QmodelValue(string text, out double value)
	{
		value = text == "true" ? 1 : 0;
		return text == "true" || text == "false" || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	private static bool IsTrue(string text)
	{
		return text == "1" || text == "true";
	}

	/// <summary>Releases a Q-model made by createQmodel, with its Revit-shaped model.</summary>
	public static void destroyQmodel(CQmodel* qm)
	{
		if (qm != null) NativeXml.Free(qm);
	}

	public static int getQmodelLoadType(CQmodel* qm)
	{
		return qm->loadType;
	}

	public static bool setQmodelDetailMode(CQmodel* qm, short detailMode, short semiShowPlus, short semiShowMinus)
	{
		qm->detailMode = detailMode;
		qm->semiShowPlus = semiShowPlus;
		qm->semiShowMinus = semiShowMinus;
		return true;
	}
}
