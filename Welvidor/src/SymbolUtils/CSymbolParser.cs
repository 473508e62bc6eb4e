/*
 * Turns a symbol model, reached through an unmanaged pointer, into a Revit family document of one
 * of several kinds. The constructor records the template type, scale and content folder, sets the
 * air-arrow and static flags from the type, and builds the 2D collectors and the family creator.
 * Each create method first calls initSymbol with the model and its font settings. It then asks
 * CCreate2D for a new family document and replays curves, shapes, hatches, texts and labels into
 * it through CStatic2D or CAnnotation2D. Helper errors go to the Revit journal, and all create
 * methods except createStaticSymbol also add them to errCount and errInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;
using Welvidor.SymbolUtils;
using Welvidor.SymbolUtils.Creation;
using Welvidor.SymbolUtils.Geometry;

namespace Welvidor.SymbolUtils
{
	public partial class CSymbolParser
	{
		/// <summary>
		/// When this is set, createDetailSymbol draws into this document instead of a new one. If
		/// that method hits an exception, it closes this document without saving.
		/// </summary>
		private Document m_givenTemplate;

		private CShape2D m_shape2D;

		/// <summary>
		/// Hatches drawn filled, passed with true to create2DFilledShape2.
		/// </summary>
		private CAnnoShape2D m_hatch2D;

		/// <summary>
		/// Hatches drawn unfilled, passed with false to create2DFilledShape2.
		/// </summary>
		private CAnnoShape2D m_hatch2DUnFilled;

		private CBase2D m_base2D;

		private CText2D m_text2D;

		private CTextAttribute2D m_textAttribute2D;

		private CModelText2D m_modelText2D;

		private CStatic2D m_static2D;

		private CAnnotation2D m_annotation2D;

		private Autodesk.Revit.ApplicationServices.Application m_revitApp;

		/// <summary>
		/// Produces the new family documents. It is built once in the constructor from the app and
		/// the content folder.
		/// </summary>
		private CCreate2D m_create2D;

		/// <summary>
		/// True only for AirArrow templates. It is passed to every CAnnotation2D built here.
		/// </summary>
		private bool m_isAirArrow;

		/// <summary>
		/// True only for StaticGenaric templates.
		/// </summary>
		private bool m_isStatic;

		private string m_symbolName;

		private string m_templatePath;

		/// <summary>
		/// Passed to the curve and shape getters for static symbols and to each CAnnotation2D.
		/// </summary>
		private double m_scaleFactor;

		private symbolTemplateType m_syTemType;

		/// <summary>
		/// Connector line pairs. When the list is not empty, createDetailSymbol adds masking built
		/// from them.
		/// </summary>
		private List<Line> m_systemDsgnConnectorPairSet;

		/// <summary>
		/// Connector points. createDetailSymbol adds bounding-box masking only when there are three
		/// or more.
		/// </summary>
		private List<XYZ> m_systemDsgnConnectorLocations;

		/// <summary>
		/// Running error total and error text. The create methods add helper errors here, and the
		/// totals are read back through errCount and errInfo.
		/// </summary>
		private int m_errCount;

		private string m_errorInfo;

		private List<CFamilyParamDef> m_tagParams;

		public string symbolName
		{
			get
			{
				return m_symbolName;
			}
		}

		public int errCount
		{
			get
			{
				return m_errCount;
			}
		}

		public string errInfo
		{
			get
			{
				return m_errorInfo;
			}
		}

		/// <summary>
		/// Write-only. The given list reference is stored as it is.
		/// </summary>
		public List<CFamilyParamDef> tagParams
		{
			set
			{
				m_tagParams = value;
			}
		}

		public Document givenTemplate
		{
			get
			{
				return m_givenTemplate;
			}
			set
			{
				m_givenTemplate = value;
			}
		}

		/// <summary>
		/// CircuitSymbol, Annotation and any unlisted type all get the same flags as the default
		/// case. m_static2D and m_annotation2D are not built here; each create call builds a new
		/// one.
		/// </summary>
		public CSymbolParser(Autodesk.Revit.ApplicationServices.Application rvtApp, symbolTemplateType symbolTempType, double scalefactor, string mrvContentFolder)
		{
			m_revitApp = rvtApp;
			m_scaleFactor = scalefactor;
			m_templatePath = mrvContentFolder;
			m_syTemType = symbolTempType;
			m_systemDsgnConnectorPairSet = new List<Line>();
			m_systemDsgnConnectorLocations = new List<XYZ>();
			switch (symbolTempType)
			{
			default:
				m_isAirArrow = false;
				m_isStatic = false;
				break;
			case symbolTemplateType.AirArrow:
				m_isAirArrow = true;
				m_isStatic = false;
				break;
			case symbolTemplateType.StaticGenaric:
				m_isAirArrow = false;
				m_isStatic = true;
				break;
			case symbolTemplateType.CircuitSymbol:
				m_isAirArrow = false;
				m_isStatic = false;
				break;
			case symbolTemplateType.Annotation:
				m_isAirArrow = false;
				m_isStatic = false;
				break;
			}
			m_base2D = new CBase2D();
			m_shape2D = new CShape2D();
			m_hatch2D = new CAnnoShape2D();
			m_hatch2DUnFilled = new CAnnoShape2D();
			m_text2D = new CText2D();
			m_textAttribute2D = new CTextAttribute2D();
			m_modelText2D = new CModelText2D();
			m_create2D = new CCreate2D(m_revitApp, m_templatePath);
		}

		/// <summary>
		/// Both checks hand the model to symbolContainsPrimitiveType with one primitive kind.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe static bool symbolContainsText(CMcSymbolModel* sm)
		{
			return symbolContainsPrimitiveType(sm, CMcSymbolParser.primitiveTypeId.Text);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe static bool symbolContainsAttribute(CMcSymbolModel* sm)
		{
			return symbolContainsPrimitiveType(sm, CMcSymbolParser.primitiveTypeId.Attribute);
		}

		/// <summary>
		/// Tries the tag's shared parameter first and its built-in parameter second. Returns null
		/// when the tag maps to neither or the element has no value for it. Returns an empty string
		/// when the tag's Visibility parameter is not 1. Otherwise returns the string value, or the
		/// double value formatted in invariant culture, so 2.5 becomes "2.5" in any locale.
		/// </summary>
		public static string getAttributeValue(string tag, Autodesk.Revit.DB.Element element)
		{
			string value = null;
			int visibility = 0;
			double numericValue = 0.0;
			CSharedParamId sharedParamId = (CSharedParamId)CTextAttribute2D.getAssosiateSharedParameter(tag);
			// A zero id means the tag has no shared parameter, so the built-in lookup is used
			// instead.
			if (sharedParamId != 0)
			{
				bool hasValue;
				using (CElementParameters parameters = new CElementParameters(element))
				{
					hasValue = parameters.hasValue(sharedParamId);
				}
				if (hasValue)
				{
					// If the element has no Visibility parameter for this tag, visibility stays 0
					// and the value is blanked to an empty string.
					CElementParameters.tryGetValue<int>(element, tag + " Visibility", ref visibility);
					if (visibility == 1)
					{
						// A string value takes priority. The double is read only when the string
						// read fails.
						if (!CElementParameters.tryGetValue<string>(element, sharedParamId, ref value) && CElementParameters.tryGetValue<double>(element, sharedParamId, ref numericValue))
						{
							value = Convert.ToString(numericValue, CultureInfo.InvariantCulture);
						}
					}
					else
					{
						value = "";
					}
				}
			}
			else
			{
				BuiltInParameter builtInParam = (BuiltInParameter)CTextAttribute2D.getAssosiateBuiltInParameter(tag);
				// INVALID means the tag maps to neither kind of parameter, so null is returned.
				if (builtInParam != BuiltInParameter.INVALID)
				{
					bool hasValue;
					using (CElementParameters parameters = new CElementParameters(element))
					{
						hasValue = parameters.hasValue(builtInParam);
					}
					if (hasValue)
					{
						CElementParameters.tryGetValue<int>(element, tag + " Visibility", ref visibility);
						if (visibility == 1)
						{
							if (!CElementParameters.tryGetValue<string>(element, builtInParam, ref value) && CElementParameters.tryGetValue<double>(element, builtInParam, ref numericValue))
							{
								value = Convert.ToString(numericValue, CultureInfo.InvariantCulture);
							}
						}
						else
						{
							value = "";
						}
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Builds a generic 2D family and draws model curves, solid shapes and model texts into it
		/// on the given subcategory. CCreate2D then derives the static family document from it
		/// under the symbol name. Curves and shapes are fetched with the scale factor. Errors are
		/// only journaled here and are not added to errCount.
		/// </summary>
		private unsafe Autodesk.Revit.DB.Document createStaticSymbol(CMcSymbolModel* sm, string subCategoryName, string fontFamily)
		{
			initSymbol(sm, fontFamily, 0.0);
			Document familyDoc = null;
			Document staticDoc = null;
			familyDoc = m_create2D.newGeneric2D();
			m_static2D = new CStatic2D(familyDoc);
			if (!m_base2D.curves.IsEmpty)
			{
				m_static2D.createModelCurves(m_base2D.getCurves(m_scaleFactor, false), subCategoryName);
			}
			if (m_shape2D.shapes.Count > 0)
			{
				m_static2D.create2DShapes(m_shape2D.getShapes(m_scaleFactor, false), subCategoryName);
			}
			// Unlike curves and shapes, model texts are passed on without an emptiness check.
			m_static2D.createModelTexts(m_modelText2D.modelTextDataList, subCategoryName);
			staticDoc = m_create2D.newStatic2D(familyDoc, m_symbolName);
			if (m_base2D.errCount > 0)
			{
				m_revitApp.WriteJournalComment("CBase2D/ Creating Model Curves\n" + Convert.ToString(m_base2D.errCount) + "\t\t" + m_base2D.errInfo, false);
			}
			if (m_static2D.errCount > 0)
			{
				m_revitApp.WriteJournalComment("CStatic2D/ Creating Solid Extrusion\n" + Convert.ToString(m_static2D.errCount) + "\t\t" + m_static2D.errInfo, false);
			}
			// Keeps this parser reachable until the pointer-based work above has finished.
			GC.KeepAlive(this);
			return staticDoc;
		}

		/// <summary>
		/// Uses a fixed Arial Narrow font, a width factor of 1.0 and no subcategory. It creates no
		/// texts or labels. Solid shapes are drawn after the hatches here, while the other
		/// annotation kinds draw them before. Exceptions are not caught in this method.
		/// </summary>
		private unsafe Autodesk.Revit.DB.Document createAirArrowSymbol(CMcSymbolModel* sm)
		{
			initSymbol(sm, "Arial Narrow", 1.0);
			Document symbolDoc = null;
			symbolDoc = m_create2D.newAirArrow();
			m_annotation2D = new CAnnotation2D(symbolDoc, m_isAirArrow, m_scaleFactor);
			if (!m_base2D.curves.IsEmpty)
			{
				m_annotation2D.createDetailCurves(m_base2D.curves, null);
			}
			if (m_hatch2D.shapes.Count > 0)
			{
				m_annotation2D.create2DFilledShape2(m_hatch2D.shapes, true, null);
			}
			if (m_hatch2DUnFilled.shapes.Count > 0)
			{
				m_annotation2D.create2DFilledShape2(m_hatch2DUnFilled.shapes, false, null);
			}
			m_annotation2D.create2DFilledShape(m_shape2D.shapes, null);
			if (m_base2D.errCount > 0)
			{
				m_revitApp.WriteJournalComment("CBase2D/ Creating Detail Curves\n" + Convert.ToString(m_base2D.errCount) + "\t\t" + m_base2D.errInfo, false);
				m_errCount += m_base2D.errCount;
				m_errorInfo += m_base2D.errInfo;
			}
			if (m_annotation2D.errCount > 0)
			{
				m_revitApp.WriteJournalComment("CAnnotation2D/ Creating Detail Curves\n" + Convert.ToString(m_annotation2D.errCount) + "\t\t" + m_annotation2D.errInfo, false);
				m_errCount += m_annotation2D.errCount;
				m_errorInfo += m_annotation2D.errInfo;
			}
			GC.KeepAlive(this);
			return symbolDoc;
		}

		/// <summary>
		/// The keep-text-readable flag goes both to the new family and to text and label creation.
		/// Any exception closes the family without saving and returns null. In that case, helper
		/// errors are counted only if execution reached the checks before the throw.
		/// </summary>
		private unsafe Autodesk.Revit.DB.Document createAnnotationSymbol(CMcSymbolModel* sm, [MarshalAs(UnmanagedType.U1)] bool isKeepTextReadable, string subCategoryName, string fontFamily, double widthFactor)
		{
			initSymbol(sm, fontFamily, widthFactor);
			Document symbolDoc = null;
			symbolDoc = m_create2D.newAnnotation2D(isKeepTextReadable);
			try
			{
				m_annotation2D = new CAnnotation2D(symbolDoc, m_isAirArrow, m_scaleFactor);
				if (!m_base2D.curves.IsEmpty)
				{
					m_annotation2D.createDetailCurves(m_base2D.curves, subCategoryName);
				}
				m_annotation2D.create2DFilledShape(m_shape2D.shapes, subCategoryName);
				if (m_hatch2D.shapes.Count > 0)
				{
					m_annotation2D.create2DFilledShape2(m_hatch2D.shapes, true, subCategoryName);
				}
				if (m_hatch2DUnFilled.shapes.Count > 0)
				{
					m_annotation2D.create2DFilledShape2(m_hatch2DUnFilled.shapes, false, subCategoryName);
				}
				m_annotation2D.createSmartTextNotes(m_text2D.textNoteDataList, isKeepTextReadable);
				m_annotation2D.createAnnotationLabels(m_textAttribute2D.textAttributeList, isKeepTextReadable);
				m_annotation2D.removeAndPurge();
				if (m_base2D.errCount > 0)
				{
					m_revitApp.WriteJournalComment("CBase2D/ Creating Detail Curves\n" + Convert.ToString(m_base2D.errCount) + "\t\t" + m_base2D.errInfo, false);
					m_errCount += m_base2D.errCount;
					m_errorInfo += m_base2D.errInfo;
				}
				if (m_annotation2D.errCount > 0)
				{
					m_revitApp.WriteJournalComment("CAnnotation2D/ Creating Detail Curves\n" + Convert.ToString(m_annotation2D.errCount) + "\t\t" + m_annotation2D.errInfo, false);
					m_errCount += m_annotation2D.errCount;
					m_errorInfo += m_annotation2D.errInfo;
				}
			}
			catch (Exception)
			{
				m_revitApp.WriteJournalComment("Occures Unhadled Exception in symbol converstion ", false);
				if (symbolDoc != null)
				{
					symbolDoc.Close(false);
				}
				symbolDoc = null;
			}
			GC.KeepAlive(this);
			return symbolDoc;
		}

		/// <summary>
		/// Follows the same drawing steps as the annotation path, but uses plain text notes and
		/// circuit-specific labels. It does not purge and does not catch exceptions.
		/// </summary>
		private unsafe Autodesk.Revit.DB.Document createCircuitSymbol(CMcSymbolModel* sm, string subCategoryName, string fontFamily, double widthFactor)
		{
			initSymbol(sm, fontFamily, widthFactor);
			Document symbolDoc = null;
			symbolDoc = m_create2D.newCircuitSymbol2D();
			m_annotation2D = new CAnnotation2D(symbolDoc, m_isAirArrow, m_scaleFactor);
			if (!m_base2D.curves.IsEmpty)
			{
				m_annotation2D.createDetailCurves(m_base2D.curves, subCategoryName);
			}
			m_annotation2D.create2DFilledShape(m_shape2D.shapes, subCategoryName);
			if (m_hatch2D.shapes.Count > 0)
			{
				m_annotation2D.create2DFilledShape2(m_hatch2D.shapes, true, subCategoryName);
			}
			if (m_hatch2DUnFilled.shapes.Count > 0)
			{
				m_annotation2D.create2DFilledShape2(m_hatch2DUnFilled.shapes, false, subCategoryName);
			}
			m_annotation2D.createTextNotes(m_text2D.textNoteDataList);
			m_annotation2D.createCircuitSymbolLabels(m_textAttribute2D.textAttributeList);
			if (m_base2D.errCount > 0)
			{
				m_revitApp.WriteJournalComment("CBase2D/ Creating Detail Curves\n" + Convert.ToString(m_base2D.errCount) + "\t\t" + m_base2D.errInfo, false);
				m_errCount += m_base2D.errCount;
				m_errorInfo += m_base2D.errInfo;
			}
			if (m_annotation2D.errCount > 0)
			{
				m_revitApp.WriteJournalComment("CAnnotation2D/ Creating Detail Curves\n" + Convert.ToString(m_annotation2D.errCount) + "\t\t" + m_annotation2D.errInfo, false);
				m_errCount += m_annotation2D.errCount;
				m_errorInfo += m_annotation2D.errInfo;
			}
			GC.KeepAlive(this);
			return symbolDoc;
		}

		/// <summary>
		/// Works like createCircuitSymbol on the same circuit template, but uses the fixed Arial
		/// Narrow font, a width factor of 1.0 and generic labels.
		/// </summary>
		private unsafe Autodesk.Revit.DB.Document createSymbolwithLabel(CMcSymbolModel* sm, string subCategoryName)
		{
			initSymbol(sm, "Arial Narrow", 1.0);
			Document symbolDoc = null;
			symbolDoc = m_create2D.newCircuitSymbol2D();
			m_annotation2D = new CAnnotation2D(symbolDoc, m_isAirArrow, m_scaleFactor);
			if (!m_base2D.curves.IsEmpty)
			{
				m_annotation2D.createDetailCurves(m_base2D.curves, subCategoryName);
			}
			m_annotation2D.create2DFilledShape(m_shape2D.shapes, subCategoryName);
			if (m_hatch2D.shapes.Count > 0)
			{
				m_annotation2D.create2DFilledShape2(m_hatch2D.shapes, true, subCategoryName);
			}
			if (m_hatch2DUnFilled.shapes.Count > 0)
			{
				m_annotation2D.create2DFilledShape2(m_hatch2DUnFilled.shapes, false, subCategoryName);
			}
			m_annotation2D.createTextNotes(m_text2D.textNoteDataList);
			m_annotation2D.createLabels(m_textAttribute2D.textAttributeList);
			if (m_base2D.errCount > 0)
			{
				m_revitApp.WriteJournalComment("CBase2D/ Creating Detail Curves\n" + Convert.ToString(m_base2D.errCount) + "\t\t" + m_base2D.errInfo, false);
				m_errCount += m_base2D.errCount;
				m_errorInfo += m_base2D.errInfo;
			}
			if (m_annotation2D.errCount > 0)
			{
				m_revitApp.WriteJournalComment("CAnnotation2D/ Creating Detail Curves\n" + Convert.ToString(m_annotation2D.errCount) + "\t\t" + m_annotation2D.errInfo, false);
				m_errCount += m_annotation2D.errCount;
				m_errorInfo += m_annotation2D.errInfo;
			}
			GC.KeepAlive(this);
			return symbolDoc;
		}

		/// <summary>
		/// Draws into m_givenTemplate when it is set, otherwise into a new detail family, always
		/// with a null subcategory. After texts, labels and purging, it adds masking from the
		/// connector pairs and from the connector bounding box, then removes the template's own
		/// masking.
		/// </summary>
		private unsafe Autodesk.Revit.DB.Document createDetailSymbol(CMcSymbolModel* sm, string fontFamily, double widthFactor)
		{
			initSymbol(sm, fontFamily, widthFactor);
			Document symbolDoc = null;
			if (m_givenTemplate == null)
			{
				symbolDoc = m_create2D.newDetailSymbol();
			}
			else
			{
				symbolDoc = m_givenTemplate;
			}
			try
			{
				m_annotation2D = new CAnnotation2D(symbolDoc, m_isAirArrow, m_scaleFactor);
				if (!m_base2D.curves.IsEmpty)
				{
					m_annotation2D.createDetailCurves(m_base2D.curves, null);
				}
				m_annotation2D.create2DFilledShape(m_shape2D.shapes, null);
				if (m_hatch2D.shapes.Count > 0)
				{
					m_annotation2D.create2DFilledShape2(m_hatch2D.shapes, true, null);
				}
				if (m_hatch2DUnFilled.shapes.Count > 0)
				{
					m_annotation2D.create2DFilledShape2(m_hatch2DUnFilled.shapes, false, null);
				}
				m_annotation2D.createDetialCommponentTexts(m_text2D.textNoteDataList);
				m_annotation2D.createDetialCommponentLabels(m_textAttribute2D.textAttributeList);
				m_annotation2D.removeAndPurge();
				if (m_systemDsgnConnectorPairSet.Count > 0)
				{
					m_annotation2D.createSystemDsgnMaskingByCnctrs(m_systemDsgnConnectorPairSet);
				}
				// At least three points are needed. For example, two connector points add no
				// bounding-box masking.
				if (m_systemDsgnConnectorLocations.Count > 2)
				{
					m_annotation2D.createSystemDsgnMaskingByCnctrBB(m_systemDsgnConnectorLocations);
				}
				m_annotation2D.removeTemplateMasking();
				if (m_base2D.errCount > 0)
				{
					m_revitApp.WriteJournalComment("CBase2D/ Creating Detail Curves\n" + Convert.ToString(m_base2D.errCount) + "\t\t" + m_base2D.errInfo, false);
					m_errCount += m_base2D.errCount;
					m_errorInfo += m_base2D.errInfo;
				}
				if (m_annotation2D.errCount > 0)
				{
					m_revitApp.WriteJournalComment("CAnnotation2D/ Creating Detail Curves\n" + Convert.ToString(m_annotation2D.errCount) + "\t\t" + m_annotation2D.errInfo, false);
					m_errCount += m_annotation2D.errCount;
					m_errorInfo += m_annotation2D.errInfo;
				}
			}
			catch (Exception)
			{
				// This also closes a caller-supplied m_givenTemplate without saving, and the
				// method then returns null.
				m_revitApp.WriteJournalComment("Occures Unhadled Exception in symbol converstion ", false);
				if (symbolDoc != null)
				{
					symbolDoc.Close(false);
				}
				symbolDoc = null;
			}
			GC.KeepAlive(this);
			return symbolDoc;
		}

		/// <summary>
		/// Compares the values the helper calls read from the two entries and returns true when the
		/// first is smaller, which gives ascending order.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe static bool sortByTypeId(std.ml* p1, std.ml* p2)
		{
			return Module1.hnm(Module1.had(p1)) < Module1.hnm(Module1.had(p2));
		}
	}
}
