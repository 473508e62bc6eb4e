/*
 * Holds six int-keyed dictionaries. Two map a key to another integer, and four map it to a
 * CRevElementParam for system, flow configuration, flow direction and loss method. The fields have
 * no initializers, and each property returns its field directly, so callers share and can change
 * the same dictionary. Dispose() runs the disposing path and suppresses finalization.
 * Dispose(bool) calls disposeManaged when A_0 is true and disposeUnmanaged otherwise; there is no
 * base class to forward to.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeConnectionInfo : System.IDisposable
    {
        protected Dictionary<int, int> m_portFncIdByQmdCncId;
        protected Dictionary<int, int> m_subTypeIdByQmdCncId;
        protected Dictionary<int, CRevElementParam> m_revSystem;
        protected Dictionary<int, CRevElementParam> m_revFlowConfig;
        protected Dictionary<int, CRevElementParam> m_revFlowDir;
        protected Dictionary<int, CRevElementParam> m_revLossMethod;

        public Dictionary<int, int> portFncIdByQmdCncId
        {
            get { return this.m_portFncIdByQmdCncId; }
        }

        public Dictionary<int, int> subTypeIdByQmdCncId
        {
            get { return this.m_subTypeIdByQmdCncId; }
        }

        public Dictionary<int, CRevElementParam> revSystem
        {
            get { return this.m_revSystem; }
        }

        public Dictionary<int, CRevElementParam> revFlowConfig
        {
            get { return this.m_revFlowConfig; }
        }

        public Dictionary<int, CRevElementParam> revFlowDir
        {
            get { return this.m_revFlowDir; }
        }

        public Dictionary<int, CRevElementParam> revLossMethod
        {
            get { return this.m_revLossMethod; }
        }

        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
            {
                disposeManaged();
            }
            else
            {
                disposeUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
