/*
 * Helpers that turn a symbol model into a Revit family and add shared parameters to family
 * documents. The two short wrappers forward to fuller overloads with a null or throwaway argument.
 * Both addFamilyParameters overloads act only on detail-symbol templates and open their own
 * transaction on the family document, so the caller must not already have a transaction open
 * there.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;

namespace Welvidor.SymbolUtils
{
	public partial class CMcsToRfaUtils
	{
		/// <summary>
		/// Forwards to the full createRfaSymbol overload, passing null for the argument between
		/// isKeepTextReadable and fontFamily.
		/// </summary>
		public unsafe static FamilySymbol createRfaSymbol2(Document project, symbolTemplateType symbolTempType, CMcSymbolModel* mcsSymbol, string mrvContentFolder, string userSymbolFolder, double scaleFactor, string rfaName, List<int> additionalParamIds, ref Transaction projDocTr, [MarshalAs(UnmanagedType.U1)] bool isKeepTextReadable, string fontFamily, double widthFactor)
		{
			return createRfaSymbol(project, symbolTempType, mcsSymbol, mrvContentFolder, userSymbolFolder, scaleFactor, rfaName, additionalParamIds, ref projDocTr, isKeepTextReadable, null, fontFamily, widthFactor);
		}

		/// <summary>
		/// A local family receives the ref result and is then dropped, so callers that only need
		/// the success flag don't have to supply it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe static bool recreateSchematicDetailItemRfa(FamilySymbol existingFamilySymbol, string mrvContentFolder, CMcSymbolModel* mcsSymbol, double scaleFactor, ref Transaction projDocTr, string fontFamily, double widthFactor)
		{
			Family family = null;
			return recreateSchematicDetailItemRfa(existingFamilySymbol, mrvContentFolder, mcsSymbol, scaleFactor, ref projDocTr, fontFamily, widthFactor, ref family);
		}

		/// <summary>
		/// Does nothing for other template types. The parameter manager is disposed before the
		/// transaction. If adding the parameters throws, the transaction is disposed without a
		/// commit, and Revit rolls it back.
		/// </summary>
		public static void addFamilyParameters(Document familyDoc, symbolTemplateType symbolTempType, List<CSharedParamDef> paramDefinitions, [MarshalAs(UnmanagedType.U1)] bool isMcParameter)
		{
			Transaction tr = null;
			CParameterManager pm = null;
			if (symbolTempType == symbolTemplateType.DetailSymbol)
			{
				tr = new Transaction(familyDoc, "Add family parameters");
				try
				{
					tr.Start();
					pm = new CParameterManager(familyDoc);
					try
					{
						pm.addSharedFamilyParameters(paramDefinitions, isMcParameter);
						tr.Commit();
					}
					finally
					{
						pm?.Dispose();
					}
				}
				finally
				{
					tr?.Dispose();
				}
			}
		}

		public static void addFamilyParameters(Document familyDoc, symbolTemplateType symbolTempType, List<int> additionalParamIds)
		{
			List<CSharedParamId> list = null;
			Transaction tr = null;
			CParameterManager pm = null;
			if (symbolTempType == symbolTemplateType.DetailSymbol)
			{
				tr = new Transaction(familyDoc, "Add family parameters");
				try
				{
					tr.Start();
					list = new List<CSharedParamId>();
					foreach (int item in additionalParamIds)
					{
						// Only ids of 2000 or more are kept and cast to shared parameter ids. For
						// example, 1500 is dropped and 2001 is kept.
						if (item >= 2000)
						{
							list.Add((CSharedParamId)item);
						}
					}
					// UserCode is always added, exactly once, even when the input list is empty or
					// holds no id of 2000 or more.
					if (!list.Contains(CSharedParamId.UserCode))
					{
						list.Add(CSharedParamId.UserCode);
					}
					pm = new CParameterManager(familyDoc);
					try
					{
						pm.addSharedFamilyParameters(list, BuiltInCategory.OST_DetailComponents, -1);
						tr.Commit();
					}
					finally
					{
						pm?.Dispose();
					}
				}
				finally
				{
					tr?.Dispose();
				}
			}
		}
	}
}
