/*
 * Turns an XML family request into a Revit family symbol loaded into the project. The constructor
 * only stores the application, project and request stream and takes a temporary file path.
 * CreateFamily then runs the steps in order: it parses the stream into m_xmlParser and copies the
 * request's QPD file to the temporary path. It opens that copy with the DDQ dictionary into a
 * local CQbase and builds the product family from the request's class and product id. It then
 * applies the model parameters and build flags and creates the family in one transaction. Every
 * helper queries the shared m_xmlParser, so they only work after openXmlForRead succeeded. Dispose
 * or the finalizer disposes the parser and deletes the temporary copy.
 */
using Autodesk.Revit.DB;
using Welvidor;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitCommonUtils.Trace;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Welvidor.RevitCommonUtils
{
    public class CPluginFamilyCreator : IDisposable
    {
        private Autodesk.Revit.ApplicationServices.Application m_app;
        private Document m_project;
        private Stream m_xmlStream;
        private CXmlParser m_xmlParser;
        /// <summary>
        /// QpdUtils.openQb opens this copy rather than the request's own QPD file, and
        /// ReleaseResources deletes it; openQb sets it to null after a failed copy, which skips
        /// that delete.
        /// </summary>
        private string m_tempQpdPath;

        public unsafe CPluginFamilyCreator(Autodesk.Revit.ApplicationServices.Application application, Document project, Stream xmlStream)
        {
            m_app = application;
            m_project = project;
            m_xmlStream = xmlStream;
            m_xmlParser = new CXmlParser();
            // The path is taken here, before any request is read, so ReleaseResources knows it
            // even when CreateFamily fails early.
            m_tempQpdPath = StaticUtils.getTempFileName();
        }

        /// <summary>
        /// Shared by both dispose paths; a failing delete, for example of a file still held open,
        /// is traced rather than thrown.
        /// </summary>
        private void ReleaseResources()
        {
            Exception error = null;
            if (m_xmlParser != null)
            {
                CXmlParser parser = m_xmlParser;
                if (parser != null)
                {
                    parser.Dispose();
                }
            }
            if (m_tempQpdPath != null)
            {
                try
                {
                    File.Delete(m_tempQpdPath);
                }
                catch (Exception e)
                {
                    error = e;
                    StaticUtils.traceError(m_app, error.Message);
                }
            }
        }

        /// <summary>
        /// Returns true without change when the request has no //QModelParams tag or an empty one,
        /// so a missing tag means no override; otherwise the product family's own
        /// overrideQModelParams decides.
        /// </summary>
        private unsafe bool overrideQModelParams(CQbase* qb, CProductFamily productFamily)
        {
            string value = null;
            value = "";
            if (!m_xmlParser.queryStringValue("//QModelParams", ref value))
            {
                return true;
            }
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            return productFamily.overrideQModelParams(qb, value);
        }

        /// <summary>
        /// Always returns true: when either //CatalogueMode or //RemoveInvisibleGeometry is
        /// missing, the family keeps its flags and geomBuildFlagsIntializedToCAT stays unset. With
        /// both present, 1 and 1 give DropAllNotExistingItems, 0 and 1 give the raw value 6, and
        /// every other pair, such as 1 and 0 or 2 and 1, gives DropAllCatUserItems.
        /// </summary>
        private bool overrideQModelBuildFlags(CProductFamily productFamily)
        {
            int catalogueMode = 0;
            int removeInvisible = 0;

            if (!m_xmlParser.queryIntValue("//CatalogueMode", ref catalogueMode))
            {
                return true;
            }
            if (!m_xmlParser.queryIntValue("//RemoveInvisibleGeometry", ref removeInvisible))
            {
                return true;
            }
            if (((catalogueMode == 1) && (removeInvisible == 1)))
            {
                productFamily.qGeometryLevelForConversion = QmodelGeometryBuildFalg.DropAllNotExistingItems;
            }
            else if (((catalogueMode == 0) && (removeInvisible == 1)))
            {
                productFamily.qGeometryLevelForConversion = (QmodelGeometryBuildFalg)6;
            }
            else
            {
                productFamily.qGeometryLevelForConversion = QmodelGeometryBuildFalg.DropAllCatUserItems;
            }
            productFamily.geomBuildFlagsIntializedToCAT = true;
            return true;
        }

        /// <summary>
        /// Requires all three tags //QPD/Filename, //DDQ/Filename and //TemplateFolder, tracing and
        /// returning false on the first missing one; the template folder goes back to CreateFamily
        /// through the ref parameter for CFamilyCreator.
        /// </summary>
        private unsafe bool openQb(ref string templateFolder, CQbase* qb)
        {
            Exception e = null;
            string value = null;
            string ddqPath = null;
            value = "";
            ddqPath = "";
            if (!m_xmlParser.queryStringValue("//QPD/Filename", ref value))
            {
                StaticUtils.traceError(m_app, "qpd file path missing from XML");
                return false;
            }
            if (!m_xmlParser.queryStringValue("//DDQ/Filename", ref ddqPath))
            {
                StaticUtils.traceError(m_app, "ddq file path missing from XML");
                return false;
            }
            if (!m_xmlParser.queryStringValue("//TemplateFolder", ref templateFolder))
            {
                StaticUtils.traceError(m_app, "Template folder missing from XML");
                return false;
            }
            try
            {
                File.Copy(value, m_tempQpdPath, true);
            }
            catch (Exception ex)
            {
                e = ex;
                StaticUtils.traceError(m_app, e.Message);
                this.m_tempQpdPath = null;
                return false;
            }
            if (!QpdUtils.openQb(qb, ddqPath, this.m_tempQpdPath, true))
            {
                StaticUtils.traceError(m_app, "Open Qb failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when neither //QPDClass/Id nor //QPDClass/Name can be read, when
        /// //ProductID is missing, or when CProductFamily.createProductFamily gives no family; the
        /// class name is only consulted when the id query fails.
        /// </summary>
        private unsafe CProductFamily createProductFamily(CQbase* qb)
        {
            CProductFamily family = null;
            CRadiatorFamily radiatorFamily = null;
            CDuctComponentFamily ductFamily = null;
            string productId = null;
            int value = 0;
            string rfaName = null;
            string familyName = null;
            string symbolRfaName = null;
            string templateFolder = null;
            string className = null;
            productId = "";
            rfaName = "";
            familyName = "";
            symbolRfaName = "";
            templateFolder = "";
            className = "";
            if (!m_xmlParser.queryIntValue("//QPDClass/Id", ref value))
            {
                if (!m_xmlParser.queryStringValue("//QPDClass/Name", ref className))
                {
                    return null;
                }
                value = QpdUtils.partClassNameToId(className);
            }
            if (!m_xmlParser.queryStringValue("//ProductID", ref productId))
            {
                return null;
            }
            if (m_xmlParser.queryStringValue("//RfaName", ref rfaName))
            {
                StaticUtils.RemoveIllegalRfaCharacters(ref rfaName);
            }
            // The family name is the product id with characters illegal in Revit names removed,
            // while the rfa name has its own cleanup and stays empty when //RfaName is absent.
            familyName = productId;
            StaticUtils.RemoveIllegalRevitCharacters(ref familyName);
            m_xmlParser.queryStringValue("//TemplateFolder", ref templateFolder);
            m_xmlParser.queryStringValue("//SymbolRfaName", ref symbolRfaName);
            // Only a non-empty symbol name is joined to the template folder with a backslash, for
            // example Templates and Symbol.rfa give Templates\Symbol.rfa; an empty one is passed
            // on empty.
            if (!string.IsNullOrEmpty(symbolRfaName))
            {
                symbolRfaName = templateFolder + @"\" + symbolRfaName;
            }

            family = CProductFamily.createProductFamily(qb, value, productId, 0, 0, rfaName, familyName, symbolRfaName, null, null);
            if (family == null)
            {
                return null;
            }

            int width = 0;
            m_xmlParser.queryIntValue("//ProductSize/Width", ref width);
            // Sizes are only applied for a width above zero. A duct component with a positive
            // height becomes width by height, otherwise round with the width as diameter; a
            // radiator takes the width as length and the height as is, even zero. The exact type
            // test skips subclasses, and in an unchecked context the short casts wrap values above
            // 32767, for example 40000 becomes -25536.
            if (width > 0)
            {
                int height = 0;
                m_xmlParser.queryIntValue("//ProductSize/Height", ref height);

                if (family.GetType() == typeof(CDuctComponentFamily))
                {
                    ductFamily = (CDuctComponentFamily)family;
                    if (height > 0)
                    {
                        CDuctSize.setSize(ductFamily.ductSize, (short) width, (short) height);
                    }
                    else
                    {
                        CDuctSize.setRoundDiameter(ductFamily.ductSize, (short) width);
                    }
                }
                else if (family.GetType() == typeof(CRadiatorFamily))
                {
                    radiatorFamily = (CRadiatorFamily)family;
                    radiatorFamily.length = (short) width;
                    radiatorFamily.height = (short) height;
                }

            }
            return family;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Stops the finalizer from running ReleaseResources a second time after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }

        ~CPluginFamilyCreator()
        {
            this.Dispose(false);
        }

        private void DisposeManaged()
        {
            this.ReleaseResources();
        }

        /// <summary>
        /// Builds the family the XML request describes: parses the request (m_xmlStream by m_xmlParser),
        /// opens its product database into a CQbase of its own (openQb, which also gives the template folder),
        /// makes the product family (createProductFamily), applies //QModelParams (overrideQModelParams) and
        /// the build flags (overrideQModelBuildFlags), and builds and loads it with
        /// CFamilyCreator.CreateFamily(product family, transaction) in a transaction "Create family" of
        /// m_project, setting the request's parameter values on the symbol (setSymbolParameters). The new
        /// FamilySymbol; null when a step fails (traced; the transaction is rolled back).
        /// </summary>
        public unsafe FamilySymbol CreateFamily()
        {
            if (!m_xmlParser.openXmlForRead(m_xmlStream))
            {
                StaticUtils.traceError(m_app, "CPluginFamilyCreator: the request is no XML: " + m_xmlParser.errorDesc());
                return null;
            }
            // The database handle is a local passed by address, so the product family and the
            // CFamilyCreator, which receive that pointer, are both disposed by the using blocks
            // before this method returns.
            CQbase qb = default(CQbase);
            string templateFolder = "";
            if (!openQb(ref templateFolder, &qb))
            {
                return null;
            }
            // The using disposes the product family on every return, the failure returns included.
            using (CProductFamily productFamily = createProductFamily(&qb))
            {
                if (productFamily == null)
                {
                    string productId = "";
                    m_xmlParser.queryStringValue("//ProductID", ref productId);
                    StaticUtils.traceError(m_app, "CPluginFamilyCreator: no product family of the product '" + productId + "' in the product database");
                    return null;
                }
                // Short-circuit order: the build flags are only applied after the model parameters
                // were accepted.
                if (!overrideQModelParams(&qb, productFamily) || !overrideQModelBuildFlags(productFamily))
                {
                    StaticUtils.traceError(m_app, "CPluginFamilyCreator: the request's QModelParams do not fit the product " + productFamily.productId);
                    return null;
                }
                using (CFamilyCreator creator = new CFamilyCreator(m_app, m_project, templateFolder, &qb, "Consolas", 1.161))
                using (Transaction transaction = new Transaction(m_project, "Create family"))
                {
                    transaction.Start();
                    FamilySymbol symbol = creator.CreateFamily(productFamily, transaction);
                    if (symbol == null)
                    {
                        // Rolling back drops whatever the failed creation left in the project
                        // before null is returned.
                        transaction.RollBack();
                        return null;
                    }
                    // The request's parameter values are set before Commit, so the symbol and its
                    // values are committed together.
                    creator.setSymbolParameters(symbol, m_xmlParser);
                    transaction.Commit();
                    return symbol;
                }
            }
        }
    }
}
