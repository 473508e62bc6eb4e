/*
 * Builds 2D content inside a Generic Model family document: model curves, thin extrusions, text
 * notes, model text, and the family name. Each public creation method first checks that the owner
 * family's category is Generic Model and that its input is not empty. It then opens a CTransaction
 * on the stored family document and commits only when every created item succeeded; otherwise it
 * rolls back. The family creation factory is re-read from the document at the start of each
 * operation. getView supplies the reference-level view that the text methods need and returns null
 * for any other category.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Welvidor;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.FamilyDocument;
using Welvidor.RevitAPI.Geometry;
using Welvidor.SymbolUtils;
using Welvidor.SymbolUtils.Geometry;
using Welvidor.SymbolUtils.Utility;
using Document = Autodesk.Revit.DB.Document;

namespace Welvidor.SymbolUtils.Creation
{
    internal class CStatic2D
    {
        /// <summary>
        /// Reassigned from the document's FamilyCreate inside each operation, so it always belongs
        /// to the document current at that call.
        /// </summary>
        private FamilyItemFactory        creationFamily;
        private CSupport                 m_util;
        private Document                 m_familyDocument;
        private int                      m_errCount;
        private string                   m_errorInfo;

     //=====================================

        public CStatic2D(Document familyDocument)
        {
            m_familyDocument = familyDocument;
            m_util = new CSupport();
        }

        /// <summary>
        /// Write-only, so the same instance can be pointed at another family document between
        /// calls; later operations use the new document and its factory.
        /// </summary>
        public Document familyDocument
        {
            set
            {
                this.m_familyDocument = value;
            }
        }

     //=====================================

        public int  errCount
        {
            get
            {
                return m_errCount;
            }
        }
    
        public string errInfo
        {
            get
            {
                return m_errorInfo;
            }
        }

     //=====================================

        public  bool createModelCurves(CurveArray curveArr, string subCategoryName)
        {
            // The category and empty-input checks run inside the using block but before start, so
            // those early exits return the transaction's rollBack result without having started
            // it.
            using (CTransaction tr = new CTransaction(m_familyDocument, "Family Document 01"))
            {
                creationFamily = m_familyDocument.FamilyCreate;
                if ( (long)ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != (long)BuiltInCategory.OST_GenericModel )
                {
                    return tr.rollBack();
                }
                if (curveArr.IsEmpty)
                {
                    return tr.rollBack();
                }

                tr.start();
                // A fresh sketch plane is made from the family document for each call, and all
                // curves in the array are drawn on it in one call.
                SketchPlane skPlane = CSupport.createSketchPlane(m_familyDocument);
                ModelCurveArray mcArr = creationFamily.NewModelCurveArray( curveArr,skPlane );
                if(  mcArr == null || mcArr.IsEmpty  )
                {
                    bool chk = tr.rollBack();
                    return chk;
                }

                // Looks up or creates a Generic Model line style named by subCategoryName; when
                // that yields null, the curves keep their default style.
                GraphicsStyle gs = CCreate2D.createGraphicsStyle( m_familyDocument, BuiltInCategory.OST_GenericModel, subCategoryName );

                foreach (ModelCurve mcurve in mcArr)
                {
                    if (gs != null)
                    {
                        mcurve.LineStyle = gs;
                    }

                    // Pins each curve by setting ELEMENT_IS_PINNED from 0 to 1, but only when the
                    // parameter exists and is writable; curves already pinned are left alone.
                    Parameter lockPa = mcurve.get_Parameter(BuiltInParameter.ELEMENT_IS_PINNED);
                    if (lockPa != null && ! lockPa.IsReadOnly && lockPa.AsInteger() == 0 )
                    {
                        lockPa.Set(1);
                    }
                }

                if (mcArr != null && mcArr.Size != 0)
                {
                    bool chk = tr.commit();
                    return chk;
                }
                else
                {
                    bool chk = tr.rollBack();
                    return chk;
                }
            }
        }

     //=====================================

        public bool create2DShapes(List<CurveArrArray> shapes,string subCategoryName)
        {
            bool res = true;
            using (CTransaction tr = new CTransaction(m_familyDocument, "Family Document 02"))
            {
                creationFamily = m_familyDocument.FamilyCreate;
                if ((long)ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != (long)BuiltInCategory.OST_GenericModel)
                {
                    return tr.rollBack();
                }

                if (shapes.Count <= 0)
                {
                    return tr.rollBack();
                }

                tr.start();

                Category famCat = m_familyDocument.OwnerFamily.FamilyCategory;

                CategoryNameMap subcatmap = famCat.SubCategories;
                // Starts from the family's existing subcategory with this exact name, which is the
                // default subcategory for the extrusions.
                Category cate = subcatmap["magi2D"];

                // A non-blank subCategoryName replaces the default with a new Generic Model
                // subcategory, and copies the default's material onto it so the shapes keep the
                // same look.
                if ( ! String.IsNullOrWhiteSpace(subCategoryName) )
                {
                    Material mat = cate.Material;


                    cate = LineStyleUtils.CreateSubCategory(m_familyDocument, BuiltInCategory.OST_GenericModel, subCategoryName);
                    if (mat != null)
                    {
                        cate.Material = mat;
                    }
                }

                string errorInfo = null;

                Exception ex1 = null;
                // Every shape must succeed: an empty CurveArrArray or a failed extrusion sets res
                // to false, and once false it stays false, so one bad shape rolls back every
                // extrusion in the batch.
                foreach (CurveArrArray shape in shapes)
                {
                    if (shape.Size > 0)
                    {
                        SketchPlane skPlane = CSupport.createSketchPlane(m_familyDocument);
                        Extrusion e = null;
                        
                        // try to create Extrusion
                        try
                        {
                            // The profile is extruded as a solid with depth 2.0 feet on its own
                            // new sketch plane, and the next line then overrides the end offset to
                            // make the solid thin.
                            e = creationFamily.NewExtrusion(true, shape, skPlane, 2.0);
                            // 2 mm in feet
                            e.EndOffset = 0.006561679790026247;
                            e.Subcategory = cate;
                        }
                        catch (Exception ex) 
                        {
                            // Exceptions from extrusion creation are caught here so the loop goes
                            // on to the remaining shapes; the failure is only recorded through e
                            // staying null.
                            ex1 = ex;
                            errorInfo = ex1.ToString();
                        }


                        if (e == null)
                        {
                            res = false;
                        }
                        else
                        {
                            res = res && true;
                        }
                    }
                    else
                    {
                        res = false;
                    }
                }


                if (res)
                {
                    return tr.commit();
                }
                else
                {
                    return tr.rollBack();
                }
            }
        }
    
     //=====================================

        public  bool createTextNotes(List<TextNoteCreationData> textNoteDataList)
        {
            // Unlike the geometry methods, the checks here run before any transaction is created
            // and simply return false.
            if ( (long)ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != (long)BuiltInCategory.OST_GenericModel)
            {
                return false;
            }
            if (textNoteDataList.Count <= 0)
            {
                return false;
            }

            // getView repeats the category check and returns the family's reference-level view;
            // without such a view no text notes can be placed.
            View           view = getView( m_familyDocument);
            if (view == null)
            {
                return false;
            }

            using (CTransaction tr = new CTransaction(m_familyDocument, "Family Document 03"))
            {
                creationFamily = m_familyDocument.FamilyCreate;
           
                tr.start();
                // The notes are created in that view by CText2D; a false result rolls back
                // everything it created, and the method then returns false after the using block.
                if (CText2D.createTextNotes(m_familyDocument, textNoteDataList, view))
                {
                    bool ret = tr.commit();
                    return ret;
                }
                else
                {
                    tr.rollBack();
                }
            }
            return false;
        }

     //=====================================

        public bool createModelTexts(List<ModelTextCreationData> staticTexList, string subCategoryName)
        {
            if ((long)ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != (long)BuiltInCategory.OST_GenericModel)
            {
                return false;
            }
            if (staticTexList.Count <= 0)
            {
                return false;
            }

            // A reference-level view must exist even though model text creation here receives only
            // the document, the data list and the subcategory name.
            View           view = getView( m_familyDocument);
            if (view == null)
            {
                return false;
            }

            using (CTransaction tr = new CTransaction(m_familyDocument, "Family Document 03"))
            {
                creationFamily = m_familyDocument.FamilyCreate;

                tr.start();
                // Only CModelText2D's success commits; on failure the transaction is rolled back
                // and control falls through to the final return false.
                if (CModelText2D.createModelTexts(m_familyDocument, staticTexList, subCategoryName))
                {
                    bool ret = tr.commit();
                    return ret;
                }
                else
                {
                    tr.rollBack();
                }
            }
            return false;
        }

     //=====================================

        public Document setSymbolName(String syName)
        {
            using (CTransaction tr = new CTransaction(m_familyDocument, "Family Document 04"))
            {
                // For a non-Generic Model family this returns null instead of a document, which
                // callers can use to tell that the rename did not happen.
                if ( (long)ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != (long)BuiltInCategory.OST_GenericModel)
                {
                    return null;
                }

                tr.start();
                // Renames the owner family inside a started transaction and returns the same
                // document instance that was renamed.
                m_familyDocument.OwnerFamily.Name = syName;
                tr.commit();

                return m_familyDocument;
            }
        }

     //=====================================

        public static View getView(Document document) 
        {
            // Only Generic Model families are searched; FamilyDocumentData fills the view through
            // the ref argument, so the result stays null when no reference-level view is found.
            if (  (long)ElemId.GetCategoryValue(document.OwnerFamily.FamilyCategory.Id) == (long)BuiltInCategory.OST_GenericModel)
            {
                View view = null;
                FamilyDocumentData.getViewForRefLevel(document, ref view);
                return view;
            }
            else
            {
                return null;
            }

        }      


     //===============================================================================


    }
}
