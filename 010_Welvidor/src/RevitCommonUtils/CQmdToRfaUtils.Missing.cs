using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
   partial class CQmdToRfaUtils
   {
      /// <summary>
      /// Part class ids the conversion treats specially (QpdUtils.partClassNameToId gives them).
      /// </summary>
      public enum rfaPartClassId
      {
         kRadiatorValve = 303,
         kWaterPoint = 309,
         // Radiator valves of a device: no part class of QpdUtils names it, so the value is chosen here
         // to match none.
         kRadiatorValveDev = 3030
      }

      /// <summary>
      /// Phase B: loads the zone subcategories (the subcategories named by zone variables, MZON1…) of the
      /// template family templatePath into familyDoc, by loading the template and taking its
      /// subcategories; familyDoc is the same document afterwards.
      /// </summary>
      public static void loadZoneSubcategoriesByTemplate(string templatePath, ref Document familyDoc)
      {
         throw new NotImplementedException("phase B: load the zone subcategories from the template");
      }

      /// <summary>
      /// Phase B: the planar face of the form's solid that lies in the plane through origin with the normal;
      /// null when it has none.
      /// </summary>
      public static PlanarFace planarFaceFromSolid(GenericForm form, XYZ origin, XYZ normal)
      {
         throw new NotImplementedException("phase B: the form's planar face in a plane");
      }

      public unsafe static int QmdRfaMdl_GetQmodelRfaId(CQmodelRfa* qmdRfaMdl)
      {
         return qmdRfaMdl->id;
      }

      public unsafe static int QmdRfaMdl_SubModels(CQmodelRfa* qmdRfaMdl)
      {
         return qmdRfaMdl->subModelsCount;
      }

      /// <summary>
      /// Copies the index-th sub-model of the model into subModel.
      /// </summary>
      public unsafe static void QmdRfaMdl_GetSubModel(CQmodelRfa* qmdRfaMdl, int index, CQmodelRfa* subModel)
      {
         *subModel = qmdRfaMdl->subModels[index];
      }

      /// <summary>
      /// Copies the model into to.
      /// </summary>
      public unsafe static void QmdRfaMdl_Copy(CQmodelRfa* to, CQmodelRfa* from)
      {
         *to = *from;
      }

      /// <summary>
      /// The model's first sub-model reference; null when it has none.
      /// </summary>
      public unsafe static CQmrSubmodelRef* QmdRfaMdl_SubModelRef(CQmodelRfa* qmdRfaMdl)
      {
         return qmdRfaMdl->submodelRefsCount > 0 ? qmdRfaMdl->submodelRefs : null;
      }

      /// <summary>
      /// The model's design plane with the id; null when it has none.
      /// </summary>
      public unsafe static CQmrDsgPlane* QmdRfaMdl_DesignPlane(CQmodelRfa* qmdRfaMdl, int planeId)
      {
         for (int i = 0; i < qmdRfaMdl->designPlanesCount; i++)
         {
            if (qmdRfaMdl->designPlanes[i].id == planeId)
            {
               return qmdRfaMdl->designPlanes + i;
            }
         }
         return null;
      }

      public unsafe static char* DesignPlane_OffsetVariable(CQmrDsgPlane* designPlane)
      {
         return designPlane->offsetVariable;
      }

      public unsafe static int SubModelRef_Id(CQmrSubmodelRef* subModelRef)
      {
         return subModelRef->id;
      }

      public unsafe static CQmrSubmodelRef* SubModelRef_Next(CQmrSubmodelRef* subModelRef)
      {
         return subModelRef->nextSubmodelRef;
      }
   }
}
