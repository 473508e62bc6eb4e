// Stand-in for the maker's native C++ library: the qmd_* geometry primitives that GmModel.cs does not hold yet
// (solids and faces of a QMD model). Lengths are in mm and angles in degrees, as the native library gives them.
// Each struct has the byte size the native one has (the element size Module1's std::vector allocators use for it).
using System.Runtime.InteropServices;

/// <summary>A cone on the base point (x, y, z) along the normal, from diameterBase to diameterTop over its height,
/// with a face thickness.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 170)]
public struct qmd_cone
{
	public double x, y, z;
	public double nx, ny, nz;
	public double diameterBase, diameterTop, height, faceThickness;
}

/// <summary>A reduction from the circle of the diameter on the base point (x, y, z) to the rectangle length × width
/// at height along the normal; the length lies along the axis (ax, ay, az).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 170)]
public struct qmd_Cir_Rect_Reduction
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double diameter, length, width, height, faceThickness;
}

/// <summary>A torus around the centre (x, y, z) and the normal: a tube of the diameter along the circle of the radius.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 74)]
public struct qmd_torus
{
	public double x, y, z;
	public double nx, ny, nz;
	public double radius, diameter;
}

/// <summary>A ball around the centre (x, y, z).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 42)]
public struct qmd_ball
{
	public double x, y, z;
	public double diameter;
}

/// <summary>A segment of the ball around the centre (x, y, z): the cap of the height towards the normal.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 122)]
public struct qmd_ballsegment
{
	public double x, y, z;
	public double nx, ny, nz;
	public double diameter, height;
}

/// <summary>A collar on a plane: a branch tube from its base point (bx, by, bz) along its normal to the plane through
/// (px, py, pz) normal to (pnx, pny, pnz).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 114)]
public struct qmd_cpcollar
{
	public double px, py, pz;
	public double pnx, pny, pnz;
	public double bx, by, bz;
	public double bnx, bny, bnz;
	public double diameter, faceThickness;
}

/// <summary>An elbow: a tube of the diameter bent by the angle around the centre (x, y, z) in the plane normal to
/// (nx, ny, nz), starting at the radius along the axis (ax, ay, az).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 114)]
public struct qmd_elbow
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double radius, diameter, angle, faceThickness;
}

/// <summary>A hexagonal nut on the base point (x, y, z) along the normal: width across the flats, a corner towards
/// the axis (ax, ay, az).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 102)]
public struct qmd_nut
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double width, height;
}

/// <summary>A plane polygon face through its points (closed).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 278)]
public unsafe struct qmd_polyface
{
	public qmd_point* point;
	public int pointCount;
}

/// <summary>A disc face around the base point (x, y, z) in the plane normal to (nx, ny, nz).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 74)]
public struct qmd_circface
{
	public double x, y, z;
	public double nx, ny, nz;
	public double radius;
}

/// <summary>A face on a cylinder around the base point (x, y, z) along the normal: the arc of the radius from
/// startAngle to endAngle (from the axis (ax, ay, az)) over the height.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 154)]
public struct qmd_arcface
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double radius, height, startAngle, endAngle;
}

/// <summary>A ring sector face around the base point (x, y, z) in the plane normal to (nx, ny, nz): between the two
/// radii, from startAngle to endAngle (from the axis (ax, ay, az)).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 226)]
public struct qmd_ringsectface
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double innerRadius, outerRadius, startAngle, endAngle;
}

/// <summary>A circle segment face (between the arc and its chord) around the base point (x, y, z) in the plane normal
/// to (nx, ny, nz), from startAngle to endAngle (from the axis (ax, ay, az)).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 146)]
public struct qmd_segface
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double radius, startAngle, endAngle;
}

/// <summary>A circle sector face (between the arc and its two radii) around the base point (x, y, z) in the plane
/// normal to (nx, ny, nz), from startAngle to endAngle (from the axis (ax, ay, az)).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 146)]
public struct qmd_sectface
{
	public double x, y, z;
	public double nx, ny, nz;
	public double ax, ay, az;
	public double radius, startAngle, endAngle;
}

/// <summary>A parallelogram face from the corner (x, y, z) along the sides (ax, ay, az) and (bx, by, bz), thickened
/// by the width along its normal.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 154)]
public struct qmd_paface
{
	public double x, y, z;
	public double ax, ay, az;
	public double bx, by, bz;
	public double width;
}

/// <summary>A parallelogram face from the corner (x, y, z) along the sides (ax, ay, az) and (bx, by, bz), with no
/// width.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2, Size = 106)]
public struct qmd_paface_zero_width
{
	public double x, y, z;
	public double ax, ay, az;
	public double bx, by, bz;
}
