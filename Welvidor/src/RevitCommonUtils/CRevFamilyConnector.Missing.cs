using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Welvidor.RevitCommonUtils
{
    public partial class CRevFamilyConnector
    {
        private ConnectorProfileType m_shape = ConnectorProfileType.Round;
        private double m_width;
        private double m_height;

        /// <summary>
        /// The profile of a duct connector; pipe connectors are round.
        /// </summary>
        public ConnectorProfileType shape
        {
            get { return m_shape; }
            set { m_shape = value; }
        }

        /// <summary>
        /// Width and height of a rectangular connector, in internal units (feet); a round one's diameter is
        /// pipeSize.
        /// </summary>
        public double width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public double height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        /// <summary>
        /// Makes the connector element on the face of the connector holder (m_holderInstance, or else a new
        /// sketch plane at m_origin normal to m_direction, its Y axis along m_qmdNormal when that is across
        /// the direction): a duct, pipe or electrical connector by m_mepDiscipline with its system type
        /// (m_dSystemType / m_pSystemType / m_eSystemType), shape (m_shape) and size (m_width, m_height, or
        /// the diameter m_pipeSize), its element parameters (m_connectorParams, associated to the family
        /// parameters) and its QMD type id in its description; sets m_connectorElement and turns it
        /// (rectConnectorRotation). False on failure (traced).
        /// </summary>
        private bool createStaticConnector()
        {
            try
            {
                XYZ origin = m_holderInstance != null ? ((LocationPoint)m_holderInstance.Location).Point : m_origin;
                XYZ direction = m_direction.Normalize();
                Plane plane = null;
                if (m_qmdNormal != null && m_qmdNormal.CrossProduct(direction).GetLength() > 1e-6)
                {
                    XYZ yAxis = m_qmdNormal.Subtract(direction.Multiply(m_qmdNormal.DotProduct(direction))).Normalize();
                    plane = Plane.CreateByOriginAndBasis(origin, yAxis.CrossProduct(direction), yAxis);
                }
                else
                {
                    plane = Plane.CreateByNormalAndOrigin(direction, origin);
                }
                Reference face = SketchPlane.Create(m_familyDocument, plane).GetPlaneReference();
                switch (m_mepDiscipline)
                {
                    case CMepDiscipline.mdDuct:
                        m_connectorElement = ConnectorElement.CreateDuctConnector(m_familyDocument, m_dSystemType, m_shape, face);
                        break;
                    case CMepDiscipline.mdPipe:
                        m_shape = ConnectorProfileType.Round;
                        m_connectorElement = ConnectorElement.CreatePipeConnector(m_familyDocument, m_pSystemType, face);
                        break;
                    case CMepDiscipline.mdElectrical:
                        m_connectorElement = ConnectorElement.CreateElectricalConnector(m_familyDocument, m_eSystemType, face);
                        break;
                    default:
                        StaticUtils.traceError(m_application, "CRevFamilyConnector::createStaticConnector: connector " + m_qmdTypeID + " has no MEP discipline");
                        return false;
                }
                if (m_mepDiscipline != CMepDiscipline.mdElectrical)
                {
                    if (m_shape == ConnectorProfileType.Round)
                    {
                        m_connectorElement.Radius = m_pipeSize / 2.0;
                    }
                    else
                    {
                        m_connectorElement.Width = m_width;
                        m_connectorElement.Height = m_height;
                    }
                }
                m_connectorElement.Description = Convert.ToString(m_qmdTypeID);
                setValueAndParamToConnector();
                rectConnectorRotation();
                return true;
            }
            catch (Exception ex)
            {
                StaticUtils.traceError(m_application, "CRevFamilyConnector::createStaticConnector exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// As createStaticConnector, but on an instance of the nested holder family (m_holderFamilyName /
        /// m_holderSymbolName, loaded in the family) placed at m_origin, whose position parameters
        /// (m_connectorHolderParams) move it with the family's parameters.
        /// </summary>
        private bool createMovingConnector()
        {
            FamilySymbol holderSymbol = findFamilySymbol(m_familyDocument, m_holderFamilyName, m_holderSymbolName);
            if (holderSymbol == null)
            {
                return false;
            }
            try
            {
                if (!holderSymbol.IsActive)
                {
                    holderSymbol.Activate();
                }
                m_holderInstance = m_familyDocument.FamilyCreate.NewFamilyInstance(m_origin, holderSymbol, StructuralType.NonStructural);
            }
            catch (Exception ex)
            {
                StaticUtils.traceError(m_application, "CRevFamilyConnector::createMovingConnector exception: " + ex.Message);
                return false;
            }
            setValueAndParamToConnectorHolder();
            return createStaticConnector();
        }

        /// <summary>
        /// Turns the connector element about its axis (its Z) by m_rotation, the way that brings its Y axis
        /// (the rectangle's height) onto the QMD normal m_qmdNormal.
        /// </summary>
        private void rotate()
        {
            Transform frame = m_connectorElement.CoordinateSystem;
            double angle = frame.BasisY.CrossProduct(m_qmdNormal).DotProduct(frame.BasisZ) < 0.0 ? -m_rotation : m_rotation;
            Line axis = Line.CreateBound(frame.Origin, frame.Origin.Add(frame.BasisZ));
            ElementTransformUtils.RotateElement(m_familyDocument, m_connectorElement.Id, axis, angle);
        }
    }
}
