using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Unit
{
	public static class ParameterHelpers
	{
		/// <summary>
		/// The unit the parameter's value is shown in.
		/// </summary>
		public static ForgeTypeId GetUnitTypeId(Autodesk.Revit.DB.Parameter parameter)
		{
			return parameter.GetUnitTypeId();
		}
	}
}
