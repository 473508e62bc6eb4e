// Stand-in for Revit's API (family-editor geometry: sketch planes, extrusions, model curves, combinations,
// subcategories, moving and rotating instances): not Revit, plain in-memory elements saved with the document.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	/// <summary>A reference to an element (a sketch plane stands for its planar face).</summary>
	public partial class Reference
	{
		internal long m_elementId;

		public Reference(Element element) { m_elementId = element.m_id; }

		public ElementId ElementId { get { return new ElementId(m_elementId); } }
	}

	public class SketchPlane : Element
	{
		internal Plane m_plane;

		public static SketchPlane Create(Document document, Plane plane)
		{
			return document.AddElement(new SketchPlane { m_plane = plane });
		}

		public Plane GetPlane() { return m_plane; }

		public Reference GetPlaneReference() { return new Reference(this); }
	}

	public enum GraphicsStyleType
	{
		Projection = 0,
		Cut = 1,
	}

	/// <summary>The line style of a category; not stored, made when asked for.</summary>
	public class GraphicsStyle : Element
	{
		internal GraphicsStyleType m_styleType;

		public Category GraphicsStyleCategory { get { return Category; } }
		public GraphicsStyleType GraphicsStyleType { get { return m_styleType; } }
	}

	public partial class Category
	{
		public GraphicsStyle GetGraphicsStyle(GraphicsStyleType styleType)
		{
			// The style here reuses the category's id, name and document and is a new object on
			// each call, unlike Revit, where a category's projection and cut graphics styles are
			// separate elements with ids of their own.
			return new GraphicsStyle { m_id = m_id, m_name = m_name, m_categoryId = m_id, m_styleType = styleType, m_document = m_document };
		}
	}

	public abstract class CombinableElement : Element
	{
	}

	public class CombinableElementArray : IEnumerable<CombinableElement>
	{
		internal List<CombinableElement> m_items = new List<CombinableElement>();

		public int Size { get { return m_items.Count; } }
		public void Append(CombinableElement item) { m_items.Add(item); }
		public IEnumerator<CombinableElement> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>A solid or void form; its subcategory is a subcategory of the family's category.</summary>
	public abstract partial class GenericForm : CombinableElement
	{
		internal bool m_isSolid;
		internal long m_subcategoryId = -1;

		public bool IsSolid { get { return m_isSolid; } }

		public Category Subcategory
		{
			get { return m_subcategoryId == -1 ? null : m_document.Settings.Categories.ById(m_subcategoryId); }
			set { m_document.CheckModifiable(); m_subcategoryId = value == null ? -1 : value.m_id; }
		}
	}

	/// <summary>The closed profile loops of a form and the plane they are drawn on.</summary>
	public class Sketch
	{
		internal CurveArrArray m_profile;
		internal SketchPlane m_sketchPlane;

		public CurveArrArray Profile { get { return m_profile; } }
		public SketchPlane SketchPlane { get { return m_sketchPlane; } }
	}

	/// <summary>A profile extruded along its sketch plane's normal from StartOffset to EndOffset.</summary>
	public partial class Extrusion : GenericForm
	{
		internal CurveArrArray m_profile;
		internal long m_sketchPlaneId;
		internal double m_startOffset;
		internal double m_endOffset;

		public Sketch Sketch { get { return new Sketch { m_profile = Owned(m_profile), m_sketchPlane = (SketchPlane)m_document.GetElement(new ElementId(m_sketchPlaneId)) }; } }
		public double StartOffset { get { return m_startOffset; } set { m_document.CheckModifiable(); m_startOffset = value; get_Parameter(BuiltInParameter.EXTRUSION_START_PARAM).SetInternal(value); } }
		public double EndOffset { get { return m_endOffset; } set { m_document.CheckModifiable(); m_endOffset = value; get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM).SetInternal(value); } }

		internal override bool DependsOn(long id) { return m_sketchPlaneId == id; }
	}

	/// <summary>Forms combined into one.</summary>
	public class GeomCombination : CombinableElement
	{
		internal List<long> m_memberIds = new List<long>();


		internal override bool DependsOn(long id) { return m_memberIds.Contains(id); }
	}

	/// <summary>A curve drawn on a sketch plane; its subcategory is given by a line style.</summary>
	public partial class ModelCurve : CurveElement
	{
		internal Curve m_curve;
		internal long m_sketchPlaneId;
		internal long m_subcategoryId = -1;

		public Curve GeometryCurve { get { m_curve.m_ownerId = m_id; return m_curve; } }
		public SketchPlane SketchPlane { get { return (SketchPlane)m_document.GetElement(new ElementId(m_sketchPlaneId)); } }

		public GraphicsStyle Subcategory
		{
			get { return m_subcategoryId == -1 ? null : m_document.Settings.Categories.ById(m_subcategoryId).GetGraphicsStyle(GraphicsStyleType.Projection); }
			set { m_document.CheckModifiable(); m_subcategoryId = value == null ? -1 : value.m_categoryId; }
		}

		internal override bool DependsOn(long id) { return m_sketchPlaneId == id || m_formId == id; }
	}

	public partial class Document
	{
		public GeomCombination CombineElements(CombinableElementArray members)
		{
			if (members.Size < 2)
				throw new Autodesk.Revit.Exceptions.ArgumentException("At least two elements are needed for a combination.");
			return AddElement(new GeomCombination { m_memberIds = members.Select(m => m.m_id).ToList() });
		}
	}

	/// <summary>An elliptical arc: center + radiusX cos(t) xDirection + radiusY sin(t) yDirection.</summary>
	public class Ellipse : Curve
	{
		internal XYZ m_center;
		internal double m_radiusX;
		internal double m_radiusY;
		internal XYZ m_xDirection;
		internal XYZ m_yDirection;
		internal double m_startParameter;
		internal double m_endParameter;

		public static Curve CreateCurve(XYZ center, double xRadius, double yRadius, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter)
		{
			if (xRadius <= 0 || yRadius <= 0 || endParameter <= startParameter)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The radii must be positive and the end parameter greater than the start parameter.");
			return new Ellipse { m_center = center, m_radiusX = xRadius, m_radiusY = yRadius, m_xDirection = xAxis.Normalize(), m_yDirection = yAxis.Normalize(), m_startParameter = startParameter, m_endParameter = endParameter };
		}

		public XYZ Center { get { return m_center; } }
		public override bool IsCyclic { get { return true; } }

		public override double Length
		{
			get
			{
				// Length here is that of a 1000-segment polyline through the arc, a little short
				// of the exact length Revit gives.
				IList<XYZ> p = Tessellate(1000);
				return Enumerable.Range(1, p.Count - 1).Sum(i => p[i - 1].DistanceTo(p[i]));
			}
		}

		public override XYZ Evaluate(double parameter, bool normalized)
		{
			double t = normalized ? m_startParameter + parameter * (m_endParameter - m_startParameter) : parameter;
			return m_center.Add(m_xDirection.Multiply(m_radiusX * Math.Cos(t))).Add(m_yDirection.Multiply(m_radiusY * Math.Sin(t)));
		}

		public override Curve CreateTransformed(Transform transform)
		{
			double scale = transform.BasisX.GetLength();
			return CreateCurve(transform.OfPoint(m_center), m_radiusX * scale, m_radiusY * scale, transform.OfVector(m_xDirection), transform.OfVector(m_yDirection), m_startParameter, m_endParameter);
		}

		public override Curve CreateReversed()
		{
			return CreateCurve(m_center, m_radiusX, m_radiusY, m_xDirection, m_yDirection.Negate(), -m_endParameter, -m_startParameter);
		}

		/// <summary>
		/// Tessellation here always gives 37 points at even parameter steps, unlike Revit, which
		/// places its points to keep within a tolerance of the curve.
		/// </summary>
		public override IList<XYZ> Tessellate() { return Tessellate(36); }

		private IList<XYZ> Tessellate(int n)
		{
			return Enumerable.Range(0, n + 1).Select(i => Evaluate((double)i / n, true)).ToList();
		}
	}

	public static partial class ElementTransformUtils
	{
		public static void MoveElement(Document document, ElementId elementId, XYZ translation)
		{
			if (MoveViewElement(document, elementId, translation)) return;
			// Past this step only a point-placed family instance moves here, and anything else
			// throws; Revit also moves walls and other curve-based or sketch-based elements.
			LocationPoint location = PointLocation(document, elementId);
			location.m_point = location.m_point.Add(translation);
		}

		/// <summary>Turns an instance about a vertical axis: its location goes round the axis and its rotation grows by the angle.</summary>
		public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
		{
			if (document.GetElement(elementId) is ConnectorElement connector)
			{
				connector.Rotate(axis, angle);
				return;
			}
			if (RotateViewElement(document, elementId, axis, angle)) return;
			LocationPoint location = PointLocation(document, elementId);
			if (!axis.Direction.CrossProduct(XYZ.BasisZ).IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in rotates elements about vertical axes only.");
			double a = axis.Direction.Z > 0 ? angle : -angle;
			FamilyInstance instance = (FamilyInstance)document.GetElement(elementId);
			location.m_point = Transform.CreateRotationAtPoint(XYZ.BasisZ, a, axis.Origin).OfPoint(location.m_point);
			instance.m_rotation = ((instance.m_rotation + a) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
			location.m_rotation = instance.m_rotation;
		}

		private static LocationPoint PointLocation(Document document, ElementId elementId)
		{
			document.CheckModifiable();
			LocationPoint location = (document.GetElement(elementId) as FamilyInstance)?.Location as LocationPoint;
			if (location == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a family instance placed by a point.");
			return location;
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class FamilyItemFactory
	{
		/// <summary>A solid or void extrusion of closed profile loops from the sketch plane to end along its normal.</summary>
		public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
		{
			foreach (CurveArray loop in profile)
			{
				List<Curve> c = loop.m_curves;
				if (c.Count == 0 || Enumerable.Range(0, c.Count).Any(i => !c[i].GetEndPoint(1).IsAlmostEqualTo(c[(i + 1) % c.Count].GetEndPoint(0), 1e-6)))
					throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is not made of closed loops.");
				CheckOnPlane(loop, sketchPlane);
			}
			Extrusion extrusion = m_document.AddElement(new Extrusion { m_isSolid = isSolid, m_profile = profile, m_sketchPlaneId = sketchPlane.m_id, m_endOffset = end });
			AddSketch(extrusion, profile, sketchPlane);
			return extrusion;
		}

		public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
		{
			CheckOnPlane(new[] { geometryCurve }, sketchPlane);
			// An ellipse or any other curve besides a line or an arc becomes a plain ModelCurve
			// here, where Revit gives the matching subclass, such as ModelEllipse.
			ModelCurve curve = geometryCurve is Line ? new ModelLine() : geometryCurve is Arc ? new ModelArc() : new ModelCurve();
			curve.m_curve = geometryCurve;
			curve.m_sketchPlaneId = sketchPlane.m_id;
			return m_document.AddElement(curve);
		}

		private static void CheckOnPlane(IEnumerable<Curve> curves, SketchPlane sketchPlane)
		{
			Plane plane = sketchPlane.GetPlane();
			if (curves.SelectMany(c => c.Tessellate()).Any(p => Math.Abs(p.Subtract(plane.Origin).DotProduct(plane.Normal)) > 1e-6))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is not in the sketch plane.");
		}
	}
}
