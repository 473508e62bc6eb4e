/*
 * Enums with fixed integer codes for attribute data types, product flags, parameter ids and
 * product property types; renumbering any member changes which member an existing integer maps to.
 */
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	/// <summary>
	/// Numbering starts at 1, so default(AttributeDataTypeEnum), which is 0, names no member.
	/// </summary>
	public enum AttributeDataTypeEnum
	{
		DataTypeString = 1, 
		DataTypeShort = 2,
		DataTypeLong = 3,
		DataTypeFloat = 4,
		DataTypeDouble = 5,
		DataTypeByte = 6
	};

	/// <summary>
	/// Each value is a distinct power of two, so flags combine with bitwise OR and are tested with
	/// AND; for example ductFan | fan_sup is 258.
	/// </summary>
	public enum CMagiFlags
	{
		ahuComponent = 1,
		ductFan = 2,
		roofFan = 4,
		ahu_any_2 = 8,
		ahu_sup = 16,
		ahu_exh = 32,
		ahu_sup_exh = 64, 
		rfa_contains_all_types = 128,
		fan_sup = 256,
		fan_exh = 512,
		fan_one_system = 1024,
		non_belvilix_rfa = 2048
	}

	public enum CParamId
	{
		W_ARR = 1000,
		W = 1001,
		VersionID = 1002,
		/// <summary>
		/// Unnumbered members take the previous value plus 1: AirArrow_L is 1003, dW_ARR 1008,
		/// L_ARR 1013.
		/// </summary>
		AirArrow_L,
		angARR = 1004,
		L_ARR_Ins = 1005,
		AirArrow_U = 1006,
		ProductId = 1007,
		dW_ARR,
		Productdata = 1009,
		W_ARR_Ins = 1010,
		AirArrow_R = 1011,
		ProductFamilyId = 1012,
		L_ARR,
		dL_ARR = 1014,
		PartTypeId = 1015,
		ang2D,
		L2D = 1017,
		W2D = 1018,
		dX2D = 1019,
		dY2D = 1020,
		PValue = 1021,
		ApparentPower = 1022,
		L = 1023,
		NodeNumber = 1024,
		Flow_Sewer = 1025,
		RadiatorValveProductId = 1026,
		RadiatorValveProductFamilyId = 1028,
		StopValveProductFamilyId = 1029,
		StopValveProductId = 1031,
		ApparentLoad = 1032,
		AirArrow_D = 1033,
		L2D_Min = 1034,
		Use_Minimum_Symbol_Size = 1035,
		H = 1036,
		AirArrow_C,
		isMeasuringValve,
		dH_ARR = 1039,
		H_ARR = 1040,
		H_ARR_Ins = 1041,
		revitCategoryNmb = 1042,
		Flow_Cold = 1043,
		ConstantFlow = 1044,
		Firehydrant = 1045,
		NumberOfDevices = 1046,
		FlowFactor = 1047,
		H2D = 1048
	}

	public enum APIProductPropertyTypeEnum
	{
		NotDefined = 0,
		Flow = 1,
		Power = 2,
		PowerCooling = 3,
		/// <summary>
		/// Implicit values continue from PowerCooling's 3, so PressureDrop is 4 and FlowBoost is
		/// 14.
		/// </summary>
		PressureDrop,
		PressureDropCooling,
		SystemTypeHeatingSupply,
		SystemTypeHeatingReturn,
		SystemTypeCoolingSupply,
		SystemTypeCoolingReturn,
		RoomTemperature,
		DesingHeatingLoad,
		ConnectionSize,
		FlowMinimum,
		FlowBoost,
	}
}
