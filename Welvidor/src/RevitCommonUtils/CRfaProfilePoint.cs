/*
 * Describes one profile vertex: its position, its CRfaReference list, an integer read back as
 * cuveType and an optional variable name. Curves read rfaPoint to build Revit geometry and
 * rfaDimensions to find shared reference ids.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    class CRfaProfilePoint
    {
        private int m_qmrPointTypeIntValue;
        private XYZ m_xyz;
        private List<CRfaReference> m_rfaReference;
        private string m_pointVariable;

        public CRfaProfilePoint(List<CRfaReference> dimentions, XYZ xyz, int qmrPointTypeIntValue, string pointVariable)
        {
            m_rfaReference = dimentions;
            m_xyz = xyz;
            m_qmrPointTypeIntValue = qmrPointTypeIntValue;
            m_pointVariable = pointVariable;
        }

        /// <summary>
        /// This overload leaves the variable name null.
        /// </summary>
        public CRfaProfilePoint(List<CRfaReference> dimentions, XYZ xyz, int qmrPointTypeIntValue)
        {
            m_rfaReference = dimentions;
            m_xyz = xyz;
            m_qmrPointTypeIntValue = qmrPointTypeIntValue;
        }

        public XYZ rfaPoint
        {
            get { return m_xyz; }
        }

        public List<CRfaReference> rfaDimensions
        {
            get
            {
                return m_rfaReference;
            }
        }

        public string variableName
        {
            get
            {
                return m_pointVariable;
            }
        }

        public int cuveType
        {
            get { return m_qmrPointTypeIntValue; }
        }


        /// <summary>
        /// A moved copy of the point, with the same references, curve type and variable name; this
        /// point stays where it is.
        /// </summary>
        public CRfaProfilePoint getTranslatedPoint(XYZ moveVector)
        {
            // XYZ.Add gives a new position, but the reference list is passed as the same object.
            // Changes to that list therefore show on both points.
            CRfaProfilePoint translatedPoint = new CRfaProfilePoint(m_rfaReference, m_xyz.Add(moveVector), m_qmrPointTypeIntValue, m_pointVariable);
            GC.KeepAlive(this);

            return translatedPoint;
        }

    }
}
