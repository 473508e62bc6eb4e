using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;

namespace Welvidor.SymbolUtils
{
	public partial class CMcsToRfaUtils
	{
		/// <summary>
		/// The 2D symbol family of the symbol model in the project: the user symbol rfaName under
		/// userSymbolFolder when there is one, else made by CSymbolParser of the kind (from givenTemplate when
		/// not null, else the templates under mrvContentFolder) scaled by scaleFactor, with the family
		/// parameters of additionalParamIds (addFamilyParameters); saved as rfaName and loaded into project
		/// inside projDocTr (started when it is not). Its FamilySymbol, null on failure.
		/// </summary>
		public unsafe static FamilySymbol createRfaSymbol(Document project, symbolTemplateType symbolTempType, CMcSymbolModel* mcsSymbol, string mrvContentFolder, string userSymbolFolder, double scaleFactor, string rfaName, List<int> additionalParamIds, ref Transaction projDocTr, bool isKeepTextReadable, Document givenTemplate, string fontFamily, double widthFactor)
		{
			if (string.IsNullOrEmpty(rfaName))
			{
				rfaName = new string(Module1.hkh(mcsSymbol));
			}
			string userRfa = string.IsNullOrEmpty(userSymbolFolder) ? null : Path.Combine(userSymbolFolder, rfaName + ".rfa");
			Document familyDoc;
			if (givenTemplate == null && userRfa != null && File.Exists(userRfa))
			{
				familyDoc = project.Application.OpenDocumentFile(userRfa);
			}
			else
			{
				CSymbolParser parser = new CSymbolParser(project.Application, symbolTempType, scaleFactor, mrvContentFolder);
				parser.givenTemplate = givenTemplate;
				familyDoc = parser.createSymbol(mcsSymbol, isKeepTextReadable, null, fontFamily, widthFactor);
				if (familyDoc == null)
				{
					return null;
				}
				if (additionalParamIds != null)
				{
					addFamilyParameters(familyDoc, symbolTempType, additionalParamIds);
				}
			}
			Family family = loadSymbolFamily(project, familyDoc, rfaName, ref projDocTr);
			return family == null ? null : FamilyExtension.LookupSymbol(family);
		}

		/// <summary>
		/// Remakes the schematic detail item family of existingFamilySymbol from the symbol model (a detail
		/// symbol from the templates under mrvContentFolder) and reloads it over the old one inside projDocTr;
		/// family is the reloaded family. False on failure.
		/// </summary>
		public unsafe static bool recreateSchematicDetailItemRfa(FamilySymbol existingFamilySymbol, string mrvContentFolder, CMcSymbolModel* mcsSymbol, double scaleFactor, ref Transaction projDocTr, string fontFamily, double widthFactor, ref Family family)
		{
			Document project = existingFamilySymbol.Document;
			string familyName = existingFamilySymbol.Family.Name;
			CSymbolParser parser = new CSymbolParser(project.Application, symbolTemplateType.DetailSymbol, scaleFactor, mrvContentFolder);
			Document familyDoc = parser.createSymbol(mcsSymbol, false, null, fontFamily, widthFactor);
			if (familyDoc == null)
			{
				return false;
			}
			family = loadSymbolFamily(project, familyDoc, familyName, ref projDocTr);
			return family != null;
		}

		/// <summary>
		/// Saves the family document as familyName.rfa in the temp folder, closes it and loads the file into the
		/// project inside projDocTr, over a family of that name; null (journaled) when it cannot be loaded.
		/// </summary>
		private static Family loadSymbolFamily(Document project, Document familyDoc, string familyName, ref Transaction projDocTr)
		{
			Family family = null;
			try
			{
				string path = Path.Combine(Path.GetTempPath(), familyName + ".rfa");
				SaveAsOptions options = new SaveAsOptions();
				options.OverwriteExistingFile = true;
				familyDoc.SaveAs(path, options);
				familyDoc.Close(false);
				if (!projDocTr.HasStarted())
				{
					projDocTr.Start();
				}
				project.LoadFamily(path, new AutomaticFamilyLoadOptions(), out family);
			}
			catch (Exception ex)
			{
				project.Application.WriteJournalComment("CMcsToRfaUtils/ loading the 2D symbol " + familyName + "\n" + ex.ToString(), false);
				return null;
			}
			return family;
		}
	}
}
