using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    partial class CQmdToRfaConnectorManager
    {
        /// <summary>
        /// Phase B: whether the connection point is made as a connector of the model: it exists for the
        /// evaluated size and its connector type id (201 to 719) is one the product family does not skip
        /// (CProductFamily.skipConnector).
        /// </summary>
        unsafe static public bool connectorExist(CQmodelRfa* qmdRfaMdl, CQmrConnectionPoint* point)
        {
            throw new NotImplementedException("phase B: whether a connection point becomes a connector");
        }

        /// <summary>
        /// Phase B: the names of the model variables that size its pipe and duct connectors (diameter,
        /// width, height variables of the connection points), added to the two lists.
        /// </summary>
        unsafe static public void getConnectorParameterNames(CQmodelRfa* qmdRfaMdl, ref List<string> pipeConnectorParams, ref List<string> ductConnectorParams)
        {
            throw new NotImplementedException("phase B: the variables that size the connectors");
        }

        /// <summary>
        /// Phase B: makes a connector holder (a small extrusion on the connection's face, tagged with the
        /// connection point id) for each existing connection point; isExtra selects the extra (installation)
        /// connections, isStandard the ordinary ones. The holders, with their design planes and size
        /// parameters (CRfaElement).
        /// </summary>
        unsafe static public List<CRfaElement> addConnectorHolders(Document familyDoc, CQmodelRfa* qmdRfaMdl, bool isExtra, bool isStandard)
        {
            throw new NotImplementedException("phase B: connector holders of the connection points");
        }

        /// <summary>
        /// Phase B: radiator valves: places the radiator connection set of the valve (a nested family loaded
        /// from the project's family currentFamily) and takes its connectors.
        /// </summary>
        unsafe static public void handleRadiatorConnectors(Document familyDoc, CQmodelRfa* qmdRfaMdl, CProductFamily productFamily, Document projectDoc, Family currentFamily)
        {
            throw new NotImplementedException("phase B: the connectors of a radiator valve");
        }

        /// <summary>
        /// Phase B: makes the MEP connector of each holder (CRevFamilyConnector: duct, pipe or electrical by
        /// the connection point's system, its size parameters associated) and adds them to the product
        /// family's rfaConnectors (non-electrical / electrical lists and connector info).
        /// </summary>
        unsafe static public void addConnectors(Document familyDoc, CQmodelRfa* qmdRfaMdl, List<CRfaElement> connectorHolders, CProductFamily productFamily, bool isExtra, bool isStandard)
        {
            throw new NotImplementedException("phase B: MEP connectors on the connector holders");
        }

        /// <summary>
        /// Phase B: stores, for installation connectors, the design plane data (the planes they are hosted
        /// on) in the family's CA_Plane parameters (CQmdToRfaUtils.getCA_Plane_Data reads them).
        /// </summary>
        unsafe static public void setInstallationConnectorHostPlaneData(Document familyDoc, CQmodelRfa* qmdRfaMdl)
        {
            throw new NotImplementedException("phase B: installation connectors' host plane data");
        }
    }
}
