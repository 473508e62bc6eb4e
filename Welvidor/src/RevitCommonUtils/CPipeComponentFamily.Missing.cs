using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeComponentFamily
    {
        /// <summary>
        /// Reads the product's outer dimensions from the product database (zero when it has none).
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_dimensions = readProductItem<CQpdSize>(qb, true);
        }

        /// <summary>
        /// Adds to familyDocument the formulas that swap the supply and return connectors with the
        /// connection side parameter of the updated Q-model (radiator connection sets): the model's first
        /// Yes/No variable whose name holds "Side" (a family parameter of the conversion). Each supply and
        /// return pipe connector's flow direction follows a family parameter FlowDirection_&lt;type id&gt; whose
        /// formula picks In or Out by the side (supply In and return Out unless swapped). In the caller's
        /// transaction. False when the side parameter or the supply and return connectors are missing.
        /// </summary>
        protected unsafe bool setConnectorSwappingFormula(ref Autodesk.Revit.DB.Document familyDocument, CQmodel* updatedQmodel)
        {
            FamilyManager manager = familyDocument.FamilyManager;
            FamilyParameter sideParam = null;
            CQmodelRfa* model = updatedQmodel == null ? null : updatedQmodel->rfa;
            for (int i = 0; model != null && sideParam == null && i < model->variablesCount; i++)
            {
                string name = new string(model->variables[i].name);
                if (model->variables[i].valueType == CQmrVariable.valueTypeId.BOOLEAN && name.IndexOf("Side", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    sideParam = manager.get_Parameter(name);
                }
            }
            List<CRevFamilyConnector> supply = m_rfaNonElectricalConnectors == null ? new List<CRevFamilyConnector>() : m_rfaNonElectricalConnectors.FindAll(c => isSupply(c.qmdTypeID));
            List<CRevFamilyConnector> returns = m_rfaNonElectricalConnectors == null ? new List<CRevFamilyConnector>() : m_rfaNonElectricalConnectors.FindAll(c => isReturn(c.qmdTypeID));
            if (sideParam == null || supply.Count == 0 || returns.Count == 0)
            {
                return false;
            }
            string side = sideParam.Definition.Name;
            foreach (CRevFamilyConnector connector in supply.Concat(returns))
            {
                if (connector.connectorElement == null)
                {
                    continue;
                }
                string directionName = "FlowDirection_" + connector.qmdTypeID;
                FamilyParameter direction = manager.get_Parameter(directionName) ?? ForgeCalls.FamilyManager_AddParameter(manager, directionName, FBuiltInParameterGroup.GetId("PG_MECHANICAL"), FParameterType.GetId("Integer"), false);
                int notSwapped = (int)(isSupply(connector.qmdTypeID) ? FlowDirectionType.In : FlowDirectionType.Out);
                int swapped = (int)(isSupply(connector.qmdTypeID) ? FlowDirectionType.Out : FlowDirectionType.In);
                manager.SetFormula(direction, "if(" + side + ", " + swapped + ", " + notSwapped + ")");
                manager.AssociateElementParameterToFamilyParameter(connector.connectorElement.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM), direction);
            }
            return true;
        }

        private static bool isSupply(int qmdTypeId)
        {
            connectionPointType type = CGmModelBuilder.connectionPointIdToType(qmdTypeId);
            return type == connectionPointType.pipeSupply || type == connectionPointType.pipeSupplyHeating || type == connectionPointType.pipeSupplyCooling;
        }

        private static bool isReturn(int qmdTypeId)
        {
            connectionPointType type = CGmModelBuilder.connectionPointIdToType(qmdTypeId);
            return type == connectionPointType.pipeReturn || type == connectionPointType.pipeReturnHeating || type == connectionPointType.pipeReturnCooling;
        }

        private void disposeManaged()
        {
            disposeUnmanaged();
        }

        /// <summary>
        /// Releases the product dimensions the family holds.
        /// </summary>
        private unsafe void disposeUnmanaged()
        {
            freeProductItem(ref m_dimensions);
        }
    }
}
