/*
 * Validates Revit family files or loaded families and returns a COperationResult holding the
 * messages found, optionally appending each result to a log file. Both public ValidateFamily
 * methods obtain a family document, hand it to the document-level ValidateFamily overload, log the
 * result when a log exists, and close without saving only the documents they opened themselves.
 * Only the two-argument constructor creates a log.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
    public partial class RFAValidationManager
    {
        private Autodesk.Revit.ApplicationServices.Application m_app;
        private RFAValidationLog m_log;
        public RFAValidationManager(Autodesk.Revit.ApplicationServices.Application app, String logFilePath)
        {
            m_app = app;
            // m_app is set before the null check, but the throw still stops construction, so no
            // instance with a null application is returned.
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            if (logFilePath == null)
            {
                throw new ArgumentNullException("logFilePath");
            }
            m_log = new RFAValidationLog(logFilePath);
        }
        public RFAValidationManager(Autodesk.Revit.ApplicationServices.Application app)
        {
            m_app = app;
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            // Without a log path, ValidateFamily returns its results without writing them
            // anywhere.
            m_log = null; // while no logs
        }

        public COperationResult ValidateFamily(string RFAPath)
        {
            Document doc = null;
            COperationResult result = null;

            if (RFAPath == null)
            {
                throw new ArgumentNullException("RFAPath");
            }
            result = new COperationResult();

            doc = null;
            // Exceptions from opening, validating or logging are not caught here: the finally
            // closes any opened document, and then the exception leaves the method.
            try
            {
                doc = m_app.OpenDocumentFile(RFAPath);
                if (doc != null)
                {
                    ValidateFamily(doc, ref result);
                    if (m_log != null)
                    {
                        m_log.appendResult(RFAPath, result);
                    }
                }
                else
                {
                    // A null document is reported as an Error message with the path as its object
                    // id, and nothing is logged.
                    result.addMessage(COperationResultMessage.MessageType.Error, RFAPath, "Document open failed");
                }

            }
            finally
            {
                if (doc != null)
                {
                    // Closed with false so any change made during validation is discarded, then
                    // disposed to free the document.
                    doc.Close(false);
                    doc.Dispose();
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        public COperationResult ValidateFamily(Family family)
        {
            Document editDocument, familyDoc;
            COperationResult result = null;

            editDocument = null;
            familyDoc = null;
            if (family == null)
            {
                throw new ArgumentNullException("family");
            }
            result = new COperationResult();

            familyDoc = null;
            try
            {
                editDocument = null;
                // A family that already sits in a family document is validated in place; familyDoc
                // stays null, so the caller's document is not closed.
                if (family.Document.IsFamilyDocument)
                {
                    editDocument = family.Document;
                }
                else
                {
                    // EditFamily opens a separate family document; storing it in familyDoc makes
                    // the finally close it without saving.
                    editDocument = family.Document.EditFamily(family);
                    familyDoc = editDocument;
                }
                if (editDocument != null)
                {
                    ValidateFamily(editDocument, ref result);
                    if (m_log != null)
                    {
                        // The log entry here is keyed by family name rather than by a file path.
                        m_log.appendResult(family.Name, result);
                    }
                }
                else
                {
                    result.addMessage(COperationResultMessage.MessageType.Error, family.Name, "Edit family failed");
                }
            }
            finally
            {
                if (familyDoc != null)
                {
                    familyDoc.Close(false);
                    familyDoc.Dispose();
                }
            }
            GC.KeepAlive(this);
            return result;
        }
        QmodelGeometryBuildFalg m_qGeometryLevelForConversion;
        public QmodelGeometryBuildFalg qGeometryLevelForConversion
        {
            set { m_qGeometryLevelForConversion = value; }
            get { return m_qGeometryLevelForConversion; }
        }

        private void ValidateParameters(Document familyDocument, ref COperationResult result)
        {
            // Checks four required parameters and records one Error message per missing one,
            // continuing past each miss so all gaps are reported together.
            CParamDefs pDefs = null;
            pDefs = CParamDefs.instance(m_app);
            FamilyManager manager = familyDocument.FamilyManager;

            // Product
            if (manager.get_Parameter(pDefs.definition(CParamId.PartTypeId).name) == null)
            {
                result.addMessage(COperationResultMessage.MessageType.Error,pDefs.definition(CParamId.PartTypeId).name, "Parameter missing");
            }
            if (manager.get_Parameter(pDefs.definition(CParamId.ProductId).name) == null)
            {
                result.addMessage(COperationResultMessage.MessageType.Error,pDefs.definition(CParamId.ProductId).name, "Parameter missing");
            }
            if (manager.get_Parameter(pDefs.definition(CParamId.VersionID).name) == null)
            {
                result.addMessage(COperationResultMessage.MessageType.Error,pDefs.definition(CParamId.VersionID).name, "Parameter missing");
            }
            // The product code is looked up by its shared-parameter GUID and the other three by
            // definition name; the message still identifies it by name.
            Guid productCodeGUI = pDefs.definition(CSharedParamId.ProductCode).guid;
            if (manager.get_Parameter(productCodeGUI) == null)
            {
                result.addMessage(COperationResultMessage.MessageType.Error,pDefs.definition(CSharedParamId.ProductCode).name, "Parameter missing");
            }
            GC.KeepAlive(this);
        }
    }
}
