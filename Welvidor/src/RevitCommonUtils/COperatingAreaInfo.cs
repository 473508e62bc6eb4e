/*
 * Pairs imported product content with an operating area, and declares a disposable set of such
 * content records keyed by integer. Outside code can only read the area; the constructor leaves
 * the protected field null until this class or a subclass assigns it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

namespace Welvidor.RevitCommonUtils
{
    public class COperatingAreaInfo : CProductImportedContentInfo
    {
        protected COperatingArea m_operatingAreaMMDeg;
        public COperatingAreaInfo(BuiltInCategory productCategoryIn) : base(productCategoryIn)
        {
        }
        public COperatingArea operatingAreaMMDeg
        {
            get { return m_operatingAreaMMDeg; }
        }
    }

    public partial class CProductImportedContentInfoSet : IDisposable
    {
        private Dictionary<int, CProductImportedContentInfo> m_importedContentInfoSet = null;
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released here.
            if (disposing)
                DisposeManaged();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
