// Stand-in for Revit's API (annotation in family documents: text notes and their types, model texts, detail
// curves, filled regions, default types, sheets): not Revit, plain in-memory elements saved with the document.
// Making annotation elements is left to phase B (see tools/phaseB.md).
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

	/// <summary>A text of a family: a text note or a label.</summary>
	public class TextElement : Element
	{
		internal string m_text = "";
		internal XYZ m_coord = XYZ.Zero;
		internal long m_viewId = -1;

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
	}

	public class TextElementType : ElementType
	{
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

		public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options)
		{
			throw new NotImplementedException("phase B: make a text note of the type, with its text parameters");
		}
	}

	public class ModelTextType : ElementType
	{
	}

	/// <summary>A 3D text on a sketch plane.</summary>
	public class ModelText : GenericForm
	{
		internal string m_text = "";

		public string Text { get { return m_text; } set { m_document.CheckModifiable(); m_text = value; } }
	}

	/// <summary>A curve element: a model curve or a detail curve.</summary>
	public abstract class CurveElement : Element
	{
	}

	/// <summary>A curve drawn in one view.</summary>
	public class DetailCurve : CurveElement
	{
		internal Curve m_curve;
		internal long m_viewId = -1;
		internal long m_lineStyleId = -1;

		public Curve GeometryCurve { get { m_curve.m_ownerId = m_id; return m_curve; } }

		public GraphicsStyle LineStyle
		{
			get { return m_lineStyleId == -1 ? null : m_document.Settings.Categories.ById(m_lineStyleId).GetGraphicsStyle(GraphicsStyleType.Projection); }
			set { m_document.CheckModifiable(); m_lineStyleId = value == null ? -1 : value.m_categoryId; }
		}
	}

	public class DetailLine : DetailCurve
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

	public class FilledRegionType : ElementType
	{
	}

	/// <summary>A region of a view bounded by curve loops, filled with its type's pattern or masking what is behind it.</summary>
	public class FilledRegion : Element
	{
		internal List<CurveLoop> m_boundaries = new List<CurveLoop>();
		internal long m_viewId = -1;
		internal bool m_isMasking;

		public bool IsMasking { get { return m_isMasking; } }
		public IList<CurveLoop> GetBoundaries() { return m_boundaries.ToList(); }

		public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
		{
			throw new NotImplementedException("phase B: make a filled region and its boundary detail curves");
		}
	}

	public static class DetailElementOrderUtils
	{
		/// <summary>Phase B: draws the detail element behind the others of the view.</summary>
		public static void SendToBack(Document document, View view, ElementId detailId)
		{
			throw new NotImplementedException("phase B: keep the view's draw order of detail elements");
		}
	}

	/// <summary>A sheet view.</summary>
	public class ViewSheet : View
	{
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class FamilyItemFactory
	{
		public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
		{
			throw new NotImplementedException("phase B: make a detail curve in the view");
		}

		public DetailCurveArray NewDetailCurveArray(View view, CurveArray geometryCurveArray)
		{
			throw new NotImplementedException("phase B: make detail curves in the view");
		}

		public ModelText NewModelText(string text, ModelTextType modelTextType, SketchPlane sketchPlane, XYZ position, HorizontalAlign alignment, double depth)
		{
			throw new NotImplementedException("phase B: make a model text on the sketch plane");
		}
	}
}
