// Stand-in for Revit's API (several family instances made at once from their creation data): not Revit, the
// instances are placed one by one as NewFamilyInstance places them; the batch takes symbols that are not active yet
// (its callers place newly made types without activating them).
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
	/// <summary>Where and of which symbol a family instance is made, on a level.</summary>
	public class FamilyInstanceCreationData
	{
		internal readonly XYZ m_location;
		internal readonly FamilySymbol m_symbol;
		internal readonly Level m_level;

		public FamilyInstanceCreationData(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
		{
			m_location = location;
			m_symbol = symbol;
			m_level = level;
		}
	}

	public partial class Document
	{
		/// <summary>The instances of the creation data; their ids.</summary>
		public ICollection<ElementId> NewFamilyInstances2(List<FamilyInstanceCreationData> dataList)
		{
			foreach (FamilyInstanceCreationData data in dataList.Where(data => !data.m_symbol.IsActive))
				data.m_symbol.Activate();
			return dataList.Select(data => NewFamilyInstance(data.m_location, data.m_symbol, data.m_level, StructuralType.NonStructural).Id).ToList();
		}
	}
}
