using System;
using System.Globalization;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;

namespace Welvidor.RevitCommonUtils
{
    public partial class CParameter
    {
        /// <summary>
        /// Storage type of the parameter; None when the parameter does not exist.
        /// </summary>
        public override StorageType storageType
        {
            get
            {
                if (m_parameter != null)
                    return m_parameter.StorageType;

                return StorageType.None;
            }
        }

        /// <summary>
        /// Returns true when a parameter of StorageType.Double holds a value with a unit.
        /// </summary>
        public static bool hasConvertableUnit(Parameter parameter)
        {
            return parameter != null && parameter.StorageType == StorageType.Double;
        }

        /// <summary>
        /// Checks that the parameter exists and may be written, and records the result in the update
        /// monitor. False when it may not be written.
        /// </summary>
        private bool canUpdate()
        {
            if (m_parameter == null)
                return false;

            ParameterUpdateStatus status = checkUpdateStatus();
            CParameterUpdateMonitor.instance().checkAndAddItem(new CParameterMonitorItem(m_parameter, status, name));
            return status == ParameterUpdateStatus.Success;
        }

        public override string asString()
        {
            if (m_parameter != null)
                return m_parameter.AsString();

            return string.Empty;
        }

        /// <summary>
        /// Doubles are given in the unit, with invariant culture; other values as they are stored.
        /// </summary>
        public override string asString(ForgeTypeId unit)
        {
            switch (storageType)
            {
                case StorageType.Double:
                    return StaticUtils.DoubleToString(asDouble(unit));
                case StorageType.Integer:
                    return asInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.String:
                    return asString();
                default:
                    return asValueString();
            }
        }

        public override bool set(string value)
        {
            return canUpdate() && m_parameter.Set(value);
        }

        public override bool set(int value)
        {
            return canUpdate() && m_parameter.Set(value);
        }

        public override bool set(double value)
        {
            return canUpdate() && m_parameter.Set(value);
        }

        public override bool set(double value, ForgeTypeId unit)
        {
            return set(UnitUtils.ConvertToInternalUnits(value, unit));
        }

        public bool set(ElementId value)
        {
            return canUpdate() && m_parameter.Set(value);
        }

        /// <summary>
        /// Parses the string by the storage type: a double in the unit (internal units when the unit is
        /// null), an integer, an element id number or the text itself. False when it does not parse.
        /// </summary>
        public override bool setValueString(string value, ForgeTypeId unit)
        {
            double d = 0.0;
            int i;
            long id;
            switch (storageType)
            {
                case StorageType.Double:
                    if (!StaticUtils.StringToDouble(value, ref d))
                        return false;
                    return unit != null ? set(d, unit) : set(d);
                case StorageType.Integer:
                    return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && set(i);
                case StorageType.ElementId:
                    return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && set(ElemId.Create(id));
                case StorageType.String:
                    return set(value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Copies the value of a parameter of the same storage type. False when either parameter is
        /// missing or their storage types differ.
        /// </summary>
        public bool copyValueFrom(CParameter source)
        {
            if (source == null || source.parameter == null || source.storageType != storageType)
                return false;

            switch (storageType)
            {
                case StorageType.Double:
                    return set(source.asDouble());
                case StorageType.Integer:
                    return set(source.asInteger());
                case StorageType.String:
                    return set(source.asString());
                case StorageType.ElementId:
                    return set(source.asElementId());
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sets the empty value of the storage type: 0, an empty string or the invalid element id.
        /// </summary>
        public bool resetValue()
        {
            switch (storageType)
            {
                case StorageType.Double:
                    return set(0.0);
                case StorageType.Integer:
                    return set(0);
                case StorageType.String:
                    return set(string.Empty);
                case StorageType.ElementId:
                    return set(ElementId.InvalidElementId);
                default:
                    return false;
            }
        }
    }

    public partial class CSharedParameter
    {
        public CSharedParameter(Parameter parameter)
            : base(parameter)
        {
        }
    }
}
