/*
 * Opens Revit family templates from a folder set at construction and prepares them as new symbol
 * family documents. Each document is returned open to the caller, or null when the open call
 * returns null. The static path takes a generic model document, such as one from newGeneric2D, and
 * loads it as a nested family into the static template. It then closes the generic document,
 * exposes tagged text parameters with visibility switches, and places one instance on a host
 * element, all within one transaction. The annotation, air arrow, label and circuit paths pin the
 * first matching view's fixed sketch plane to the host element found by CSupport, and some then
 * set keep-text-readable, each step in its own transaction.
 */
namespace Welvidor.SymbolUtils.Creation
{
    using System;
	using System.Collections.Generic;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.ApplicationServices;
	using Welvidor.SymbolUtils.Utility;
    using Welvidor.RevitAPI.Element;
    using Welvidor.RevitAPI.Geometry;
    using Welvidor.RevitCommonUtils;
	using Welvidor.RevitAPI.Unit.ForgeSupport;

    /// <summary>
    /// Creates CCreate2D.
    /// </summary>
    internal class CCreate2D
    {
        /// <summary>
        /// The revit application.
        /// </summary>
        private Application m_revitApp = null;

        /// <summary>
        /// The template Path.
        /// </summary>
        private string m_templatePath = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="CCreate2D" /> class.
        /// </summary>
        /// <param name="rvtApp">The revit app.</param>
        /// <param name="templatePath">The template path.</param>
        public CCreate2D(
            Application rvtApp,
            string templatePath)
        {
            // Both values are kept as given; every new* method joins the template path with a
            // backslash and a fixed file name, so "Templates" becomes
            // "Templates\AnnotTemplate.rfa", and a path already ending in a separator gets a
            // doubled one.
            m_revitApp = rvtApp;
            m_templatePath = templatePath;
        }

        /// <summary>
        /// Creates a generic 2D.
        /// </summary>
        /// <returns>A new 2D generic.</returns>
        public Document newGeneric2D()
        {
            Document genericDoc = null;

            // The generic model template is returned as opened; if it is later passed to
            // newStatic2D, that method closes it without saving.
            genericDoc = m_revitApp.OpenDocumentFile(m_templatePath + "\\Metric Generic Model.rfa");
            if (genericDoc != null)
                return genericDoc;
            return null;
        }

        /// <summary>
        /// Creates a static 2D.
        /// </summary>
        /// <returns>Document for static 2D.</returns>
        public Document newStatic2D(Document genericDoc, string syName)
        {
            Document returnDoc = null;
            CTransaction transaction = null;
            Family tempFamily = null;

            AutomaticFamilyLoadOptions loadOption = null;

            FamilySymbol lastFamSymbol = null;

            // The static template receives the generic family and becomes the returned document
            // when an instance is placed.
            returnDoc = m_revitApp.OpenDocumentFile(m_templatePath + "\\Static2DTemp.rfa");
            // One transaction on the static document spans both try blocks: it is started after
            // the load, left open when the load succeeds, and committed, rolled back or disposed
            // by the second block.
            CTransaction tempFamilyTransacion = new CTransaction(returnDoc, "Temp Document");
            bool isLoaded = false;
            try {
                transaction = tempFamilyTransacion;

                // load the generic to the static
                tempFamily = null;
                try {
                    loadOption = new AutomaticFamilyLoadOptions();
                    // LoadFamily is called before the transaction starts, so the load itself is
                    // not part of the transaction that renames the family.
                    tempFamily = genericDoc.LoadFamily(returnDoc, loadOption);

                    transaction.start();
                    // A fixed placeholder name comes first; the second block renames the family
                    // again to the caller's symbol name.
                    tempFamily.Name = "StaticGenaricUSRSymbol";

                    (loadOption as IDisposable)?.Dispose();
                }
                catch (Exception ex) {
                    // Any failure in the load or rename closes the generic document unsaved,
                    // writes the exception text to the journal and returns null; the finally below
                    // then disposes the transaction because isLoaded is still false.
                    genericDoc.Close(false);
                    returnDoc.Application.WriteJournalComment("CFamilyCreator/Load generic to family doc\n" + ex.ToString(), false);
                    return null;
                }

                // Reached only after a successful load, so the still-open transaction survives
                // this finally and is used by the second block.
                isLoaded = true;
            } finally {
                if (!isLoaded)
                    transaction.Dispose();
            }

            try {
                // The generic document is no longer needed once its family is loaded, so it is
                // closed unsaved before further edits.
                genericDoc.Close(false);
                if (tempFamily != null) {
                    // The nested family is made always vertical (1) and not work plane based (0)
                    // before its symbol is used.
                    Parameter alwaysVertical = tempFamily.get_Parameter(BuiltInParameter.FAMILY_ALWAYS_VERTICAL);
                    alwaysVertical.Set(1);
                    Parameter work_plane_based = tempFamily.get_Parameter(BuiltInParameter.FAMILY_WORK_PLANE_BASED);
                    work_plane_based.Set(0);

                    lastFamSymbol = null;
                    // Keeps the last non-null symbol the enumeration yields, so with one type it
                    // is that type and with several it is the final one.
                    foreach (FamilySymbol lastSymbol in tempFamily.Symbols()) {
                        if (lastSymbol != null)
                            lastFamSymbol = lastSymbol;
                    }

                    // Family and symbol both take the caller's name with a _0 suffix; syName
                    // "Pump" gives "Pump_0" for both.
                    tempFamily.Name = syName + "_0";
                    lastFamSymbol.Name = syName + "_0";

                    // set the static symbol parameters
                    foreach (Parameter param in lastFamSymbol.Parameters) {
                        // symbol type
                        ForgeTypeId tempTypeId = null;
                        ForgeTypeId tempBultInTypeId = null;

                        // Only names that getAttributeType maps to UNIT get past the branch below;
                        // "PC" goes on, while "DL" (UNIT_LENGTH) and "Comments" (STRING) are
                        // skipped.
                        DataType type = CTextAttribute.getAttributeType(param.Definition.Name);
                        // unit values are linked as text parameters
                        if (type == DataType.UNIT) {
                            // A UNIT tag becomes a text-type family parameter in the text group.
                            tempTypeId = FParameterType.GetId("Text");
                            tempBultInTypeId = FBuiltInParameterGroup.GetId("PG_TEXT");
                        }
                        else if (type == DataType.UNIT_LENGTH)
                        {
                            continue;
                        }
                        else
                        {
                            continue;
                        }

                        // An existing family parameter of the same name is reused, so a repeated
                        // tag does not add a second one.
                        FamilyParameter tempParent = returnDoc.FamilyManager.get_Parameter(param.Definition.Name);

                        if (tempParent == null)
                        {
                            // Created only when missing; if this returns null the value and
                            // association steps below are skipped for this tag.
                            tempParent = ForgeCalls.FamilyManager_AddParameter(returnDoc.FamilyManager, param.Definition.Name, tempBultInTypeId, tempTypeId, false);
                        }

                        Parameter tempChild = param;

                        if (tempParent != null && tempChild != null)
                        {
                            // The family value is set to the nested symbol's current text before
                            // binding, so the symbol keeps the value it already had.
                            returnDoc.FamilyManager.Set(tempParent, param.AsString());
                            returnDoc.FamilyManager.AssociateElementParameterToFamilyParameter(tempChild, tempParent);
                        }

                        // visibility
                        FamilyParameter visParentTemp = returnDoc.FamilyManager.get_Parameter(param.Definition.Name + " Visibility");
                        // Each tag also gets a Yes/No "<tag> Visibility" parameter in the
                        // visibility group, such as "PC Visibility", created when missing.
                        if (visParentTemp == null)
                        {
							visParentTemp = ForgeCalls.FamilyManager_AddParameter(returnDoc.FamilyManager, param.Definition.Name + " Visibility", FBuiltInParameterGroup.GetId("PG_VISIBILITY"), FParameterType.GetId("YesNo"), false);
                        }

                        // The switch is bound only if the nested symbol has a parameter with that
                        // exact name; otherwise the family parameter exists but is not linked.
                        Parameter visChildTemp = lastFamSymbol.LookupParameter(param.Definition.Name + " Visibility");

                        if (visChildTemp != null && visParentTemp != null)
                        {
                            returnDoc.FamilyManager.AssociateElementParameterToFamilyParameter(visChildTemp, visParentTemp);
                        }
                    }

                    // return Document
                    XYZ startXYZ = new XYZ(0.0, 0.0, 0.0);

                    //create an instance of a detail symbol in a template family
                    Element hostElm = null;
					CSupport support = new CSupport();
					// The same CSupport lookup that setSketchPlane uses supplies the host here;
					// without a host no instance is made.
					hostElm = support.getHostedElement(returnDoc);

                    FamilyInstance tempFamilyInst = null;
                    if (hostElm != null && lastFamSymbol != null)
                    {
                        // The instance goes at the origin on the host as non-structural, and
                        // whether it is created decides if the edits are kept.
                        tempFamilyInst = returnDoc.NewFamilyInstance(startXYZ, lastFamSymbol, hostElm, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    }
                    if (tempFamilyInst != null) {
                        // Commit keeps the parameter edits and the instance; the document stays
                        // open for the caller.
                        transaction.commit();
                        return returnDoc;
                    } else {
                        // Without an instance, the changes made in the transaction are rolled back
                        // and null is returned.
                        transaction.rollBack();
                        returnDoc = null;
                        return returnDoc;
                    }
                } else {
                    // Reached when LoadFamily returned null without throwing; the transaction is
                    // rolled back and null returned.
                    transaction.rollBack();
                    returnDoc = null;
                    return returnDoc;
                }
            } finally {
                // Disposes the transaction on every exit of the second block, exceptions included.
                transaction.Dispose();
            }
        }

        

        /// <summary>
        /// Creates an annotation 2D.
        /// </summary>
        /// <param name="isKeepTextReadable">if set to <c>true</c> [is keep text readable].</param>
        /// <returns>A new 2D annotation.</returns>
        public Document newAnnotation2D(bool isKeepTextReadable)
        {
            Document returnDoc = null;

            //open annotation template
            returnDoc = m_revitApp.OpenDocumentFile(m_templatePath + "\\AnnotTemplate.rfa");

            if (returnDoc != null) {
                // Only the first ViewSheet found is used; if the template has none, no sketch
                // plane is set and the document is still returned.
                IList<Element> views3D2 = CElementIter.findElements(returnDoc, typeof(ViewSheet));
                using (var enumerator3D2 = views3D2.GetEnumerator())
                {
                    if (enumerator3D2.MoveNext()) {
                        Element current = enumerator3D2.Current;

                        View view = current as View;
                        setSketchPlane(view);
                    }
                }

                // Runs after setSketchPlane has disposed its transaction, since
                // setKeepTextReadable opens its own; true maps to 1, false to 0.
                if(isKeepTextReadable)setKeepTextReadable(returnDoc.OwnerFamily, 1);
                else setKeepTextReadable(returnDoc.OwnerFamily, 0);

                return returnDoc;
            } else
                return null;
        }

        /// <summary>
        /// Creates a air arrow.
        /// </summary>
        /// <returns></returns>
        public Document newAirArrow()
        {
            Document returnDoc = null;

            //open air arrow template
            returnDoc = m_revitApp.OpenDocumentFile(m_templatePath + "\\Magi_Air_Arrow.rfa");

            if (returnDoc != null) {
                // This template uses the first ViewPlan rather than a ViewSheet, and
                // keep-text-readable is left as the template has it.
                IList<Element> views3D2 = CElementIter.findElements(returnDoc, typeof(ViewPlan));
                using (var enumerator3D2 = views3D2.GetEnumerator())
                {
                    if (enumerator3D2.MoveNext()) {
                        Element current = enumerator3D2.Current;

                        View view = current as View;
                        setSketchPlane(view);
                    }
                }
                return returnDoc;
            } else
                return null;
        }

        /// <summary>
        /// Creates a symbol with label based 2D.
        /// </summary>
        /// <returns>Document for the symbol with label based 2D.</returns>
        public Document newSymbolWithLabels2D()
        {
            Document returnDoc = null;

            //open symbol with labels template
            returnDoc = m_revitApp.OpenDocumentFile(m_templatePath + "\\SymbolWithLabels.rfa");

            if (returnDoc != null) {
                // Same first-ViewSheet sketch plane step as the annotation template, with
                // keep-text-readable unchanged.
                IList<Element> views3D2 = CElementIter.findElements(returnDoc, typeof(ViewSheet));
                using (var enumerator3D2 = views3D2.GetEnumerator())
                {
                    if (enumerator3D2.MoveNext()) {
                        Element current = enumerator3D2.Current;

                        View view = current as View;
                        setSketchPlane(view);
                    }
                }
                return returnDoc;
            } else
                return null;
        }

        /// <summary>
        /// Creates a circuit symbol 2D.
        /// </summary>
        /// <returns>Document for Circuit Symbol.</returns>
        public Document newCircuitSymbol2D()
        {
            Document returnDoc = null;

            //open circuit symbol template
            returnDoc = m_revitApp.OpenDocumentFile(m_templatePath + "\\SchematicCircuitSymbol.rfa");

            if (returnDoc != null) {
                IList<Element> views3D2 = CElementIter.findElements(returnDoc, typeof(ViewSheet));
                using (var enumerator3D2 = views3D2.GetEnumerator())
                {
                    if (enumerator3D2.MoveNext()) {
                        Element current = enumerator3D2.Current;

                        View view = current as View;
                        setSketchPlane(view);
                    }
                }

                // Circuit symbols always get keep-text-readable set to 1; there is no caller
                // choice here.
                setKeepTextReadable(returnDoc.OwnerFamily, 1);
                return returnDoc;
            } else
                return null;
        }

        /// <summary>
        /// Creates a detail symbol.
        /// </summary>
        /// <returns>Document of the detail symbol.</returns>
        public Document newDetailSymbol()
        {
            Document returnDoc = null;

            returnDoc = null;
            //open detail symbol template
            returnDoc = m_revitApp.OpenDocumentFile(m_templatePath + "\\Detail_Item_Template.rfa");

            if (returnDoc != null)
                return returnDoc;
            else
                return null;
        }

        /// <summary>
        /// Sets the keep text readable.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <param name="value">The value.</param>
        /// <returns>true or false while setting the keep text readable.</returns>
        public static bool setKeepTextReadable(Family family, int value)
        {
            CTransaction tTransaction;
            Document tMainDoc = null;

            tTransaction = null;
            tMainDoc = family.Document;

            if (family == null) {
                StaticUtils.traceError(tMainDoc.Application, "Family is null");
                return false;
            }

            // Declare a transaction.
            CTransaction transaction = new CTransaction(tMainDoc, "set family parameter values");
            try {
                tTransaction = transaction;
                // The value is written in its own transaction on the family's document, so this is
                // called only after earlier transactions there are disposed; the finally disposes
                // it even when Set throws, and the exception then reaches the caller.
                tTransaction.start();
                family.get_Parameter(BuiltInParameter.FAMILY_KEEP_TEXT_READABLE).Set(value);
                tTransaction.commit();
            } finally {
                transaction.Dispose();
            }

            // True whenever the transaction code finishes; false comes only from the null-family
            // branch.
            return true;
        }

        /// <summary>
        /// Creates the graphics style.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="category">The category.</param>
        /// <param name="subCategoryName">Name of the sub category.</param>
        /// <returns>Graphics style object.</returns>
        public static GraphicsStyle createGraphicsStyle(Document document, BuiltInCategory category, string subCategoryName)
        {
            // Null, empty or whitespace-only names give null without touching the document.
            if (string.IsNullOrWhiteSpace(subCategoryName)) {
                return null;
            }

            // Every style made here is a black projection style; only the category and name vary.
            GraphicsStyle result = LineStyleUtils.CreateGraphicsStyle(document, category, subCategoryName, new Color(0, 0, 0), GraphicsStyleType.Projection);
            return result;
        }

        /// <summary>
        /// Sets the sketch plane.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns>true or false while setting the sketch plane.</returns>
        private bool setSketchPlane(View view)
        {
            CTransaction tTransaction;
            Document tMainDoc = null;
            Element tRefValue = null;
            Parameter tPlanLevel = null;

            tRefValue = null;
            tTransaction = null;

            CSupport support = null;

            tMainDoc = view.Document;

            if (tMainDoc == null) {
                StaticUtils.traceError(tMainDoc.Application, "Document is null");
                return false;
            }

            if (view != null) {
                // When the view has no fixed sketch plane parameter, an error is traced and false
                // returned without opening a transaction.
                tPlanLevel = view.get_Parameter(BuiltInParameter.VIEW_FIXED_SKETCH_PLANE);
                if (tPlanLevel != null) {
                    tRefValue = null;

                    // Declare a transaction.
                    CTransaction transaction = new CTransaction(tMainDoc, "set Sketch Plane to view");
                    try {
                        tTransaction = transaction;
                        tTransaction.start();

                        support = new CSupport();
                        // The host lookup runs inside the transaction, and the element it finds
                        // becomes the view's sketch plane.
                        tRefValue = support.getHostedElement(tMainDoc);

                        if (tRefValue != null) {
                            // The parameter stores the host's ElementId; commit keeps it and true
                            // is returned.
                            tPlanLevel.Set(tRefValue.Id);
                            tTransaction.commit();

                            return true;
                        } else {
                            // With no host element the transaction is rolled back and false
                            // returned.
                            tTransaction.rollBack();
                            StaticUtils.traceError(tRefValue, "SketchPlane is null");
                            return false;
                        }
                    } finally {
                        // Disposes the transaction on both returns and on exceptions.
                        transaction.Dispose();
                    }
                } else {
                    StaticUtils.traceError(tMainDoc.Application, "VIEW_FIXED_SKETCH_PLANE does not exist in Active View");
                    return false;
                }

            } else {
                StaticUtils.traceError(tMainDoc.Application, "Active View is null");
                return false;
            }
        }
    }
}
