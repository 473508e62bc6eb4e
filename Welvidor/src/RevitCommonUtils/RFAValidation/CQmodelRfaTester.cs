/*
 * Lazily creates a single instance that accumulates text. collect appends each string and a
 * newline to one string, collectedQmdData returns that string and clear empties it. instance()
 * creates the object on its first call and returns the same object afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
    public class CQmodelRfaTester : ICQmodelRfaTester, IDisposable
    {
        private static CQmodelRfaTester m_instance;
        private string m_testResult;

        private void releaseResources()
        {
        }

        public static CQmodelRfaTester instance()
        {
            if (m_instance == null)
            {
                m_instance = new CQmodelRfaTester();
            }
            CQmodelRfaTester result = m_instance;
            return result;
        }

        public virtual void viewTestData(string data)
        {
        }

        public void collect(string qmdData)
        {
            // Before any collect or clear the field is null, which string concatenation treats as
            // empty. The first call therefore yields qmdData followed by a newline.
            this.m_testResult += qmdData;
            this.m_testResult += Environment.NewLine;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns null if nothing has been collected or cleared yet.
        /// </summary>
        public string collectedQmdData()
        {
            string result = this.m_testResult;
            return result;
        }

        public void clear()
        {
            this.m_testResult = "";
        }

        private CQmodelRfaTester()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.releaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
