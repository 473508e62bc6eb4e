using System;
using System.Collections.Generic;
using MagiQCore;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Welvidor;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Holds the state for turning one product model into a family document: the family document,
    /// its factory, the solids built so far and the views.
    /// </summary>
    class CQmdToRfaFamilyCreater
    {
        private Document m_familyDoc;
        private Autodesk.Revit.Creation.FamilyItemFactory m_familyCreator;
        private ReferencePlane m_CL_refPlane;
		private int m_rotating_CsId;

        private List<CRfaSolid> m_solids;
        private Dictionary<int, CRfaSolid> m_dictSolids;

        private string m_familyTypeName;
        /// <summary>
        /// Unmanaged model pointers; they are only valid while the native objects they point to
        /// stay alive.
        /// </summary>
        private unsafe CQmodel* m_qm;
		private unsafe CQmodelRfa* m_qmr;
		private CProductFamily m_productFamily;

		private CRfaView m_rfaViews;

        /// <summary>
        /// Returns the live list and dictionary, not copies, so callers share this instance's
        /// state.
        /// </summary>
        public List<CRfaSolid> solids { get { return m_solids; } }
        public Dictionary<int, CRfaSolid> dictSolids { get { return m_dictSolids; } }

        /// <summary>
        /// The creator of one family document's reference planes and forms, with its views, rotating
        /// coordinate system id and product family.
        /// </summary>
        public CQmdToRfaFamilyCreater(Document familyDoc, CRfaView rfaViews, int rotating_CsId, CProductFamily productFamily)
        {
            m_familyDoc = familyDoc;
            m_familyCreator = familyDoc.FamilyCreate;
            m_rfaViews = rfaViews;
            m_rotating_CsId = rotating_CsId;
            m_productFamily = productFamily;
            m_solids = new List<CRfaSolid>();
            m_dictSolids = new Dictionary<int, CRfaSolid>();
        }

        /// <summary>
        /// Makes a reference plane for each design plane of the model, named by its id, through its point with
        /// its normal, drawn in the view it is seen edge-on in; a plane of a main model that lies on one of the
        /// template's centre planes is aligned (locked) to it.
        /// </summary>
        public unsafe void addRefPlanesFromQmdRfa(CQmodelRfa* qmdRfaMdl)
        {
            CRfaRefrencePlane standardPlanes = new CRfaRefrencePlane(m_familyDoc);
            bool isMain = qmdRfaMdl->type == CQmodelRfa.Type.MAIN || qmdRfaMdl->partId <= 0;
            for (int index = 0; index < qmdRfaMdl->designPlanesCount; index++)
            {
                CQmrDsgPlane* plane = qmdRfaMdl->designPlanes + index;
                XYZ origin = CQmdToRfaUtils.ftXYZ(plane->x, plane->y, plane->z);
                XYZ normal = new XYZ(plane->nx, plane->ny, plane->nz).Normalize();
                XYZ direction = XYZ.BasisZ.CrossProduct(normal);
                direction = direction.IsZeroLength() ? XYZ.BasisX : direction.Normalize();
                View view = Math.Abs(normal.Z) < 1e-9 ? m_rfaViews.planView : Math.Abs(normal.Y) < 1e-9 ? m_rfaViews.frontView : m_rfaViews.leftView;
                try
                {
                    ReferencePlane refPlane = m_familyCreator.NewReferencePlane(origin.Add(direction), origin.Subtract(direction), normal.CrossProduct(direction), view);
                    refPlane.Name = Convert.ToString(plane->id);
                    foreach (ReferencePlane standard in new[] { standardPlanes.frontBack, standardPlanes.leftRight })
                    {
                        if (isMain && standard != null && standard.Normal.CrossProduct(normal).IsZeroLength() && Math.Abs(origin.Subtract(standard.FreeEnd).DotProduct(normal)) < 1e-9)
                        {
                            m_familyCreator.NewAlignment(view, standard.GetReference(), refPlane.GetReference());
                        }
                    }
                }
                catch (Exception ex)
                {
                    StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaFamilyCreater::addRefPlanesFromQmdRfa, exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Makes every solid of the model (QmrNative.getFirstSolid/getNextSolid) as its CRfaSolid kind
        /// (CRfaExtrusions, CRfaBlend, CRfaRevolution, CRfaSweep, CRfaSweptBlend by getSolidType), each in its own
        /// transaction: create, setSubcategoryToElement, addConstrains and its material (the form's material
        /// driven by the mapping parameter of the material set CQmd2013ToRfa keeps for uniqueSubmodelId). A solid
        /// that cannot be made is rolled back and traced. Fills solids and dictSolids (by solid id).
        /// </summary>
        public unsafe void createSolids(CQmodelRfa* qmdRfaMdl, string uniqueSubmodelId)
        {
            CQmdRfaMaterialSet materialSet;
            CQmd2013ToRfa.mainAndSubModelsMaterialSet.TryGetValue(uniqueSubmodelId, out materialSet);
            for (CQmrSolid* sd = QmrNative.getFirstSolid(qmdRfaMdl); sd != null; sd = QmrNative.getNextSolid(sd))
            {
                CRfaSolid solid;
                switch (QmrNative.getSolidType(sd))
                {
                    case CQmrSolid.solidTypeId.solid_Extrusion: solid = new CRfaExtrusions(m_familyDoc, qmdRfaMdl, sd, m_rotating_CsId); break;
                    case CQmrSolid.solidTypeId.solid_Blend: solid = new CRfaBlend(m_familyDoc, qmdRfaMdl, sd, m_rotating_CsId); break;
                    case CQmrSolid.solidTypeId.solid_Revolve: solid = new CRfaRevolution(m_familyDoc, qmdRfaMdl, sd, m_rotating_CsId); break;
                    case CQmrSolid.solidTypeId.solid_Sweep: solid = new CRfaSweep(m_familyDoc, qmdRfaMdl, sd, m_rotating_CsId); break;
                    case CQmrSolid.solidTypeId.solid_SweptBlend: solid = new CRfaSweptBlend(m_familyDoc, qmdRfaMdl, sd, m_rotating_CsId); break;
                    default:
                        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaFamilyCreater: solid " + QmrNative.getSolidId(sd) + " of model " + uniqueSubmodelId + " has an unknown kind");
                        continue;
                }
                solid.isVoid = sd->isVoid;
                using (Transaction transaction = new Transaction(m_familyDoc, "Solid " + QmrNative.getSolidId(sd)))
                {
                    transaction.Start();
                    bool made = false;
                    try
                    {
                        made = solid.create();
                        if (made)
                        {
                            solid.setSubcategoryToElement();
                            solid.addConstrains();
                            setMaterial(solid, materialSet);
                        }
                    }
                    catch (Exception ex)
                    {
                        made = false;
                        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaFamilyCreater::createSolids, solid " + QmrNative.getSolidId(sd) + " of model " + uniqueSubmodelId + ", exception: " + ex.Message);
                    }
                    if (made)
                    {
                        transaction.Commit();
                        m_solids.Add(solid);
                        m_dictSolids[solid.qmdId] = solid;
                    }
                    else
                    {
                        transaction.RollBack();
                    }
                }
            }
        }

        /// <summary>
        /// Lets the material mapping parameter of the solid's model material drive the form's material.
        /// </summary>
        private void setMaterial(CRfaSolid solid, CQmdRfaMaterialSet materialSet)
        {
            CQmdRfaMaterial material = materialSet == null ? null : materialSet.material(solid.qmdMaterialId);
            FamilyParameter mapping = material == null ? null : m_familyDoc.FamilyManager.get_Parameter(material.rfaMappingParameterName);
            Parameter formMaterial = solid.solidElement.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM);
            if (mapping != null && formMaterial != null)
            {
                m_familyDoc.FamilyManager.AssociateElementParameterToFamilyParameter(formMaterial, mapping);
            }
        }
    }
}
