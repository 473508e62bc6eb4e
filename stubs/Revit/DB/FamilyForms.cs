// Stand-in for Revit's API (family-editor creation: reference planes, dimensions and alignments with values measured
// from the geometry, blends, sweeps, revolutions, swept blends and their sketch curves, the built-in parameters of
// forms, materials, linear arrays): not Revit, plain in-memory elements saved with the document.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class GenericForm
	{
		/// <summary>The model curves of the form's sketches, in the order of its profile curves (bottom before top, path last).</summary>
		internal List<long> m_sketchCurveIds = new List<long>();

		/// <summary>The profile with each curve pointing at its sketch model curve, from the first'th sketch curve on.</summary>
		internal CurveArrArray Owned(CurveArrArray profile, int first = 0)
		{
			foreach (Curve c in profile.SelectMany(a => a))
				c.m_ownerId = first < m_sketchCurveIds.Count ? m_sketchCurveIds[first++] : -1;
			return profile;
		}

		internal override void OnAdded()
		{
			AddBuiltIn(BuiltInParameter.IS_VISIBLE_PARAM, "Visible", StorageType.Integer, SpecTypeId.Boolean.YesNo).SetInternal(1);
			AddBuiltIn(BuiltInParameter.GEOM_VISIBILITY_PARAM, "Visibility/Graphics Overrides", StorageType.Integer, SpecTypeId.Int.Integer).SetInternal(0);
			AddBuiltIn(BuiltInParameter.MATERIAL_ID_PARAM, "Material", StorageType.ElementId, new ForgeTypeId("autodesk.spec.aec:material-2.0.0")).SetInternal(ElementId.InvalidElementId);
		}

		/// <summary>The planar end faces of the form's solid (bottom then top), each referenced by its index; forms
		/// whose ends the stand-in does not work out (sweeps, revolutions) have none.</summary>
		internal virtual List<PlanarFace> EndFaces() { return new List<PlanarFace>(); }

		/// <summary>The form's solid with its end faces.</summary>
		public GeometryElement get_Geometry(Options options)
		{
			Solid solid = new Solid();
			solid.m_faces.AddRange(EndFaces());
			GeometryElement geometry = new GeometryElement();
			geometry.m_objects.Add(solid);
			return geometry;
		}

		internal PlanarFace EndFace(CurveArrArray profile, XYZ normal, int index)
		{
			PlanarFace f = new PlanarFace { m_normal = normal, m_ownerId = m_id, m_index = index };
			f.m_loops = profile.Select(a => CurveLoop.Create(a.ToList())).ToList();
			f.m_origin = a0(profile).GetEndPoint(0);
			return f;
		}

		private static Curve a0(CurveArrArray profile) { return profile.get_Item(0).get_Item(0); }

		internal static CurveArrArray Moved(CurveArrArray profile, XYZ by)
		{
			CurveArrArray moved = new CurveArrArray();
			foreach (CurveArray a in profile)
			{
				CurveArray m = new CurveArray();
				foreach (Curve c in a) m.Append(c.CreateTransformed(Transform.CreateTranslation(by)));
				moved.Append(m);
			}
			return moved;
		}
	}

	public partial class Extrusion
	{
		internal override List<PlanarFace> EndFaces()
		{
			XYZ n = ((SketchPlane)m_document.GetElement(new ElementId(m_sketchPlaneId))).GetPlane().Normal;
			return new List<PlanarFace> { EndFace(Moved(m_profile, n.Multiply(m_startOffset)), n.Negate(), 0), EndFace(Moved(m_profile, n.Multiply(m_endOffset)), n, 1) };
		}
	}

	public partial class Blend
	{
		internal long m_sketchPlaneId;
		internal long m_topSketchPlaneId;
		internal double m_topOffset;

		public Sketch BottomSketch { get { return new Sketch { m_profile = BottomProfile, m_sketchPlane = (SketchPlane)m_document.GetElement(new ElementId(m_sketchPlaneId)) }; } }
		public Sketch TopSketch { get { return new Sketch { m_profile = TopProfile, m_sketchPlane = (SketchPlane)m_document.GetElement(new ElementId(m_topSketchPlaneId)) }; } }

		public double BottomOffset { get { return 0.0; } }

		internal override List<PlanarFace> EndFaces()
		{
			XYZ n = ((SketchPlane)m_document.GetElement(new ElementId(m_sketchPlaneId))).GetPlane().Normal;
			return new List<PlanarFace> { EndFace(m_bottomProfile, n.Negate(), 0), EndFace(m_topProfile, n, 1) };
		}

		internal override bool DependsOn(long id) { return m_sketchPlaneId == id; }
	}

	public partial class Sweep
	{
		internal CurveArrArray m_profile;
		internal int m_profileLocationCurveIndex;
		internal long m_profileSketchPlaneId;

		/// <summary>The profile as drawn, with its sketch curves after the path's.</summary>
		public Sketch ProfileSketch { get { return new Sketch { m_profile = Owned(m_profile, m_path.SelectMany(a => a).Count()), m_sketchPlane = (SketchPlane)m_document.GetElement(new ElementId(m_profileSketchPlaneId)) }; } }
	}

	public partial class SweptBlend
	{
		internal CurveArrArray m_path;
		internal CurveArrArray m_bottomProfile;
		internal CurveArrArray m_topProfile;
		internal long m_pathSketchPlaneId = -1;
		internal long m_bottomSketchPlaneId;
		internal long m_topSketchPlaneId;

		private Sketch Sketch(CurveArrArray profile, long planeId, int first) { return new Sketch { m_profile = Owned(profile, first), m_sketchPlane = (SketchPlane)m_document.GetElement(new ElementId(planeId)) }; }

		public Sketch PathSketch { get { return Sketch(m_path, m_pathSketchPlaneId, 0); } }
		public Sketch BottomSketch { get { return Sketch(m_bottomProfile, m_bottomSketchPlaneId, 1); } }
		public Sketch TopSketch { get { return Sketch(m_topProfile, m_topSketchPlaneId, 1 + m_bottomProfile.SelectMany(a => a).Count()); } }
	}

	public partial class Revolution
	{
		internal CurveArrArray m_profile;
		internal long m_sketchPlaneId;
		internal Line m_axis;
		internal double m_startAngle;
		internal double m_endAngle;

		public Sketch Sketch { get { return new Sketch { m_profile = Owned(m_profile), m_sketchPlane = (SketchPlane)m_document.GetElement(new ElementId(m_sketchPlaneId)) }; } }
		/// <summary>The axis: the sketch line after the profile's.</summary>
		public ModelLine Axis { get { return (ModelLine)m_document.GetElement(new ElementId(m_sketchCurveIds[m_sketchCurveIds.Count - 1])); } }
	}

	/// <summary>A sweep profile drawn as closed curve loops.</summary>
	public class CurveLoopsProfile : SweepProfile
	{
		internal CurveArrArray m_profile;

		public CurveArrArray Profile { get { return m_profile; } }
	}

	/// <summary>Where a sweep's profile stands on the chosen path curve.</summary>
	public enum ProfilePlaneLocation
	{
		Start = 0,
		Middle = 1,
		End = 2,
	}

	public partial class ModelCurve
	{
		/// <summary>The form whose sketch the curve is a line of; -1 for a free model curve.</summary>
		internal long m_formId = -1;

		internal override void OnAdded()
		{
			AddBuiltIn(BuiltInParameter.IS_VISIBLE_PARAM, "Visible", StorageType.Integer, SpecTypeId.Boolean.YesNo).SetInternal(1);
		}
	}

	public partial class Dimension
	{
		internal long m_viewId = -1;
		internal DimensionStyleType m_styleType;
		internal bool m_isAlignment;
		/// <summary>The measured value: feet for linear, radial and diameter dimensions, radians for angular ones.</summary>
		internal double m_value;

		public View View { get { return m_document.GetElement(new ElementId(m_viewId)) as View; } }
		public ReferenceArray References
		{
			get
			{
				ReferenceArray a = new ReferenceArray();
				foreach (Reference r in m_references) a.Append(r);
				return a;
			}
		}

		internal override bool DependsOn(long id) { return m_references.Any(r => r.m_elementId == id); }
	}

	/// <summary>What a reference stands for in space: a plane (reference planes, sketch planes, faces, straight model
	/// lines seen along a dimension) or a point (ends and centres of model curves).</summary>
	internal static class ReferenceGeometry
	{
		private const double Tolerance = 1e-6;

		/// <summary>A point of the reference and, for a plane, its normal (else null); the curve for a curve reference.</summary>
		internal static XYZ Resolve(Document document, Reference reference, out XYZ normal, out Curve curve)
		{
			normal = null;
			curve = null;
			Element e = document.GetElement(reference);
			if (e is ReferencePlane rp) { normal = rp.Normal; return rp.FreeEnd; }
			if (e is SketchPlane sp) { normal = sp.GetPlane().Normal; return sp.GetPlane().Origin; }
			if (e is GenericForm form && reference.m_part >= 100)
			{
				PlanarFace f = form.EndFaces().FirstOrDefault(x => x.m_index == reference.m_part - 100);
				if (f == null)
					throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is no face of the form.");
				normal = f.FaceNormal;
				return f.Origin;
			}
			if (e is ModelCurve mc)
			{
				curve = mc.m_curve;
				switch (reference.m_part)
				{
					case 1: curve = null; return mc.m_curve.GetEndPoint(0);
					case 2: curve = null; return mc.m_curve.GetEndPoint(1);
					case 3: curve = null; return ((Arc)mc.m_curve).Center;
					default: return mc.m_curve is Line ? mc.m_curve.GetEndPoint(0) : mc.m_curve.Evaluate(0.5, true);
				}
			}
			throw new Autodesk.Revit.Exceptions.ArgumentException("The reference cannot be dimensioned.");
		}

		/// <summary>Where the reference cuts the line through origin along direction, as a distance from origin.</summary>
		internal static double Position(Document document, Reference reference, XYZ origin, XYZ direction)
		{
			XYZ normal;
			Curve curve;
			XYZ p = Resolve(document, reference, out normal, out curve);
			if (normal != null)
			{
				double d = normal.DotProduct(direction);
				if (Math.Abs(d) < Tolerance)
					throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is parallel to the dimension line.");
				return p.Subtract(origin).DotProduct(normal) / d;
			}
			if (curve is Line line && line.IsBound && line.Direction.CrossProduct(direction).IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The line is parallel to the dimension line.");
			return p.Subtract(origin).DotProduct(direction);
		}

		/// <summary>Whether the two references lie on each other (a plane holds the other's points, or is the same plane).</summary>
		internal static bool Coincide(Document document, Reference a, Reference b)
		{
			XYZ na, nb;
			Curve ca, cb;
			XYZ pa = Resolve(document, a, out na, out ca), pb = Resolve(document, b, out nb, out cb);
			if (na == null && nb == null)
				return true;
			if (na == null)
			{
				XYZ t = pa; pa = pb; pb = t; na = nb; nb = null; ca = cb;
			}
			if (nb != null && !na.CrossProduct(nb).IsZeroLength())
				return false;
			IEnumerable<XYZ> points = ca != null ? ca.Tessellate() : new List<XYZ> { pb };
			return points.All(p => Math.Abs(p.Subtract(pa).DotProduct(na)) < 1e-5);
		}
	}

	public partial class ConnectorElement
	{
		/// <summary>A pipe connector on the planar face (sketch plane): at its origin, pointing along its normal.</summary>
		public static ConnectorElement CreatePipeConnector(Document document, Plumbing.PipeSystemType pipeSystemType, Reference planarFace)
		{
			document.CheckModifiable();
			if (!document.IsFamilyDocument || !(document.GetElement(planarFace.ElementId) is SketchPlane))
				throw new Autodesk.Revit.Exceptions.ArgumentException("A pipe connector needs a planar face of a family.");
			ConnectorElement c = new ConnectorElement { m_hostId = planarFace.m_elementId, m_domain = Domain.DomainPiping, m_shape = ConnectorProfileType.Round, m_pipeSystemType = pipeSystemType };
			c.AddBuiltIn(BuiltInParameter.RBS_DUCT_FLOW_PARAM, "Flow", StorageType.Double, SpecTypeId.AirFlow).SetInternal(0.0);
			c.AddBuiltIn(BuiltInParameter.RBS_PRESSURE_DROP, "Pressure Drop", StorageType.Double, SpecTypeId.HvacPressure).SetInternal(0.0);
			c.AddBuiltIn(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, "Flow Direction", StorageType.Integer, SpecTypeId.Int.Integer).SetInternal((int)FlowDirectionType.Bidirectional);
			c.AddBuiltIn(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, "Connector Description", StorageType.String).SetInternal("");
			return document.AddElement(c);
		}

		internal Plumbing.PipeSystemType m_pipeSystemType;

		public Plumbing.PipeSystemType PipeSystemType { get { return m_pipeSystemType; } }
	}

	public partial class Material
	{
		/// <summary>A new material named name; its id.</summary>
		public static ElementId Create(Document document, string name)
		{
			if (document.Elements<Material>().Any(m => m.m_name == name))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The name '" + name + "' is already in use.");
			return document.AddElement(new Material { m_name = name }).Id;
		}
	}

	public partial class AppearanceAssetElement
	{
		public static AppearanceAssetElement GetAppearanceAssetElementByName(Document document, string name)
		{
			return document.Elements<AppearanceAssetElement>().FirstOrDefault(a => a.m_name == name);
		}

		/// <summary>A copy of the element and its asset under a new name.</summary>
		public AppearanceAssetElement Duplicate(string name)
		{
			AppearanceAssetElement copy = (AppearanceAssetElement)ObjectXml.Read(ObjectXml.Write(this));
			copy.m_name = name;
			copy.m_uniqueId = Guid.NewGuid().ToString();
			return m_document.AddElement(copy);
		}
	}

	public partial class LinearArray
	{
		internal XYZ m_translation;
		internal ArrayAnchorMember m_anchorMember;

		/// <summary>An array of count members of the element, translation apart: the element is grouped as the original
		/// member and each copy is a group of a moved copy of it.</summary>
		public static LinearArray Create(Document document, View view, ElementId id, int count, XYZ translation, ArrayAnchorMember anchorMember)
		{
			document.CheckModifiable();
			FamilyInstance source = document.GetElement(id) as FamilyInstance;
			if (source == null || count < 2 || translation.IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("A linear array needs a family instance, two members at least and a translation.");
			LinearArray array = new LinearArray { m_translation = translation, m_anchorMember = anchorMember };
			array.m_originalIds.Add(document.AddElement(new Group { m_memberIds = { source.m_id } }).m_id);
			LocationPoint location = (LocationPoint)source.Location;
			for (int i = 1; i < count; i++)
			{
				FamilyInstance copy = new Autodesk.Revit.Creation.Document(document).NewFamilyInstance(location.Point.Add(translation.Multiply(i)), source.Symbol, source.Host, Structure.StructuralType.NonStructural);
				copy.m_rotation = source.m_rotation;
				((LocationPoint)copy.Location).m_rotation = location.m_rotation;
				array.m_copiedIds.Add(document.AddElement(new Group { m_memberIds = { copy.m_id } }).m_id);
			}
			return document.AddElement(array);
		}

		internal long m_labelId = -1;


		/// <summary>The family parameter that drives the number of members.</summary>
		public FamilyParameter Label
		{
			get { return m_labelId == -1 ? null : m_document.FamilyManager.GetParameters().FirstOrDefault(p => p.m_id == m_labelId); }
			set { m_document.CheckModifiable(); m_labelId = value == null ? -1 : value.m_id; }
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class Application
	{
		public CurveLoopsProfile NewCurveLoopsProfile(CurveArrArray profile)
		{
			return new CurveLoopsProfile { m_profile = profile };
		}
	}

	public partial class FamilyItemFactory
	{
		/// <summary>A reference plane through the line from freeEnd to bubbleEnd and the cut vector; its normal is the
		/// line's direction crossed with the cut vector.</summary>
		public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView)
		{
			XYZ normal = bubbleEnd.Subtract(freeEnd).CrossProduct(cutVec).Normalize();
			if (normal.IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The cut vector is parallel to the plane's line.");
			return m_document.AddElement(new ReferencePlane { m_bubbleEnd = bubbleEnd, m_freeEnd = freeEnd, m_normal = normal, m_categoryId = (long)BuiltInCategory.OST_CLines });
		}

		/// <summary>A dimension of the kind in the view between the references, with its measured value.</summary>
		private Dimension NewDimension(View view, IEnumerable<Reference> references, DimensionStyleType kind, double value, bool isAlignment)
		{
			Dimension d = new Dimension { m_viewId = view == null ? -1 : view.m_id, m_styleType = kind, m_value = value, m_isAlignment = isAlignment, m_isLocked = isAlignment };
			d.m_references.AddRange(references.Select(r => new Reference(r.m_elementId, r.m_part)));
			return m_document.AddElement(d);
		}

		/// <summary>The value of a linear dimension between the first and last references, measured along the line.</summary>
		private Dimension NewLinear(View view, Line line, ReferenceArray references)
		{
			if (references == null || references.Size < 2 || references.Any(r => r == null))
				throw new Autodesk.Revit.Exceptions.ArgumentException("A dimension needs two references at least.");
			List<double> at = references.Select(r => ReferenceGeometry.Position(m_document, r, line.Origin, line.Direction)).ToList();
			return NewDimension(view, references, DimensionStyleType.Linear, Math.Abs(at[at.Count - 1] - at[0]), false);
		}

		public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType)
		{
			return NewLinear(view, line, references);
		}

		public Dimension NewLinearDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType)
		{
			return NewLinear(view, line, references);
		}

		/// <summary>Locks two references that lie on each other (a locked dimension of zero).</summary>
		public Dimension NewAlignment(View view, Reference reference1, Reference reference2)
		{
			if (reference1 == null || reference2 == null || !ReferenceGeometry.Coincide(m_document, reference1, reference2))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The references are not geometrically aligned.");
			return NewDimension(view, new[] { reference1, reference2 }, DimensionStyleType.Linear, 0.0, true);
		}

		/// <summary>An angular dimension along the arc between two references; its value is the arc's angle.</summary>
		public Dimension NewAngularDimension(View view, Arc arc, Reference firstRef, Reference secondRef)
		{
			if (firstRef == null || secondRef == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("An angular dimension needs two references.");
			return NewDimension(view, new[] { firstRef, secondRef }, DimensionStyleType.Angular, arc.Length / arc.Radius, false);
		}

		private double Radius(Reference arcRef)
		{
			Arc arc = (m_document.GetElement(arcRef) as ModelCurve)?.m_curve as Arc;
			if (arc == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is not an arc.");
			return arc.Radius;
		}

		public Dimension NewRadialDimension(View view, Reference arcRef, XYZ origin, DimensionType dimensionType)
		{
			return NewDimension(view, new[] { arcRef }, DimensionStyleType.Radial, Radius(arcRef), false);
		}

		public Dimension NewDiameterDimension(View view, Reference arcRef, XYZ origin)
		{
			return NewDimension(view, new[] { arcRef }, DimensionStyleType.Diameter, 2 * Radius(arcRef), false);
		}

		/// <summary>Model curves of the form's sketch on the sketch plane, one per profile curve, which then point at them.</summary>
		internal void AddSketch(GenericForm form, CurveArrArray profile, SketchPlane sketchPlane)
		{
			foreach (Curve c in profile.SelectMany(a => a))
			{
				ModelCurve mc = NewModelCurve(c, sketchPlane);
				mc.m_formId = form.m_id;
				form.m_sketchCurveIds.Add(mc.m_id);
				c.m_ownerId = mc.m_id;
			}
		}

		private static CurveArrArray Loops(params CurveArray[] loops)
		{
			CurveArrArray a = new CurveArrArray();
			foreach (CurveArray l in loops) a.Append(l);
			return a;
		}

		private static void CheckClosed(CurveArrArray profile)
		{
			foreach (CurveArray loop in profile)
			{
				List<Curve> c = loop.m_curves;
				if (c.Count == 0 || Enumerable.Range(0, c.Count).Any(i => !c[i].GetEndPoint(1).IsAlmostEqualTo(c[(i + 1) % c.Count].GetEndPoint(0), 1e-6)))
					throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is not made of closed loops.");
			}
		}

		/// <summary>The sketch plane the closed profile lies in.</summary>
		private SketchPlane ProfilePlane(CurveArrArray profile)
		{
			CurveLoop loop = CurveLoop.Create(profile.get_Item(0).ToList());
			return SketchPlane.Create(m_document, loop.GetPlane());
		}

		/// <summary>A blend from the base profile on the sketch plane to the top profile on a parallel plane above it.</summary>
		public Blend NewBlend(bool isSolid, CurveArray topProfile, CurveArray baseProfile, SketchPlane sketchPlane)
		{
			CurveArrArray top = Loops(topProfile), bottom = Loops(baseProfile);
			CheckClosed(top);
			CheckClosed(bottom);
			Plane plane = sketchPlane.GetPlane();
			List<double> heights = topProfile.SelectMany(c => c.Tessellate()).Select(p => p.Subtract(plane.Origin).DotProduct(plane.Normal)).ToList();
			if (heights.Max() - heights.Min() > 1e-6 || Math.Abs(heights[0]) < 1e-6)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The top profile is not on a plane parallel to the sketch plane.");
			CheckOnPlane(baseProfile, sketchPlane);
			Blend blend = m_document.AddElement(new Blend { m_isSolid = isSolid, m_bottomProfile = bottom, m_topProfile = top, m_sketchPlaneId = sketchPlane.m_id, m_topOffset = heights[0] });
			AddSketch(blend, bottom, sketchPlane);
			SketchPlane topPlane = SketchPlane.Create(m_document, Plane.CreateByNormalAndOrigin(plane.Normal, plane.Origin.Add(plane.Normal.Multiply(heights[0]))));
			blend.m_topSketchPlaneId = topPlane.m_id;
			AddSketch(blend, top, topPlane);
			return blend;
		}

		/// <summary>A sweep of the profile along the path (drawn on the path plane); the profile stands at the path curve's start.</summary>
		public Sweep NewSweep(bool isSolid, CurveArray path, SketchPlane pathPlane, SweepProfile profile, int profileLocationCurveIndex, ProfilePlaneLocation profilePlaneLocation)
		{
			CurveArrArray loops = ((CurveLoopsProfile)profile).m_profile;
			CheckClosed(loops);
			CheckOnPlane(path, pathPlane);
			if (profileLocationCurveIndex < 0 || profileLocationCurveIndex >= path.Size)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The profile location curve index is out of range.");
			Sweep sweep = m_document.AddElement(new Sweep { m_isSolid = isSolid, m_path = Loops(path), m_pathSketchPlaneId = pathPlane.m_id, m_profile = loops, m_profileLocationCurveIndex = profileLocationCurveIndex });
			AddSketch(sweep, sweep.m_path, pathPlane);
			SketchPlane profilePlane = ProfilePlane(loops);
			sweep.m_profileSketchPlaneId = profilePlane.m_id;
			AddSketch(sweep, loops, profilePlane);
			return sweep;
		}

		/// <summary>A revolution of the closed profile on the sketch plane about the axis, from startAngle to endAngle (radians).</summary>
		public Revolution NewRevolution(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, Line axis, double startAngle, double endAngle)
		{
			CheckClosed(profile);
			foreach (CurveArray loop in profile) CheckOnPlane(loop, sketchPlane);
			CheckOnPlane(new[] { axis }, sketchPlane);
			if (endAngle <= startAngle)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The end angle must be greater than the start angle.");
			Revolution revolution = m_document.AddElement(new Revolution { m_isSolid = isSolid, m_profile = profile, m_sketchPlaneId = sketchPlane.m_id, m_axis = axis, m_startAngle = startAngle, m_endAngle = endAngle });
			AddSketch(revolution, profile, sketchPlane);
			AddSketch(revolution, Loops(new CurveArray { m_curves = { axis } }), sketchPlane);
			return revolution;
		}

		/// <summary>A swept blend from the bottom profile at the path's start to the top profile at its end.</summary>
		public SweptBlend NewSweptBlend(bool isSolid, Curve path, SketchPlane pathPlane, SweepProfile bottomProfile, SweepProfile topProfile)
		{
			CurveArrArray bottom = ((CurveLoopsProfile)bottomProfile).m_profile, top = ((CurveLoopsProfile)topProfile).m_profile;
			CheckClosed(bottom);
			CheckClosed(top);
			CheckOnPlane(new[] { path }, pathPlane);
			CurveArray p = new CurveArray();
			p.Append(path);
			SweptBlend blend = m_document.AddElement(new SweptBlend { m_isSolid = isSolid, m_path = Loops(p), m_pathSketchPlaneId = pathPlane.m_id, m_bottomProfile = bottom, m_topProfile = top });
			AddSketch(blend, blend.m_path, pathPlane);
			SketchPlane bottomPlane = ProfilePlane(bottom), topPlane = ProfilePlane(top);
			blend.m_bottomSketchPlaneId = bottomPlane.m_id;
			blend.m_topSketchPlaneId = topPlane.m_id;
			AddSketch(blend, bottom, bottomPlane);
			AddSketch(blend, top, topPlane);
			return blend;
		}
	}
}
