/*
 * Holds two native float-array pointers and a short shape code for an operating area, and cleans
 * them up through the dispose pattern. An explicit Dispose takes the managed branch and suppresses
 * finalization.
 */
using System;
using Autodesk.Revit.DB;
using Welvidor;

namespace Welvidor.RevitCommonUtils
{
    public partial class COperatingArea : IDisposable
    {
        protected unsafe CFloatArray* m_oprRadius_mm;
        protected unsafe CFloatArray* m_oprAngle_deg;

        private short m_shapeType;
        public short shapeType
        {
            get { return m_shapeType; }
            set { m_shapeType = value; }
        }

        public unsafe CFloatArray* oprRadius_mm
        {
            get { return m_oprRadius_mm; }
        }
        public unsafe CFloatArray* oprAngle_deg
        {
            get { return m_oprAngle_deg; }
        }
        protected virtual void Dispose(bool disposing)
        {
            // A true flag runs only DisposeManaged; false runs only DisposeNative.
            if (disposing)
                DisposeManaged();
            else
                DisposeNative();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
