/*
 * Holds a parameter value in memory as text plus a Revit StorageType tag, so it can serve as a
 * CBaseParameter without a Revit element. Each set overload records the storage type and the
 * value's string form. The typed readers parse that text back and return 0 when the tag differs or
 * parsing fails. The parameter counts as existing only once a value has been set, and
 * setValueString parses according to whichever type the last set chose.
 */
using System;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    public partial class CSimpleParameter : CBaseParameter
    {
        private String m_name;
        private StorageType m_storageType;

        private string m_value;

        /// <summary>
        /// A null name becomes empty. Storage type None and a null value together mean no value has
        /// been set yet.
        /// </summary>
        public CSimpleParameter(string name)
        {
            this.m_name = (name == null) ? string.Empty : name;
            this.m_storageType = StorageType.None;
            this.m_value = null;
        }

        public override bool paramExists
        {
            get { return this.hasValue; }
        }

        public override bool hasValue
        {
            get { bool rv = (m_value != null); GC.KeepAlive(this); return rv; }
        }

        public override string name
        {
            get { return this.m_name; }
        }

        /// <summary>
        /// Reads the stored internal-unit double and converts it to the given unit through
        /// UnitUtils. When the storage type is not Double, the 0.0 from asDouble() is converted
        /// instead.
        /// </summary>
        public override double asDouble(ForgeTypeId unit)
        {
            double rv = UnitUtils.ConvertFromInternalUnits(this.asDouble(), unit); 
            GC.KeepAlive(this);
            return rv;
        }

        public override double asDouble()
        {
            // A stored integer is not promoted: on an Integer-typed value this returns 0.0, even
            // though its text "5" would parse.
            if (this.storageType != StorageType.Double) return 0.0;

            double rv;
            double value = 0.0;
            
            // Parsing here and the ToString in set(double) both use the current culture.
            if (Double.TryParse(m_value, out value))
            {
                rv = value;
            }
            else
            {
                rv = 0.0;
            }

            GC.KeepAlive(this);
            return rv;
        }

        public override int asInteger()
        {
            if (this.storageType != StorageType.Integer) return 0;

            int value = 0;

            int rv;

            if (Int32.TryParse(m_value, out value))
            {
                rv = value;
            }
            else
            {
                rv = 0; 
            }

            GC.KeepAlive(this);
            return rv;
        }
        
        /// <summary>
        /// The unit is ignored: the stored text comes back as it is, and an unset value reads as an
        /// empty string.
        /// </summary>
        public override string asString(ForgeTypeId unit)
        {
            return (m_value != null) ? m_value : string.Empty;
        }

        public override string asString()
        {
            return this.asString(null);
        }
        /// <summary>
        /// A null argument is stored as empty text, which still counts as a value for hasValue.
        /// </summary>
        public override bool set(string value)
        {
            this.m_storageType = StorageType.String;
            m_value = (value != null) ? value : string.Empty;
            return true;
        }

        public override bool set(int value)
        {
            this.m_storageType = StorageType.Integer;
            this.m_value = value.ToString();
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Converts from the given unit to internal units before storing, so the stored text is in
        /// internal units and asDouble(unit) converts it back.
        /// </summary>
        public override bool set(double value, ForgeTypeId unit)
        {
            bool rv = this.set(UnitUtils.ConvertToInternalUnits(value, unit));
            GC.KeepAlive(this);
            return rv;
        }

        public override bool set(double value)
        {
            this.m_storageType = StorageType.Double;
            this.m_value = value.ToString();
            GC.KeepAlive(this);
            return true;
        }

        public override bool setValueString(string value)
        {
            return this.setValueString(value, null);
        }

        public override StorageType storageType
        {
            get { return this.m_storageType; }
        }

        /// <summary>
        /// Parses the text for the storage type the last set gave (a double in the unit, or in internal
        /// units when the unit is null; an integer); with no value yet, or a string one, the text is
        /// stored as it is. False when the text does not parse.
        /// </summary>
        public override bool setValueString(string value, ForgeTypeId unit)
        {
            double d = 0.0;
            int i;
            switch (this.m_storageType)
            {
                case StorageType.Double:
                    if (!StaticUtils.StringToDouble(value, ref d))
                        return false;
                    return unit != null ? this.set(d, unit) : this.set(d);
                case StorageType.Integer:
                    // The && skips set when parsing fails, so the previous value and type stay in
                    // place. The double case above behaves the same way.
                    return int.TryParse(value, out i) && this.set(i);
                default:
                    // For storage type None or String, the text is stored unchanged, and the type
                    // becomes String.
                    return this.set(value);
            }
        }
    } // class CSimpleParameter
}
