/*
 * Describes a shared parameter (name, GUID, type, group, visibility, modifiability, tooltip,
 * external definition and category bindings) and binds it to Revit categories in a document.
 * Binding to a list of categories stops at the first one that bindToCategory reports as failed.
 * createNewBinding builds a type or instance binding for a single category and inserts it into the
 * document's parameter bindings through ForgeCalls, then allows the values to vary between groups.
 * addToExistingBinding adds a category to the binding already in the map, switching varying
 * between groups off around the reinsert and restoring it afterwards. Both helpers read
 * externalDefinition, group and guid, so those must be set before any binding call.
 */
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
	public partial class CSharedParamDef : CParamDef
    {
        #region Member variables
        /// <summary>
        /// Key for looking up the SharedParameterElement in a document. The default constructor
        /// leaves it as Guid.Empty.
        /// </summary>
        protected System.Guid m_guid;
        protected bool m_isVisible;
        protected string m_sharedParamGroup;
        protected bool m_isUserModifiable;
        protected string m_toolTip;
        /// <summary>
        /// When set, its Name overrides m_name in the name property. It is also the key under which
        /// the binding is stored in the document's binding map.
        /// </summary>
        protected Autodesk.Revit.DB.ExternalDefinition m_externalDefinition;
        /// <summary>
        /// Set to null by the default constructor and not assigned by the other constructor.
        /// </summary>
        protected List<Autodesk.Revit.DB.BuiltInCategory> m_validProjectCategories;
        #endregion

        /// <summary>
        /// Fills every field except m_sharedParamGroup and m_validProjectCategories, which keep
        /// their type default of null. paramBindings goes into m_categoryBinding. If an assignment
        /// throws, the base is disposed before the exception propagates.
        /// </summary>
        public CSharedParamDef(String paramName,
							   System.Guid paramGuid,
							   ForgeTypeId paramType,
							   bool isVisibleParam,
							   ForgeTypeId paramGroup,
							   bool isModifiableParam,
							   String paramToolTip,
							   Autodesk.Revit.DB.ExternalDefinition paramExtDef,
							   List<CCategoryBinding> paramBindings)
        {
            Boolean disposeSafe = false;
            try
            {
				m_name = paramName;
                this.m_guid = paramGuid;
                this.m_parameterType = paramType;
                this.m_isVisible = isVisibleParam;
                this.m_group = paramGroup;
                this.m_isUserModifiable = isModifiableParam;
                this.m_toolTip = paramToolTip;
                this.m_externalDefinition = paramExtDef;
				this.m_categoryBinding = paramBindings;
				disposeSafe = true;
			}
            finally
            {
				if (!disposeSafe)
				{
                    base.Dispose(true);
				}
			}
		}
		/// <summary>
		/// Defaults: visible and user-modifiable, an empty group name and tooltip, Guid.Empty, and
		/// no external definition. The name, type and group are left to the base class.
		/// </summary>
		public CSharedParamDef()
        {
            Boolean disposeSafe = false;
            try
            {
                this.m_guid = Guid.Empty;
                this.m_isVisible = true;
                this.m_sharedParamGroup = String.Empty;
                this.m_isUserModifiable = true;
                this.m_toolTip = String.Empty;
                this.m_externalDefinition = null;
                this.m_validProjectCategories = null;
                disposeSafe = true;
            }
            finally
            {
                if (!disposeSafe)
                {
                    base.Dispose(true);
                }
			}
        }
        #region IDisposable Members
        private void releaseResources()
        {
        }
        #endregion

        #region Parameter properties

        /// <summary>
        /// Prefers the attached external definition's Name and falls back to the name given at
        /// construction, which originalName always returns. Example: built as "A" with an external
        /// definition named "B", name gives "B" and originalName gives "A".
        /// </summary>
        public override string name
        {
            get
            {
                var __ = m_externalDefinition;
                string rv = (__ != null) ? __.Name : this.m_name;
                GC.KeepAlive(this);
                return rv;
            }
        }

        public string originalName
        {
            get
            {
                string rv = this.m_name;
                return rv;
            }
        }

        public Guid guid
        {
            get
            {
                Guid rv = this.m_guid;
                return rv;
            }
            set
            {
                this.m_guid = value;
            }
        }

        public bool isVisible
        {
            get
            {
                bool rv = this.m_isVisible;
                return rv;
            }
            set
            {
                this.m_isVisible = value;
            }
        }

        public string sharedParamGroup
        {
            get
            {
                string rv = this.m_sharedParamGroup;
                return rv;
            }
            set
            {
                this.m_sharedParamGroup = value;
            }
        }

        public bool isUserModifiable
        {
            get
            {
                bool rv = this.m_isUserModifiable;
                return rv;
            }
            set
            {
                this.m_isUserModifiable = value;
            }
        }

        public string toolTip
        {
            get
            {
                string rv = this.m_toolTip;
                return rv;
            }
            set
            {
                this.m_toolTip = value;
            }
        }
        #endregion
        #region Parameter public functions

        public Autodesk.Revit.DB.ExternalDefinition externalDefinition
        {
            get
            {
                Autodesk.Revit.DB.ExternalDefinition rv = m_externalDefinition;
                return rv;
            }
            set
            {
                m_externalDefinition = value;
            }
        }

        /// <summary>
        /// Binds the categories in list order and returns false at the first failure. Categories
        /// bound before the failure stay bound, because nothing is undone. An empty list returns
        /// true.
        /// </summary>
        public bool bindToCategories(Autodesk.Revit.DB.Document document, List<Autodesk.Revit.DB.BuiltInCategory> builtInCategories)
        {
            foreach (Autodesk.Revit.DB.BuiltInCategory builtInCategory in builtInCategories)
            {
                if (!bindToCategory(document, builtInCategory))
                {
                    GC.KeepAlive(this);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An empty valid-category list counts as success without touching the document.
        /// </summary>
        public bool bindToAllCategories(Autodesk.Revit.DB.Document document)
        {
            if (validProjectCategories.Count > 0)
            {
                GC.KeepAlive(this);
                return bindToCategories(document, validProjectCategories);
            }
            else
            {
                return true;
        }
        }

        /// <summary>
        /// Comparison for List.Sort that orders definitions by their effective name, which is the
        /// external definition name when one is present. It uses culture-sensitive string.Compare,
        /// under which a null name sorts before any string.
        /// </summary>
        public static int sortByName(CSharedParamDef def1, CSharedParamDef def2)
        {
            int rv = string.Compare(def1.name, def2.name);
            return rv;
        }

        public bool isValidProjectCategory(Autodesk.Revit.DB.BuiltInCategory cat)
        {
            bool rv = (validProjectCategories.Contains(cat));
            GC.KeepAlive(this);
            return rv;
        }
        #endregion
        #region Project parameter binding helpers
        /// <summary>
        /// Creates the first binding of this parameter for a single category. The binding kind
        /// comes from the parameterBinding entry for the category: a type binding unless an entry
        /// exists and is marked as instance. If the map insert fails, the method returns false
        /// before the group setting is touched.
        /// </summary>
        private bool createNewBinding(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Category category)
        {
            Autodesk.Revit.DB.CategorySet cset = null;
            Autodesk.Revit.DB.InternalDefinition internalDefinition = null;
            Autodesk.Revit.DB.SharedParameterElement sharedParameterElement = null;
            CParameterBinding parameterBinder = null;
            Autodesk.Revit.DB.BindingMap bindingMap = null;

            parameterBinder = null;
            bool storeAnnotationType = true;
            Autodesk.Revit.DB.InstanceBinding extDefinition = null;
            Autodesk.Revit.DB.TypeBinding typeBinding = null;
            extDefinition = null;
            sharedParameterElement = null;
            internalDefinition = null;
            cset = document.Application.Create.NewCategorySet();
            cset.Insert(category);
            bindingMap = document.ParameterBindings;

            storeAnnotationType = true;

            parameterBinder = parameterBinding(category.BuiltInCategory, 0);
            // With no binder found, storeAnnotationType stays true, so a category without an entry
            // gets a type binding.
            if (parameterBinder != null)
                storeAnnotationType = !parameterBinder.isInstance;

            if (storeAnnotationType)
            {
                typeBinding = document.Application.Create.NewTypeBinding(cset);
                if (!ForgeCalls.BindingMap_Insert(bindingMap, this.externalDefinition, typeBinding, this.group))
                {
                    GC.KeepAlive(this);
                    return false;
                }
            }
            else
            {
                extDefinition = document.Application.Create.NewInstanceBinding(cset);
                if (!ForgeCalls.BindingMap_Insert(bindingMap, this.externalDefinition, extDefinition, this.group))
                {
                    GC.KeepAlive(this);
                    return false;
                }
            }

            // After a successful insert, the parameter element is looked up by GUID so its values
            // can vary between groups. If the element or its definition is missing, this step is
            // skipped and the method still returns true.
            System.Guid guid = this.guid;
            sharedParameterElement = Autodesk.Revit.DB.SharedParameterElement.Lookup(document, guid);
            if (sharedParameterElement != null)
            {
                internalDefinition = sharedParameterElement.GetDefinition();
                if (internalDefinition != null)
                {
                    try
                    {
                        // An ArgumentException from this call is swallowed, so the new binding
                        // stays in place and the method still reports success.
                        internalDefinition.SetAllowVaryBetweenGroups(document, true);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        /*
                      * This exception block was required when Revit API did not allow changing "allow vary between groups" for parameter 
                      * if it was already bound to any category and its value was "false". 
                      * A workaround was to bind uninvolved (in shared parameters) category and then add family's category(ies).
                      */
                    }
                }
            }
            GC.KeepAlive(this);
            return true;
        }

        // if given Category is already also among bound categories, nothing is done
        private bool addToExistingBinding(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Category category)
        {
            bool rv = true;
            Autodesk.Revit.DB.InternalDefinition internalDefinition = null;
            Autodesk.Revit.DB.ElementBinding extDefinition = null;
            internalDefinition = null;
            bool origAllowVaryBetweenGroups;
            Autodesk.Revit.DB.SharedParameterElement sharedParameterElement = null;

            // Precondition: the external definition already has a binding in the document's map,
            // because that binding's Categories are read straight away.
            extDefinition = (Autodesk.Revit.DB.ElementBinding)document.ParameterBindings[this.externalDefinition];

            if (extDefinition.Categories.Contains(category))
            {
                rv = true;
            }
            else
            {
                // Varying between groups is switched off before the category is added. It is
                // switched back on afterwards only if it was on to begin with, so a parameter that
                // did not vary is left as it was.
                origAllowVaryBetweenGroups = false;
                internalDefinition = null;

                sharedParameterElement = Autodesk.Revit.DB.SharedParameterElement.Lookup(document, guid);
                if (sharedParameterElement != null)
                {
                    internalDefinition = sharedParameterElement.GetDefinition();
                    if (internalDefinition != null)
                    {
                        origAllowVaryBetweenGroups = internalDefinition.VariesAcrossGroups;
                        if (origAllowVaryBetweenGroups == true)
                        {
                            internalDefinition.SetAllowVaryBetweenGroups(document, false);
                        }
                    }
                }


                // Changes the category set on the existing binding object, which ReInsert then
                // writes back. ReInsert's result becomes the method's return value.
                extDefinition.Categories.Insert(category);

                rv = ForgeCalls.BindingMap_ReInsert(document.ParameterBindings, this.externalDefinition, extDefinition, this.group);

                // The restore runs after ReInsert returns, whether or not ReInsert reported
                // success.
                if ((internalDefinition != null) &&
                    (origAllowVaryBetweenGroups == true))
                {
                    internalDefinition.SetAllowVaryBetweenGroups(document, true);
                }
            }
            GC.KeepAlive(this);
            return rv;
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// With disposing true, the empty local cleanup runs and the base is disposed in the
        /// finally block even if that cleanup throws. The finalizer path goes straight to the base.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    releaseResources();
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
        #endregion
    }
}
