using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CProductImportedContentInfo
    {
        /// <summary>
        /// Content imported for a product of the category; its kind, symbol and file are set by the subclass.
        /// </summary>
        public CProductImportedContentInfo(BuiltInCategory productCategory)
        {
            m_productCategory = productCategory;
        }

        private void DisposeManaged()
        {
            DisposeNative();
        }

        /// <summary>
        /// Releases the 2D symbol model the content holds.
        /// </summary>
        private unsafe void DisposeNative()
        {
            if (m_mcs2Dsymbol != null)
            {
                NativeMethods.deleteSymbolModel(m_mcs2Dsymbol, 1);
                m_mcs2Dsymbol = null;
            }
        }
    }

    public partial class CProductImportedContentInfoSet
    {
        /// <summary>
        /// The content of the kind, null when the set has none.
        /// </summary>
        public CProductImportedContentInfo importedContentInfo(ImportedContentType contentType)
        {
            CProductImportedContentInfo info = null;
            if (m_importedContentInfoSet != null)
            {
                m_importedContentInfoSet.TryGetValue((int)contentType, out info);
            }
            return info;
        }

        /// <summary>
        /// Disposes the contents of the set.
        /// </summary>
        private void DisposeManaged()
        {
            if (m_importedContentInfoSet != null)
            {
                foreach (CProductImportedContentInfo info in m_importedContentInfoSet.Values)
                {
                    info.Dispose();
                }
                m_importedContentInfoSet = null;
            }
        }
    }

    public partial class COperatingArea
    {
        private void DisposeManaged()
        {
            DisposeNative();
        }

        /// <summary>
        /// Releases the radius and angle arrays the operating area holds.
        /// </summary>
        private unsafe void DisposeNative()
        {
            if (m_oprRadius_mm != null)
            {
                NativeXml.Free(m_oprRadius_mm);
                m_oprRadius_mm = null;
            }
            if (m_oprAngle_deg != null)
            {
                NativeXml.Free(m_oprAngle_deg);
                m_oprAngle_deg = null;
            }
        }
    }

    public partial class CSymbolData
    {
        /// <summary>
        /// Closes the symbol database the data was read from.
        /// </summary>
        private unsafe void DisposeNative()
        {
            if (symbolServer != null)
            {
                NativeXml.Free(symbolServer);
                symbolServer = null;
            }
        }
    }
}
