using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public abstract partial class CFamilyBuilder
    {
        /// <summary>
        /// Drops the builder's references to the documents, types and families it worked on (the builder
        /// owns none of them).
        /// </summary>
        private void cleanup()
        {
            m_familyDocument = null;
            m_projectDocument = null;
            m_currentType = null;
            m_currentProductFamily = null;
            m_productFamilies = null;
            m_familyInProject = null;
        }

        /// <summary>
        /// Places the current product family's 2D symbol(s) in m_familyDocument: the symbol model
        /// (m_currentProductFamily.mcs2Dsymbol, or the .rfa named by twoDFilename / additionalTwoDFilename)
        /// is turned into a 2D family by CFamilyCreator.placeSymbolTo3DRFA (water points through
        /// addWaterPointSymbols), its text and label parameters are tied to the family by
        /// addTextAndLabelTwoDSymbolParameters. On a symbol update (m_isSymbolUpdate) the existing symbol
        /// instance is replaced. True when there was no symbol or it was placed.
        /// </summary>
        protected bool add2DSymbol()
        {
            throw new NotImplementedException("phase B: place the product's 2D symbol in the family document");
        }

        /// <summary>
        /// Places a water point's 2D symbol and its additional symbol (e.g. the second outlet) in the family
        /// document, from the symbol models or, when they are null, from the .rfa files twoDFilename and
        /// additionalTwoDFilename under templateFolder; isSymbolUpdate replaces symbols placed before. Each
        /// symbol is placed at the water point's connector and tied to the family's parameters like
        /// add2DSymbol does. False when a symbol could not be made or placed.
        /// </summary>
        public static unsafe bool addWaterPointSymbols(CWaterPointFamily productFamily, ref Document familyDocument, string twoDFilename, string additionalTwoDFilename, string templateFolder, CMcSymbolModel* mcs2Dsymbol, CMcSymbolModel* mcsAdditional2Dsymbol, bool isSymbolUpdate, string fontFamily, double widthFactor)
        {
            throw new NotImplementedException("phase B: place a water point's 2D symbols");
        }

        /// <summary>
        /// Adds to paramSet (by name) the family parameters the product's 2D symbol contributes to the type
        /// catalog: the text and label parameters addTextAndLabelTwoDSymbolParameters made in familyDocument,
        /// each as a CFamilyParamDef with its spec, unit and the current type's value.
        /// </summary>
        public static bool setRfaParameters(Document familyDocument, CProductFamily productFamily, ref SortedDictionary<string, CFamilyParamDef> paramSet)
        {
            throw new NotImplementedException("phase B: collect the 2D symbol's parameters for the type catalog");
        }
    }
}
