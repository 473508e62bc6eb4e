/*
 * Water mixing valve family type whose connectorInfo override sorts connectors into primary and
 * secondary circuits using only their qmd type id. Dispose follows the usual managed/unmanaged
 * split, with base.Dispose in a finally block.
 */
using System;
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CWaterMixingValveFamily : CProductFamily
    {
        /// <summary>
        /// Builds a new CConnectorInfo on each call: the qmd type id is copied, connectorIndex
        /// becomes id, qpdFunctionId, qpdSubItemId and qpdSystemId are 0, and all flags start
        /// false. Ids 421 and 441, the first ids of the waterCold and waterHot ranges in
        /// CGmModelBuilder.connectionPointIdToType, mark the primary circuit, and 442–459 mark the
        /// secondary. Example: 441 is primary, 445 is secondary, and 422 or 460 is neither.
        /// </summary>
        protected override CConnectorInfo connectorInfo(CRevFamilyConnector rfaConnector, int connectorIndex)
        {
            CConnectorInfo resultOfOperation = null;
            resultOfOperation = new CConnectorInfo();
            resultOfOperation.qmdConnectorId = rfaConnector.qmdTypeID;
            resultOfOperation.qpdFunctionId = 0;
            resultOfOperation.qpdSubItemId = 0;
            resultOfOperation.qpdSystemId = 0;
            resultOfOperation.isCooling = false;
            resultOfOperation.isHeating = false;
            resultOfOperation.id = connectorIndex;
            resultOfOperation.isPrimaryCircuit = false;
            resultOfOperation.isSecondaryCircuit = false;
            if (rfaConnector.qmdTypeID == 421 || rfaConnector.qmdTypeID == 441)
            {
                resultOfOperation.isPrimaryCircuit = true;
                resultOfOperation.isSecondaryCircuit = false;
            }
            else if (rfaConnector.qmdTypeID >= 442 && rfaConnector.qmdTypeID <= 459)
            {
                resultOfOperation.isPrimaryCircuit = false;
                resultOfOperation.isSecondaryCircuit = true;
            }
            GC.KeepAlive(this);
            return resultOfOperation;
        }

        protected override void Dispose(bool A_0)
        {
            if (A_0)
            {
                try
                {
                    disposeManaged();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    disposeUnmanaged();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
