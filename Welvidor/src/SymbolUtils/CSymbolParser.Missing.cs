using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.SymbolUtils.Creation;
using Welvidor.SymbolUtils.Geometry;
using Welvidor.SymbolUtils.Utility;

namespace Welvidor.SymbolUtils
{
	public partial class CSymbolParser
	{
		/// <summary>
		/// The 2D family document of the symbol model, made by the kind of this parser (m_syTemType):
		/// createStaticSymbol, createAirArrowSymbol, createAnnotationSymbol, createCircuitSymbol or
		/// createDetailSymbol; the family is named after the model (m_symbolName) unless it is static or a given
		/// template.
		/// Null on failure (journaled).
		/// </summary>
		public unsafe Document createSymbol(CMcSymbolModel* sm, bool isKeepTextReadable, string subCategoryName, string fontFamily, double widthFactor)
		{
			Document symbolDoc = null;
			switch (m_syTemType)
			{
			case symbolTemplateType.StaticGenaric:
				symbolDoc = createStaticSymbol(sm, subCategoryName, fontFamily);
				break;
			case symbolTemplateType.AirArrow:
				symbolDoc = createAirArrowSymbol(sm);
				break;
			case symbolTemplateType.Annotation:
				symbolDoc = createAnnotationSymbol(sm, isKeepTextReadable, subCategoryName, fontFamily, widthFactor);
				break;
			case symbolTemplateType.CircuitSymbol:
				symbolDoc = createCircuitSymbol(sm, subCategoryName, fontFamily, widthFactor);
				break;
			case symbolTemplateType.DetailSymbol:
				symbolDoc = createDetailSymbol(sm, fontFamily, widthFactor);
				break;
			}
			if (symbolDoc == null)
			{
				m_revitApp.WriteJournalComment("CSymbolParser/ the 2D symbol " + m_symbolName + " could not be made", false);
				return null;
			}
			// The static symbol is named by newStatic2D, a given template keeps its name; the others take the
			// model's name.
			if (m_annotation2D != null && m_syTemType != symbolTemplateType.StaticGenaric && m_givenTemplate == null)
			{
				m_annotation2D.setSymbolName(m_symbolName);
			}
			return symbolDoc;
		}

		/// <summary>
		/// Reads the symbol model's primitives (in the order of their kind) into the parser's parts.
		/// The model is one drawing in mm that the family shows at 1:m_scaleFactor: curves go in feet, and
		/// CAnnotation2D (CStatic2D for static symbols) scales them; texts are placed by their own positions, so
		/// their positions and heights are scaled here the same way. Lines, arcs, unfilled circles and unfilled
		/// shapes go into m_base2D, filled shapes into m_shape2D, filled circles into m_hatch2D, texts into
		/// m_text2D (text notes) or m_modelText2D (model texts of static symbols), attributes into
		/// m_textAttribute2D (as text or length labels by their tag), with the font and width factor; the system
		/// connector lines into m_systemDsgnConnectorPairSet / m_systemDsgnConnectorLocations. Sets m_symbolName.
		/// A curve that cannot be made is counted in m_base2D's errors.
		/// </summary>
		private unsafe void initSymbol(CMcSymbolModel* sm, string fontFamily, double widthFactor)
		{
			m_symbolName = new string(Module1.hkh(sm));
			m_base2D = new CBase2D();
			m_shape2D = new CShape2D();
			m_hatch2D = new CAnnoShape2D();
			m_hatch2DUnFilled = new CAnnoShape2D();
			m_text2D = new CText2D();
			m_textAttribute2D = new CTextAttribute2D();
			m_modelText2D = new CModelText2D();
			m_systemDsgnConnectorPairSet.Clear();
			m_systemDsgnConnectorLocations.Clear();
			double textScale = m_isStatic ? m_scaleFactor : 1.0 / m_scaleFactor;

			List<IntPtr> primitives = sortedPrimitives(sm);
			for (int i = 0; i < primitives.Count; i++)
			{
				CMcSymbolPrimitive* p = (CMcSymbolPrimitive*)primitives[i];
				try
				{
					List<XYZ> points = new List<XYZ>();
					for (int k = 0; k < p->pointsCount; k++)
					{
						points.Add(CUnit.mmTofeetXYZ(new XYZ(p->points[k].x, p->points[k].y, 0.0)));
					}
					switch (p->type)
					{
					case CMcSymbolParser.primitiveTypeId.Text:
					case CMcSymbolParser.primitiveTypeId.Attribute:
						addText(p, textScale, fontFamily, widthFactor);
						break;
					case CMcSymbolParser.primitiveTypeId.Line:
						for (int k = 1; k < points.Count; k++)
						{
							m_base2D.curves.Append(Line.CreateBound(points[k - 1], points[k]));
						}
						break;
					case CMcSymbolParser.primitiveTypeId.Arc:
						double endAngle = p->endAngle > p->startAngle ? p->endAngle : p->endAngle + 360.0;
						m_base2D.curves.Append(Arc.Create(points[0], CUnit.mmTofeet(p->radius), p->startAngle * Math.PI / 180.0, endAngle * Math.PI / 180.0, XYZ.BasisX, XYZ.BasisY));
						break;
					case CMcSymbolParser.primitiveTypeId.Circle:
						CurveArray circle = new CurveArray();
						circle.Append(Arc.Create(points[0], CUnit.mmTofeet(p->radius), 0.0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY));
						if (p->filled)
						{
							m_hatch2D.shapes.Add(circle);
						}
						else
						{
							m_base2D.curves.Append(circle.get_Item(0));
						}
						break;
					case CMcSymbolParser.primitiveTypeId.Shape:
						CurveArray loop = new CurveArray();
						for (int k = 0; k < points.Count; k++)
						{
							loop.Append(Line.CreateBound(points[k], points[(k + 1) % points.Count]));
						}
						if (p->filled)
						{
							CurveArrArray shape = new CurveArrArray();
							shape.Append(loop);
							m_shape2D.shapes.Add(shape);
						}
						else
						{
							foreach (Curve c in loop)
							{
								m_base2D.curves.Append(c);
							}
						}
						break;
					case CMcSymbolParser.primitiveTypeId.Connector:
						// Connector lines are compared with the drawn (scaled) curves of the detail symbol.
						Line connector = Line.CreateBound(points[0].Divide(m_scaleFactor), points[1].Divide(m_scaleFactor));
						m_systemDsgnConnectorPairSet.Add(connector);
						m_systemDsgnConnectorLocations.Add(connector.GetEndPoint(0));
						m_systemDsgnConnectorLocations.Add(connector.GetEndPoint(1));
						break;
					}
				}
				catch (Exception ex)
				{
					m_base2D.errCount = m_base2D.errCount + 1;
					m_base2D.errInfo = m_base2D.errInfo + p->type + ": " + ex.Message + "\n";
				}
			}
		}

		/// <summary>
		/// The primitives of the model in the order of their kind (a stable sort by sortByTypeId).
		/// </summary>
		private unsafe static List<IntPtr> sortedPrimitives(CMcSymbolModel* sm)
		{
			List<IntPtr> sorted = new List<IntPtr>();
			for (int i = 0; i < sm->primitivesCount; i++)
			{
				std.ml item, other;
				item.primitive = &sm->primitives[i];
				int at = sorted.Count;
				while (at > 0)
				{
					other.primitive = (CMcSymbolPrimitive*)sorted[at - 1];
					if (!sortByTypeId(&item, &other))
					{
						break;
					}
					at--;
				}
				sorted.Insert(at, (IntPtr)item.primitive);
			}
			return sorted;
		}

		/// <summary>
		/// Adds a text or an attribute primitive: a model text for static symbols, else a text note or a label.
		/// </summary>
		private unsafe void addText(CMcSymbolPrimitive* p, double textScale, string fontFamily, double widthFactor)
		{
			string text = new string(p->text);
			string tag = p->type == CMcSymbolParser.primitiveTypeId.Attribute ? new string(p->tag) : "";
			double angle = p->angle * Math.PI / 180.0;
			XYZ directionX = new XYZ(Math.Cos(angle), Math.Sin(angle), 0.0);
			XYZ directionY = new XYZ(-Math.Sin(angle), Math.Cos(angle), 0.0);
			XYZ position = p->pointsCount > 0 ? new XYZ(p->points[0].x * textScale, p->points[0].y * textScale, 0.0) : XYZ.Zero;
			double height = p->height * textScale;
			textAlignmentFlag alignment = (textAlignmentFlag)p->alignment;
			if (m_isStatic)
			{
				m_modelText2D.newModelText(text, tag, height, position, directionX, directionY, alignment, DataType.DTText, fontFamily);
			}
			else if (tag.Length == 0)
			{
				m_text2D.newTextNote(text, height, position, directionX, directionY, alignment, fontFamily, widthFactor);
			}
			else
			{
				DataType dataType = CTextAttribute.getAttributeType(tag) == DataType.UNIT_LENGTH ? DataType.DataType_Length : DataType.DataType_Text;
				m_textAttribute2D.newTextAttribute(text, tag, height, position, directionX, directionY, alignment, dataType, fontFamily, widthFactor);
			}
		}

		/// <summary>
		/// Whether the symbol model has a primitive of the kind.
		/// </summary>
		public unsafe static bool symbolContainsPrimitiveType(CMcSymbolModel* sm, CMcSymbolParser.primitiveTypeId primitiveType)
		{
			for (int i = 0; i < sm->primitivesCount; i++)
			{
				if (sm->primitives[i].type == primitiveType)
				{
					return true;
				}
			}
			return false;
		}
	}
}
