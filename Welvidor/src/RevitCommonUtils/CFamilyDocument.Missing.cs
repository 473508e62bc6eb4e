using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyDocument
    {
        /// <summary>
        /// The family document doc with the parameter definitions of its template definition (the family,
        /// built-in and shared parameters the reader read).
        /// </summary>
        public CFamilyDocument(Autodesk.Revit.ApplicationServices.Application app, Document doc, ITemplateResourceReader templateReader)
        {
            m_app = app;
            m_doc = doc;
            m_manager = doc.FamilyManager;
            m_errorInfo = new System.Text.StringBuilder();
            m_familyParams = templateReader.FamilyParams;
            m_builtInParams = templateReader.BuiltInParameters;
            m_familySharedParams = templateReader.FamilySharedParameters;
        }

        /// <summary>
        /// Adds to the family document m_doc, in the caller's open transaction, the parameters of its
        /// category and part class: the built-in parameter values (m_builtInParams: a family parameter or a
        /// parameter of the owner family named by the BuiltInParameter, set to the binding's default value),
        /// the family parameters (addFamilyParameters) and the shared family parameters (m_familySharedParams,
        /// CParameterManager.addSharedFamilyParameters); isNonMCOnly leaves out the family parameters, which
        /// only the MagiCAD families have. Errors are counted in m_errCount and m_errorInfo. False on failure.
        /// </summary>
        public bool addParameters(BuiltInCategory builtInCate, int PartClassId, bool isNonMCOnly)
        {
            isNonMC = isNonMCOnly;
            foreach (CParamDef def in m_builtInParams.Values)
            {
                BuiltInParameter builtIn;
                CCategoryBinding binding = def.categoryBinding(builtInCate);
                if (!Enum.TryParse(def.name, out builtIn) || binding == null)
                {
                    addError("unknown built-in parameter " + def.name);
                    continue;
                }
                FamilyParameter familyParam = m_manager.get_Parameter(builtIn);
                if (familyParam != null)
                {
                    CParameterManager.setFamilyTypeParameter(m_doc, familyParam, binding.defaultValueStr);
                    continue;
                }
                Parameter param = m_doc.OwnerFamily.get_Parameter(builtIn);
                if (param == null || param.IsReadOnly)
                {
                    addError("the family has no built-in parameter " + def.name);
                }
                else if (param.StorageType == StorageType.Integer)
                {
                    param.Set(binding.defaultValueInt);
                }
                else
                {
                    param.Set(binding.defaultValueStr);
                }
            }
            if (!isNonMCOnly)
            {
                addFamilyParameters(builtInCate, PartClassId, isNonMCOnly);
            }
            using (CParameterManager parameterManager = new CParameterManager(m_doc))
            {
                List<CSharedParamId> ids = m_familySharedParams.Values.Select(def => (CSharedParamId)def.paramId).ToList();
                if (!parameterManager.addSharedFamilyParameters(ids, builtInCate, PartClassId))
                {
                    addError("shared parameters of " + builtInCate + " / part class " + PartClassId + " not all added");
                }
            }
            return m_errCount == 0;
        }

        /// <summary>
        /// Adds the family parameters (m_familyParams) bound to the category and part class, with their
        /// default values and formulas (CParameterManager.addFamilyParameter).
        /// </summary>
        private bool addFamilyParameters(BuiltInCategory builtInCate, int partClassId, bool isNonMCOnly)
        {
            using (CParameterManager parameterManager = new CParameterManager(m_doc))
            {
                foreach (CFamilyParamDef def in m_familyParams.Values)
                {
                    if (parameterManager.addFamilyParameter(def, null) == null)
                    {
                        addError("family parameter " + def.name + " not added");
                    }
                }
            }
            return m_errCount == 0;
        }

        private void addError(string message)
        {
            m_errCount++;
            m_errorInfo.AppendLine(message);
        }
    }

    public partial class CFamilyDocumentManger
    {
        /// <summary>
        /// Adds the parameters of the template definition of the part type, host type, geometry type and
        /// category (CTemplateResourceReaderXML) to the family document, in the caller's open
        /// transaction, collecting the errors in errors. The family document, null on failure.
        /// </summary>
        public static Autodesk.Revit.DB.Document addParamsToRfa(Autodesk.Revit.DB.Document familyDoc, BuiltInCategory builtInCate, int partTypeId, int hostType, int geomType, ref string errors, bool isNonMCOnly)
        {
            CTemplateResourceReaderXML templateReader = new CTemplateResourceReaderXML(familyDoc.Application, partTypeId, hostType, geomType, builtInCate);
            if (!templateReader.loadParametersToProperties())
            {
                errors += "No family template for part class " + partTypeId + Environment.NewLine;
                return null;
            }
            CFamilyDocument familyDocument = new CFamilyDocument(familyDoc.Application, familyDoc, templateReader);
            if (!familyDocument.addParameters(builtInCate, partTypeId, isNonMCOnly))
            {
                errors += familyDocument.errInfo;
                return null;
            }
            return familyDoc;
        }
    }
}
