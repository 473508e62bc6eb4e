/*
 * Checks a family document against a source model held in native memory. Each source solid,
 * connection point, sub-model reference and copy array is matched to the Revit element whose
 * extended storage holds the same id under QmdPrimitiveId. Lengths, sketch curves, sweep paths,
 * connector shape and size, and host planes are then compared within fixed tolerances. The public
 * compare methods walk the native linked lists one node at a time and pass each node to a per-kind
 * helper, which writes mismatches into the COperationResult kept in m_result. The helpers share
 * m_failedQmdPrimitives across calls on one instance, so an id reported by one check is not
 * reported again by a later check that uses the same map. compareConnectors takes no result, so it
 * writes into the one stored by an earlier compareSolids, compareNestedInstances or compareArrays
 * call, and one of those must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MagiQCore;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitAPI.Geometry;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
    public partial class CQmdRfaGeometryComparer : IDisposable
    {
        /// <summary>
        /// Result object from the last compare call that took one; every helper that adds a message
        /// writes through this field, not through a parameter.
        /// </summary>
        private COperationResult m_result;
        /// <summary>
        /// Native source model given to the constructor; every list walk in this class starts from
        /// it through the QmrNative first-item calls.
        /// </summary>
        private unsafe CQmodelRfa* m_qmr;
        /// <summary>
        /// Family being checked; element searches, parameter reads and the current type name shown
        /// in messages all come from this document.
        /// </summary>
        private Document m_familyDocument;
        /// <summary>
        /// Revit forms of each kind, rebuilt at the start of compareSolids and read by the matching
        /// compare helper; each list is null when the element search returned null.
        /// </summary>
        private List<GenericForm> m_extrusionSet;
        private List<GenericForm> m_blendSet;
        private List<GenericForm> m_revolveSet;
        private List<GenericForm> m_sweepSet;
        /// <summary>
        /// Connector elements, rebuilt by compareConnectors on every call and searched once for
        /// each source connection point.
        /// </summary>
        private List<ConnectorElement> m_connectorSet;
        /// <summary>
        /// Blend length shared between getBlendData and the blend overload of comapareLength; it
        /// holds whatever the most recently processed blend left in it.
        /// </summary>
        private double m_qmrSolidLen;
        /// <summary>
        /// Ids of source primitives already reported, so each one gives at most one message. Solid,
        /// profile, connector and sub-model ids share this one map, so equal numbers from different
        /// kinds hide one another.
        /// </summary>
        private Dictionary<int, string> m_failedQmdPrimitives;
        private unsafe HWND__* m_hwnd;
        /// <summary>
        /// Text of the most recent error or warning; each new message overwrites it and nothing
        /// clears it.
        /// </summary>
        private string m_lastError;

        /// <summary>
        /// Only stores the inputs and creates the empty reported-id map; the Revit element lists
        /// and m_result stay unset until a compare method fills them.
        /// </summary>
        public unsafe CQmdRfaGeometryComparer(CQmodelRfa* qmodelRfa, Document familyDocument)
        {
            m_familyDocument = familyDocument;
            m_qmr = qmodelRfa;
            m_failedQmdPrimitives = new Dictionary<int, string>();
        }
        /// <summary>
        /// The release step runs only when called with true, which is what the public Dispose
        /// passes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                releaseResources();
            }
        }

        private void releaseResources()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // Follows the usual dispose pattern, telling the runtime that no finalizer work
            // remains for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs every solid check for the source model and always returns true, so the outcome is
        /// read only from the messages in results. A solid type that none of the cases names falls
        /// through the switch with no message and no check.
        /// </summary>
        public unsafe bool compareSolids(ref COperationResult results)
        {
            // The walk follows the native linked list; getNextSolid returning null ends it, and an
            // empty model gives no messages at all.
            CQmrSolid* solid = QmrNative.getFirstSolid(m_qmr);
            string text = null;
            // The Revit solid lists are collected once per call to this method and then searched
            // for each source solid by id.
            m_extrusionSet = getRfaSolidElements(typeof(Extrusion));
            m_blendSet = getRfaSolidElements(typeof(Blend));
            m_revolveSet = getRfaSolidElements(typeof(Revolution));
            m_sweepSet = getRfaSolidElements(typeof(Sweep));
            // Messages are added to this stored result, which the caller passes in by reference;
            // every compare call must set it first.
            m_result = results;
            while (solid != null)
            {
                switch (QmrNative.getSolidType(solid))
                {
                    case CQmrSolid.solidTypeId.solid_Extrusion:
                        compareExtrusion(solid);
                        break;
                    case CQmrSolid.solidTypeId.solid_Blend:
                        compareBlend(solid);
                        break;
                    case CQmrSolid.solidTypeId.solid_Revolve:
                        compareRevolve(solid);
                        break;
                    case CQmrSolid.solidTypeId.solid_Sweep:
                        compareSweep(solid);
                        break;
                    // Swept blends are only listed with a warning and not compared.
                    case CQmrSolid.solidTypeId.solid_SweptBlend:
                        {
                            // The swept blend warning is added each time without looking at or
                            // writing m_failedQmdPrimitives, so it repeats whenever this method
                            // runs again.
                            int solidId = QmrNative.getSolidId(solid);
                            text = "QMD SweptBlend: " + solidId;
                            m_result.addMessage(COperationResultMessage.MessageType.Warning, text, "Swept blend testing not supported");
                            break;
                        }
                }

                solid = QmrNative.getNextSolid(solid);
            }

            return true;
        }

        /// <summary>
        /// Stores results for the helpers, then hands each sub-model reference in list order to
        /// compareSubModelReference; the return value is always true.
        /// </summary>
        public unsafe bool compareNestedInstances(ref COperationResult results)
        {
            m_result = results;
            CQmrSubmodelRef* subModelRef = QmrNative.getFirstSubmodelRef(m_qmr);
            while (subModelRef != null)
            {
                compareSubModelReference(subModelRef);
                subModelRef = QmrNative.getNextSubmodelRef(subModelRef);
            }

            return true;
        }

        /// <summary>
        /// Walks the copy arrays in list order; the return value is always true, whatever the
        /// helpers report.
        /// </summary>
        public unsafe bool compareArrays(ref COperationResult results)
        {
            m_result = results;
            CQmrCopyArray* copyArray = QmrNative.getFirstCopyArray(m_qmr);
            while (copyArray != null)
            {
                // Only direct and sector arrays are handled; any other array type is passed over
                // without a message.
                if (QmrNative.getCopyArrayType(copyArray) == CQmrCopyArray.arrayTypeId.copyArray_Direct)
                {
                    compareDirectCopyArray(copyArray);
                }
                else if (QmrNative.getCopyArrayType(copyArray) == CQmrCopyArray.arrayTypeId.copyArray_Sector)
                {
                    compareSectorCopyArray(copyArray);
                }

                copyArray = QmrNative.getNextCopyArray(copyArray);
            }

            return true;
        }

        /// <summary>
        /// The connector list is searched again for each source point, so the work grows with the
        /// number of points times the number of connectors. Messages go into the result stored by
        /// an earlier compare call, because this method takes none.
        /// </summary>
        public unsafe bool compareConnectors()
        {
            CQmrConnectionPoint* connectionPoint = QmrNative.getFirstConnectionPoint(m_qmr);
            ConnectorElement connectorElement = null;
            string text = null;
            m_connectorSet = getRfaConnectorElements();
            while (connectionPoint != null)
            {
                // Connection points that have no connector on the Revit side are skipped, not
                // reported as missing.
                if (!CQmdToRfaConnectorManager.connectorExist(m_qmr, connectionPoint))
                {
                    connectionPoint = QmrNative.getNextConnectionPoint(connectionPoint);
                    continue;
                }

                // The short id is turned into its decimal text to match the stored value; for
                // example id 215 looks for QmdPrimitiveId "215", and a stored "0215" would not
                // match.
                short connectorId = QmrNative.getConnectionPointId(connectionPoint);
                connectorElement = getConnectorElement(connectorId.ToString(), m_connectorSet);
                if (connectorElement != null)
                {
                    compareConnector(connectionPoint, connectorElement);
                }
                else if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getConnectionPointId(connectionPoint)))
                {
                    connectorId = QmrNative.getConnectionPointId(connectionPoint);
                    text = "QMD Connector: " + connectorId;
                    m_lastError = "Qmd connector is not found in Rfa";
                    m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                    m_failedQmdPrimitives[QmrNative.getConnectionPointId(connectionPoint)] = "Failed";
                }
                else
                {
                    // Writing the key again leaves the entry as it was; only the first sighting of
                    // an id adds a message.
                    m_failedQmdPrimitives[QmrNative.getConnectionPointId(connectionPoint)] = "Failed";
                }

                connectionPoint = QmrNative.getNextConnectionPoint(connectionPoint);
            }

            return true;
        }

        /// <summary>
        /// Each found element is cast to GenericForm, which holds for the extrusion, blend,
        /// revolution and sweep types passed in by compareSolids.
        /// </summary>
        private List<GenericForm> getRfaSolidElements(Type classType)
        {
            List<GenericForm> solidElements = null;
            // Returns null, not an empty list, when the element search gives null, and
            // getSolidElement then fails on that null list.
            List<Element> elements = CElementIter.findElements(m_familyDocument, classType);
            if (elements != null)
            {
                solidElements = new List<GenericForm>();
                foreach (Element element in elements)
                {
                    solidElements.Add((GenericForm)element);
                }

                return solidElements;
            }

            return null;
        }

        /// <summary>
        /// A linear search in list order; if two Revit forms carry the same id, the first one wins
        /// and the later ones are never compared.
        /// </summary>
        private GenericForm getSolidElement(string qmdPrimitiveId, List<GenericForm> solidElements)
        {
            foreach (GenericForm solidElement in solidElements)
            {
                if (hasQmdPrimitiveId(qmdPrimitiveId, solidElement))
                {
                    return solidElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first matching element as a FamilyInstance, so a matching element of another
        /// kind gives null.
        /// </summary>
        private FamilyInstance getFamilyInstance(string qmdPrimitiveId)
        {
            // Nested instances are searched only among instances of the family's own category.
            List<Element> elements = CElementIter.findElementInstances(m_familyDocument, ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id));
            foreach (Element element in elements)
            {
                if (hasQmdPrimitiveId(qmdPrimitiveId, element))
                {
                    return element as FamilyInstance;
                }
            }

            return null;
        }

        private LinearArray getLinearArray(string qmdPrimitiveId)
        {
            // The search covers every linear array in the family and returns the first whose
            // stored id equals the given text.
            List<LinearArray> linearArrays = ElementIterGeneric.Elements<LinearArray>(m_familyDocument);
            foreach (LinearArray linearArray in linearArrays)
            {
                if (hasQmdPrimitiveId(qmdPrimitiveId, linearArray))
                {
                    return linearArray;
                }
            }

            return null;
        }

        /// <summary>
        /// A Revit element is tied to a source primitive only by the QmdPrimitiveId value kept in
        /// its extended storage; an element without that value never matches.
        /// </summary>
        private bool hasQmdPrimitiveId(string qmdPrimitiveId, Element elem)
        {
            // The stored value is read fresh for every element on every search, so the cost of a
            // lookup grows with the number of elements searched.
            ElementSettings elementSettings = new ElementSettings(elem, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));
            string value = elementSettings.GetValue("QmdPrimitiveId");
            // The match is an exact, case-sensitive string equality, so an empty or missing stored
            // value never matches, even when the searched id is also empty.
            if (!string.IsNullOrEmpty(value) && qmdPrimitiveId == value)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as one curve in any loop of the sketch matches, so the curve may
        /// sit in any loop and duplicates in the sketch do no harm. Full circles use their own test
        /// because their start and end points coincide, so the end-point test cannot place them.
        /// </summary>
        private bool isQmdCurveInRfaSketch(Curve qmrCurve, CurveArrArray profile)
        {
            bool isFullCircle = false;
            int matchingArcCount = 0;
            Arc qmrArc = qmrCurve as Arc;
            // An arc whose length divided by its radius is 2π within 1E-05 is treated as a full
            // circle. Example: radius 0.5 ft, length 3.14159 ft gives 6.28318, so the circle
            // branch is used.
            if (qmrArc != null && Math.Abs(qmrArc.Length / qmrArc.Radius - Math.PI * 2.0) < 1E-05)
            {
                isFullCircle = true;
            }

            // Loops are searched in sketch order, and within each loop curves are searched in
            // curve order.
            foreach (CurveArray curveArray in profile)
            {
                foreach (Curve curve in curveArray)
                {
                    if (!isFullCircle)
                    {
                        // Curves of different kinds never match, so a line is not compared with an
                        // arc that happens to share its end points.
                        if (qmrCurve.GetType().Name != curve.GetType().Name)
                        {
                            continue;
                        }

                        // Start and end may match either end of the sketch curve, so a reversed
                        // curve still counts as found; the midpoint must match at the same
                        // parameter, which tells an arc from its mirror between the same end
                        // points. The tolerance is 0.003 ft, about 0.9 mm.
                        bool startMatches = qmrCurve.Evaluate(0.0, normalized: true).DistanceTo(curve.Evaluate(0.0, normalized: true)) < 0.003 || qmrCurve.Evaluate(0.0, normalized: true).DistanceTo(curve.Evaluate(1.0, normalized: true)) < 0.003;
                        bool endMatches = qmrCurve.Evaluate(1.0, normalized: true).DistanceTo(curve.Evaluate(0.0, normalized: true)) < 0.003 || qmrCurve.Evaluate(1.0, normalized: true).DistanceTo(curve.Evaluate(1.0, normalized: true)) < 0.003;
                        bool midMatches = qmrCurve.Evaluate(0.5, normalized: true).DistanceTo(curve.Evaluate(0.5, normalized: true)) < 0.003;
                        if (startMatches && endMatches && midMatches)
                        {
                            return true;
                        }
                    }
                    else if (curveArray.Size == 2)
                    {
                        Arc rfaArc = curve as Arc;
                        if (rfaArc != null && qmrArc.Center.DistanceTo(rfaArc.Center) < 0.003 && Math.Abs(qmrArc.Radius - rfaArc.Radius) < 0.003)
                        {
                            matchingArcCount++;
                            if (matchingArcCount == 2)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gives null rather than an empty list when the search returns null; otherwise it casts
        /// every found element to ConnectorElement.
        /// </summary>
        private List<ConnectorElement> getRfaConnectorElements()
        {
            List<ConnectorElement> connectorElements = null;
            List<Element> elements = CElementIter.findElements(m_familyDocument, typeof(ConnectorElement));
            if (elements != null)
            {
                connectorElements = new List<ConnectorElement>();
                foreach (Element element in elements)
                {
                    connectorElements.Add((ConnectorElement)element);
                }

                return connectorElements;
            }

            return null;
        }

        /// <summary>
        /// Applies the same stored-id rule as hasQmdPrimitiveId, but over the connector list; the
        /// first match in list order is returned.
        /// </summary>
        private ConnectorElement getConnectorElement(string qmdPrimitiveId, List<ConnectorElement> connectorElements)
        {
            foreach (ConnectorElement connectorElement in connectorElements)
            {
                ElementSettings elementSettings = new ElementSettings(connectorElement, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));
                string value = elementSettings.GetValue("QmdPrimitiveId");
                if (!string.IsNullOrEmpty(value) && qmdPrimitiveId == value)
                {
                    return connectorElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses which checks to run for a matched connector from its source id alone; the checks
        /// report through m_result, and this method always returns true. Examples: id 150 returns
        /// at once, 250 and 450 get all four checks, 750 and 850 get position only, and 950 returns
        /// at once.
        /// </summary>
        private unsafe bool compareConnector(CQmrConnectionPoint* qmdConnector, ConnectorElement connectorElement)
        {
            int connectorId = QmrNative.getConnectionPointId(qmdConnector);
            // Connector ids below 200 and from 900 up are not checked. From 200 to 699 position,
            // direction, shape and size are compared; from 700 to 899 only the position.
            if (connectorId < 200)
            {
                return true;
            }

            if (connectorId < 300)
            {
                comparePosition(qmdConnector, connectorElement);
                compareDirection(qmdConnector, connectorElement);
                compareShapeAndSize(qmdConnector, connectorElement);
            }
            else if (connectorId < 700)
            {
                comparePosition(qmdConnector, connectorElement);
                compareDirection(qmdConnector, connectorElement);
                compareShapeAndSize(qmdConnector, connectorElement);
            }
            else if (connectorId < 800)
            {
                comparePosition(qmdConnector, connectorElement);
            }
            else
            {
                if (connectorId >= 900)
                {
                    return true;
                }

                comparePosition(qmdConnector, connectorElement);
            }

            return true;
        }

        /// <summary>
        /// Revit keeps connector sizes in feet; the factor 304.8 turns them into millimetres, so
        /// the source sizes are taken to be in millimetres and the tolerance is 0.8 mm. A
        /// connection that is neither round nor rectangular gets no shape or size check, and the
        /// return value is always true.
        /// </summary>
        private unsafe bool compareShapeAndSize(CQmrConnectionPoint* qmrConnector, ConnectorElement connectorElement)
        {
            string text = null;
            if (QmrNative.isRoundConnection(qmrConnector))
            {
                if (connectorElement.Shape != ConnectorProfileType.Round)
                {
                    short connectorId = QmrNative.getConnectionPointId(qmrConnector);
                    long elementId = ElemId.GetValue(connectorElement.Id);
                    text = "RFA Connector: " + elementId + ", QMD Connector: " + connectorId;
                    if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getConnectionPointId(qmrConnector)))
                    {
                        m_lastError = "Rfa connector shape is different than qmd connector shape";
                        m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                        m_failedQmdPrimitives[QmrNative.getConnectionPointId(qmrConnector)] = "Failed";
                    }
                    else
                    {
                        m_failedQmdPrimitives[QmrNative.getConnectionPointId(qmrConnector)] = "Failed";
                    }
                }
                else if (Math.Abs(QmrNative.getConnectionDiameter(qmrConnector) - connectorElement.Radius * 2.0 * 304.8) > 0.8)
                {
                    if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getConnectionPointId(qmrConnector)))
                    {
                        short connectorId = QmrNative.getConnectionPointId(qmrConnector);
                        long elementId = ElemId.GetValue(connectorElement.Id);
                        text = "RFA Connector: " + elementId + ", QMD Connector: " + connectorId;
                        m_lastError = "Rfa connector size is different than qmd connector size";
                        m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                        m_failedQmdPrimitives[QmrNative.getConnectionPointId(qmrConnector)] = "Failed";
                    }
                    else
                    {
                        m_failedQmdPrimitives[QmrNative.getConnectionPointId(qmrConnector)] = "Failed";
                    }
                }
            }
            else if (QmrNative.isRectangularConnection(qmrConnector))
            {
                // This rectangular shape mismatch is reported every time and does not mark the id
                // as failed, unlike the round case.
                if (connectorElement.Shape != ConnectorProfileType.Rectangular)
                {
                    short connectorId = QmrNative.getConnectionPointId(qmrConnector);
                    long elementId = ElemId.GetValue(connectorElement.Id);
                    text = "RFA Connector: " + elementId + ", QMD Connector: " + connectorId;
                    m_result.addMessage(COperationResultMessage.MessageType.Error, text, "Rfa connector shape is different than qmd connector shape");
                }
                else if (Math.Abs(QmrNative.getConnectionWidth(qmrConnector) - connectorElement.Width * 304.8) > 0.8 || Math.Abs(QmrNative.getConnectionHeight(qmrConnector) - connectorElement.Height * 304.8) > 0.8)
                {
                    if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getConnectionPointId(qmrConnector)))
                    {
                        short connectorId = QmrNative.getConnectionPointId(qmrConnector);
                        long elementId = ElemId.GetValue(connectorElement.Id);
                        text = "RFA Connector: " + elementId + ", QMD Connector: " + connectorId;
                        m_lastError = "Rfa connector size is different than qmd connector size";
                        m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                        m_failedQmdPrimitives[QmrNative.getConnectionPointId(qmrConnector)] = "Failed";
                    }
                    else
                    {
                        m_failedQmdPrimitives[QmrNative.getConnectionPointId(qmrConnector)] = "Failed";
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up the Revit extrusion by the solid id text; when one is found, the length and
        /// then the profile are checked. A solid that is not found gets an error the first time its
        /// id is seen. The return value is always true.
        /// </summary>
        private unsafe bool compareExtrusion(CQmrSolid* qmrSolid)
        {
            GenericForm solidElement = null;
            string text = null;
            int solidId = QmrNative.getSolidId(qmrSolid);
            // The search reads m_extrusionSet, so compareSolids must have filled it before this
            // runs.
            solidElement = getSolidElement(solidId.ToString(), m_extrusionSet);
            if (solidElement != null)
            {
                comapareLength(qmrSolid, solidElement as Extrusion);
                comapareProfile(qmrSolid, solidElement as Extrusion);
            }
            else if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getSolidId(qmrSolid)))
            {
                solidId = QmrNative.getSolidId(qmrSolid);
                text = "QMD Ext: " + solidId;
                m_lastError = "Qmd extrusion is not found in Rfa";
                m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
            }
            else
            {
                m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
            }

            return true;
        }

        private unsafe bool comapareLength(CQmrSolid* qmrSolid, Blend blend)
        {
            string text = null;
            // The blend length is read from m_qmrSolidLen, which getBlendData fills, not from the
            // solid itself; compareBlend calls getBlendData before this method for that reason.
            // The value is in feet and is turned into millimetres by 304.8.
            double qmdLength = m_qmrSolidLen * 304.8;
            // Revit keeps lengths in feet; multiplying by 304.8 gives millimetres, so the
            // tolerance below is 0.8 mm. Example: start 0 ft, end 0.5 ft gives 152.4 mm.
            double rfaLength = Math.Abs(blend.get_Parameter(BuiltInParameter.BLEND_END_PARAM).AsDouble() - blend.get_Parameter(BuiltInParameter.BLEND_START_PARAM).AsDouble()) * 304.8;
            // A difference above 0.8 mm is only a warning, and each primitive id is reported once
            // because the id goes into m_failedQmdPrimitives.
            if (Math.Abs(qmdLength - rfaLength) > 0.8)
            {
                if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getSolidId(qmrSolid)))
                {
                    long elementId = ElemId.GetValue(blend.Id);
                    int solidId = QmrNative.getSolidId(qmrSolid);
                    // The message names the family's current type, whose parameter values the
                    // element reports when read, since lengths can differ from one type to
                    // another.
                    text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA Blend: " + elementId + ", QMD Blend: " + solidId;
                    m_lastError = "Rfa blend length is different than qmd blend length";
                    m_result.addMessage(COperationResultMessage.MessageType.Warning, text, m_lastError);
                    m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
                }
                else
                {
                    m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
                }
            }

            return true;
        }

        private unsafe bool comapareLength(CQmrSolid* qmrSolid, Extrusion extrusion)
        {
            string text = null;
            // Unlike the blend case, the source extrusion length is used as it stands, with no
            // 304.8 factor, so it is taken to be in millimetres already.
            double qmdLength = QmrNative.getSolidLength(qmrSolid);
            double rfaLength = Math.Abs(extrusion.get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM).AsDouble() - extrusion.get_Parameter(BuiltInParameter.EXTRUSION_START_PARAM).AsDouble()) * 304.8;
            // Example: a source length of 152 mm against Revit start 0 ft and end 0.5 ft (152.4
            // mm) differs by 0.4 mm and passes; against 0.51 ft (155.45 mm) it differs by 3.45 mm
            // and gives a warning.
            if (Math.Abs(qmdLength - rfaLength) > 0.8)
            {
                if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getSolidId(qmrSolid)))
                {
                    long elementId = ElemId.GetValue(extrusion.Id);
                    int solidId = QmrNative.getSolidId(qmrSolid);
                    text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA Ext: " + elementId + ", QMD Ext: " + solidId;
                    m_lastError = "Rfa extrusion length is different than qmd extrusion length";
                    m_result.addMessage(COperationResultMessage.MessageType.Warning, text, m_lastError);
                    m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
                }
                else
                {
                    m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
                }
            }

            return true;
        }

        /// <summary>
        /// Each source profile id of the solid is rebuilt as Revit curves, then every rebuilt curve
        /// is looked for in the matching blend sketch. A solid with no profile ids checks nothing.
        /// A new converter object is built for each profile.
        /// </summary>
        private unsafe bool comapareProfile(CQmrSolid* qmrSolid, Blend blend)
        {
            CQmrProfileCurve* profileCurve = null;
            CRfaProfile rfaProfile = null;
            CQmdToRfaProfile qmdToRfaProfile = null;
            CurveArrArray rfaSketchProfile = null;
            XYZ bottomOrigin = null;
            XYZ topOrigin = null;
            XYZ topNormal = null;
            string text = null;
            int profileIndex = 0;
            while (profileIndex < QmrNative.getIdCount(QmrNative.getSolidProfileIds(qmrSolid)))
            {
                profileCurve = QmrNative.findProfileCurve(m_qmr, QmrNative.getIdAt(QmrNative.getSolidProfileIds(qmrSolid), profileIndex));
                qmdToRfaProfile = new CQmdToRfaProfile(m_familyDocument, m_qmr, ignoreRectangleCenter: true);
                // The rebuilt profile supplies the curves by loop together with the origin and
                // normal that the top profile move below relies on.
                rfaProfile = qmdToRfaProfile.createRfaProfile(QmrNative.getIdAt(QmrNative.getSolidProfileIds(qmrSolid), profileIndex));
                // Only profiles 0 and 1 are mapped to the bottom and top sketch; any later profile
                // is compared against whichever sketch was set last.
                switch (profileIndex)
                {
                    case 0:
                        rfaSketchProfile = blend.BottomProfile;
                        bottomOrigin = rfaProfile.origin;
                        break;
                    case 1:
                        rfaSketchProfile = blend.TopProfile;
                        topOrigin = rfaProfile.origin;
                        topNormal = rfaProfile.normal;
                        break;
                }

                CurveArrArray qmdProfile = new CurveArrArray();
                if (profileIndex == 1)
                {
                    // The top profile is built in the source model's own place, while Revit holds
                    // the blend's top sketch at the bottom level; it is moved back by the blend
                    // height along the line from the bottom origin to its projection on the top
                    // plane before it is compared.
                    double blendHeight = Math.Abs(blend.get_Parameter(BuiltInParameter.BLEND_END_PARAM).AsDouble() - blend.get_Parameter(BuiltInParameter.BLEND_START_PARAM).AsDouble());
                    // Example: blend height 1 ft, top origin (0,0,1), normal along Z, bottom
                    // origin (0,0,0). The projection is (0,0,1) and the direction is (0,0,1), so
                    // every top curve is moved by (0,0,-1) down to z = 0.
                    Plane topPlane = PlaneExtension.Create(topNormal, topOrigin);
                    XYZ projectedOrigin = CQmdToRfaUtils.projectToPlane(topPlane, bottomOrigin);
                    // If the bottom origin already lies on the top plane this vector has zero
                    // length, and the direction cannot be used.
                    XYZ direction = projectedOrigin.Subtract(bottomOrigin).Normalize();
                    Transform transform = Transform.CreateTranslation(direction.Multiply(-blendHeight));
                    foreach (CurveArray curveArray in rfaProfile.profileByList)
                    {
                        CurveArray movedCurves = new CurveArray();
                        foreach (Curve curve in curveArray)
                        {
                            movedCurves.Append(curve.CreateTransformed(transform));
                        }

                        qmdProfile.Append(movedCurves);
                    }
                }
                else
                {
                    // Profiles other than the top are compared where they were built, using the
                    // converter's own curve lists.
                    qmdProfile = rfaProfile.profileByList;
                }

                foreach (CurveArray curveArray in qmdProfile)
                {
                    foreach (Curve curve in curveArray)
                    {
                        // A closed circle or ellipse curve is skipped, since it is not checked
                        // curve by curve against the sketch.
                        if ((QmrNative.isCircleProfile(profileCurve) || QmrNative.isEllipseProfile(profileCurve)) && curve.IsCyclic)
                        {
                            continue;
                        }

                        if (!isQmdCurveInRfaSketch(curve, rfaSketchProfile))
                        {
                            // Keyed by the profile curve id, not the solid id, so a profile shared
                            // by several solids is reported only once in the run.
                            if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getProfileCurveId(profileCurve)))
                            {
                                int profileCurveId = QmrNative.getProfileCurveId(profileCurve);
                                int solidId = QmrNative.getSolidId(qmrSolid);
                                long elementId = ElemId.GetValue(blend.Id);
                                text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA Blend: " + elementId + ", QMD Blend: " + solidId + ", QMD Profile: " + profileCurveId;
                                m_lastError = "Rfa profile is different than Qmd profile";
                                m_result.addMessage(COperationResultMessage.MessageType.Warning, text, m_lastError);
                                m_failedQmdPrimitives[QmrNative.getProfileCurveId(profileCurve)] = "Failed";
                            }
                            else
                            {
                                m_failedQmdPrimitives[QmrNative.getProfileCurveId(profileCurve)] = "Failed";
                            }
                        }
                    }
                }

                profileIndex++;
            }

            return true;
        }

        /// <summary>
        /// Builds each source profile of the solid as Revit curves and looks for every curve in the
        /// extrusion sketch; the same id keying as the blend overload limits each profile to one
        /// warning. The return value is always true.
        /// </summary>
        private unsafe bool comapareProfile(CQmrSolid* qmrSolid, Extrusion extrusion)
        {
            CQmrProfileCurve* profileCurve = null;
            CurveArrArray rfaSketchProfile = null;
            CurveArrArray qmdProfile = null;
            CQmdToRfaProfile qmdToRfaProfile = null;
            CRfaProfile rfaProfile = null;
            XYZ normal = null;
            string text = null;
            // The sketch profile is read once, and every source profile is compared against all of
            // its loops, so a source curve may match a curve in any loop of the sketch.
            rfaSketchProfile = extrusion.Sketch.Profile;
            int profileIndex = 0;
            while (profileIndex < QmrNative.getIdCount(QmrNative.getSolidProfileIds(qmrSolid)))
            {
                profileCurve = QmrNative.findProfileCurve(m_qmr, QmrNative.getIdAt(QmrNative.getSolidProfileIds(qmrSolid), profileIndex));
                qmdToRfaProfile = new CQmdToRfaProfile(m_familyDocument, m_qmr, ignoreRectangleCenter: true);
                rfaProfile = qmdToRfaProfile.createRfaProfile(QmrNative.getIdAt(QmrNative.getSolidProfileIds(qmrSolid), profileIndex));
                // The offset is read in feet, the unit the translation below uses.
                double startOffset = extrusion.get_Parameter(BuiltInParameter.EXTRUSION_START_PARAM).AsDouble();
                qmdProfile = new CurveArrArray();
                // A non-zero start offset means the Revit sketch sits on its plane while the solid
                // starts away from it; the source profile is moved by the offset against the
                // sketch normal so both lie in the same place. Example: offset 0.25 ft moves every
                // curve 0.25 ft along the negated normal.
                if (startOffset != 0.0)
                {
                    normal = extrusion.Sketch.SketchPlane.GetPlane().Normal.Negate();
                    Transform transform = Transform.CreateTranslation(normal.Multiply(startOffset));
                    foreach (CurveArray curveArray in rfaProfile.profileByList)
                    {
                        CurveArray movedCurves = new CurveArray();
                        foreach (Curve curve in curveArray)
                        {
                            movedCurves.Append(curve.CreateTransformed(transform));
                        }

                        qmdProfile.Append(movedCurves);
                    }
                }
                else
                {
                    qmdProfile = rfaProfile.profileByList;
                }

                foreach (CurveArray curveArray in qmdProfile)
                {
                    foreach (Curve curve in curveArray)
                    {
                        if ((QmrNative.isCircleProfile(profileCurve) || QmrNative.isEllipseProfile(profileCurve)) && curve.IsCyclic)
                        {
                            continue;
                        }

                        if (!isQmdCurveInRfaSketch(curve, rfaSketchProfile))
                        {
                            if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getProfileCurveId(profileCurve)))
                            {
                                int profileCurveId = QmrNative.getProfileCurveId(profileCurve);
                                int solidId = QmrNative.getSolidId(qmrSolid);
                                long elementId = ElemId.GetValue(extrusion.Id);
                                text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA Ext: " + elementId + ", QMD Ext: " + solidId + ", QMD Profile: " + profileCurveId;
                                m_lastError = "Rfa profile is different than Qmd profile";
                                m_result.addMessage(COperationResultMessage.MessageType.Warning, text, m_lastError);
                                m_failedQmdPrimitives[QmrNative.getProfileCurveId(profileCurve)] = "Failed";
                            }
                            else
                            {
                                m_failedQmdPrimitives[QmrNative.getProfileCurveId(profileCurve)] = "Failed";
                            }
                        }
                    }
                }

                profileIndex++;
            }

            return true;
        }

        /// <summary>
        /// Finds the Revit blend by solid id, then checks its length and profile; when no blend is
        /// found, an error is given the first time the id is seen. The return value is always true.
        /// </summary>
        private unsafe bool compareBlend(CQmrSolid* qmrSolid)
        {
            GenericForm solidElement = null;
            string text = null;
            int solidId = QmrNative.getSolidId(qmrSolid);
            solidElement = getSolidElement(solidId.ToString(), m_blendSet);
            // The blend data is read before the found test, so m_qmrSolidLen is updated even for a
            // blend with no Revit match.
            getBlendData(qmrSolid);
            if (solidElement != null)
            {
                comapareLength(qmrSolid, solidElement as Blend);
                comapareProfile(qmrSolid, solidElement as Blend);
            }
            else if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getSolidId(qmrSolid)))
            {
                solidId = QmrNative.getSolidId(qmrSolid);
                text = "QMD Blend: " + solidId;
                m_lastError = "Qmd blend is not found in Rfa";
                m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
            }
            else
            {
                m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
            }

            return true;
        }

        /// <summary>
        /// Revolves are matched by solid id and checked by profile only, with no length or angle
        /// check here; the return value is always true.
        /// </summary>
        private unsafe bool compareRevolve(CQmrSolid* qmrSolid)
        {
            GenericForm solidElement = null;
            string text = null;
            int solidId = QmrNative.getSolidId(qmrSolid);
            solidElement = getSolidElement(solidId.ToString(), m_revolveSet);
            if (solidElement != null)
            {
                comapareProfile(qmrSolid, solidElement as Revolution);
            }
            else if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getSolidId(qmrSolid)))
            {
                solidId = QmrNative.getSolidId(qmrSolid);
                text = "QMD Revolve: " + solidId;
                m_lastError = "Qmd revolve is not found in Rfa";
                m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
            }
            else
            {
                m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
            }

            return true;
        }

        /// <summary>
        /// Sweeps are matched by solid id, then checked by profile and then by path; both checks
        /// report through m_result.
        /// </summary>
        private unsafe bool compareSweep(CQmrSolid* qmrSolid)
        {
            GenericForm solidElement = null;
            string text = null;
            int solidId = QmrNative.getSolidId(qmrSolid);
            solidElement = getSolidElement(solidId.ToString(), m_sweepSet);
            if (solidElement != null)
            {
                comapareProfile(qmrSolid, solidElement as Sweep);
                comaparePath(qmrSolid, solidElement as Sweep);
            }
            else if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getSolidId(qmrSolid)))
            {
                solidId = QmrNative.getSolidId(qmrSolid);
                text = "QMD Sweep: " + solidId;
                m_lastError = "Qmd sweep is not found in Rfa";
                m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
            }
            else
            {
                m_failedQmdPrimitives[QmrNative.getSolidId(qmrSolid)] = "Failed";
            }

            return true;
        }

        /// <summary>
        /// Sector arrays are not compared; each one gives a warning naming its item id every time
        /// this runs, with no entry in m_failedQmdPrimitives.
        /// </summary>
        private unsafe bool compareSectorCopyArray(CQmrCopyArray* copyArray)
        {
            string text = null;
            int itemId = QmrNative.getCopyArrayItemId(copyArray);
            text = "QMD sector array: " + itemId;
            m_lastError = "Validation does not support sector arrays. Please visually comapre QMD to RFA";
            m_result.addMessage(COperationResultMessage.MessageType.Warning, text, m_lastError);
            return true;
        }

        /// <summary>
        /// Checks that a nested instance is hosted, and that its host is named after the source
        /// host plane id. Example: host plane id 12 becomes "12", so a host named "12" passes and
        /// one named "Ref 12" gives an error. Both errors are keyed by the sub-model reference id,
        /// so each reference gives at most one host message.
        /// </summary>
        private unsafe bool compareHostPlane(CQmrSubmodelRef* subModelRef, FamilyInstance familyInstance)
        {
            Element host = null;
            string text = null;
            string hostPlaneName = null;
            host = familyInstance.Host;
            if (host != null)
            {
                int hostPlaneId = QmrNative.getSubmodelRefHostPlaneId(subModelRef);
                hostPlaneName = hostPlaneId.ToString();
                // The host is matched by name against the source host plane id written as text, so
                // the reference plane must be named with that number.
                if (string.Compare(host.Name, hostPlaneName) != 0 && !m_failedQmdPrimitives.ContainsKey(QmrNative.getSubmodelRefId(subModelRef)))
                {
                    int subModelRefId = QmrNative.getSubmodelRefId(subModelRef);
                    long elementId = ElemId.GetValue(familyInstance.Id);
                    text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA nested family instance: " + elementId + ", QMD : " + subModelRefId;
                    m_lastError = "RFA nested family instance host plane is different than qmd sub model hostplane";
                    m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                    m_failedQmdPrimitives[QmrNative.getSubmodelRefId(subModelRef)] = "Failed";
                }
            }
            else if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getSubmodelRefId(subModelRef)))
            {
                int subModelRefId = QmrNative.getSubmodelRefId(subModelRef);
                long elementId = ElemId.GetValue(familyInstance.Id);
                text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA nested family instance: " + elementId + ", QMD : " + subModelRefId;
                m_lastError = "RFA nested family instance host plane is not found";
                m_result.addMessage(COperationResultMessage.MessageType.Error, text, m_lastError);
                m_failedQmdPrimitives[QmrNative.getSubmodelRefId(subModelRef)] = "Failed";
            }

            return true;
        }

        /// <summary>
        /// Builds the source sweep path as Revit curves and looks for each curve in the sweep's
        /// path sketch, curve by curve. The path's profile curve is looked up only for its id,
        /// which keys the reported-id map. The return value is always true.
        /// </summary>
        private unsafe bool comaparePath(CQmrSolid* qmrSolid, Sweep sweep)
        {
            CQmrProfileCurve* pathCurve = null;
            string text = null;
            CRfaSweepPath rfaSweepPath = null;
            CQmdToRfaProfile qmdToRfaProfile = null;
            CurveArrArray rfaPath = null;
            rfaPath = sweep.PathSketch.Profile;
            int pathId = QmrNative.getSolidPathId(qmrSolid);
            pathCurve = QmrNative.findProfileCurve(m_qmr, pathId);
            qmdToRfaProfile = new CQmdToRfaProfile(m_familyDocument, m_qmr, ignoreRectangleCenter: true);
            rfaSweepPath = qmdToRfaProfile.createRfaPath(pathId);
            // Every path curve that is not found in the sweep path sketch is checked, but only the
            // first failure for the path id is reported.
            foreach (Curve curve in rfaSweepPath.curveArr)
            {
                if (isQmdCurveInRfaSketch(curve, rfaPath))
                {
                    continue;
                }

                if (!m_failedQmdPrimitives.ContainsKey(QmrNative.getProfileCurveId(pathCurve)))
                {
                    int profileCurveId = QmrNative.getProfileCurveId(pathCurve);
                    int solidId = QmrNative.getSolidId(qmrSolid);
                    long elementId = ElemId.GetValue(sweep.Id);
                    text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA Sweep: " + elementId + ", QMD Sweep: " + solidId + ", QMD Profile: " + profileCurveId;
                    m_lastError = "Rfa sweep path is different than Qmd profile";
                    m_result.addMessage(COperationResultMessage.MessageType.Warning, text, m_lastError);
                    m_failedQmdPrimitives[QmrNative.getProfileCurveId(pathCurve)] = "Failed";
                }
                else
                {
                    m_failedQmdPrimitives[QmrNative.getProfileCurveId(pathCurve)] = "Failed";
                }
            }

            return true;
        }

        /// <summary>
        /// Finds where the sweep path meets the plane of the first profile loop. The point and the
        /// normal are written to the ref arguments only when true is returned; on false they keep
        /// the caller's values. The profile loop's curves must join end to end and lie in one plane
        /// for the loop, its plane and the extrusion to be built.
        /// </summary>
        private bool getSweepRfaProfileLocation(CurveArrArray rfaProfile, CurveArrArray rfaPath, ref XYZ profileLocation, ref XYZ profileNormal)
        {
            List<Curve> profileCurves = new List<Curve>();
            foreach (CurveArray curveArray in rfaProfile)
            {
                foreach (Curve curve in curveArray)
                {
                    profileCurves.Add(curve);
                }

                // Only the first loop of the profile is used.
                break;
            }

            CurveLoop curveLoop = CurveLoop.Create(profileCurves);
            List<CurveLoop> curveLoops = new List<CurveLoop>();
            curveLoops.Add(curveLoop);
            // A one-foot extrusion of the profile loop is built so that its face in the profile
            // plane can be intersected with the path.
            Solid solid = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, curveLoop.GetPlane().Normal, 1.0);
            IntersectionResultArray intersectionResultArray = null;
            foreach (Face face in solid.Faces)
            {
                PlanarFace planarFace = face as PlanarFace;
                // Only the planar face parallel to the profile plane and lying within 1E-06 of it
                // is used, that is, the start cap.
                if (planarFace == null || curveLoop.GetPlane().Normal.CrossProduct(planarFace.FaceNormal).GetLength() >= 1E-05 || Math.Abs(CQmdToRfaUtils.distanceToPlane(curveLoop.GetPlane(), curveLoop.GetPlane().Origin, planarFace.Origin)) >= 1E-06)
                {
                    continue;
                }

                foreach (CurveArray pathCurves in rfaPath)
                {
                    foreach (Curve pathCurve in pathCurves)
                    {
                        planarFace.Intersect(pathCurve, out intersectionResultArray);
                        // The location is taken only from a single intersection point; a path
                        // curve crossing the face twice or not at all is passed over.
                        if (intersectionResultArray != null && intersectionResultArray.Size == 1)
                        {
                            IntersectionResult intersectionResult = intersectionResultArray.get_Item(0);
                            profileLocation = intersectionResult.XYZPoint;
                            profileNormal = planarFace.FaceNormal;
                            return true;
                        }
                    }

                    // Only the first path loop is searched.
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the curves of the first loop do not close back on their start. Later
        /// loops are not looked at.
        /// </summary>
        private bool isSweepPathOpen(Sketch pathSketch)
        {
            List<Curve> pathCurves = new List<Curve>();
            foreach (CurveArray curveArray in pathSketch.Profile)
            {
                foreach (Curve curve in curveArray)
                {
                    pathCurves.Add(curve);
                }

                // Only the first loop of the path sketch decides whether the path is open.
                break;
            }

            CurveLoop curveLoop = CurveLoop.Create(pathCurves);
            bool result = curveLoop.IsOpen();
            return result;
        }

        /// <summary>
        /// Fills the two member locations and the unit direction between them, and always returns
        /// true. Each member must be placed by a point, since its location is read as a
        /// LocationPoint.
        /// </summary>
        private bool getLinearArrayData(LinearArray linArray, ref XYZ firstMemberLocation, ref XYZ lastMemberLocation, ref XYZ direction)
        {
            FamilyInstance firstMember = CLinearArray.getFirstMember(linArray);
            FamilyInstance lastMember = CLinearArray.getLastMember(linArray);
            firstMemberLocation = (firstMember.Location as LocationPoint).Point;
            lastMemberLocation = (lastMember.Location as LocationPoint).Point;
            // Direction from the first to the last array member; when both members stand in the
            // same place the vector has no length.
            direction = lastMemberLocation.Subtract(firstMemberLocation).Normalize();
            return true;
        }

        /// <summary>
        /// Searches the copy arrays in list order for one whose item id equals the given sub-model
        /// reference id. On a match its data is copied into copyArrOut; on no match copyArrOut is
        /// left unchanged and false is returned.
        /// </summary>
        private unsafe bool isUsedByCopyArray(int subModelRefId, CQmrCopyArray* copyArrOut)
        {
            CQmrCopyArray* copyArray = QmrNative.getFirstCopyArray(m_qmr);
            while (copyArray != null)
            {
                if (QmrNative.getCopyArrayItemId(copyArray) == subModelRefId)
                {
                    // Copies the found array into the caller's copyArrOut; the first array whose
                    // item is this sub-model wins.
                    QmrNative.assignCopyArray(copyArrOut, copyArray);
                    return true;
                }

                copyArray = QmrNative.getNextCopyArray(copyArray);
            }

            return false;
        }

        /// <summary>
        /// Draws a single source loop beside the Revit sketch loops in a separate open document, so
        /// the two can be looked at side by side. The family document itself is never changed.
        /// </summary>
        private bool drawQmdRfaProfiles(CurveArray qmdProfile, CurveArrArray rfaProfile)
        {
            Document testDocument = null;
            foreach (Document openDocument in m_familyDocument.Application.Documents)
            {
                // Draws only when an open document whose path holds this name is found; otherwise
                // it returns false and changes nothing.
                if (openDocument.PathName.Contains("ProfleDrawTest"))
                {
                    testDocument = openDocument;
                    break;
                }
            }

            if (testDocument == null)
            {
                return false;
            }

            // Revit allows model changes only inside a started transaction. If a step throws
            // before Commit, the using block disposes the transaction while it is still started,
            // and Revit rolls it back.
            using (Transaction transaction = new Transaction(testDocument, "tr1"))
            {
                transaction.Start();
                SketchPlane qmdSketchPlane = null;
                SketchPlane rfaSketchPlane = null;
                // The source loop gets its own sketch plane, built from all of its curves
                // together.
                qmdSketchPlane = CQmdToRfaUtils.createSketchPlane(testDocument, qmdProfile);
                // The sketch plane for the Revit curves comes from the first loop alone, so every
                // loop must lie in that plane.
                foreach (CurveArray curveArray in rfaProfile)
                {
                    rfaSketchPlane = CQmdToRfaUtils.createSketchPlane(testDocument, curveArray);
                    break;
                }

                // Source curves are turned into reference lines so they can be told apart from the
                // Revit curves drawn beside them.
                foreach (ModelCurve modelCurve in testDocument.FamilyCreate.NewModelCurveArray(qmdProfile, qmdSketchPlane))
                {
                    modelCurve.ChangeToReferenceLine();
                }

                foreach (CurveArray curveArray in rfaProfile)
                {
                    testDocument.FamilyCreate.NewModelCurveArray(curveArray, rfaSketchPlane);
                }

                transaction.Commit();
                return true;
            }
        }

        /// <summary>
        /// Same drawing as the single-loop overload, but for profiles with several source loops.
        /// Each side's sketch plane comes from its first loop, and every loop of that side is drawn
        /// on it.
        /// </summary>
        private bool drawQmdRfaProfiles(CurveArrArray qmdProfile, CurveArrArray rfaProfile)
        {
            Document testDocument = null;
            foreach (Document openDocument in m_familyDocument.Application.Documents)
            {
                if (openDocument.PathName.Contains("ProfleDrawTest"))
                {
                    testDocument = openDocument;
                    break;
                }
            }

            if (testDocument == null)
            {
                return false;
            }

            using (Transaction transaction = new Transaction(testDocument, "tr1"))
            {
                transaction.Start();
                SketchPlane qmdSketchPlane = null;
                SketchPlane rfaSketchPlane = null;
                foreach (CurveArray curveArray in qmdProfile)
                {
                    qmdSketchPlane = CQmdToRfaUtils.createSketchPlane(testDocument, curveArray);
                    break;
                }

                foreach (CurveArray curveArray in rfaProfile)
                {
                    rfaSketchPlane = CQmdToRfaUtils.createSketchPlane(testDocument, curveArray);
                    break;
                }

                foreach (CurveArray curveArray in qmdProfile)
                {
                    foreach (ModelCurve modelCurve in testDocument.FamilyCreate.NewModelCurveArray(curveArray, qmdSketchPlane))
                    {
                        modelCurve.ChangeToReferenceLine();
                    }
                }

                foreach (CurveArray curveArray in rfaProfile)
                {
                    testDocument.FamilyCreate.NewModelCurveArray(curveArray, rfaSketchPlane);
                }

                transaction.Commit();
                return true;
            }
        }
    }
}
