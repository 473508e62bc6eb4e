// Stand-in for Revit's API (curve intersections with overlaps, the solid intersection filter, deleting several
// elements, taking elements out of a system, data storage elements, a connector's flow direction): not Revit. Overlaps are found
// for lines; an element intersects a solid when one of its location points lies inside it (a ray from the point
// crosses the solid's faces an odd number of times).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum CurveIntersectResultOption
	{
		Simple = 0,
		Detailed = 1,
	}

	public class CurveOverlapPoint
	{
		public XYZ Point { get; internal set; }
	}

	public class CurveIntersectResult
	{
		internal readonly List<CurveOverlapPoint> m_overlaps = new List<CurveOverlapPoint>();

		public SetComparisonResult Result { get; internal set; }

		/// <summary>The ends of the part the two curves have in common (for collinear lines).</summary>
		public IList<CurveOverlapPoint> GetOverlaps() { return m_overlaps; }
	}

	public abstract partial class Curve
	{
		public CurveIntersectResult Intersect(Curve curve, CurveIntersectResultOption option)
		{
			CurveIntersectResult result = new CurveIntersectResult { Result = SetComparisonResult.Disjoint };
			XYZ a0 = GetEndPoint(0), a1 = GetEndPoint(1), b0 = curve.GetEndPoint(0), b1 = curve.GetEndPoint(1);
			XYZ dir = a1.Subtract(a0);
			double length = dir.GetLength();
			if (!(this is Line) || !(curve is Line) || length < 1e-9)
				return result;
			dir = dir.Divide(length);
			// Collinear: both ends of the other line lie on this line's axis.
			foreach (XYZ p in new[] { b0, b1 })
				if (p.Subtract(a0).CrossProduct(dir).GetLength() > 1e-6)
					return result;
			double t0 = b0.Subtract(a0).DotProduct(dir), t1 = b1.Subtract(a0).DotProduct(dir);
			double from = System.Math.Max(0, System.Math.Min(t0, t1)), to = System.Math.Min(length, System.Math.Max(t0, t1));
			if (to - from > 1e-6)
			{
				result.Result = SetComparisonResult.Overlap;
				result.m_overlaps.Add(new CurveOverlapPoint { Point = a0.Add(dir.Multiply(from)) });
				result.m_overlaps.Add(new CurveOverlapPoint { Point = a0.Add(dir.Multiply(to)) });
			}
			else if (System.Math.Abs(to - from) <= 1e-6)
				result.Result = SetComparisonResult.Overlap;
			return result;
		}
	}

	public class ElementIntersectsSolidFilter : ElementFilter
	{
		private readonly Solid m_solid;

		public ElementIntersectsSolidFilter(Solid solid) { m_solid = solid; }

		internal override bool Passes(Element element)
		{
			IEnumerable<XYZ> points = element.m_location is LocationPoint p ? new[] { p.Point }
				: element.m_location is LocationCurve c ? new[] { c.Curve.GetEndPoint(0), c.Curve.Evaluate(0.5, true), c.Curve.GetEndPoint(1) }
				: new XYZ[0];
			return points.Any(Inside);
		}

		private bool Inside(XYZ point)
		{
			Line ray = Line.CreateBound(point, point.Add(new XYZ(10000, 12.3456, 5.4321)));
			int crossings = 0;
			foreach (PlanarFace face in m_solid.m_faces.OfType<PlanarFace>())
			{
				IntersectionResultArray hits;
				if (face.Intersect(ray, out hits) == SetComparisonResult.Overlap)
					crossings += hits.Size;
			}
			return crossings % 2 == 1;
		}
	}

	public partial class Document
	{
		public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
		{
			List<ElementId> deleted = new List<ElementId>();
			foreach (ElementId id in elementIds)
				if (GetElement(id) != null)
					deleted.AddRange(Delete(id));
			return deleted;
		}
	}

	public partial class MEPSystem
	{
		/// <summary>Takes the connectors' elements out of the system.</summary>
		public void Remove(ConnectorSet connectors)
		{
			m_document.CheckModifiable();
			foreach (Connector c in connectors)
			{
				m_members.RemoveAll(m => m.m_ownerId == c.Owner.Id.Value);
				c.m_mepSystemId = -1;
			}
		}
	}

	public partial class Connector
	{
		public FlowDirectionType Direction { get { return m_flowDirection; } }
	}
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
	/// <summary>An element that only holds data (entities of schemas), named.</summary>
	public class DataStorage : Element
	{
		internal DataStorage() { }

		public static DataStorage Create(Document document)
		{
			document.CheckModifiable();
			return document.AddElement(new DataStorage());
		}
	}
}
