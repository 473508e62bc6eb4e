/*
 * Describes how a parameter is attached to Revit elements and works with those parameters through
 * a document. CParameterBinding stores whether the parameter is per instance, whether it is a
 * project parameter, a formula, and a default value. The default is kept as one string and
 * converted on each read to int, double or ElementId. CCategoryBinding and CPartClassBinding add
 * the target, either a BuiltInCategory or an integer part class id, and can convert a numeric
 * default from a given unit to Revit internal units before storing it. CParameterManager keeps a
 * document and its application. It finds parameters through element lookups or
 * CParamDefs.instance(application) definitions, checks shared-parameter bindings, and sets
 * formulas or values in family documents through the FamilyManager.
 */
namespace Welvidor.RevitCommonUtils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Welvidor;
    using Welvidor.RevitAPI.Element;

    /// <summary>
    /// Base binding data with no resources to release. Each typed default accessor reads and writes
    /// the same text field, so an empty default reads back as 0, 0.0 or InvalidElementId.
    /// </summary>
    public class CParameterBinding : IDisposable
    {
        protected bool m_isInstance;

        protected bool m_isProject;

        /// <summary>
        /// Single backing store for every typed default accessor. Setting defaultValueInt,
        /// defaultValueDouble or defaultValueElementId overwrites it, so only the last value
        /// written survives.
        /// </summary>
        protected string m_defaultValue;

        protected string m_formula;

        // constructor
        public CParameterBinding()
        {
            this.m_isInstance = false;
            this.m_isProject = false;
            this.m_defaultValue = "";
            this.m_formula = "";
        }

        public bool isInstance
        {
            get { return this.m_isInstance; }
            set { this.m_isInstance = value; }
        }

        public bool isProject
        {
            get { return this.m_isProject; }
            set { this.m_isProject = value; }
        }

        public string defaultValueStr
        {
            get { return this.m_defaultValue; }
            set { this.m_defaultValue = value; }
        }

        public int defaultValueInt
        {
            get 
            {
                int result = 0;

                // Null or empty text returns 0 without parsing.
                if (string.IsNullOrEmpty(this.m_defaultValue))
                {
                    result = default(int);
                }
                else
                {
                    try
                    {
                        // Convert.ToInt32("12") gives 12. "1.5" or "abc" throws FormatException,
                        // and "3000000000" throws OverflowException.
                        result = Convert.ToInt32(this.m_defaultValue);
                    }
                    catch (FormatException)
                    {
                        // Unparseable text returns -1, so a caller cannot tell it from a stored
                        // "-1".
                        result = -1;
                    }
                    catch (OverflowException)
                    {
                        result = -1;
                    }
                }

                // Keeps the instance reachable until the read has finished.
                GC.KeepAlive(this);
                return result;
            }
            set 
            {
                int defVal = value;
                // The int is stored as its ToString text. A later defaultValueDouble or
                // defaultValueElementId read parses this same text.
                this.m_defaultValue = defVal.ToString();
                GC.KeepAlive(this);
            }
        }

        public double defaultValueDouble
        {
            get 
            {
                double result = 0;
                if (string.IsNullOrEmpty(this.m_defaultValue))
                {
                    result = default(double);
                }
                else
                {
                    // Non-empty text is parsed by StaticUtils.StringToDouble. The setter and the
                    // unit-converting constructors write the text with StaticUtils.DoubleToString.
                    result = StaticUtils.StringToDouble(this.m_defaultValue);
                }

                GC.KeepAlive(this);
                return result;
            }
            set 
            { 
                this.m_defaultValue = StaticUtils.DoubleToString(value);
                GC.KeepAlive(this);
            }
        }

        public ElementId defaultValueElementId
        {
            get
            {
                ElementId result = null;
                
                if (string.IsNullOrEmpty(this.m_defaultValue))
                {
                    // Empty text yields InvalidElementId rather than null.
                    result = ElementId.InvalidElementId;
                }
                else
                {
                    result = null;
                    try
                    {
                        // The text is parsed as a 64-bit value, so "42" gives ElemId.Create(42),
                        // and ids beyond the int range are still accepted.
                        result = ElemId.Create(Convert.ToInt64(this.m_defaultValue));
                    }
                    catch (FormatException)
                    {
                        // Non-numeric text such as "abc" is treated like an empty default.
                        result = ElementId.InvalidElementId;
                    }
                    catch (OverflowException)
                    {
                        result = ElementId.InvalidElementId;
                    }
                }
                GC.KeepAlive(this);
                return result;
            }
            set 
            { 
                // Stores ElementId.ToString(), which the getter parses back. A null value throws
                // here.
                this.m_defaultValue = value.ToString();
                GC.KeepAlive(this);
            }
        }

        public string formula
        {
            get { return this.m_formula; }
            set { this.m_formula = value; }
        }

        // Dispose
        protected virtual void Dispose(bool disposing)
        {
            // Nothing is held yet, so both the disposing and finalizing paths do nothing.
            if (disposing)
            {
                // free other managed objects that implement 
                // IDisposable only
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    public partial class CCategoryBinding: CParameterBinding
    {
        /// <summary>
        /// Target category of this binding. The parameterless constructor sets it to
        /// BuiltInCategory.INVALID.
        /// </summary>
        private BuiltInCategory m_category;

        /// <summary>
        /// The numeric default is given in the supplied unit and stored in internal units. For
        /// example, 1000 with millimeters becomes about 3.28084, because internal length is feet.
        /// </summary>
        public CCategoryBinding(BuiltInCategory category, bool isInstance, bool isProject, double defaultValue,
                                ForgeTypeId unit, string formula)
        {
            // If unit conversion throws, the finally block runs Dispose(true) and the exception
            // still propagates to the caller.
            bool initSucceeded = false;
            try
            {
                this.m_category = category;
                this.m_isInstance = isInstance;
                this.m_isProject = isProject;
                this.m_formula = formula;

                double defValueInternal = UnitUtils.ConvertToInternalUnits(defaultValue, unit);
                this.m_defaultValue = StaticUtils.DoubleToString(defValueInternal);
                GC.KeepAlive(this);
                initSucceeded = true;
            }
            finally
            {
                if (!initSucceeded)
                {
                    this.Dispose(true);
                }
            } 
        }

        /// <summary>
        /// The string default is stored as given, with no unit conversion. It must already be in a
        /// form the typed getters can parse.
        /// </summary>
        public CCategoryBinding(BuiltInCategory category, bool isInstance, bool isProject, string defaultValue, 
                                string formula)
        {
            bool initSucceeded = false;
            try
            {
                this.m_category = category;
                this.m_isInstance = isInstance;
                this.m_isProject = isProject;
                this.m_defaultValue = defaultValue;
                this.m_formula = formula;
                initSucceeded = true;
            }
            finally
            {
                if (!initSucceeded)
                {
                    this.Dispose(true);
                }
            }
        }

        // constructor
        public CCategoryBinding()
        {
            bool initSucceeded = false;
            try
            {
                // INVALID marks that no category has been chosen yet.
                this.m_category = BuiltInCategory.INVALID;
                initSucceeded = true;
            }
            finally
            {
                if (!initSucceeded)
                {
                    this.Dispose(true);
                }
            }
        }

        public BuiltInCategory category
        {
            get { return this.m_category; }
            set { this.m_category = value; }
        }

        /// <summary>
        /// base.Dispose runs in a finally block, so base cleanup happens even if this class's
        /// cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // free other managed objects that implement 
                    // IDisposable only
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        } 
    }

    /// <summary>
    /// Same binding data as CCategoryBinding, but keyed by an integer part class id instead of a
    /// category.
    /// </summary>
    public class CPartClassBinding: CParameterBinding
    {
        private int m_partClassId;

        public CPartClassBinding(int partClassId, bool isInstance, bool isProject, double defaultValue,
                                 ForgeTypeId unit, string formula)
        {
            bool initSucceeded = false;
            try
            {
                this.m_partClassId = partClassId;
                this.m_isInstance = isInstance;
                this.m_isProject = isProject;
                this.m_formula = formula;

                // Converts the default from the given unit to internal units, as in the category
                // binding constructor.
                double defValueInternal = UnitUtils.ConvertToInternalUnits(defaultValue, unit);
                this.m_defaultValue = StaticUtils.DoubleToString(defValueInternal);
                GC.KeepAlive(this);
                initSucceeded = true;
            }
            finally
            {
                if (!initSucceeded)
                {
                    this.Dispose(true);
                }
            } 
        }

        public CPartClassBinding(int partClassId, bool isInstance, bool isProject, string defaultValue, 
                                string formula)
        {
            bool initSucceeded = false;
            try
            {
                this.m_partClassId = partClassId;
                this.m_isInstance = isInstance;
                this.m_isProject = isProject;
                this.m_defaultValue = defaultValue;
                this.m_formula = formula;
                initSucceeded = true;
            }
            finally
            {
                if (!initSucceeded)
                {
                    this.Dispose(true);
                }
            }
        }

        // constructor
        public CPartClassBinding()
        {
            bool initSucceeded = false;
            try
            {
                // 0 is the part class id when none has been given.
                this.m_partClassId = 0;
                initSucceeded = true;
            }
            finally
            {
                if (!initSucceeded)
                {
                    this.Dispose(true);
                }
            }
        }

        public int partClassId
        {
            get { return this.m_partClassId; }
            set { this.m_partClassId = value; }
        }

        /// <summary>
        /// Forwards to the base Dispose in a finally block, so the base always sees the same
        /// disposing flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // free other managed objects that implement 
                    // IDisposable only
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        } 
    }

    /// <summary>
    /// The CParameterManager class provides methods to create, initialize and delete parameters and other methods
    /// </summary>
    public partial class CParameterManager: IDisposable
    {
        /// <summary>
        /// Document the manager reads and edits. The manager never replaces it after construction.
        /// </summary>
        private Autodesk.Revit.DB.Document m_document;
        /// <summary>
        /// Cached from the document. It is the key for CParamDefs.instance in every definition
        /// lookup.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application m_application;  

        #region "Constructors and destructors"
        // constructor
        public CParameterManager(Autodesk.Revit.DB.Document document)
        {
            // The document must not be null; reading document.Application on null would throw.
            this.m_document = document;
            m_application = document.Application;
            GC.KeepAlive(this);
        }
        #endregion

        #region "routines"
        /// <summary>
        /// Needs both a direct GUID lookup hit and a shared parameter with that GUID in
        /// element.Parameters. The match is returned as a CSharedParameter behind the CParameter
        /// return type, and otherwise the result is null.
        /// </summary>
        public CParameter parameter(Guid paramGuid, Autodesk.Revit.DB.Element element)
        {
            Autodesk.Revit.DB.Parameter param = null;

            param = null;
            param = element.get_Parameter(paramGuid);

            if (param != null)
            {
                foreach (Parameter paramElem in element.Parameters)
                {
                    // IsShared is tested first, so GUID is only read on shared parameters.
                    if (paramElem != null && paramElem.IsShared && paramElem.GUID == paramGuid)
                    {
                        GC.KeepAlive(this);
                        return new CSharedParameter(paramElem);
                    }
                }
            }

            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// Name lookup wraps any match in a plain CParameter, even if the parameter is shared, and
        /// returns null when nothing matches.
        /// </summary>
        public CParameter parameter(string paramName, Autodesk.Revit.DB.Element element)
        {
            Autodesk.Revit.DB.Parameter param = null;

            param = element.LookupParameter(paramName);

            if (param != null)
            {
                GC.KeepAlive(this);
                return new CParameter(param);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the wrapper directly from the definition. It is returned only when paramExists
        /// reports the parameter is present on the element.
        /// </summary>
        public CParameter parameter(CParamDef def, Autodesk.Revit.DB.Element element)
        {
            bool checkIfExists = true;
            CParameter param = null;

            param = new CParameter(def, element);

            if (param != null && param.paramExists == checkIfExists)
            {
                GC.KeepAlive(this);
                return param;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Built-in lookup returns null when the element does not carry that parameter.
        /// </summary>
        public CParameter parameter(BuiltInParameter paramId, Autodesk.Revit.DB.Element element)
        {
            Autodesk.Revit.DB.Parameter param = null;
            param = element.get_Parameter(paramId);

            if (param != null)
            {
                GC.KeepAlive(this);
                return new CParameter(param);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the lookups above, a missing definition is an error: it is traced against the
        /// element and an InvalidOperationException is thrown. A found definition is wrapped
        /// without the existence check used by the CParamDef overload.
        /// </summary>
        public CSharedParameter parameter(CSharedParamId paramId, Autodesk.Revit.DB.Element element)
        {
            CSharedParamDef def = null;
            def = CParamDefs.instance(this.m_application).definition(paramId);

            if (def == null)
            {
                StaticUtils.traceError(element, "CParameterManager::parameter: Parameter definition not found CSharedParamId." +
                                            Enum.GetName(typeof(CSharedParamId), paramId));
                throw new System.InvalidOperationException("Shared parameter definition not found");
            }

            GC.KeepAlive(this);
            CSharedParameter param = new CSharedParameter(def, element);
            return param;
        }

        /// <summary>
        /// Same flow as the shared-id overload, but for CParamId definitions wrapped in a plain
        /// CParameter.
        /// </summary>
        public CParameter parameter(CParamId paramId, Autodesk.Revit.DB.Element element)
        {
            CParamDef def = null;
            def = CParamDefs.instance(this.m_application).definition(paramId);

            if (def == null)
            {
                StaticUtils.traceError(element, "CParameterManager::parameter: Parameter definition not found CParamId." +
                                            Enum.GetName(typeof(CParamId), paramId));
                throw new System.InvalidOperationException("Parameter definition not found");
            }

            GC.KeepAlive(this);
            CParameter param = new CParameter(def, element);
            return param;
        }

        /// <summary>
        /// Calls setSharedFamilyParameter once per definition, in list order. Individual results
        /// are not collected, so true only means the loop completed. A null list throws.
        /// </summary>
        public bool setSharedFamilyParameters(List<CSharedParamDef> paramDefinitions)
        {
            foreach(CSharedParamDef def in paramDefinitions)
            {
                this.setSharedFamilyParameter(def);
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the definition has a formula and the family parameter exists
        /// without one. An existing formula is never overwritten.
        /// </summary>
        public bool setFamilyParameterFormula(CParamDef def)
        {
            bool emptyFormula = true;
            FamilyParameter familyParam = null;
            CCategoryBinding catBinding = null;

            familyParam = null;

            // Formulas exist only in the family editor, so project documents are rejected with an
            // exception.
            if (this.m_document.IsFamilyDocument == false)
            {
                throw new InvalidOperationException("Allowed only for family documents");
            }

            // The formula comes from the binding that the definition returns for
            // BuiltInCategory.INVALID.
            catBinding = def.categoryBinding(BuiltInCategory.INVALID);

            // When that formula is null or empty, there is nothing to apply and false is returned.
            if (string.IsNullOrEmpty(catBinding.formula) == emptyFormula)
            {
                GC.KeepAlive(this);
                return false;
            }

            familyParam = null;

            // Only an exact CFamilyParamDef is looked up by name. Any other definition type,
            // subclasses included, is looked up by casting paramId to BuiltInParameter.
            if (def.GetType() == typeof(CFamilyParamDef))
            {
                familyParam = this.m_document.FamilyManager.get_Parameter(def.name);
            }
            else
            {
                familyParam = this.m_document.FamilyManager.get_Parameter((BuiltInParameter)def.paramId);
            }

            if (familyParam == null || string.IsNullOrEmpty(familyParam.Formula) == false)
            {
                GC.KeepAlive(this);
                return false;
            }

            // The formula text is obtained through getFormula with the document. As with any
            // document edit, the caller must have a transaction open.
            this.m_document.FamilyManager.SetFormula(familyParam, catBinding.getFormula(this.m_document));
            GC.KeepAlive(this);
            return true;
        }

        // Adds all shared defined parameters to all built in categories
        public bool addAllSharedParameters()
        {
            // Stays true only while every definition binds successfully.
            bool allOk = true;
            List<CSharedParamDef> sharedParamDefsList = null;
            CSharedParamDef sharedDef = null;
            CParamDefs paramDefs = null;

            sharedParamDefsList = null;
            sharedDef = null;

            paramDefs = CParamDefs.instance(this.m_application);

            allOk = true;

            // The definitions are copied out of the dictionary and sorted by name, so categories
            // are bound in a fixed, name-based order.
            sharedParamDefsList = new List<CSharedParamDef>(paramDefs.sharedParamDefinitions.Values);
            sharedParamDefsList.Sort(CSharedParamDef.sortByName);
            foreach(CSharedParamDef def in sharedParamDefsList)
            {
                // The non-short-circuit & makes every definition attempt binding even after a
                // failure. For example, results true, false, true give a final false, with all
                // three attempted.
                allOk = allOk & def.bindToAllCategories(this.m_document);
            }

            GC.KeepAlive(this);
            return allOk;
        }

        /// <summary>
        /// Static shortcut that builds a temporary manager for one check. A null document raises
        /// ArgumentException here rather than failing inside the constructor.
        /// </summary>
        public static bool isBoundTo(Autodesk.Revit.DB.Document doc, CSharedParamId paramId, BuiltInCategory cat)
        {
            if (doc == null)
            {
                throw new ArgumentException("doc is null");
            }

            // The using block disposes the temporary manager once the check returns.
            using (CParameterManager manager = 
                new CParameterManager(doc))
            {
                return manager.isBoundTo(paramId, cat);
            }
        }

        /// <summary>
        /// An unknown parameter id and a null category both throw. A parameter with no binding, or
        /// bound to other categories, returns false.
        /// </summary>
        public bool isBoundTo(CSharedParamId paramId, Autodesk.Revit.DB.Category cat)
        {
            CSharedParamDef def = null;
            ElementBinding binding = null;

            binding = null;

            def = CParamDefs.instance(this.m_application).definition(paramId);

            if (def == null)
            {
                throw new ArgumentException("paramDef not found");
            }

            if (cat == null)
            {
                throw new ArgumentException("cat is null");
            }

            // Looks up the binding by the definition's external definition. The as cast yields
            // null when the parameter is not bound in this document.
            binding = this.m_document.ParameterBindings[def.externalDefinition] as ElementBinding;
            if (binding == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            // Only the binding's own category set is checked.
            if (binding.Categories.Contains(cat) == false)
            {
                GC.KeepAlive(this);
                return false;
            }

            return true;
        }

        public bool isBoundTo(CSharedParamId paramId, BuiltInCategory cat)
        {
            Autodesk.Revit.DB.Category revitCat = null;

            // A category the document does not contain comes back null and is reported as an
            // ArgumentException.
            revitCat = Autodesk.Revit.DB.Category.GetCategory(this.m_document, cat);

            if (revitCat == null)
            {
                throw new ArgumentException("category not found");
            }

            GC.KeepAlive(this);
            return this.isBoundTo(paramId, revitCat);
        }

        // Parameter setting to family document
        internal static bool setFamilyTypeParameter(Document familyDocument, FamilyParameter familyParam, string parameterValue)
        {
            // Writes only when the parameter exists and stores strings; otherwise it returns false
            // without touching the document. FamilyManager.Set applies to the current family type.
            if (familyParam == null || familyParam.StorageType != StorageType.String)
            {
                return false;
            }

            familyDocument.FamilyManager.Set(familyParam, parameterValue);

            return true;
        }

        // Parameter setting to family document
        internal static bool setFamilyTypeParameter(Document familyDocument, FamilyParameter familyParam, double parameterValue)
        {
            // Same guard as the string overload, but for Double storage. The value is passed
            // through unchanged, so it must already be in internal units.
            if (familyParam == null || familyParam.StorageType != StorageType.Double)
            {
                return false;
            }

            familyDocument.FamilyManager.Set(familyParam, parameterValue);

            return true;
        }

        // Parameter setting to family document
        internal static bool setFamilyTypeParameter(Document familyDocument, FamilyParameter familyParam, int parameterValue)
        {
            // Same guard for Integer storage. Parameters with other storage kinds are left
            // unchanged and false is returned.
            if (familyParam == null || familyParam.StorageType != StorageType.Integer)
            {
                return false;
            }

            familyDocument.FamilyManager.Set(familyParam, parameterValue);

            return true;
        }

        /// <summary>
        /// Thin wrapper over FamilyManager.get_Parameter by name. It does not check that the
        /// document is a family document.
        /// </summary>
        internal static FamilyParameter familyDocumentParameter(Document familyDocument, string parameterName)
        {
            FamilyParameter paramFound = familyDocument.FamilyManager.get_Parameter(parameterName);
            return paramFound;
        }

        /// <summary>
        /// Thin wrapper over FamilyManager.get_Parameter by built-in parameter id, with the same
        /// lack of a document-kind check.
        /// </summary>
        internal static FamilyParameter familyDocumentParameter(Document familyDocument, BuiltInParameter builtInParameter)
        {
            FamilyParameter paramFound = familyDocument.FamilyManager.get_Parameter(builtInParameter);
            return paramFound;
        }

        /// <summary>
        /// Thin wrapper over FamilyManager.get_Parameter by GUID, for shared parameters in the
        /// family.
        /// </summary>
        internal static FamilyParameter familyDocumentParameter(Document familyDocument, Guid parameterGuid)
        {
            FamilyParameter paramFound = familyDocument.FamilyManager.get_Parameter(parameterGuid);
            return paramFound;
        }
        #endregion

        #region IDisposable Members
        // Dispose
        protected virtual void Dispose(bool disposing)
        {
            // The document and application references are left untouched, so disposing the manager
            // has no effect on the caller's document.
            if (disposing)
            {
                // free other managed objects that implement 
                // IDisposable only

            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        #endregion
    }
}
