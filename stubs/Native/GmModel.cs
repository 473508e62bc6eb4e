// Stand-in for the maker's native C++ library: the static geometry model CGmModel with its qmd_* primitives,
// the opaque QMD reader CReadQmd, and the native functions that release them. Not the native library: plain
// structs in unmanaged memory, filled by NativeXml from the stand-in's own XML. Lengths are in mm and angles
// in degrees, as the native library gives them.
using System;
using System.Runtime.InteropServices;

/// <summary>A static geometry model: one array of each primitive kind, with its length.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe partial struct CGmModel
{
	public qmd_layer* layer;
	public int layerCount;
	public qmd_box* box;
	public int boxCount;
	public qmd_cyl* cyl;
	public int cylCount;
	public qmd_cccollar* cccollar;
	public int cccollarCount;
	public qmd_circle* circle;
	public int circleCount;
	public qmd_circular_arc* circular_arc;
	public int circular_arcCount;
	public qmd_elliptical_arc* elliptical_arc;
	public int elliptical_arcCount;
	public qmd_polyline* polyline;
	public int polylineCount;
	public qmd_connectionpoint* connectionpoint;
	public int connectionpointCount;
}

/// <summary>A named layer (a subcategory of the family's category).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct qmd_layer
{
	public fixed char name[64];
}

/// <summary>A box: the rectangle length × width spans from the base point (x, y, z) along the axis (ax, ay, az)
/// and along normal × axis; it is extruded by height along the normal (nx, ny, nz).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct qmd_box
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double length, width, height;
	public fixed char layer[64];
}

/// <summary>A cylinder on the base point (x, y, z) along the normal, with a face thickness and a ProductGeometryType.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct qmd_cyl
{
	public double x, y, z;
	public double nx, ny, nz;
	public double diameter, height, faceThickness;
	public int geomType;
}

/// <summary>A collar: a branch tube from its base point (bx, by, bz) to the main base point (mx, my, mz).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct qmd_cccollar
{
	public double mx, my, mz;
	public double mnx, mny, mnz;
	public double bx, by, bz;
	public double bnx, bny, bnz;
	public double diameterMain, diameterBranch, faceThickness;
}

/// <summary>A circle around the base point in the plane normal to (nx, ny, nz).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct qmd_circle
{
	public double x, y, z;
	public double nx, ny, nz;
	public double radius;
	public fixed char layer[64];
}

/// <summary>A circular arc around the base point; angles from the axis (ax, ay, az).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct qmd_circular_arc
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double radius, startAngle, endAngle;
	public fixed char layer[64];
}

/// <summary>An elliptical arc around the base point; radiusX lies along the axis (ax, ay, az).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct qmd_elliptical_arc
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double radiusX, radiusY, startAngle, endAngle;
	public fixed char layer[64];
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct qmd_point
{
	public double x, y, z;
}

/// <summary>An open polyline through its points.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct qmd_polyline
{
	public qmd_point* point;
	public int pointCount;
	public fixed char layer[64];
}

/// <summary>A connection point: its id (the type ranges 201–719), location (locR, locTheta, locPhi) and direction
/// (dirTheta, dirPhi) in spherical coordinates (theta from +Z, phi from +X about Z), a type code and up to three sizes.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct qmd_connectionpoint
{
	public short id;
	public double locR, locTheta, locPhi;
	public double dirTheta, dirPhi;
	public int typeCode;
	public double dim1, dim2, dim3;
}

/// <summary>The native QMD file reader (opaque).</summary>
public struct CReadQmd
{
}

/// <summary>The library's global functions.</summary>
public static unsafe partial class NativeMethods
{
	public static void MTGM_destroy(CGmModel* gm)
	{
		NativeXml.Free(gm);
	}
}

namespace MagiQpdSrvModule
{
	public static unsafe class ForgeCalls
	{
		public static int CGmModel_Destroy(CGmModel* gm)
		{
			NativeMethods.MTGM_destroy(gm);
			return 0;
		}
	}
}

namespace WelvidorRevitAPIModule
{
	public static unsafe class ForgeCalls
	{
		public static int CReadQmd_Destroy(CReadQmd* qmd)
		{
			NativeXml.Free(qmd);
			return 0;
		}
	}
}
