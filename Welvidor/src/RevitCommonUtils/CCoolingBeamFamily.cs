/*
 * Cooling beam family type built on CPipeDeviceFamily that adds a settable air connector count and
 * read-only raw pointers to a native duct size and an air arrow symbol model. Dispose runs
 * disposeManaged or disposeUnmanaged according to A_0. It then passes the same flag to
 * base.Dispose inside a finally block, so base cleanup still runs if the class's own step throws.
 */
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CCoolingBeamFamily : CPipeDeviceFamily
    {
        private int m_airConnectorCount;
        private unsafe CQpdDuctSize* m_ductSize;
        private unsafe CMcSymbolModel* m_airArrowSymbol;

        public unsafe CQpdDuctSize* ductSize
        {
            get { return this.m_ductSize; }
        }

        public unsafe CMcSymbolModel* airArrowSymbol
        {
            get { return this.m_airArrowSymbol; }
        }

        public int airConnectorCount
        {
            get { return this.m_airConnectorCount; }
            set { this.m_airConnectorCount = value; }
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
