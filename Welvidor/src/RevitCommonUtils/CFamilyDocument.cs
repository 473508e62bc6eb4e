/*
 * Exposes a family document's parameter definitions: family, built-in and shared, each in a
 * dictionary keyed by name. It also exposes the count and text of errors it has gathered. The
 * two-argument addParameters and addFamilyParameters pass false as the last argument of their
 * three-argument overloads.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyDocument
    {
        public bool isNonMC;

        private Autodesk.Revit.ApplicationServices.Application m_app;
        private FamilyManager m_manager;
        private Autodesk.Revit.DB.Document m_doc;
        /// <summary>
        /// Both error fields are read back through errCount and errInfo.
        /// </summary>
        private int m_errCount;
        private System.Text.StringBuilder m_errorInfo;
        private Dictionary<string, CFamilyParamDef> m_familyParams;
        private Dictionary<string, CParamDef> m_builtInParams;
        private Dictionary<string, CSharedParamDef> m_familySharedParams;

        public bool addParameters(BuiltInCategory builtInCate, int PartClassId)
        {
            // Gives the same result as the three-argument overload called with false.
            bool result = this.addParameters(builtInCate, PartClassId, false);
            return result;
        }

        /// <summary>
        /// This property and the two below it return the stored dictionaries themselves, so changes
        /// made through them alter this document's own state.
        /// </summary>
        public Dictionary<string, CFamilyParamDef> FamilyParams
        {
            get
            {
                Dictionary<string, CFamilyParamDef> result = m_familyParams;
                return result;
            }
        }

        public Dictionary<string, CParamDef> FamilyBuiltInParams
        {
            get
            {
                Dictionary<string, CParamDef> result = m_builtInParams;
                return result;
            }
        }

        public Dictionary<string, CSharedParamDef> FamilySharedParams
        {
            get
            {
                Dictionary<string, CSharedParamDef> result = m_familySharedParams;
                return result;
            }
        }

        public int errCount
        {
            get
            {
                int result = m_errCount;
                return result;
            }
        }

        public string errInfo
        {
            get
            {
                // Builds a new string from the builder on every call, so the result is a snapshot
                // that errors added later do not change.
                string text = m_errorInfo.ToString();
                GC.KeepAlive(this);
                string result = text;
                return result;
            }
        }

        private bool addFamilyParameters(BuiltInCategory builtInCate, int partClassId)
        {
            bool result = this.addFamilyParameters(builtInCate, partClassId, false);
            return result;
        }
    }
}
