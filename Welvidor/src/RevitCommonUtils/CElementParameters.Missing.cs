/*
 * Reads and writes Revit parameter values reached by several kinds of id. Every path ends in one
 * of two private generic workers. tryGetValue<T> reads by the parameter's storage type and then
 * converts to T. setValue<T> chooses the write from the runtime type of the value. The static
 * Element overloads resolve a ParameterId with getParameter, while the instance overloads resolve
 * through parameter(...) and pass on its CParameter or the wrapped Parameter. getValue<T> turns a
 * failed lookup or read into an InvalidOperationException.
 */
using System;
using System.Globalization;

using Autodesk.Revit.DB;

using Welvidor.RevitAPI.Parameter;

namespace Welvidor.RevitCommonUtils
{
	public partial class CElementParameters
	{
		/// <summary>
		/// Finds the parameter on the element itself (not on its type): by built-in id, shared GUID or
		/// name.
		/// </summary>
		public static bool getParameter(ref Parameter param, ParameterId paramId, Element element)
		{
			// The first kind the id reports wins. An id that is none of the three leaves param
			// null, so the method returns false.
			if (paramId.IsBuiltIn)
				param = element.get_Parameter(paramId.BuiltIn);
			else if (paramId.IsGuid)
				param = element.get_Parameter(paramId.Guid);
			else if (paramId.IsName)
				param = element.LookupParameter(paramId.Name);
			else
				param = null;
			return param != null;
		}

		public static bool tryGetValue(Element element, ParameterId paramId, ref ParameterValue paramValue)
		{
			Parameter param = null;
			object value = null;
			// T is object here, so none of the conversions in tryGetValue<T> apply. Any of the
			// four storage types succeeds, a null string included.
			if (!getParameter(ref param, paramId, element) || !tryGetValue(param, ref value))
				return false;
			paramValue = new ParameterValue(value);
			return true;
		}

		public static bool setValue(Element element, ParameterId paramId, ParameterValue paramValue)
		{
			Parameter param = null;
			// paramValue.Value is passed as object, so setValue<T> picks its case from the runtime
			// type of the stored value, not from the declared type.
			return getParameter(ref param, paramId, element) && setValue(CParameter.createParameter(param), paramValue.Value);
		}

		/// <summary>
		/// Reads the value as T: doubles in internal units, integers (also as bool or as double), text,
		/// element ids; T string gives the value string of a parameter that does not hold text. False
		/// when the parameter is missing or its value is not of that kind.
		/// </summary>
		private static bool tryGetValue<T>(Parameter param, ref T value)
		{
			object result;
			if (param == null)
				return false;
			switch (param.StorageType)
			{
				case StorageType.Double:
					result = param.AsDouble();
					break;
				case StorageType.Integer:
					result = param.AsInteger();
					break;
				case StorageType.String:
					result = param.AsString();
					break;
				case StorageType.ElementId:
					result = param.AsElementId();
					break;
				default:
					return false;
			}
			// These conversions run after the raw read. For example, Integer storage holding 1
			// gives true as bool and 1.0 as double. Double storage holding 2.6 gives 3 as int,
			// because Convert.ChangeType rounds.
			if (typeof(T) == typeof(string) && param.StorageType != StorageType.String)
				result = param.AsValueString();
			else if (typeof(T) == typeof(bool) && result is int)
				result = (int)result != 0;
			else if ((typeof(T) == typeof(double) || typeof(T) == typeof(int)) && (result is double || result is int))
				result = Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
			// A null result passes this check. A kind that does not convert, such as an ElementId
			// read as int, returns false and leaves value unchanged.
			if (result != null && !(result is T))
				return false;
			value = (T)result;
			return true;
		}

		/// <summary>
		/// Writes a string, int, bool (as 0 or 1), double (internal units) or ElementId. A string for a
		/// parameter that does not hold text is parsed in the parameter's display unit.
		/// </summary>
		private static bool setValue<T>(CParameter param, T value)
		{
			if (param == null || param.parameter == null)
				return false;
			// Casting to object lets the switch match on the runtime type. Any other type, or
			// null, falls to default and returns false.
			switch ((object)value)
			{
				case string text:
					// Text goes to a String parameter as it is. For any other storage it goes
					// through setValueString.
					return param.storageType == StorageType.String ? param.set(text) : param.setValueString(text);
				case int integer:
					return param.set(integer);
				case bool flag:
					return param.set(flag ? 1 : 0);
				case double number:
					return param.set(number);
				case ElementId id:
					return param.set(id);
				default:
					return false;
			}
		}

		private static bool tryGetValue(CParameter param, ref double value, ForgeTypeId unit)
		{
			// Only Double storage is read. Integer, text and id parameters return false here even
			// when they exist.
			if (param == null || param.parameter == null || param.storageType != StorageType.Double)
				return false;
			value = param.asDouble(unit);
			return true;
		}

		private static T getValue<T>(CParameter param, string paramName)
		{
			T value = default(T);
			// The missing-parameter case names the parameter. A read that fails its storage or
			// type check throws with a separate, generic message.
			if (param == null || param.parameter == null)
				throw new InvalidOperationException(string.Concat("Parameter not found: ", paramName));
			if (!tryGetValue(param.parameter, ref value))
				throw new InvalidOperationException("Invalid storage type");
			return value;
		}

		public bool tryGetValue(Guid paramGuid, ref double value, ForgeTypeId unit)
		{
			return tryGetValue(parameter(paramGuid), ref value, unit);
		}

		public bool tryGetValue(string paramName, ref double value, ForgeTypeId unit)
		{
			return tryGetValue(parameter(paramName), ref value, unit);
		}

		public bool tryGetValue(BuiltInParameter paramId, ref double value, ForgeTypeId unit)
		{
			return tryGetValue(parameter(paramId), ref value, unit);
		}

		public bool tryGetValue(CSharedParamId paramId, ref double value, ForgeTypeId unit)
		{
			return tryGetValue(parameter(paramId), ref value, unit);
		}

		public bool tryGetValue(CParamId paramId, ref double value, ForgeTypeId unit)
		{
			return tryGetValue(parameter(paramId), ref value, unit);
		}

		public bool tryGetValue<T>(Guid paramGuid, ref T value)
		{
			// The null-conditional turns a missing parameter into a null Parameter, which
			// tryGetValue<T> reports as false instead of throwing.
			return tryGetValue(parameter(paramGuid)?.parameter, ref value);
		}

		public bool tryGetValue<T>(string paramName, ref T value)
		{
			return tryGetValue(parameter(paramName)?.parameter, ref value);
		}

		public bool tryGetValue<T>(BuiltInParameter paramId, ref T value)
		{
			return tryGetValue(parameter(paramId)?.parameter, ref value);
		}

		public bool tryGetValue<T>(CSharedParamId paramId, ref T value)
		{
			return tryGetValue(parameter(paramId)?.parameter, ref value);
		}

		public bool tryGetValue<T>(CParamId paramId, ref T value)
		{
			return tryGetValue(parameter(paramId)?.parameter, ref value);
		}

		public bool setValue<T>(Guid paramGuid, T value)
		{
			return setValue(parameter(paramGuid), value);
		}

		public bool setValue<T>(string paramName, T value)
		{
			return setValue(parameter(paramName), value);
		}

		public bool setValue<T>(BuiltInParameter paramId, T value)
		{
			return setValue(parameter(paramId), value);
		}

		public bool setValue<T>(CSharedParamId paramId, T value)
		{
			return setValue(parameter(paramId), value);
		}

		public bool setValue<T>(CParamId paramId, T value)
		{
			return setValue(parameter(paramId), value);
		}

		private T getValue<T>(Guid paramGuid)
		{
			return getValue<T>(parameter(paramGuid), paramGuid.ToString());
		}

		private T getValue<T>(string paramName)
		{
			return getValue<T>(parameter(paramName), paramName);
		}

		private T getValue<T>(BuiltInParameter paramId)
		{
			// Enum.GetName returns null for a value the enum does not define, so the message then
			// carries only the prefix.
			return getValue<T>(parameter(paramId), "BuiltInParameter." + Enum.GetName(typeof(BuiltInParameter), paramId));
		}

		private T getValue<T>(CSharedParamId paramId)
		{
			return getValue<T>(parameter(paramId), "CSharedParamId." + Enum.GetName(typeof(CSharedParamId), paramId));
		}

		private T getValue<T>(CParamId paramId)
		{
			return getValue<T>(parameter(paramId), "CParamId." + Enum.GetName(typeof(CParamId), paramId));
		}
	}
}
