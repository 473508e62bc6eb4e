// Stand-in for Revit's API (3D view types and isometric views with a section box, element bounding boxes, ray
// casting against element faces, family type sets, linked model types, collector filters by element type): not
// Revit. A ray finds the planar faces of the solids of the elements that pass its filter (family instances).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum ViewFamily
	{
		Invalid = 0,
		ThreeDimensional = 1,
		FloorPlan = 2,
	}

	public class ViewFamilyType : ElementType
	{
		internal ViewFamily m_viewFamily;

		public ViewFamily ViewFamily { get { return m_viewFamily; } }
	}

	public partial class View3D
	{
		internal BoundingBoxXYZ m_sectionBox;
		internal bool m_isSectionBoxActive;

		public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
		{
			document.CheckModifiable();
			return document.AddElement(new View3D { m_name = "{3D}", m_typeId = viewFamilyTypeId.Value });
		}

		public void SetSectionBox(BoundingBoxXYZ box) { m_document.CheckModifiable(); m_sectionBox = box; }
		public bool IsSectionBoxActive { get { return m_isSectionBoxActive; } set { m_document.CheckModifiable(); m_isSectionBoxActive = value; } }
	}

	public partial class Element
	{
		/// <summary>The box around the element's location (its point, or its curve's ends); null for an element without one.</summary>
		public BoundingBoxXYZ get_BoundingBox(View view)
		{
			List<XYZ> points = m_location is LocationPoint p ? new List<XYZ> { p.Point }
				: m_location is LocationCurve c ? new List<XYZ> { c.Curve.GetEndPoint(0), c.Curve.GetEndPoint(1) } : null;
			if (points == null)
				return null;
			return new BoundingBoxXYZ
			{
				Min = new XYZ(points.Min(q => q.X), points.Min(q => q.Y), points.Min(q => q.Z)),
				Max = new XYZ(points.Max(q => q.X), points.Max(q => q.Y), points.Max(q => q.Z)),
			};
		}
	}

	public partial class Solid
	{
		/// <summary>The box around the solid's faces.</summary>
		public BoundingBoxXYZ GetBoundingBox()
		{
			List<XYZ> points = m_faces.OfType<PlanarFace>().SelectMany(f => f.m_loops.SelectMany(l => l).SelectMany(c => c.Tessellate())).ToList();
			if (points.Count == 0)
				return null;
			return new BoundingBoxXYZ
			{
				Min = new XYZ(points.Min(q => q.X), points.Min(q => q.Y), points.Min(q => q.Z)),
				Max = new XYZ(points.Max(q => q.X), points.Max(q => q.Y), points.Max(q => q.Z)),
			};
		}
	}

	public enum FindReferenceTarget
	{
		Element = 0,
		Mesh = 1,
		Edge = 2,
		Curve = 3,
		Face = 4,
		All = 5,
	}

	public class ReferenceWithContext
	{
		private readonly Reference m_reference;

		internal ReferenceWithContext(Reference reference, double proximity) { m_reference = reference; Proximity = proximity; }

		public double Proximity { get; private set; }
		public Reference GetReference() { return m_reference; }
	}

	public class ReferenceIntersector
	{
		private readonly ElementFilter m_filter;
		private readonly View3D m_view;

		public ReferenceIntersector(ElementFilter filter, FindReferenceTarget targetType, View3D view3d)
		{
			m_filter = filter;
			m_view = view3d;
		}

		public bool FindReferencesInRevitLinks { get; set; }

		/// <summary>The faces the ray from the origin along the direction hits, with their distance.</summary>
		public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
		{
			List<ReferenceWithContext> hits = new List<ReferenceWithContext>();
			XYZ end = origin.Add(direction.Normalize().Multiply(10000));
			foreach (FamilyInstance instance in m_view.Document.Elements<FamilyInstance>().Where(m_filter.Passes))
				Hit(instance, instance.get_Geometry(new Options()), Transform.Identity, origin, end, hits);
			return hits.OrderBy(h => h.Proximity).ToList();
		}

		private static void Hit(Element element, GeometryElement geometry, Transform transform, XYZ origin, XYZ end, List<ReferenceWithContext> hits)
		{
			foreach (GeometryObject o in geometry)
			{
				if (o is GeometryInstance i)
					Hit(element, i.SymbolGeometry, transform.Multiply(i.Transform), origin, end, hits);
				else if (o is Solid solid)
				{
					Transform inverse = transform.Inverse;
					Line ray = Line.CreateBound(inverse.OfPoint(origin), inverse.OfPoint(end));
					foreach (PlanarFace face in solid.m_faces.OfType<PlanarFace>())
					{
						IntersectionResultArray result;
						if (face.Intersect(ray, out result) == SetComparisonResult.Overlap)
							foreach (IntersectionResult r in result)
								hits.Add(new ReferenceWithContext(new Reference(element), transform.OfPoint(r.XYZPoint).DistanceTo(origin)));
					}
				}
			}
		}
	}

	public partial class FilteredElementCollector
	{
		public FilteredElementCollector WhereElementIsElementType()
		{
			m_elements = m_elements.Where(e => e is ElementType).ToList();
			return this;
		}

		public FilteredElementCollector WhereElementIsNotElementType()
		{
			m_elements = m_elements.Where(e => !(e is ElementType)).ToList();
			return this;
		}
	}

	public class FamilyTypeSet : IEnumerable<FamilyType>
	{
		internal readonly List<FamilyType> m_types;

		internal FamilyTypeSet(List<FamilyType> types) { m_types = types; }

		public int Size { get { return m_types.Count; } }
		public FamilyTypeSetIterator ForwardIterator() { return new FamilyTypeSetIterator(m_types); }
		public IEnumerator<FamilyType> GetEnumerator() { return m_types.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class FamilyTypeSetIterator
	{
		private readonly List<FamilyType> m_types;
		private int m_index = -1;

		internal FamilyTypeSetIterator(List<FamilyType> types) { m_types = types; }

		public object Current { get { return m_types[m_index]; } }
		public bool MoveNext() { return ++m_index < m_types.Count; }
		public void Reset() { m_index = -1; }
	}

	public partial class FamilyManager
	{
		public FamilyTypeSet Types { get { return new FamilyTypeSet(TypesList.ToList()); } }
	}

	/// <summary>The type of a linked Revit model (the stand-in links none).</summary>
	public class RevitLinkType : ElementType
	{
	}
}

namespace Autodesk.Revit.UI
{
	using Autodesk.Revit.DB;

	public partial class UIDocument
	{
		/// <summary>Selects the element and makes it the one shown (the stand-in has no zoom).</summary>
		public void ShowElements(ElementId elementId)
		{
			Selection.SetElementIds(new List<ElementId> { elementId });
		}
	}
}
