/*
 * Describes a family parameter on top of CParamDef. The name, parameter type and group go into
 * fields inherited from the base class, while the unit and spec ForgeTypeIds and an optional link
 * to another CFamilyParamDef are kept here. Both constructors use the same pattern: a success flag
 * is set, and the base is disposed if setup throws. Dispose runs this class's own cleanup, which
 * is empty, before chaining to the base.
 */
using System;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    public class CFamilyParamDef : CParamDef
    {
        private ForgeTypeId unitType;
        private ForgeTypeId specType;
        /// <summary>
        /// Optional link to another family parameter definition. Both constructors leave it null,
        /// so any reader has to allow for there being no association.
        /// </summary>
        protected CFamilyParamDef m_associatedFamilyParam;
        /// <summary>
        /// Stores name, t and group in the inherited fields: t becomes the parameter type and group
        /// the group id. The unit and spec ids stay null until their properties are set.
        /// </summary>
        public CFamilyParamDef(string name, ForgeTypeId t, ForgeTypeId group)
        {
            // Stays false until every assignment has run. If anything before that throws, the
            // finally block disposes the base so a half-built object does not hold on to base
            // resources, and the exception still propagates to the caller.
            Boolean disposeSafe = false;
            try
            {
                using (CParamDef p = new CParamDef())
                {
					m_name = name;
                    m_parameterType = t;
                    m_group = group;
                    m_associatedFamilyParam = null;
                }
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
        public CFamilyParamDef()
        {
            Boolean disposeSafe = false;
            try
            {
                m_associatedFamilyParam = null;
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
        # region IDisposable Members
        private void releaseResources()
        {
        }
        #endregion

        public CFamilyParamDef associatedFamilyParam
        {
            get
            {
                CFamilyParamDef rv = m_associatedFamilyParam;
                return rv;
            }
            set
            {
                m_associatedFamilyParam = value;
            }
        }

        public ForgeTypeId unitTypeId
        {
            get
            {
                ForgeTypeId rv = this.unitType;
                return rv;
            }
            set
            {
                this.unitType = value;
            }
        }

        public ForgeTypeId specTypeId
        {
            get
            {
                ForgeTypeId rv = this.specType;
                return rv;
            }
            set
            {
                this.specType = value;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// With disposing true, the local cleanup runs first and the base is disposed in the
        /// finally block, so the base is released even if the local cleanup throws. The finalizer
        /// path (false) skips the local cleanup and goes straight to the base.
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
