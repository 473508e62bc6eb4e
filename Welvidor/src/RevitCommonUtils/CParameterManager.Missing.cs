namespace Welvidor.RevitCommonUtils
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Welvidor.RevitAPI.Unit.ForgeSupport;

    public partial class CParameterManager
    {
        private FamilyManager familyManager()
        {
            if (this.m_document.IsFamilyDocument == false)
            {
                throw new InvalidOperationException("Allowed only for family documents");
            }
            return this.m_document.FamilyManager;
        }

        /// <summary>
        /// Adds the shared parameter to the family document, as an instance or a type parameter as its
        /// binding for the category (or else the part class) says, with the binding's default value.
        /// Returns the family parameter, the existing one when the family has it already; null, traced,
        /// when the definition has no such binding.
        /// </summary>
        public FamilyParameter addSharedFamilyParameter(CSharedParamId paramId, BuiltInCategory category, int partClassId)
        {
            CSharedParamDef def = CParamDefs.instance(this.m_application).definition(paramId);
            CParameterBinding binding = def.parameterBinding(category, partClassId);
            if (binding == null)
            {
                StaticUtils.traceError(this.m_application, "CParameterManager::addSharedFamilyParameter: no binding for " +
                                            Enum.GetName(typeof(BuiltInCategory), category) + " in CSharedParamId." + Enum.GetName(typeof(CSharedParamId), paramId));
                return null;
            }
            return addSharedFamilyParameter(def, binding);
        }

        /// <summary>
        /// Adds the shared parameters; true when all were added.
        /// </summary>
        public bool addSharedFamilyParameters(List<CSharedParamId> paramIds, BuiltInCategory category, int partClassId)
        {
            bool allOk = true;
            foreach (CSharedParamId paramId in paramIds)
            {
                allOk = allOk & (addSharedFamilyParameter(paramId, category, partClassId) != null);
            }
            return allOk;
        }

        /// <summary>
        /// Adds the shared parameters. Magi parameters (isMcParameter) are added as their first binding
        /// says, with its default value; other definitions as type parameters. True when all were added.
        /// </summary>
        public bool addSharedFamilyParameters(List<CSharedParamDef> paramDefinitions, bool isMcParameter)
        {
            bool allOk = true;
            foreach (CSharedParamDef def in paramDefinitions)
            {
                CParameterBinding binding = isMcParameter ? def.parameterBinding(BuiltInCategory.INVALID, 0) : null;
                allOk = allOk & (addSharedFamilyParameter(def, binding) != null);
            }
            return allOk;
        }

        private FamilyParameter addSharedFamilyParameter(CSharedParamDef def, CParameterBinding binding)
        {
            FamilyManager manager = familyManager();
            FamilyParameter familyParam = manager.get_Parameter(def.guid);
            if (familyParam == null)
            {
                familyParam = manager.AddParameter(def.externalDefinition, def.group, binding != null && binding.isInstance);
                if (binding != null)
                {
                    setDefaultValue(familyParam, binding);
                }
            }
            return familyParam;
        }

        /// <summary>
        /// Sets the default value of the definition's first binding to its family parameter. False when
        /// the family has no such parameter or the binding no default value.
        /// </summary>
        public bool setSharedFamilyParameter(CSharedParamDef def)
        {
            FamilyParameter familyParam = familyManager().get_Parameter(def.guid);
            CParameterBinding binding = def.parameterBinding(BuiltInCategory.INVALID, 0);
            return familyParam != null && binding != null && setDefaultValue(familyParam, binding);
        }

        /// <summary>
        /// Adds the family parameter to the family document, as its first binding says, with the
        /// binding's formula or default value. When the definition names an associated family
        /// parameter, that parameter of the nested family type follows the new one. Returns the family
        /// parameter, the existing one when the family has it already.
        /// </summary>
        public FamilyParameter addFamilyParameter(CFamilyParamDef def, FamilySymbol familySymbol)
        {
            FamilyManager manager = familyManager();
            CParameterBinding binding = def.parameterBinding(BuiltInCategory.INVALID, 0);
            CCategoryBinding catBinding = def.categoryBinding(BuiltInCategory.INVALID);
            FamilyParameter familyParam = manager.get_Parameter(def.name);
            if (familyParam == null)
            {
                familyParam = ForgeCalls.FamilyManager_AddParameter(manager, def.name, def.group, def.parameterType, binding != null && binding.isInstance);
                if (catBinding != null && !string.IsNullOrEmpty(catBinding.formula))
                {
                    setFamilyParameterFormula(def);
                }
                else if (binding != null)
                {
                    setDefaultValue(familyParam, binding);
                }
            }
            Parameter nestedParam = null;
            if (def.associatedFamilyParam != null && familySymbol != null)
            {
                nestedParam = familySymbol.LookupParameter(def.associatedFamilyParam.name);
            }
            if (nestedParam != null)
            {
                manager.AssociateElementParameterToFamilyParameter(nestedParam, familyParam);
            }
            return familyParam;
        }

        /// <summary>
        /// Sets the binding's default value, if it has one, to the current family type.
        /// </summary>
        private bool setDefaultValue(FamilyParameter familyParam, CParameterBinding binding)
        {
            if (string.IsNullOrEmpty(binding.defaultValueStr) || familyManager().CurrentType == null)
            {
                return false;
            }
            switch (familyParam.StorageType)
            {
                case StorageType.Double:
                    return setFamilyTypeParameter(this.m_document, familyParam, binding.defaultValueDouble);
                case StorageType.Integer:
                    return setFamilyTypeParameter(this.m_document, familyParam, binding.defaultValueInt);
                case StorageType.String:
                    return setFamilyTypeParameter(this.m_document, familyParam, binding.defaultValueStr);
                default:
                    return false;
            }
        }
    }
}
