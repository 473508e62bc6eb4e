/*
 * Holds the in-memory catalogue of family and shared parameter definitions, reads it from and
 * writes it to an XML document, and links the shared definitions to entries in a Revit shared
 * parameter file. readXML fills the id-keyed maps, the GUID map, the groups and the two id lists.
 * readExternalDefinitions then opens the configured shared parameter file and attaches each
 * ExternalDefinition to the shared definition with the same GUID, throwing EParamHandlingException
 * when the file is absent, empty, has duplicate names or lacks a defined parameter. Lookups by id,
 * GUID, name, category or part class read those collections, and writeXML writes them back in the
 * element and attribute shapes the readers parse. Whenever a shared parameter file is opened by
 * path, the application's SharedParametersFilename is switched for the call and restored in a
 * finally block.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Definitions for Magi family and suhred parameters.
    /// Definitions are used by CParams-classes to create parameters.
    /// </summary>
    public partial class CParamDefs : IDisposable
    {
        /// <summary>
        /// Revit application where Magi family and suhred parameters are used.
        /// </summary>
        Autodesk.Revit.ApplicationServices.Application m_application;
        /// <summary>
        /// Shared parameter definitions.
        /// Key is paramId.
        /// </summary>
        Dictionary<int, CSharedParamDef> m_sharedParamDefinitions;
        /// <summary>
        /// Shared parameter definitions searchable with GUIDs.
        /// Key is GUID.
        /// </summary>
        Dictionary<Guid, CSharedParamDef> m_sharedParamGuids;
        /// <summary>
        /// Family parameter definitions.
        /// Key is paramId.
        /// </summary>
        Dictionary<int, CFamilyParamDef> m_familyParamDefinitions;
        /// <summary>
        /// Shared parameter definitions in shared paramer file.
        /// Keys are parameter names.
        /// </summary>
        Dictionary<string, ExternalDefinition> m_externalDefinitions;
        /// <summary>
        /// Parameter groups.
        /// </summary>
        List<CSharedParamGroup> m_groups;

        /// <summary>
        /// Magi family parameter ids.
        /// </summary>
        List<CMagiParamEnum> m_paramIds;
        /// <summary>
        /// Magi shared parameter ids.
        /// </summary>
        List<CMagiParamEnum> m_sharedParamIds;

        /// <summary>
        /// Shared parameter file path defined in registry.
        /// </summary>
        string m_defaultSharedParamFilePath;

        /// <summary>
        /// Collects parameter name changes; it is created empty in the constructor and exposed
        /// read-only through renamedParameterSet, so callers share this one collector rather than
        /// replacing it.
        /// </summary>
        CRenamedParameterCollector m_renamedParameterSet;

        /// <summary>
        /// Shared Revit parameters don't have enough information(at least not documented) to make the unit conversion.
        /// More information is available within Magi parameters.
        /// The map associates non datatype enabled Revit parameter types(strings) to datatype enabled Revit paramater types(ForgeTypeId).
        /// The API documentation example doesn't contain all the datatypes. The datatype enabled units are selected from Revit Factory settings.
        /// </summary>
        /// <remarks> 
        /// https://help.autodesk.com/view/RVT/2024/ENU/?guid=Revit_API_Revit_API_Developers_Guide_Parameters_and_values_About_spec_type_identifiers_and_parameter_types_html
        /// </remarks>
        Dictionary<ForgeTypeId, string> m_paramTypeToStringMap;


        // Singleton
        static CParamDefs sm_instance;

        /// <summary>
        /// Create definition records.
        /// </summary>
        /// <param name="app"></param>
        public CParamDefs(Autodesk.Revit.ApplicationServices.Application app)
        {
            // Every collection starts empty and the default path starts null; only the type-string
            // map gets content in the constructor, while definitions, groups and id lists stay
            // empty until readXML fills them and external definitions until
            // readExternalDefinitions runs.
            m_application = app;
            m_sharedParamDefinitions = new Dictionary<int, CSharedParamDef>();
            m_familyParamDefinitions = new Dictionary<int, CFamilyParamDef>();
            m_sharedParamGuids = new Dictionary<Guid, CSharedParamDef>();

            m_groups = new List<CSharedParamGroup>();
            m_paramIds = new List<CMagiParamEnum>();
            m_sharedParamIds = new List<CMagiParamEnum>();
            m_externalDefinitions = new Dictionary<string, ExternalDefinition>();
            m_defaultSharedParamFilePath = null;

            m_renamedParameterSet = new CRenamedParameterCollector();
            m_paramTypeToStringMap = new Dictionary<ForgeTypeId, String>();

            // Runs last because it adds to m_paramTypeToStringMap, which must already exist; a
            // duplicate key raised by Dictionary.Add there would make the constructor throw.
            collectParameterTypeStrings();
        }

        /// <summary>
        /// Shared parameter definitions.
        /// Key is paramId.
        /// </summary>
        public Dictionary<int, CSharedParamDef> sharedParamDefinitions
        {
            get
            {
                return m_sharedParamDefinitions;
            }

            // Replaces only the id-keyed map; m_sharedParamGuids is not rebuilt, so
            // definition(Guid) keeps answering from the map readXML filled while name, category
            // and part-class lookups use the new map.
            set
            {
                m_sharedParamDefinitions = value;
            }
        }
        /// <summary>
        /// Shared parameter definitions searchable with GUIDs.
        /// Key is GUID.
        /// </summary>
        public Dictionary<Guid, CSharedParamDef> sharedParamGuids
        {
            get
            {
                return m_sharedParamGuids;
            }
        }
        /// <summary>
        /// Family parameter definitions.
        /// Key is paramId.
        /// </summary>
        public Dictionary<int, CFamilyParamDef> familyParamDefinitions
        {
            get
            {
                return m_familyParamDefinitions;
            }

            // Replaces the map that definition(CParamId) and both getFamilyParameters overloads
            // read; nothing else in this class is derived from it.
            set
            {
                m_familyParamDefinitions = value;
            }
        }
        /// <summary>
        /// Shared parameter definitions in the shared parameter file.
        /// Keys are parameter names.
        /// </summary>
        public Dictionary<string, ExternalDefinition> externalDefinitions
        {
            get
            {
                return m_externalDefinitions;
            }
        }
        /// <summary>
        /// Shared parameter definitions in the active shared parameter file.
        /// This need to be used when parameters are created, in case title block family in a drawing list.
        /// </summary>
        public List<ExternalDefinition>  activeSharedParameterDefinitions
        {
            get
            {
                // Reads whichever shared parameter file the application currently has configured,
                // without switching SharedParametersFilename, unlike getSharedParameterDefinitions
                // which opens a given path.
                List<ExternalDefinition> defs = new List<ExternalDefinition>();
                Autodesk.Revit.DB.DefinitionFile file = null;
                ExternalDefinition definition = null;

                try
                {
                    file = m_application.OpenSharedParameterFile();
                    // A null file means nothing could be opened, which yields an empty list rather
                    // than an exception.
                    if (file == null)
                        return defs;

                    foreach (DefinitionGroup group in file.Groups)
                    {
                        foreach (Definition definition0 in group.Definitions)
                        {
                            // The "as" cast skips definitions that are not ExternalDefinition, and
                            // definitions marked not Visible are left out, so hidden shared
                            // parameters never reach callers of this property.
                            definition = definition0 as ExternalDefinition;
                            if (definition != null && definition.Visible)
                                defs.Add(definition);
                        }
                    }
                }
                catch (SEHException)
                {
                    // A native SEHException from opening the file is reported as
                    // SharedParamFileInvalid with a message about another application holding a
                    // lock on the file.
                    throw new EParamHandlingException(ParamHandlingStatus.SharedParamFileInvalid, "Shared parameter file is locked by another application");
                }
                catch (Autodesk.Revit.Exceptions.InternalException)
                {
                    // A Revit InternalException also maps to SharedParamFileInvalid, so callers
                    // only need to handle EParamHandlingException; other exception types still
                    // propagate unchanged.
                    throw new EParamHandlingException(ParamHandlingStatus.SharedParamFileInvalid, "Shared parameter file is invalid");
                }

                // GC.KeepAlive(this) keeps this instance reachable up to this point of the method;
                // the same call closes most methods here and never changes a result.
                GC.KeepAlive(this);
                return defs;
            }
        }
        /// <summary>
        /// Param groups.
        /// </summary>
        public List<CSharedParamGroup> groups
        {
            get
            {
                return m_groups;
            }

            set
            {
                m_groups = value;
            }
        }
        /// <summary>
        /// Magi params.
        /// </summary>
        public List<CMagiParamEnum> paramIds
        {
            get
            {
                return m_paramIds;
            }

            set
            {
                m_paramIds = value;
            }
        }
        /// <summary>
        /// Magi shared params.
        /// </summary>
        public List<CMagiParamEnum> sharedParamIds
        {
            get
            {
                return m_sharedParamIds;
            }

            set
            {
                m_sharedParamIds = value;
            }
        }

        /// <summary>
        /// Parameter name changes.
        /// </summary>
        public CRenamedParameterCollector renamedParameterSet
        {
            get
            {
                return m_renamedParameterSet;
            }
        }

        /// <summary>
        /// Name map of the actual parameter definitions containing the original names.
        /// Key is the original parameter name and value is the Revit parameter name
        /// </summary>
        public Dictionary<string, string> originalSharedParamNameMap
        {
            get
            {
                CSharedParamDef paramDef = null;
                Dictionary<string, string> origFirstSharedParamNameMap = null;

                // Builds a fresh dictionary on every read, keyed by each definition's original
                // name and valued by the name in the linked shared parameter file.
                origFirstSharedParamNameMap = new Dictionary<string, string>();

                foreach (CSharedParamDef paramDef0 in m_sharedParamDefinitions.Values)
                {
                    paramDef = (CSharedParamDef)paramDef0;

                    // Dictionary.Add throws ArgumentException if two definitions share an original
                    // name, and every definition needs its externalDefinition set, which a
                    // successful readExternalDefinitions guarantees.
                    origFirstSharedParamNameMap.Add(paramDef.originalName, paramDef.externalDefinition.Name);
                }
                GC.KeepAlive(this);

                return origFirstSharedParamNameMap;
            }
        }

        /// <summary>
        /// Family parameter definition for given paramId.
        /// </summary>
        /// <param name="paramId">Enumeration CParamId</param>
        /// <returns>Family parameter definition</returns>
        public CFamilyParamDef definition(CParamId paramId)
        {
            CFamilyParamDef paramDef = null;
            paramDef = null;
            // Unlike the Guid and name overloads, a missing family id is an error: it throws
            // InternalDefinitionNotFound instead of returning null.
            if (!m_familyParamDefinitions.TryGetValue((int)paramId, out paramDef))
            {
                throw new EParamHandlingException(ParamHandlingStatus.InternalDefinitionNotFound,
                    "Internal family parameter definition not found");
            }
            GC.KeepAlive(this);
            return paramDef;
        }
        /// <summary>
        /// Shared parameter definition for given guid.
        /// </summary>
        /// <param name="guid">Shared parameter GUID</param>
        /// <returns>Shared parameter definition</returns>
        public CSharedParamDef definition(Guid guid)
        {
            CSharedParamDef paramDef = null;
            paramDef = null;
            // TryGetValue leaves paramDef null on a miss, so an unknown GUID returns null rather
            // than throwing.
            m_sharedParamGuids.TryGetValue(guid, out paramDef);
            GC.KeepAlive(this);
            return paramDef;
        }
        /// <summary>
        /// Shared parameter definition for given name.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <returns>Shared parameter definition</returns>
        public CSharedParamDef definition(string name, bool searchName, bool searchOriginalName)
        {
            CSharedParamDef paramDef = null;
            CSharedParamDef origParamDef = null;
            origParamDef = null;

            // The current name is tried first; for example, with both flags true a definition
            // whose name is the search string wins over another whose originalName is the same
            // string.
            if (searchName)
            {
                paramDef = definition(name);
                if (paramDef != null)
                    return paramDef;
            }

            // Falls back to a linear scan on originalName, returning the first match in dictionary
            // enumeration order.
            if (searchOriginalName)
            {
                foreach (CSharedParamDef paramDef0 in m_sharedParamDefinitions.Values)
                {
                    origParamDef = (CSharedParamDef)paramDef0;
                    if (origParamDef.originalName == name)
                    {
                        GC.KeepAlive(this);
                        return origParamDef;
                    }
                }
            }

            // Reached when both flags are false or neither search matched.
            return null;
        }
        /// <summary>
        /// Shared parameter definition for given name.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <returns>Shared parameter definition</returns>
        public CSharedParamDef definition(String name)
        {
            CSharedParamDef paramDef = null;

            // Linear scan with case-sensitive string equality; the first definition in enumeration
            // order whose name matches is returned, otherwise null.
            foreach (CSharedParamDef paramDef0 in m_sharedParamDefinitions.Values)
            {
                paramDef = (CSharedParamDef)paramDef0;
                if (paramDef.name == name)
                {
                    GC.KeepAlive(this);
                    return paramDef;
                }
            }
            return null;
        }
        /// <summary>
        /// Shared parameter definition.
        /// </summary>
        /// <param name="paramId">Enumeration CSharedParamId</param>
        /// <returns>Shared parameter definition</returns>
        public CSharedParamDef definition(CSharedParamId paramId)
        {
            CSharedParamDef paramDef;
            paramDef = null;
            // A missing shared id is an error here, throwing InternalDefinitionNotFound, unlike
            // the Guid and name overloads which return null.
            if (!m_sharedParamDefinitions.TryGetValue((int)paramId, out paramDef))
            {
                throw new EParamHandlingException(ParamHandlingStatus.InternalDefinitionNotFound,
                    "Internal shared parameter definition not found");
            }
            GC.KeepAlive(this);
            return paramDef;
        }
        /// <summary>
        /// Shared parameter definitions for part class.
        /// </summary>
        /// <param name="partClassId">Part class id.</param>
        /// <param name="isProject">Parameter for project file.</param>
        /// <returns>Shared parameter definition list.</returns>
        public List<CSharedParamDef> getSharedParameters(int partClassId, bool isProject)
        {
            CSharedParamDef paramDef;
            CPartClassBinding binding;
            paramDef = null;
            binding = null;
            List<CSharedParamDef> paramList = null;

            paramList = new List<CSharedParamDef>();
            // Every shared definition's part-class bindings are checked, and a definition is added
            // once for each matching binding, so two matching bindings put it in the list twice.
            foreach (CSharedParamDef paramDef0 in m_sharedParamDefinitions.Values)
            {
                paramDef = (CSharedParamDef)paramDef0;
                foreach (CPartClassBinding binding0 in paramDef.partClassBindings)
                {
                    binding = (CPartClassBinding)binding0;
                    // Both the part class and the project flag must match; a binding for part
                    // class 5 with isProject false is skipped when asking for (5, true).
                    if (binding.partClassId == partClassId && binding.isProject == isProject)
                        paramList.Add(paramDef);
                }
            }
            GC.KeepAlive(this);
            return paramList;
        }
        /// <summary>
        /// Shared parameter definitions for built-in category.
        /// </summary>
        /// <param name="category">Built in category.</param>
        /// <param name="isProject">Parameter for project file.</param>
        /// <returns>Shared parameter definition list.</returns>
        public List<CSharedParamDef> getSharedParameters(BuiltInCategory category, bool isProject)
        {
            CSharedParamDef paramDef;
            CCategoryBinding binding;
            paramDef = null;
            binding = null;
            List<CSharedParamDef> paramList = null;

            paramList = new List<CSharedParamDef>();
            foreach (CSharedParamDef paramDef0 in m_sharedParamDefinitions.Values)
            {
                paramDef = (CSharedParamDef)paramDef0;
                foreach (CCategoryBinding binding0 in paramDef.categoryBindings)
                {
                    binding = (CCategoryBinding)binding0;
                    // Category and project flag must both match; each matching binding adds the
                    // definition again, so duplicates in the list follow duplicate bindings.
                    if (binding.category == category && binding.isProject == isProject)
                        paramList.Add(paramDef);
                }
            }
            GC.KeepAlive(this);
            return paramList;
        }
        /// <summary>
        /// Shared parameter definitions for built-in category, both projcet and family.
        /// </summary>
        /// <param name="category">Built in category.</param>
         /// <returns>Shared parameter definition list.</returns>
         public List<CSharedParamDef> getSharedParameters(BuiltInCategory category)
        {
            CSharedParamDef paramDef = null;
            paramDef = null;
            List<CSharedParamDef> paramList = null;

            paramList = new List<CSharedParamDef>();
            CCategoryBinding binding = null;
            // Ignores the project flag, so a definition bound to the category once for projects
            // and once for families appears twice in the result.
            foreach (CSharedParamDef paramDef0 in m_sharedParamDefinitions.Values)
            {
                paramDef = (CSharedParamDef)paramDef0;
                foreach (CCategoryBinding binding0 in paramDef.categoryBindings)
                {
                    binding = (CCategoryBinding)binding0;
                    if (binding.category == category)
                        paramList.Add(paramDef);
                }
            }
            GC.KeepAlive(this);
            return paramList;
        }
        /// <summary>
        /// Family parameter definitions for part class.
        /// </summary>
        /// <param name="partClassId">Part class id.</param>
        /// <param name="isProject">Parameter for project file.</param>
        /// <returns>Family parameter definition list.</returns>
        public List<CFamilyParamDef> getFamilyParameters(int partClassId, bool isProject)
        {
            CFamilyParamDef paramDef;
            CPartClassBinding binding;
            paramDef = null;
            binding = null;
            List<CFamilyParamDef> paramList = null;

            paramList = new List<CFamilyParamDef>();
            // Same part-class filter as the shared overload, applied to family definitions, with
            // one list entry per matching binding.
            foreach (CFamilyParamDef paramDef0 in m_familyParamDefinitions.Values)
            {
                paramDef = (CFamilyParamDef)paramDef0;
                foreach (CPartClassBinding binding0 in paramDef.partClassBindings)
                {
                    binding = (CPartClassBinding)binding0;
                    if (binding.partClassId == partClassId && binding.isProject == isProject)
                        paramList.Add(paramDef);
                }
            }
            GC.KeepAlive(this);
            return paramList;
        }
        /// <summary>
        /// Family parameter definitions for built-in category.
        /// </summary>
        /// <param name="category">Built in category.</param>
        /// <param name="isProject">Parameter for project file.</param>
        /// <returns>Family parameter definition list.</returns>
        public List<CFamilyParamDef> getFamilyParameters(BuiltInCategory category, bool isProject)
        {
            CFamilyParamDef paramDef;
            CCategoryBinding binding;
            paramDef = null;
            binding = null;
            List<CFamilyParamDef> paramList = null;

            paramList = new List<CFamilyParamDef>();
            // Same category and project-flag filter as the shared overload, applied to family
            // definitions.
            foreach (CFamilyParamDef paramDef0 in m_familyParamDefinitions.Values)
            {
                paramDef = (CFamilyParamDef)paramDef0;
                foreach (CCategoryBinding binding0 in paramDef.categoryBindings)
                {
                    binding = (CCategoryBinding)binding0;
                    if (binding.category == category && binding.isProject == isProject)
                        paramList.Add(paramDef);
                }
            }
            GC.KeepAlive(this);
            return paramList;
        }

        /// <summary>
        /// Validate parameter definitions.
        /// Definitions must not contain duplicae ids or names.
        /// Shared definitions must be also in shared parameter file.
        /// </summary>
        /// <param name="doc">Current document.</param>
        /// <param name="errorCode">Defintion error code.</param>
        /// <param name="message">Defintion error message.</param>
        /// <returns>true, definitions are ok.</returns>
        public static bool validateDefinitions(Document doc, ref ParamHandlingStatus errorCode, ref string message)
        {
            EParamHandlingException e = null;
            CParamDefs paramDefs = null;
            try
            {
                // Validation consists of obtaining the shared instance; any
                // EParamHandlingException raised while doing so is caught and reported through the
                // ref parameters.
                paramDefs = CParamDefs.instance(doc.Application);
            }
            catch (EParamHandlingException paramex)
            {
                // errorCode and message are written only on failure, so on success they keep
                // whatever values the caller passed in.
                e = paramex;
                errorCode = e.errorCode;
                message = e.Message;
                return false;
            }
            // Exceptions of other types are not caught and propagate to the caller.
            return true;
        }

        /// <summary>
        /// Read parameter definitions from XML.
        /// </summary>
        /// <param name="xml">XML parser.</param>
        /// <returns>true if definitions were read.</returns>
        protected bool readXML(CXmlParser xml)
        {
            XPathNavigator nav = null;
            CSharedParamDef sharedParamDef = null;
            CFamilyParamDef familyParamDef = null;
            CMagiParamEnum paramId = null;
            CMagiParamEnum sharedParamId = null;
            CSharedParamGroup group = null;

            // Each section starts from the navigator returned for the first match of its XPath; a
            // null navigator means the section is absent and is skipped, so a missing section is
            // not an error.
            nav = xml.navigatorToElement("//SharedParameter");
            if (nav != null)
            {
                do
                {
                    // MoveToNext visits every following sibling, so the LocalName check skips
                    // siblings with other names instead of handing them to the reader.
                    if (nav.LocalName.Equals("SharedParameter"))
                    {
                        sharedParamDef = readSharedParamDefinition(nav);
                        if (sharedParamDef != null)
                        {
                            // A null result from the reader skips the entry; Dictionary.Add throws
                            // ArgumentException on a repeated paramId, which enforces unique ids.
                            m_sharedParamDefinitions.Add(sharedParamDef.paramId, sharedParamDef);
                            // The same definition object goes into the GUID map, so lookups by id
                            // and by GUID return one shared instance, and a repeated GUID also
                            // throws here.
                            m_sharedParamGuids.Add(sharedParamDef.guid, sharedParamDef);
                        }
                    }
                } while (nav.MoveToNext());
            }

            nav = xml.navigatorToElement("//FamilyParameter");
            if (nav != null)
            {
                do
                {
                    if (nav.LocalName.Equals("FamilyParameter"))
                    {
                        familyParamDef = readFamilyParamDefinition(nav);
                        // A repeated family paramId throws ArgumentException from Dictionary.Add.
                        if (familyParamDef != null)
                            m_familyParamDefinitions.Add(familyParamDef.paramId, familyParamDef);
                    }
                } while (nav.MoveToNext());
            }

            nav = xml.navigatorToElement("//SharedParamGroup");
            if (nav != null)
            {
                do
                {
                    if (nav.LocalName.Equals("SharedParamGroup"))
                    {
                        // readGroup returns null only when the element has no children, and such
                        // groups are dropped.
                        group = readGroup(nav);
                        if (group != null)
                            m_groups.Add(group);
                    }
                } while (nav.MoveToNext());
            }

            nav = xml.navigatorToElement("//ParamId");
            if (nav != null)
            {
                do
                {
                    if (nav.LocalName.Equals("ParamId"))
                    {
                        // Plain lists are used for the ids, so repeated entries are kept rather
                        // than rejected.
                        paramId = readMagiParamId(nav);
                        if (paramId != null)
                            m_paramIds.Add(paramId);
                    }
                } while (nav.MoveToNext());
            }

            nav = xml.navigatorToElement("//SharedParamId");
            if (nav != null)
            {
                do
                {
                    if (nav.LocalName.Equals("SharedParamId"))
                    {
                        // Shared parameter ids use the same Name/ID reader as family ids,
                        // differing only in the target list.
                        sharedParamId = readMagiParamId(nav);
                        if (sharedParamId != null)
                            m_sharedParamIds.Add(sharedParamId);
                    }
                } while (nav.MoveToNext());
            }

            GC.KeepAlive(this);
            // Every path that returns gives true; failures surface as exceptions from the readers
            // or Dictionary.Add rather than as false.
            return true;
        }

        /// <summary>
        /// Write parameter definitions in XML form.
        /// </summary>
        /// <param name="filePath">XML file path.</param>
        /// <returns>true if XML file was saved.</returns>
        public bool writeXML(String filePath)
        {
            using (CXmlParser xmlParser = new CXmlParser())
            {
                // The new document gets a "Parameters" root; on failure the parser's error text is
                // shown in a message box and nothing is written.
                if (!xmlParser.createXmlFile("Parameters"))
                {
                    MessageBox.Show(xmlParser.errorDesc(), "XML error:");
                    GC.KeepAlive(this);
                    return false;
                }
                try
                {
                    // The writer appends under the navigator's position, so every section becomes
                    // a child of the root created above.
                    XmlWriter xmlWriter = xmlParser.navigator.AppendChild();
                    CFamilyParamDef paramDef = null;
                    CSharedParamDef sharedParamDef = null;
                    CSharedParamGroup group = null;
                    CMagiParamEnum id = null;
                    CMagiParamEnum sharedId = null;
                    // Sections are written only when non-empty; readXML tolerates the missing
                    // sections because their searches return null.
                    if (familyParamDefinitions.Count > 0)
                    {
                        xmlWriter.WriteStartElement("FamilyParameters");
                        foreach (CFamilyParamDef paramDef0 in familyParamDefinitions.Values)
                            writeFamilyParam(paramDef0, xmlWriter);
                        xmlWriter.WriteEndElement();
                    }
                    if (sharedParamDefinitions.Count > 0)
                    {
                        xmlWriter.WriteStartElement("SharedParameters");
                        foreach (CSharedParamDef paramDef0 in sharedParamDefinitions.Values)
                            writeSharedParam(paramDef0, xmlWriter);
                        xmlWriter.WriteEndElement();
                    }
                    if (groups.Count > 0)
                    {
                        // The wrapper is named Groups, but each child is a SharedParamGroup
                        // element, which is the name readXML searches for.
                        xmlWriter.WriteStartElement("Groups");
                        foreach (CSharedParamGroup group0 in groups)
                            writeGroup(group0, xmlWriter);
                        xmlWriter.WriteEndElement();
                    }
                    if (paramIds.Count > 0)
                    {
                        xmlWriter.WriteStartElement("ParamIds");
                        foreach (CMagiParamEnum id0 in paramIds)
                            writeMagiParamId(id0, xmlWriter, "ParamId");
                        xmlWriter.WriteEndElement();
                    }
                    if (sharedParamIds.Count > 0)
                    {
                        xmlWriter.WriteStartElement("SharedParamIds");
                        foreach (CMagiParamEnum id0 in sharedParamIds)
                            writeMagiParamId(id0, xmlWriter, "SharedParamId");
                        xmlWriter.WriteEndElement();
                    }
                    // Flushing and closing the writer completes the appended content before
                    // saveXmlFile writes the document to disk.
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
                catch (Exception e)
                {
                    // Any exception while building the content is shown in a message box and
                    // reported as false; the file is not saved.
                    MessageBox.Show(e.Message, "XML error:");
                    return false;
                }
                // Saving is attempted only after the whole tree is built, so a build failure never
                // leaves a partly written file from this method.
                if (!xmlParser.saveXmlFile(filePath))
                {
                    MessageBox.Show(xmlParser.errorDesc(), "XML error:");
                    GC.KeepAlive(this);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
         ///  Get a paramType (ForgeTypeId) as string, searchable by forgeTypeId
         /// </summary>
         /// <param name="type">spec type</param>
         /// <returns>parameter type string</returns>
        public String ParameterTypeToParameterTypeStringEN(ForgeTypeId type)
        {
            // Lookup succeeds only for ids equal to keys stored by collectParameterTypeStrings;
            // unknown spec types return null rather than throwing.
            if (m_paramTypeToStringMap.ContainsKey(type))
            {
                String str = m_paramTypeToStringMap[type];
                GC.KeepAlive(this);
                return str;
            }
            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// Read shared parameter definitions from an external file.
        /// </summary>
        /// <param name="filePath">Shared parameter file path.</param>
        /// <param name="definitions">Definitions.</param>
        /// <param name="isActive">True, if the file already active.</param>
        /// <returns></returns>
        public ParamHandlingStatus getSharedParameterDefinitions(string filePath, ref List<Autodesk.Revit.DB.ExternalDefinition> definitions, ref bool isActive)
        {
            ExternalDefinition definition = null;
            DefinitionFile file = null;
            string filePathOrig = null;

            // filePath is checked before definitions, so with both null the exception names
            // filePath.
            if (filePath == null)
                throw new ArgumentNullException("filePath");
            if (definitions == null)
                throw new ArgumentNullException("definitions");
            // The list is cleared before any file checks, so every non-success return leaves it
            // empty.
            definitions.Clear();

            // A missing file returns SharedParamFileNotFound before the application setting is
            // touched, and isActive keeps the caller's value.
            if (!File.Exists(filePath))
            {
                GC.KeepAlive(this);
                return ParamHandlingStatus.SharedParamFileNotFound;
            }

            filePathOrig = m_application.SharedParametersFilename;
            // Case-sensitive ordinal comparison against the configured path; a path that differs
            // only in letter case gives false.
            isActive = filePathOrig.Equals(filePath);

            // Opening by path requires pointing the application at the file for the duration of
            // the call.
            m_application.SharedParametersFilename = filePath;
            file = null;
            try
            {
                // Any exception while opening, of whatever type, is reported as
                // SharedParamFileInvalid rather than propagated.
                file = m_application.OpenSharedParameterFile();
            }
            catch (Exception)
            {
                GC.KeepAlive(this);
                return ParamHandlingStatus.SharedParamFileInvalid;
            }
            finally
            {
                // The original file name is restored in finally, so the user's configured shared
                // parameter file is unchanged even when opening throws.
                m_application.SharedParametersFilename = filePathOrig;
            }

            // A null file after a successful call is reported as not found, the same status as a
            // missing path.
            if (file == null)
            {
                GC.KeepAlive(this);
                return ParamHandlingStatus.SharedParamFileNotFound;
            }

            // Groups are read after the setting is restored, working on the DefinitionFile object
            // obtained while the path was switched.
            foreach (DefinitionGroup group in file.Groups)
            {
                foreach (Definition definition0 in group.Definitions)
                {
                    definition = definition0 as ExternalDefinition;
                    // As in activeSharedParameterDefinitions, only visible ExternalDefinition
                    // entries are returned.
                    if (definition != null && definition.Visible)
                        definitions.Add(definition);
                }
            }
            GC.KeepAlive(this);

            return ParamHandlingStatus.Success;
        }

        /// <summary>
        /// Each child element of nav becomes one CCategoryBinding; an element without children
        /// leaves categoryBindings unchanged.
        /// </summary>
        protected void readCategories(XPathNavigator nav, ref CParamDef definition)
        {
            XPathNavigator goTo;
            CCategoryBinding binding;

            goTo = nav.CreateNavigator();
            if (!goTo.MoveToFirstChild())
            {
                GC.KeepAlive(this);
                return;
            }

            do
            {
                binding = new CCategoryBinding();
                CParameterBinding paramBinding = binding;
                // readCategoryDefinition fills the binding through the base-type reference, and a
                // false result drops that child only, so one bad category does not stop the
                // others.
                if (readCategoryDefinition(goTo, ref paramBinding))
                    definition.categoryBindings.Add(binding);
            } while (goTo.MoveToNext());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Part-class children are parsed by the same attribute reader as categories; the binding's
        /// runtime type decides which attribute it accepts.
        /// </summary>
        protected void readPartClasses(XPathNavigator nav, ref CParamDef definition)
        {
            XPathNavigator goTo;
            CPartClassBinding binding;

            goTo = nav.CreateNavigator();
            if (!goTo.MoveToFirstChild())
            {
                GC.KeepAlive(this);
                return;
            }

            do
            {
                binding = new CPartClassBinding();
                CParameterBinding paramBinding = binding;
                // readCategoryDefinition returns false only for an unparsable or INVALID
                // BuiltInCategory, which a part-class binding never reads, so in practice every
                // child is added.
                if (readCategoryDefinition(goTo, ref paramBinding))
                    definition.partClassBindings.Add(binding);
            } while (goTo.MoveToNext());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reads the attributes of one binding element into binding; an element without attributes
        /// returns true with the binding left at its defaults.
        /// </summary>
        protected bool readCategoryDefinition(XPathNavigator nav, ref CParameterBinding binding)
        {
            XPathNavigator goTo;
            CPartClassBinding partClassBinding;
            CCategoryBinding catBinding;

            goTo = nav.CreateNavigator();
            // Attribute names match those written by writeCategories; IsProject and IsInstance use
            // XML boolean parsing, which accepts "true", "false", "1" and "0" but not "True", and
            // unknown attributes are ignored.
            if (goTo.MoveToFirstAttribute())
            {
                partClassBinding = null;
                catBinding = null;
                do
                {
                    if (goTo.LocalName.Equals("BuiltInCategory"))
                    {
                        // A BuiltInCategory attribute on a part-class binding is ignored, since
                        // the cast yields null.
                        catBinding = binding as CCategoryBinding;
                        if (catBinding != null)
                        {
                            BuiltInCategory category = BuiltInCategory.INVALID;
                            // Enum.TryParse is case-sensitive, so a misspelled name or the INVALID
                            // member rejects the whole binding.
                            if (!Enum.TryParse<BuiltInCategory>(goTo.Value, out category) || category == BuiltInCategory.INVALID)
                            {
                                GC.KeepAlive(this);
                                return false;
                            }
                            catBinding.category = category;
                        }
                    }
                    else if (goTo.LocalName.Equals("PartClassId"))
                    {
                        // A PartClassId attribute on a category binding is ignored; on a
                        // part-class binding, ValueAsInt throws FormatException for non-integer
                        // text.
                        partClassBinding = binding as CPartClassBinding;
                        if (partClassBinding != null)
                        {
                            partClassBinding.partClassId = goTo.ValueAsInt;
                        }
                    }
                    else if (goTo.LocalName.Equals("IsProject"))
                        binding.isProject = goTo.ValueAsBoolean;
                    else if (goTo.LocalName.Equals("IsInstance"))
                        binding.isInstance = goTo.ValueAsBoolean;
                    else if (goTo.LocalName.Equals("DefaultValue"))
                        binding.defaultValueStr = goTo.Value;
                    else if (goTo.LocalName.Equals("Formula"))
                        binding.formula = goTo.Value;
                } while (goTo.MoveToNextAttribute());
            }
            // Reaching here means the binding is accepted, even if none of the known attributes
            // were present.
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Child elements named Value become the definition's validity list; without children the
        /// existing list is left as it was.
        /// </summary>
        protected void readParameterValidity(XPathNavigator nav, ref CParamDef definition)
        {
            XPathNavigator goTo;

            goTo = nav.CreateNavigator();
            if (!goTo.MoveToFirstChild())
            {
                GC.KeepAlive(this);
                return;
            }

            // A new list replaces any earlier one, so validity values are not merged across
            // repeated reads.
            definition.paramValidity = new List<parameterValidity>();
            do
            {
                if (goTo.LocalName.Equals("Value"))
                {
                    // Enum.Parse accepts member names and numeric strings; writeParamValidity
                    // writes the numeric value, for example a member with value 3 as "3", which
                    // parses back to that member, while unknown text throws ArgumentException.
                    parameterValidity paramValidity = (parameterValidity)Enum.Parse(typeof(parameterValidity), goTo.Value);
                    definition.paramValidity.Add(paramValidity);
                }

            } while (goTo.MoveToNext());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reads the Name and ID children of a SharedParamGroup element; missing children leave the
        /// defaults of a new CSharedParamGroup.
        /// </summary>
        protected CSharedParamGroup readGroup(XPathNavigator nav)
        {
            XPathNavigator goTo;
            CSharedParamGroup charPaGroup;

            goTo = null;
            charPaGroup = new CSharedParamGroup();

            goTo = nav.CreateNavigator();
            // An element with no children yields null, which readXML treats as "skip this group".
            if (!goTo.MoveToFirstChild())
            {
                GC.KeepAlive(this);
                return null;
            }

            // Later duplicates of Name or ID overwrite earlier ones; ValueAsInt throws
            // FormatException on non-integer ID text.
            do
            {
                if (goTo.LocalName.Equals("Name"))
                    charPaGroup.name = goTo.Value;
                else if (goTo.LocalName.Equals("ID"))
                    charPaGroup.id = goTo.ValueAsInt;
            } while (goTo.MoveToNext());
            GC.KeepAlive(this);
            return charPaGroup;
        }

        /// <summary>
        /// Shared by the ParamId and SharedParamId sections; reads the same Name/ID pair that
        /// writeMagiParamId emits.
        /// </summary>
        protected CMagiParamEnum readMagiParamId(XPathNavigator nav)
        {
            XPathNavigator goTo;
            CMagiParamEnum pageEdit;

            goTo = null;
            pageEdit = new CMagiParamEnum();

            goTo = nav.CreateNavigator();
            if (!goTo.MoveToFirstChild())
            {
                GC.KeepAlive(this);
                return null;
            }

            // Children other than Name and ID are ignored, and a repeated child overwrites the
            // earlier value.
            do
            {
                if (goTo.LocalName.Equals("Name"))
                    pageEdit.name = goTo.Value;
                else if (goTo.LocalName.Equals("ID"))
                    pageEdit.id = goTo.ValueAsInt;
            } while (goTo.MoveToNext());

            GC.KeepAlive(this);
            return pageEdit;
        }

        /// <summary>
        /// Reads only the type attribute of the associated-parameter element; with param null,
        /// nothing is assigned.
        /// </summary>
        protected void readAssociatedParameter(XPathNavigator nav, ref CAssociatedParam param)
        {
            XPathNavigator goTo;

            goTo = nav.CreateNavigator();
            // Enum.Parse throws ArgumentException for a type name that is not a parameterType
            // member.
            if (goTo.MoveToFirstAttribute())
            {
                do
                {
                    if (goTo.LocalName.Equals("type") && param != null)
                        param.type = (parameterType)Enum.Parse(typeof(parameterType), goTo.Value);
                } while (goTo.MoveToNextAttribute());
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Element order inside FamilyParameter is common fields, then validity, then category and
        /// part-class bindings.
        /// </summary>
        protected void writeFamilyParam(CFamilyParamDef param, XmlWriter paramXml)
        {
            paramXml.WriteStartElement("FamilyParameter");
            writeParam(param, paramXml);
            writeParamValidity(param, paramXml);
            writeCategories(param, paramXml);
            paramXml.WriteEndElement();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Shared parameters add their file-related fields between validity and bindings;
        /// everything else matches writeFamilyParam.
        /// </summary>
        protected void writeSharedParam(CSharedParamDef param, XmlWriter paramXml)
        {
            paramXml.WriteStartElement("SharedParameter");
            writeParam(param, paramXml);
            writeParamValidity(param, paramXml);

            // The GUID is written in Guid.ToString's default hyphenated form.
            paramXml.WriteElementString("Guid", param.guid.ToString());
            paramXml.WriteElementString("Group", param.sharedParamGroup);
            // Booleans are lowercased because XML boolean parsing rejects "True" and "False"; the
            // same rule applies to the binding attributes.
            paramXml.WriteElementString("Visible", param.isVisible.ToString().ToLower());
            paramXml.WriteElementString("UserModifiable", param.isUserModifiable.ToString().ToLower());
            paramXml.WriteElementString("ToolTip", param.toolTip);

            writeCategories(param, paramXml);

            paramXml.WriteEndElement();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Writes the fields common to family and shared definitions; the parameter group becomes
        /// an identifier string first.
        /// </summary>
        protected void writeParam(CParamDef param, XmlWriter paramXml)
        {
            String group = null;
            group = null;
            // The two electrical group ids are matched before the general lookup, so they always
            // get these two fixed strings and never the result of FBuiltInParameterGroup.GetName.
            if(param.group == GroupTypeId.Electrical)
                group = "PG_AELECTRICAL";
            else if (param.group == GroupTypeId.ElectricalEngineering)
                group = "PG_ELECTRICAL";
            else
                group = FBuiltInParameterGroup.GetName(param.group);
            // Name, Description and Discipline are written as given; no escaping beyond what
            // XmlWriter does.
            paramXml.WriteElementString("Name", param.name);
            paramXml.WriteElementString("Description", param.description);
            paramXml.WriteElementString("Discipline", param.discipline);
            // The spec type is written through FParameterType.GetName, not through the type-string
            // map in this class.
            paramXml.WriteElementString("DataType", FParameterType.GetName(param.parameterType));
            paramXml.WriteElementString("BuiltInParameterGroup", group);
            paramXml.WriteElementString("ReleaseFirst", param.firstRelease);
            paramXml.WriteElementString("ReleaseUpdated", param.updatedRelease);
            // paramId is written with its default ToString form under MagiParameter.
            paramXml.WriteElementString("MagiParameter", param.paramId.ToString());
            // Nothing is written for this part when associateParm is null.
            writeAssociatedParameter(param.associateParm, paramXml);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Writes one element per binding with all values as attributes whose names match what
        /// readCategoryDefinition reads.
        /// </summary>
        protected void writeCategories(CParamDef param, XmlWriter paramXml)
        {
            CCategoryBinding catBind = null;
            CPartClassBinding partClassBind;

            partClassBind = null;
            if (param.categoryBindings.Count > 0)
            {
                paramXml.WriteStartElement("BuiltInCategories");
                foreach (CCategoryBinding catBind0 in param.categoryBindings)
                {
                    catBind = (CCategoryBinding)catBind0;
                    paramXml.WriteStartElement("BuiltInCategory");
                    // The category is written by enum name, which the case-sensitive TryParse in
                    // readCategoryDefinition accepts on reading.
                    paramXml.WriteAttributeString("BuiltInCategory", Enum.GetName(typeof(BuiltInCategory), catBind.category));
                    // Lowercase "true"/"false" keeps the attribute readable by ValueAsBoolean on
                    // the way back in.
                    paramXml.WriteAttributeString("IsProject", catBind.isProject.ToString().ToLower());
                    paramXml.WriteAttributeString("IsInstance", catBind.isInstance.ToString().ToLower());
                    paramXml.WriteAttributeString("DefaultValue", catBind.defaultValueStr);
                    paramXml.WriteAttributeString("Formula", catBind.formula);
                    paramXml.WriteEndElement();
                }
                paramXml.WriteEndElement();
            }
            // Part-class bindings go in their own wrapper element, written only when at least one
            // exists.
            if (param.partClassBindings.Count > 0)
            {
                paramXml.WriteStartElement("PartClassIds");
                foreach (CPartClassBinding partClassBind0 in param.partClassBindings)
                {
                    partClassBind = (CPartClassBinding)partClassBind0;
                    paramXml.WriteStartElement("PartClassId");
                    // The part class id is written as a plain integer string, read back with
                    // ValueAsInt.
                    paramXml.WriteAttributeString("PartClassId", partClassBind.partClassId.ToString());
                    paramXml.WriteAttributeString("IsProject", partClassBind.isProject.ToString().ToLower());
                    paramXml.WriteAttributeString("IsInstance", partClassBind.isInstance.ToString().ToLower());
                    paramXml.WriteAttributeString("DefaultValue", partClassBind.defaultValueStr);
                    paramXml.WriteAttributeString("Formula", partClassBind.formula);
                    paramXml.WriteEndElement();
                }
                paramXml.WriteEndElement();
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Expects paramValidity to be non-null; an empty list writes no ParameterValidity element
        /// at all.
        /// </summary>
        protected void writeParamValidity(CParamDef param, XmlWriter paramXml)
        {
            if (param.paramValidity.Count > 0)
            {
                paramXml.WriteStartElement("ParameterValidity");
                foreach (parameterValidity validity in param.paramValidity)
                {
                    // The numeric enum value is written, for example a member with value 2 as "2",
                    // and Enum.Parse in readParameterValidity turns it back into that member.
                    int id = (int)validity;
                    paramXml.WriteElementString("Value", id.ToString());
                }
                paramXml.WriteEndElement();
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Writes the Name/ID pair that readGroup reads back.
        /// </summary>
        protected void writeGroup(CSharedParamGroup group, XmlWriter paramXml)
        {
            paramXml.WriteStartElement("SharedParamGroup");
            paramXml.WriteElementString("Name", group.name);
            paramXml.WriteElementString("ID", Convert.ToString(group.id));
            paramXml.WriteEndElement();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// elemName chooses between ParamId and SharedParamId, matching the two XPath searches in
        /// readXML.
        /// </summary>
        protected void writeMagiParamId(CMagiParamEnum magiParmId, XmlWriter paramXml, String elemName)
        {
            paramXml.WriteStartElement(elemName);
            paramXml.WriteElementString("Name", magiParmId.name);
            paramXml.WriteElementString("ID", Convert.ToString(magiParmId.id));
            paramXml.WriteEndElement();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// A null param writes nothing, so the element is optional in the output.
        /// </summary>
        protected void writeAssociatedParameter(CAssociatedParam param, XmlWriter paramXml)
        {
            if (param != null)
            {
                paramXml.WriteStartElement("AssociatedElementParameter");
                // The type is written by enum name, the form Enum.Parse in readAssociatedParameter
                // accepts.
                paramXml.WriteAttributeString("type", ((parameterType)param.type).ToString());
                // The name goes in as element text, after the type attribute.
                paramXml.WriteString(param.name);
                paramXml.WriteEndElement();
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Read shared parameter definitions in the file.
        /// </summary>
        protected bool readExternalDefinitions()
        {
            // Must run after the shared definitions are loaded, because linking and the
            // missing-parameter check both iterate m_sharedParamDefinitions; with that map empty
            // every check passes trivially.
            Definition definition = null;
            ExternalDefinition extDef = null;
            Autodesk.Revit.DB.DefinitionFile file = null;
            string firstFileName = null;
            string sharedParamFile = null;
            CSharedParamDef paramDef = null;

            // The current setting is saved so the finally block below can put it back.
            firstFileName = m_application.SharedParametersFilename;

            // A null default path is reported as RegistryError before anything is opened.
            sharedParamFile = defaultSharedParamFilePath;
            if (sharedParamFile == null)
                throw new EParamHandlingException(ParamHandlingStatus.RegistryError, 
                    "Shared parameter file path not found from registry");

            if (!File.Exists(sharedParamFile))
                throw new EParamHandlingException(ParamHandlingStatus.SharedParamFileNotFound,
                    "Shared parameter file not found");

            // Points the application at the default file only long enough to open it.
            m_application.SharedParametersFilename = sharedParamFile;

            file = null;
            try
            {
                file = m_application.OpenSharedParameterFile();
            }
            catch (Exception)
            {
                throw new EParamHandlingException(ParamHandlingStatus.SharedParamFileInvalid,
                    "Shared parameter file is invalid");
            }
            finally
            {
                // Restoring in finally keeps the user's configured shared parameter file unchanged
                // on both success and failure.
                m_application.SharedParametersFilename = firstFileName;
            }

            if (file == null)
                throw new EParamHandlingException(ParamHandlingStatus.SharedParamFileNotFound, 
                    "Shared parameter file not found");

            bool success = false;
            // Unlike the public readers, hidden definitions are included here, so every definition
            // in the file counts toward linking and duplicate detection.
            foreach (DefinitionGroup definitionGroup in file.Groups)
            {
                foreach (Definition definition0 in definitionGroup.Definitions)
                {
                    definition = (Definition)definition0;
                    extDef = definition as ExternalDefinition;
                    if (extDef != null)
                    {
                        // Names must be unique across all groups in the file;
                        // m_externalDefinitions is not cleared first, so a repeated call on the
                        // same instance meets the stored names and throws here.
                        if (m_externalDefinitions.ContainsKey(extDef.Name))
                            throw new EParamHandlingException(ParamHandlingStatus.DuplicateSharedParam,
                                "Shared parameter file contains duplicate parameter name");
                        // Links by GUID, not by name, so a definition renamed in the file still
                        // attaches to its shared definition.
                        setExternalDefinition(extDef);
                        m_externalDefinitions.Add(extDef.Name, extDef);
                        success = true;
                    }
                }
            }

            // success becomes true on the first ExternalDefinition found, so a file with groups
            // but no definitions counts as empty.
            if (!success)
                throw new EParamHandlingException(ParamHandlingStatus.SharedParamFileEmpty,
                    "Shared parameter file is empty");

            string missingParams = "";
            // Collects the names of shared definitions that no GUID in the file matched.
            foreach (CSharedParamDef paramDef0 in m_sharedParamDefinitions.Values)
            {
                paramDef = (CSharedParamDef)paramDef0;
                if (paramDef.externalDefinition == null)
                {
                    if (missingParams.Length > 0)
                        missingParams += ", ";
                    missingParams += paramDef.name;
                }
            }

            // The message lists every missing name, joined with ", ", for example "A, B" when two
            // are absent.
            if (missingParams.Length > 0)
                throw new EParamHandlingException(ParamHandlingStatus.SharedParamNotInFile, missingParams);

            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Set external definition for shared param definition.
        /// </summary>
        /// <param name="extDef">External definition to set.</param>
        protected void setExternalDefinition(ExternalDefinition extDef)
        {
            // Scans the shared definitions for one whose GUID equals the external definition's;
            // readXML rejects repeated GUIDs, so at most one can match.
            CSharedParamDef paramDef = null;
            paramDef = null;
            foreach (CSharedParamDef paramDef0 in m_sharedParamDefinitions.Values)
            {
                paramDef = paramDef0;
                Guid guid = paramDef.guid;
                // Guid equality compares the 128-bit value, so text formatting differences in the
                // XML do not matter once parsed.
                if (extDef.GUID.Equals(guid))
                {
                    paramDef.externalDefinition = extDef;
                    GC.KeepAlive(this);
                    // Stops at the first match; with no match nothing changes, and
                    // readExternalDefinitions later reports those unlinked definitions.
                    break;
                }
            }
        }

        /// <summary>
        ///  Get user's local folders
        /// </summary>
        private static string getUserLocalFolders()
        {
            // Returns the current user's local application data folder as reported by the
            // environment.
            string specialPath = "";
            specialPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return specialPath;
        }

        /// <summary>
        ///  Collect all the paramType string values that don't have unsupported strings.
       ///  The list is probably complete if UnitTypeId translates into ForgeTypeId.
       ///  But is the list incomplete if the revit installation sonsists non Metric disciplines?
        /// </summary>
        /// <remarks> 
        /// https://help.autodesk.com/view/RVT/2024/ENU/?guid=Revit_API_Revit_API_Developers_Guide_Parameters_and_values_About_spec_type_identifiers_and_parameter_types_html
        /// </remarks>
        /// <returns>ok</returns>
        bool collectParameterTypeStrings()
        {
            // The API documentation list is not complete 
            // and that parameter types are added separately.

            // Mapping of a Magi(fixed parameter set) and a shared(parameter can be created) Revit parameter(data)type strings.
            m_paramTypeToStringMap.Add(FParameterType.GetId("YesNo"), "YESNO");

            // Each entry maps the spec type named on the left to a fixed uppercase string; the
            // strings do not always follow the names, so callers must look them up rather than
            // derive them.
            m_paramTypeToStringMap.Add(FParameterType.GetId("WireSize"), "WIRE_SIZE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("WeightPerUnitLength"), "WEIGHT_PER_UNIT_LENGTH");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Weight"), "WEIGHT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("WarpingConstant"), "WARPING_CONSTANT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Volume"), "VOLUME");
            m_paramTypeToStringMap.Add(FParameterType.GetId("UnitWeight"), "UNIT_WEIGHT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("URL"), "URL");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ThermalExpansion"), "THERMAL_EXPANSION_COEFFICIENT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Text"), "TEXT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("SurfaceArea"), "SURFACE_AREA");
            // https://damassets.autodesk.net/techpubs/revitapidocs/v2025/a8b55eaa-0b8d-a26b-c822-7fb814895e1d.htm#ID_3958b2c2-e0e8-9e76-234d-37c4486adb4f
            m_paramTypeToStringMap.Add(FParameterType.GetId("StructuralVelocity"), "VELOCITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("StructuralFrequency"), "STRUCTURAL_FREQUENCY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Stress"), "STRESS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Slope"), "SLOPE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("SectionProperty"), "SECTION_PROPERTY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("SectionModulus"), "SECTION_MODULUS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("SectionDimension"), "SECTION_DIMENSION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("SectionArea"), "SECTION_AREA");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Rotation"), "ROTATION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ReinforcementVolume"), "REINFORCEMENT_VOLUME");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ReinforcementSpacing"), "REINFORCEMENT_SPACING");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ReinforcementLength"), "REINFORCEMENT_LENGTH");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ReinforcementCover"), "REINFORCEMENT_COVER");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ReinforcementAreaPerUnitLength"), "REINFORCEMENT_AREA_PER_UNIT_LENGTH");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ReinforcementArea"), "REINFORCEMENT_AREA");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Pulsation"), "PULSATION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingVolume"), "PIPING_VOLUME");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingViscosity"), "PIPING_VISCOSITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingVelocity"), "PIPING_VELOCITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingTemperatureDifference"), "PIPING_TEMPERATURE_DIFFERENCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingTemperature"), "PIPING_TEMPERATURE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingSlope"), "PIPING_SLOPE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingRoughness"), "PIPING_ROUGHNESS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingPressure"), "PIPING_PRESSURE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingFriction"), "PIPING_FRICTION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingFlow"), "PIPING_FLOW");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipingDensity"), "PIPING_DENSITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipeSize"), "PIPE_SIZE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipeMassPerUnitLength"), "PIPE_MASS_PER_UNIT_LENGTH");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipeMass"), "PIPE_MASS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipeInsulationThickness"), "PIPE_INSUlATION_THICKNESS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("PipeDimension"), "PIPE_DIMENSION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Period"), "PERIOD");
            // NumberOfPoles maps to "NOOFPOLES" with no underscores, unlike most entries.
            m_paramTypeToStringMap.Add(FParameterType.GetId("NumberOfPoles"), "NOOFPOLES");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Number"), "NUMBER");
            m_paramTypeToStringMap.Add(FParameterType.GetId("MultilineText"), "MULTILINETEXT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("MomentOfInertia"), "MOMENT_OF_INERTIA");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Moment"), "MOMENT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("MassPerUnitLength"), "MASS_PER_UNIT_LENGTH");
            m_paramTypeToStringMap.Add(FParameterType.GetId("MassPerUnitArea"), "MASS_PER_UNIT_AREA");
            m_paramTypeToStringMap.Add(FParameterType.GetId("MassDensity"), "MASS_DENSITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Mass"), "MASS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("LoadClassification"), "LOADCLASSIFICATION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("LinearMoment"), "LINEAR_MOMENT");
            // LinearForcePerLength maps to a spring-coefficient string rather than one built from
            // its own name.
            m_paramTypeToStringMap.Add(FParameterType.GetId("LinearForcePerLength"), "LINEAR_SPRING_COEFFICIENT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("LinearForceLengthPerAngle"), "ROTATIONAL_LINEAR_SPRING_COEFFICIENT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("LinearForce"), "LINEAR_FORCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Length"), "LENGTH");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Integer"), "INTEGER");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACViscosity"), "HVAC_VISCOSITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACVelocity"), "HVAC_VELOCITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACThermalResistance"), "HVAC_THERMAL_RESISTANCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACThermalMass"), "HVAC_THERMAL_MASS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACThermalConductivity"), "HVAC_THERMAL_CONDUCTIVITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACTemperatureDifference"), "HVAC_TEMPERATURE_DIFFERENCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACTemperature"), "HVAC_TEMPERATURE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACSpecificHeatOfVaporization"), "HVAC_SPECIFIC_HEAT_OF_VAPORIZATION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACSpecificHeat"), "HVAC_SPECIFIC_HEAT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACSlope"), "HVAC_SLOPE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACRoughness"), "HVAC_ROUGHNESS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACPressure"), "HVAC_PRESSURE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACPowerDensity"), "HVAC_POWER_DENSITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACPower"), "HVAC_POWER");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACPermeability"), "HVAC_PERMEABILITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACHeatingLoadDividedByVolume"), "HVAC_HEATING_LOAD_DIVIDED_BY_VOLUME");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACHeatingLoadDividedByArea"), "HVAC_HEATING_LOAD_DIVIDED_BY_AREA");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACHeatingLoad"), "HVAC_HEATING_LOAD");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACHeatGain"), "HVAC_HEAT_GAIN");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACFriction"), "HVAC_FRICTION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACFactor"), "HVAC_FACTOR");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACEnergy"), "HVAC_ENERGY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACDuctSize"), "HVAC_DUCT_SIZE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACDuctLiningThickness"), "HVAC_DUCT_LINING_THICKNESS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACDuctInsulationThickness"), "HVAC_DUCT_INSULATION_THICKNESS");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACDensity"), "HVAC_DENSITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACCrossSection"), "HVAC_CROSS_SECTION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACCoolingLoadDividedByVolume"), "HVAC_COOLING_LOAD_DIVIDED_BY_VOLUME");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACCoolingLoadDividedByArea"), "HVAC_COOLING_LOAD_DIVIDED_BY_AREA");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACCoolingLoad"), "HVAC_COOLING_LOAD");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACCoefficientOfHeatTransfer"), "HVAC_COEFFICIENT_OF_HEAT_TRANSFER");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACAreaDividedByHeatingLoad"), "HVAC_AREA_DIVIDED_BY_HEATING_LOAD");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACAreaDividedByCoolingLoad"), "HVAC_AREA_DIVIDED_BY_COOLING_LOAD");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACAirflowDividedByVolume"), "HVAC_AIRFLOW_DIVIDED_BY_VOLUME");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACAirflowDividedByCoolingLoad"), "HVAC_AIRFLOW_DIVIDED_BY_COOLING_LOAD");
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACAirflowDensity"), "HVAC_AIRFLOW_DENSITY");
            // HVACAirflow maps to "HVAC_AIR_FLOW", with an underscore the name does not suggest.
            m_paramTypeToStringMap.Add(FParameterType.GetId("HVACAirflow"), "HVAC_AIR_FLOW");
            // The point, linear and area force-per-length types each map to their own
            // spring-coefficient string.
            m_paramTypeToStringMap.Add(FParameterType.GetId("ForcePerLength"), "POINT_SPRING_COEFFICIENT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ForceLengthPerAngle"), "ROTATIONAL_POINT_SPRING_COEFFICIENT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Force"), "FORCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Energy"), "ENERGY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalWattage"), "ELECTRICAL_WATTAGE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalTemperatureDifference"), "ELECTRICAL_TEMPERATURE_DIFFERENCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalTemperature"), "ELECTRICAL_TEMPERATURE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalResistivity"), "ELECTRICAL_RESISTIVITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalPowerDensity"), "ELECTRICAL_POWER_DENSITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalPower"), "ELECTRICAL_POWER");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalPotential"), "ELECTRICAL_POTENTIAL");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalLuminousIntensity"), "ELECTRICAL_LUMINOUS_INTENSITY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalLuminousFlux"), "ELECTRICAL_LUMINOUS_FLUX");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalLuminance"), "ELECTRICAL_LUMINANCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalIlluminance"), "ELECTRICAL_ILLUMINANCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalFrequency"), "ELECTRICAL_FREQUENCY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalEfficacy"), "ELECTRICAL_EFFICACY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalDemandFactor"), "ELECTRICAL_DEMAND_FACTOR");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalCurrent"), "ELECTRICAL_CURRENT");
            // Conduit and cable tray sizes map to strings without the ELECTRICAL prefix.
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalConduitSize"), "CONDUIT_SIZE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalCableTraySize"), "CABLETRAY_SIZE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ElectricalApparentPower"), "ELECTRICAL_APPARENT_POWER");
            // This string contains a slash, so it cannot be produced by simple case conversion of
            // the name.
            m_paramTypeToStringMap.Add(FParameterType.GetId("DisplacementDeflection"), "DISPLACEMENT/DEFLECTION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Currency"), "CURRENCY");
            m_paramTypeToStringMap.Add(FParameterType.GetId("CrackWidth"), "CRACK_WIDTH");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ColorTemperature"), "COLOR_TEMPERATURE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("BarDiameter"), "BAR_DIAMETER");
            m_paramTypeToStringMap.Add(FParameterType.GetId("AreaForcePerLength"), "AREA_SPRING_COEFFICIENT");
            m_paramTypeToStringMap.Add(FParameterType.GetId("AreaForce"), "AREA_FORCE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Area"), "AREA");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Angle"), "ANGLE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Acceleration"), "ACCELERATION");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Image"), "IMAGE");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Material"), "MATERIAL");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Speed"), "SPEED");
            m_paramTypeToStringMap.Add(FParameterType.GetId("TimeInterval"), "TIMEINTERVAL");
            m_paramTypeToStringMap.Add(FParameterType.GetId("Stationing"), "STATIONING");
            // New in Revit 2022
            m_paramTypeToStringMap.Add(FParameterType.GetId("HeatCapacityPerArea"), "HVAC_HEAT_CAPACITY_PER_AREA");
            m_paramTypeToStringMap.Add(FParameterType.GetId("ApparentPowerDensity"), "ELECTRICAL_APPARENT_POWER_DENSITY");
            

            // Always returns true; a failure could only surface as an exception from
            // Dictionary.Add or FParameterType.GetId.
            GC.KeepAlive(this);
            return true;
        }

        #region IDisposable Members

        /// <summary>
        ///  Destructs class instance. 
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Resources are released only on an explicit Dispose, where disposing is true.
            if (disposing)
                releaseResources();
        }
        /// <summary>
        /// Holds no logic, so disposing currently has no effect on the instance's collections.
        /// </summary>
        private void releaseResources()
        {
            // Do nothing
        }

        /// <summary>
        ///  Destructs class instance. 
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) runs the release path, and SuppressFinalize then tells the runtime no
            // finalization is needed for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion
    };
};
