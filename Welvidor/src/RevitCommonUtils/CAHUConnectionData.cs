/*
 * Holds one air handling unit duct connection as plain strings: id, system type, size, position,
 * direction, normal, flow, pressure drop and sound values. The setters store values as given,
 * without parsing or checks. Only positionXYZ_mm interprets a value, turning the position text
 * into a Revit point through CAhuFamilyCreator.convertStringToXYZ. Disposal follows the standard
 * pattern, but there is nothing to release and no finalizer.
 */
#region NameSpaces

using System;
// Revit
using Autodesk.Revit.DB;

#endregion

namespace Welvidor.RevitCommonUtils
{
    public class CAHUConnectionData : IDisposable
    {
        #region Private Members
        protected string m_connectionId;
        protected string m_systemType;
        protected string m_dimension_mm;
        protected string m_position_mm;
        protected string m_direction;
        protected string m_normal;
        protected string m_flow_ls;
        protected string m_pressureDrop_pa;
        protected string m_soundGeneration;
        protected string m_soundAttenuation;
        #endregion

        public CAHUConnectionData()
        {
            // Text fields start as empty strings rather than null, so callers can use string
            // methods on a new object without null checks.
            m_connectionId = "";
            m_systemType = "";
            m_dimension_mm = "";
            m_position_mm = "";
            m_direction = "";
            m_normal = "";
            // Flow and pressure drop start as "0.00" instead of empty, so they always hold a
            // number-like string.
            m_flow_ls = "0.00";
            m_pressureDrop_pa = "0.00";
            m_soundGeneration = "";
            m_soundAttenuation = "";
        }

        /// <summary>
        /// Cleanup hook that Dispose(true) calls; it holds no resources to release.
        /// </summary>
        private void dispose()
        {
        }

        public String connectionId
        {
            set { m_connectionId = value; }
            get { return m_connectionId; }
        }

        public String systemType
        {
            set { m_systemType = value; }
            get { return m_systemType; }
        }

        public String dimension_mm
        {
            set { m_dimension_mm = value; }
            get { return m_dimension_mm; }
        }

        public String position_mm
        {
            set { m_position_mm = value; }
            get { return m_position_mm; }
        }

        /// <summary>
        /// Parses position_mm into a point and returns null when the string cannot be converted, so
        /// callers must check for null.
        /// </summary>
        public XYZ positionXYZ_mm
        {
            get {
                XYZ pos_xyz = null;
                // The converter fills pos_xyz by reference and returns success as a bool, and
                // pos_xyz is returned only when that bool is true.
                if( CAhuFamilyCreator.convertStringToXYZ( m_position_mm, ref pos_xyz ) )
                {
                    return pos_xyz;
                }
                return null;
            }
        }

        public String direction
        {
            set { m_direction = value; }
            get { return m_direction; }
        }

        public String normal
        {
            set { m_normal = value; }
            get { return m_normal; }
        }

        public String flow_ls
        {
            // Any string is accepted here, including an empty one, which replaces the "0.00"
            // default with no number check.
            set { m_flow_ls = value; }
            get { return m_flow_ls; }
        }

        public String pressureDrop_pa
        {
            set { m_pressureDrop_pa = value; }
            get { return m_pressureDrop_pa; }
        }

        public String soundGeneration
        {
            set { m_soundGeneration = value; }
            get { return m_soundGeneration; }
        }

        public String soundAttenuation
        {
            set { m_soundAttenuation = value; }
            get { return m_soundAttenuation; }
        }

        #region IDisposable implementation

        /// <summary>
        /// With no finalizer in this class, disposing is false only if a subclass calls it that
        /// way, and then nothing runs.
        /// </summary>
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
}
