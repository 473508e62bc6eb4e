/*
 * Runs the Braritec import against one Revit document, one step per public method, with fields
 * carrying each result forward. The dialog supplies the level id and zip path; extraction supplies
 * a per-run folder and three required file paths; deserialization supplies the XmlProject.
 * CreateAndInstallFamilies places every block inside one transaction group and sends a telemetry
 * insert event per placed component. It deletes the temp folder whether it succeeds, rolls back or
 * throws. A TelemetryClient is created in the constructor and again before each event, and Dispose
 * closes the current one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using System.IO;
using System.IO.Compression;
using BelviLix.Telemetry.Library;
using System.Xml.Serialization;
using Welvidor.RevitCommonUtils;
using Autodesk.Revit.DB.Electrical;
using System.Xml;

namespace Welvidor.Braritec
{
    public class CMcConn : IDisposable
    {
        private const string m_title = "Braritec BelviLix Cloud Plugin for Revit";
        private const string m_version = "2026.6.1";

        private TelemetryClient m_TelemetryClient;
        private Autodesk.Revit.ApplicationServices.Application m_app;
        private Autodesk.Revit.UI.UIDocument m_uiDoc;

        /// <summary>
        /// Empty until GetLevelAndProjectFile accepts the dialog; SelectImportFile extracts from
        /// this path.
        /// </summary>
        private string m_zipFilePath;
        /// <summary>
        /// A folder named by a new GUID under m_tempPath, so each run extracts into an empty
        /// folder; it gets a trailing backslash after extraction so file names can be appended.
        /// </summary>
        private string m_extractZipPath;
        /// <summary>
        /// Parent of every extraction folder; deleteTempFolder removes it whole, and it stays empty
        /// (nothing to delete) if SelectImportFile never ran.
        /// </summary>
        private string m_tempPath;

        /// <summary>
        /// Null until DeserializeXmlFile succeeds; CreateAndInstallFamilies reads its blocks.
        /// </summary>
        private XmlProject m_project;

        private string m_xmlFile;
        private string m_magiQpdFile;
        private string m_braritecFile;
        private string m_templateFolder;

        /// <summary>
        /// Spans every small transaction of one import, so Assimilate turns them into a single undo
        /// entry and RollBack undoes all of them.
        /// </summary>
        private TransactionGroup m_transactionGroup;

        /// <summary>
        /// Element id of the chosen level, narrowed to int as in the keys of getLevels.
        /// </summary>
        private int m_selectedLevelId;
        public CMcConn(Autodesk.Revit.ApplicationServices.Application app, Autodesk.Revit.UI.UIDocument uiDoc)
        {
            m_app = app;
            m_uiDoc = uiDoc;
            m_zipFilePath = "";
            m_extractZipPath = "";
            m_xmlFile = "";
            m_magiQpdFile = "";
            m_braritecFile = "";
            m_tempPath = "";
            // Family templates are looked up in a FamilyTemplates folder beside the plugin
            // assembly.
            m_templateFolder = Path.GetDirectoryName(GetType().Assembly.Location) + @"\FamilyTemplates";

            NewClient();
        }

        public bool SelectImportFile()
        {
            m_tempPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Braritec\Braritec Revit Plugin\temp\";
            // A fresh GUID per call means the folder is new and empty, which ExtractToDirectory
            // needs because it throws when a file already exists at the destination.
            m_extractZipPath = m_tempPath + Guid.NewGuid().ToString();

            if (Directory.Exists(m_extractZipPath) == false)
            {
                Directory.CreateDirectory(m_extractZipPath);
            }

            // An unreadable or missing zip throws here; the exception reaches the catch in
            // Execute.
            ZipFile.ExtractToDirectory(m_zipFilePath, m_extractZipPath);

            /* Remember the folder of the project file. */
            StaticUtils.writeStringToRegistry(@"HKEY_CURRENT_USER\Software\Braritec\Braritec Revit plugin\General\Settings", "ProjectFilePath", Path.GetDirectoryName(m_zipFilePath) + @"\");

            // From here on, file paths are built by plain concatenation, so the separator must be
            // present.
            m_extractZipPath = m_extractZipPath + @"\";
            m_xmlFile = m_extractZipPath + "Project.xml";
            m_magiQpdFile = m_extractZipPath + "Magiqpd.ddq";
            m_braritecFile = m_extractZipPath + "Braritec.qpd";

            // All three files must exist. A zip lacking any one of them is rejected with the
            // message below.
            if (File.Exists(m_xmlFile) && File.Exists(m_magiQpdFile) && File.Exists(m_braritecFile))
            {
                return true;
            }

            MessageBox.Show("File is not recognized, please use Braritec project file (zip).", string.Format("{0} {1}", m_title, m_version), MessageBoxButtons.OK);
            return false;
        }

        public bool DeserializeXmlFile()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(XmlProject));
                // The DTD is ignored and no resolver is set, so the reader loads no external DTD
                // or entity.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

                using (FileStream stream = new FileStream(m_xmlFile, FileMode.Open))
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    m_project = (XmlProject)serializer.Deserialize(reader);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure to open or parse the file ends up here, is journaled, and stops the
                // chain.
                MessageBox.Show("The xml file inside the Braritec project (zip) was not in the right format.", m_title, MessageBoxButtons.OK);
                CJournal.WriteToJournal(m_app, e, null);
                return false;
            }
        }

        public bool CheckValidView()
        {
            // Only project documents are accepted.
            if (m_uiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command not allowed in family document", string.Format("{0} {1}", m_title, m_version), MessageBoxButtons.OK);
                return false;
            }

            // Every view type other than elevation and section passes, including plans and 3D
            // views.
            if (m_uiDoc.ActiveView.ViewType != ViewType.Elevation && m_uiDoc.ActiveView.ViewType != ViewType.Section)
            {
                return true;
            }

            MessageBox.Show("This type of component cannot be placed in elevation or section view", string.Format("{0} {1}", m_title, m_version), MessageBoxButtons.OK);
            return false;
        }

        public bool GetLevelAndProjectFile()
        {
            // Keyed by level id, in LevelComparer order, for the dialog's level list.
            Dictionary<int, string> levels = getLevels();

            if (levels.Count == 0)
            {
                MessageBox.Show("Levels not found from Revit document.", string.Format("{0} {1}", m_title, m_version), MessageBoxButtons.OK);
                return false;
            }

            bool result = false;

            using (CBraritecDlg dlg = new CBraritecDlg(levels))
            {
                // Values are taken only on OK. Cancel returns false without a message, which ends
                // the command quietly.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    m_zipFilePath = dlg.m_zipFilePath;
                    m_selectedLevelId = dlg.m_selectedLevelId;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Places the project's blocks on the chosen level, as one undo step: each hood, device and
        /// light of a block as an instance of its family (a family already loaded under the
        /// component's name is reused, otherwise one is made from the product files of the zip and
        /// given that name), each text as a text note in the active view, and the block's
        /// components as one assembly with its 3D view; a block with hoods gets the hood tag on its
        /// assembly. One insert event is sent per placed component. Returns false, the changes
        /// rolled back, when a component could not be placed (the step that failed has told the
        /// user).
        /// </summary>
        public bool CreateAndInstallFamilies()
        {
            // getLevelForInstance has already shown a message when the level is gone.
            Level level = getLevelForInstance();
            if (level == null)
            {
                return false;
            }
            Document doc = m_uiDoc.Document;
            Autodesk.Revit.DB.View planView = m_uiDoc.ActiveView;
            // Subscribed only for this import; the finally block removes it so later Revit work
            // keeps its warnings.
            m_app.FailuresProcessing += revitFailuresProcessing;
            m_transactionGroup = new TransactionGroup(doc, "Import Braritec project");
            m_transactionGroup.Start();
            try
            {
                int blockNumber = 0;
                // A missing Block list counts as empty; the group is then assimilated with no
                // changes.
                foreach (XmlBlock block in m_project.Block ?? new List<XmlBlock>())
                {
                    // Counts every block, empty ones too, so a default name such as "Braritec
                    // block 3" is the block's position in the file.
                    blockNumber++;
                    List<ElementId> ids = new List<ElementId>();
                    // One CHood per block, disposed once that block's components are placed.
                    using (CHood hood = new CHood(m_app, m_uiDoc, m_magiQpdFile, m_braritecFile, m_templateFolder, level))
                    {
                        // Hoods are placed before devices and lights, so when a block has hoods,
                        // ids[0] is its first hood.
                        foreach (XmlHood item in block.Hoods ?? new List<XmlHood>())
                        {
                            if (!placeComponent(hood, item, item.GetHoodName(), ids))
                            {
                                // Rolls back the whole group, including blocks already finished;
                                // the finally block still runs.
                                return rollBack();
                            }
                        }
                        foreach (XmlDevice item in block.Devices ?? new List<XmlDevice>())
                        {
                            if (!placeComponent(hood, item, componentFamilyName(item), ids))
                            {
                                return rollBack();
                            }
                        }
                        foreach (XmlLight item in block.Lights ?? new List<XmlLight>())
                        {
                            if (!placeComponent(hood, item, componentFamilyName(item), ids))
                            {
                                return rollBack();
                            }
                        }
                    }
                    // Texts are added even for a block with no components, which then gets no
                    // assembly.
                    addTextNotes(block, planView);
                    if (ids.Count == 0)
                    {
                        continue;
                    }
                    // Example: a block whose Mtext is "Kitchen A" gives the assembly name "Kitchen
                    // A"; a missing or blank Mtext on the second block gives "Braritec block 2".
                    string assemblyName = block.Mtext != null && !string.IsNullOrWhiteSpace(block.Mtext.mtext) ? block.Mtext.mtext : "Braritec block " + blockNumber;
                    using (CAssembly assembly = new CAssembly(m_uiDoc))
                    {
                        if (!assembly.CreateAssembly(ids, assemblyName))
                        {
                            return rollBack();
                        }
                        // The tag is anchored at ids[0], the first hood, because hoods were placed
                        // first.
                        if (block.Hoods != null && block.Hoods.Count > 0 && !tagAssembly(assembly, ids[0], planView))
                        {
                            return rollBack();
                        }
                    }
                }
                // Merges every committed transaction since Start into one undo step.
                m_transactionGroup.Assimilate();
                return true;
            }
            catch (Exception)
            {
                // Rolls back only if no earlier RollBack or Assimilate ended the group, then
                // rethrows to Execute.
                if (m_transactionGroup.GetStatus() == TransactionStatus.Started)
                {
                    m_transactionGroup.RollBack();
                }
                throw;
            }
            finally
            {
                m_app.FailuresProcessing -= revitFailuresProcessing;
                // The whole temp folder is removed on every exit path, success included.
                deleteTempFolder();
            }
        }

        private bool rollBack()
        {
            // Undoes everything committed since the group started; callers return its false
            // directly.
            m_transactionGroup.RollBack();
            return false;
        }

        /// <summary>
        /// A device's or light's family is its product in its model parameters.
        /// </summary>
        private static string componentFamilyName(XmlGeneralProps props)
        {
            // Example: ProductId "A1" with QmdParams "x1" gives "A1_x1"; with empty or null
            // QmdParams the name is just "A1".
            return string.IsNullOrEmpty(props.QmdParams) ? props.ProductId : props.ProductId + "_" + props.QmdParams;
        }

        /// <summary>
        /// Places one component and sends its insert event; a family made for it gets the name the
        /// next component of the same kind looks it up by.
        /// </summary>
        private bool placeComponent(CHood hood, XmlGeneralProps props, string familyName, List<ElementId> ids)
        {
            // The cleaned name is used both to find a loaded family and to rename a new one, so
            // later lookups match.
            StaticUtils.RemoveIllegalRevitCharacters(ref familyName);
            FamilyInstance instance = hood.CreateFamilyInstance(props, familyName);
            if (instance == null)
            {
                return false;
            }
            Family family = instance.Symbol.Family;
            // A reused family already has this name. Only a family made from the product files
            // differs and is renamed in its own transaction within the group.
            if (family.Name != familyName)
            {
                using (Transaction transaction = new Transaction(m_uiDoc.Document, "Name family"))
                {
                    transaction.Start();
                    family.Name = familyName;
                    transaction.Commit();
                }
            }
            ids.Add(instance.Id);
            // Sent only after the instance exists, so failed placements are not reported.
            SendEvents(props.ProductId, props.QmdParams, props.DdqClassName);
            return true;
        }

        /// <summary>
        /// The block's texts as text notes of the default text type, at their positions (mm) and
        /// rotations (degrees).
        /// </summary>
        private void addTextNotes(XmlBlock block, Autodesk.Revit.DB.View view)
        {
            // Holds text, position and rotation strings, with the block's Mtext first, then its
            // Texts.
            List<Tuple<string, string, string>> texts = new List<Tuple<string, string, string>>();
            if (block.Mtext != null)
            {
                texts.Add(Tuple.Create(block.Mtext.mtext, block.Mtext.Position, block.Mtext.Rotation));
            }
            foreach (XmlText text in block.Texts ?? new List<XmlText>())
            {
                texts.Add(Tuple.Create(text.text, text.Position, text.Rotation));
            }
            if (texts.Count == 0)
            {
                return;
            }
            using (Transaction transaction = new Transaction(m_uiDoc.Document, "Add texts"))
            {
                transaction.Start();
                foreach (Tuple<string, string, string> text in texts)
                {
                    // Position is "x y z" in millimetres, split on single spaces and parsed with
                    // invariant culture; a missing position means the origin. Fewer than three
                    // numbers, or a non-number, throws, and the catch in CreateAndInstallFamilies
                    // rolls the import back.
                    double[] xyz = Array.ConvertAll((text.Item2 ?? "0 0 0").Split(' '), v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
                    TextNoteOptions options = new TextNoteOptions();
                    options.TypeId = m_uiDoc.Document.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
                    // Degrees become Revit's internal radians; for example 90 gives about 1.5708,
                    // and an empty rotation gives 0.
                    options.Rotation = UnitUtils.ConvertToInternalUnits(string.IsNullOrEmpty(text.Item3) ? 0.0 : double.Parse(text.Item3, System.Globalization.CultureInfo.InvariantCulture), UnitTypeId.Degrees);
                    // Example: "1000 500 0" mm scales to about 3.281, 1.640 and 0 internal feet.
                    XYZ position = new XYZ(xyz[0], xyz[1], xyz[2]).Multiply(UnitUtils.ConvertToInternalUnits(1.0, UnitTypeId.Millimeters));
                    TextNote.Create(m_uiDoc.Document, view.Id, position, text.Item1 ?? "", options);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Tags the block's assembly with the hood tag in the plan view, above its first component.
        /// </summary>
        private bool tagAssembly(CAssembly assembly, ElementId componentId, Autodesk.Revit.DB.View view)
        {
            // The tag family must be loaded before an assembly tag type can be found below.
            if (!assembly.LoadFamilyTag(m_templateFolder))
            {
                return false;
            }
            Document doc = m_uiDoc.Document;
            FamilySymbol tagSymbol = null;
            foreach (Element element in CElementIter.elements(doc, BuiltInCategory.OST_AssemblyTags))
            {
                // If several assembly tag types exist, the last FamilySymbol the iterator yields
                // is used.
                tagSymbol = element as FamilySymbol ?? tagSymbol;
            }
            Element component = doc.GetElement(componentId);
            // Journaled only; no message is shown, and the caller rolls the import back.
            if (tagSymbol == null || component.AssemblyInstanceId == ElementId.InvalidElementId)
            {
                CJournal.WriteToJournal(m_app, null, "The hood tag could not be placed.");
                return false;
            }
            using (Transaction transaction = new Transaction(doc, "Tag hood"))
            {
                transaction.Start();
                // The tag references the assembly instance, not the component, and sits at the
                // first component's location point in the given view.
                IndependentTag.Create(doc, tagSymbol.Id, view.Id, new Reference(doc.GetElement(component.AssemblyInstanceId)), false, TagOrientation.Horizontal, ((LocationPoint)component.Location).Point);
                transaction.Commit();
            }
            return true;
        }

        public void SendEvents(string productCode, string productVariantCode, string productClasses)
        {
            // A new client is made for each event and closed right after, which sends that event
            // at once.
            NewClient();

            if (m_TelemetryClient != null)
            {
                /* Create and add and event. */

                TelemetryEvent TelemetryEvent = CreateTelemetryEvent(productCode, productVariantCode, productClasses);

                m_TelemetryClient.AddEvent("BELVILIXPLUGIN_INSERT_PRODUCT", TelemetryEvent);

                /* Close the client. This sends the rest of the events and exits the client gracefully. */
                m_TelemetryClient.Close();
            }
        }

        public void CloseTelemetry()
        {
            // Setting the field to null keeps a repeated call, such as a second Dispose, from
            // closing the client again.
            m_TelemetryClient?.Close();

            m_TelemetryClient = null;
        }

        //When needed, revit warnings can be deleted as shown below.
        void revitFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            // Only light-source-inside-geometry warnings are deleted; every other failure is left
            // for Revit to handle as usual.
            FailuresAccessor failuresAccessor = e.GetFailuresAccessor();
            IList<FailureMessageAccessor> failList = failuresAccessor.GetFailureMessages();

            // Evaluate Failures and Resolve...

            foreach (FailureMessageAccessor failure in failList)
            {
                if (failure.GetFailureDefinitionId() == BuiltInFailures.RenderFailures.LightSourceInsideGeometry)
                {
                    failuresAccessor.DeleteWarning(failure);
                }

            }
        }

        private void deleteTempFolder()
        {
            if (Directory.Exists(m_tempPath) == true)
            {
                // Deletes recursively, so extraction folders from every run under this parent are
                // removed too.
                Directory.Delete(m_tempPath, true);
            }
        }

        private Dictionary<int, string> getLevels()
        {
            var elements = CElementIter.elements(m_uiDoc.Document, BuiltInCategory.OST_Levels);
            List<Autodesk.Revit.DB.Level> levels = new List<Level>();

            foreach (var element in elements)
            {
                // The category filter can yield non-Level elements; only real levels are kept.
                var level = element as Autodesk.Revit.DB.Level;
                if (level != null)
                {
                    levels.Add(level);
                }
            }

            Dictionary<int, string> dictLevels = new Dictionary<int, string>();

            if (levels.Count == 0)
            {
                CJournal.WriteToJournal(m_app, null, "Levels not found.");
                return dictLevels;
            }

            LevelComparer _LevelComparer = new LevelComparer();
            levels.Sort(_LevelComparer);

            foreach (Level level in levels)
            {
                // The 64-bit id is narrowed to int to fit the dictionary key and the dialog's
                // selected id.
                int id = (Int32)level.Id.Value;
                dictLevels.Add(id, level.Name);
            }
            return dictLevels;
        }

        private Autodesk.Revit.DB.Level getLevelForInstance()
        {
            var elements = CElementIter.elements(m_uiDoc.Document, BuiltInCategory.OST_Levels);
            List<Autodesk.Revit.DB.Level> levels = new List<Level>();

            foreach (var element in elements)
            {
                var level = element as Autodesk.Revit.DB.Level;
                if (level != null)
                {
                    // The stored int is widened back to long so it can be compared with the 64-bit
                    // element id.
                    long id = m_selectedLevelId;
                    if (level.Id.Value == id)
                    {
                        return level;
                    }
                }
            }
            MessageBox.Show("Selected level not found in the document.", string.Format("{0} {1}", m_title, m_version), MessageBoxButtons.OK);
            CJournal.WriteToJournal(m_app, null, "Selected level not found in the document.");

            return null;
        }
        private void NewClient()
        {
            BelviLix.Telemetry.Library.LibraryMain.Init();

            // Replaces the previous client reference without closing it first.
            m_TelemetryClient = TelemetryClient.Create("braritec-revit-plugin", "<TELEMETRY_APPLICATION_KEY>", EnvironmentId.PRODUCTION, 10, 10);
        }

        private void AddTelemetryEvent(string productCode, string productVariantCode, string productClasses)
        {
            /* Create and add and event. */
            TelemetryEvent TelemetryEvent = CreateTelemetryEvent(productCode, productVariantCode, productClasses);

            m_TelemetryClient.AddEvent("BELVILIXPLUGIN_INSERT_PRODUCT", TelemetryEvent);
        }

        private TelemetryEvent CreateTelemetryEvent(string productCode, string productVariantCode, string productClasses)
        {
            // Every event carries fixed manufacturer, module and discipline values; only the
            // product fields and platform vary.
            var telemetryEvent = new TelemetryEvent
            {
                Action = "Insert",
                ManufacturerName = "Braritec",
                ManufacturerId = "<MANUFACTURER_ID>",
                ModuleName = "Braritec",
                ModuleId = "<MODULE_ID>",
                Platform = CAppBraritec.belviLixLoaded ? "MCRevit" : "Revit",
                PlatformVersion = m_uiDoc.Application.Application.VersionNumber,
                PluginName = m_title,
                PluginVersion = "2026.6.1",
                ProductCode = productCode,
                VariantCode = productVariantCode,
                Discipline = "Ventilation",
                ProductClass = productClasses,
                CustomClass = "kitchenHood"
            };

            return telemetryEvent;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Only an explicit Dispose closes telemetry; a call with false does nothing.
            if (isDisposing)
            {
                CloseTelemetry();
            }
        }
    }
}
