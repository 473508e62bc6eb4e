/*
 * Pipe component family base that holds a pipe size and a native size pointer, both read-only to
 * callers. Its linkConnectors returns true without linking anything; derived classes such as
 * CRadiatorConnectionSetFamily override it to do the linking. Dispose runs disposeManaged or
 * disposeUnmanaged by A_0 and always finishes with base.Dispose in a finally block.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeComponentFamily : CProductFamily
    {
        protected double m_pipeSize;
        protected unsafe CQpdSize* m_dimensions;
        protected int dryValve;

        public double pipeSize
        {
            get { return this.m_pipeSize; }
        }

        public unsafe CQpdSize* dimensions
        {
            get { return this.m_dimensions; }
        }

        public override bool linkConnectors()
        {
            return true;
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
