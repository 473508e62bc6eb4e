/*
 * Collects descriptions of 2D model text given in millimetres, then turns them into ModelText
 * elements in a family document. Instance calls to newModelText convert each position and height
 * to feet, shift the origin to honour the requested alignment, and append a ModelTextCreationData
 * to a list shared through modelTextDataList. The static createModelTexts takes such a list and,
 * for each entry, prepares a text type, places the text on a sketch plane, moves it onto the
 * stored origin, and links tagged text to family parameters before assigning a subcategory. The
 * list must therefore be filled before it is handed to createModelTexts.
 */
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Geometry;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.SymbolUtils.Creation;
using Welvidor.SymbolUtils.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welvidor.SymbolUtils.Geometry
{
    internal class CModelText2D
    {
        private Document m_familyDocument;
        private List<ModelTextCreationData> m_modelTextList;

        public CModelText2D()
        {
            this.m_modelTextList = new List<ModelTextCreationData>();
        }

        /// <summary>
        /// Returns the same list object the instance appends to, not a copy, so changes made by a
        /// caller are seen by later newModelText calls and the other way round.
        /// </summary>
        public List<ModelTextCreationData> modelTextDataList
        {
            get
            {
                List<ModelTextCreationData> tmpList = this.m_modelTextList;
                return tmpList;
            }
        }

        [return:MarshalAs(UnmanagedType.U1)]
        public bool newModelText(string text, string tag, double height, XYZ position, XYZ directionX, XYZ directionY, textAlignmentFlag textAlignFlag, DataType dType, string fontFamily)
        {
            HorizontalAlign horizontalAlign;
            double verticalOffset;
            ModelTextCreationData data;
            CUnit cunit = null;
            bool result = false;
            data = null;
            cunit = new CUnit();
            if (((text != null) && (position != null)) && ((directionX != null) && (directionY != null)))
            {
                verticalOffset = 0.0;
                // Left, right and centre flag groups map to the matching HorizontalAlign; any flag
                // not listed falls back to Center.
                switch (textAlignFlag)
                {
                    case textAlignmentFlag.fTextAlignFlagLeft:
                    case textAlignmentFlag.fTextAlignFlagBL:
                    case textAlignmentFlag.fTextAlignFlagML:
                    case textAlignmentFlag.fTextAlignFlagTL:
                        horizontalAlign = HorizontalAlign.Left;
                        break;

                    case textAlignmentFlag.fTextAlignFlagRight:
                    case textAlignmentFlag.fTextAlignFlagBR:
                    case textAlignmentFlag.fTextAlignFlagMR:
                    case textAlignmentFlag.fTextAlignFlagTR:
                        horizontalAlign = HorizontalAlign.Right;
                        break;

                    case textAlignmentFlag.fTextAlignFlagHCenter:
                    case textAlignmentFlag.fTextAlignFlagBC:
                    case textAlignmentFlag.fTextAlignFlagMC:
                    case textAlignmentFlag.fTextAlignFlagTC:
                    case textAlignmentFlag.fTextAlignFlagCenter:
                        horizontalAlign = HorizontalAlign.Center;
                        break;

                    default:
                        horizontalAlign = HorizontalAlign.Center;
                        break;
                }
                // Works out a shift along directionY, in millimetres, so the stored origin matches
                // the vertical part of the flag. With height 3, bottom flags add 1, middle flags
                // subtract 1.5, and top flags subtract 3. The plain Left, HCenter and Right flags,
                // and any unlisted flag, keep 0, which leaves the position unchanged.
                switch (textAlignFlag)
                {
                    case textAlignmentFlag.fTextAlignFlagBL:
                    case textAlignmentFlag.fTextAlignFlagBC:
                    case textAlignmentFlag.fTextAlignFlagBR:
                        verticalOffset = height * 0.3333333333333333;
                        break;

                    case textAlignmentFlag.fTextAlignFlagLeft:
                    case textAlignmentFlag.fTextAlignFlagHCenter:
                    case textAlignmentFlag.fTextAlignFlagRight:
                        break;

                    case textAlignmentFlag.fTextAlignFlagML:
                    case textAlignmentFlag.fTextAlignFlagMC:
                    case textAlignmentFlag.fTextAlignFlagMR:
                    case textAlignmentFlag.fTextAlignFlagCenter:
                        verticalOffset = -0.5 * height;
                        break;

                    case textAlignmentFlag.fTextAlignFlagTL:
                    case textAlignmentFlag.fTextAlignFlagTC:
                    case textAlignmentFlag.fTextAlignFlagTR:
                        verticalOffset = (-1.0) * height;
                        break;
                }
                // The position and the offset are each converted to feet before the shift is
                // added. directionY is not normalised here, so a longer directionY gives a
                // proportionally longer shift.
                data = new ModelTextCreationData(CUnit.mmTofeetXYZ(new XYZ(position.X, position.Y, position.Z)).Add(directionY.Multiply(CUnit.mmTofeet(verticalOffset))), directionX, directionY, CUnit.mmTofeet(height), horizontalAlign, text, tag, dType);
                if (data != null)
                {
                    // Only this overload sets fontFamily; entries from the seven-argument overload
                    // keep whatever ModelTextCreationData starts with.
                    data.fontFamily = fontFamily;
                    this.m_modelTextList.Add(data);
                    // Keeps this instance reachable by the garbage collector up to this point in
                    // the method.
                    GC.KeepAlive(this);
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        [return:MarshalAs(UnmanagedType.U1)]
        public bool newModelText(string text, string tag, double height, XYZ position, XYZ directionX, XYZ directionY, DataType dType)
        {
            bool result;
            ModelTextCreationData data;
            new CUnit();
            data = null;
            if (((text != null) && (position != null)) && ((directionX != null) && (directionY != null)))
            {
                // Raises the world Y coordinate by four fifths of the height before converting, so
                // height 5 places the origin at Y + 4. The shift follows world Y, not directionY.
                data = new ModelTextCreationData(CUnit.mmTofeetXYZ(new XYZ(position.X, position.Y + ((4.0 * height) / 5.0), position.Z)), directionX, directionY, CUnit.mmTofeet(height), HorizontalAlign.Center, text, tag, dType);
                if (data != null)
                {
                    this.m_modelTextList.Add(data);
                    GC.KeepAlive(this);
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns false on a null document, a null or empty list, or a missing default model text
        /// type. Otherwise it returns true, even when single elements fail to be created or set up.
        /// </summary>
        [return:MarshalAs(UnmanagedType.U1)]
        public static bool createModelTexts(Document familyDocument, List<ModelTextCreationData> modelTextDataList, string subCategoryName)
        {
            if (familyDocument == null || modelTextDataList == null || modelTextDataList.Count < 1)
            {
                return false;
            }
            ModelTextType textType = null;
            short typeIndex = 1;
            ElementId defaultTypeId = familyDocument.GetDefaultElementTypeId(ElementTypeGroup.ModelTextType);
            List<View> list = ElementIter.ViewInstances(familyDocument, BuiltInCategory.OST_Views, ViewType.FloorPlan);
            View view = null;
            if (list.Count > 0)
            {
                view = list[0];
            }
            if (defaultTypeId == ElementId.InvalidElementId)
            {
                return false;
            }
            Element element = familyDocument.GetElement(defaultTypeId);
            if (element == null)
            {
                return false;
            }
            // A direct cast, so an element that is not a ModelTextType throws instead of becoming
            // null.
            textType = (ModelTextType) element;
            foreach (ModelTextCreationData current in modelTextDataList)
            {
                if (textType != null)
                {
                    double textSizeMm = Math.Round(current.textSize * 304.8, 1);
                    // The first entry renames the document's default type itself. Each later entry
                    // duplicates the type made last under the next index, so every entry gets its
                    // own type even when sizes repeat. For example, a textSize of 0.00984252 ft
                    // rounds to 3.0 mm, which names the types "standard 1 3 mm", then "standard 2
                    // 3 mm".
                    if (typeIndex == 1)
                    {
                        textType.Name = (("standard " + typeIndex) + " ") + textSizeMm + " mm";
                    }
                    else
                    {
                        textType = (ModelTextType) textType.Duplicate((("standard " + typeIndex) + " ") + textSizeMm + " mm");
                    }
                    // Sets the size in the feet value kept on the entry; the millimetre figure is
                    // used only in the name.
                    textType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(current.textSize);
                    textType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(current.fontFamily);
                    typeIndex = (short) (typeIndex + 1);
                }
                // The plane is built from the entry's baseVec and upVec through the world origin,
                // so the text lies in that plane.
                SketchPlane plane = CSupport.createSketchPlane(familyDocument, current.baseVec, current.upVec, new XYZ(0.0, 0.0, 0.0));
                // The last argument gives the text a depth of CUnit.mmTofeet(1.0).
                ModelText instance = familyDocument.FamilyCreate.NewModelText(current.text, textType, plane, current.origin, current.horizontalAlign, CUnit.mmTofeet(1.0));
                if (instance != null)
                {
                    // Moves the new element by the gap between its reported location and the
                    // stored origin, so it ends up exactly at origin wherever the creation call
                    // placed it.
                    LocationPoint location = (LocationPoint) instance.Location;
                    XYZ point = location.Point;
                    XYZ translation = current.origin.Subtract(point);
                    ElementTransformUtils.MoveElement(familyDocument, instance.Id, translation);
                    // Only tagged entries get linked to family parameters.
                    if (!string.IsNullOrEmpty(current.tag))
                    {
                        ForgeTypeId specTypeId = null;
                        ForgeTypeId groupTypeId = null;
                        // DTText entries get a Text parameter in the text group. For other data
                        // types, apart from DTDirection, both ids stay null when they are passed
                        // on.
                        if (current.dataType == DataType.DTText)
                        {
                            specTypeId = Welvidor.RevitAPI.Unit.ForgeSupport.FParameterType.GetId("Text");
                            groupTypeId = Welvidor.RevitAPI.Unit.ForgeSupport.FBuiltInParameterGroup.GetId("PG_TEXT");
                        }
                        else if (current.dataType == DataType.DTDirection)
                        {
                            // Skips the rest of this entry, so a DTDirection text is linked to no
                            // parameters and is given no subcategory.
                            continue;
                        }
                        FamilyParameter tagParameter = ForgeCalls.FamilyManager_AddParameter(familyDocument.FamilyManager, current.tag, groupTypeId, specTypeId, false);
                        Parameter textParameter = instance.get_Parameter(BuiltInParameter.TEXT_TEXT);
                        if ((tagParameter != null) && (textParameter != null))
                        {
                            // The family parameter starts out holding the entry's text when the
                            // created element has text, and its tag otherwise. The association
                            // that follows makes the element's text follow that parameter.
                            if (instance.Text != null)
                            {
                                familyDocument.FamilyManager.Set(tagParameter, current.text);
                            }
                            else
                            {
                                familyDocument.FamilyManager.Set(tagParameter, current.tag);
                            }
                            familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(textParameter, tagParameter);
                        }
                        // Looks up an existing "<tag> Visibility" parameter first, so entries that
                        // share a tag share one Yes/No visibility switch.
                        FamilyParameter visibilityParameter = familyDocument.FamilyManager.get_Parameter(current.tag + " Visibility");
                        if (visibilityParameter == null)
                        {
                            visibilityParameter = ForgeCalls.FamilyManager_AddParameter(familyDocument.FamilyManager, current.tag + " Visibility", Welvidor.RevitAPI.Unit.ForgeSupport.FBuiltInParameterGroup.GetId("PG_VISIBILITY"), Welvidor.RevitAPI.Unit.ForgeSupport.FParameterType.GetId("YesNo"), false);
                        }
                        Parameter visibleParameter = instance.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM);
                        if ((visibleParameter != null) && (visibilityParameter != null))
                        {
                            familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(visibleParameter, visibilityParameter);
                        }
                    }
                    // Any exception in this block is discarded, which leaves the element in
                    // whatever subcategory it already has.
                    try
                    {
                        Category category = familyDocument.OwnerFamily.FamilyCategory;
                        CategoryNameMap subCategories = category.SubCategories;
                        // The subcategory is looked up by this fixed name in the owner family's
                        // category. When subCategoryName is given, a GenericModel subcategory of
                        // that name is used instead, and it takes the fixed subcategory's material
                        // if that is not null.
                        Category subCategory = subCategories["magi2D"];
                        if (!string.IsNullOrWhiteSpace(subCategoryName))
                        {
                            Material material = subCategory.Material;
                            subCategory = LineStyleUtils.CreateSubCategory(familyDocument, BuiltInCategory.OST_GenericModel, subCategoryName);
                            if (material != null)
                            {
                                subCategory.Material = material;
                            }
                        }
                        instance.Subcategory = subCategory;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return true;
        }
    }
}
