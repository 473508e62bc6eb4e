using System;
using System.Collections;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public partial class CFamilyCreator
	{
		/// <summary>
		/// Phase B: the constructors' common part: loads the parameter definitions (CParamDefs.instance of
		/// m_app) and prepares m_productFamilies; with a product database m_qb, reads the settings that depend
		/// on it.
		/// </summary>
		private void init()
		{
			throw new NotImplementedException("phase B: prepare the creator");
		}

		/// <summary>
		/// Phase B: builds the family of the product family in the project m_project and loads it, inside the
		/// project transaction projDocTr (open): chooses the builder by the product family's geometry type
		/// (CFamilyBuilderStatic for isStatic, CFamilyBuilderParametric for isParametric and
		/// isParametric2018), makes its type(s) (addType, createCompleteFamily), places the 2D symbol
		/// (placeSymbolTo3DRFA) and operating area (placeOprTo3DRFA) in the family, writes the Revit type
		/// catalog when isRevitTypeCatalogUsed (CTypeCatalogCreator), saves it under the product's rfa name
		/// (saveAndClose) and loads it into the project; sets the symbol's parameters (setSymbolParameters).
		/// typeCatalogData, when not null, receives the type catalog rows by type name. The new FamilySymbol,
		/// null on failure (traced).
		/// </summary>
		public FamilySymbol CreateFamily(CProductFamily productFamily, Transaction projDocTr, ref IDictionary typeCatalogData)
		{
			throw new NotImplementedException("phase B: build and load the product family");
		}

		/// <summary>
		/// Phase B: the entry of the product services: opens the product database of settings (SourceQb
		/// stream or file, Dictionary .ddq) in m_qb, makes the product family of the settings' product and
		/// variant (CProductFamily.createProductFamily with its part class, sizing mode, rfa name and 2D
		/// symbols: SymbolPath / SymbolId / AdditionalSymbolId, or the ParametricSymbolRfaPath family), then
		/// CreateFamily(productFamily, projDocTr) and sets newSymbol. The messages and result
		/// (ResultType.Failed when no symbol is made) go into the returned COperationResult.
		/// </summary>
		public COperationResult CreateFamily(CProductDataSettings settings, Transaction projDocTr, ref FamilySymbol newSymbol)
		{
			throw new NotImplementedException("phase B: build and load the family of the product settings");
		}

		/// <summary>
		/// Phase B: sets the type parameters of the loaded symbol from the product family
		/// (m_productFamily.setSymbolParameters) and, when xmlParser is given, from the plug-in request's
		/// parameter values. False on failure (traced).
		/// </summary>
		public bool setSymbolParameters(FamilySymbol symbol, CXmlParser xmlParser)
		{
			throw new NotImplementedException("phase B: set the loaded symbol's parameters");
		}

		/// <summary>
		/// Phase B: places one instance of the loaded 2D symbol type in rfa3DDoc at symbolOrigin, turned to
		/// symbolDirection, in view (on its sketch plane; the plan view when null), sets symbolInstance and
		/// ties its parameters to the family's (CFamilyBuilder.addTextAndLabelTwoDSymbolParameters). False on
		/// failure (traced).
		/// </summary>
		public static bool placeSymbolTo3DRFA(ref Document rfa3DDoc, FamilySymbol twoDSymbol, XYZ symbolOrigin, XYZ symbolDirection, ref FamilyInstance symbolInstance, View view)
		{
			throw new NotImplementedException("phase B: place the 2D symbol in the 3D family");
		}
	}
}
