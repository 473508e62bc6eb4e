// Stand-in for Revit's API (geometry value types): not Revit. Points, vectors, transforms, planes, lines and
// arcs compute for real, because the add-ins' results rest on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class XYZ
	{
		private const double Tolerance = 1e-9;

		public XYZ() : this(0, 0, 0) { }
		public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }

		public static XYZ Zero { get { return new XYZ(0, 0, 0); } }
		public static XYZ BasisX { get { return new XYZ(1, 0, 0); } }
		public static XYZ BasisY { get { return new XYZ(0, 1, 0); } }
		public static XYZ BasisZ { get { return new XYZ(0, 0, 1); } }

		public double this[int index] { get { return index == 0 ? X : index == 1 ? Y : Z; } }

		public XYZ Add(XYZ source) { return new XYZ(X + source.X, Y + source.Y, Z + source.Z); }
		public XYZ Subtract(XYZ source) { return new XYZ(X - source.X, Y - source.Y, Z - source.Z); }
		public XYZ Multiply(double value) { return new XYZ(X * value, Y * value, Z * value); }
		public XYZ Divide(double value) { return new XYZ(X / value, Y / value, Z / value); }
		public XYZ Negate() { return new XYZ(-X, -Y, -Z); }
		public double DotProduct(XYZ source) { return X * source.X + Y * source.Y + Z * source.Z; }
		public XYZ CrossProduct(XYZ source) { return new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X); }
		public double GetLength() { return Math.Sqrt(DotProduct(this)); }
		public bool IsZeroLength() { return GetLength() < Tolerance; }
		public double DistanceTo(XYZ source) { return Subtract(source).GetLength(); }

		public XYZ Normalize()
		{
			double l = GetLength();
			return l < Tolerance ? Zero : Divide(l);
		}

		public double AngleTo(XYZ source)
		{
			double c = Normalize().DotProduct(source.Normalize());
			return Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
		}

		/// <summary>The angle from this vector to the other, counter-clockwise about the normal, in [0, 2pi).</summary>
		public double AngleOnPlaneTo(XYZ right, XYZ normal)
		{
			XYZ n = normal.Normalize();
			XYZ a = Subtract(n.Multiply(DotProduct(n))), b = right.Subtract(n.Multiply(right.DotProduct(n)));
			double angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
			return angle < 0 ? angle + 2 * Math.PI : angle;
		}

		public bool IsAlmostEqualTo(XYZ source) { return IsAlmostEqualTo(source, 1e-9); }
		public bool IsAlmostEqualTo(XYZ source, double tolerance) { return DistanceTo(source) <= tolerance; }

		public static XYZ operator +(XYZ a, XYZ b) { return a.Add(b); }
		public static XYZ operator -(XYZ a, XYZ b) { return a.Subtract(b); }
		public static XYZ operator -(XYZ a) { return a.Negate(); }
		public static XYZ operator *(XYZ a, double d) { return a.Multiply(d); }
		public static XYZ operator *(double d, XYZ a) { return a.Multiply(d); }
		public static XYZ operator /(XYZ a, double d) { return a.Divide(d); }

		/// <summary>
		/// Trailing zeros are dropped here, so the point (1, 2, 3) prints as "(1, 2, 3)". Revit
		/// prints each coordinate with nine decimals.
		/// </summary>
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.#########}, {1:0.#########}, {2:0.#########})", X, Y, Z); }
	}

	public partial class Transform
	{
		public Transform(Transform source)
		{
			Origin = source.Origin;
			BasisX = source.BasisX;
			BasisY = source.BasisY;
			BasisZ = source.BasisZ;
		}

		private Transform(XYZ origin, XYZ x, XYZ y, XYZ z)
		{
			Origin = origin;
			BasisX = x;
			BasisY = y;
			BasisZ = z;
		}

		public XYZ Origin { get; set; }
		public XYZ BasisX { get; set; }
		public XYZ BasisY { get; set; }
		public XYZ BasisZ { get; set; }

		public static Transform Identity { get { return new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ); } }
		public bool IsIdentity { get { return Origin.IsZeroLength() && BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ); } }

		public XYZ OfVector(XYZ v) { return BasisX.Multiply(v.X).Add(BasisY.Multiply(v.Y)).Add(BasisZ.Multiply(v.Z)); }
		public XYZ OfPoint(XYZ p) { return Origin.Add(OfVector(p)); }

		public Transform Multiply(Transform right)
		{
			return new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));
		}

		public static Transform CreateTranslation(XYZ vector)
		{
			return new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
		}

		public static Transform CreateRotation(XYZ axis, double angle)
		{
			return CreateRotationAtPoint(axis, angle, XYZ.Zero);
		}

		public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
		{
			XYZ k = axis.Normalize();
			Func<XYZ, XYZ> rot = v => v.Multiply(Math.Cos(angle)).Add(k.CrossProduct(v).Multiply(Math.Sin(angle))).Add(k.Multiply(k.DotProduct(v) * (1 - Math.Cos(angle))));
			Transform t = new Transform(XYZ.Zero, rot(XYZ.BasisX), rot(XYZ.BasisY), rot(XYZ.BasisZ));
			t.Origin = origin.Subtract(t.OfVector(origin));
			return t;
		}

		public static Transform CreateReflection(Plane plane)
		{
			XYZ n = plane.Normal.Normalize();
			Func<XYZ, XYZ> refl = v => v.Subtract(n.Multiply(2 * v.DotProduct(n)));
			Transform t = new Transform(XYZ.Zero, refl(XYZ.BasisX), refl(XYZ.BasisY), refl(XYZ.BasisZ));
			t.Origin = plane.Origin.Subtract(t.OfVector(plane.Origin));
			return t;
		}
	}

	public class Plane
	{
		internal XYZ m_origin;
		internal XYZ m_xVec;
		internal XYZ m_yVec;
		internal XYZ m_normal;

		private Plane(XYZ origin, XYZ xVec, XYZ yVec, XYZ normal)
		{
			m_origin = origin;
			m_xVec = xVec;
			m_yVec = yVec;
			m_normal = normal;
		}

		public XYZ Origin { get { return m_origin; } }
		public XYZ XVec { get { return m_xVec; } }
		public XYZ YVec { get { return m_yVec; } }
		public XYZ Normal { get { return m_normal; } }

		public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
		{
			XYZ n = normal.Normalize();
			if (n.IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The normal has zero length.");
			// The same rule Revit documents: x is perpendicular to the normal and lies in the XY plane when it can.
			XYZ x = Math.Abs(n.Z) > 1 - 1e-9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(n).Normalize();
			return new Plane(origin, x, n.CrossProduct(x), n);
		}

		public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
		{
			XYZ x = basisX.Normalize(), y = basisY.Normalize();
			if (Math.Abs(x.DotProduct(y)) > 1e-9)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The basis vectors are not perpendicular.");
			return new Plane(origin, x, y, x.CrossProduct(y));
		}

		/// <summary>Plane coordinates (u, v) of a point and its signed distance from the plane.</summary>
		internal void Project(XYZ point, out UV uv, out double distance)
		{
			XYZ d = point.Subtract(m_origin);
			uv = new UV(d.DotProduct(m_xVec), d.DotProduct(m_yVec));
			distance = d.DotProduct(m_normal);
		}
	}

	internal class UV
	{
		public UV(double u, double v) { U = u; V = v; }

		public double U { get; private set; }
		public double V { get; private set; }
	}

	public abstract partial class Curve : GeometryObject
	{
		internal bool m_bound = true;

		public bool IsBound { get { return m_bound; } }
		public virtual bool IsCyclic { get { return false; } }
		public abstract double Length { get; }
		public double ApproximateLength { get { return Length; } }

		/// <summary>The point at a curve parameter; normalized parameters run from 0 at the start to 1 at the end.</summary>
		public abstract XYZ Evaluate(double parameter, bool normalized);

		public XYZ GetEndPoint(int index)
		{
			if (!m_bound)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve is unbound.");
			// Any index other than 0 gives the end point here. Revit throws for an index other
			// than 0 or 1.
			return Evaluate(index == 0 ? 0.0 : 1.0, true);
		}

		public abstract Curve CreateTransformed(Transform transform);

		public virtual IList<XYZ> Tessellate()
		{
			return new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };
		}

		public abstract Curve CreateReversed();

		public Curve Clone() { return CreateTransformed(Transform.Identity); }
	}

	public class Line : Curve
	{
		internal XYZ m_origin;
		internal XYZ m_end;

		private Line(XYZ origin, XYZ end, bool bound)
		{
			m_origin = origin;
			m_end = end;
			m_bound = bound;
		}

		public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
		{
			// Lines as short as 1e-5 feet are made here. Revit rejects lines shorter than its
			// short curve tolerance, which is far larger.
			if (endpoint1.DistanceTo(endpoint2) < 1e-5)
				throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
			return new Line(endpoint1, endpoint2, true);
		}

		public static Line CreateUnbound(XYZ origin, XYZ direction)
		{
			return new Line(origin, origin.Add(direction.Normalize()), false);
		}

		public XYZ Origin { get { return m_origin; } }
		public XYZ Direction { get { return m_end.Subtract(m_origin).Normalize(); } }
		public override double Length { get { return m_bound ? m_origin.DistanceTo(m_end) : double.PositiveInfinity; } }

		public override XYZ Evaluate(double parameter, bool normalized)
		{
			return normalized ? m_origin.Add(m_end.Subtract(m_origin).Multiply(parameter)) : m_origin.Add(Direction.Multiply(parameter));
		}

		public override Curve CreateTransformed(Transform transform)
		{
			return new Line(transform.OfPoint(m_origin), transform.OfPoint(m_end), m_bound);
		}

		public override Curve CreateReversed()
		{
			return new Line(m_end, m_origin, m_bound);
		}
	}

	public class Arc : Curve
	{
		internal XYZ m_center;
		internal double m_radius;
		internal XYZ m_xDirection;
		internal XYZ m_yDirection;
		internal double m_startAngle;
		internal double m_endAngle;

		private Arc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
		{
			if (radius <= 0)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The radius must be positive.");
			if (endAngle <= startAngle)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The end angle must be greater than the start angle.");
			m_center = center;
			m_radius = radius;
			m_xDirection = xAxis.Normalize();
			m_yDirection = yAxis.Normalize();
			m_startAngle = startAngle;
			m_endAngle = endAngle;
		}

		public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
		{
			return new Arc(plane.Origin, radius, startAngle, endAngle, plane.XVec, plane.YVec);
		}

		public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
		{
			return new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);
		}

		/// <summary>The arc from end0 to end1 that passes through pointOnArc.</summary>
		public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
		{
			XYZ a = end0, b = pointOnArc, c = end1;
			XYZ ab = b.Subtract(a), ac = c.Subtract(a);
			XYZ n = ab.CrossProduct(ac);
			if (n.IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The points are on one line.");
			XYZ center = a.Add(n.CrossProduct(ab).Multiply(ac.DotProduct(ac)).Add(ac.CrossProduct(n).Multiply(ab.DotProduct(ab))).Divide(2 * n.DotProduct(n)));
			XYZ x = a.Subtract(center).Normalize();
			XYZ normal = n.Normalize();
			XYZ y = normal.CrossProduct(x);
			double end = x.AngleOnPlaneTo(c.Subtract(center), normal);
			return new Arc(center, a.DistanceTo(center), 0.0, end, x, y);
		}

		public XYZ Center { get { return m_center; } }
		public double Radius { get { return m_radius; } }
		public XYZ XDirection { get { return m_xDirection; } }
		public XYZ YDirection { get { return m_yDirection; } }
		public XYZ Normal { get { return m_xDirection.CrossProduct(m_yDirection); } }
		public override bool IsCyclic { get { return true; } }
		public override double Length { get { return m_radius * (m_endAngle - m_startAngle); } }

		public override XYZ Evaluate(double parameter, bool normalized)
		{
			double a = normalized ? m_startAngle + parameter * (m_endAngle - m_startAngle) : parameter;
			return m_center.Add(m_xDirection.Multiply(m_radius * Math.Cos(a))).Add(m_yDirection.Multiply(m_radius * Math.Sin(a)));
		}

		public override Curve CreateTransformed(Transform transform)
		{
			return new Arc(transform.OfPoint(m_center), m_radius * transform.BasisX.GetLength(), m_startAngle, m_endAngle, transform.OfVector(m_xDirection), transform.OfVector(m_yDirection));
		}

		public override Curve CreateReversed()
		{
			return new Arc(m_center, m_radius, -m_endAngle, -m_startAngle, m_xDirection, m_yDirection.Negate());
		}

		public override IList<XYZ> Tessellate()
		{
			int n = Math.Max(2, (int)Math.Ceiling((m_endAngle - m_startAngle) / (Math.PI / 18)));
			return Enumerable.Range(0, n + 1).Select(i => Evaluate((double)i / n, true)).ToList();
		}
	}

	public class CurveArray : IEnumerable<Curve>
	{
		internal List<Curve> m_curves = new List<Curve>();

		public int Size { get { return m_curves.Count; } }
		public bool IsEmpty { get { return m_curves.Count == 0; } }
		public Curve get_Item(int index) { return m_curves[index]; }
		public void Append(Curve item) { m_curves.Add(item); }
		public void Clear() { m_curves.Clear(); }
		public IEnumerator<Curve> GetEnumerator() { return m_curves.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class CurveArrArray : IEnumerable<CurveArray>
	{
		internal List<CurveArray> m_arrays = new List<CurveArray>();

		public int Size { get { return m_arrays.Count; } }
		public bool IsEmpty { get { return m_arrays.Count == 0; } }
		public CurveArray get_Item(int index) { return m_arrays[index]; }
		public void Append(CurveArray item) { m_arrays.Add(item); }
		public IEnumerator<CurveArray> GetEnumerator() { return m_arrays.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
