// Stand-in for Revit's API (family-editor elements: reference planes, dimensions and labels, model lines and arcs,
// blends, sweeps, revolutions, swept blends, linear arrays, groups): not Revit, plain in-memory elements saved
// with the document. Dimensions and forms are made in FamilyForms.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Reference
	{
		/// <summary>Which part of the element: 0 the element (or its curve), 1 and 2 the curve's start and end point, 3 an arc's center.</summary>
		internal int m_part;

		internal Reference(long elementId, int part)
		{
			m_elementId = elementId;
			m_part = part;
		}
	}

	public partial class Curve
	{
		/// <summary>The model curve this curve is the geometry of; -1 for a free curve, which has no references.</summary>
		[NonSerialized] internal long m_ownerId = -1;

		public Reference Reference { get { return m_ownerId == -1 ? null : new Reference(m_ownerId, 0); } }

		public Reference GetEndPointReference(int index)
		{
			return m_ownerId == -1 ? null : new Reference(m_ownerId, index == 0 ? 1 : 2);
		}
	}

	/// <summary>A named plane of a family, drawn from its free end to its bubble end; Normal is the plane's normal.</summary>
	public class ReferencePlane : Element
	{
		internal XYZ m_bubbleEnd;
		internal XYZ m_freeEnd;
		internal XYZ m_normal;

		public XYZ BubbleEnd { get { return m_bubbleEnd; } }
		public XYZ FreeEnd { get { return m_freeEnd; } }
		public XYZ Direction { get { return m_bubbleEnd.Subtract(m_freeEnd).Normalize(); } }
		public XYZ Normal { get { return m_normal; } }

		/// <summary>The plane through the free end, with X along the reference plane's direction.</summary>
		public Plane GetPlane()
		{
			return Plane.CreateByOriginAndBasis(m_freeEnd, Direction, m_normal.CrossProduct(Direction));
		}

		public Reference GetReference() { return new Reference(this); }
	}

	/// <summary>References a dimension is drawn between.</summary>
	public class ReferenceArray : IEnumerable<Reference>
	{
		internal List<Reference> m_items = new List<Reference>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public Reference get_Item(int index) { return m_items[index]; }
		public void Append(Reference reference) { m_items.Add(reference); }
		public void Clear() { m_items.Clear(); }
		public IEnumerator<Reference> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public enum DimensionStyleType
	{
		Linear = 0,
		Angular = 1,
		Radial = 2,
		ArcLength = 3,
		Diameter = 5,
	}

	public class DimensionType : ElementType
	{
		internal DimensionStyleType m_styleType;

		public DimensionStyleType StyleType { get { return m_styleType; } }
	}

	/// <summary>A dimension between references; a family label makes a family parameter drive it.</summary>
	public partial class Dimension : Element
	{
		internal List<Reference> m_references = new List<Reference>();
		internal long m_familyLabelId = -1;
		internal bool m_isLocked;
		internal bool m_areSegmentsEqual;

		public FamilyParameter FamilyLabel
		{
			get { return m_familyLabelId == -1 ? null : m_document.FamilyManager.GetParameters().FirstOrDefault(p => p.m_id == m_familyLabelId); }
			set { m_document.CheckModifiable(); m_familyLabelId = value == null ? -1 : value.m_id; }
		}

		public bool IsLocked { get { return m_isLocked; } set { m_document.CheckModifiable(); m_isLocked = value; } }
		public bool AreSegmentsEqual { get { return m_areSegmentsEqual; } set { m_document.CheckModifiable(); m_areSegmentsEqual = value; } }
	}

	public partial class ModelCurve
	{
		internal bool m_isReferenceLine;

		public void ChangeToReferenceLine()
		{
			m_document.CheckModifiable();
			m_isReferenceLine = true;
		}

		public GraphicsStyle LineStyle { get { return Subcategory; } set { Subcategory = value; } }
	}

	/// <summary>A straight model curve.</summary>
	public class ModelLine : ModelCurve
	{
	}

	/// <summary>A circular model curve.</summary>
	public class ModelArc : ModelCurve
	{
		public Reference CenterPointReference { get { return new Reference(m_id, 3); } }
	}

	public class ModelCurveArray : IEnumerable<ModelCurve>
	{
		internal List<ModelCurve> m_items = new List<ModelCurve>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public ModelCurve get_Item(int index) { return m_items[index]; }
		public void Append(ModelCurve item) { m_items.Add(item); }
		public IEnumerator<ModelCurve> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>A form lofted from a bottom to a top profile.</summary>
	public partial class Blend : GenericForm
	{
		internal CurveArrArray m_topProfile;
		internal CurveArrArray m_bottomProfile;

		public CurveArrArray TopProfile { get { return Owned(m_topProfile, m_bottomProfile.SelectMany(a => a).Count()); } }
		public CurveArrArray BottomProfile { get { return Owned(m_bottomProfile); } }
	}

	/// <summary>A profile swept along a path.</summary>
	public partial class Sweep : GenericForm
	{
		internal CurveArrArray m_path;
		internal long m_pathSketchPlaneId = -1;

		public Sketch PathSketch { get { return new Sketch { m_profile = Owned(m_path), m_sketchPlane = (SketchPlane)m_document.GetElement(new ElementId(m_pathSketchPlaneId)) }; } }
	}

	/// <summary>A form lofted from one profile to another along a path.</summary>
	public partial class SweptBlend : GenericForm
	{
	}

	/// <summary>A profile turned about an axis.</summary>
	public partial class Revolution : GenericForm
	{
	}

	/// <summary>The profile of a sweep.</summary>
	public abstract class SweepProfile
	{
	}

	/// <summary>Which member of a linear array stays where it is when the count or spacing changes.</summary>
	public enum ArrayAnchorMember
	{
		Second = 0,
		Last = 1,
	}

	/// <summary>Copies of elements placed at equal steps; a label on its count makes a family parameter drive it.</summary>
	public partial class LinearArray : Element
	{
		internal List<long> m_originalIds = new List<long>();
		internal List<long> m_copiedIds = new List<long>();

		public ICollection<ElementId> GetOriginalMemberIds() { return m_originalIds.Select(i => new ElementId(i)).ToList(); }
		public ICollection<ElementId> GetCopiedMemberIds() { return m_copiedIds.Select(i => new ElementId(i)).ToList(); }
	}

	/// <summary>Elements grouped into one.</summary>
	public class Group : Element
	{
		internal List<long> m_memberIds = new List<long>();

		public IList<ElementId> GetMemberIds() { return m_memberIds.Select(i => new ElementId(i)).ToList(); }
	}

	public class ElementArray : IEnumerable<Element>
	{
		internal List<Element> m_items = new List<Element>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public Element get_Item(int index) { return m_items[index]; }
		public void Append(Element item) { m_items.Add(item); }
		public IEnumerator<Element> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public partial class ElementType
	{
		/// <summary>A copy of the type, with its parameter values, under a new name.</summary>
		public ElementType Duplicate(string name)
		{
			m_document.CheckModifiable();
			if (m_document.Elements<ElementType>().Any(t => t.GetType() == GetType() && t.m_name == name && t.m_categoryId == m_categoryId))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The name '" + name + "' is already in use.");
			ElementType copy = (ElementType)ObjectXml.Read(ObjectXml.Write(this));
			copy.m_name = name;
			copy.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM)?.SetInternal(name);
			copy.m_uniqueId = Guid.NewGuid().ToString();
			copy.m_document = null;
			return m_document.AddElement(copy);
		}
	}

	public partial class View
	{
		internal XYZ m_origin = XYZ.Zero;
		internal XYZ m_viewDirection = XYZ.BasisZ;
		internal long m_sketchPlaneId = -1;

		public XYZ Origin { get { return m_origin; } }
		public XYZ ViewDirection { get { return m_viewDirection; } }

		public SketchPlane SketchPlane
		{
			get { return m_sketchPlaneId == -1 ? null : m_document.GetElement(new ElementId(m_sketchPlaneId)) as SketchPlane; }
			set { m_document.CheckModifiable(); m_sketchPlaneId = value == null ? -1 : value.m_id; }
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class FamilyItemFactory
	{
		public ModelCurveArray NewModelCurveArray(CurveArray geometryCurveArray, SketchPlane sketchPlane)
		{
			ModelCurveArray curves = new ModelCurveArray();
			foreach (Curve c in geometryCurveArray) curves.Append(NewModelCurve(c, sketchPlane));
			return curves;
		}
	}
}
