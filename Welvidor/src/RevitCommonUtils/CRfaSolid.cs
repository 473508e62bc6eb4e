/*
 * Base class for a Revit form built from one native solid description. The constructor caches the
 * document, creation factory, native pointers and material id, builds its own constraint manager,
 * decides the submodel flag, and resolves subcategories from the existence parameter and the LOD
 * level. Subclasses override create, addConstrains and setSubcategoryToElement; the base versions
 * return false. create is expected to set m_solidElement, which setVisibility and
 * mappedVisibleParam then act on.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    internal partial class CRfaSolid
    {
        #region CONSTRUCTORS
        /// <summary>
        /// qmdRfaMdl and sd must point to valid native records; both pointers are kept and read
        /// again by subclasses after construction.
        /// </summary>
        unsafe public CRfaSolid(Document familyDoc, CQmodelRfa *qmdRfaMdl, CQmrSolid *sd, int rotating_CsId)
        {
            m_familyDoc = familyDoc;
            m_familyCreator = m_familyDoc.FamilyCreate;

            m_qmdRfaMdl = qmdRfaMdl;

            m_sd = sd;

            // The material id is copied once here, so later changes to the native solid do not
            // reach this property.
            qmdMaterialId = m_sd->materialId;

            // Each solid gets its own view and reference-plane collections and its own constraint
            // manager.
            CRfaView rfaViews = new CRfaView(familyDoc);

            CRfaRefrencePlane rfaPlanes = new CRfaRefrencePlane(familyDoc);

            m_ConsMgr = new CQmdToRfaConstraintsManager(familyDoc, rfaViews, rfaPlanes, rotating_CsId);

            // A solid counts as part of a submodel only when the model type is SUBMODEL and partId
            // > 0; for example, SUBMODEL with partId 0 counts as main.
            if (qmdRfaMdl->type == CQmodelRfa.Type.SUBMODEL)
            {
                if (qmdRfaMdl->partId > 0)
                {
                    isSubModel = true;
                }
                else
                {
                    isSubModel =  false;
                }
            }
            else
            {
                isSubModel = false;
            }

            m_ConsMgr.isSubModel = isSubModel;


            // The existence parameter name is kept for mappedVisibleParam and also selects a
            // subcategory.
            if (m_sd->hasExistenceParam)
            {
                m_visibleParam = new string(m_sd->existenceParamName);

                getSubcategory(CSubCategoryDefintionMethod.BY_QMD_EXISTENCE_PARAM, new string(m_sd->existenceParamName));
            }

            // A LOD subcategory is looked up for every SUBMODEL-type model, including one with
            // partId 0.
            if (qmdRfaMdl->type == CQmodelRfa.Type.SUBMODEL)
            {
                getLODSubcategory();
            }
        }
        #endregion
    
        #region PUBLIC

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool create()
        {
            bool retVal = false;
            return retVal;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool addConstrains()
        {
            bool retVal = false;
            return retVal;
        }

        /// <summary>
        /// Returns false when create has not set an element; otherwise it returns the result of
        /// setting the element's GEOM_VISIBILITY_PARAM.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool setVisibility(int visibility)
        {
            bool retVal = false;

            if (null != m_solidElement)
            {
                Autodesk.Revit.DB.Parameter visibilityParam = m_solidElement.get_Parameter(BuiltInParameter.GEOM_VISIBILITY_PARAM);

                bool retVal0 = visibilityParam.Set(visibility);

                GC.KeepAlive(this);
                retVal = retVal0;
            }
            else
            {
                GC.KeepAlive(this);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Ties the element's IS_VISIBLE_PARAM to the family parameter named by m_visibleParam. It
        /// returns true only when the name is set, both parameters exist and the family parameter
        /// is yes/no; otherwise nothing is associated and it returns false. When a name is set,
        /// create must already have set m_solidElement.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool mappedVisibleParam()
        {
            bool retVal = true;
            bool ok = true;
            bool bad = false;

            if (null != m_visibleParam)
            {
                FamilyParameter qmdRfaPartVisibilityParam = m_familyDoc.FamilyManager.get_Parameter(m_visibleParam);

                Parameter solidElementVisibilityParam = m_solidElement.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM);


                if (null != qmdRfaPartVisibilityParam && null != solidElementVisibilityParam)
                {
                    if (ForgeCalls.Definition_ParameterType(qmdRfaPartVisibilityParam.Definition) == FParameterType.GetId("YesNo"))
                    {
                        m_familyDoc.FamilyManager.AssociateElementParameterToFamilyParameter(solidElementVisibilityParam, qmdRfaPartVisibilityParam);
                        retVal = retVal && ok;
                    }
                    else
                    {
                        retVal = retVal && bad;
                    }
                }
                else
                {
                    retVal = retVal && bad;
                }
            }
            else
            {
                retVal = retVal && bad;
            }
            GC.KeepAlive(this);
            return retVal;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool setSubcategoryToElement()
        {
            bool retVal = false;
            return retVal;
        }

        public Autodesk.Revit.DB.Element solidElement
        {
            get
            {
                Autodesk.Revit.DB.Element retVal = m_solidElement;
                return retVal;
            }
        }

        public bool isVoid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool retVal = m_isVoid;
                return retVal;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_isVoid = value;
            }
        }

        public int qmdId
        {
            get
            {
                int retVal = m_qmdId;
                return retVal;
            }
            set
            {
                m_qmdId = value;
            }
        }

        public Autodesk.Revit.DB.Category subCategory
        {
            get
            {
                Autodesk.Revit.DB.Category retVal = m_subCategory;
                return retVal;
            }
            set
            {
                m_subCategory = value;
            }
        }

        public int qmdMaterialId
        {
            get
            {
                int retVal = m_qmdMaterialId;
                return retVal;
            }
            set
            {
                m_qmdMaterialId = value;
            }
        }

        public bool isSubModel
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool retVal = m_isSubModel;
                return retVal;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_isSubModel = value;
            }
        }

        #endregion PUBLIC
    
        #region PRIVATE

        #endregion PRIVATE

        #region PRIVATE_VARIABLES
         protected Document m_familyDoc;
         protected Autodesk.Revit.Creation.FamilyItemFactory m_familyCreator;
         protected unsafe CQmodelRfa *m_qmdRfaMdl;
         protected unsafe CQmrSolid *m_sd;
         protected CQmdToRfaProfile m_qmdToRfaProfile;
         protected CQmdToRfaConstraintsManager m_ConsMgr;
         protected Autodesk.Revit.DB.Element m_solidElement;

         private bool m_isVoid;

         private int m_qmdId;
         
         private Autodesk.Revit.DB.Category m_subCategory;

         private int m_qmdMaterialId;

         private bool m_isSubModel;

         protected string m_visibleParam;

        #endregion PRIVATE_VARIABLES
    }
}
