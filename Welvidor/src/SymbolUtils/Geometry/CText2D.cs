/*
 * Builds text-note creation data in millimetre-based symbol coordinates and turns it into Revit
 * text notes inside family documents. CText2D instances collect TextNoteCreationData records
 * through the newTextNote overloads, which convert positions and heights from millimetres to feet.
 * The static createTextNotes places a list of such records into a view of a family document and
 * keeps one text type per rounded text height. createSmartTextNotes does the same inside a Generic
 * Annotation family under its own transaction, and ties each note's visibility to a Yes/No family
 * parameter. The two update methods open each label family with EditFamily, run
 * createSmartTextNotes there, pass the parameters up one level and load the edited families back
 * into the project document.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Autodesk.Revit.DB;

using Welvidor;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.RevitCommonUtils;

using Welvidor.SymbolUtils.Creation;
using Welvidor.SymbolUtils.Utility;

namespace Welvidor.SymbolUtils.Geometry
{
    /// <summary>
    /// TextNote2D geometry is an acol of TextNote. TextNote is 1 text note. A TextNote has position, direction, character height (TextNote Height), text character, etc.
    /// </summary>
    public class CText2D
    {
        private Document m_familyDocument;

        /// <summary>
        /// Holds the records appended by the newTextNote overloads, in call order.
        /// </summary>
        private List<TextNoteCreationData> m_textNoteList;
        private List<ModelTextCreationData> m_modelTextList;

        /// <summary>
        /// The constructor
        /// </summary>
        /// <returns></returns>
        public CText2D()
        {
            // Starts empty so every newTextNote overload can append without a null check.
            this.m_textNoteList = new List<TextNoteCreationData>();
        }

        /// <summary>
        /// The list of text notes.
        /// </summary>
        /// <returns></returns>
        public List<TextNoteCreationData> textNoteDataList
        {
            get
            {
                // The getter returns this internal list itself, not a copy. Callers see later
                // additions, and if they pass it to createTextNotes, createdTextNoteId is filled
                // in on these same records.
                List<TextNoteCreationData> pTextNoteList = this.m_textNoteList;

                return pTextNoteList;
            }
        }

        /// <summary>
        /// Add a TextNote member to TextNote2D.
        /// </summary>
        /// <param name="[in]text"> The text of a TextNote.</param>
        /// <param name="[in]height"> A TextNote height. unit : mm </param>
        /// <param name="[in]position"> The base location point of text characters.</param>
        /// <param name="[in]directionX">_ (DirectionX) is parallel with a base line.</param>
        /// <param name="[in]directionY">_ (DirectionY) is perpendicular to a base line.</param>
        /// <param name="[in]textAlignFlag">The text alignment setting flag.</param>
        /// <param name="[in]fontFamily">The text font family.</param>
        /// <param name="[in]widthFactor">The text width factor.</param>
        /// <returns><c>true</c>, if this TextNote was added to the set, <c>false</c> otherwise.</returns>
        public bool newTextNote(string text, double height, XYZ position, XYZ directionX, XYZ directionY,
                                textAlignmentFlag textAlignFlag, string fontFamily, double widthFactor)
        {
            TextNoteCreationData txtNote = null;

            // Building the record, including any unit conversion and alignment handling, is left
            // to TextNoteCreationData.newTextNoteData. A null result means the input was rejected,
            // and nothing is added.
            txtNote = TextNoteCreationData.newTextNoteData(text, height, position, directionX, directionY, textAlignFlag, fontFamily, widthFactor);

            if (txtNote != null)
            {
                this.m_textNoteList.Add(txtNote);

                // GC.KeepAlive only keeps this instance reachable up to this point; it does not
                // affect the list contents.
                GC.KeepAlive(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a centred note whose inputs are in millimetres. It returns false, adding nothing,
        /// if text, position or either direction is null; height is not checked, so zero or
        /// negative values pass through.
        /// </summary>
        public bool newTextNote(string text, double height, XYZ position, XYZ directionX, XYZ directionY)
        {
            TextNoteCreationData txtNote = null;
            CUnit unit = new CUnit();

            txtNote = null;

            if ((text != null) && (position != null) && (directionX != null) && (directionY != null))
            {
                // The base point is raised along world Y, not along directionY, by four fifths of
                // the height before conversion to feet: height 5 mm at (10, 20, 0) gives (10, 24,
                // 0) mm. The height is converted on its own and alignment is fixed to Center.
                txtNote = new TextNoteCreationData(CUnit.mmTofeetXYZ(new XYZ(position.X,
                                                                             position.Y + (4 * height / 5),
                                                                             position.Z)),
                                                   directionX,
                                                   directionY,
                                                   CUnit.mmTofeet(height),
                                                   HorizontalTextAlignment.Center,
                                                   text);

                if (txtNote != null)
                {
                    this.m_textNoteList.Add(txtNote);

                    GC.KeepAlive(this);
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Add a TextNote member to TextNote2D. Align of newTextNote2018 is different from align of newTextNote in 2018.
        /// </summary>
        /// <param name="[in]text"> The text of a TextNote.</param>
        /// <param name="[in]height"> A TextNote height. unit : mm </param>
        /// <param name="[in]position"> The base location point of text characters.</param>
        /// <param name="[in]directionX">_ (DirectionX) is parallel with a base line.</param>
        /// <param name="[in]directionY">_ (DirectionY) is perpendicular to a base line.</param>
        /// <param name="[in]textAlignFlag">The text alignment setting flag.</param>
        /// <param name="[in]fontFamily">The text font family.</param>
        /// <param name="[in]widthFactor">The width factor.</param>
        /// <returns><c>true</c>, if this TextNote was added to the set, <c>false</c> otherwise.</returns>
        public bool newTextNote2018(string text, double height, XYZ position, XYZ directionX, XYZ directionY,
                                    textAlignmentFlag textAlignFlag, string fontFamily, double widthFactor)
        {
            // Every distance in this method stays in millimetres until the final conversion.
            // SymbolConversionFactors supplies the height scale and the per-alignment offsets.
            SymbolConversionFactors scFactors;
            double addDistance = 0.0;
            double yDir = 0.0;
            double convertedTextHeight;
            TextNoteCreationData noteData;
            CUnit unit = new CUnit();

            scFactors = null;
            XYZ adjTextNotePos = null;
            noteData = null;

            // This overload uses the same null rule as the others: any null reference input
            // returns false and leaves the list unchanged.
            if ((text != null) && (position != null) && (directionX != null) && (directionY != null))
            {
                scFactors = new SymbolConversionFactors();

                // The requested height is scaled by textHeightFactor. The scaled value is both the
                // note height and the unit for the alignment offset below, so a factor f and a
                // height of 10 mm give 10f mm for each.
                convertedTextHeight = scFactors.textHeightFactor * height;
                addDistance = 0.0;
                yDir = 0.0;

                short flagn = (short)textAlignFlag;

                HorizontalTextAlignment horAlign;
                horAlign = HorizontalTextAlignment.Center;
                // The vertical part of the flag selects the horizontal alignment. Each *_top flag
                // maps to Left, each *_cen flag and middle map to Center, each *_bottom flag maps
                // to Right, and any other value falls back to Center.
                switch (textAlignFlag)
                {
                    case textAlignmentFlag.left_top:
                    case textAlignmentFlag.middle_top:
                    case textAlignmentFlag.right_top:
                    case textAlignmentFlag.auto_top:
                        {
                            horAlign = HorizontalTextAlignment.Left;
                            break;
                        }

                    case textAlignmentFlag.left_cen:
                    case textAlignmentFlag.middle_cen:
                    case textAlignmentFlag.right_cen:
                    case textAlignmentFlag.auto_cen:
                    case textAlignmentFlag.middle:
                        {
                            yDir = 0.0;
                            horAlign = HorizontalTextAlignment.Center;
                            break;
                        }

                    case textAlignmentFlag.left_bottom:
                    case textAlignmentFlag.middle_bottom:
                    case textAlignmentFlag.right_bottom:
                    case textAlignmentFlag.auto_bottom:
                        {
                            horAlign = HorizontalTextAlignment.Right;
                            break;
                        }

                    default:
                        {
                            horAlign = HorizontalTextAlignment.Center;
                            yDir = 0.0;
                            break;
                        }
                }


                // The horizontal part of the flag selects which SymbolConversionFactors offset
                // applies, always multiplied by convertedTextHeight. left_* flags use
                // textAlignmentFlag_left_cen_right, middle_* flags use textAlignmentFlag_bottom,
                // right_* and middle use textAlignmentFlag_middle, auto_* flags use
                // textAlignmentFlag_top, and anything else uses textAlignmentFlag_Other.
                switch (textAlignFlag)
                {
                    case textAlignmentFlag.left_top:
                    case textAlignmentFlag.left_cen:
                    case textAlignmentFlag.left_bottom:
                        {
                            addDistance = scFactors.textAlignmentFlag_left_cen_right * convertedTextHeight;
                            break;
                        }

                    case textAlignmentFlag.middle_top:
                    case textAlignmentFlag.middle_cen:
                    case textAlignmentFlag.middle_bottom:
                        {
                            addDistance = scFactors.textAlignmentFlag_bottom * convertedTextHeight;
                            break;
                        }

                    case textAlignmentFlag.right_top:
                    case textAlignmentFlag.right_cen:
                    case textAlignmentFlag.right_bottom:
                    case textAlignmentFlag.middle:
                        {
                            addDistance = scFactors.textAlignmentFlag_middle * convertedTextHeight;
                            break;
                        }

                    case textAlignmentFlag.auto_top:
                    case textAlignmentFlag.auto_cen:
                    case textAlignmentFlag.auto_bottom:
                        {
                            addDistance = scFactors.textAlignmentFlag_top * convertedTextHeight;
                            break;
                        }

                    default:
                        {
                            addDistance = scFactors.textAlignmentFlag_Other * convertedTextHeight;
                            break;
                        }
                }


                // The base point moves by yDir along directionX and by addDistance along
                // directionY, both in millimetres. Every branch above leaves yDir at 0.0, so an
                // addDistance of 2 mm with directionY (0, 1, 0) moves (10, 20, 0) to (10, 22, 0).
                adjTextNotePos = position.Add(directionX.Multiply(yDir));
                adjTextNotePos = adjTextNotePos.Add(directionY.Multiply(addDistance));

                // Position and height are converted from millimetres to feet here. The direction
                // vectors are passed on unchanged.
                noteData = new TextNoteCreationData(CUnit.mmTofeetXYZ(adjTextNotePos),
                                                    directionX,
                                                    directionY,
                                                    CUnit.mmTofeet(convertedTextHeight),
                                                    horAlign,
                                                    text);

                if (noteData != null)
                {
                    // Font and width factor are only kept on the record; they reach a text type
                    // when createTextNotes or createSmartTextNotes creates the note.
                    noteData.fontFamily = fontFamily;
                    noteData.widthFactor = widthFactor;
                    // With this flag set, the create methods skip verticalTextAlign and write
                    // textAlign into the note's horizontal alignment instead.
                    noteData.suppress2019VerticalAlignment = true;

                    this.m_textNoteList.Add(noteData);

                    GC.KeepAlive(this);
                    return true;
                }

                return false;
            }

            return false;
        }


        /// <summary>
        /// Adds the TextNote list to Document.
        /// </summary>
        /// <returns><c>true</c>, if TextNote list was added to the Document, <c>false</c> otherwise.</returns>
        /// <param name="[in,out](short)<Document> familyDocument"> The Document of a family.</param>
        /// <param name="[in](short)<List<CALT.Revit.API.Document> textNoteDataList"> The text note creation data list.</param>
        public static bool createTextNotes(Document familyDocument, List<TextNoteCreationData> textNoteDataList, View view, bool setLength)
        {
            // Needs an open transaction on familyDocument, because it renames and duplicates text
            // types and creates notes without starting a transaction itself.
            TextNoteCreationData noteInfo;
            TextNoteType textNoteType = null;
            ElementId bodyId = null;
            Element bodyObj = null;
            TextNoteOptions txtOpts;
            string newTypeName;
            List<ElementType> elementList;
            TextNote noteObject;
            bool noteFound = false;

            bodyObj = null;
            noteInfo = null;
            txtOpts = null;
            newTypeName = null;
            elementList = null;
            noteObject = null;
            textNoteType = null;

            // Any null argument or an empty list returns false before the document is touched.
            if (view == null)
            {
                return false;
            }

            if (familyDocument == null)
            {
                return false;
            }

            if (textNoteDataList == null)
            {
                return false;
            }

            if (textNoteDataList.Count < 1)
            {
                return false;
            }


            // The document's default text type is the starting point for the naming below. Without
            // a valid default id, or if its element cannot be found, nothing is created.
            bodyId = familyDocument.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);

            if (bodyId != ElementId.InvalidElementId)
            {
                bodyObj = familyDocument.GetElement(bodyId);

                if (bodyObj != null)
                {
                    textNoteType = bodyObj as TextNoteType;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }


            // Counts the text types handled so far. The first record renames the default type in
            // place, and each later record looks up or duplicates a type instead.
            short TextNoteTypeCnt = 1;

            if (textNoteDataList.Count > 0)
            {
                if (view != null)
                {
                    foreach (TextNoteCreationData txtCreationData in textNoteDataList)
                    {
                        txtOpts = null;

                        if (textNoteType != null)
                        {
                            double textHeightConvByViewScale;

                            // textSize is in feet; multiplying by 304.8 mm per foot and rounding
                            // to one decimal gives the size in the type name. For example, 0.0082
                            // ft becomes 2.49936 mm, shown as 2.5, giving "standard - 2.5 mm".
                            textHeightConvByViewScale = Math.Round(txtCreationData.textSize * 304.8, 1);

                            if (TextNoteTypeCnt == 1)
                            {
                                // The default type is renamed after the first record's size,
                                // whatever name it had before.
                                textNoteType.Name = "standard - " + textHeightConvByViewScale + " mm";
                            }
                            else
                            {
                                newTypeName = "standard - " + textHeightConvByViewScale + " mm";

                                // Records whose sizes round to the same value share one type,
                                // including the renamed default. Because the parameters below are
                                // written on every pass, the last record that uses a type decides
                                // the font and width scale for all notes of that type.
                                elementList = ElementIter.ElementTypes(familyDocument, typeof(TextElementType), newTypeName);

                                if (elementList.Count > 0)
                                {
                                    textNoteType = elementList[0] as TextNoteType;
                                }
                                else
                                {
                                    // A new type is copied from whichever type the previous record
                                    // used, and its parameters are then overwritten below.
                                    textNoteType = textNoteType.Duplicate(newTypeName) as TextNoteType;
                                }
                            }

                            // These writes change the shared type, not the single note. Font,
                            // width scale and size come from the record, while background and
                            // leader offset get the same values for every record.
                            textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(txtCreationData.fontFamily);
                            textNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(txtCreationData.widthFactor);
                            textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(txtCreationData.textSize);
                            textNoteType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(1);
                            textNoteType.get_Parameter(BuiltInParameter.LEADER_OFFSET_SHEET).Set(0.0);

                            txtOpts = new TextNoteOptions();

                            // The note is tied to the type just chosen, so its look follows that
                            // type's final parameter values.
                            txtOpts.TypeId = textNoteType.Id;
                            txtOpts.HorizontalAlignment = txtCreationData.horizontalTextAlign;

                            // Records built by newTextNote2018 set suppress2019VerticalAlignment,
                            // so they keep the default vertical alignment and take their
                            // horizontal alignment from textAlign.
                            if (!txtCreationData.suppress2019VerticalAlignment)
                            {
                                txtOpts.VerticalAlignment = txtCreationData.verticalTextAlign;
                            }
                            else
                            {
                                txtOpts.HorizontalAlignment = txtCreationData.textAlign;
                            }

                            double rotation = 0.0;
                            // AngleOnPlaneTo measures counterclockwise about Z from the X axis to
                            // baseVec, giving a value from 0 up to 2π radians; for example, a
                            // baseVec along +Y gives π/2.
                            rotation = XYZ.BasisX.AngleOnPlaneTo(txtCreationData.baseVec, XYZ.BasisZ);
                            txtOpts.Rotation = rotation;

                            TextNoteTypeCnt = (short)(TextNoteTypeCnt + 1);
                        }

                        double textLen;

                        // The width estimate allows 1.1 text heights per character, in feet:
                        // textSize 0.01 ft with 5 characters gives 0.055 ft. The estimate is only
                        // applied when setLength is true.
                        textLen = 1.1 * txtCreationData.textSize * txtCreationData.text.Length;

                        // The note is placed at the record's origin, which the newTextNote
                        // overloads stored in feet.
                        noteObject = TextNote.Create(familyDocument,
                                                     view.Id,
                                                     txtCreationData.origin,
                                                     txtCreationData.text,
                                                     txtOpts);

                        if (noteObject != null)
                        {
                            noteObject.get_Parameter(BuiltInParameter.ALL_MODEL_IS_INSTANCE).Set(0);
                            noteFound = true;

                            if (setLength)
                            {
                                noteObject.Width = textLen;
                            }

                            // Writing the new element id back into the record lets the caller find
                            // each created note through its own list.
                            txtCreationData.createdTextNoteId = noteObject.Id;
                        }
                    }
                }

                // Returns true once the list has been processed, whether or not every
                // TextNote.Create call produced a note.
                return true;
            }
            return false;
        }


        /// <summary>
        /// Adds the TextNote list to Document.
        /// </summary>
        /// <returns><c>true</c>, if TextNote list was added to the Document, <c>false</c> otherwise.</returns>
        /// <param name="[in,out](short)<Document> familyDocument"> The Document of a family.</param>
        /// <param name="[in](short)<List<CALT.Revit.API.Document> textNoteDataList"> The text note creation data list.</param>
        public static bool createTextNotes(Document familyDocument, List<TextNoteCreationData> textNoteDataList, View view)
        {
            bool ret;

            // Sets setLength to true, so each note's width comes from the text-length estimate.
            ret = createTextNotes(familyDocument, textNoteDataList, view, true);

            return ret;
        }


        /// <summary>
        /// Create TextNotes in 2d Symbol Document using TextNote Family Document
        /// </summary>
        /// <param name="[in/out]familyDocument_</param>
        /// <param name="[in]instance_</param>
        /// <param name="[in]view_</param>
        /// <returns><c>true</c>, if it's created the non-rotatable label , <c>false</c> otherwise.</returns>
        public static bool createSmartTextNotes(Document twoDSymbolDocument, Document nestedFamilyDocumentForText, List<TextNoteCreationData> textNoteDataList,
                                                View view, ref List<string> isVisibleParamList, bool isVibleParamIsInstance)
        {
            // The transaction belongs to the nested text family document. The finally block
            // disposes it on every exit, including the argument exceptions thrown below.
            CTransaction nfTransaction01 = null;
            List<string> paramList;
            TextNoteCreationData noteInfo;
            TextNoteType textNoteType = null;
            int addLabelParamNameCount;
            TextNoteOptions txtOpts;
            XYZ txtNoteOrigine;
            bool returnValue = true;
            bool noteFound = false;

            string newTypeName;
            List<ElementType> elementList;
            ElementId bodyId = null;
            Element bodyObj = null;

            bodyObj = null;
            noteInfo = null;
            txtOpts = null;
            newTypeName = null;
            elementList = null;
            txtNoteOrigine = null;
            TextNote noteObject = null;
            textNoteType = null;

            string nameOfVisibilityParam;
            FamilyParameter visibilityParam = null;

            nameOfVisibilityParam = null;

            nfTransaction01 = new CTransaction(nestedFamilyDocumentForText, "Family Document 03");

            try
            {
                // The ref list is always replaced by a new one, so the caller receives only the
                // parameter names created in this call.
                isVisibleParamList = new List<string>();

                returnValue = true;

                // Only a Generic Annotation family is edited. Any other category returns false
                // before the transaction starts and leaves the list empty.
                if ((long)ElemId.GetCategoryValue(nestedFamilyDocumentForText.OwnerFamily.FamilyCategory.Id) == (int)BuiltInCategory.OST_GenericAnnotation)
                {
                    nfTransaction01.start();

                    textNoteType = null;

                    // Each failed check logs through StaticUtils.traceError and throws
                    // System.ArgumentException, so the started transaction is never committed.
                    if (view == null)
                    {
                        StaticUtils.traceError(nestedFamilyDocumentForText.Application, "CText2D::createSmartTextNotes/input view is null\n");
                        throw new System.ArgumentException("input view is null");
                    }

                    if (nestedFamilyDocumentForText == null)
                    {
                        StaticUtils.traceError(nestedFamilyDocumentForText.Application, "CText2D::createSmartTextNotes/input familyDocument is null\n");
                        throw new System.ArgumentException("input familyDocument is null");
                    }

                    if (textNoteDataList == null)
                    {
                        StaticUtils.traceError(nestedFamilyDocumentForText.Application, "CText2D::createSmartTextNotes/input textNoteDataList is null\n");
                        throw new System.ArgumentException("input textNoteDataList is null");
                    }

                    if (textNoteDataList.Count < 1)
                    {
                        StaticUtils.traceError(nestedFamilyDocumentForText.Application, "CText2D::createSmartTextNotes/input textNoteDataList is empty\n");
                        throw new System.ArgumentException("input textNoteDataList is empty");
                    }


                    // As in createTextNotes, the default text type must exist; here its absence is
                    // raised as an exception instead of a false return.
                    bodyId = nestedFamilyDocumentForText.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
                    if (bodyId != ElementId.InvalidElementId)
                    {
                        bodyObj = nestedFamilyDocumentForText.GetElement(bodyId);

                        if (bodyObj != null)
                        {
                            textNoteType = bodyObj as TextNoteType;
                        }
                        else
                        {
                            StaticUtils.traceError(nestedFamilyDocumentForText.Application, "CText2D::createSmartTextNotes/Does not exist defult TextNoteType in this Document\n");
                            throw new System.ArgumentException("Does not exist defult TextNoteType in this Document");
                        }
                    }
                    else
                    {
                        StaticUtils.traceError(nestedFamilyDocumentForText.Application, "CText2D::createSmartTextNotes/Does not exist defult TextNoteType in this Document\n");
                        throw new System.ArgumentException("Does not exist defult TextNoteType in this Document");
                    }


                    // Type naming, reuse and duplication follow the rules of createTextNotes:
                    // records that round to the same size share one type, and the last such record
                    // sets its font and width scale.
                    short TextNoteTypeCnt = 1;

                    foreach (TextNoteCreationData txtCreationData in textNoteDataList)
                    {
                        txtOpts = null;

                        if (textNoteType != null)
                        {
                            double textHeightConvByViewScale;

                            // This uses the same feet-to-millimetre rounding as createTextNotes,
                            // so the two methods produce matching type names for equal sizes.
                            textHeightConvByViewScale = Math.Round(txtCreationData.textSize * 304.8, 1);

                            if (TextNoteTypeCnt == 1)
                            {
                                textNoteType.Name = "standard - " + textHeightConvByViewScale + " mm";
                            }
                            else
                            {
                                newTypeName = "standard - " + textHeightConvByViewScale + " mm";

                                elementList = ElementIter.ElementTypes(nestedFamilyDocumentForText, typeof(TextElementType), newTypeName);

                                if (elementList.Count > 0)
                                {
                                    textNoteType = elementList[0] as TextNoteType;
                                }
                                else
                                {
                                    textNoteType = textNoteType.Duplicate(newTypeName) as TextNoteType;
                                }
                            }

                            textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(txtCreationData.textSize);
                            textNoteType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(1);
                            textNoteType.get_Parameter(BuiltInParameter.LEADER_OFFSET_SHEET).Set(0.0);

                            if (((long)ElemId.GetCategoryValue(twoDSymbolDocument.OwnerFamily.FamilyCategory.Id) != (int)BuiltInCategory.OST_DetailComponents) &&
                                ((long)ElemId.GetCategoryValue(twoDSymbolDocument.OwnerFamily.FamilyCategory.Id) != (int)BuiltInCategory.OST_AnnotationSymbols))
                            {
                                textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(txtCreationData.fontFamily);
                                textNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(txtCreationData.widthFactor);
                            }
                            else
                            {
                                textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(txtCreationData.fontFamily);
                                textNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(txtCreationData.widthFactor);
                            }

                            txtOpts = new TextNoteOptions();

                            txtOpts.TypeId = textNoteType.Id;
                            txtOpts.HorizontalAlignment = txtCreationData.horizontalTextAlign;

                            if (!txtCreationData.suppress2019VerticalAlignment)
                            {
                                txtOpts.VerticalAlignment = txtCreationData.verticalTextAlign;
                            }
                            else
                            {
                                txtOpts.HorizontalAlignment = txtCreationData.textAlign;
                            }

                            double rotation = 0.0;

                            // The rotation is taken from baseVec in the same way as in
                            // createTextNotes, counterclockwise about Z from the X axis.
                            rotation = XYZ.BasisX.AngleOnPlaneTo(txtCreationData.baseVec, XYZ.BasisZ);

                            txtOpts.Rotation = rotation;

                            TextNoteTypeCnt = (short)(TextNoteTypeCnt + 1);
                        }

                        double textLen;

                        // Unlike createTextNotes, this method always applies the width, using the
                        // same 1.1 × textSize × length estimate.
                        textLen = 1.1 * txtCreationData.textSize * txtCreationData.text.Length;
                        // Each note is placed at XYZ.Zero unless the 2D symbol family is a Generic
                        // Annotation and the record's origin lies within ShortCurveTolerance of
                        // zero. Only in that case does CSupport.calculateOriginBySubtract supply
                        // the origin.
                        txtNoteOrigine = XYZ.Zero;

                        if (((long)ElemId.GetCategoryValue(twoDSymbolDocument.OwnerFamily.FamilyCategory.Id) == (int)BuiltInCategory.OST_GenericAnnotation) &&

                            ((txtCreationData.origin.Subtract(XYZ.Zero).GetLength()) < nestedFamilyDocumentForText.Application.ShortCurveTolerance))
                        {
                            txtNoteOrigine = CSupport.calculateOriginBySubtract(txtCreationData.origin, nestedFamilyDocumentForText.Application);
                        }

                        noteObject = TextNote.Create(nestedFamilyDocumentForText,
                                                     view.Id,
                                                     txtNoteOrigine,
                                                     txtCreationData.text,
                                                     txtOpts);

                        if (noteObject != null)
                        {
                            noteObject.get_Parameter(BuiltInParameter.ALL_MODEL_IS_INSTANCE).Set(0);
                            // Visibility parameter names are made unique within this call by
                            // adding a counter suffix: two notes with text "A" get "IsVisibleA"
                            // and "IsVisibleA_1".
                            nameOfVisibilityParam = "IsVisible" + txtCreationData.text;
                            addLabelParamNameCount = 0;

                            while (isVisibleParamList.Contains(nameOfVisibilityParam))
                            {
                                addLabelParamNameCount = addLabelParamNameCount + 1;
                                nameOfVisibilityParam = "IsVisible" + txtCreationData.text + "_" + addLabelParamNameCount;
                            }

                            isVisibleParamList.Add(nameOfVisibilityParam);

                            // An existing family parameter with that name is reused. Otherwise a
                            // Yes/No parameter is added under the visibility group, as an instance
                            // or type parameter according to isVibleParamIsInstance.
                            visibilityParam = nestedFamilyDocumentForText.FamilyManager.get_Parameter((nameOfVisibilityParam));

                            if (visibilityParam == null)
                            {
                                visibilityParam = ForgeCalls.FamilyManager_AddParameter(nestedFamilyDocumentForText.FamilyManager,
                                                                                        nameOfVisibilityParam,
                                                                                        FBuiltInParameterGroup.GetId("PG_VISIBILITY"),
                                                                                        FParameterType.GetId("YesNo"),
                                                                                        isVibleParamIsInstance);
                            }

                            noteFound = true;

                            noteObject.Width = textLen;

                            if (visibilityParam != null)
                            {
                                // The note's visibility parameter is bound to the family
                                // parameter, and the family parameter is set to 0 (No) for the
                                // current family type, so the note starts hidden there.
                                Parameter txtNoteVisibilityParam = noteObject.get_Parameter(BuiltInParameter.ELEM_IS_INSTANCE_TEXT_VISIBLE_PARAM);
                                nestedFamilyDocumentForText.FamilyManager.AssociateElementParameterToFamilyParameter(txtNoteVisibilityParam, visibilityParam);
                                nestedFamilyDocumentForText.FamilyManager.Set(visibilityParam, 0);

                                returnValue = returnValue & returnValue;
                            }
                            else
                            {
                                // A missing parameter or a failed note makes the result false, but
                                // the loop continues with the remaining records and the
                                // transaction is still committed.
                                returnValue = false;
                            }

                        }
                        else
                        {
                            returnValue = false;
                        }
                    }


                    nfTransaction01.commit();
                    return returnValue;
                }
                else
                {
                    return false;
                }

            }
            finally
            {
                if (nfTransaction01 != null)
                    nfTransaction01.Dispose();
            }
        }
        /// <summary>
        /// It's update TextNode and label instances. user can choose how to convert parent family text.
        /// </summary>
        /// <returns><c>true</c>, if it's updated the label instances , <c>false</c> otherwise.</returns>
        public static bool updateSmartTextSymbol(CLabelData lData, List<TextNoteCreationData> textNoteDataList, Document document, bool isKeepTextReadable)
        {
            // Works three levels deep. The project document holds label instances, each label's
            // family (the 2D symbol) holds a nested family instance, and the notes are created
            // inside that nested family. The edits then travel back up as each family is loaded
            // into its parent.
            ElementId labelId = null;

            Document twoDSymbolDocument;
            CTransaction twoDSymbolTransaction01;

            Document nestedFamilyDocumentForText;
            Family nestedFamilyForText;
            Family twoDSymbolFamily;

            FamilySymbol symbolForLabel = null;
            FamilyInstance instanceForLabel;

            List<string> isVisibleParamList = null;
            List<Element> elems;
            List<string>.Enumerator enumerator2;

            instanceForLabel = null;
            twoDSymbolDocument = null;
            elems = null;
            nestedFamilyDocumentForText = null;
            nestedFamilyForText = null;
            twoDSymbolFamily = null;
            symbolForLabel = null;
            twoDSymbolTransaction01 = null;
            Autodesk.Revit.Exceptions.ArgumentException exp3 = null;
            Autodesk.Revit.Exceptions.InvalidOperationException exp4 = null;
            string txt = null;
            Parameter nestedParameterForLabel = null;

            // lData.labelElemIds lists the label instances to update, processed in order. A caught
            // exception stops the loop, and labels reloaded before it keep their changes.
            List<ElementId>.Enumerator enumerator = lData.labelElemIds.GetEnumerator();
            while (enumerator.MoveNext())
            {
                labelId = enumerator.Current;
                isVisibleParamList = null;
                // Ids that do not resolve to a FamilyInstance are skipped.
                instanceForLabel = document.GetElement(labelId) as FamilyInstance;

                if (instanceForLabel != null)
                {
                    twoDSymbolDocument = null;

                    try
                    {
                        // EditFamily opens the label's family as a separate document. Changes made
                        // there reach the project only through the loadFamily call further down.
                        twoDSymbolDocument = document.EditFamily(instanceForLabel.Symbol.Family);

                        if (twoDSymbolDocument == null)
                        {
                            continue;
                        }

                        int nIsKeepTextReadable;
                        if (isKeepTextReadable)
                            nIsKeepTextReadable = 1;
                        else
                            nIsKeepTextReadable = 0;
                        // The keep-text-readable choice is passed as 1 or 0 and applied to both
                        // the 2D symbol family and the nested text family.
                        CCreate2D.setKeepTextReadable(twoDSymbolDocument.OwnerFamily, nIsKeepTextReadable);
                        elems = CElementIter.findElements(twoDSymbolDocument, typeof(FamilyInstance));

                        if (elems.Count > 0)
                        {
                            // Only the first FamilyInstance found in the 2D symbol is treated as
                            // the nested text family.
                            FamilyInstance twoDNestetInstance = elems[0] as FamilyInstance;

                            nestedFamilyForText = null;
                            symbolForLabel = null;

                            if (twoDNestetInstance != null)
                            {
                                nestedFamilyDocumentForText = twoDSymbolDocument.EditFamily(twoDNestetInstance.Symbol.Family);

                                if (nestedFamilyDocumentForText == null)
                                {
                                    continue;
                                }

                                if (isKeepTextReadable)
                                    nIsKeepTextReadable = 1;
                                else
                                    nIsKeepTextReadable = 0;
                                CCreate2D.setKeepTextReadable(nestedFamilyDocumentForText.OwnerFamily, nIsKeepTextReadable);
                                // The first element returned for the Sheets category is cast to
                                // View and used for the new notes. If none is found, no notes are
                                // created, but the loading steps still run.
                                elems = CElementIter.findElementInstances(nestedFamilyDocumentForText, BuiltInCategory.OST_Sheets);

                                if (elems.Count > 0)
                                {
                                    View viewForAnotation = (View)elems[0];

                                    if (viewForAnotation != null)
                                    {
                                        try
                                        {
                                            // The parameters are created as type parameters
                                            // (false), so each one can later be read by name from
                                            // the nested FamilySymbol. A false result skips this
                                            // label without loading anything back.
                                            if (createSmartTextNotes(twoDSymbolDocument, nestedFamilyDocumentForText, textNoteDataList, viewForAnotation, ref isVisibleParamList, false) == false)
                                            {
                                                continue;
                                            }
                                        }
                                        catch (Autodesk.Revit.Exceptions.ArgumentException exp0)
                                        {
                                            // A Revit ArgumentException here closes both family
                                            // documents without saving and ends the whole update
                                            // with false.
                                            exp3 = exp0;

                                            StaticUtils.traceError(document.Application, "CText2D::updateSmartTextSymbol/ArgumentException caught in symbol converstion  in Text notes\n" + exp3.ToString());

                                            if (nestedFamilyDocumentForText != null)
                                            {
                                                nestedFamilyDocumentForText.Close(false);
                                            }

                                            nestedFamilyDocumentForText = null;

                                            if (twoDSymbolDocument != null)
                                            {
                                                twoDSymbolDocument.Close(false);
                                            }

                                            twoDSymbolDocument = null;

                                            return false;
                                        }
                                    }
                                }

                                // The edited nested family is loaded into the 2D symbol document;
                                // a null result skips this label.
                                nestedFamilyForText = CSupport.loadFamily(ref nestedFamilyDocumentForText, twoDSymbolDocument);
                                if (nestedFamilyForText == null)
                                {
                                    continue;
                                }

                                // If the nested family has several types, the last non-null one is
                                // kept, and the visibility parameters are read from it.
                                foreach (FamilySymbol smb in FamilyExtension.Symbols(nestedFamilyForText))
                                {
                                    if (smb != null)
                                    {
                                        symbolForLabel = smb;
                                    }
                                }
                            }

                            // This transaction works on the 2D symbol document, which must be
                            // modifiable before parameters can be added or associated there.
                            twoDSymbolTransaction01 = new CTransaction(twoDSymbolDocument, "Family Document 03");

                            try
                            {
                                twoDSymbolTransaction01.start();

                                nestedFamilyForText.Name = nestedFamilyForText.Name;

                                FamilyParameter visibilityParam = null;
                                // isVisibleParamList stays null if no notes were created for this
                                // label, and an empty list is walked instead.
                                enumerator2 = (isVisibleParamList ?? new List<string>()).GetEnumerator();

                                while (enumerator2.MoveNext())
                                {
                                    txt = enumerator2.Current;
                                    // Each nested visibility name gets a matching instance Yes/No
                                    // parameter in the 2D symbol family. It is bound to the nested
                                    // type parameter of the same name and set to 0 for the current
                                    // type.
                                    visibilityParam = ForgeCalls.FamilyManager_AddParameter(twoDSymbolDocument.FamilyManager,
                                                                                            txt,
                                                                                            FBuiltInParameterGroup.GetId("PG_VISIBILITY"),
                                                                                            FParameterType.GetId("YesNo"),
                                                                                            true);

                                    nestedParameterForLabel = symbolForLabel.LookupParameter(txt);
                                    twoDSymbolDocument.FamilyManager.AssociateElementParameterToFamilyParameter(nestedParameterForLabel, visibilityParam);
                                    twoDSymbolDocument.FamilyManager.Set(visibilityParam, 0);
                                }

                                twoDSymbolTransaction01.commit();
                            }
                            finally
                            {
                                twoDSymbolTransaction01.Dispose();
                            }
                        }

                        // The edited 2D symbol is then loaded into the project document, replacing
                        // the family definition that its label instances use.
                        twoDSymbolFamily = CSupport.loadFamily(ref twoDSymbolDocument, document);

                        twoDSymbolTransaction01 = new CTransaction(document, "Family Document 03");

                        try
                        {
                            twoDSymbolTransaction01.start();

                            twoDSymbolFamily.Name = twoDSymbolFamily.Name;

                            twoDSymbolTransaction01.commit();
                        }
                        finally
                        {
                            twoDSymbolTransaction01.Dispose();
                        }
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException exp1)
                    {
                        // Either caught Revit exception type closes the 2D symbol document without
                        // saving, logs the error, and returns false without visiting the remaining
                        // labels.
                        exp3 = exp1;

                        StaticUtils.traceError(document.Application, "CText2D::updateSmartTextSymbol/ArgumentException caught in symbol converstion  in Text notes\n" + exp3.ToString());

                        if (twoDSymbolDocument != null)
                        {
                            twoDSymbolDocument.Close(false);
                        }

                        twoDSymbolDocument = null;

                        return false;
                    }
                    catch (Autodesk.Revit.Exceptions.InvalidOperationException exp2)
                    {
                        exp4 = exp2;

                        StaticUtils.traceError(document.Application, "CText2D::updateSmartTextSymbol/InvalidOperationException caught in symbol converstion  in Text notes\n" + exp4.ToString());

                        if (twoDSymbolDocument != null)
                        {
                            twoDSymbolDocument.Close(false);
                        }

                        twoDSymbolDocument = null;

                        return false;
                    }
                }


            }


            // Reached only when every label was processed or skipped without one of the caught
            // exceptions.
            return true;
        }

        /// <summary>
        /// It's update TextNode and non-rotatable label instances. 
        /// </summary>
        /// <returns><c>true</c>, if it's updated the non-rotatable label instances , <c>false</c> otherwise.</returns>
        public static bool updateNonRotatableSmartLabelSymbol(CLabelData lData, List<TextNoteCreationData> textNoteDataList, Document document)
        {
            // Handles labels whose text sits directly in the label family. The same document is
            // passed as both arguments to createSmartTextNotes, and the visibility parameters are
            // created as instance parameters.
            ElementId labelId = null;

            Document twoDSymbolDocument;
            CTransaction twoDSymbolTransaction01;

            FamilyInstance instanceForLabel;

            List<string> useNeededParamList = null;

            List<Element> elems;

            instanceForLabel = null;
            twoDSymbolDocument = null;
            elems = null;
            twoDSymbolTransaction01 = null;

            Autodesk.Revit.Exceptions.ArgumentException exp3 = null;
            Autodesk.Revit.Exceptions.InvalidOperationException exp4 = null;

            List<ElementId>.Enumerator enumerator = lData.labelElemIds.GetEnumerator();
            while (enumerator.MoveNext())
            {
                labelId = enumerator.Current;
                useNeededParamList = null;
                instanceForLabel = document.GetElement(labelId) as FamilyInstance;

                if (instanceForLabel != null)
                {
                    // EditFamily runs before the try block, so an exception it throws goes to the
                    // caller instead of to the handlers below.
                    twoDSymbolDocument = document.EditFamily(instanceForLabel.Symbol.Family);

                    try
                    {
                        // If no Sheets-category element is found, no notes are added, but the
                        // family is still loaded back.
                        elems = CElementIter.findElementInstances(twoDSymbolDocument, BuiltInCategory.OST_Sheets);

                        if (elems.Count > 0)
                        {
                            View viewForAnotation = (View)elems[0];

                            if (viewForAnotation != null)
                            {
                                // createSmartTextNotes returns false when the label family is not
                                // a Generic Annotation or when any note or parameter failed. The
                                // label is then skipped without loading.
                                if (createSmartTextNotes(twoDSymbolDocument, twoDSymbolDocument, textNoteDataList, viewForAnotation, ref useNeededParamList, true) == false)
                                {
                                    continue;
                                }
                            }
                        }

                        Family familyForLabel = null;
                        // Loading the edited family back replaces the definition that the
                        // project's label instances use; a null result skips this label.
                        familyForLabel = CSupport.loadFamily(ref twoDSymbolDocument, document);

                        if (familyForLabel == null)
                        {
                            continue;
                        }

                        twoDSymbolTransaction01 = new CTransaction(document, "Family Document 03");

                        try
                        {
                            twoDSymbolTransaction01.start();

                            familyForLabel.Name = familyForLabel.Name;

                            twoDSymbolTransaction01.commit();
                        }
                        finally
                        {
                            twoDSymbolTransaction01.Dispose();
                        }

                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException exp1)
                    {
                        // A caught exception closes the label family without saving and ends the
                        // update with false, leaving labels not yet reached unchanged.
                        exp3 = exp1;

                        StaticUtils.traceError(document.Application, "CText2D::updateSmartTextSymbol/ArgumentException caught in symbol converstion  in Text notes\n" + exp3.ToString());

                        if (twoDSymbolDocument != null)
                        {
                            twoDSymbolDocument.Close(false);
                        }

                        twoDSymbolDocument = null;

                        return false;
                    }
                    catch (Autodesk.Revit.Exceptions.InvalidOperationException exp2)
                    {
                        exp4 = exp2;

                        StaticUtils.traceError(document.Application, "CText2D::updateSmartTextSymbol/InvalidOperationException caught in symbol converstion  in Text notes\n" + exp4.ToString());

                        if (twoDSymbolDocument != null)
                        {
                            twoDSymbolDocument.Close(false);
                        }

                        twoDSymbolDocument = null;

                        return false;
                    }
                }
            }


            // Reached when every label was processed or skipped.
            return true;
        }
    }
}
