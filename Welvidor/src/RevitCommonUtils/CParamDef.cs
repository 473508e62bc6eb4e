/*
 * Holds one parameter definition as plain data: a name, a group and a parameter type as
 * ForgeTypeIds, a storage type, descriptive and release text, and lists of category bindings,
 * part-class bindings and validity entries. Each property reads or writes its backing field
 * directly, with no checks or copies, so a list read through a property is the same list the
 * instance keeps. categoryBinding and partClassBinding scan those lists in order and treat INVALID
 * or part class 0 as a request for the first entry. isInstance passes INVALID and 0 to
 * parameterBinding and reads the kind from the binding it returns. Dispose does no cleanup,
 * because releaseResources is empty.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using System.Windows.Media.Animation;

namespace Welvidor.RevitCommonUtils
{
    public partial class CParamDef : IDisposable
    {
        /// <summary>
        /// Base definition of a parameter: its name, group, type and the category and part-class
        /// bindings it carries.
        /// </summary>
        protected int								m_paramId;                
		/// <summary>
		/// ToString returns this field, so a definition is shown by its name, or as empty text
		/// until a name is assigned.
		/// </summary>
		protected string							m_name;
        protected ForgeTypeId						m_group;
        protected ForgeTypeId						m_parameterType;
        /// <summary>
        /// The constructor does not set this field, so it keeps the enum's default value until
        /// storageType is assigned.
        /// </summary>
        protected Autodesk.Revit.DB.StorageType		m_storageType;
        protected string							m_description;
        protected string							m_discipline;
        protected string							m_firstRelease;
        protected string							m_updatedRelease;
        /// <summary>
        /// The constructor creates these three lists empty. categoryBinding and partClassBinding
        /// read Count on their lists, so those lists must not be null when the lookups run.
        /// </summary>
        protected List<CCategoryBinding>			m_categoryBinding;
        protected List<CPartClassBinding>			m_partClassBinding;
        protected List<parameterValidity>	        m_paramValidity;
        /// <summary>
        /// Stays null until associateParm is assigned; the constructor leaves it unset.
        /// </summary>
        protected CAssociatedParam                  m_associate;

		/// <summary>
		/// m_paramId is not set here, so it stays 0 until paramId is assigned.
		/// </summary>
		public CParamDef()
        {
            this.m_name = String.Empty;
            // INVALID_VALUE marks that no group or type has been assigned yet.
            this.m_group = ForgeTypeIds.INVALID_VALUE;
            this.m_parameterType = ForgeTypeIds.INVALID_VALUE;
            this.m_description = String.Empty;
            this.m_discipline = String.Empty;
            this.m_firstRelease = String.Empty;
            this.m_updatedRelease = String.Empty;
            this.m_categoryBinding = new List<CCategoryBinding>();
            this.m_partClassBinding = new List<CPartClassBinding>();
            this.m_paramValidity = new List<parameterValidity>();
        }
        #region IDisposable Members
        /// <summary>
        /// Dispose(true) calls this method, and it frees nothing.
        /// </summary>
        private void releaseResources()
        {
        }
        #endregion
        /// <summary>
        /// Any int is accepted. A new instance reports 0 until a value is assigned.
        /// </summary>
        public int paramId
        {
            get
            {
                int rv = this.m_paramId;
                return rv;
            }
            set
            {
                this.m_paramId = value;
            }
        }
        public virtual string name
        {
            get
            {
                string rv = this.m_name;
                return rv;
            }
            set
            {
                this.m_name = value;
            }
        }

        public ForgeTypeId parameterType
        {
            get
            {
                ForgeTypeId rv = this.m_parameterType;
                return rv;
            }
            set
            {
                this.m_parameterType = value;
            }
        }

        public StorageType storageType
        {
            get
            {
                return this.m_storageType;
            }
            set
            {
                this.m_storageType = value;
            }
        }

        public ForgeTypeId group
        {
            get
            {
                ForgeTypeId rv = this.m_group;
                return rv;
            }
            set
            {
                this.m_group = value;
            }
        }

        public string description
        {
            get
            {
                string rv = this.m_description;
                return rv;
            }
            set
            {
                this.m_description = value;
            }
        }

        public string discipline
        {
            get
            {
                string rv = this.m_discipline;
                return rv;
            }
            set
            {
                this.m_discipline = value;
            }
        }

        public string firstRelease
        {
            get
            {
                string rv = this.m_firstRelease;
                return rv;
            }
            set
            {
                this.m_firstRelease = value;
            }
        }

        public string updatedRelease
        {
            get
            {
                string rv = this.m_updatedRelease;
                return rv;
            }
            set
            {
                this.m_updatedRelease = value;
            }
        }

        public CAssociatedParam associateParm
        {
            get
            {
                CAssociatedParam rv = m_associate;
                return rv;
            }
            set
            {
                this.m_associate = value;
            }
        }

        /// <summary>
        /// Takes the instance or type kind from the binding matched by INVALID and 0; it is false
        /// when no binding is found.
        /// </summary>
        public bool isInstance
        {
            get
            {
                CParameterBinding b = null;
                // The two arguments are passed as given. If no binding comes back, isInstance
                // falls through to false.
                b = this.parameterBinding(BuiltInCategory.INVALID, 0);


                if (b != null)
                {
                    bool rv = b.isInstance;
                    // KeepAlive only keeps this instance reachable until after the read and does
                    // not change the result.
                    GC.KeepAlive(this);
                    return rv;
                }
                else
                {
                    GC.KeepAlive(this);
                    return false;
                }
            }
        }

        /// <summary>
        /// The getter returns the live list, so adding a binding to it changes what categoryBinding
        /// finds. The setter replaces the whole list.
        /// </summary>
        public List<CCategoryBinding> categoryBindings
        {
            get
            {
                List<CCategoryBinding> rv = this.m_categoryBinding;
                return rv;
            }
            set
            {
                this.m_categoryBinding = value;
            }
        }

        /// <summary>
        /// The getter hands out the live list in the same way, and partClassBinding searches
        /// whatever list is set here.
        /// </summary>
        public List<CPartClassBinding> partClassBindings
        {
            get
            {
                List<CPartClassBinding> rv = this.m_partClassBinding;
                return rv;
            }
            set
            {
                this.m_partClassBinding = value;
            }
        }

        /// <summary>
        /// Neither lookup method reads this list. It is only stored and returned.
        /// </summary>
        public List<parameterValidity> paramValidity
        {
            get
            {
                List<parameterValidity> rv = this.m_paramValidity;
                return rv;
            }
            set
            {
                this.m_paramValidity = value;
            }
        }

        /// <summary>
        /// INVALID selects the first binding, whatever its category. Any other value returns the
        /// first exact match, or null.
        /// </summary>
        public CCategoryBinding categoryBinding(BuiltInCategory category)
        {
            CCategoryBinding rv = null;
            // With an empty list this check fails, so INVALID goes on to the loop and only matches
            // a binding whose category is itself INVALID.
            if ((this.m_categoryBinding.Count > 0)
                && (category == BuiltInCategory.INVALID))
            {
                rv = this.m_categoryBinding[0];
                GC.KeepAlive(this);
                return rv;
            }
            // Example: with bindings [Walls, Doors], asking for Doors returns the second entry.
            // Asking for Windows passes over both entries and returns null.
            foreach (CCategoryBinding categoryBinding in this.m_categoryBinding)
            {
                if (categoryBinding.category == category)
                {
                    rv = categoryBinding;
                    GC.KeepAlive(this);
                    return rv;
                }
            }
            return null;
        }

        /// <summary>
        /// Part class 0 selects the first binding. Any other id returns the first match, or null
        /// when none matches.
        /// </summary>
        public CPartClassBinding partClassBinding(int partClassId)
        {
            CPartClassBinding rv = null;
            // If the list is empty, id 0 skips this branch. The loop then finds nothing, and the
            // method returns null.
            if ((this.m_partClassBinding.Count > 0)
                && (partClassId == 0))
            {
                rv = this.m_partClassBinding[0];
                GC.KeepAlive(this);
                return rv;
            }
            foreach (CPartClassBinding b in this.m_partClassBinding)
            {
                if (b.partClassId == partClassId)
                {
                    rv = b;
                    GC.KeepAlive(this);
                    return rv;
                }
            }
            // rv is still null here, because any match returns from inside the loop.
            return rv;
        }

        public override String ToString()
        {
            string rv = m_name;
            return rv;
        }

        #region IDisposable Members

        /// <summary>
        /// Only the disposing path does work, and releaseResources holds nothing, so disposing
        /// leaves every field untouched.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // A call with false does nothing, so a call from a finalizer would leave everything as
            // it is.
            if (disposing)
            {
                releaseResources();
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            // Cleanup has already run, so finalization is suppressed and the garbage collector
            // will not finalize this object again.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        #endregion

    } // class CParamDef
} // namespace Welvidor.RevitCommonUtils
