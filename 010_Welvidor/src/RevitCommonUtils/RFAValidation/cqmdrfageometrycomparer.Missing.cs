using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
    public partial class CQmdRfaGeometryComparer
    {
        /// <summary>
        /// Phase B: compares a sub-model reference with the nested family instance tagged with its id
        /// (getFamilyInstance): its host plane (compareHostPlane), position and direction; a copied one
        /// (isUsedByCopyArray) against its array. Messages go to m_result.
        /// </summary>
        private unsafe bool compareSubModelReference(CQmrSubmodelRef* subModelRef)
        {
            throw new NotImplementedException("phase B: compare a sub-model reference with its nested instance");
        }

        /// <summary>
        /// Phase B: compares a direct copy array with the linear array tagged with its id (getLinearArray,
        /// getLinearArrayData): member count, step and direction.
        /// </summary>
        private unsafe bool compareDirectCopyArray(CQmrCopyArray* copyArray)
        {
            throw new NotImplementedException("phase B: compare a copy array with its linear array");
        }

        /// <summary>
        /// Phase B: compares the connection point's position (mm) with the connector's origin (feet, within
        /// 0.8 mm), reporting a difference once per connector.
        /// </summary>
        private unsafe bool comparePosition(CQmrConnectionPoint* qmdConnector, ConnectorElement connectorElement)
        {
            throw new NotImplementedException("phase B: compare a connector's position");
        }

        /// <summary>
        /// Phase B: compares the connection point's direction with the connector's Z axis.
        /// </summary>
        private unsafe bool compareDirection(CQmrConnectionPoint* qmdConnector, ConnectorElement connectorElement)
        {
            throw new NotImplementedException("phase B: compare a connector's direction");
        }

        /// <summary>
        /// Phase B: reads the blend's height (the distance between its bottom and top profile planes, mm)
        /// into m_qmrSolidLen for comapareLength.
        /// </summary>
        private unsafe void getBlendData(CQmrSolid* qmrSolid)
        {
            throw new NotImplementedException("phase B: the blend's height");
        }

        /// <summary>
        /// Phase B: compares the revolution's profile sketch with the solid's profile curve, as the blend
        /// overload does.
        /// </summary>
        private unsafe bool comapareProfile(CQmrSolid* qmrSolid, Revolution revolution)
        {
            throw new NotImplementedException("phase B: compare a revolution's profile");
        }

        /// <summary>
        /// Phase B: compares the sweep's profile with the solid's profile curve, placed where the path
        /// meets the profile plane (the profile location found from the path).
        /// </summary>
        private unsafe bool comapareProfile(CQmrSolid* qmrSolid, Sweep sweep)
        {
            throw new NotImplementedException("phase B: compare a sweep's profile");
        }
    }
}
