/*
 * Distribution box family type on CProductFamily that exposes a native size pointer through a
 * getter-only property. When A_0 is true, Dispose calls cleanMagiSymbols, whose body is empty, so
 * that branch only reaches base.Dispose(true). When A_0 is false it runs disposeUnmanaged first,
 * and the base call sits in a finally block either way.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CDistributionBoxFamily : CProductFamily
    {
        protected unsafe CQpdSize* m_dimensions;

        void cleanMagiSymbols()
        {
        }

        public unsafe CQpdSize* dimensions
        {
            get { return this.m_dimensions; }
        }

        protected override void Dispose(bool A_0)
        {
            if (A_0)
            {
                try
                {
                    cleanMagiSymbols();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    disposeUnmanaged();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
