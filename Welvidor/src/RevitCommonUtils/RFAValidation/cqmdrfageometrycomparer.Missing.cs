using System;
using MagiQCore;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
    public partial class CQmdRfaGeometryComparer
    {
        /// <summary>
        /// Compares a sub-model reference with the nested family instance tagged with its id
        /// (getFamilyInstance): its host plane (compareHostPlane), its position (mm, within 0.8 mm) and its
        /// direction (the instance's hand orientation). A reference copied by a copy array is compared with
        /// its array (compareArrays) instead. Messages go to m_result, once per reference.
        /// </summary>
        private unsafe bool compareSubModelReference(CQmrSubmodelRef* subModelRef)
        {
            int subModelRefId = QmrNative.getSubmodelRefId(subModelRef);
            CQmrCopyArray copyArray = default(CQmrCopyArray);
            if (isUsedByCopyArray(subModelRefId, &copyArray))
            {
                return true;
            }
            FamilyInstance familyInstance = getFamilyInstance(subModelRefId.ToString());
            if (familyInstance == null)
            {
                reportOnce(subModelRefId, COperationResultMessage.MessageType.Error, "QMD sub model: " + subModelRefId, "Qmd sub model is not found in Rfa");
                return true;
            }
            compareHostPlane(subModelRef, familyInstance);
            string text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA nested family instance: " + ElemId.GetValue(familyInstance.Id) + ", QMD : " + subModelRefId;
            XYZ qmdPosition = new XYZ(subModelRef->x, subModelRef->y, subModelRef->z);
            XYZ rfaPosition = ((LocationPoint)familyInstance.Location).Point.Multiply(304.8);
            if (qmdPosition.DistanceTo(rfaPosition) > 0.8)
            {
                reportOnce(subModelRefId, COperationResultMessage.MessageType.Error, text, "RFA nested family instance position is different than qmd sub model position");
            }
            else if (new XYZ(subModelRef->dx, subModelRef->dy, subModelRef->dz).AngleTo(familyInstance.HandOrientation) > 0.001)
            {
                reportOnce(subModelRefId, COperationResultMessage.MessageType.Error, text, "RFA nested family instance direction is different than qmd sub model direction");
            }
            return true;
        }

        /// <summary>
        /// Compares a direct copy array with the linear array tagged with its id (getLinearArray,
        /// getLinearArrayData): its member count, and its step from the first to the last member (mm, within
        /// 0.8 mm).
        /// </summary>
        private unsafe bool compareDirectCopyArray(CQmrCopyArray* copyArray)
        {
            LinearArray linearArray = getLinearArray(copyArray->id.ToString());
            if (linearArray == null)
            {
                reportOnce(copyArray->id, COperationResultMessage.MessageType.Error, "QMD copy array: " + copyArray->id, "Qmd copy array is not found in Rfa");
                return true;
            }
            string text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", RFA array: " + ElemId.GetValue(linearArray.Id) + ", QMD copy array: " + copyArray->id;
            int memberCount = linearArray.GetOriginalMemberIds().Count + linearArray.GetCopiedMemberIds().Count;
            if (memberCount != copyArray->count)
            {
                reportOnce(copyArray->id, COperationResultMessage.MessageType.Error, text, "Rfa array member count is different than qmd copy count");
                return true;
            }
            XYZ firstMemberLocation = null;
            XYZ lastMemberLocation = null;
            XYZ direction = null;
            if (memberCount > 1 && getLinearArrayData(linearArray, ref firstMemberLocation, ref lastMemberLocation, ref direction))
            {
                XYZ rfaStep = lastMemberLocation.Subtract(firstMemberLocation).Multiply(304.8 / (memberCount - 1));
                if (rfaStep.DistanceTo(new XYZ(copyArray->stepX, copyArray->stepY, copyArray->stepZ)) > 0.8)
                {
                    reportOnce(copyArray->id, COperationResultMessage.MessageType.Error, text, "Rfa array step is different than qmd copy step");
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the connection point's position (mm) with the connector's origin (feet, within 0.8 mm),
        /// reporting a difference once per connector.
        /// </summary>
        private unsafe bool comparePosition(CQmrConnectionPoint* qmdConnector, ConnectorElement connectorElement)
        {
            XYZ qmdPosition = new XYZ(qmdConnector->x, qmdConnector->y, qmdConnector->z);
            if (qmdPosition.DistanceTo(connectorElement.Origin.Multiply(304.8)) > 0.8)
            {
                reportOnce(qmdConnector->id, COperationResultMessage.MessageType.Error, connectorText(qmdConnector, connectorElement), "Rfa connector position is different than qmd connector position");
            }
            return true;
        }

        /// <summary>
        /// Compares the connection point's direction with the connector's Z axis (within 0.001 rad),
        /// reporting a difference once per connector.
        /// </summary>
        private unsafe bool compareDirection(CQmrConnectionPoint* qmdConnector, ConnectorElement connectorElement)
        {
            XYZ qmdDirection = new XYZ(qmdConnector->dx, qmdConnector->dy, qmdConnector->dz);
            if (qmdDirection.AngleTo(connectorElement.CoordinateSystem.BasisZ) > 0.001)
            {
                reportOnce(qmdConnector->id, COperationResultMessage.MessageType.Error, connectorText(qmdConnector, connectorElement), "Rfa connector direction is different than qmd connector direction");
            }
            return true;
        }

        /// <summary>
        /// Reads the blend's height, the distance of the bottom profile's origin from the top profile's
        /// plane (feet), into m_qmrSolidLen for comapareLength; 0 when the blend has not two profiles.
        /// </summary>
        private unsafe void getBlendData(CQmrSolid* qmrSolid)
        {
            m_qmrSolidLen = 0.0;
            CQmrIdArray* profileIds = QmrNative.getSolidProfileIds(qmrSolid);
            if (QmrNative.getIdCount(profileIds) < 2)
            {
                return;
            }
            CQmdToRfaProfile qmdToRfaProfile = new CQmdToRfaProfile(m_familyDocument, m_qmr, ignoreRectangleCenter: true);
            CRfaProfile bottom = qmdToRfaProfile.createRfaProfile(QmrNative.getIdAt(profileIds, 0));
            CRfaProfile top = qmdToRfaProfile.createRfaProfile(QmrNative.getIdAt(profileIds, 1));
            m_qmrSolidLen = Math.Abs(top.origin.Subtract(bottom.origin).DotProduct(top.normal.Normalize()));
        }

        /// <summary>
        /// Compares the revolution's profile sketch with the solid's profile curves, as the extrusion overload
        /// does (closed circles and ellipses left out).
        /// </summary>
        private unsafe bool comapareProfile(CQmrSolid* qmrSolid, Revolution revolution)
        {
            CQmdToRfaProfile qmdToRfaProfile = new CQmdToRfaProfile(m_familyDocument, m_qmr, ignoreRectangleCenter: true);
            CQmrIdArray* profileIds = QmrNative.getSolidProfileIds(qmrSolid);
            for (int profileIndex = 0; profileIndex < QmrNative.getIdCount(profileIds); profileIndex++)
            {
                int profileId = QmrNative.getIdAt(profileIds, profileIndex);
                CRfaProfile rfaProfile = qmdToRfaProfile.createRfaProfile(profileId);
                compareProfileCurves(qmrSolid, QmrNative.findProfileCurve(m_qmr, profileId), rfaProfile.profileByList, revolution.Sketch.Profile, "RFA Revolve: " + ElemId.GetValue(revolution.Id) + ", QMD Revolve: ");
            }
            return true;
        }

        /// <summary>
        /// Compares the sweep's profile with the solid's profile curve, placed where the path meets the
        /// profile plane: the model's profile is moved from where the model's path meets it to where the
        /// sweep's path meets the sweep's profile (getSweepRfaProfileLocation), when both are found.
        /// </summary>
        private unsafe bool comapareProfile(CQmrSolid* qmrSolid, Sweep sweep)
        {
            CQmdToRfaProfile qmdToRfaProfile = new CQmdToRfaProfile(m_familyDocument, m_qmr, ignoreRectangleCenter: true);
            int profileId = QmrNative.getIdAt(QmrNative.getSolidProfileIds(qmrSolid), 0);
            CurveArrArray qmdProfile = qmdToRfaProfile.createRfaProfile(profileId).profileByList;
            CurveArrArray qmdPath = new CurveArrArray();
            qmdPath.Append(qmdToRfaProfile.createRfaPath(QmrNative.getSolidPathId(qmrSolid)).curveArr);
            CurveArrArray rfaProfile = sweep.ProfileSketch.Profile;
            XYZ qmdLocation = null;
            XYZ rfaLocation = null;
            XYZ normal = null;
            if (getSweepRfaProfileLocation(qmdProfile, qmdPath, ref qmdLocation, ref normal) && getSweepRfaProfileLocation(rfaProfile, sweep.PathSketch.Profile, ref rfaLocation, ref normal))
            {
                Transform transform = Transform.CreateTranslation(rfaLocation.Subtract(qmdLocation));
                CurveArrArray movedProfile = new CurveArrArray();
                foreach (CurveArray curveArray in qmdProfile)
                {
                    CurveArray movedCurves = new CurveArray();
                    foreach (Curve curve in curveArray)
                    {
                        movedCurves.Append(curve.CreateTransformed(transform));
                    }
                    movedProfile.Append(movedCurves);
                }
                qmdProfile = movedProfile;
            }
            compareProfileCurves(qmrSolid, QmrNative.findProfileCurve(m_qmr, profileId), qmdProfile, rfaProfile, "RFA Sweep: " + ElemId.GetValue(sweep.Id) + ", QMD Sweep: ");
            return true;
        }

        /// <summary>
        /// Reports, once per profile curve, a curve of the model's profile that the form's sketch does not
        /// have (closed circles and ellipses left out).
        /// </summary>
        private unsafe void compareProfileCurves(CQmrSolid* qmrSolid, CQmrProfileCurve* profileCurve, CurveArrArray qmdProfile, CurveArrArray rfaProfile, string formText)
        {
            foreach (CurveArray curveArray in qmdProfile)
            {
                foreach (Curve curve in curveArray)
                {
                    if ((QmrNative.isCircleProfile(profileCurve) || QmrNative.isEllipseProfile(profileCurve)) && curve.IsCyclic)
                    {
                        continue;
                    }
                    if (!isQmdCurveInRfaSketch(curve, rfaProfile))
                    {
                        int profileCurveId = QmrNative.getProfileCurveId(profileCurve);
                        string text = "Type: " + m_familyDocument.FamilyManager.CurrentType.Name + ", " + formText + QmrNative.getSolidId(qmrSolid) + ", QMD Profile: " + profileCurveId;
                        reportOnce(profileCurveId, COperationResultMessage.MessageType.Warning, text, "Rfa profile is different than Qmd profile");
                    }
                }
            }
        }

        private unsafe string connectorText(CQmrConnectionPoint* qmdConnector, ConnectorElement connectorElement)
        {
            return "RFA Connector: " + ElemId.GetValue(connectorElement.Id) + ", QMD Connector: " + qmdConnector->id;
        }

        /// <summary>
        /// Adds the message for the primitive id unless one was given for it before, and marks the id failed.
        /// </summary>
        private void reportOnce(int qmdPrimitiveId, COperationResultMessage.MessageType type, string text, string error)
        {
            if (!m_failedQmdPrimitives.ContainsKey(qmdPrimitiveId))
            {
                m_lastError = error;
                m_result.addMessage(type, text, m_lastError);
            }
            m_failedQmdPrimitives[qmdPrimitiveId] = "Failed";
        }
    }
}
