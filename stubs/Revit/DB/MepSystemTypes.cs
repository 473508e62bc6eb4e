// Stand-in for Revit's API (system types of pipe and electrical connectors): not Revit; the stand-in's own values.
namespace Autodesk.Revit.DB.Electrical
{
	public enum ElectricalSystemType
	{
		UndefinedSystemType = 0,
		Data = 1,
		PowerCircuit = 2,
		Telephone = 3,
		Security = 4,
		FireAlarm = 5,
		NurseCall = 6,
		Controls = 7,
		Communication = 8,
	}
}

namespace Autodesk.Revit.DB.Plumbing
{
	public enum PipeSystemType
	{
		UndefinedSystemType = 0,
		// The numbers of the piping system classifications (MEPSystemClassification).
		SupplyHydronic = 7,
		ReturnHydronic = 8,
		DomesticHotWater = 9,
		DomesticColdWater = 10,
		Sanitary = 11,
		Vent = 12,
		OtherPipe = 16,
		FireProtectWet = 19,
	}
}
