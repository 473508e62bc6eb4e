/*
 * Groups selected Revit elements into an assembly. It then either names the new assembly and opens
 * a 3D view for it, or, when an existing assembly has matching members, switches to that
 * assembly's 3D view and tells the user the existing name is reused. FindSimilarAssembly runs
 * before any transaction. It reports a match through its return value and hands back the matched
 * assembly and a possibly suffixed name through ref parameters, which CreateAssembly then uses.
 * One Transaction object is started and committed in several phases, and the status of the last
 * phase decides the result. LoadFamilyTag loads the hood tag family in its own transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Braritec
{
    /// <summary>
    /// Creates assemblies from selected elements and loads the hood tag family
    /// </summary>
    public class CAssembly : IDisposable
    {
        /// <summary>
        /// All later calls work through this UIDocument, both its Document and its Application.
        /// </summary>
        public CAssembly(UIDocument uiDoc)
        {
            
            m_uiDoc = uiDoc;
        }

        /// <summary>
        /// Returns true only when the last transaction phase ends Committed. A null or empty list
        /// returns false before the document is touched, and any exception is journaled and turned
        /// into false.
        /// </summary>
        public bool CreateAssembly(List<ElementId> elementIds, string assemblyName)
        {
            AssemblyInstance assembly = null;

            try
            {
                if (elementIds == null || elementIds.Count == 0)
                {
                    return false;
                }

                // Bad characters in family name?
                StaticUtils.RemoveIllegalRevitCharacters(ref assemblyName);

                // Carriage returns and line feeds are removed and the result trimmed, so "Hood
                // A\r\n" becomes "Hood A".
                string ReplaceWith = "";
                string doubleLinefeed = "\n";
                // Remove new lines etc.
                assemblyName = assemblyName.Replace("\r", ReplaceWith).Replace(doubleLinefeed, ReplaceWith).Trim();

                FilteredElementCollector collector = new FilteredElementCollector(m_uiDoc.Document, elementIds);

                System.Collections.Generic.IList<Element> equipment = collector.OfCategory(BuiltInCategory.OST_MechanicalEquipment).ToElements();
                Category cat = null;

                // Mechanical equipment takes priority, so the assembly's naming category comes
                // from the first equipment element found.
                if (equipment.Count == 0)
                {
                    System.Collections.Generic.IList<Element> airTerminals = collector.OfCategory(BuiltInCategory.OST_DuctTerminal).ToElements();
                    if (airTerminals.Count == 0)
                    {
                        // Fallback to the first selected element's category, so the order of
                        // elementIds matters here.
                        cat = m_uiDoc.Document.GetElement(elementIds[0]).Category;
                    }
                }
                else
                {
                    cat = equipment[0].Category;
                }

                // FindSimilarAssembly fills this and may also change assemblyName by appending a
                // suffix when an assembly of that name already exists.
                assembly = null;

                // true if similar assembly found
                bool foundIdenticalAssembly = FindSimilarAssembly(ref assembly, ref assemblyName, elementIds);

                string transactionE = "Create assembly";
                // This single transaction is reused for every phase, and Start without a name uses
                // the name given here.
                Transaction trans = new Transaction(m_uiDoc.Document, transactionE);

                trans.Start();

                // A new assembly instance is created whether or not a match was found; only the
                // naming and view steps differ.
                AssemblyInstance createdAssembly = AssemblyInstance.Create(m_uiDoc.Document, elementIds, cat.Id);
                
                trans.Commit();

                // Only a new configuration gets the cleaned name and its own 3D view, each in a
                // separate phase after creation has committed.
                if (!foundIdenticalAssembly)
                {
                    // set name
                    trans.Start("Set assembly name");

                    createdAssembly.AssemblyTypeName = assemblyName;

                    trans.Commit();

                    // create 3D view
                    trans.Start("Create 3D view");

                    View3D view3D = AssemblyViewUtils.Create3DOrthographic(m_uiDoc.Document, createdAssembly.Id);

                    trans.Commit();
                    // The active view is changed only after the commit, because Revit does not
                    // allow switching the active view while a transaction is open.
                    m_uiDoc.Application.ActiveUIDocument.ActiveView = view3D;
                }
                else
                {
                    // Searches every non-template 3D view for one tied to the matched assembly.
                    // The first one found is activated, and if none is found the active view stays
                    // as it was.
                    FilteredElementCollector zz = new FilteredElementCollector(assembly.Document);
                    zz.OfClass(typeof(View3D));

                    View3D currentAssembly3DView = null;
                    foreach (View3D v in zz)
                    {
                        if (!v.IsTemplate && v.AssociatedAssemblyInstanceId == assembly.Id)
                        {
                            currentAssembly3DView = v;
                            break;
                        }
                    }
                    if (currentAssembly3DView != null)
                    {
                        m_uiDoc.Application.ActiveUIDocument.ActiveView = currentAssembly3DView;
                    }

                    String messageBoxCaption2 = "Braritec BelviLix Cloud Plugin for Revit"; 
                    string version = "2026.6.1";
                    String messageBoxCaption = String.Format("{0} {1}", messageBoxCaption2, version);
                    string same2  = "is used with created product instances.\n\nAssemblies detect identical geometric configurations and the same assembly name is used.\nDetecting identical geometry configurations inside the assembly is a built-in feature in Revit."; 
                    string same1  = "The existing assembly name";
                    // The message shows the matched assembly's Name, which is the name the new
                    // instance shares.
                    System.Windows.Forms.MessageBox.Show(String.Format("{0} {1} {2}", same1, assembly.Name, same2), messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
                // In the match branch, the last phase is the creation commit. So a matched
                // selection that creates without error returns true.
                if (trans.GetStatus() != TransactionStatus.Committed)
                {
                    string cannotCreate3DView = "CreateAssembly: cannot create 3D view for assembly";
                    CJournal.WriteToJournal(m_uiDoc.Application.Application, null, cannotCreate3DView);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception object is passed to the journal with no message text, the reverse
                // of the explicit failure paths.
                CJournal.WriteToJournal(m_uiDoc.Application.Application, ex, null);
                return false;
            }
        }

        /// <summary>
        /// templateFolder is joined to the file name with a leading backslash, so it must not end
        /// with a separator, e.g. "C:\T" gives "C:\T\Braritec Hood Tag.rfa".
        /// </summary>
        public bool LoadFamilyTag(string templateFolder)
        {
            // load Braritec Hood Tag
            Transaction trans1 = new Transaction(m_uiDoc.Document, "Load family tag");
            trans1.Start();
            string familyF1       = "\\Braritec Hood Tag.rfa";
            string fullPathBraritecTag = String.Format("{0}{1}", templateFolder, familyF1);

            // A null result from the loader counts as failure: the transaction is rolled back so
            // nothing is left half loaded, and the journal records the reason.
            if (null == StaticUtils.loadFamilyFromDisk(m_uiDoc.Document, BuiltInCategory.OST_AssemblyTags, fullPathBraritecTag))
            {
                trans1.RollBack();
                string cannotLoadTag = "LoadFamilyTag: cannot load family tag";
                CJournal.WriteToJournal(m_uiDoc.Application.Application, null, cannotLoadTag);
                GC.KeepAlive(this);
                return false;
            }
            trans1.Commit();
            GC.KeepAlive(this);

            return true;
        }

        /// <summary>
        /// Nothing is held that needs releasing, so disposing only suppresses finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);

        }

        /// <summary>
        /// Returns true when an existing assembly has the same member count as the selection and
        /// every one of its members' names matches a name in the selection.
        /// </summary>
        bool FindSimilarAssembly(ref AssemblyInstance prevAssembly, ref string assemblyName, List<ElementId> newElementIds)
        {
            // Always true; it serves as the target value at the end of the first loop, so that
            // loop stops at the first assembly whose members all matched.
            bool isAssemblyDuplicate = true;
            FilteredElementCollector curAssemblies = new FilteredElementCollector(m_uiDoc.Document);

            curAssemblies.OfCategory(BuiltInCategory.OST_Assemblies); // get all AssemblyInstance:s

            IList<Element> curAssemblies2 = curAssemblies.ToElements();

            bool sameConfig = false;

            foreach (Element ee in curAssemblies2)
            {
                AssemblyInstance assemblyInstance = ee as AssemblyInstance;
                if (assemblyInstance == null)
                {
                    continue;
                }
                // Set before the check, so after the loop this holds the matched assembly or the
                // last candidate examined.
                prevAssembly = assemblyInstance;

                List<Element> newAssemblyElementNames = new List<Element>();

                foreach (ElementId elementId in newElementIds)
                {
                    Element el = m_uiDoc.Document.GetElement(elementId);
                    newAssemblyElementNames.Add(el);
                }

                List<Element> prevAssemblyElementNames = new List<Element>();

                foreach (ElementId prevAssemblyLs in prevAssembly.GetMemberIds())
                {
                    Element el = m_uiDoc.Document.GetElement(prevAssemblyLs);
                    prevAssemblyElementNames.Add(el);
                }

                // Each member of the existing assembly must find a selected element with the same
                // Name, and the counts must be equal. Existing {A, B} with selection {B, A}
                // matches. Existing {A, B} with selection {A, A} fails on B. Existing {A, A} with
                // selection {A, B} matches, because only the existing names are looked up.
                foreach (Element el1 in prevAssemblyElementNames)
                {
                    sameConfig = false;

                    foreach (Element el2 in newAssemblyElementNames)
                    {
                        if ((el1.Name == el2.Name) && (prevAssemblyElementNames.Count == newAssemblyElementNames.Count))
                        {
                            sameConfig = true;
                            break;
                        }
                    }
                    if (!sameConfig)
                    {
                        break;
                    }
                }
                if (sameConfig == isAssemblyDuplicate)
                {
                    break;
                }
            }            

            // This second pass reassigns prevAssembly only when no similar assembly was found, so
            // a match from the first pass is kept for the caller.
            foreach (Element ee in curAssemblies2)
            {
                AssemblyInstance assemblyInstance = ee as AssemblyInstance;
                if (assemblyInstance == null)
                {
                    continue;
                }
                if (!sameConfig)
                {
                    prevAssembly = assemblyInstance;
                }

                // A name clash appends the first four characters of a new GUID, e.g. "Hood"
                // becomes "Hood_3f2a". The loop stops at the first clash.
                if (ee.Name == assemblyName)
                {
                    string assemblyNameCopy = assemblyName;
                    var guid = Guid.NewGuid();

                    string guid1 = guid.ToString();
                    string format = "{0}_{1}";
                    assemblyName = String.Format(format, assemblyNameCopy, guid1.Substring(0, 4));
                    
                    break;
                }
            }
            GC.KeepAlive(this);
            return sameConfig;
        }

        /// <summary>
        /// Assigned only in the constructor.
        /// </summary>
        private UIDocument m_uiDoc;
    }
}
