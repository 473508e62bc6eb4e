/*
 * Keeps a fixed table that maps short parameter names to longer family parameter names, optionally
 * per integer part class id, and translates names in both directions. CRenamedParameter is one
 * read-only entry. CRenamedParameterCollector fills a list of entries in init, which its
 * constructor calls. Its lookups scan that list in insertion order and return the first match. An
 * entry whose part class id is -1 matches any requested id. When no entry matches, each lookup
 * returns its input unchanged, so callers can pass every name through without checking first.
 */
using System;
using System.Collections.Generic;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// One mapping entry. Its three values are fixed at construction and exposed only through
    /// read-only properties.
    /// </summary>
    public class CRenamedParameter : IDisposable
    {
        private String m_qmodelParamName;
        private String m_familyParamterName;
        /// <summary>
        /// Part class the entry applies to. The value -1 makes the entry match whatever part class
        /// id a lookup is given.
        /// </summary>
        private int m_qpdPartClassId;
        public CRenamedParameter(string qmodelParamNameIn, string familyParamterNameIn, int pcId)
        {
            this.m_qmodelParamName = qmodelParamNameIn;
            this.m_familyParamterName = familyParamterNameIn;
            this.m_qpdPartClassId = pcId;
        }

        #region IDisposable Members

        private void releaseResources()
        {
        }

        #endregion

        public String qmodelParamName
        {
            get
            {
                string rv = m_qmodelParamName;
                return rv;
            }
        }

        public String familyParamterName
        {
            get
            {
                string rv = m_familyParamterName;
                return rv;
            }
        }

        public int qpdPartClassId
        {
            get
            {
                int rv = m_qpdPartClassId;
                return rv;
            }
        }

        #region IDisposable Members

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                releaseResources();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs the managed cleanup path and suppresses finalization. KeepAlive keeps the object
        /// reachable until the cleanup call has returned.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        #endregion
    } // class CRenamedParameter

    public class CRenamedParameterCollector : IDisposable
    {
        /// <summary>
        /// Built fresh by init and never modified afterwards. Lookups scan it front to back, so
        /// when several entries could match, the earliest one wins.
        /// </summary>
        private List<CRenamedParameter> m_renamedParameterNames;

        public CRenamedParameterCollector()
        {
            this.init();
        }

        #region IDisposable Members

        private void releaseResources()
        {
        }

        #endregion

        /// <summary>
        /// Translates a family parameter name to its short name for part class pcId. An entry
        /// matches when its family name equals the input and its class id is either pcId or -1.
        /// Example: ("Collar_Length", 207) returns "CL", while ("Collar_Length", 999) finds no
        /// entry and returns "Collar_Length" unchanged.
        /// </summary>
        public String getQmodelParameterName(String familyParameterName, int pcId)
        {
            foreach (CRenamedParameter d in this.m_renamedParameterNames)
            {
                // && binds tighter than ||, so this reads as (name matches and id is exact) or
                // (name matches and id is the -1 wildcard).
                if ((d.familyParamterName == familyParameterName) &&
                    (d.qpdPartClassId == pcId) ||
                    (d.familyParamterName == familyParameterName) &&
                    (d.qpdPartClassId == -1))
                {
                    string rv = d.qmodelParamName;
                    GC.KeepAlive(this);
                    return rv;
                }
            }

            GC.KeepAlive(this);
            return familyParameterName;
        }

        /// <summary>
        /// Translates a short name to the family name for part class pcId, using the same matching
        /// rule. One short name can map to different family names per class: ("CA", 201) gives
        /// "Diffuser_Rotation", ("CA", 351) gives "Grille_Rotation", ("CL", 504) gives "MC
        /// Suspension Length", and ("CZONF", any id) gives "Clearance Zone Front Depth" through its
        /// -1 entry. ("CA", 100) returns "CA".
        /// </summary>
        public String getFamilyParameterName(String qmodelParameterName, int pcId)
        {
            foreach (CRenamedParameter d in this.m_renamedParameterNames)
            {
                if ((d.qmodelParamName == qmodelParameterName) &&
                    (d.qpdPartClassId == pcId) ||
                    (d.qmodelParamName == qmodelParameterName) &&
                    (d.qpdPartClassId == -1))
                {
                    string rv = d.familyParamterName;
                    GC.KeepAlive(this);
                    return rv;
                }
            }
            GC.KeepAlive(this);
            return qmodelParameterName;
        }

        /// <summary>
        /// Compares only the short name and ignores part class ids. For example, "CL" counts as
        /// used whichever class the caller has in mind.
        /// </summary>
        public bool isQmodelParamUsedInRenaming(String qmodelParameterName)
        {
            foreach (CRenamedParameter d in this.m_renamedParameterNames)
            {
                if (d.qmodelParamName == qmodelParameterName)
                {
                    GC.KeepAlive(this);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the list with a new one, so calling init again resets the table instead of
        /// appending duplicates. Entries with a specific part class id apply only to that class,
        /// while the clearance and maintenance zone entries use -1 and apply to every class.
        /// </summary>
        public void init()
        {
            this.m_renamedParameterNames = new List<CRenamedParameter>();

            this.m_renamedParameterNames.Add(new CRenamedParameter("CL", "Collar_Length", 201));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CL", "Collar_Length", 202));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CL", "Collar_Length", 207));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CL", "Collar_Length", 208));


            this.m_renamedParameterNames.Add(new CRenamedParameter("CA", "Diffuser_Rotation", 201));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CA", "Diffuser_Rotation", 202));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CA", "Diffuser_Rotation", 207));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CA", "Diffuser_Rotation", 208));

            this.m_renamedParameterNames.Add(new CRenamedParameter("CL", "Collar_Length", 351));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CL", "Collar_Length", 353));

            this.m_renamedParameterNames.Add(new CRenamedParameter("CA", "Grille_Rotation", 351));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CA", "Grille_Rotation", 353));

            this.m_renamedParameterNames.Add(new CRenamedParameter("CZONC", "Clearance Zone Circular Radius", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CZONF", "Clearance Zone Front Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CZONB", "Clearance Zone Back Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CZONL", "Clearance Zone Left Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CZONR", "Clearance Zone Right Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CZONH", "Clearance Zone Height Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CZONU", "Clearance Zone Bottom Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("CZON1", "Clearance Zone Visibility", -1));

            this.m_renamedParameterNames.Add(new CRenamedParameter("MZONF", "Maintenance Zone Front Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZONB", "Maintenance Zone Back Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZONL", "Maintenance Zone Left Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZONR", "Maintenance Zone Right Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZONO", "Maintenance Zone Top Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZONU", "Maintenance Zone Bottom Depth", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZON1", "Maintenance Zone Front Visibility", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZON2", "Maintenance Zone Back Visibility", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZON3", "Maintenance Zone Left Visibility", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZON4", "Maintenance Zone Right Visibility", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZON5", "Maintenance Zone Top Visibility", -1));
            this.m_renamedParameterNames.Add(new CRenamedParameter("MZON6", "Maintenance Zone Bottom Visibility", -1));

            this.m_renamedParameterNames.Add(new CRenamedParameter("CL", "MC Suspension Length", 504));

            GC.KeepAlive(this);
        }

        #region IDisposable Members

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                releaseResources();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Same pattern as CRenamedParameter: the cleanup it runs is empty, and KeepAlive holds the
        /// object until the call has returned.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        #endregion
    } // class CRenamedParameterCollector
} // namespace Welvidor.RevitCommonUtils
