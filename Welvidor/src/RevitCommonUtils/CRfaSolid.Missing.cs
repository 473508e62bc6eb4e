using System;
using System.Linq;
using Autodesk.Revit.DB;
using MagiQCore;
using Welvidor.RevitAPI.Geometry;

namespace Welvidor.RevitCommonUtils
{
    internal partial class CRfaSolid
    {
        /// <summary>
        /// Sets subCategory to the family subcategory the solid goes to: by BY_QMD_EXISTENCE_PARAM the
        /// zone subcategory named after the solid's existence variable (name; loaded from
        /// ZoneSubCategories.rfa, then listed in CQmd2013ToRfa.usedZoneSubCategories), by BY_PRODUCT the
        /// product's own subcategory of that name. Leaves it null when there is none; makes none.
        /// </summary>
        protected void getSubcategory(CSubCategoryDefintionMethod method, string name)
        {
            Category category = m_familyDoc.OwnerFamily.FamilyCategory;
            Category found = category == null || string.IsNullOrEmpty(name) ? null : category.SubCategories[name];
            if (found == null)
            {
                return;
            }
            subCategory = found;
            if (method == CSubCategoryDefintionMethod.BY_QMD_EXISTENCE_PARAM && !CQmd2013ToRfa.usedZoneSubCategories.Contains(name))
            {
                CQmd2013ToRfa.usedZoneSubCategories.Add(name);
            }
        }

        /// <summary>
        /// For a solid of a sub-model: sets subCategory to the LOD subcategory
        /// (CMcProductLODDefinitions.SubCategoryNameForLOD) of the solid's LOD, unless getSubcategory has
        /// already chosen one: LOD350 for a solid switched by the LOD350 parameter, LOD300 otherwise. Left null
        /// when the family has no such subcategory yet.
        /// </summary>
        protected void getLODSubcategory()
        {
            if (subCategory != null)
            {
                return;
            }
            LODLevel level = m_visibleParam == CQmd2013ToRfa.LODParamNameAlias(LODLevel.LOD350) ? LODLevel.LOD350 : LODLevel.LOD300;
            Category category = m_familyDoc.OwnerFamily.FamilyCategory;
            subCategory = category == null ? null : category.SubCategories[CMcProductLODDefinitions.SubCategoryNameForLOD(level)];
        }

        /// <summary>
        /// The solid's index-th profile curve as a Revit profile; null (traced) when the model has none.
        /// </summary>
        protected unsafe CRfaProfile profileAt(int index)
        {
            CQmrIdArray* ids = QmrNative.getSolidProfileIds(m_sd);
            CRfaProfile profile = index < QmrNative.getIdCount(ids) ? m_qmdToRfaProfile.createRfaProfile(QmrNative.getIdAt(ids, index)) : null;
            if (profile == null)
            {
                StaticUtils.traceError(m_familyDoc.Application, "CRfaSolid: solid " + QmrNative.getSolidId(m_sd) + " has no profile " + index);
            }
            return profile;
        }

        /// <summary>
        /// A sketch plane in the profile's plane.
        /// </summary>
        protected SketchPlane sketchPlaneOf(XYZ normal, XYZ origin)
        {
            return SketchPlane.Create(m_familyDoc, PlaneExtension.Create(normal, origin));
        }

        /// <summary>
        /// Takes the made form as the solid's element: tags it with the solid's id, maps its visibility to the
        /// existence parameter. Always true.
        /// </summary>
        protected unsafe bool formCreated(GenericForm form)
        {
            m_solidElement = form;
            qmdId = QmrNative.getSolidId(m_sd);
            CQmdToRfaUtils.saveQmdPrimitiveIdToElement(form, Convert.ToString(qmdId));
            if (m_visibleParam != null && !mappedVisibleParam())
            {
                StaticUtils.traceError(m_familyDoc.Application, "CRfaSolid: no Yes/No parameter " + m_visibleParam + " for solid " + qmdId);
            }
            return true;
        }

        /// <summary>
        /// Puts the form on subCategory when there is one. False when no form has been made.
        /// </summary>
        protected bool setFormSubcategory()
        {
            GenericForm form = m_solidElement as GenericForm;
            if (form == null)
            {
                return false;
            }
            if (subCategory != null)
            {
                form.Subcategory = subCategory;
            }
            return true;
        }

        /// <summary>
        /// Aligns the planar face to the reference plane of the model's design plane it lies in, if one does.
        /// </summary>
        protected unsafe void alignFaceToDesignPlane(PlanarFace face)
        {
            for (int index = 0; face != null && index < m_qmdRfaMdl->designPlanesCount; index++)
            {
                CQmrDsgPlane* plane = m_qmdRfaMdl->designPlanes + index;
                XYZ normal = new XYZ(plane->nx, plane->ny, plane->nz).Normalize();
                XYZ origin = CQmdToRfaUtils.ftXYZ(plane->x, plane->y, plane->z);
                if (normal.CrossProduct(face.FaceNormal).IsZeroLength() && Math.Abs(face.Origin.Subtract(origin).DotProduct(normal)) < 1e-6)
                {
                    ReferencePlane refPlane = CQmdToRfaUtils.getRefPlane(Convert.ToString(plane->id), m_familyDoc);
                    if (refPlane != null)
                    {
                        CRfaView views = new CRfaView(m_familyDoc);
                        try
                        {
                            m_familyCreator.NewAlignment(views.getPerpendicularCutPlaneView(refPlane), refPlane.GetReference(), face.Reference);
                        }
                        catch (Exception ex)
                        {
                            StaticUtils.traceError(m_familyDoc.Application, "CRfaSolid::alignFaceToDesignPlane, exception: " + ex.Message);
                        }
                    }
                    return;
                }
            }
        }
    }
}
