#region NameSpaces

using System;
using System.Runtime.InteropServices;

// Revit
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
// Belvilix
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Unit;


#endregion

namespace Welvidor.RevitCommonUtils
{
    public abstract class CBaseParameter
    {
        /// <summary>
        /// Returns a value indicating whether the parameter exists in database or not
        /// </summary>
        abstract public bool paramExists { get; }

        /// <summary>
        /// Returns a value indicating whether the parameter has some value stored.
        /// </summary>
        abstract public bool hasValue { get; }

        /// <summary>
        /// Returns a value that indicates the storage type in which a Parameter value is contained.
        /// </summary>
        abstract public StorageType storageType { get; }

        /// <summary>
        /// Name of the parameter.
        /// </summary>
        abstract public String name { get; }

        /// <summary>
        /// Gets value of the parameter from database and converts it to the desired unit.
        /// </summary>
        /// <param name="unit">Unit for the desired unit.</param>
        /// <returns>Value of the parameter.</returns>
        abstract public double asDouble(ForgeTypeId unit);

        /// <summary>
        /// Value of the parameter of StorageType Double.
        /// </summary>
        abstract public double asDouble();

        /// <summary>
        /// Value of the parameter of StorageType Integer.
        /// </summary>
        abstract public int asInteger();

        /// <summary>
        /// Returns the value of the parameter as a string in the given unit.
        /// </summary>
        /// <param name="unit">unit type id</param>
        /// <returns></returns>
        abstract public String asString(ForgeTypeId unit);

        /// <summary>
        /// Returns the value of a string type parameter.
        /// </summary>
        abstract public String asString();

        /// <summary>
        /// Sets the value for the parameter of type StorageType.String.
        /// </summary>
        /// <param name="value">The value to be set</param>
        /// <returns>true on success, false otherwise</returns>
        abstract public bool set(String value);

        /// <summary>
        /// Sets the value for the parameter of type StorageType.Integer.
        /// </summary>
        /// <param name="value">The value to be set</param>
        /// <returns>true on success, false otherwise</returns>
        abstract public bool set(int value);

        /// <summary>
        /// Sets the value in the units of the project for the parameter of type StorageType.Double.
        /// </summary>
        /// <param name="value">The value in internal units to be set</param>
        /// <param name="unit">Unit of the value</param>
        /// <returns>true on success, false otherwise</returns>
        abstract public bool set(double value, ForgeTypeId unit);

        /// <summary>
        /// Sets the value for the parameter of type StorageType.Double.
        /// </summary>
        /// <param name="value">The value (as internal units) to be set</param>
        /// <returns>True - on success, false otherwise</returns>
        abstract public bool set(double value);

        /// <summary>
        /// Sets parameter value based on a string
        /// </summary>
        /// <param name="value">value string to be set</param>
        /// <param name="unit">Unit of the value</param>
        /// <returns>true on success, false otherwise</returns>
        abstract public bool setValueString(String value, ForgeTypeId unit);

        /// <summary>
        /// Sets parameter value based on a string
        /// </summary>
        /// <param name="value">value string to be set</param>
        /// <returns>true on success, false otherwise</returns>
        abstract public bool setValueString(String value);
    }

    public partial class CParameter : CBaseParameter, IDisposable
    {
        #region Private Members

        protected Parameter m_parameter;
        protected Element m_element;

        protected CParamDef m_definition;

        #endregion

        protected CParameter()
        {
            m_parameter = null;
            m_element = null;
            m_definition = new CParamDef();
        }

        public CParameter(Parameter parameter)
        {
            m_parameter = parameter;
            m_element = parameter?.Element;

            m_definition = new CParamDef();
        }

        public CParameter(CParamDef definition, Element element)
        {
            CSharedParamDef sharedDef = null;

            // The paramId range picks the lookup: 2000 to 2999 is shared and looked up by GUID,
            // 1000 to 1999 is custom and looked up by name, and anything else is cast to a
            // BuiltInParameter.
            if (definition.paramId < 3000 && definition.paramId >= 2000)        // This is shared param
            {
                sharedDef = definition as CSharedParamDef;
                // When a 2000-range definition is not a CSharedParamDef, m_parameter stays null
                // and paramExists reports false.
                if (sharedDef != null)
                {
                    Guid g = sharedDef.guid;
                    m_parameter = element.get_Parameter(g);
                }
            }
            else if (definition.paramId < 2000 && definition.paramId >= 1000)   // This is custom param
            {
                m_parameter = element.LookupParameter(definition.name);
            }
            else
            {
                m_parameter = element.get_Parameter((BuiltInParameter)definition.paramId);
            }
            m_element = element;
            m_definition = definition;
        }

        private void dispose()
        {
        }

        /// <summary>
        /// Returns null for a null input. Shared parameters get the CSharedParameter subclass.
        /// </summary>
        public static CParameter createParameter(Parameter parameter)
        {
            if (parameter == null)
                return null;

            if (parameter.IsShared)
                return new CSharedParameter(parameter);

            return new CParameter(parameter);
        }

        public CParamDef magiDefinition
        {
            get { return m_definition; }
            set { m_definition = value; }
        }

        /// <summary>
        /// Returns true if parameter is a shared parameter
        /// </summary>
        public bool isShared
        {
            get
            {
                if (m_parameter != null)
                    return m_parameter.IsShared;

                // With no live parameter, the definition's exact type decides the answer.
                // Subclasses of CSharedParamDef do not count.
                return m_definition.GetType() == typeof(CSharedParamDef);
            }
        }
        /// <summary>
        /// Flag that identifies is the parameter a read-only parameter or not.
        /// E.g. color, system ids, etc.
        /// </summary>
        public bool isReadOnly
        {
            get
            {
                if (m_parameter != null)
                    return m_parameter.IsReadOnly;

                // A missing parameter reports read-only, so callers will not try to write it.
                return true;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the parameter exists in database or not
        /// </summary>
        public override bool paramExists
        {
            get
            {
                if (m_parameter != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the parameter has some value stored.
        /// </summary>
        public override bool hasValue
        {
            get
            {
                if (m_parameter != null)
                    return m_parameter.HasValue;

                return false;
            }
        }
        /// <summary>
        /// Name of the parameter in this database.
        /// </summary>
        public override string name
        {
            get
            {
                if (m_parameter != null)
                    return m_parameter.Definition.Name;

                if (m_definition != null)
                    return m_definition.name;

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets parameter that this is based on
        /// </summary>
        public Parameter parameter
        {
            get { return m_parameter; }
        }

        /// <summary>
        /// Gets element that this parameter is stored into 
        /// </summary>
        public Element element
        {
            get { return m_element; }
        }

        /// <summary>
        /// Gets value of the parameter from database and converts it to the desired unit.
        /// </summary>
        /// <param name="unit">Unit for the desired unit.</param>
        /// <returns>Value of the parameter.</returns>
        public override double asDouble(ForgeTypeId unit)
        {
            // Converts from internal units. With no parameter, asDouble() gives 0, which is 0 in
            // any unit without an offset (not in Celsius: -273.15).
            return UnitUtils.ConvertFromInternalUnits(asDouble(), unit);
        }

        /// <summary>
        /// Value of the parameter of StorageType Double.
        /// </summary>
        public override double asDouble()
        {
            if (m_parameter != null)
                return m_parameter.AsDouble();

            return 0.0;
        }

        public ElementId asElementId()
        {
            if (m_parameter != null)
                return m_parameter.AsElementId();

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Value of the parameter of StorageType Integer.
        /// </summary>
        public override int asInteger()
        {
            if (m_parameter != null)
                return m_parameter.AsInteger();

            return 0;
        }

        public virtual string asValueString()
        {
            String value = null;

            // Gives an empty string, not null, when there is no parameter. AsValueString itself
            // may still return null.
            value = string.Empty;
            if (m_parameter != null)
                value = m_parameter.AsValueString();

            return value;
        }

        /// <summary>
        /// Sets parameter value based on a string.
        /// Not recommended for value conversions, use raw implementation.
        /// </summary>
        /// <param name="value">value string to be set</param>
        /// <returns>true on success, false otherwise</returns>
        public override bool setValueString(string value)
        {
            // Unit stays null for parameters with no convertible unit, and the string is then
            // passed through without unit handling.
            ForgeTypeId unit = null;
            // get unit
            if (hasConvertableUnit(m_parameter))
            {
                unit = ParameterHelpers.GetUnitTypeId(m_parameter);
            }
            return setValueString(value, unit);

        }

        /// <summary>
        /// Makes update status check
        /// </summary>
        /// <returns></returns>
        private ParameterUpdateStatus checkUpdateStatus()
        {
            // Assumes m_parameter is not null, and it is dereferenced before the group check.
            if (m_parameter.IsReadOnly)
            {
                return ParameterUpdateStatus.IsReadOnly;
            }
            else
            {
                // allow varies across groups... newer revits have
                // internal property that we can use directly
                if (CParameterUpdateMonitor.instance().isEnabled &&
                    CParameterUpdateMonitor.instance().options.checkAllowVaryBetweenGroups &&
                    m_element.GroupId != null && m_element.GroupId != ElementId.InvalidElementId)    // Element is in a group
                    if (!(m_parameter.Definition as InternalDefinition).VariesAcrossGroups)
                        return ParameterUpdateStatus.ValueCannotVaryBetweenGroups;
            }

            return ParameterUpdateStatus.Success;
        }
        #region IDisposable implementation

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                dispose();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    public partial class CSharedParameter : CParameter
    {
        public CSharedParameter(CSharedParamDef definition, Element element)
        {
            bool done = false;

            // The done flag lets the finally block detect an exception part-way through and
            // dispose the half-built object before the exception propagates.
            try
            {
                Guid g = definition.guid;
                m_parameter = element.get_Parameter(g);

                m_element = element;
                m_definition = definition;

                done = true;
            }
            finally
            {
                if (!done)
                    base.Dispose(true);
            }
        }

        private void dispose()
        {
        }

        public CSharedParamDef sharedDefinition
        {
            get { return m_definition as CSharedParamDef; }
            set { m_definition = value; }
        }

        public bool bindingExists
        {
            get
            {
                if (m_parameter != null) return true;
                return false;
            }
        }

        protected bool bindToCategory()
        {
            // Binds the shared definition to the element's category and then fetches the parameter
            // again, because a new binding only becomes visible through a fresh lookup.
            if (!sharedDefinition.bindToCategory(m_element.Document, m_element.Category.Id.GetCategoryValue()))
            {
                return false;
            }
            else
            {
                Guid g = sharedDefinition.guid;
                m_parameter = m_element.get_Parameter(g);
            }
            return true;
        }

        #region IDisposable implementation

        /// <summary>
        /// Runs its own dispose() first and then always the base dispose, even when its own cleanup
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }

        #endregion
    }
    /// <summary>
    /// Built-in parameter
    /// </summary>
    public class CBuiltInParam : CParameter
    {
        private BuiltInParameter m_builtInParamDef;
        public CBuiltInParam(BuiltInParameter builtInParamDef)
        {
            bool load_done = false;

            try
            {
                m_builtInParamDef = builtInParamDef;
                load_done = true;

            }
            finally
            {
                if (!load_done)
                    base.Dispose(true);
            }

        }
        private void dispose()
        {
        }
        #region IDisposable implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }

        #endregion
    }
}
