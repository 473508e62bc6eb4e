/*
 * Family type for a CPluginAhu unit that exposes its GM model pointer, an XPath navigator over an
 * XML block and a map of connector parameter names. linkConnectors pairs non-electrical family
 * connectors by id and links their Revit connector elements, logging Revit argument and
 * invalid-operation errors instead of failing. addDocumentToFamilyParams turns a URL document
 * entry into a new family parameter and appends it to m_familyParams.
 */
using System;
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Xml.XPath;
using Welvidor.RevitCommonUtils.Plugins;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPluginAhuFamily : CProductFamily
    {
        protected System.Xml.XPath.XPathNavigator m_xmlBlock;
        protected Dictionary<int, string> m_connectorParamNames;
        protected CPluginAhu m_unit;

        public unsafe CGmModel* gmModel
        {
            get { return this.m_gmModel; }
        }

        public System.Xml.XPath.XPathNavigator xmlBlock
        {
            get { return this.m_xmlBlock; }
        }

        public Dictionary<int, string> connectorParamNames
        {
            get { return this.m_connectorParamNames; }
        }

        /// <summary>
        /// For each connector with a positive linkedQmdConnectorId, the inner loop scans the whole
        /// list for connectors whose qmdTypeID equals that id. The cost therefore grows with the
        /// square of the list length, and a match on the connector itself is not excluded. Example:
        /// a connector linked to 321 and a connector of type 321 get their elements linked.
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
                                // A pair where either side has no connector element is skipped
                                // without a log entry.
                                if (rfaConnector1.connectorElement != null && rfaConnector2.connectorElement != null)
                                {
                                    rfaConnector1.connectorElement.SetLinkedConnectorElement(rfaConnector2.connectorElement);
                                }
                            }
                            catch (Autodesk.Revit.Exceptions.InvalidOperationException invalidOperationExceptionLoopVar)
                            {
                                // Only these two Revit exception types are caught and traced,
                                // after which the scan moves on; any other exception leaves the
                                // method.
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
            // Returns true however many links succeeded.
            return true;
        }


        /// <summary>
        /// Only a document whose type equals "url" exactly, case-sensitive, is used; any other type
        /// adds nothing, and a null doc or doc.type throws. The description, stripped of characters
        /// Revit rejects, becomes the parameter name, and doc.value becomes the value bound for the
        /// family's builtInCategory.
        /// </summary>
        protected void addDocumentToFamilyParams(CAhuDocument doc)
        {
            CFamilyParamDef newParam = null;
            string name = null;
            if (doc.type.Equals("url"))
            {
                name = doc.description;
                StaticUtils.RemoveIllegalRevitCharacters(ref name);
                newParam = new CFamilyParamDef(
                       name,
                       FParameterType.GetId("URL"),
                       FBuiltInParameterGroup.GetId("PG_DATA"));
                newParam.categoryBindings.Add(
                    new CCategoryBinding(builtInCategory, false, false, doc.value, ""));
                m_familyParams.Add(newParam);
            }
            GC.KeepAlive(this);
        }
    }
}
