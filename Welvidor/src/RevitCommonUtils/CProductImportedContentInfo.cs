/*
 * Carries the settings for importing one product's content: the content type, a native symbol
 * model pointer, a scale factor, a keep-text-readable flag, subcategory and injected file names,
 * and the product category. Most values are plain get/set properties; outside code can only read
 * the symbol pointer. Disposal follows the usual pattern: Dispose takes the managed branch and
 * suppresses finalization after explicit cleanup.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace Welvidor.RevitCommonUtils
{
    public partial class CProductImportedContentInfo : IDisposable
    {
        private ImportedContentType m_importedContentTypeId;
        public ImportedContentType importedContentTypeId
        {
            get { return m_importedContentTypeId; }
            set { m_importedContentTypeId = value; }
        }

        protected unsafe CMcSymbolModel* m_mcs2Dsymbol;
        public unsafe CMcSymbolModel* mcs2Dsymbol
        {
            get { return m_mcs2Dsymbol; }
        }

        private double m_mcsScaleFactor;
        public double mcsScaleFactor
        {
            get { return m_mcsScaleFactor; }
            set { m_mcsScaleFactor = value; }
        }

        private bool m_keepTextReadable;
        public bool isKeepTextReadable
        {
            get { return m_keepTextReadable; }
            set { m_keepTextReadable = value; }
        }

        protected string m_subCategoryName;
        public string subCategoryName
        {
            get { return m_subCategoryName; }
            set { m_subCategoryName = value; }
        }

        protected string m_injectedFilename;
        public string injectedFilename
        {
            get { return m_injectedFilename; }
            set { m_injectedFilename = value; }
        }

        protected BuiltInCategory m_productCategory;

        /// <summary>
        /// Virtual so a subclass can supply its own lookup; this version changes nothing and always
        /// reports false.
        /// </summary>
        virtual protected bool getImportedContentFilename()
        {
            bool retVal = false;

            return retVal;
        }

        /// <summary>
        /// Dispose runs the managed cleanup, which releases the native symbol model too; the
        /// finalizer path releases only the native part.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                DisposeManaged();
            else
                DisposeNative();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            // KeepAlive keeps the object reachable until Dispose has finished, so it cannot be
            // collected while cleanup is still running.
            GC.KeepAlive(this);
        }
    }
}
