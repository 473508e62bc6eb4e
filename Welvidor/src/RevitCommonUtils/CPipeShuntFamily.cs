/*
 * Pipe shunt family type that keeps a CPipeConnectionInfo, an IDisposable holder of connection
 * dictionaries, in a protected field. Dispose picks disposeManaged or disposeUnmanaged by A_0 and
 * calls base.Dispose with the same flag from a finally block.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeShuntFamily : CProductFamily
    {
        protected CPipeConnectionInfo m_pipeConnectionInfo;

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
