// Stand-in for Revit's API (geometry of elements: solids and their faces, geometry elements and instances,
// curve loops, intersections, bounding boxes): not Revit, plain geometry values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	/// <summary>A face of a solid, bounded by curve loops; the element it belongs to gives its reference.</summary>
	public abstract class Face : GeometryObject
	{
		internal List<CurveLoop> m_loops = new List<CurveLoop>();
		[NonSerialized] internal long m_ownerId = -1;

		/// <summary>The face's reference: its element and, from 100 on, its index among the element's faces.</summary>
		public Reference Reference { get { return m_ownerId == -1 ? null : new Reference(m_ownerId, 100 + m_index); } }
		internal int m_index;

		/// <summary>Whether the face is periodic in its u (0) or v (1) direction, as a cylinder is round its axis.</summary>
		public abstract bool get_IsCyclic(int direction);

		/// <summary>The nearest point of the face to the point, or null when the point does not project onto it.</summary>
		public abstract IntersectionResult Project(XYZ point);
	}

	/// <summary>A flat face: its plane's origin and normal.</summary>
	public class PlanarFace : Face
	{
		internal XYZ m_origin;
		internal XYZ m_normal;

		public XYZ Origin { get { return m_origin; } }
		public XYZ FaceNormal { get { return m_normal; } }

		public override bool get_IsCyclic(int direction) { return false; }

		/// <summary>The point's foot on the face's plane and its distance, or null when the foot is outside the face's
		/// loops (the first loop bounds the face, the others are holes).</summary>
		public override IntersectionResult Project(XYZ point)
		{
			double d = point.Subtract(m_origin).DotProduct(m_normal.Normalize());
			XYZ foot = point.Subtract(m_normal.Normalize().Multiply(d));
			return Inside(foot) ? new IntersectionResult { XYZPoint = foot, Distance = Math.Abs(d) } : null;
		}

		/// <summary>The points where the curve (as its tessellation) crosses the face inside its loops: Overlap with them,
		/// or Disjoint with none.</summary>
		public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
		{
			resultArray = new IntersectionResultArray();
			XYZ n = m_normal.Normalize();
			IList<XYZ> p = curve.Tessellate();
			for (int i = 1; i < p.Count; i++)
			{
				double a = p[i - 1].Subtract(m_origin).DotProduct(n), b = p[i].Subtract(m_origin).DotProduct(n);
				if (a * b > 0 || a == b || (b == 0 && i < p.Count - 1))
					continue;
				XYZ hit = p[i - 1].Add(p[i].Subtract(p[i - 1]).Multiply(a / (a - b)));
				if (Inside(hit))
					resultArray.m_items.Add(new IntersectionResult { XYZPoint = hit, Distance = 0 });
			}
			return resultArray.Size > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
		}

		/// <summary>Whether a point of the plane is inside the outer loop and outside the others (even-odd rule on the loops' tessellation).</summary>
		private bool Inside(XYZ point)
		{
			if (m_loops.Count == 0)
				return true;
			Plane plane = Plane.CreateByNormalAndOrigin(m_normal, m_origin);
			Func<XYZ, UV> uv = q => { UV r; double dist; plane.Project(q, out r, out dist); return r; };
			UV t = uv(point);
			bool inside = false;
			foreach (CurveLoop loop in m_loops)
			{
				List<UV> poly = loop.SelectMany(c => c.Tessellate()).Select(uv).ToList();
				for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
					if ((poly[i].V > t.V) != (poly[j].V > t.V) && t.U < (poly[j].U - poly[i].U) * (t.V - poly[i].V) / (poly[j].V - poly[i].V) + poly[i].U)
						inside = !inside;
			}
			return inside;
		}
	}

	public enum SetComparisonResult
	{
		Disjoint = 2,
		Overlap = 8,
		Subset = 16,
		Superset = 32,
		Equal = 64,
	}

	public class FaceArray : IEnumerable<Face>
	{
		internal List<Face> m_items = new List<Face>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public Face this[int index] { get { return m_items[index]; } }
		public IEnumerator<Face> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public partial class Solid
	{
		internal List<Face> m_faces = new List<Face>();

		public FaceArray Faces
		{
			get
			{
				FaceArray faces = new FaceArray();
				faces.m_items.AddRange(m_faces);
				return faces;
			}
		}
	}

	/// <summary>A point found on a curve or face, with its distance from the point asked about.</summary>
	public class IntersectionResult
	{
		public XYZ XYZPoint { get; set; }
		public double Distance { get; set; }
	}

	public class IntersectionResultArray : IEnumerable<IntersectionResult>
	{
		internal List<IntersectionResult> m_items = new List<IntersectionResult>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public IntersectionResult get_Item(int index) { return m_items[index]; }
		public IEnumerator<IntersectionResult> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public enum ViewDetailLevel
	{
		Undefined = 0,
		Coarse = 1,
		Medium = 2,
		Fine = 3,
	}

	/// <summary>What geometry an element hands out.</summary>
	public class Options
	{
		public bool ComputeReferences { get; set; }
		public bool IncludeNonVisibleObjects { get; set; }
		public ViewDetailLevel DetailLevel { get; set; }
	}

	/// <summary>The geometry objects of an element: solids, curves and instances of nested families.</summary>
	public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
	{
		internal List<GeometryObject> m_objects = new List<GeometryObject>();

		public IEnumerator<GeometryObject> GetEnumerator() { return m_objects.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>The geometry of a nested family instance: its family's geometry and the instance's transform.</summary>
	public class GeometryInstance : GeometryObject
	{
		internal GeometryElement m_symbolGeometry;
		internal Transform m_transform;

		public GeometryElement SymbolGeometry { get { return m_symbolGeometry; } }
		public Transform Transform { get { return m_transform; } }
	}

	public partial class FamilyInstance
	{
		/// <summary>The instance's geometry: one geometry instance of its family's extrusions (as solids) and free model
		/// curves (the visible ones unless IncludeNonVisibleObjects), placed by GetTransform().</summary>
		public GeometryElement get_Geometry(Options options)
		{
			DocumentData data = Symbol.Family.m_familyData;
			GeometryElement symbolGeometry = new GeometryElement();
			foreach (Element e in data.m_elements)
			{
				Extrusion x = e as Extrusion;
				ModelCurve c = e as ModelCurve;
				if (x != null && x.m_isSolid)
				{
					XYZ n = data.m_elements.OfType<SketchPlane>().First(p => p.m_id == x.m_sketchPlaneId).GetPlane().Normal;
					List<CurveLoop> loops = GenericForm.Moved(x.m_profile, n.Multiply(x.m_startOffset)).Select(a => CurveLoop.Create(a.ToList())).ToList();
					symbolGeometry.m_objects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(loops, n, x.m_endOffset - x.m_startOffset));
				}
				else if (c != null && c.m_formId == -1 && (options.IncludeNonVisibleObjects || c.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM)?.AsInteger() != 0))
				{
					symbolGeometry.m_objects.Add(c.m_curve);
				}
			}
			GeometryElement geometry = new GeometryElement();
			geometry.m_objects.Add(new GeometryInstance { m_symbolGeometry = symbolGeometry, m_transform = GetTransform() });
			return geometry;
		}
	}

	/// <summary>Curves joined end to start, open or closed.</summary>
	public class CurveLoop : IEnumerable<Curve>
	{
		internal List<Curve> m_curves = new List<Curve>();

		public static CurveLoop Create(IList<Curve> curves)
		{
			CurveLoop loop = new CurveLoop();
			foreach (Curve c in curves) loop.Append(c);
			return loop;
		}

		public void Append(Curve curve)
		{
			if (m_curves.Count > 0 && !m_curves[m_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), 1e-6))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The curve does not start where the loop ends.");
			m_curves.Add(curve);
		}

		public bool IsOpen()
		{
			return m_curves.Count == 0 || !m_curves[m_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(m_curves[0].GetEndPoint(0), 1e-6);
		}

		/// <summary>The plane the loop lies in: through its first point, with the normal its winding gives.</summary>
		public Plane GetPlane()
		{
			List<XYZ> points = m_curves.SelectMany(c => c.Tessellate()).ToList();
			XYZ n = XYZ.Zero;
			for (int i = 0; i < points.Count; i++)
				n = n.Add(points[i].CrossProduct(points[(i + 1) % points.Count]));
			if (n.IsZeroLength())
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve loop is not planar.");
			return Plane.CreateByNormalAndOrigin(n, points[0]);
		}

		public CurveLoopIterator GetCurveLoopIterator() { return new CurveLoopIterator(m_curves); }

		public IEnumerator<Curve> GetEnumerator() { return m_curves.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class CurveLoopIterator : IEnumerator<Curve>
	{
		private readonly List<Curve> m_curves;
		private int m_index = -1;

		internal CurveLoopIterator(List<Curve> curves) { m_curves = curves; }

		public Curve Current { get { return m_curves[m_index]; } }
		object System.Collections.IEnumerator.Current { get { return Current; } }
		public bool MoveNext() { return ++m_index < m_curves.Count; }
		public void Reset() { m_index = -1; }
		public void Dispose() { }
	}

	/// <summary>An axis-aligned box between Min and Max.</summary>
	public class BoundingBoxXYZ
	{
		public XYZ Min { get; set; }
		public XYZ Max { get; set; }
	}

	public static class GeometryCreationUtilities
	{
		/// <summary>The solid the closed loops make when extruded along the direction by the distance: its bottom and top
		/// faces and a planar side face for each straight edge (curved sides are no faces of the stand-in).</summary>
		public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
		{
			if (profileLoops.Count == 0 || profileLoops.Any(l => l.IsOpen()) || extrusionDist <= 0)
				throw new Autodesk.Revit.Exceptions.ArgumentException("Closed loops and a positive distance are needed.");
			XYZ dir = extrusionDir.Normalize(), by = dir.Multiply(extrusionDist);
			Transform move = Transform.CreateTranslation(by);
			Solid solid = new Solid();
			XYZ start = profileLoops[0].First().GetEndPoint(0);
			solid.m_faces.Add(new PlanarFace { m_origin = start, m_normal = dir.Negate(), m_loops = profileLoops.ToList(), m_index = 0 });
			solid.m_faces.Add(new PlanarFace { m_origin = start.Add(by), m_normal = dir, m_loops = profileLoops.Select(l => CurveLoop.Create(l.Select(c => c.CreateTransformed(move)).ToList())).ToList(), m_index = 1 });
			double winding = profileLoops[0].GetPlane().Normal.DotProduct(dir) >= 0 ? 1 : -1;
			foreach (Line edge in profileLoops.SelectMany(l => l).OfType<Line>())
			{
				XYZ a = edge.GetEndPoint(0), b = edge.GetEndPoint(1);
				CurveLoop side = CurveLoop.Create(new List<Curve> { Line.CreateBound(a, b), Line.CreateBound(b, b.Add(by)), Line.CreateBound(b.Add(by), a.Add(by)), Line.CreateBound(a.Add(by), a) });
				solid.m_faces.Add(new PlanarFace { m_origin = a, m_normal = edge.Direction.CrossProduct(dir).Multiply(winding), m_loops = { side }, m_index = solid.m_faces.Count });
			}
			return solid;
		}
	}

	public partial class Transform
	{
		/// <summary>The transform with its basis vectors scaled by the factor (the origin stays).</summary>
		public Transform ScaleBasis(double scale)
		{
			return new Transform(Origin, BasisX.Multiply(scale), BasisY.Multiply(scale), BasisZ.Multiply(scale));
		}
	}
}

namespace Autodesk.Revit.Creation
{
	public partial class Application
	{
		public Autodesk.Revit.DB.Options NewGeometryOptions() { return new Autodesk.Revit.DB.Options(); }
	}
}
