/*
 * Radiator connection set family type on CPipeComponentFamily. It replaces the base no-op
 * linkConnectors with real connector linking and sets a connector swapping formula after the
 * family file is created.
 */
using System;
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CRadiatorConnectionSetFamily : CPipeComponentFamily
    {
        /// <summary>
        /// Links each non-electrical connector with a positive linkedQmdConnectorId to every
        /// connector in the same list whose qmdTypeID equals that id, when both have connector
        /// elements. Revit InvalidOperationException and ArgumentException are traced with the
        /// CFamilyBuilder::linkConnectors prefix and skipped, and other exceptions propagate. Any
        /// run that completes returns true.
        /// </summary>
        public override bool linkConnectors()
        {
            CRevFamilyConnector rfaConnector1 = default(CRevFamilyConnector);
            CRevFamilyConnector rfaConnector2 = default(CRevFamilyConnector);
            Autodesk.Revit.Exceptions.ArgumentException argumentException = null;
            Autodesk.Revit.Exceptions.InvalidOperationException invalidOperationException = null;

            foreach (CRevFamilyConnector rfaConnector1_loopVar in m_rfaNonElectricalConnectors)
            {
                rfaConnector1 = rfaConnector1_loopVar;
                // A zero or negative linkedQmdConnectorId means the connector has no partner, so
                // its inner scan is skipped.
                if (rfaConnector1.linkedQmdConnectorId > 0)
                {
                    foreach (CRevFamilyConnector rfaConnector2_loopVar in m_rfaNonElectricalConnectors)
                    {
                        rfaConnector2 = rfaConnector2_loopVar;
                        if (rfaConnector2.qmdTypeID == rfaConnector1.linkedQmdConnectorId)
                        {
                            try
                            {
                                if (rfaConnector1.connectorElement != null && rfaConnector2.connectorElement != null)
                                {
                                    rfaConnector1.connectorElement.SetLinkedConnectorElement(rfaConnector2.connectorElement);
                                }
                            }
                            catch (Autodesk.Revit.Exceptions.InvalidOperationException invalidOperationExceptionLoopVar)
                            {
                                invalidOperationException = invalidOperationExceptionLoopVar;
                                StaticUtils.traceError(
                                    rfaConnector1.connectorElement.Document.Application,
                                    "CFamilyBuilder::linkConnectors exception: " +
                                    invalidOperationException.ToString());
                            }
                            catch (Autodesk.Revit.Exceptions.ArgumentException argumentExceptionLoopVar)
                            {
                                argumentException = argumentExceptionLoopVar;
                                StaticUtils.traceError(
                                    rfaConnector1.connectorElement.Document.Application,
                                    "CFamilyBuilder::linkConnectors exception: " + argumentException.ToString());
                            }
                        }
                    }
                }
            }

            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Delegates to the base setConnectorSwappingFormula, passing the document by ref so the
        /// callee may replace the caller's reference, and returns its result. The initial true is
        /// always overwritten.
        /// </summary>
        public override unsafe bool runPostRFACreationOperations(
            ref Autodesk.Revit.DB.Document familyDocument,
            CQmodel* updatedQmodel)
        {
            bool resultOfOperation = true;
            resultOfOperation = base.setConnectorSwappingFormula(ref familyDocument, updatedQmodel);
            return resultOfOperation;
        }
    }
}
