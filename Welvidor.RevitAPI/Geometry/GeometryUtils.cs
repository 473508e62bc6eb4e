/*
 * Gathers element geometry and intersects lines with lines or circular arcs. GeometryUtils walks a
 * GeometryElement, appending curves and solids to the caller's collections and, when asked,
 * descending into nested instances with the accumulated transform. IntersectWith sends each pair
 * of curve kinds to LineLine or LineArc, which find candidate points on the unbounded line or full
 * circle and keep only those that OnLine and OnArc place within the curves' bounds. Arc–arc pairs
 * and other curve kinds throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Geometry
{
    /// <summary>
    /// Collects the geometry of elements.
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Adds the curves and solids of the geometry to curves and solids; with recursive, those of
        /// nested instances too, moved by their instances' transforms.
        /// </summary>
        public static void CurvesAndSolidsFromInstance(GeometryElement geometry, ref CurveArray curves, ref List<Solid> solids, bool recursive)
        {
            // The walk starts with the identity transform, so top-level curves are appended as
            // they are.
            Collect(geometry, Transform.Identity, curves, solids, recursive);
        }

        private static void Collect(GeometryElement geometry, Transform transform, CurveArray curves, List<Solid> solids, bool recursive)
        {
            foreach (GeometryObject obj in geometry)
            {
                // Nested levels compose transforms as parent times child, so an instance's local
                // curves land in the outer coordinates.
                if (obj is Curve)
                    curves.Append(transform.IsIdentity ? (Curve)obj : ((Curve)obj).CreateTransformed(transform));
                else if (obj is Solid)
                    solids.Add((Solid)obj);
                else if (obj is GeometryInstance && recursive)
                    Collect(((GeometryInstance)obj).SymbolGeometry, transform.Multiply(((GeometryInstance)obj).Transform), curves, solids, true);
            }
        }
    }

    /// <summary>
    /// Intersections of lines and circular arcs.
    /// </summary>
    public static class CurveExtension
    {
        /// <summary>
        /// Parallel test for a cross product's length and the cutoff for a line lying parallel to
        /// an arc's plane.
        /// </summary>
        private const double Tolerance = 1e-9;

        /// <summary>
        /// The points where the two curves (lines or arcs) meet; null when they do not, or when lines
        /// overlap or are parallel.
        /// </summary>
        public static IList<XYZ> IntersectWith(this Curve curve, Curve other)
        {
            List<XYZ> points;
            if (curve is Line && other is Line)
                points = LineLine((Line)curve, (Line)other);
            else if (curve is Line && other is Arc)
                points = LineArc((Line)curve, (Arc)other);
            else if (curve is Arc && other is Line)
                points = LineArc((Line)other, (Arc)curve);
            else
                throw new ArgumentException("Only lines and arcs are intersected.");
            // An empty result becomes null, so callers test for null rather than for Count == 0.
            return points.Count == 0 ? null : points;
        }

        private static List<XYZ> LineLine(Line a, Line b)
        {
            List<XYZ> points = new List<XYZ>();
            XYZ d1 = a.Direction, d2 = b.Direction, r = a.Origin.Subtract(b.Origin);
            // The cross product of the directions is near zero exactly when the lines are parallel
            // or overlap; that case yields no point.
            XYZ n = d1.CrossProduct(d2);
            if (n.GetLength() < Tolerance)
                return points;
            // Closest-approach parameter on a: for a from (0,0,0) along X and b from (2,-1,0)
            // along Y, r=(-2,1,0), n=(0,0,1) and t=2, giving (2,0,0).
            double t = d2.CrossProduct(r).DotProduct(n) / n.DotProduct(n);
            XYZ p = a.Origin.Add(d1.Multiply(t));
            // Skew lines also have a closest point, so it counts only if it lies on b and within
            // both bounds.
            if (DistanceToLine(p, b) < 1e-6 && OnLine(p, a) && OnLine(p, b))
                points.Add(p);
            return points;
        }

        private static List<XYZ> LineArc(Line line, Arc arc)
        {
            List<XYZ> points = new List<XYZ>();
            XYZ n = arc.Normal, d = line.Direction, o = line.Origin;
            List<double> ts = new List<double>();
            // A line parallel to the arc's plane meets the circle only when it lies in that plane.
            if (Math.Abs(d.DotProduct(n)) < Tolerance)
            {
                if (Math.Abs(o.Subtract(arc.Center).DotProduct(n)) > 1e-6)
                    return points;
                XYZ f = o.Subtract(arc.Center);
                // With Direction a unit vector, |f + t·d|² = R² reduces to t² + 2bt + c = 0, so t
                // = -b ± √disc.
                double b = f.DotProduct(d), c = f.DotProduct(f) - arc.Radius * arc.Radius, disc = b * b - c;
                // A slightly negative discriminant is kept as a tangent with disc clamped to zero,
                // absorbing rounding.
                if (disc < -1e-12)
                    return points;
                double s = Math.Sqrt(Math.Max(0.0, disc));
                ts.Add(-b - s);
                // A tangent gives one root, not a duplicate point.
                if (s > Tolerance)
                    ts.Add(-b + s);
            }
            else
                ts.Add(arc.Center.Subtract(o).DotProduct(n) / d.DotProduct(n));
            foreach (double t in ts)
            {
                XYZ p = o.Add(d.Multiply(t));
                if (Math.Abs(p.DistanceTo(arc.Center) - arc.Radius) < 1e-6 && OnLine(p, line) && OnArc(p, arc))
                    points.Add(p);
            }
            return points;
        }

        private static double DistanceToLine(XYZ p, Line line)
        {
            XYZ r = p.Subtract(line.Origin);
            return r.Subtract(line.Direction.Multiply(r.DotProduct(line.Direction))).GetLength();
        }

        private static bool OnLine(XYZ p, Line line)
        {
            if (!line.IsBound)
                return true;
            // The point's distance from the start along the direction must lie in [0, Length],
            // with a 1e-6 margin.
            double t = p.Subtract(line.GetEndPoint(0)).DotProduct(line.Direction);
            return t > -1e-6 && t < line.Length + 1e-6;
        }

        private static bool OnArc(XYZ p, Arc arc)
        {
            // Sweep angle in radians; a full circle accepts every point on it.
            double sweep = arc.Length / arc.Radius;
            if (sweep >= 2 * Math.PI - 1e-9)
                return true;
            // Angle from the start point counterclockwise about the normal, in [0, 2π); for a
            // quarter arc, π/4 is inside and π is outside, and values near 2π count as the start
            // point itself.
            double a = arc.GetEndPoint(0).Subtract(arc.Center).AngleOnPlaneTo(p.Subtract(arc.Center), arc.Normal);
            return a < sweep + 1e-9 || a > 2 * Math.PI - 1e-9;
        }
    }
}
