/*
 * Wraps one Revit Transaction so it can be started, committed or rolled back through bool results
 * and disposed with a using block. Commit and rollback dispose the inner transaction and clear the
 * field. After that, start, commit and rollBack all return false and Dispose has nothing left to
 * release, so an instance covers a single start-to-end cycle.
 */
using System;
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils.Utility
{
    public class CTransaction : IDisposable
    {
        private Transaction m_trans;
        public CTransaction(Document doc, string transName)
        {
            m_trans = null;
            m_trans = new Transaction(doc, transName);
        }

        private void releaseTransaction()
        {
            if (m_trans != null)
            {
                Transaction fromDisposal = m_trans;
                fromDisposal?.Dispose();
            }
            GC.KeepAlive(this);
        }

        public bool start()
        {
            if (m_trans != null)
            {
                if (m_trans.Start() == TransactionStatus.Started)
                {
                    GC.KeepAlive(this);
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool commit()
        {
            // Acts only on a started transaction; if Commit leaves it unended, false is returned
            // and the transaction stays for Dispose to release.
            if (m_trans != null && m_trans.GetStatus() == TransactionStatus.Started)
            {
                m_trans.Commit();
                if (m_trans.HasEnded())
                {
                    Transaction fromDisposal = m_trans;
                    fromDisposal?.Dispose();
                    m_trans = null;
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool rollBack()
        {
            if (m_trans != null && m_trans.GetStatus() == TransactionStatus.Started)
            {
                if (m_trans.RollBack() == TransactionStatus.RolledBack)
                {
                    Transaction fromDisposal = m_trans;
                    fromDisposal?.Dispose();
                    m_trans = null;
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Releases only on the disposing path; the class has no finalizer, so its own call always
        /// passes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                releaseTransaction();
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
