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
      /// Loads the zone subcategories (the subcategories named by zone variables, MZON1…) of the template family
      /// templatePath into familyDoc: opens the template, makes in familyDoc, in a transaction of its own, each
      /// subcategory of the template's family category that familyDoc's category lacks (with its line colour),
      /// and closes the template; familyDoc is the same document afterwards. A missing template is traced.
      /// </summary>
      public static void loadZoneSubcategoriesByTemplate(string templatePath, ref Document familyDoc)
      {
         string path = templatePath.Replace('\\', System.IO.Path.DirectorySeparatorChar);
         if (!System.IO.File.Exists(path))
         {
            StaticUtils.traceError(familyDoc.Application, "CQmdToRfaUtils::loadZoneSubcategoriesByTemplate: no template " + templatePath);
            return;
         }
         Document template = familyDoc.Application.OpenDocumentFile(path);
         try
         {
            Category category = familyDoc.OwnerFamily.FamilyCategory;
            using (Transaction transaction = new Transaction(familyDoc, "Zone subcategories"))
            {
               transaction.Start();
               foreach (Category zone in template.OwnerFamily.FamilyCategory.SubCategories)
               {
                  if (!category.SubCategories.Contains(zone.Name))
                  {
                     Category made = familyDoc.Settings.Categories.NewSubcategory(category, zone.Name);
                     if (zone.LineColor != null)
                     {
                        made.LineColor = zone.LineColor;
                     }
                  }
               }
               transaction.Commit();
            }
         }
         finally
         {
            template.Close(false);
         }
      }

      /// <summary>
      /// The planar face of the form's solid that lies in the plane through origin with the normal (either
      /// sense); null when it has none.
      /// </summary>
      public static PlanarFace planarFaceFromSolid(GenericForm form, XYZ origin, XYZ normal)
      {
         foreach (GeometryObject geometry in form.get_Geometry(new Options()))
         {
            Solid solid = geometry as Solid;
            if (solid == null)
            {
               continue;
            }
            foreach (Face face in solid.Faces)
            {
               PlanarFace planar = face as PlanarFace;
               if (planar != null && planar.FaceNormal.CrossProduct(normal).IsZeroLength() && Math.Abs(planar.Origin.Subtract(origin).DotProduct(normal.Normalize())) < 1e-6)
               {
                  return planar;
               }
            }
         }
         return null;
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
