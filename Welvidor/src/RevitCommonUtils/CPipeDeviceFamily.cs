/*
 * Pipe device family base with read-only heating and cooling pipe sizes; hexDataForAllSizes
 * returns false for every instance. Dispose runs disposeManaged before base.Dispose(true), but on
 * the false path it goes straight to base.Dispose(false). Derived classes such as
 * CCoolingBeamFamily run their own unmanaged step before calling it.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeDeviceFamily : CProductFamily
    {
        protected double m_heatingPipeSize;
        protected double m_coolingPipeSize;

        public double heatingPipeSize
        {
            get { return this.m_heatingPipeSize; }
        }

        public double coolingPipeSize
        {
            get { return this.m_coolingPipeSize; }
        }

        public override bool hexDataForAllSizes
        {
            get { return false; }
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
                base.Dispose(false);
            }
        }
    }
}
