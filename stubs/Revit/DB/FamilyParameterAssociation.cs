// Stand-in for Revit's API (which family parameter drives an element parameter of a family, and the display unit
// of a family parameter): not Revit, read from the stand-in's in-memory family.
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class FamilyManager
	{
		/// <summary>The family parameter the element parameter is associated with; null for none.</summary>
		public FamilyParameter GetAssociatedFamilyParameter(Parameter elementParameter)
		{
			return elementParameter.m_familyParameterId == -1 ? null : GetParameters().FirstOrDefault(p => p.m_id == elementParameter.m_familyParameterId);
		}
	}

	public partial class FamilyParameter
	{
		/// <summary>The unit values of the parameter are shown in.</summary>
		public ForgeTypeId GetUnitTypeId()
		{
			return Units.DisplayUnitOf(m_definition.m_spec);
		}
	}
}
