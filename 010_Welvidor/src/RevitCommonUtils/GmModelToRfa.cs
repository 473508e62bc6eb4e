using System;
using System.Collections.Generic;
using Autodesk.Revit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class GmModelToRfa: IDisposable
    {
        private Autodesk.Revit.ApplicationServices.Application m_revit;
        private Autodesk.Revit.DB.Document m_familyDocument;

        private List<CMagiConnector> m_conList;
        public List<CMagiConnector> ConList
        {
            get { return m_conList; }
        }
        private List<CMagiConnector> m_conList_Dim;
        public List<CMagiConnector> ConList_Dim
        {
            get { return m_conList_Dim; }
        }
        
        private unsafe CGmModel *m_gmModel;
        private unsafe CReadQmd* m_qmd;

        /// <summary>
        /// Destroys the native objects but leaves the pointers unset, so it must run only once per
        /// instance.
        /// </summary>
        private unsafe void cleanup()
        {
            if (m_gmModel != null )
            {
                var dummy2 = MagiQpdSrvModule.ForgeCalls.CGmModel_Destroy(m_gmModel);
            }
            if (m_qmd != null)
            {
                var dummy2 = WelvidorRevitAPIModule.ForgeCalls.CReadQmd_Destroy( m_qmd);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// For a triangle with sides ab, ac and bc, m is the distance along ab from A to the foot
        /// of the height from C, n the rest of ab, and hc that height. For sides 5, 3, 4 this gives
        /// m 1.8, n 3.2 and hc 2.4. A zero lab divides by zero.
        /// </summary>
        private void  calTriangle ( double lab,  double lac,  double lbc, out double m, out double n, out double hc) 
        {
 	        m = 0;
			m  = (lac * lac  - lbc * lbc + lab * lab) / (2 * lab);
 	        n = 0;
			n  = System.Math.Abs(lab - m);
			hc = 0; 
			hc = Math.Sqrt(lac * lac - m * m);
            GC.KeepAlive(this);
 		}

        #region "IDisposable Support"
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                cleanup();
            }
        }

        /// <summary>Release all resources used by this object.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }
        #endregion
    }
}
