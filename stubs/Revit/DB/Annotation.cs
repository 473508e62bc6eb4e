// Stand-in for Revit's API (annotation in family documents: text notes and their types, model texts, detail
// curves, filled regions, default types, sheets): not Revit, plain in-memory elements saved with the document.
// Texts, detail curves and filled regions belong to one view; copying, moving and turning them is done here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum HorizontalTextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	public enum VerticalTextAlignment
	{
		Top = 0,
		Middle = 1,
		Bottom = 2,
	}

	/// <summary>Horizontal alignment of a model text.</summary>
	public enum HorizontalAlign
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	/// <summary>Text alignment as the TEXT_ALIGN_HORZ and TEXT_ALIGN_VERT parameters hold it (Revit's values).</summary>
	public enum TextAlignFlags
	{
		TEF_ALIGN_LEFT = 64,
		TEF_ALIGN_CENTER = 128,
		TEF_ALIGN_RIGHT = 256,
		TEF_ALIGN_TOP = 512,
		TEF_ALIGN_MIDDLE = 1024,
		TEF_ALIGN_BOTTOM = 2048,
	}

	/// <summary>The kinds of type a document has a default of.</summary>
	public enum ElementTypeGroup
	{
		TextNoteType = 1,
		ModelTextType = 2,
	}

	public partial class Document
	{
		/// <summary>The default type of the group: the first type of that kind in the document, or an invalid id.</summary>
		public ElementId GetDefaultElementTypeId(ElementTypeGroup defaultTypeId)
		{
			Type kind = defaultTypeId == ElementTypeGroup.TextNoteType ? typeof(TextNoteType) : typeof(ModelTextType);
			Element type = m_data.m_elements.FirstOrDefault(e => kind.IsInstanceOfType(e));
			return type == null ? ElementId.InvalidElementId : type.Id;
		}
	}

	/// <summary>A text of a family in one view: a text note or a label. Its alignment, border and visibility are
	/// parameters, as in Revit.</summary>
	public class TextElement : Element
	{
		internal string m_text = "";
		internal XYZ m_coord = XYZ.Zero;
		internal long m_viewId = -1;
		/// <summary>The angle of its base direction from the view's X axis, radians.</summary>
		internal double m_rotation;

		public string Text { get { return m_text; } set { m_document.CheckModifiable(); m_text = value; } }
		public XYZ Coord { get { return m_coord; } set { m_document.CheckModifiable(); m_coord = value; } }
		public TextElementType Symbol { get { return m_document.GetElement(GetTypeId()) as TextElementType; } }

		public void ChangeTypeId(ElementId typeId)
		{
			m_document.CheckModifiable();
			if (!(m_document.GetElement(typeId) is TextElementType))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not a text type.");
			m_typeId = typeId.Value;
		}

		internal override void OnAdded() { AddTextParameters(); }

		public override void OnXmlLoaded()
		{
			base.OnXmlLoaded();
			AddTextParameters();
		}

		internal virtual void AddTextParameters()
		{
			AddBuiltIn(BuiltInParameter.TEXT_ALIGN_HORZ, "Horizontal Align", StorageType.Integer, SpecTypeId.Int.Integer).Default((int)TextAlignFlags.TEF_ALIGN_LEFT);
			AddBuiltIn(BuiltInParameter.TEXT_ALIGN_VERT, "Vertical Align", StorageType.Integer, SpecTypeId.Int.Integer).Default((int)TextAlignFlags.TEF_ALIGN_TOP);
			AddBuiltIn(BuiltInParameter.TEXT_SHOW_BORDER, "Show Border", StorageType.Integer, SpecTypeId.Boolean.YesNo).Default(0);
			AddBuiltIn(BuiltInParameter.TEXT_SHOW_NOTE_LINES, "Show Lines", StorageType.Integer, SpecTypeId.Boolean.YesNo).Default(0);
			AddBuiltIn(BuiltInParameter.IS_VISIBLE_PARAM, "Visible", StorageType.Integer, SpecTypeId.Boolean.YesNo).Default(1);
		}
	}

	/// <summary>A text type: font, size (feet), width factor, background (0 opaque, 1 transparent) and border
	/// offset are its parameters.</summary>
	public class TextElementType : ElementType
	{
		internal override void OnAdded() { AddTextParameters(this); }

		public override void OnXmlLoaded()
		{
			base.OnXmlLoaded();
			AddTextParameters(this);
		}

		internal static void AddTextParameters(ElementType type)
		{
			type.AddBuiltIn(BuiltInParameter.TEXT_FONT, "Text Font", StorageType.String).Default("Arial");
			type.AddBuiltIn(BuiltInParameter.TEXT_SIZE, "Text Size", StorageType.Double, SpecTypeId.Length).Default(2.5 / 304.8);
			if (type is TextElementType)
			{
				type.AddBuiltIn(BuiltInParameter.TEXT_WIDTH_SCALE, "Width Factor", StorageType.Double, SpecTypeId.Number).Default(1.0);
				type.AddBuiltIn(BuiltInParameter.TEXT_BACKGROUND, "Background", StorageType.Integer, SpecTypeId.Int.Integer).Default(0);
				type.AddBuiltIn(BuiltInParameter.LEADER_OFFSET_SHEET, "Leader/Border Offset", StorageType.Double, SpecTypeId.Length).Default(2.0 / 304.8);
			}
		}
	}

	public class TextNoteType : TextElementType
	{
	}

	public class TextNoteOptions
	{
		public ElementId TypeId { get; set; }
		public HorizontalTextAlignment HorizontalAlignment { get; set; }
		public VerticalTextAlignment VerticalAlignment { get; set; }
		public double Rotation { get; set; }
	}

	/// <summary>A text note in a view.</summary>
	public class TextNote : TextElement
	{
		internal double m_width;

		public double Width { get { return m_width; } set { m_document.CheckModifiable(); m_width = value; } }

		/// <summary>A note of the options' type in the view at the position, turned by the options' rotation; its
		/// alignment is kept in its TEXT_ALIGN_HORZ and TEXT_ALIGN_VERT parameters.</summary>
		public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options)
		{
			if (!(document.GetElement(viewId) is View))
				throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view of the document.");
			if (options == null || !(document.GetElement(options.TypeId) is TextNoteType))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The options do not name a text note type.");
			TextNote note = document.AddElement(new TextNote
			{
				m_text = text,
				m_coord = position,
				m_viewId = viewId.Value,
				m_typeId = options.TypeId.Value,
				m_rotation = options.Rotation,
				m_categoryId = (long)BuiltInCategory.OST_TextNotes,
			});
			note.get_Parameter(BuiltInParameter.TEXT_ALIGN_HORZ).SetInternal(64 << (int)options.HorizontalAlignment);
			note.get_Parameter(BuiltInParameter.TEXT_ALIGN_VERT).SetInternal(512 << (int)options.VerticalAlignment);
			return note;
		}

		internal override void AddTextParameters()
		{
			base.AddTextParameters();
			AddBuiltIn(BuiltInParameter.ALL_MODEL_IS_INSTANCE, "Instance", StorageType.Integer, SpecTypeId.Boolean.YesNo).Default(1);
			AddBuiltIn(BuiltInParameter.ELEM_IS_INSTANCE_TEXT_VISIBLE_PARAM, "Visible", StorageType.Integer, SpecTypeId.Boolean.YesNo).Default(1);
		}
	}

	public class ModelTextType : ElementType
	{
		internal override void OnAdded() { TextElementType.AddTextParameters(this); }

		public override void OnXmlLoaded()
		{
			base.OnXmlLoaded();
			TextElementType.AddTextParameters(this);
		}
	}

	/// <summary>A 3D text on a sketch plane, placed at its location point; its text is its TEXT_TEXT parameter.</summary>
	public class ModelText : GenericForm
	{
		internal long m_sketchPlaneId = -1;
		internal HorizontalAlign m_alignment;
		internal double m_depth;

		public string Text { get { return get_Parameter(BuiltInParameter.TEXT_TEXT).AsString(); } set { get_Parameter(BuiltInParameter.TEXT_TEXT).Set(value); } }
		public double Depth { get { return m_depth; } }

		internal override bool DependsOn(long id) { return m_sketchPlaneId == id || base.DependsOn(id); }
	}

	/// <summary>A curve element: a model curve or a detail curve.</summary>
	public abstract class CurveElement : Element
	{
		public Curve GeometryCurve { get { return (this as DetailCurve)?.GeometryCurve ?? (this as ModelCurve)?.GeometryCurve; } }
	}

	/// <summary>A curve drawn in one view; a filled region's boundary curves belong to it (m_regionId).</summary>
	public class DetailCurve : CurveElement
	{
		internal Curve m_curve;
		internal long m_viewId = -1;
		internal long m_lineStyleId = -1;
		internal long m_regionId = -1;

		public Curve GeometryCurve { get { m_curve.m_ownerId = m_id; return m_curve; } }

		public GraphicsStyle LineStyle
		{
			get { return m_lineStyleId == -1 ? null : m_document.Settings.Categories.ById(m_lineStyleId).GetGraphicsStyle(GraphicsStyleType.Projection); }
			set { m_document.CheckModifiable(); m_lineStyleId = value == null ? -1 : value.m_categoryId; }
		}

		internal override bool DependsOn(long id) { return m_regionId == id || m_viewId == id || base.DependsOn(id); }

		internal static DetailCurve Of(Curve curve, long viewId, long categoryId)
		{
			if (!curve.IsBound)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is unbound.");
			DetailCurve d = curve is Line ? new DetailLine() : curve is Arc ? new DetailArc() : new DetailCurve();
			d.m_curve = curve;
			d.m_viewId = viewId;
			d.m_categoryId = categoryId;
			return d;
		}
	}

	public class DetailLine : DetailCurve
	{
	}

	public class DetailArc : DetailCurve
	{
	}

	public class DetailCurveArray : IEnumerable<DetailCurve>
	{
		internal List<DetailCurve> m_items = new List<DetailCurve>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public DetailCurve get_Item(int index) { return m_items[index]; }
		public void Append(DetailCurve item) { m_items.Add(item); }
		public IEnumerator<DetailCurve> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>A fill of regions; a masking type hides what is behind its regions.</summary>
	public class FilledRegionType : ElementType
	{
		internal bool m_isMasking;
	}

	/// <summary>A region of a view bounded by curve loops, filled with its type's pattern or masking what is behind it.</summary>
	public class FilledRegion : Element
	{
		internal List<CurveLoop> m_boundaries = new List<CurveLoop>();
		internal long m_viewId = -1;
		internal bool m_isMasking;

		public bool IsMasking { get { return m_isMasking; } }
		public IList<CurveLoop> GetBoundaries() { return m_boundaries.ToList(); }

		/// <summary>A region of the type in the view, bounded by the closed loops; each boundary curve becomes a
		/// detail curve of the region (<see cref="Element.GetDependentElements"/>).</summary>
		public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
		{
			FilledRegionType type = document.GetElement(typeId) as FilledRegionType;
			if (type == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("typeId is not a filled region type.");
			if (!(document.GetElement(viewId) is View))
				throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view of the document.");
			if (boundaries.Count == 0 || boundaries.Any(b => b.IsOpen()))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The boundaries are not closed loops.");
			FilledRegion region = document.AddElement(new FilledRegion
			{
				m_typeId = type.m_id,
				m_viewId = viewId.Value,
				m_isMasking = type.m_isMasking,
				m_categoryId = (long)BuiltInCategory.OST_FilledRegion,
				m_boundaries = boundaries.Select(b => CurveLoop.Create(b.ToList())).ToList(),
			});
			region.AddBoundaryCurves();
			return region;
		}

		internal void AddBoundaryCurves()
		{
			foreach (Curve c in m_boundaries.SelectMany(b => b))
				m_document.AddElement(DetailCurve.Of(c, m_viewId, (long)BuiltInCategory.OST_SketchLines)).m_regionId = m_id;
		}

		/// <summary>Moves or turns the region with its boundary curves.</summary>
		internal void Transform(Transform t)
		{
			m_boundaries = m_boundaries.Select(b => CurveLoop.Create(b.Select(c => c.CreateTransformed(t)).ToList())).ToList();
			foreach (DetailCurve c in m_document.Elements<DetailCurve>().Where(c => c.m_regionId == m_id))
				c.m_curve = c.m_curve.CreateTransformed(t);
		}

		internal override bool DependsOn(long id) { return m_viewId == id || base.DependsOn(id); }
	}

	public static class DetailElementOrderUtils
	{
		/// <summary>Draws the detail element behind the others of the view: the view draws its elements in the
		/// document's order, so the element goes before the first one of the view.</summary>
		public static void SendToBack(Document document, View view, ElementId detailId)
		{
			document.CheckModifiable();
			Element element = document.GetElement(detailId);
			if (element == null || ElementTransformUtils.ViewOf(element) != view.m_id)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a detail element of the view.");
			List<Element> elements = document.m_data.m_elements;
			elements.Remove(element);
			int first = elements.FindIndex(e => ElementTransformUtils.ViewOf(e) == view.m_id);
			elements.Insert(first < 0 ? elements.Count : first, element);
		}
	}

	/// <summary>A sheet view.</summary>
	public class ViewSheet : View
	{
	}

	public static partial class ElementTransformUtils
	{
		/// <summary>The view a text, detail curve or filled region is drawn in; -1 for other elements.</summary>
		internal static long ViewOf(Element e)
		{
			return (e as TextElement)?.m_viewId ?? (e as DetailCurve)?.m_viewId ?? (e as FilledRegion)?.m_viewId ?? -1;
		}

		/// <summary>Moves or turns a text, detail curve, filled region or model text by the transform; false for
		/// other elements.</summary>
		private static bool TransformViewElement(Document document, ElementId elementId, Transform t, double angle)
		{
			document.CheckModifiable();
			Element e = document.GetElement(elementId);
			switch (e)
			{
				case TextElement text:
					text.m_coord = t.OfPoint(text.m_coord);
					text.m_rotation += angle;
					return true;
				case DetailCurve curve when curve.m_regionId == -1:
					curve.m_curve = curve.m_curve.CreateTransformed(t);
					return true;
				case FilledRegion region:
					region.Transform(t);
					return true;
				case ModelText modelText:
					LocationPoint location = (LocationPoint)modelText.m_location;
					location.m_point = t.OfPoint(location.m_point);
					location.m_rotation += angle;
					return true;
				default:
					return false;
			}
		}

		private static bool MoveViewElement(Document document, ElementId elementId, XYZ translation)
		{
			return TransformViewElement(document, elementId, Transform.CreateTranslation(translation), 0.0);
		}

		private static bool RotateViewElement(Document document, ElementId elementId, Line axis, double angle)
		{
			if (!axis.Direction.CrossProduct(XYZ.BasisZ).IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in rotates elements about vertical axes only.");
			double a = axis.Direction.Z > 0 ? angle : -angle;
			return TransformViewElement(document, elementId, Transform.CreateRotationAtPoint(XYZ.BasisZ, a, axis.Origin), a);
		}
	}

	public partial class Parameter
	{
		/// <summary>Gives a parameter just made its kind's default value (one already holding a value keeps it).</summary>
		internal Parameter Default(object value)
		{
			if (!m_hasValue) SetInternal(value);
			return this;
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class FamilyItemFactory
	{
		/// <summary>A detail line (or arc) of the bound curve in the view.</summary>
		public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
		{
			if (view == null || view.Document != m_document)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not a view of the document.");
			return m_document.AddElement(DetailCurve.Of(geometryCurve, view.m_id, (long)BuiltInCategory.OST_Lines));
		}

		public DetailCurveArray NewDetailCurveArray(View view, CurveArray geometryCurveArray)
		{
			DetailCurveArray curves = new DetailCurveArray();
			foreach (Curve c in geometryCurveArray) curves.Append(NewDetailCurve(view, c));
			return curves;
		}

		/// <summary>An instance of an annotation or detail family (loaded into this family) in the view.</summary>
		public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView)
		{
			if (specView == null || specView.Document != m_document)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not a view of the document.");
			return NewFamilyInstance(origin, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
		}

		/// <summary>A model text of the type on the sketch plane at the position, extruded by depth; its TEXT_TEXT
		/// parameter holds the text (its visibility is a form's).</summary>
		public ModelText NewModelText(string text, ModelTextType modelTextType, SketchPlane sketchPlane, XYZ position, HorizontalAlign alignment, double depth)
		{
			if (string.IsNullOrEmpty(text) || modelTextType == null || sketchPlane == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("A model text needs a text, a type and a sketch plane.");
			ModelText modelText = m_document.AddElement(new ModelText
			{
				m_isSolid = true,
				m_typeId = modelTextType.m_id,
				m_sketchPlaneId = sketchPlane.m_id,
				m_alignment = alignment,
				m_depth = depth,
				m_location = new LocationPoint(position),
				m_categoryId = m_document.OwnerFamily.m_familyCategoryId,
			});
			modelText.AddBuiltIn(BuiltInParameter.TEXT_TEXT, "Text", StorageType.String).SetInternal(text);
			return modelText;
		}
	}
}
