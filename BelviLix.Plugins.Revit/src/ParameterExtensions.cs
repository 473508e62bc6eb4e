using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace BelviLix.Plugins.Revit;

/// <summary>
/// Extension methods that read and write element parameters through CElementParameters. Getters
/// report success through status and return 0 or an empty string when it is false. Setters return
/// whether the value was written. Each call builds a new CElementParameters.
/// </summary>
public static class ParameterExtensions
{
    /// <summary>
    /// The constants below are names passed to AddPluginParameter and parameter lookups. They must
    /// match the strings the family and parameter type mappings expect.
    /// </summary>
    public const string ParamMcDiameter = "MC_D";
    public const string ParamPartTypeId = "magiPartTypeId";
    public const string GroupMechanicalAirflow = "PG_MECHANICAL_AIRFLOW";
    public const string GroupElectrical = "PG_ELECTRICAL";
    public const string GroupText = "PG_TEXT";
    public const string GroupGeneral = "PG_GENERAL";
    public const string GroupInvalid = "INVALID";
    public const string TypeText = "Text";
    public const string TypeHvacPressure = "HVACPressure";
    public const string TypeHvacAirflow = "HVACAirflow";

    /// <summary>
    /// Set double value if present / supported.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <returns>true if value exists and set</returns>
    public static bool SetNamedParameter(this Element element, string name, double value, ForgeTypeId unit)
    {
        // The unit describes the value being passed, and it is converted to internal units before
        // storing.
        return SetParameterValue(element, name, value, unit);
    }

    /// <summary>
    /// Set parameter's value string.
    /// </summary>
    /// <param name="parameter"></param>
    /// <param name="value">String to be parsed</param>
    /// <param name="familyDocument">Document to write</param>
    public static void SetFamilyParameterValue(this FamilyParameter parameter, string value, Document familyDocument,
        ForgeTypeId unitTypeId = null)
    {
        // Storage types other than Double, Integer and String (for example ElementId) fall through
        // and nothing is written.
        switch (parameter.StorageType)
        {
            case StorageType.Double:
                // NumberStyles.Float is used because when Double number is passed it contains decimal separator (1.5),
                // But the AllowDecimalPoint doesn't allow E - exponent (10e-4) - from Units UI.
                double.TryParse(value, System.Globalization.NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var doubleValue);
                // The parsed number is taken to be in unitTypeId and converted to internal units
                // before writing. For example, "1.5" with UnitTypeId.Meters becomes the internal
                // length value for 1.5 m. Without a unit the number is written as internal units
                // unchanged.
                if (unitTypeId != null)
                {
                    doubleValue = doubleValue.ToRevitUnits(unitTypeId);
                }

                // The write goes to the current family type, so the family document must already
                // be in a transaction.
                familyDocument.FamilyManager.Set(parameter, doubleValue);
                break;
            case StorageType.Integer:
                // Uses the current culture. A string that does not parse leaves the parameter
                // untouched, unlike the Double case.
                if (int.TryParse(value, out var intValue))
                    familyDocument.FamilyManager.Set(parameter, intValue);
                break;
            // A literal backslash-n sequence in the text becomes a real line break, so "a\\nb" is
            // stored as two lines.
            case StorageType.String:
                //Convert New Line String.
                value = value.Replace("\\n", Environment.NewLine);
                // do not translate from Text
                familyDocument.FamilyManager.Set(parameter, value);
                break;
        }
    }

    /// <summary>
    /// Revit 2021 map.
    /// </summary>
    /// <param name="unitType">Type string.</param>
    /// <param name="extDefDataType">ForgeTypeId of Revit value type, i.e. SpecTypeId.Area.</param>
    /// <returns>UnitTypeId object or null.</returns>
    public static ForgeTypeId GetParameterUnitType(this string unitType, ForgeTypeId extDefDataType)
    {
        // Null is treated as empty, so it falls to the default branch instead of throwing in the
        // switch.
        unitType ??= string.Empty;
        // Unit names are matched exactly and are case-sensitive. "Pa" and "pa" differ, and "kPa"
        // must keep its capital P. A name that matches takes precedence over extDefDataType.
        switch (unitType)
        {
            case "kg":
            {
                return UnitTypeId.Kilograms;
            }

            case "kPa":
            {
                return UnitTypeId.Kilopascals;
            }

            case "l":
            {
                return UnitTypeId.Liters;
            }

            case "l/s":
            {
                return UnitTypeId.LitersPerSecond;
            }

            case "m3/s":
            {
                return UnitTypeId.CubicMetersPerSecond;
            }

            case "m2":
            {
                return UnitTypeId.SquareMeters;
            }

            case "m3":
            {
                return UnitTypeId.CubicMeters;
            }

            case "Pa":
            {
                return UnitTypeId.Pascals;
            }

            // When the name is not in the list, a unit is derived from the spec type. For example,
            // an unknown name with SpecTypeId.AirFlow gives LitersPerSecond. Both HVAC and piping
            // pressure map to Pascals, and volume maps to Liters, not CubicMeters.
            default:
            {
                //Other means based on Revit ProjectParameters DataType.
                if (extDefDataType == null)
                {
                    return null;
                }

                if (extDefDataType == SpecTypeId.Area)
                {
                    return UnitTypeId.SquareMeters;
                }
                else if (extDefDataType == SpecTypeId.Length)
                {
                    return UnitTypeId.Meters;
                }
                else if (extDefDataType == SpecTypeId.AirFlow)
                {
                    return UnitTypeId.LitersPerSecond;
                }
                else if (extDefDataType == SpecTypeId.HvacPressure)
                {
                    return UnitTypeId.Pascals;
                }
                else if (extDefDataType == SpecTypeId.PipingPressure)
                {
                    return UnitTypeId.Pascals;
                }
                else if (extDefDataType == SpecTypeId.Volume)
                {
                    return UnitTypeId.Liters;
                }
                else if (extDefDataType == SpecTypeId.Mass)
                {
                    return UnitTypeId.Kilograms;
                }

                // Spec types not listed above give null, the same as a null spec type, so callers
                // must handle a null unit.
                return null;
            }
        }
    }

    /// <summary>
    /// Set parameter value if present and supported.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name"></param>
    /// <returns>true if value exists</returns>
    public static bool SetNamedParameter(this Element element, string name, int value, ForgeTypeId unit)
    {
        // The int is stored as a double with unit conversion, unlike the overload without a unit.
        return SetParameterValue(element, name, value, unit);
    }

    /// <summary>
    /// Set parameter value if present and supported.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name"></param>
    /// <returns>true if value exists</returns>
    public static bool SetNamedParameter(this Element element, string name, int value)
    {
        // Without a unit the int is written as an integer.
        return SetParameterValue(element, name, value);
    }

    /// <summary>
    /// Set parameter value if present and supported.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name"></param>
    /// <returns>true if value exists</returns>
    public static bool SetNamedParameter(this Element element, string name, string value)
    {
        return SetParameterValue(element, name, value);
    }

    /// <summary>
    /// Set Flow of the element. If no unit given, then default LitersPerSecond is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>True if C_FLOW exists</returns>
    public static bool SetAirFlow(this Element element, double value, ForgeTypeId unit = null)
    {
        // A null unit defaults to LitersPerSecond, so a caller with a value in another unit must
        // pass that unit explicitly.
        unit = unit == null ? UnitTypeId.LitersPerSecond : unit;
        // Mechanical equipment always gets the shared flow parameter, and the built-in duct flow
        // is never tried for it, even when the shared one is missing.
        if (element.CategoryIdValue().Equals((long)BuiltInCategory.OST_MechanicalEquipment))
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.DuctFlow, value, unit);

        // Other elements prefer the shared flow parameter when it exists and fall back to the
        // built-in duct flow parameter. The order matters: swapping it would write the built-in
        // value on elements that carry both.
        var ep = new CElementParameters(element);
        if (ep.paramExists(CSharedParamId.DuctFlow))
            return SetParameterValue<CSharedParamId>(element, CSharedParamId.DuctFlow, value, unit);
        return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_DUCT_FLOW_PARAM, value, unit);
    }

    /// <summary>
    /// Set PipingCoolingFlow. If no unit given, then default LitersPerSecond is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>True if C_COOLING_FLOW exists</returns>
    public static bool SetPipingCoolingFlow(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.PipingCoolingFlow, value,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Set PipingHeatingFlow. If no unit given, then default LitersPerSecond is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>True if C_HEATING_FLOW exists</returns>
    public static bool SetPipingHeatingFlow(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.PipingHeatingFlow, value,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Set C_COOLING_POWER. If no unit given, then default Watts are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool SetPipingCoolingPower(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.PipingCoolingPower, value,
            unit == null ? UnitTypeId.Watts : unit);
    }

    /// <summary>
    /// Set C_HEATING_POWER. If no unit given, then default Watts are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool SetPipingHeatingPower(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.PipingHeatingPower, value,
            unit == null ? UnitTypeId.Watts : unit);
    }

    /// <summary>
    /// Set Offset if supported and exists. If no unit given, then default Milimeters are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool SetOffset(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_OFFSET_PARAM, value,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Set value of the element's Duct Fitting Method.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool SetDuctFittingLossMethod(this Element element, string value)
    {
        return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_DUCT_FITTING_ESTIMATE_VIA_COEFFICIENT, value);
    }

    /// <summary>
    /// Set Model URL.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>true if set</returns>
    public static bool SetModelUrl(this Element element, string value)
    {
        return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_URL, value);
    }

    /// <summary>
    /// Set Model Model.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>true if set</returns>
    public static bool SetModelModel(this Element element, string value)
    {
        return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_MODEL, value);
    }

    /// <summary>
    /// Set Model Description.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>true if set</returns>
    public static bool SetModelDescription(this Element element, string value)
    {
        return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_DESCRIPTION, value);
    }

    /// <summary>
    /// Set Model Manufacturer.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>true if set</returns>
    public static bool SetModelManufacturer(this Element element, string value)
    {
        return SetParameterValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_MANUFACTURER, value);
    }

    /// <summary>
    /// Set FIInCCHflow parameter of the element. If no unit given, then default LitersPerSecond is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>True if FIInCCHflow exists</returns>
    public static bool SetPrimaryFlow(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_FIInCCHflow, value,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Set FIInCCWflow parameter of the element. If no unit given, then default LitersPerSecond is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>True if FIInCCWflow exists</returns>
    public static bool SetSecondaryFlow(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_FIInCCWflow, value,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Set DPV103_p parameter of the element. If no unit given, then default Pascals are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>True if DPV103_p exists</returns>
    public static bool SetPrimaryPressureDrop(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV103_p, value,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// Set DPV103 parameter of the element. If no unit given, then default Pascals are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns>True if DPV103 exists</returns>
    public static bool SetSecondaryPressureDrop(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV103, value, unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// Set MC_KV_REQUIRED parameter. Setting the total pressure drop Parameter to cover control valve pressure drop.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool SetControlValveKv(this Element element, double value)
    {
        // No unit is passed, so the value is written without unit conversion.
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_KV_REQUIRED, value);
    }

    public static bool SetControlValvePressureDrop(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV103_TCV, value,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// The success result is not returned, so callers cannot detect a missing parameter.
    /// </summary>
    public static void SetAdjustableValveKvForMinPressureDrop(this Element element, double value)
    {
        SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_KV_MIN, value);
    }

    /// <summary>
    /// The success result is not returned, so callers cannot detect a missing parameter.
    /// </summary>
    public static void SetAdjustableValveKvForMaxPressureDrop(this Element element, double value)
    {
        SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_KV_MAX, value);
    }

    public static bool SetAdjustableValveMinPressureDrop(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV103_MIN, value,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    public static bool SetAdjustableValveMaxPressureDrop(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV103_MAX, value,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    public static bool SetValveConfiguration(this Element element, int value)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_VALVE_CONF, value);
    }

    public static bool SetControlValveLocation(this Element element, int value)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_VALVE_LOCATION, value);
    }

    public static bool SetMcInstanceRadius(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.RohaRadius, value,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    public static bool SetMcInstanceWidth(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.BF_Profile_DimW, value,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    public static bool SetMcInstanceHeight(this Element element, double value, ForgeTypeId unit = null)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.BF_Profile_DimH, value,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    public static bool SetMcInstanceObjectVariable1(this Element element, string value)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_REAL_ID, value);
    }

    public static bool SetMcInstanceObjectVariable2(this Element element, string value)
    {
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_REAL_ID2, value);
    }

    public static bool SetMcInstanceProvisionLocked(this Element element, bool value)
    {
        // A bool is stored as 1 or 0 through the integer overload.
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_PROVISION_LOCKED, value ? 1 : 0);
    }

    public static bool SetAdjustmentLock(this Element element, bool value)
    {
        // A bool is stored as 1 or 0 through the integer overload.
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_ADJUSTMENT_LOCK, value ? 1 : 0);
    }

    /// <summary>
    /// Result of hvac calculation, with mcdp unit - stored in pascals.
    /// </summary>
    public static bool SetMcVentilationPressureDop(this Element element, double value)
    {
        // No unit is passed, so the caller must supply the value already in the stored unit the
        // summary names.
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV100, value);
    }

    /// <summary>
    /// Result of hvac calculation, with mcqp unit - stored in m3/s.
    /// </summary>
    public static bool SetMcActualFlow(this Element element, double value)
    {
        // No unit is passed, so the caller must supply the value already in the stored unit the
        // summary names.
        return SetParameterValue<CSharedParamId>(element, CSharedParamId.MC_Q_ACTUAL, value);
    }

    public static ExternalDefinition GetParameterDefinition(this DefinitionFile defFile, string definitionGuid,
        string groupName = "")
    {
        try
        {
            // Returns null when there is no file or it has no groups, instead of reaching First()
            // on an empty collection.
            if (defFile == null || defFile.Groups == null || defFile.Groups.IsEmpty)
                return null;

            ExternalDefinition definition = null;
            // An empty group name means the first group. A name that is not found is expected to
            // give a null group.
            var group = !string.IsNullOrEmpty(groupName)
                ? defFile.Groups.get_Item(groupName)
                : defFile.Groups.First();
            // With a null group the foreach throws, and the catch below turns that into a null
            // result.
            foreach (var item in group?.Definitions)
            {
                var extDefinition = item as ExternalDefinition;
                // GUIDs are compared as strings in the default "D" format, so definitionGuid must
                // be lowercase with hyphens to match.
                var guid = extDefinition?.GUID.ToString();
                // The loop does not break, so if several definitions share the GUID, the last one
                // wins.
                if (extDefinition != null && guid == definitionGuid)
                    definition = extDefinition;
            }

            return definition;
        }
        catch
        {
            return null;
        }
    }

    public static Guid GetMcRevSharedParamGuid(Autodesk.Revit.ApplicationServices.Application revitApp,
        CSharedParamId id)
    {
        // Any failure in the lookup gives Guid.Empty, so callers should test for Guid.Empty
        // instead of catching an exception.
        try
        {
            var df = CParamDefs.instance(revitApp).definition(id);
            return df.guid;
        }
        catch
        {
            return Guid.Empty;
        }
    }

    /// <summary>
    /// Get Unit type for parameter value / value string.
    /// </summary>
    /// <param name="parameter"></param>
    /// <returns>ForgeTypeId unit type</returns>
    public static ForgeTypeId GetFamilyParameterUnitType(this FamilyParameter parameter) => parameter.GetUnitTypeId();

    /// <summary>
    /// Get parameter's value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name">Parameter name</param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static double GetNamedParameter(this Element element, string name, out bool status, ForgeTypeId unit)
    {
        // The value comes back converted into the given unit. It is 0 when status is false.
        return GetParameterValue(element, name, out status, unit);
    }

    /// <summary>
    /// Get parameter's value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name">Parameter name</param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static int GetNamedParameter(this Element element, string name, out bool status)
    {
        // Reads an integer by name with no unit conversion. It is 0 when status is false.
        return GetParameterValue(element, name, out status);
    }

    /// <summary>
    /// Get parameter's string value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name">Parameter name</param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static string GetNamedStringParameter(this Element element, string name, out bool status)
    {
        // Returns an empty string when status is false.
        return GetParameterStringValue(element, name, out status);
    }

    /// <summary>
    /// Get Flow from element. If no unit given, then default LitersPerSecond is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_FLOW exists</param>
    /// <returns>The flow value for the given element</returns>
    public static double GetAirFlow(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // Mechanical equipment and duct accessories are read only from the shared flow parameter.
        // All other elements are read only from the built-in duct flow, with no shared-parameter
        // fallback, unlike SetAirFlow.
        if (element.CategoryIdValue() is ((long)BuiltInCategory.OST_MechanicalEquipment) or
            ((long)BuiltInCategory.OST_DuctAccessory))
            return element.GetMcAirFlow(out status, unit);
        // Only categories that carry the built-in duct flow parameter give status true here.
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_DUCT_FLOW_PARAM, out status,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Get C_FLOW from element. If no unit given, then default LitersPerSecond is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_FLOW exists</param>
    /// <returns>The C_FLOW value for the given element</returns>
    public static double GetMcAirFlow(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // This is the shared-parameter read that GetAirFlow uses for equipment and accessories.
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.DuctFlow, out status,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Get MEP element's offset value. If no unit given, then default Milimeters are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if supported and exists</param>
    /// <param name="unit">To use instead of default (milimeters)</param>
    /// <returns>Offset value</returns>
    public static double GetOffset(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_OFFSET_PARAM, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get element geometric property (i.e. OST_HydronicZones) element's elevation if exists. If no unit given, then default Milimeters are used. 
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if supported and exists</param>
    /// <param name="unit">To use instead of default (milimeters)</param>
    /// <returns>Elevation value</returns>
    public static double GetElevation(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_GEOM_ELEVATION, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get C_COOLING_POWER from element. If no unit given, then default Watts are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_COOLING_POWER exists</param>
    /// <returns>The C_COOLING_POWER value for the given element</returns>
    public static double GetMcCoolingPower(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.PipingCoolingPower, out status,
            unit == null ? UnitTypeId.Watts : unit);
    }

    /// <summary>
    /// Get C_HEATING_POWER from element. If no unit given, then default Watts are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_HEATING_POWER exists</param>
    /// <returns>The C_HEATING_POWER value for the given element</returns>
    public static double GetMcHeatingPower(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.PipingHeatingPower, out status,
            unit == null ? UnitTypeId.Watts : unit);
    }

    /// <summary>
    /// Get C_KT from element. If no unit given, then default Pascals are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_KT exists</param>
    /// <returns>C_KT value for the given element</returns>
    public static double GetMcDuctingTotalPressureDrop(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.DuctingTotalPressureDrop, out status,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// Get value for Revit MEP element MEP_TOTAL_PRESSURE_LOSS value. If no unit given then Pascals are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if MEP_TOTAL_PRESSURE_LOSS exists</param>
    /// <returns>MEP_TOTAL_PRESSURE_LOSS value for the given element</returns>
    public static double GetPipingTotalPressure(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_PIPE_TOTAL_PRESSURE_LOSS, out status,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// Get C_KT from element. If no unit given, then default Pascals are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_KT exists</param>
    /// <returns>C_KT value for the given element</returns>
    public static double GetMcPipingTotalPressure(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.PipingTotalPressure, out status,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// Get C_KT from element. If no unit given, then default Pascals are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_KT exists</param>
    /// <returns>C_KT value for the given element</returns>
    public static double GetMcWaterTotalPressure(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.WaterTotalPressure, out status,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// Get Width of McInstance component. If no unit given, then default Milimeters are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_W value is found</param>
    /// <returns>C_W value</returns>
    public static double GetMcWidth(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.ImpCCWidth, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Height of McInstance component. If no unit given, then default Milimeters are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_H value is found</param>
    /// <returns>C_H value</returns>
    public static double GetMcHeight(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.ImpCCHeight, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Length of McInstance component. If no unit given, then default Milimeters are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_L value is found</param>
    /// <returns>C_L value</returns>
    public static double GetMcLength(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // These dimension getters read the ImpCC parameters, while SetMcInstanceWidth and
        // SetMcInstanceHeight write the BF_Profile parameters.
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.ImpCClength, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Flow of the piping element. If no unit given, then default LitersPerSecond is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if flow value is found</param>
    /// <returns>Flow value</returns>
    public static double GetPipingFlow(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_PIPE_FLOW_PARAM, out status,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Get Diameter of the instance's connector. If no unit given, then default Milimeters are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if C_DIA value is found</param>
    /// <returns>C_DIA value</returns>
    public static double GetConnectionDiameter(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get the width of the instance's connector, width parameter (W1).
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value found</param>
    /// <returns></returns>
    public static double GetConnectionWith(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_CURVE_WIDTH_PARAM, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get the height of the instance's connector, height parameter (H1). If no unit given, then default Milimeters  are used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value found</param>
    /// <returns></returns>
    public static double GetConnectionHeight(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get C_FL - primary flow value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if primary flow value is found.</param>
    /// <param name="unit">Flow unit use LitersPerSecond if null</param>
    /// <returns></returns>
    public static double GetMcPipingFlow(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // This reads the PipingHeatingFlow shared parameter. The flow returned is the heating
        // flow.
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.PipingHeatingFlow, out status,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Get FIInCCHflow - primary flow value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if primary flow value is found.</param>
    /// <param name="unit">Flow unit use LitersPerSecond if null</param>
    /// <returns></returns>
    public static double GetPrimaryFlow(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.MC_FIInCCHflow, out status,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Get FIInCCWflow - secondary flow value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if secondary flow value is found.</param>
    /// <param name="unit">Flow unit use LitersPerSecond if null</param>
    /// <returns></returns>
    public static double GetSecondaryFlow(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.MC_FIInCCWflow, out status,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Get primary driving pressure value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if primary flow value is found.</param>
    /// <param name="unit">Flow unit use Pascals if null</param>
    /// <returns></returns>
    public static double GetPrimaryDrivingPressure(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV103_p, out status,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// Get DPV103 - secondary flow pressure drop value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if secondary flow value is found.</param>
    /// <param name="unit">Flow unit use Pascals if null</param>
    /// <returns></returns>
    public static double GetSecondaryPressureDrop(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV103, out status,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    /// <summary>
    /// Get TEMP_DIFF - Given temperature difference (N) value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if primary flow value is found.</param>
    /// <param name="unit">Temperature difference unit use Celsius interval if null</param>
    /// <returns></returns>
    public static double GetGivenTemperatureDifference(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // A difference converts as an interval (no offset), so an unset difference reads 0.
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.MC_TEMP_DIFF, out status,
            unit == null ? UnitTypeId.CelsiusInterval : unit);
    }

    /// <summary>
    /// Get DPV103_TCV - Control valve pressure drop value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if control valve is found.</param>
    /// <param name="unit">Pressure Drop unit use Pascals if null</param>
    /// <returns></returns>
    public static double GetControlValvePressureDrop(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.MC_DPV103_TCV, out status,
            unit == null ? UnitTypeId.Pascals : unit);
    }

    public static double GetControlValveKv(this Element element, out bool status)
    {
        // No unit is passed, so the value is read without conversion.
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.MC_KV_REQUIRED, out status);
    }

    public static int GetValveConfiguration(this Element element, out bool status)
    {
        // Read as an integer, the same as the int written by SetValveConfiguration.
        return GetParameterIntValue<CSharedParamId>(element, CSharedParamId.MC_VALVE_CONF, out status);
    }

    public static int GetControlValveLocation(this Element element, out bool status)
    {
        return GetParameterIntValue<CSharedParamId>(element, CSharedParamId.MC_VALVE_LOCATION, out status);
    }

    /// <summary>
    /// Get C_Q_FLOW which may not be set always for deciding the sizing flow for TPR.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if primary flow value is found.</param>
    /// <param name="unit">Flow unit use LitersPerSecond if null</param>
    /// <returns></returns>
    public static double GetWaterSizingFlow(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.WaterSizingFlow, out status,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Get C_FLOW - Sprinkler flow value.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if if flow value is found.</param>
    /// <param name="unit">Flow unit use LitersPerSecond if null</param>
    /// <returns></returns>
    public static double GetMcSprinklerFlow(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.SprinklerFlow, out status,
            unit == null ? UnitTypeId.LitersPerSecond : unit);
    }

    /// <summary>
    /// Get Model Manufacturer or empty.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static string GetModelManufacturer(this Element element, out bool status)
    {
        return GetParameterStringValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_MANUFACTURER, out status);
    }

    /// <summary>
    /// Get Model URL or empty.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static string GetModelUrl(this Element element, out bool status)
    {
        return GetParameterStringValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_URL, out status);
    }

    /// <summary>
    /// Get Model Description or empty.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static string GetModelDescription(this Element element, out bool status)
    {
        return GetParameterStringValue<BuiltInParameter>(element, BuiltInParameter.ALL_MODEL_DESCRIPTION, out status);
    }

    /// <summary>
    /// Get Duct System Type string.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static string GetDuctSystemType(this Element element, out bool status)
    {
        // Returns the display string, not the system type id. A missing parameter gives null with
        // status false; other getters give an empty string.
        var param = element.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
        status = param is not null;
        return param?.AsValueString();
    }

    /// <summary>
    /// Get SoundLevelByOctaveBand.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static string GetSoundLevelByOctaveBand(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.SoundLevelByOctaveBand, out status);
    }

    /// <summary>
    /// Get MC_CABLES.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">true if value found</param>
    /// <returns></returns>
    public static string GetMcCables(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_CABLES, out status);
    }

    /// <summary>
    /// Get Double value from parameter set.
    /// </summary>
    /// <param name="parameterSet"></param>
    /// <param name="name">Parameter name to get.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <returns>False if value by this name isn't found or has different storage type.</returns>
    public static bool GetValue(this ParameterSet parameterSet, string name, out double value)
    {
        // Value is 0 whenever false is returned.
        value = 0;
        foreach (Parameter parameter in parameterSet)
        {
            // Only Double parameters count. A parameter with the same name but another storage
            // type is skipped, and the search goes on. The name match is exact and case-sensitive.
            if (parameter.StorageType != StorageType.Double || !parameter.Definition.Name.Equals(name))
                continue;
            value = parameter.AsDouble();
            // The first match in set order wins, so when names repeat the result depends on
            // iteration order.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Get object Length from MIICHAC shared parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMcInstanceLength(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.ImpLength, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get object Width from MIICHAC shared parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMcInstanceWidth(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // Reads the same parameter that SetMcInstanceWidth writes, so the two are symmetric.
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.BF_Profile_DimW, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get object Height from MIICHAC shared parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMcInstanceHeight(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // Reads the same parameter that SetMcInstanceHeight writes, so the two are symmetric.
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.BF_Profile_DimH, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get object diameter from MIICHAC shared parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMcInstanceDiameter(this Element element, out bool status, ForgeTypeId unit = null)
    {
        return GetParameterValue<CSharedParamId>(element, CSharedParamId.ImpDiameter, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Diameter of MEP element shared parameter or Revit built-in parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMepDiameter(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // Categories not listed below return 0 with status false, without reading any parameter.
        status = false;
        // Flex and rigid curves of the same kind share one built-in diameter parameter. Ducts use
        // the curve diameter, pipes use the pipe diameter, and conduits have their own parameter.
        var parameter = element.CategoryIdValue() switch
        {
            ((long)BuiltInCategory.OST_Conduit) => BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM,
            ((long)BuiltInCategory.OST_FlexPipeCurves) or ((long)BuiltInCategory.OST_PipeCurves) =>
                BuiltInParameter.RBS_PIPE_DIAMETER_PARAM,
            ((long)BuiltInCategory.OST_FlexDuctCurves) or ((long)BuiltInCategory.OST_DuctCurves) =>
                BuiltInParameter.RBS_CURVE_DIAMETER_PARAM,
            _ => BuiltInParameter.INVALID
        };

        // Returns before any parameter read, so status stays false.
        if (parameter == BuiltInParameter.INVALID)
            return 0;

        return GetParameterValue<BuiltInParameter>(element, parameter, out status, unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Diameter (Inner) of MEP element shared parameter or Revit built-in parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMepInnerDiameter(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // Only pipes and flex pipes report an inner diameter. Every other category gives 0 with
        // status false.
        status = false;
        var parameter = element.CategoryIdValue() switch
        {
            ((long)BuiltInCategory.OST_FlexPipeCurves) or ((long)BuiltInCategory.OST_PipeCurves) =>
                BuiltInParameter.RBS_PIPE_INNER_DIAM_PARAM,
            _ => BuiltInParameter.INVALID
        };

        // Returns before any parameter read, so status stays false.
        if (parameter == BuiltInParameter.INVALID)
            return 0;

        return GetParameterValue<BuiltInParameter>(element, parameter, out status, unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Diameter (Outer) of MEP element shared parameter / Revit built-in parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMepOuterDiameter(this Element element, out bool status, ForgeTypeId unit = null)
    {
        status = false;
        // Conduits return their single diameter as the outer diameter. Pipes use the dedicated
        // outer diameter parameter.
        var parameter = element.CategoryIdValue() switch
        {
            ((long)BuiltInCategory.OST_Conduit) => BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM,
            ((long)BuiltInCategory.OST_FlexPipeCurves) or ((long)BuiltInCategory.OST_PipeCurves) =>
                BuiltInParameter.RBS_PIPE_OUTER_DIAMETER,
            _ => BuiltInParameter.INVALID
        };

        // Returns before any parameter read, so status stays false.
        if (parameter == BuiltInParameter.INVALID)
            return 0;

        return GetParameterValue<BuiltInParameter>(element, parameter, out status, unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Width of MEP element shared parameter or Revit built-in parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMepWidth(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // Cable trays use their own width parameter, and ducts use the curve width. Other
        // categories give 0 with status false.
        status = false;
        var parameter = element.CategoryIdValue() switch
        {
            ((long)BuiltInCategory.OST_CableTray) => BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM,
            ((long)BuiltInCategory.OST_FlexDuctCurves) or ((long)BuiltInCategory.OST_DuctCurves) =>
                BuiltInParameter.RBS_CURVE_WIDTH_PARAM,
            _ => BuiltInParameter.INVALID
        };

        // Returns before any parameter read, so status stays false.
        if (parameter == BuiltInParameter.INVALID)
            return 0;

        return GetParameterValue<BuiltInParameter>(element, parameter, out status, unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Height of MEP element shared parameter or Revit built-in parameter. If no unit given, then default mm is used.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists and supported</param>
    /// <param name="unit">Flow unit use Millimeters if null</param>
    /// <returns></returns>
    public static double GetMepHeight(this Element element, out bool status, ForgeTypeId unit = null)
    {
        // Cable trays use their own height parameter, and ducts use the curve height. Other
        // categories give 0 with status false.
        status = false;
        var parameter = element.CategoryIdValue() switch
        {
            ((long)BuiltInCategory.OST_CableTray) => BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM,
            ((long)BuiltInCategory.OST_FlexDuctCurves) or ((long)BuiltInCategory.OST_DuctCurves) =>
                BuiltInParameter.RBS_CURVE_HEIGHT_PARAM,
            _ => BuiltInParameter.INVALID
        };

        // Returns before any parameter read, so status stays false.
        if (parameter == BuiltInParameter.INVALID)
            return 0;

        return GetParameterValue<BuiltInParameter>(element, parameter, out status, unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get MC Insulation Material Code. 
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value found</param>
    /// <returns></returns>
    public static string GetMcInsulationMaterialCode(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_M_Material_Code, out status);
    }

    /// <summary>
    /// Get MC Coating Material Code. 
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value found</param>
    /// <returns></returns>
    public static string GetMcCoatingMaterialCode(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_CoatingMaterialCode, out status);
    }

    /// <summary>
    /// Get MC Insulation National Material Code. 
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value found</param>
    /// <returns></returns>
    public static string GetMcInsulationNationalCode(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_InsulationNationalCode, out status);
    }

    /// <summary>
    /// Get Material Code of the object's geometry main material. If object doesn't support material, then empty string returned.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if value exists</param>
    /// <returns></returns>
    public static string GetMcMaterialCode(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_MATERIALNR, out status);
    }

    /// <summary>
    /// Get Automatic Provision from element.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status">True if AutomaticProvision value exists</param>
    /// <returns>The AutomaticProvision value for the given element</returns>
    public static string GetMcAutomaticProvision(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.AutomaticProvision, out status);
    }

    /// <summary>
    /// Get Duct insulation thickness.
    /// </summary>
    /// <param name="status">Returns true if parameter exists.</param>
    /// <param name="unit">Returned value unit.</param>
    /// <returns>Value or 0</returns>
    public static double GetDuctInsulationThickness(this InsulationLiningBase element, out bool status,
        ForgeTypeId unit = null)
    {
        // Duct and pipe insulation use different built-in thickness parameters, so the getter must
        // match the host kind or status comes back false.
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_INSULATION_THICKNESS, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get Pipe insulation thickness.
    /// </summary>
    /// <param name="status">Returns true if parameter exists.</param>
    /// <param name="unit">Returned value unit.</param>
    /// <returns>Value or 0</returns>
    public static double GetPipeInsulationThickness(this InsulationLiningBase element, out bool status,
        ForgeTypeId unit = null)
    {
        // Pipe insulation uses its own built-in thickness parameter, not the duct one above.
        return GetParameterValue<BuiltInParameter>(element, BuiltInParameter.RBS_PIPE_INSULATION_THICKNESS, out status,
            unit == null ? UnitTypeId.Millimeters : unit);
    }

    /// <summary>
    /// Get the material element id for structural element types (it possibly fails).
    /// </summary>
    public static ElementId GetStructuralMaterialElementId(this ElementType elementType, out bool status)
    {
        var ep = new CElementParameters(elementType);
        // The value starts at id 0, so a failed read still leaves a defined id.
        var value = RevitUtils.NewElementId(0);
        status = ep.tryGetValue(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, ref value);
        // Both a failed read and a non-positive id give id 0. Status can still be true while the
        // returned id is 0, so callers should check the id itself.
        return status && value.ElementIdValue() > 0 ? value : RevitUtils.NewElementId(0);
    }

    /// <summary>
    /// Get Text value for shared parameter FIRE_RATING.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    public static string GetFireRating(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_FIRE_RATING_ID, out status);
    }

    /// <summary>
    /// Get Text value for shared parameter MC_PROV_VOID_OWNER.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    public static string GetProvisionForVoidOwner(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_PROV_VOID_OWNER, out status);
    }

    /// <summary>
    /// Get Text value for shared parameter MC_CTRL_STATUS.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    public static string GetProvisionForVoidStatus(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_CTRL_STATUS, out status);
    }

    public static string GetMcInstanceObjectVariable2(this Element element, out bool status)
    {
        return GetParameterStringValue<CSharedParamId>(element, CSharedParamId.MC_REAL_ID2, out status);
    }

    /// <summary>
    /// The group and type are given as strings and resolved to ids, for example
    /// GroupMechanicalAirflow with TypeHvacAirflow. The constants at the top of the class are the
    /// names meant to be passed here. A new parameter is an instance parameter unless isInstance is
    /// false.
    /// </summary>
    public static FamilyParameter AddPluginParameter(this FamilyManager familyManager, string paramName,
        string paramGroupName, string paramType, bool isInstance = true)
    {
        return ForgeCalls.FamilyManager_AddParameter(familyManager, paramName, FBuiltInParameterGroup.GetId(paramGroupName),
            FParameterType.GetId(paramType), isInstance);
    }

    #region Private methods

    private static bool SetParameterValue(Element element, string name, double value, ForgeTypeId unit)
    {
        var ep = new CElementParameters(element);
        return ep.setValue(name, value, unit);
    }

    /// <summary>
    /// The int is widened to double so that the unit conversion applies. Without a unit the
    /// overload below writes an int instead.
    /// </summary>
    private static bool SetParameterValue(Element element, string name, int value, ForgeTypeId unit)
    {
        var ep = new CElementParameters(element);
        // The cast to double selects the unit-aware setValue overload, not the integer one.
        return ep.setValue(name, (double)value, unit);
    }

    private static bool SetParameterValue(Element element, string name, string value)
    {
        var ep = new CElementParameters(element);
        return ep.setValue(name, value);
    }

    /// <summary>
    /// No unit is given here, so the value is written as an integer with no conversion.
    /// </summary>
    private static bool SetParameterValue(Element element, string name, int value)
    {
        var ep = new CElementParameters(element);
        return ep.setValue(name, value);
    }

    /// <summary>
    /// Writes a double by parameter id. T picks how parameterId is cast, so T and the runtime type
    /// of parameterId must match or the cast throws. For a T that is neither type the &amp;&amp;
    /// short-circuits and nothing is written.
    /// </summary>
    private static bool SetParameterValue<T>(Element element, object parameterId, double value, ForgeTypeId unit)
    {
        var ep = new CElementParameters(element);
        // The shared-parameter branch returns directly, so the built-in branch below is only
        // reached for other T.
        if (typeof(T) == typeof(CSharedParamId))
            return ep.setValue((CSharedParamId)parameterId, value, unit);
        // The typeof test comes before the cast, so a T of any other type returns false instead of
        // throwing an invalid cast.
        return typeof(T) == typeof(BuiltInParameter) && ep.setValue((BuiltInParameter)parameterId, value, unit);
    }
    
    private static bool SetParameterValue<T>(Element element, object parameterId, string value)
    {
        var ep = new CElementParameters(element);
        if (typeof(T) == typeof(CSharedParamId))
            return ep.setValue((CSharedParamId)parameterId, value);
        return typeof(T) == typeof(BuiltInParameter) && ep.setValue((BuiltInParameter)parameterId, value);
    }

    private static bool SetParameterValue<T>(Element element, object parameterId, double value)
    {
        var ep = new CElementParameters(element);
        if (typeof(T) == typeof(CSharedParamId))
            return ep.setValue((CSharedParamId)parameterId, value);
        return typeof(T) == typeof(BuiltInParameter) && ep.setValue((BuiltInParameter)parameterId, value);
    }

    private static bool SetParameterValue<T>(Element element, object parameterId, int value)
    {
        var ep = new CElementParameters(element);
        if (typeof(T) == typeof(CSharedParamId))
            return ep.setValue((CSharedParamId)parameterId, value);
        return typeof(T) == typeof(BuiltInParameter) && ep.setValue((BuiltInParameter)parameterId, value);
    }

    private static bool SetParameterValue<T>(Element element, object parameterId, bool value)
    {
        var ep = new CElementParameters(element);
        if (typeof(T) == typeof(CSharedParamId))
            return ep.setValue((CSharedParamId)parameterId, value);
        return typeof(T) == typeof(BuiltInParameter) && ep.setValue((BuiltInParameter)parameterId, value);
    }

    /// <summary>
    /// Reads a double through a shared-parameter id or a built-in parameter, chosen by T. For any
    /// other T both checks fail, status stays false and 0 is returned. A failed lookup also returns
    /// 0, so callers must check status instead of testing the value.
    /// </summary>
    private static double GetParameterValue<T>(Element element, object parameterId, out bool status, ForgeTypeId unit)
    {
        status = false;
        double value = 0;
        var ep = new CElementParameters(element);
        if (typeof(T) == typeof(CSharedParamId))
            status = ep.tryGetValue((CSharedParamId)parameterId, ref value, unit);
        if (typeof(T) == typeof(BuiltInParameter))
            status = ep.tryGetValue((BuiltInParameter)parameterId, ref value, unit);
        return value;
    }

    /// <summary>
    /// Same as the overload above but with no unit, so the value is whatever tryGetValue gives
    /// without conversion.
    /// </summary>
    private static double GetParameterValue<T>(Element element, object parameterId, out bool status)
    {
        status = false;
        double value = 0;
        var ep = new CElementParameters(element);
        if (typeof(T) == typeof(CSharedParamId))
            status = ep.tryGetValue((CSharedParamId)parameterId, ref value);
        if (typeof(T) == typeof(BuiltInParameter))
            status = ep.tryGetValue((BuiltInParameter)parameterId, ref value);
        return value;
    }

    /// <summary>
    /// Starts from an empty string, so a missing parameter gives "" and never null, unless
    /// tryGetValue sets null.
    /// </summary>
    private static string GetParameterStringValue<T>(Element element, object parameterId, out bool status)
    {
        status = false;
        var value = string.Empty;
        var ep = new CElementParameters(element);
        if (typeof(T) == typeof(CSharedParamId))
            status = ep.tryGetValue((CSharedParamId)parameterId, ref value);
        if (typeof(T) == typeof(BuiltInParameter))
            status = ep.tryGetValue((BuiltInParameter)parameterId, ref value);
        return value;
    }

    /// <summary>
    /// Returns 0 with status false when the parameter is missing or T is not one of the two id
    /// types.
    /// </summary>
    private static int GetParameterIntValue<T>(Element element, object parameterId, out bool status)
    {
        status = false;
        var value = 0;
        var ep = new CElementParameters(element);
        if (typeof(T) == typeof(CSharedParamId))
            status = ep.tryGetValue((CSharedParamId)parameterId, ref value);
        if (typeof(T) == typeof(BuiltInParameter))
            status = ep.tryGetValue((BuiltInParameter)parameterId, ref value);
        return value;
    }

    /// <summary>
    /// Looks up by parameter name, so the result depends on how names resolve when several
    /// parameters share one.
    /// </summary>
    private static double GetParameterValue(Element element, string name, out bool status, ForgeTypeId unit)
    {
        double value = 0;
        var ep = new CElementParameters(element);
        status = ep.tryGetValue(name, ref value, unit);
        return value;
    }

    private static int GetParameterValue(Element element, string name, out bool status)
    {
        var value = 0;
        var ep = new CElementParameters(element);
        status = ep.tryGetValue(name, ref value);
        return value;
    }

    private static string GetParameterStringValue(Element element, string name, out bool status)
    {
        var value = string.Empty;
        var ep = new CElementParameters(element);
        status = ep.tryGetValue(name, ref value);
        return value;
    }

    #endregion Private methods
}
