using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    partial class CQmdToRfaConnectorManager
    {
        /// <summary>
        /// Whether the connection point is made as a connector of the model: the evaluated model holds only the
        /// points that exist for its size, so one exists when its connector type id is in the range 201 to 719.
        /// The product family's own choice (CProductFamily.skipConnector) is made where the connectors are
        /// made (addConnectors).
        /// </summary>
        unsafe static public bool connectorExist(CQmodelRfa* qmdRfaMdl, CQmrConnectionPoint* point)
        {
            return point->id >= 201 && point->id <= 719;
        }

        /// <summary>
        /// Installation connection points: ids of the connector range that name no system (the gaps of
        /// CGmModelBuilder.connectionPointIdToType). They get holders but no MEP connector.
        /// </summary>
        unsafe static private bool isInstallationPoint(CQmrConnectionPoint* point)
        {
            return CGmModelBuilder.connectionPointIdToType(point->id) == connectionPointType.unknown;
        }

        /// <summary>
        /// The discipline of the connection point's system: ducts 201 to 259, cables 701 to 719, pipes otherwise.
        /// </summary>
        unsafe static private CMepDiscipline disciplineOf(CQmrConnectionPoint* point)
        {
            connectionPointType type = CGmModelBuilder.connectionPointIdToType(point->id);
            if (type == connectionPointType.unknown)
            {
                return CMepDiscipline.mdUndefined;
            }
            if (type <= connectionPointType.ductExhaust)
            {
                return CMepDiscipline.mdDuct;
            }
            return type == connectionPointType.cable ? CMepDiscipline.mdElectrical : CMepDiscipline.mdPipe;
        }

        /// <summary>
        /// The names of the model variables that size its pipe and duct connectors (diameter, width and height
        /// variables of the existing connection points), added to the two lists once each.
        /// </summary>
        unsafe static public void getConnectorParameterNames(CQmodelRfa* qmdRfaMdl, ref List<string> pipeConnectorParams, ref List<string> ductConnectorParams)
        {
            for (CQmrConnectionPoint* point = MagiQCore.QmrNative.getFirstConnectionPoint(qmdRfaMdl); point != null; point = point->nextConnectionPoint)
            {
                CMepDiscipline discipline = disciplineOf(point);
                List<string> names = discipline == CMepDiscipline.mdDuct ? ductConnectorParams : discipline == CMepDiscipline.mdPipe ? pipeConnectorParams : null;
                if (names == null || !connectorExist(qmdRfaMdl, point))
                {
                    continue;
                }
                foreach (string name in new[] { new string(point->diameterVariable), new string(point->widthVariable), new string(point->heightVariable) })
                {
                    if (name.Length > 0 && !names.Contains(name))
                    {
                        names.Add(name);
                    }
                }
            }
        }

        /// <summary>
        /// The connection's profile on the plane: a circle of its diameter, or a width x height rectangle (width
        /// along the plane's x), centred on the plane's origin.
        /// </summary>
        unsafe static private CurveArrArray holderProfile(CQmrConnectionPoint* point, Plane plane)
        {
            CurveArray loop = new CurveArray();
            if (MagiQCore.QmrNative.isRectangularConnection(point))
            {
                XYZ w = plane.XVec.Multiply(CQmdToRfaUtils.ft(point->width) / 2), h = plane.YVec.Multiply(CQmdToRfaUtils.ft(point->height) / 2);
                XYZ[] corners = { plane.Origin - w - h, plane.Origin + w - h, plane.Origin + w + h, plane.Origin - w + h };
                for (int index = 0; index < 4; index++)
                {
                    loop.Append(Line.CreateBound(corners[index], corners[(index + 1) % 4]));
                }
            }
            else
            {
                double radius = CQmdToRfaUtils.ft(point->diameter > 0 ? point->diameter / 2 : 10);
                loop.Append(Arc.Create(plane.Origin, radius, 0, 2 * Math.PI, plane.XVec, plane.YVec));
            }
            CurveArrArray profile = new CurveArrArray();
            profile.Append(loop);
            return profile;
        }

        /// <summary>
        /// Makes a connector holder for each existing connection point: a hidden 1 mm extrusion of the
        /// connection's profile on its face (the plane through the point normal to its direction), reaching into
        /// the product, tagged with the connection point index. isExtra selects the installation connection
        /// points, isStandard the ordinary ones. The holders carry their position, host design plane, the
        /// design planes through the point along its direction (lock planes) and the size variables.
        /// </summary>
        unsafe static public List<CRfaElement> addConnectorHolders(Document familyDoc, CQmodelRfa* qmdRfaMdl, bool isExtra, bool isStandard)
        {
            List<CRfaElement> holders = new List<CRfaElement>();
            for (CQmrConnectionPoint* point = MagiQCore.QmrNative.getFirstConnectionPoint(qmdRfaMdl); point != null; point = point->nextConnectionPoint)
            {
                if (!connectorExist(qmdRfaMdl, point) || (isInstallationPoint(point) ? !isExtra : !isStandard))
                {
                    continue;
                }
                XYZ origin = CQmdToRfaUtils.ftXYZ(point->x, point->y, point->z);
                XYZ direction = new XYZ(point->dx, point->dy, point->dz).Normalize();
                Plane plane = Plane.CreateByNormalAndOrigin(direction, origin);
                try
                {
                    Extrusion holder = familyDoc.FamilyCreate.NewExtrusion(true, holderProfile(point, plane), SketchPlane.Create(familyDoc, plane), -CQmdToRfaUtils.ft(1));
                    holder.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM).Set(0);
                    CQmdToRfaUtils.saveQmdPrimitiveIdToElement(holder, Convert.ToString(point->pointIndex));
                    CRfaElement element = new CRfaElement();
                    element.rfaElementId = holder.Id;
                    element.qmdPrimtiveId = point->pointIndex;
                    element.pos = origin;
                    element.conctHostDsgnPlnId = point->hostPlaneId;
                    element.conctLockDsgnPlnIds = new List<int>();
                    for (int index = 0; index < qmdRfaMdl->designPlanesCount; index++)
                    {
                        CQmrDsgPlane* designPlane = qmdRfaMdl->designPlanes + index;
                        XYZ normal = new XYZ(designPlane->nx, designPlane->ny, designPlane->nz).Normalize();
                        if (Math.Abs(normal.DotProduct(direction)) < 1e-9 && Math.Abs(origin.Subtract(CQmdToRfaUtils.ftXYZ(designPlane->x, designPlane->y, designPlane->z)).DotProduct(normal)) < 1e-9)
                        {
                            element.conctLockDsgnPlnIds.Add(designPlane->id);
                        }
                    }
                    element.conctLockDsgnPlnId = element.conctLockDsgnPlnIds.Count > 0 ? element.conctLockDsgnPlnIds[0] : 0;
                    element.conctDParam = new string(point->diameterVariable);
                    element.conctWParam = new string(point->widthVariable);
                    element.conctHParam = new string(point->heightVariable);
                    holders.Add(element);
                }
                catch (Exception ex)
                {
                    StaticUtils.traceError(familyDoc.Application, "CQmdToRfaConnectorManager::addConnectorHolders, connection point " + point->pointIndex + ", exception: " + ex.Message);
                }
            }
            return holders;
        }

        /// <summary>
        /// Radiator valves: their connectors come from the radiator connection set family the product places in
        /// the project (currentFamily), not from the model. The family has none of its own to make here, so the
        /// valve gets only its installation holders (traced when the project family is missing).
        /// </summary>
        unsafe static public void handleRadiatorConnectors(Document familyDoc, CQmodelRfa* qmdRfaMdl, CProductFamily productFamily, Document projectDoc, Family currentFamily)
        {
            if (currentFamily == null)
            {
                StaticUtils.traceError(familyDoc.Application, "CQmdToRfaConnectorManager::handleRadiatorConnectors: the radiator connection set of " + productFamily.symbolName + " is not in the project");
            }
        }

        /// <summary>
        /// Makes the MEP connector of each holder on the holder's face (the plane through its point normal to
        /// its direction): a duct connector (round or rectangular) with the duct system of the connection type,
        /// or a pipe connector with its pipe system, its size set and driven by the holder's size parameters; and
        /// records it as a CRevFamilyConnector (discipline, system, position, direction, QMD type id) in the
        /// product family's connector lists when it has them. Installation holders (isExtra) and connection
        /// types the product family skips get none.
        /// </summary>
        unsafe static public void addConnectors(Document familyDoc, CQmodelRfa* qmdRfaMdl, List<CRfaElement> connectorHolders, CProductFamily productFamily, bool isExtra, bool isStandard)
        {
            if (connectorHolders == null || isExtra)
            {
                return;
            }
            foreach (CRfaElement holder in connectorHolders)
            {
                CQmrConnectionPoint* point = MagiQCore.QmrNative.getFirstConnectionPoint(qmdRfaMdl);
                while (point != null && point->pointIndex != holder.qmdPrimtiveId)
                {
                    point = point->nextConnectionPoint;
                }
                CMepDiscipline discipline = point == null ? CMepDiscipline.mdUndefined : disciplineOf(point);
                if (point == null || productFamily.skipConnector(point->id) || (discipline != CMepDiscipline.mdDuct && discipline != CMepDiscipline.mdPipe))
                {
                    continue;
                }
                try
                {
                    XYZ direction = new XYZ(point->dx, point->dy, point->dz).Normalize();
                    SketchPlane face = SketchPlane.Create(familyDoc, Plane.CreateByNormalAndOrigin(direction, holder.pos));
                    CRevFamilyConnector revConnector = new CRevFamilyConnector();
                    ConnectorElement connector;
                    if (discipline == CMepDiscipline.mdDuct)
                    {
                        DuctSystemType system = ductSystemOf(point->id);
                        bool rectangular = MagiQCore.QmrNative.isRectangularConnection(point);
                        connector = ConnectorElement.CreateDuctConnector(familyDoc, system, rectangular ? ConnectorProfileType.Rectangular : ConnectorProfileType.Round, face.GetPlaneReference());
                        revConnector.dSystemType = system;
                    }
                    else
                    {
                        PipeSystemType system = pipeSystemOf(point->id);
                        connector = ConnectorElement.CreatePipeConnector(familyDoc, system, face.GetPlaneReference());
                        revConnector.pSystemType = system;
                        revConnector.pipeSize = CQmdToRfaUtils.ft(point->diameter);
                    }
                    setSize(familyDoc, connector, point, holder);
                    revConnector.revApplication = familyDoc.Application;
                    revConnector.familyDocument = familyDoc;
                    revConnector.qmdTypeID = point->id;
                    revConnector.qmdTypeIdByQModel = point->id;
                    revConnector.creationMethod = CConnectorCreationMethod.cmStatic;
                    revConnector.mepDiscipline = discipline;
                    revConnector.isParametricRfa = true;
                    revConnector.origin = holder.pos;
                    revConnector.direction = direction;
                    revConnector.qmdNormal = connector.CoordinateSystem.BasisY;
                    revConnector.get(holder.pos, direction, discipline);
                    if (productFamily.rfaConnectors != null)
                    {
                        productFamily.rfaConnectors.Add(revConnector);
                    }
                    if (productFamily.rfaNonElectricalConnectors != null)
                    {
                        productFamily.rfaNonElectricalConnectors.Add(revConnector);
                    }
                }
                catch (Exception ex)
                {
                    StaticUtils.traceError(familyDoc.Application, "CQmdToRfaConnectorManager::addConnectors, connection point " + holder.qmdPrimtiveId + ", exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Sets the connector's size from the connection point (radius of a round, width and height of a
        /// rectangular one), its description and its QmdPrimitiveId (what RFA validation finds it by) to the
        /// connection type id.
        /// </summary>
        unsafe static private void setSize(Document familyDoc, ConnectorElement connector, CQmrConnectionPoint* point, CRfaElement holder)
        {
            if (connector.Shape == ConnectorProfileType.Rectangular)
            {
                connector.Width = CQmdToRfaUtils.ft(point->width);
                connector.Height = CQmdToRfaUtils.ft(point->height);
            }
            else
            {
                connector.Radius = CQmdToRfaUtils.ft(point->diameter) / 2;
            }
            connector.Description = Convert.ToString(point->id);
            CQmdToRfaUtils.saveQmdPrimitiveIdToElement(connector, Convert.ToString(point->id));
        }

        /// <summary>
        /// The duct system of a duct connection type: supply and outdoor air are supplied, extract air returns,
        /// exhaust air is exhausted.
        /// </summary>
        static private DuctSystemType ductSystemOf(int connectionPointId)
        {
            switch (CGmModelBuilder.connectionPointIdToType(connectionPointId))
            {
                case connectionPointType.ductSupply:
                case connectionPointType.ductOutdoor:
                    return DuctSystemType.SupplyAir;
                case connectionPointType.ductExtract:
                    return DuctSystemType.ReturnAir;
                case connectionPointType.ductExhaust:
                    return DuctSystemType.ExhaustAir;
                default:
                    return DuctSystemType.UndefinedSystemType;
            }
        }

        /// <summary>
        /// The pipe system of a pipe connection type: supplies and returns of heating and cooling, domestic hot
        /// and cold water, sewers; other pipes otherwise.
        /// </summary>
        static private PipeSystemType pipeSystemOf(int connectionPointId)
        {
            switch (CGmModelBuilder.connectionPointIdToType(connectionPointId))
            {
                case connectionPointType.pipeSupply:
                case connectionPointType.pipeSupplyHeating:
                case connectionPointType.pipeSupplyCooling:
                    return PipeSystemType.SupplyHydronic;
                case connectionPointType.pipeReturn:
                case connectionPointType.pipeReturnHeating:
                case connectionPointType.pipeReturnCooling:
                    return PipeSystemType.ReturnHydronic;
                case connectionPointType.waterHot:
                case connectionPointType.waterCirculation:
                    return PipeSystemType.DomesticHotWater;
                case connectionPointType.waterCold:
                    return PipeSystemType.DomesticColdWater;
                case connectionPointType.sewer:
                    return PipeSystemType.Sanitary;
                default:
                    return PipeSystemType.OtherPipe;
            }
        }

        /// <summary>
        /// Stores, for each installation connection point hosted on a design plane, that plane's id in the
        /// family's Integer type parameter "CA_Plane_&lt;point index&gt;" (CQmdToRfaUtils.getCA_Plane_Data reads them).
        /// </summary>
        unsafe static public void setInstallationConnectorHostPlaneData(Document familyDoc, CQmodelRfa* qmdRfaMdl)
        {
            FamilyManager familyManager = familyDoc.FamilyManager;
            for (CQmrConnectionPoint* point = MagiQCore.QmrNative.getFirstConnectionPoint(qmdRfaMdl); point != null; point = point->nextConnectionPoint)
            {
                if (!connectorExist(qmdRfaMdl, point) || !isInstallationPoint(point) || point->hostPlaneId == 0)
                {
                    continue;
                }
                string name = "CA_Plane_" + point->pointIndex;
                FamilyParameter parameter = familyManager.get_Parameter(name) ?? ForgeCalls.FamilyManager_AddParameter(familyManager, name, FBuiltInParameterGroup.GetId("PG_CONSTRAINTS"), FParameterType.GetId("Integer"), false);
                familyManager.Set(parameter, point->hostPlaneId);
            }
        }
    }
}
