using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils
{
	public partial class CSymbolParser
	{
		/// <summary>
		/// Phase B: the 2D family document of the symbol model, made by the kind of this parser
		/// (m_syTemType): createStaticSymbol, createAirArrowSymbol, createAnnotationSymbol,
		/// createCircuitSymbol, createSymbolwithLabel or createDetailSymbol; m_symbolName is the model's
		/// name. Null on failure (journaled).
		/// </summary>
		public unsafe Document createSymbol(CMcSymbolModel* sm, bool isKeepTextReadable, string subCategoryName, string fontFamily, double widthFactor)
		{
			throw new NotImplementedException("phase B: make the 2D family of the symbol model");
		}

		/// <summary>
		/// Phase B: reads the symbol model's primitives into the parser's parts, in mm: lines and arcs into
		/// m_base2D, filled shapes into m_shape2D, hatches into m_hatch2D / m_hatch2DUnFilled, texts into
		/// m_text2D (text notes) or m_modelText2D (model texts of static symbols), attributes into
		/// m_textAttribute2D, with the font and width factor; the system connector lines into
		/// m_systemDsgnConnectorPairSet / m_systemDsgnConnectorLocations. Sets m_symbolName.
		/// </summary>
		private unsafe void initSymbol(CMcSymbolModel* sm, string fontFamily, double widthFactor)
		{
			throw new NotImplementedException("phase B: read the symbol model's primitives");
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
