/*
 * Substation family type on CPipeDeviceFamily that links paired connectors, keeps every connector,
 * and frees its native 2D symbol model when disposed. Dispose with A_0 true calls cleanMagiSymbols
 * before base.Dispose(true), which sits in a finally block. With A_0 false it goes straight to
 * base.Dispose(false), so the symbol is freed only on the disposing path.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;
using System;

namespace Welvidor.RevitCommonUtils
{
    public class CSubstationFamily : CPipeDeviceFamily
    {
        protected CPipeConnectionInfo m_pipeConnectionInfo;

        /// <summary>
        /// Frees the 2D symbol model only when m_mcs2Dsymbol is non-null, passing 1 as the second
        /// argument. GC.KeepAlive holds this instance reachable until the native call has finished.
        /// </summary>
        unsafe void cleanMagiSymbols()
        {
            if (m_mcs2Dsymbol != null)
            {
                //cleaning 2D symbol
                void* junkPtr = NativeMethods.deleteSymbolModel(m_mcs2Dsymbol, 1);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns false for every connector type id, so no connector is skipped.
        /// </summary>
        public override bool skipConnector(int qmdConnectorTypeId)
        {
            bool skip = false;
            return skip;
        }

        /// <summary>
        /// Uses the same pairing as the other linkConnectors overrides: for each connector with a
        /// positive linkedQmdConnectorId, every connector whose qmdTypeID equals it is linked when
        /// both elements exist. Example: a connector linked to 351 is linked to one of type 351.
        /// Revit InvalidOperationException and ArgumentException are traced with the CFamilyBuilder
        /// prefix and the scan continues. The result is true however many links succeeded.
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
                                Welvidor.RevitCommonUtils.StaticUtils.traceError(
                                    rfaConnector1.connectorElement.Document.Application,
                                    "CFamilyBuilder::linkConnectors exception: " +
                                    invalidOperationException.ToString());
                            }
                            catch (Autodesk.Revit.Exceptions.ArgumentException argumentExceptionLoopVar)
                            {
                                argumentException = argumentExceptionLoopVar;
                                Welvidor.RevitCommonUtils.StaticUtils.traceError(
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

        protected override void Dispose(bool A_0)
        {
            if (A_0)
            {
                try
                {
                    // dispose managed object
                    cleanMagiSymbols();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
