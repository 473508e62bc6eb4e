/*
 * Electrical family type on CProductFamily that exposes a native size pointer read-only. Dispose
 * picks disposeManaged or disposeUnmanaged by A_0 and then calls base.Dispose with the same flag
 * from a finally block, so the base class is cleaned up even when the local step throws.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CElectricalFamily : CProductFamily
    {
        protected unsafe CQpdSize* m_dimensions;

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
                    disposeManaged();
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
