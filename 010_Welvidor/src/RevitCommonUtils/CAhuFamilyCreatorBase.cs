using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public abstract class CAhuFamilyCreatorBase
	{
		protected Application m_app;
		protected Document m_project;
		protected string m_templateFolder;

		/// <summary>
		/// Returns a success flag. The symbols to create come from the caller's list.
		/// </summary>
		protected abstract bool createFamilies(List<FamilySymbol> familySymbols);
	}
}
