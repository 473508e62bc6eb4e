using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils
{
	public partial class CMcsToRfaUtils
	{
		/// <summary>
		/// Phase B: the 2D symbol family of the symbol model in the project: made by CSymbolParser of the
		/// kind (from givenTemplate when not null, templates under mrvContentFolder, or the user symbol
		/// rfaName under userSymbolFolder), scaled by scaleFactor, with the family parameters of
		/// additionalParamIds (addFamilyParameters), saved and loaded into project inside projDocTr. Its
		/// FamilySymbol, null on failure.
		/// </summary>
		public unsafe static FamilySymbol createRfaSymbol(Document project, symbolTemplateType symbolTempType, CMcSymbolModel* mcsSymbol, string mrvContentFolder, string userSymbolFolder, double scaleFactor, string rfaName, List<int> additionalParamIds, ref Transaction projDocTr, bool isKeepTextReadable, Document givenTemplate, string fontFamily, double widthFactor)
		{
			throw new NotImplementedException("phase B: make and load a 2D symbol family");
		}

		/// <summary>
		/// Phase B: remakes the schematic detail item family of existingFamilySymbol from the symbol model
		/// and reloads it over the old one inside projDocTr; family is the reloaded family. False on
		/// failure.
		/// </summary>
		public unsafe static bool recreateSchematicDetailItemRfa(FamilySymbol existingFamilySymbol, string mrvContentFolder, CMcSymbolModel* mcsSymbol, double scaleFactor, ref Transaction projDocTr, string fontFamily, double widthFactor, ref Family family)
		{
			throw new NotImplementedException("phase B: remake a schematic detail item family");
		}
	}
}
