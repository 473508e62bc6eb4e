/*
 * Builds the 2D content of a Revit annotation or detail-component family document. It draws detail
 * curves and filled regions scaled by 1 / scale factor, places text notes and parameter-driven
 * labels, and lays masking regions along connector lines. Most creation methods open their own
 * CTransaction on the family document held since construction, return false or roll back on empty
 * input, a missing view or a wrong family category, and commit otherwise. getView picks the
 * drawing view by family category, and every drawing path calls it. Failures caught from Revit
 * calls do not stop a batch: they increment errCount and overwrite errInfo, which persist across
 * calls. createMasking copies template elements whose unique ids sit in the MaskingId and dimLId
 * family parameters, so maskings must be made before removeTemplateMasking removes those
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.FamilyDocument;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.RevitCommonUtils;
using Welvidor.SymbolUtils.Geometry;
using Welvidor.SymbolUtils.Utility;

namespace Welvidor.SymbolUtils.Creation {
    internal class CAnnotation2D {
        /// <summary>
        /// Set from the document's FamilyCreate at the start of the creation methods before it is
        /// used to make detail curves.
        /// </summary>
        private Autodesk.Revit.Creation.FamilyItemFactory creationFamily;
        /// <summary>
        /// Helper used to scale curve arrays and curve loops; the constructor creates it, and the
        /// curve-creating methods create it again before use.
        /// </summary>
        private CSupport m_util;
        private Autodesk.Revit.DB.Document m_familyDocument;
        /// <summary>
        /// Counts errors caught across all calls on this instance and is only ever incremented, so
        /// a caller comparing the value before and after a call sees how many failures that call
        /// added.
        /// </summary>
        private int m_errCount;
        /// <summary>
        /// Holds only the most recent error message; each new failure overwrites the previous one.
        /// </summary>
        private string m_errorInfo;
        private Autodesk.Revit.DB.CurveArray m_2DCurves;
        private List<Autodesk.Revit.DB.CurveArrArray> m_2DShapes;
        /// <summary>
        /// Divisor for incoming geometry: curves are multiplied by 1 / m_scalFactor, and the 3 mm
        /// masking width is divided by it.
        /// </summary>
        private double m_scalFactor;
        /// <summary>
        /// Passed unchanged to the CSupport scaling helpers on every scaling call.
        /// </summary>
        private bool m_isAirArrow;

        /// <summary>
        /// Only stores its arguments and a CSupport helper; no transaction is opened and nothing in
        /// the document changes until a creation method runs.
        /// </summary>
        public CAnnotation2D(Autodesk.Revit.DB.Document familyDocument, [MarshalAs(UnmanagedType.U1)] bool isAirArrow, double scaleFactor) {
            m_familyDocument = familyDocument;
            m_isAirArrow = isAirArrow;
            m_scalFactor = scaleFactor;
            m_util = new CSupport();
        }

        /// <summary>
        /// Running total of caught failures, readable after any call; see m_errCount.
        /// </summary>
        public int errCount {
            get {
                return m_errCount;
            }
        }

        /// <summary>
        /// Message of the latest caught failure; null until one occurs.
        /// </summary>
        public string errInfo {
            get {
                return m_errorInfo;
            }
        }

        /// <summary>
        /// Scales the curves by 1 / scale factor, draws them as detail curves in the family's view,
        /// gives them the line style of the named Generic Annotation subcategory and clears one
        /// numeric built-in parameter on each; it commits only when at least one detail curve
        /// exists.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createDetailCurves(Autodesk.Revit.DB.CurveArray curveArr, string subCategoryName) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 01")) {
                creationFamily = m_familyDocument.FamilyCreate;
                m_util = new CSupport();
                // An empty array returns what rollBack reports without starting the transaction,
                // so nothing is written.
                if(curveArr.IsEmpty) {
                    return transaction.rollBack();
                }
                // start transaction
                transaction.start();
                // Example: a scale factor of 50 gives fact 0.02, so a segment 100 units long
                // becomes 2 units long.
                double fact = 1 / m_scalFactor;
                // scale the curvearray with scalFactor.
                curveArr = m_util.getScaledCurves(curveArr, fact, m_isAirArrow, false);
                // get View.
                var view = getView();
                if(view == null) {
                    return transaction.rollBack();
                }
                Autodesk.Revit.DB.DetailCurveArray detailCurveArray = null;
                // getScaledCurves may hand back null or an empty array; then no curves are drawn
                // and the null check further down rolls back.
                if(view != null && curveArr != null && curveArr.Size > 0) {
                    // create detail curves
                    try {
                        // A Revit failure leaves detailCurveArray null; the message is recorded
                        // and the rollback below runs instead of the exception propagating.
                        detailCurveArray = creationFamily.NewDetailCurveArray(view, curveArr);
                    } catch(Exception exc) {
                        m_errorInfo = exc.Message;
                        m_errCount = m_errCount + 1;
                    }
                    // create style for new detail curves
                    Autodesk.Revit.DB.GraphicsStyle gs = CCreate2D.createGraphicsStyle(m_familyDocument, BuiltInCategory.OST_GenericAnnotation, subCategoryName);
                    // link detail curves with graphicstyle
                    if(detailCurveArray != null) {
                        foreach(Autodesk.Revit.DB.DetailCurve detailCurve in detailCurveArray) {
                            if(gs != null) {
                                detailCurve.LineStyle = gs;
                            }
                            // The parameter is looked up by numeric built-in id and written only
                            // when it exists, is writable and is not already 0, so absent or
                            // read-only parameters are left alone.
                            Autodesk.Revit.DB.Parameter p = detailCurve.get_Parameter((BuiltInParameter)(-1004001));
                            if(p != null && !p.IsReadOnly && p.AsInteger() != 0) {
                                p.Set(0);
                            }
                        }
                    }
                }
                // A failed creation and an empty result both discard the partial work; only a
                // non-empty array commits.
                if(detailCurveArray == null) {
                    return transaction.rollBack();
                } else if(detailCurveArray.Size == 0) {
                    return transaction.rollBack();
                }
                return transaction.commit();
            }
        }

        /// <summary>
        /// Makes one filled region per CurveArrArray, built from the scaled curve loops of its
        /// CurveArrays, in the family's view and with the first FilledRegionType found in the
        /// document; each region's boundary detail curves get the subcategory line style.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool create2DFilledShape(List<Autodesk.Revit.DB.CurveArrArray> curveArrArr, string subCategoryName) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 02")) {
                creationFamily = m_familyDocument.FamilyCreate;
                m_util = new CSupport();
                if(curveArrArr.Count <= 0) {
                    return transaction.rollBack();
                }
                // Same 1 / scale factor as createDetailCurves, applied loop by loop through
                // getScaledCurveLoop.
                double fact = 1 / m_scalFactor;
                // start transaction
                transaction.start();
                // get View.
                var view = getView();
                if(view == null) {
                    return transaction.rollBack();
                }
                Autodesk.Revit.DB.GraphicsStyle gs = CCreate2D.createGraphicsStyle(m_familyDocument, BuiltInCategory.OST_GenericAnnotation, subCategoryName);
                // Any filled region type is accepted: the first one found is used, and with none
                // the first iteration below rolls everything back.
                List<Element> filledRegionTypes = CElementIter.findElements(m_familyDocument, typeof(Autodesk.Revit.DB.FilledRegionType));
                Element filledRegionType = null;
                if(filledRegionTypes.Count > 0) {
                    filledRegionType = filledRegionTypes[0];
                }
                // Overwritten by each region, so the final commit or rollback follows the outcome
                // of the last region: an earlier failure followed by a success still commits.
                bool detailLineCreated = false;
                foreach(Autodesk.Revit.DB.CurveArrArray curveArr in curveArrArr) {
                    // create curveloops.
                    var curveloops = new List<Autodesk.Revit.DB.CurveLoop>();
                    foreach(Autodesk.Revit.DB.CurveArray line in curveArr) {
                        string errorinfo = null;
                        // A loop that cannot be built is dropped from curveloops and its error
                        // text is counted; the region is still attempted with the loops that
                        // remain.
                        var curveloop = m_util.getScaledCurveLoop(line, fact, m_isAirArrow, true, ref errorinfo);
                        if(curveloop != null) {
                            curveloops.Add(curveloop);
                        }
                        if(!string.IsNullOrEmpty(errorinfo)) {
                            m_errorInfo = errorinfo;
                            m_errCount = m_errCount + 1;
                        }
                    }
                    // Checked inside the loop, so a missing region type rolls back before the
                    // first region is created.
                    if(view == null || filledRegionType == null) {
                        return transaction.rollBack();
                    }
                    // create filled regions for new curveloops.
                    try {
                        // FilledRegion.Create throws on invalid boundaries such as open or
                        // intersecting loops; the catch below records that and moves on to the
                        // next region.
                        var filledRegion = FilledRegion.Create(m_familyDocument, filledRegionType.Id, view.Id, curveloops);
                        if(gs != null) {
                            // The region's boundary detail curves are its dependent CurveElements;
                            // restyling them gives the region outline the subcategory line style.
                            Autodesk.Revit.DB.ElementClassFilter detailCurveFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.CurveElement));
                            IList<ElementId> depIds = filledRegion.GetDependentElements(detailCurveFilter);
                            foreach(ElementId depId in depIds) {
                                Element dep = m_familyDocument.GetElement(depId);
                                Autodesk.Revit.DB.DetailCurve detailCurve = dep as Autodesk.Revit.DB.DetailCurve;
                                if(detailCurve != null) {
                                    detailCurve.LineStyle = gs;
                                }
                            }
                        }
                        detailLineCreated = true;
                    } catch(Exception exc) {
                        // A failing region clears the flag and records its message, and the loop
                        // continues with the next region.
                        detailLineCreated = false;
                        m_errorInfo = exc.Message;
                        m_errCount = m_errCount + 1;
                    }
                }
                // end transaction.
                if(detailLineCreated == false) {
                    return transaction.rollBack();
                }
                return transaction.commit();
            }
        }

        /// <summary>
        /// Draws each CurveArray as separate detail curves rather than a filled region; with
        /// isFilledArc each curve also gets a numeric built-in parameter set to 1.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool create2DFilledShape2(List<Autodesk.Revit.DB.CurveArray> curveArrArr, [MarshalAs(UnmanagedType.U1)] bool isFilledArc, string subCategoryName) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 02")) {
                creationFamily = m_familyDocument.FamilyCreate;
                m_util = new CSupport();
                if(curveArrArr.Count <= 0) {
                    return transaction.rollBack();
                }
                double fact = 1 / m_scalFactor;
                // start transaction
                transaction.start();
                // get View.
                var view = getView();
                if(view == null) {
                    return transaction.rollBack();
                }
                var lineCreated = false;
                Autodesk.Revit.DB.GraphicsStyle gs = CCreate2D.createGraphicsStyle(m_familyDocument, BuiltInCategory.OST_GenericAnnotation, subCategoryName);
                foreach(Autodesk.Revit.DB.CurveArray curveLoop in curveArrArr) {
                    // Each CurveArray is scaled on its own by 1 / scale factor, so one bad loop
                    // does not alter the scaling of the others.
                    Autodesk.Revit.DB.CurveArray scaledCurves = m_util.getScaledCurves(curveLoop, fact, m_isAirArrow, false);
                    // A loop whose curves cannot be scaled rolls the step back.
                    if(view != null && scaledCurves != null) {
                        foreach(Autodesk.Revit.DB.Curve line in scaledCurves) {
                            // Curves are created one at a time, so a failing curve throws out of
                            // the method instead of being counted in m_errCount.
                            Autodesk.Revit.DB.DetailCurve detailCurve = creationFamily.NewDetailCurve(view, line);
                            if(detailCurve != null) {
                                lineCreated = true;
                                if(gs != null) {
                                    detailCurve.LineStyle = gs;
                                }
                                if(isFilledArc == true) {
                                    // With isFilledArc, lineCreated takes the result of setting
                                    // the parameter to 1, so a failed set can turn the flag back
                                    // to false.
                                    Autodesk.Revit.DB.Parameter filled = detailCurve.get_Parameter((BuiltInParameter)(-1006310));
                                    if(filled != null) {
                                        lineCreated = filled.Set(1);
                                    }
                                }
                                // Same parameter as in createDetailCurves, cleared only when
                                // writable and not already 0.
                                Autodesk.Revit.DB.Parameter paraOwnerKey = detailCurve.get_Parameter((BuiltInParameter)(-1004001));
                                if(paraOwnerKey != null && !paraOwnerKey.IsReadOnly && paraOwnerKey.AsInteger() != 0) {
                                    paraOwnerKey.Set(0);
                                }
                            }
                            // A created DetailLine sets the flag again whatever the fill step
                            // returned, so the fill result only decides the outcome for other
                            // curve kinds such as arcs.
                            if(detailCurve is Autodesk.Revit.DB.DetailLine) {
                                lineCreated = true;
                            }
                        }
                    } else {
                        // Rolling back here discards the curves of every earlier loop as well, not
                        // just this one.
                        return transaction.rollBack();
                    }
                }
                // end transaction.
                if(lineCreated == false) {
                    return transaction.rollBack();
                }
                return transaction.commit();
            }
        }

        /// <summary>
        /// Hands note creation to CText2D.createTextNotes in the family's view; only Generic
        /// Annotation and Detail Components families are accepted.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createTextNotes(List<TextNoteCreationData> textNoteDataList) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 03")) {
                creationFamily = m_familyDocument.FamilyCreate;
                Autodesk.Revit.DB.View view = getView();
                // These early returns happen before start(), so nothing has been written; the
                // transaction object is only disposed.
                if(view == null) {
                    return false;
                }
                if((long) ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != ((long) BuiltInCategory.OST_GenericAnnotation) && (long) ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != ((long) BuiltInCategory.OST_DetailComponents)) {
                    return false;
                } else if(textNoteDataList.Count <= 0) {
                    return false;
                }
                transaction.start();
                // A false result from CText2D rolls back every note of the batch, not just the
                // failing one.
                if(!CText2D.createTextNotes(m_familyDocument, textNoteDataList, view)) {
                    transaction.rollBack();
                    return false;
                }
                return transaction.commit();
            }
        }

        /// <summary>
        /// Places one annotation label per text note and switches on a per-text IsVisible parameter
        /// after CText2D.updateSmartTextSymbol has prepared the label symbol; each label's angle is
        /// tied to the ang2D family parameter when both exist.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createSmartTextNotes(List<TextNoteCreationData> textNoteDataList, [MarshalAs(UnmanagedType.U1)] bool isKeepTextReadable) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 03")) {
                creationFamily = m_familyDocument.FamilyCreate;
                // get Label settings
                var labelSettings = new CLabelSettings();
                // A failed settings init returns false before any change and before the
                // transaction starts.
                if(!labelSettings.init(m_familyDocument)) {
                    StaticUtils.traceError(m_familyDocument.Application, "CLabelSettings::init failed");
                    return false;
                }
                List<string> usedParameterNames = new List<string>();
                if(textNoteDataList.Count <= 0) {
                    return false;
                }
                Autodesk.Revit.DB.View view = getView();
                if(view == null) {
                    return false;
                }
                CLabelData labelData = labelSettings.getLabel(DataType.DataType_TextNote);
                // The symbol update runs before start(), outside this method's transaction; a
                // false result stops the method with no note placed.
                bool symbolUpdated = CText2D.updateSmartTextSymbol(labelData, textNoteDataList, m_familyDocument, isKeepTextReadable);
                if(symbolUpdated == false) {
                    return symbolUpdated;
                }
                transaction.start();
                // Every note goes through createAnnotation with the TextNote data type, whatever
                // the note holds.
                foreach(TextNoteCreationData att in textNoteDataList) {
                    // The mapping line runs from the model origin to the note origin as adjusted
                    // by CSupport.calculateOriginByAdd, and createAnnotation takes the placement
                    // from it.
                    Autodesk.Revit.DB.Line mappingLine = Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, CSupport.calculateOriginByAdd(att.origin, m_familyDocument.Application));
                    CMCLabel label = CMCLabel.createAnnotation(labelSettings, mappingLine, view, DataType.DataType_TextNote);
                    // Example: three notes with text A give IsVisibleA, IsVisibleA_1 and
                    // IsVisibleA_2; the suffix rises until the name is unused within this call.
                    string parameterName = "IsVisible" + att.text;
                    int counterR = 0;
                    // Avoid duplicate parameterNames
                    while (usedParameterNames.Contains(parameterName)) {
                        counterR = counterR + 1;
                        parameterName = "IsVisible" + att.text + "_" + counterR;
                    }
                    usedParameterNames.Add(parameterName);
                    // A label lacking that parameter name is left as it is; only parameters that
                    // are found get the value 1.
                    var paramIsVisibile = label.instance.LookupParameter(parameterName);
                    if(paramIsVisibile != null) {
                        paramIsVisibile.Set(1);
                    }
                    // Looked up once per note; if the label has no angle parameter or the family
                    // has no ang2D, the association is skipped.
                    FamilyParameter dimNormal = m_familyDocument.FamilyManager.get_Parameter("ang2D");
                    if(label.angel != null && dimNormal != null) {
                        m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(label.angel, dimNormal);
                    }
                }
                // The commit result is ignored; the method returns true once every note has been
                // placed.
                transaction.commit();
                return true;
            }
        }

        /// <summary>
        /// For Generic Annotation families, maps each attribute onto the next template parameter
        /// Att0, Att1 and so on and onto the text note whose text equals that name. The parameter
        /// is renamed to the tag and set to the text, and the note is renamed, rotated, restyled
        /// and moved to the attribute origin. Template parameters left over up to Att9 are removed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createLabels(List<CTextAttribute> textAttributeList) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 03")) {
                creationFamily = m_familyDocument.FamilyCreate;
                if((long) ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != ((long) BuiltInCategory.OST_GenericAnnotation)) {
                    return false;
                }
                transaction.start();
                TextElementType lastType = null;
                // attCounter advances only when the matching AttN parameter exists, so a missing
                // AttN makes the next attribute look for the same name again.
                short attCounter = 0;
                if(textAttributeList.Count > 0) {
                    foreach(CTextAttribute att in textAttributeList) {
                        string attName = "Att" + attCounter;
                        FamilyParameter param = m_familyDocument.FamilyManager.get_Parameter(attName);
                        if(param != null) {
                            // Renaming frees the AttN name, so the removal loop after the
                            // attributes only finds the parameters that were never used.
                            m_familyDocument.FamilyManager.RenameParameter(param, att.tag);
                            m_familyDocument.FamilyManager.Set(param, att.text);
                            // Find textnotes from document which are the att attributes.
                            List<Element> textNotes = CElementIter.findElements(m_familyDocument, typeof(Autodesk.Revit.DB.TextElement));
                            Autodesk.Revit.DB.TextElement textNote = null;
                            // If no note's text equals attName, textNote stays null and the null
                            // reference exception below is counted as an error.
                            foreach(var tmp in textNotes) {
                                if(((Autodesk.Revit.DB.TextElement) tmp).Text == attName) {
                                    textNote = (Autodesk.Revit.DB.TextElement) tmp;
                                    // rename attribute TextNote to actual attribute name.
                                    textNote.Text = att.tag;
                                    break;
                                }
                            }
                            // find out actual text and anchor rotations.
                            double rotationAngle = att.baseVec.AngleTo(XYZ.BasisX);
                            Autodesk.Revit.DB.Line rotationAxis = Autodesk.Revit.DB.Line.CreateUnbound(XYZ.Zero, XYZ.BasisZ);
                            try {
                                // Rotate textnote
                                Autodesk.Revit.DB.ElementTransformUtils.RotateElement(m_familyDocument, textNote.Id, rotationAxis, rotationAngle);
                                // create a new textnote style, which will match the original.
                                double truncatedTextSize = Math.Round(att.textSize * 304.8, 1);
                                // The first styled note renames its current type in place; later
                                // notes reuse a type of the matching name or duplicate the note's
                                // type under that name, so notes of equal size share one type.
                                if(lastType == null) {
                                    lastType = textNote.Symbol;
                                    lastType.Name = "standard - " + truncatedTextSize + " mm";
                                } else {
                                    string newName = "standard - " + truncatedTextSize + " mm";
                                    List<ElementType> textNoteTypes = ElementIter.ElementTypes(m_familyDocument, typeof(Autodesk.Revit.DB.TextElementType), newName);
                                    if(textNoteTypes.Count > 0) {
                                        lastType = (TextElementType) textNoteTypes[0];
                                    } else {
                                        // Must duplicate type!
                                        lastType = (TextElementType) textNote.Symbol.Duplicate(newName);
                                    }
                                }
                                // Setting these values on a shared type changes every note already
                                // using it; the font and width factor of the last attribute
                                // assigned that type are the ones kept.
                                lastType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(att.textSize);
                                lastType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(att.fontFamily);
                                lastType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(att.widthFactor);
                                lastType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(1);
                                textNote.ChangeTypeId(lastType.Id);
                                textNote.get_Parameter(BuiltInParameter.TEXT_ALIGN_HORZ).Set((int) att.hAlign);
                                textNote.get_Parameter(BuiltInParameter.TEXT_ALIGN_VERT).Set((int) att.vAlign);
                                textNote.get_Parameter((BuiltInParameter)(-1007005)).Set(1);
                                textNote.get_Parameter((BuiltInParameter)(-1006503)).Set(0);
                                XYZ currentCoord = att.origin;
                                // The move vector takes the note from its current anchor, shifted
                                // along upVec by the factor CTextAttribute2D.getYMoveFactor gives
                                // for its size and alignment flag, onto att.origin.
                                XYZ moveVec = currentCoord.Subtract(textNote.Coord.Add(att.upVec.Multiply(CTextAttribute2D.getYMoveFactor(att.textSize, att.textAlignFlag))));
                                // target is origin, text anchor has moved and thus following should work.
                                Autodesk.Revit.DB.ElementTransformUtils.MoveElement(m_familyDocument, textNote.Id, moveVec);
                            } catch(Exception exc) {
                                // Any failure in placing this note, including a note that was not
                                // found, is recorded and the loop goes on; the parameter rename
                                // and value set done before the try stay in the transaction.
                                m_errorInfo = exc.Message;
                                m_errCount = m_errCount + 1;
                            }
                            attCounter = (short)(attCounter + 1);
                        }
                    }
                }
                // Example: after four attributes were matched, Att4 to Att9 are removed, leaving
                // only the renamed parameters.
                short l = attCounter;
                while (l < 10) {
                    // removes redundant attributes.
                    string name = "Att" + l;
                    FamilyParameter fp = m_familyDocument.FamilyManager.get_Parameter(name);
                    m_familyDocument.FamilyManager.RemoveParameter(fp);
                    l++;
                }
                return transaction.commit();
            }
        }

        /// <summary>
        /// For Detail Components families only: updates the non-rotatable label symbol, then for
        /// each attribute creates a detail-component label at the adjusted origin, finds or adds a
        /// family parameter named by the tag, sets it to the text and binds the label to it.
        /// Returns true for an empty list and false for any other category.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createDetialCommponentLabels(List<CTextAttribute> textAttributeList) {
            // No transaction wraps the whole method; each attribute gets its own pair of
            // transactions, so every finished attribute is committed on its own.
            creationFamily = m_familyDocument.FamilyCreate;
            // Create label styles (only once)
            var labelSettings = new CLabelSettings();
            if(!labelSettings.init(m_familyDocument)) {
                StaticUtils.traceError(m_familyDocument.Application, "CLabelSettings::init failed");
                return false;
            } else if((long) ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) == ((long) BuiltInCategory.OST_DetailComponents)) {
                if(textAttributeList.Count > 0) {
                    var view = getView();
                    if(view == null) {
                        return false;
                    }
                    var labelData = labelSettings.getLabel(DataType.DataType_Text);
                    // The symbol update happens before any label exists; a false result returns
                    // with nothing placed.
                    bool symbolUpdated = CTextAttribute2D.updateNonRotatableSmartLabelSymbol(labelData, textAttributeList, m_familyDocument);
                    if(symbolUpdated == false) {
                        return symbolUpdated;
                    }
                    foreach(CTextAttribute att in textAttributeList) {
                        using(var subTransaction = new CTransaction(m_familyDocument, "Family Document 11")) {
                            subTransaction.start();
                            Autodesk.Revit.DB.Line mappingLine = Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, CSupport.calculateOriginByAdd(att.origin, m_familyDocument.Application));
                            CMCLabel label = null;
                            try {
                                label = CMCLabel.createDetailComponent(labelSettings,
                                    CSupport.calculateOriginByAdd(att.origin, m_familyDocument.Application), view, att.dataType);
                            } catch(Exception) {
                                // the attribute is skipped when its label cannot be created
                            }
                            // continue leaves the using block before commit, so the
                            // sub-transaction for a skipped attribute is disposed without being
                            // committed.
                            if(label == null) {
                                continue;
                            }
                            // Find FamilyParameter type and edit parameter.
                            ForgeTypeId param_typeId = null;
                            ForgeTypeId tagParamGroup = att.tagParamGroup;
                            DataType dataType = att.dataType;
                            // Only Text attributes get a parameter type; any other data type
                            // passes null to FamilyManager_AddParameter.
                            if(dataType == DataType.DataType_Text) {
                                param_typeId = FParameterType.GetId("Text");
                            }
                            // param_typeId might be null if not found.
                            FamilyParameter param = m_familyDocument.FamilyManager.get_Parameter(att.tag);
                            // An existing parameter with the tag name is reused, so attributes
                            // sharing a tag share one parameter and the last one's text is what
                            // remains.
                            if(param == null) {
                                param = ForgeCalls.FamilyManager_AddParameter(m_familyDocument.FamilyManager, att.tag, tagParamGroup, param_typeId, att.tagParamIsInstance);
                            }
                            // The label and parameter are committed before a second transaction
                            // writes the value and the association.
                            subTransaction.commit();
                            using(var transaction2 = new CTransaction(m_familyDocument, "Family Document 12")) {
                                transaction2.start();
                                if(param != null) {
                                    m_familyDocument.FamilyManager.Set(param, att.text);
                                    m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(label.label, param);
                                }
                                // Lets make is so that visibility of the label is controlled and it does not directly show the text.
                                string property = "IsVisible" + att.tag;
                                var paramIsVisibile = label.instance.LookupParameter(property);
                                if(paramIsVisibile != null) {
                                    paramIsVisibile.Set(1);
                                }
                                transaction2.commit();
                            }
                        }
                    }
                }
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Detail-component counterpart of createSmartTextNotes: labels are placed with
        /// createDetailComponent at the raw note origin, without CSupport.calculateOriginByAdd, and
        /// no angle parameter is bound.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createDetialCommponentTexts(List<TextNoteCreationData> textNoteDataList) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 03")) {
                creationFamily = m_familyDocument.FamilyCreate;
                // get Label settings
                var labelSettings = new CLabelSettings();
                if(!labelSettings.init(m_familyDocument)) {
                    StaticUtils.traceError(m_familyDocument.Application, "CLabelSettings::init failed");
                    return false;
                }
                List<string> usedParameterNames = new List<string>();
                if(textNoteDataList.Count <= 0) {
                    return false;
                }
                Autodesk.Revit.DB.View view = getView();
                if(view == null) {
                    return false;
                }
                CLabelData labelData = labelSettings.getLabel(DataType.DataType_TextNote);
                // The non-rotatable symbol is updated before start(), outside this transaction; a
                // false result returns with no note placed.
                bool symbolUpdated = CText2D.updateNonRotatableSmartLabelSymbol(labelData, textNoteDataList, m_familyDocument);
                if(symbolUpdated == false) {
                    return symbolUpdated;
                }
                transaction.start();
                // All notes are placed inside one transaction, unlike the per-attribute
                // transactions of createDetialCommponentLabels.
                foreach(TextNoteCreationData att in textNoteDataList) {
                    CMCLabel label = CMCLabel.createDetailComponent(labelSettings, att.origin, view, DataType.DataType_TextNote);
                    string parameterName = "IsVisible" + att.text;
                    int counterR = 0;
                    // Avoid duplicate parameterNames
                    while (usedParameterNames.Contains(parameterName)) {
                        counterR = counterR + 1;
                        parameterName = "IsVisible" + att.text + "_" + counterR;
                    }
                    usedParameterNames.Add(parameterName);
                    var paramIsVisibile = label.instance.LookupParameter(parameterName);
                    if(paramIsVisibile != null) {
                        paramIsVisibile.Set(1);
                    }
                }
                // The commit result is ignored; true is returned once the loop finishes.
                transaction.commit();
                return true;
            }
        }

        /// <summary>
        /// Creates one annotation label per attribute, driven by a family parameter named by its
        /// tag, with its angle tied to ang2D and its visibility tied to a "&lt;tag&gt; Visibility"
        /// Yes/No parameter. Generic Annotation and Detail Components families are accepted, and an
        /// empty list is a no-op that returns true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createAnnotationLabels(List<CTextAttribute> textAttributeList, [MarshalAs(UnmanagedType.U1)] bool isKeepTextReadable) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 03")) {
                creationFamily = m_familyDocument.FamilyCreate;
                // get Label settings
                var labelSettings = new CLabelSettings();
                if(!labelSettings.init(m_familyDocument)) {
                    StaticUtils.traceError(m_familyDocument.Application, "CLabelSettings::init failed");
                    return false;
                }
                if((long) ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != ((long) BuiltInCategory.OST_GenericAnnotation) && (long) ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != ((long) BuiltInCategory.OST_DetailComponents)) {
                    return false;
                }
                if(textAttributeList.Count <= 0) {
                    return true;
                }
                var view = getView();
                if(view == null) {
                    return false;
                }
                // The smart label symbol is updated for the Text label data and then for the
                // Length label data before any label is placed; either failure returns false.
                var labelData = labelSettings.getLabel(DataType.DataType_Text);
                bool symbolUpdated = CTextAttribute2D.updateSmartLabelSymbol(labelData, textAttributeList, m_familyDocument, isKeepTextReadable);
                if(symbolUpdated == false) {
                    return symbolUpdated;
                }
                labelData = labelSettings.getLabel(DataType.DataType_Length);
                symbolUpdated = CTextAttribute2D.updateSmartLabelSymbol(labelData, textAttributeList, m_familyDocument, isKeepTextReadable);
                if(symbolUpdated == false) {
                    return symbolUpdated;
                }
                // Each attribute runs its own pair of transactions, so labels already finished
                // stay in the document if a later attribute is skipped.
                foreach(CTextAttribute att in textAttributeList) {
                    using(var subTransaction = new CTransaction(m_familyDocument, "Family Document 11")) {
                        subTransaction.start();
                        // Same placement rule as createSmartTextNotes: a line from the model
                        // origin to the adjusted attribute origin.
                        Autodesk.Revit.DB.Line mappingLine = Autodesk.Revit.DB.Line.CreateBound(XYZ.Zero, CSupport.calculateOriginByAdd(att.origin, m_familyDocument.Application));
                        CMCLabel label = null;
                        try {
                            label = CMCLabel.createAnnotation(labelSettings, mappingLine, view, att.dataType);
                        } catch(Exception) {
                            // the attribute is skipped when its label cannot be created
                        }
                        if(label == null) {
                            continue;
                        }
                        // Find FamilyParameter type and edit parameter.
                        ForgeTypeId param_typeId = null;
                        ForgeTypeId tagParamGroup = att.tagParamGroup;
                        DataType dataType = att.dataType;
                        // Text attributes get a Text parameter and Length attributes a Length
                        // parameter; any other type passes null.
                        if(dataType == DataType.DataType_Text) {
                            param_typeId = FParameterType.GetId("Text");
                        } else if(dataType == DataType.DataType_Length) {
                            param_typeId = FParameterType.GetId("Length");
                        }
                        // param_typeId might be null if not found.
                        FamilyParameter param = m_familyDocument.FamilyManager.get_Parameter(att.tag);
                        if(param == null) {
                            // Reusing an existing parameter lets several attributes with one tag
                            // drive a single value, the last text written being kept.
                            param = ForgeCalls.FamilyManager_AddParameter(m_familyDocument.FamilyManager, att.tag, tagParamGroup, param_typeId, att.tagParamIsInstance);
                        }
                        subTransaction.commit();
                        using(var transaction2 = new CTransaction(m_familyDocument, "Family Document 12")) {
                            transaction2.start();
                            if(param != null) {
                                m_familyDocument.FamilyManager.Set(param, att.text);
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(label.label, param);
                            }
                            // Lets make is so that visibility of the label is controlled and it does not directly show the text.
                            string property = "IsVisible" + att.tag;
                            var paramIsVisibile = label.instance.LookupParameter(property);
                            if(paramIsVisibile != null) {
                                paramIsVisibile.Set(1);
                            }
                            // Looked up per attribute; the angle is bound only when the label has
                            // an angle parameter and the family defines ang2D.
                            FamilyParameter dimNormal = m_familyDocument.FamilyManager.get_Parameter("ang2D");
                            if(label.angel != null && dimNormal != null) {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(label.angel, dimNormal);
                            }
                            // Added once per tag as a Yes/No in the visibility group, passing
                            // false where the tag parameter passes att.tagParamIsInstance; later
                            // attributes with the same tag reuse it.
                            FamilyParameter dimVisibility = m_familyDocument.FamilyManager.get_Parameter(att.tag + " Visibility");
                            if(dimVisibility == null) {
                                dimVisibility = ForgeCalls.FamilyManager_AddParameter(m_familyDocument.FamilyManager, att.tag + " Visibility", FBuiltInParameterGroup.GetId("PG_VISIBILITY"), FParameterType.GetId("YesNo"), false);
                            }
                            // Connect the label visibility to be controlled with the parameter.
                            var nvalue = label.instance.get_Parameter((BuiltInParameter)(-1006205));
                            if(nvalue != null && dimVisibility != null) {
                                m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(nvalue, dimVisibility);
                            }
                            transaction2.commit();
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Places one masking region along each connector line. Its width starts at 3 mm on paper
        /// and is narrowed to the symbol's bounding box, to the shortest curve touching the
        /// connector, and for horizontal or vertical connectors to the box edges on either side.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createSystemDsgnMaskingByCnctrs(List<Autodesk.Revit.DB.Line> connectorLocations) {
            // 3 mm divided by the scale factor and converted to feet: scale factor 1 gives about
            // 0.00984 ft, scale factor 50 about 0.000197 ft.
            double maskingWdth = (3 / m_scalFactor) / 304.8;
            List<Autodesk.Revit.DB.Curve> cvs = geometryAsCurves();
            // The box covers every curve from geometryAsCurves; the width is first capped at the
            // box's width and then at its height.
            Autodesk.Revit.DB.BoundingBoxXYZ bb = CSupport.boundingBoxByFacesAndCurves(null, cvs);
            double bbWidth = bb.Max.X - bb.Min.X;
            double bbHeight = bb.Max.Y - bb.Min.Y;
            if(maskingWdth > bbWidth) {
                maskingWdth = bbWidth;
            }
            if(maskingWdth > bbHeight) {
                maskingWdth = bbHeight;
            }
            // maskingWdth is not reset per connector, so a narrowing made for one connector also
            // applies to every later one.
            for (int i1 = 0; i1 < connectorLocations.Count; i1++) {
                Autodesk.Revit.DB.Line connectorLocation = connectorLocations[i1];
                Autodesk.Revit.DB.XYZ startP = connectorLocation.GetEndPoint(0);
                Autodesk.Revit.DB.XYZ endP = connectorLocation.GetEndPoint(1);
                // Only curves that CSupport.curvesOnPoints relates to this connector line take
                // part in the length cap.
                List<Autodesk.Revit.DB.Curve> cvs2 = CSupport.curvesOnPoints(cvs, connectorLocation);
                double minCvLength = 0;
                bool firstCvOnConnectorPoint1 = false;
                foreach(Autodesk.Revit.DB.Curve cv1 in cvs2) {
                    if(!firstCvOnConnectorPoint1) {
                        minCvLength = cv1.Length;
                        firstCvOnConnectorPoint1 = true;
                    }
                    double lengthOnConnectorPoint;
                    // For a curved edge the chord between its end points differs from its length
                    // and is used instead; straight edges use their length.
                    if(cv1.GetEndPoint(0).DistanceTo(cv1.GetEndPoint(1)) != cv1.Length) {
                        lengthOnConnectorPoint = cv1.GetEndPoint(0).DistanceTo(cv1.GetEndPoint(1));
                    } else {
                        lengthOnConnectorPoint = cv1.Length;
                    }
                    // minCvLength ends as the shortest such length; with no curve touching the
                    // connector it stays 0 and the cap below is skipped.
                    if(lengthOnConnectorPoint <= minCvLength) {
                        minCvLength = lengthOnConnectorPoint;
                    }
                }
                if(minCvLength != 0) {
                    if(maskingWdth > minCvLength) {
                        maskingWdth = minCvLength;
                    }
                }
                // compare given lenght and boundingbox
                double radB = endP.Subtract(startP).AngleTo(XYZ.BasisX);
                double degB = (radB * 180) / System.Math.PI;
                double radC = endP.Subtract(startP).AngleTo(XYZ.BasisY);
                double degC = (radC * 180) / System.Math.PI;
                // A connector within 1° of the X axis spreads the masking in Y; the width is reset
                // so the overflowing side ends at the box edge. Example: startP.Y 0.1, bb.Max.Y
                // 0.102 and width 0.00984 give a top at 0.10492, so the width becomes 0.004.
                if(degB <= 1 || System.Math.Abs(degB - 180) <= 1) {
                    XYZ maxLengthVec = startP.Add(XYZ.BasisY.Multiply(maskingWdth / 2));
                    XYZ minLengthVec = startP.Add(XYZ.BasisY.Multiply(-maskingWdth / 2));
                    if(maxLengthVec.Y > bb.Max.Y) {
                        maskingWdth = System.Math.Abs(bb.Max.Y - startP.Y) * 2;
                    }
                    if(minLengthVec.Y < bb.Min.Y) {
                        maskingWdth = System.Math.Abs(bb.Min.Y - startP.Y) * 2;
                    }
                } else if(degC <= 1 || System.Math.Abs(degC - 180) <= 1) {
                    XYZ maxLengthVec = startP.Add(XYZ.BasisX.Multiply(maskingWdth / 2));
                    XYZ minLengthVec = startP.Add(XYZ.BasisX.Multiply(-maskingWdth / 2));
                    if(maxLengthVec.X > bb.Max.X) {
                        maskingWdth = System.Math.Abs(bb.Max.X - startP.X) * 2;
                    }
                    if(minLengthVec.X < bb.Min.X) {
                        maskingWdth = System.Math.Abs(bb.Min.X - startP.X) * 2;
                    }
                }
                // The return value of createMasking is ignored, so this method returns true even
                // when a masking could not be placed.
                createMasking(m_familyDocument, startP, endP, maskingWdth);
            }
            return true;
        }

        /// <summary>
        /// Places a single horizontal masking across the bounding box of the connector points, at
        /// the box's vertical centre and as wide as the box is tall.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createSystemDsgnMaskingByCnctrBB(List<Autodesk.Revit.DB.XYZ> connectorLocations) {
            double maxX = default(double), maxY = default(double), minX = default(double), minY = default(double);
            // Fewer than three points, or points that CSupport.isInLine reports as collinear,
            // return false with nothing created.
            if(connectorLocations.Count < 3 || CSupport.isInLine(connectorLocations)) {
                return false;
            }
            bool firstConnedctor = false;
            // After this loop maxX and maxY hold the smallest coordinates and minX and minY the
            // largest. Example: points (0,0), (2,1) and (1,3) give maxX 0, minX 2, maxY 0 and minY
            // 3, hence width 3 and a line from (0,1.5) to (2,1.5).
            for (int i = 0; i < connectorLocations.Count; i++) {
                if(!firstConnedctor) {
                    maxX = connectorLocations[i].X;
                    minX = connectorLocations[i].X;
                    maxY = connectorLocations[i].Y;
                    minY = connectorLocations[i].Y;
                    firstConnedctor = true;
                }
                if(connectorLocations[i].X <= maxX) {
                    maxX = connectorLocations[i].X;
                }
                if(connectorLocations[i].X >= minX) {
                    minX = connectorLocations[i].X;
                }
                if(connectorLocations[i].Y <= maxY) {
                    maxY = connectorLocations[i].Y;
                }
                if(connectorLocations[i].Y >= minY) {
                    minY = connectorLocations[i].Y;
                }
            }
            double maskingWdth = System.Math.Abs(minY - maxY);
            double tmpY = maxY + ((minY - maxY) / 2);
            Autodesk.Revit.DB.XYZ startP = new Autodesk.Revit.DB.XYZ(maxX, tmpY, 0);
            Autodesk.Revit.DB.XYZ endP = new Autodesk.Revit.DB.XYZ(minX, tmpY, 0);
            // The result of createMasking is not checked; true is returned whenever the input
            // passed the checks above.
            createMasking(m_familyDocument, startP, endP, maskingWdth);
            return true;
        }

        /// <summary>
        /// Copies the template masking and dimension, whose unique ids are stored in MaskingId and
        /// dimLId, to startP and turns them to the connector direction. It sizes them through
        /// MaskingW and a temporary LL1 length parameter, then centres the masking on the connector
        /// line and sends it to the back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createMasking(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.XYZ startP, Autodesk.Revit.DB.XYZ endP, double maskingWidth) {
            if(maskingWidth < 0.0032808398950131233) {
                // set minimum value for masking width to 1mm
                maskingWidth = 0.0032808398950131233;
            }
            using(var transaction = new CTransaction(doc, "Family Document 01")) {
                transaction.start();
                // The width reaches the masking only through the MaskingW family parameter;
                // without it the width argument has no effect.
                FamilyParameter masking_W_Param = m_familyDocument.FamilyManager.get_Parameter("MaskingW");
                if(masking_W_Param != null) {
                    m_familyDocument.FamilyManager.Set(masking_W_Param, maskingWidth);
                }
                // LL1 is added on each call and removed at the end of the second transaction, so
                // it only exists while one masking is being sized.
                FamilyParameter masking_L_Param = ForgeCalls.FamilyManager_AddParameter(doc.FamilyManager, "LL1", FBuiltInParameterGroup.GetId("PG_GEOMETRY"), FParameterType.GetId("Length"), true);
                List<ElementId> magicLines = new List<ElementId>();
                // Both ids are read as strings from the current family type and resolved with
                // Document.GetElement by unique id; a missing value or element returns false.
                string maskingId = doc.FamilyManager.CurrentType.AsString(doc.FamilyManager.get_Parameter("MaskingId"));
                string dimlineId = doc.FamilyManager.CurrentType.AsString(doc.FamilyManager.get_Parameter("dimLId"));
                if(string.IsNullOrEmpty(maskingId) == true || string.IsNullOrEmpty(dimlineId) == true) {
                    return false;
                }
                Element maskingEl = doc.GetElement(maskingId);
                Element dimlineEl = doc.GetElement(dimlineId);
                if(maskingEl == null || dimlineEl == null) {
                    return false;
                }
                magicLines.Add(maskingEl.Id);
                magicLines.Add(dimlineEl.Id);
                Autodesk.Revit.DB.XYZ center = startP;
                // Example: a connector from (0,0) to (0,-1) gives 270°, which matches no snap case
                // and turns the copies by 3π/2.
                double angle = XYZ.BasisX.AngleOnPlaneTo(endP.Subtract(startP), XYZ.BasisZ);
                double degB = (angle * 180) / System.Math.PI;
                // Near-axis angles are snapped to exact 0, 90° or 180° so the copies line up with
                // the axes. The angle is counter-clockwise from X, so a downward connector turns
                // the copies below the axis.
                if(degB < 0.1) {
                    // if angle is < 0,1, ie deg is 0
                    angle = 0;
                } else if(System.Math.Abs(degB - 90) < 0.1) {
                    // if angle is between 89.9 - 90.1
                    angle = System.Math.PI / 2;
                } else if(System.Math.Abs(degB - 180) < 0.1) {
                    // if angle is between 179.9 - 180.1
                    angle = System.Math.PI;
                }
                // CopyElements with a vector moves the copies by startP from the templates'
                // position; the later rotation about the Z axis through the origin moves them too,
                // and the move in the second transaction recentres the masking.
                ICollection<ElementId> copied = Autodesk.Revit.DB.ElementTransformUtils.CopyElements(doc, magicLines, center);
                if(angle != 0) {
                    Autodesk.Revit.DB.ElementTransformUtils.RotateElements(doc, copied, Autodesk.Revit.DB.Line.CreateUnbound(XYZ.Zero, XYZ.BasisZ), angle);
                }
                // Find copied Dimension and Masking element ids.
                Autodesk.Revit.DB.Dimension dimEl = null;
                Element filledR = null;
                // Every copied element that is not a Dimension is kept as the masking, so with the
                // two template ids filledR ends as the copied masking.
                foreach(ElementId id in copied) {
                    Element el = doc.GetElement(id);
                    // Find Dimension item element and reset parameters.
                    dimEl = el as Autodesk.Revit.DB.Dimension;
                    if(dimEl != null) {
                        // Labelling the copied dimension with LL1 lets the length set below drive
                        // the masking's length.
                        dimEl.FamilyLabel = masking_L_Param;
                    } else {
                        filledR = el;
                    }
                }
                // Set length of the masking item!
                double sDistance = startP.DistanceTo(endP);
                // Same 1 mm floor as for the width, applied to the connector length.
                if(sDistance < 0.00328084) {
                    sDistance = 0.00328084;
                }
                doc.FamilyManager.Set(masking_L_Param, sDistance);
                if(dimEl != null) {
                    // The dimension is deleted after its length has been applied, leaving only the
                    // masking copy.
                    doc.Delete(dimEl.Id);
                }
                // The first commit fixes the copied, rotated and sized masking before its boundary
                // is read in the second transaction.
                transaction.commit();
                using(var t = new CTransaction(doc, "Family Document 02")) {
                    t.start();
                    // normal is the connector direction after snapping; edges parallel to it are
                    // skipped, so curve and mcurve become the first and last edges crossing it,
                    // which in a rectangular outline are its two ends.
                    Autodesk.Revit.DB.XYZ normal = new Autodesk.Revit.DB.XYZ(System.Math.Cos(angle), System.Math.Sin(angle), 0);
                    Autodesk.Revit.DB.Curve curve = null;
                    Autodesk.Revit.DB.Curve mcurve = null;
                    FilledRegion masking = filledR as FilledRegion;
                    IList<Autodesk.Revit.DB.CurveLoop> letters = masking.GetBoundaries();
                    foreach(Autodesk.Revit.DB.CurveLoop letter in letters) {
                        CurveLoopIterator it = letter.GetCurveLoopIterator();
                        while (it.MoveNext()) {
                            Autodesk.Revit.DB.Curve cur = it.Current;
                            XYZ start = cur.GetEndPoint(0);
                            XYZ end = cur.GetEndPoint(1);
                            // A zero cross product means the edge runs along the connector
                            // direction.
                            if(end.Subtract(start).CrossProduct(normal).IsZeroLength()) {
                                continue;
                            }
                            if(curve == null) {
                                curve = cur;
                            } else {
                                mcurve = cur;
                            }
                        }
                        // Only the first boundary loop is examined.
                        break;
                    }
                    XYZ middlePoint = curve.Evaluate(0.5, true);
                    XYZ middlePointD = mcurve.Evaluate(0.5, true);
                    // The mean of the two end midpoints is the masking's centre. Example: ends
                    // centred at (0,0.5) and (4,0.5) give (2,0.5); a connector from (0,0) to (4,0)
                    // has midpoint (2,0), so the move is (0,-0.5).
                    XYZ midPoint = middlePoint.Add((middlePointD.Subtract(middlePoint)).Divide(2));
                    XYZ midLine = startP.Add((endP.Subtract(startP)).Divide(2));
                    XYZ moveVec = midLine.Subtract(midPoint);
                    Autodesk.Revit.DB.ElementTransformUtils.MoveElement(doc, filledR.Id, moveVec);
                    // Send masking to back.
                    Autodesk.Revit.DB.DetailElementOrderUtils.SendToBack(doc, getView(), filledR.Id);
                    // LL1 is removed only after the length is applied and the dimension is gone,
                    // so the sized masking keeps its shape.
                    doc.FamilyManager.RemoveParameter(masking_L_Param);
                    t.commit();
                    return true;
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool removeTemplateMasking() {
            using(var transaction1 = new CTransaction(m_familyDocument, "Delete template elements")) {
                transaction1.start();
                FamilyParameter maskingIdParam = m_familyDocument.FamilyManager.get_Parameter("MaskingId");
                if(maskingIdParam != null) {
                    // The id is read here because the MaskingId parameter itself is removed
                    // further down.
                    var templateMaskingId = m_familyDocument.FamilyManager.CurrentType.AsString(maskingIdParam);
                    if(!string.IsNullOrEmpty(templateMaskingId)) {
                        Element templateMasking = m_familyDocument.GetElement(templateMaskingId);
                        if(templateMasking != null) {
                            m_familyDocument.Delete(templateMasking.Id);
                        }
                    }
                }
                var maskingLParam = m_familyDocument.FamilyManager.get_Parameter("MaskingL");
                if(maskingLParam != null) {
                    m_familyDocument.FamilyManager.RemoveParameter(maskingLParam);
                }
                var maskingWParam = m_familyDocument.FamilyManager.get_Parameter("MaskingW");
                if(maskingWParam != null) {
                    m_familyDocument.FamilyManager.RemoveParameter(maskingWParam);
                }
                var famParam = m_familyDocument.FamilyManager.get_Parameter("MaskingId");
                if(famParam != null) {
                    m_familyDocument.FamilyManager.RemoveParameter(famParam);
                }
                var famIdParam = m_familyDocument.FamilyManager.get_Parameter("dimLId");
                if(famIdParam != null) {
                    m_familyDocument.FamilyManager.RemoveParameter(famIdParam);
                }
                transaction1.commit();
                return true;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool removeAndPurge() {
            using(var transactionX = new CTransaction(m_familyDocument, "Family Document 03")) {
                transactionX.start();
                // get settings
                var labelSettings = new CLabelSettings();
                if(!labelSettings.init(m_familyDocument)) {
                    StaticUtils.traceError(m_familyDocument.Application, "CLabelSettings::init failed");
                    return false;
                }
                List<string> remove = new List<string>();
                remove.Add("LabelIDs_Text");
                remove.Add("LabelIDs_Length");
                remove.Add("Text_NoteIDs");
                remove.Add("SketchPlaneIDs");
                remove.Add("SketchPlaneIDsNote");
                // remove all parameters
                foreach(FamilyParameter param in m_familyDocument.FamilyManager.Parameters) {
                    // Matching is by exact parameter name; parameters not in the list are kept.
                    if(remove.Contains(param.Definition.Name)) {
                        m_familyDocument.FamilyManager.RemoveParameter(param);
                    }
                }
                // remove all elements
                foreach(ElementId id in labelSettings.getAllElementIds()) {
                    try {
                        m_familyDocument.Delete(id);
                    } catch(Autodesk.Revit.Exceptions.ArgumentException exc) {
                        m_errorInfo = exc.Message;
                        m_errCount = m_errCount + 1;
                    }
                }
                // commit transaction
                return transactionX.commit();
            }
        }

        /// <summary>
        /// Renames the owner family; a null name changes nothing, and the same document is returned
        /// in both cases.
        /// </summary>
        public Autodesk.Revit.DB.Document setSymbolName(string syName) {
            using(var transaction = new CTransaction(m_familyDocument, "Family Document 04")) {
                if(syName != null) {
                    // start transaction
                    transaction.start();
                    m_familyDocument.OwnerFamily.Name = syName;
                    // end transaction.
                    transaction.commit();
                    return m_familyDocument;
                }
                return m_familyDocument;
            }
        }

        /// <summary>
        /// Gathers the symbol's drawn outline as curves: boundaries of non-masking filled regions
        /// in the category held by regionCategory or in Detail Components, plus the geometry of
        /// detail curves in Lines. createSystemDsgnMaskingByCnctrs sizes maskings from this
        /// outline, which leaves out maskings themselves.
        /// </summary>
        public List<Autodesk.Revit.DB.Curve> geometryAsCurves() {
            BuiltInCategory regionCategory = (BuiltInCategory)(-2000190);
            FilteredElementCollector collector = new FilteredElementCollector(m_familyDocument);
            var categoryList = new List<ElementCategoryFilter>();
            categoryList.Add(new ElementCategoryFilter(regionCategory));
            categoryList.Add(new ElementCategoryFilter(BuiltInCategory.OST_DetailComponents));
            categoryList.Add(new ElementCategoryFilter(BuiltInCategory.OST_Lines));
            // The three category filters are OR-ed pairwise, so an element in any one of them
            // passes.
            LogicalOrFilter or1 = new LogicalOrFilter(categoryList[0], categoryList[1]);
            LogicalOrFilter all = new LogicalOrFilter(or1, categoryList[2]);
            var collected = collector.WherePasses(all);
            List<Autodesk.Revit.DB.Curve> curves = new List<Autodesk.Revit.DB.Curve>();
            foreach(Element elm in collected) {
                // Elements in these two categories that are not FilledRegions add nothing to the
                // list.
                if((long) ElemId.GetCategoryValue(elm.Category.Id) == ((long) BuiltInCategory.OST_DetailComponents) || (long) ElemId.GetCategoryValue(elm.Category.Id) == ((long) regionCategory)) {
                    // find curves from filled regions that are not masking
                    var fr = elm as Autodesk.Revit.DB.FilledRegion;
                    if(fr != null && !fr.IsMasking) {
                        foreach(Autodesk.Revit.DB.CurveLoop curveloop in fr.GetBoundaries()) {
                            CurveLoopIterator it = curveloop.GetCurveLoopIterator();
                            while (it.MoveNext()) {
                                curves.Add(it.Current);
                            }
                        }
                    }
                } else if((long) ElemId.GetCategoryValue(elm.Category.Id) == ((long) BuiltInCategory.OST_Lines)) {
                    // find curves from detail lines
                    var dc = elm as Autodesk.Revit.DB.DetailCurve;
                    if(dc != null) {
                        curves.Add(dc.GeometryCurve);
                    }
                }
            }
            return curves;
        }

        /// <summary>
        /// Detail Components families use the view from FamilyDocumentData.getViewForRefLevel;
        /// Generic Annotation families take the first instance of the category cast to View; any
        /// other category gives null, which the callers treat as failure.
        /// </summary>
        private View getView() {
            if((long) ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) == ((long) BuiltInCategory.OST_DetailComponents)) {
                Autodesk.Revit.DB.View view = null;
                FamilyDocumentData.getViewForRefLevel(m_familyDocument, ref view);
                return view;
            } else if((long) ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) == ((long) BuiltInCategory.OST_GenericAnnotation)) {
                // Only the first element found is used; an empty list gives null.
                List<Element> viewList = CElementIter.findElementInstances(m_familyDocument, (BuiltInCategory)(-2003100));
                if(viewList.Count > 0) {
                    Autodesk.Revit.DB.View view = (Autodesk.Revit.DB.View) viewList[0];
                    return view;
                } else {
                    return null;
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Places a label (CMCLabel.createAnnotation) for each text attribute of a circuit symbol at its origin,
        /// with a family parameter named by its tag holding its text and a "&lt;tag&gt; Visibility" Yes/No
        /// parameter switching it, as createAnnotationLabels does; circuit symbols keep their text readable.
        /// False when the labels cannot be made.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool createCircuitSymbolLabels(List<CTextAttribute> textAttributeList)
        {
            return createAnnotationLabels(textAttributeList, true);
        }
    }
}
