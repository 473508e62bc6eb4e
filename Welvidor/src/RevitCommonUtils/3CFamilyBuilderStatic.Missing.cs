using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyBuilderStatic
    {
        public unsafe CFamilyBuilderStatic(Autodesk.Revit.ApplicationServices.Application app, Document projectDocument, string templateFolder, CQbase* qb, CProductFamily productFamily, string fontFamily, double widthFactor)
            : base(app, projectDocument, templateFolder, qb, productFamily, fontFamily, widthFactor)
        {
        }

        /// <summary>
        /// Releases what the static builder holds: the converter of the product's geometry model and the
        /// generic template document it opened (closed without saving).
        /// </summary>
        private void cleanup()
        {
            if (m_gmModelToRfa != null)
            {
                m_gmModelToRfa.Dispose();
                m_gmModelToRfa = null;
            }
            if (m_genericDocument != null)
            {
                m_genericDocument.Close(false);
                m_genericDocument = null;
            }
        }

        /// <summary>
        /// Adds the current product family (m_currentProductFamily) as a type: on the first type a new
        /// family document is made from the product's template (createFamilyDocument), its static geometry
        /// model (gmModel, built by CGmModelBuilder) is built in it by GmModelToRfa.createGeometry, a
        /// connector is made for each connection point of GmModelToRfa.ConList, and the 2D symbol is added
        /// (add2DSymbol); every type gets its family type, named after the product family's symbolName, and
        /// its parameter values from the product database (CProductFamily.setFamilyTypeParameters), then the
        /// post steps run. The family document (familyDocument) stays open for CFamilyCreator to save and
        /// load. False on failure (traced).
        /// </summary>
        public override unsafe bool addType(Transaction projDocTr)
        {
            CProductFamily productFamily = m_currentProductFamily;
            if (m_isFirstType)
            {
                COperationResult result = new COperationResult();
                if (productFamily.gmModel == null)
                {
                    StaticUtils.traceError(m_app, "CFamilyBuilderStatic::addType: product " + productFamily.productId + " has no geometry model");
                    return false;
                }
                if (!createFamilyDocument(ref result))
                {
                    StaticUtils.traceError(m_app, "CFamilyBuilderStatic::addType: " + result[0].description);
                    return false;
                }
                using (Transaction transaction = new Transaction(m_familyDocument, "Create static family"))
                {
                    transaction.Start();
                    m_gmModelToRfa = new GmModelToRfa(m_app, m_familyDocument);
                    if (!m_gmModelToRfa.createGeometry(productFamily.gmModel))
                    {
                        StaticUtils.traceError(m_app, "CFamilyBuilderStatic::addType: a primitive of product " + productFamily.productId + " failed");
                    }
                    foreach (CMagiConnector magiConnector in m_gmModelToRfa.ConList)
                    {
                        CRevFamilyConnector connector = familyConnector(magiConnector);
                        if (connector != null && connector.create())
                        {
                            productFamily.rfaConnectors?.Add(connector);
                            (CRevFamilyConnector.isQmdTypeElectrical(connector.qmdTypeID) ? productFamily.rfaElectricalConnectors : productFamily.rfaNonElectricalConnectors)?.Add(connector);
                        }
                    }
                    transaction.Commit();
                }
                if (!add2DSymbol())
                {
                    StaticUtils.traceError(m_app, "CFamilyBuilderStatic::addType: the 2D symbol of product " + productFamily.productId + " was not placed");
                }
            }
            using (Transaction transaction = new Transaction(m_familyDocument, "Set type parameters"))
            {
                transaction.Start();
                setFamilyType();
                if (!productFamily.setFamilyTypeParameters(m_qb, m_familyDocument, m_familyDocument.FamilyManager.CurrentType))
                {
                    transaction.RollBack();
                    return false;
                }
                transaction.Commit();
            }
            bool postHandled = runPostHandlings();
            m_isFirstType = false;
            return postHandled;
        }

        /// <summary>
        /// The family connector of a connection point of the static model: its discipline and system by the
        /// connection point's type id (CGmModelBuilder.connectionPointIdToType); sizes Dim1 (round: the
        /// diameter; rectangular: the width) and Dim2 (the height, 0 for round connections), mm; outdoor and
        /// extract air and return water flow in (the other way round at an air terminal). Null for an id of no
        /// known type (traced).
        /// </summary>
        private CRevFamilyConnector familyConnector(CMagiConnector magiConnector)
        {
            CRevFamilyConnector connector = new CRevFamilyConnector();
            connector.revApplication = m_app;
            connector.familyDocument = m_familyDocument;
            connector.qmdTypeID = magiConnector.ConTypeID;
            connector.qmdTypeIdByQModel = magiConnector.ConTypeID;
            connector.origin = magiConnector.Origin;
            connector.direction = magiConnector.Direction;
            connector.qmdNormal = magiConnector.Normal;
            connector.creationMethod = CConnectorCreationMethod.cmStatic;
            connector.shape = magiConnector.Dim2 > 0.0 ? ConnectorProfileType.Rectangular : ConnectorProfileType.Round;
            connector.pipeSize = UnitUtils.ConvertToInternalUnits(magiConnector.Dim1, UnitTypeId.Millimeters);
            connector.width = UnitUtils.ConvertToInternalUnits(magiConnector.Dim1, UnitTypeId.Millimeters);
            connector.height = UnitUtils.ConvertToInternalUnits(magiConnector.Dim2, UnitTypeId.Millimeters);
            FlowDirectionType flow = FlowDirectionType.Out;
            switch (CGmModelBuilder.connectionPointIdToType(magiConnector.ConTypeID))
            {
                case connectionPointType.ductUndefined:
                case connectionPointType.ductSupply:
                    connector.mepDiscipline = CMepDiscipline.mdDuct;
                    connector.dSystemType = DuctSystemType.SupplyAir;
                    break;
                case connectionPointType.ductOutdoor:
                    connector.mepDiscipline = CMepDiscipline.mdDuct;
                    connector.dSystemType = DuctSystemType.SupplyAir;
                    flow = FlowDirectionType.In;
                    break;
                case connectionPointType.ductExtract:
                    connector.mepDiscipline = CMepDiscipline.mdDuct;
                    connector.dSystemType = DuctSystemType.ReturnAir;
                    flow = FlowDirectionType.In;
                    break;
                case connectionPointType.ductExhaust:
                    connector.mepDiscipline = CMepDiscipline.mdDuct;
                    connector.dSystemType = DuctSystemType.ExhaustAir;
                    break;
                case connectionPointType.pipeReturn:
                case connectionPointType.pipeReturnHeating:
                case connectionPointType.pipeReturnCooling:
                    connector.mepDiscipline = CMepDiscipline.mdPipe;
                    connector.pSystemType = PipeSystemType.ReturnHydronic;
                    flow = FlowDirectionType.In;
                    break;
                case connectionPointType.pipeUndefined:
                case connectionPointType.pipeSupply:
                case connectionPointType.pipeSupplyHeating:
                case connectionPointType.pipeSupplyCooling:
                case connectionPointType.pipeHeating:
                case connectionPointType.pipeCooling:
                    connector.mepDiscipline = CMepDiscipline.mdPipe;
                    connector.pSystemType = PipeSystemType.SupplyHydronic;
                    break;
                case connectionPointType.waterCold:
                    connector.mepDiscipline = CMepDiscipline.mdPipe;
                    connector.pSystemType = PipeSystemType.DomesticColdWater;
                    flow = FlowDirectionType.In;
                    break;
                case connectionPointType.waterHot:
                case connectionPointType.waterCirculation:
                    connector.mepDiscipline = CMepDiscipline.mdPipe;
                    connector.pSystemType = PipeSystemType.DomesticHotWater;
                    flow = FlowDirectionType.In;
                    break;
                case connectionPointType.sprinkler:
                case connectionPointType.gas:
                    connector.mepDiscipline = CMepDiscipline.mdPipe;
                    connector.pSystemType = PipeSystemType.OtherPipe;
                    flow = FlowDirectionType.In;
                    break;
                case connectionPointType.sewer:
                    connector.mepDiscipline = CMepDiscipline.mdPipe;
                    connector.pSystemType = PipeSystemType.Sanitary;
                    break;
                case connectionPointType.cable:
                    connector.mepDiscipline = CMepDiscipline.mdElectrical;
                    connector.eSystemType = ElectricalSystemType.PowerCircuit;
                    connector.shape = ConnectorProfileType.Invalid;
                    flow = FlowDirectionType.Bidirectional;
                    break;
                default:
                    StaticUtils.traceError(m_app, "CFamilyBuilderStatic::familyConnector: connection point " + magiConnector.ConTypeID + " is of no known type");
                    return null;
            }
            // An air terminal is the other end of the duct: supply air flows into it, extract air out of it.
            if (connector.mepDiscipline == CMepDiscipline.mdDuct && m_currentProductFamily.builtInCategory == BuiltInCategory.OST_DuctTerminal)
            {
                flow = flow == FlowDirectionType.In ? FlowDirectionType.Out : FlowDirectionType.In;
            }
            if (flow != FlowDirectionType.Bidirectional)
            {
                connector.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue((int)flow));
            }
            return connector;
        }

        /// <summary>
        /// The product family's own post steps, without a Q-model.
        /// </summary>
        protected override unsafe bool runPostHandlings()
        {
            return runPostHandlings(null);
        }
    }

    public partial class CFamilyBuilderDXF
    {
        public unsafe CFamilyBuilderDXF(Autodesk.Revit.ApplicationServices.Application app, Document projectDocument, string templateFolder, CQbase* qb, CProductFamily productFamily, string fontFamily, double widthFactor)
            : base(app, projectDocument, templateFolder, qb, productFamily, fontFamily, widthFactor)
        {
        }

        /// <summary>
        /// The DXF builder holds nothing of its own.
        /// </summary>
        private void cleanup()
        {
        }
    }
}
