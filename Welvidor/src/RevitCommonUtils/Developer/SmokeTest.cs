/*
 * A manual-transaction Revit command that creates one request's family twice and then lets the
 * user place an instance of each result. Cancelling the file dialog returns Cancelled. If either
 * creation fails, the command returns Failed with a message and places nothing. A family from the
 * first pass stays committed in that case, because each pass commits in its own transaction.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace Welvidor.RevitCommonUtils.Developer
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SmokeTest : IExternalCommand
    {
        public SmokeTest()
        {
        }

        /// <summary>
        /// Smoke test of the product-family creation: asks for a family request file (the
        /// CreateFamily XML the add-ins hand to CPluginFamilyCreator), creates the family of its
        /// product through both entry points, the plug-in request (CPluginFamilyCreator) and the
        /// product settings of the product services (CFamilyCreator with the request's product
        /// database, dictionary and product id, as an rfa of its own), and lets the user place one
        /// instance of each.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Family requests (*.xml)|*.xml";
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return Result.Cancelled;
            }

            List<FamilySymbol> symbols = new List<FamilySymbol>();
            // The stream and the plug-in creator are disposed, and its temporary QPD copy deleted,
            // before the second pass reads the same request.
            using (FileStream stream = File.OpenRead(dialog.FileName))
            using (CPluginFamilyCreator pluginCreator = new CPluginFamilyCreator(app, uiDoc.Document, stream))
            {
                FamilySymbol symbol = pluginCreator.CreateFamily();
                if (symbol == null)
                {
                    message = "The family of the request could not be created.";
                    return Result.Failed;
                }
                symbols.Add(symbol);
            }

            string qpd = "";
            string ddq = "";
            string productId = "";
            string templateFolder = "";
            // The request is parsed again by file name and no query result is checked, so a
            // missing tag leaves its string empty; an empty QPD path makes File.ReadAllBytes
            // throw.
            using (CXmlParser request = new CXmlParser())
            {
                request.openXmlForRead(dialog.FileName);
                request.queryStringValue("//QPD/Filename", ref qpd);
                request.queryStringValue("//DDQ/Filename", ref ddq);
                request.queryStringValue("//ProductID", ref productId);
                request.queryStringValue("//TemplateFolder", ref templateFolder);
            }
            using (MemoryStream qb = new MemoryStream(File.ReadAllBytes(qpd)))
            using (CProductDataSettings settings = new CProductDataSettings())
            using (CFamilyCreator creator = new CFamilyCreator(app, uiDoc.Document, templateFolder, "Consolas", 1.161))
            using (Transaction transaction = new Transaction(uiDoc.Document, "Create family"))
            {
                settings.SourceQb = qb;
                settings.Dictionary = ddq;
                settings.ProductID = productId;
                // The suffix keeps this rfa name apart from the first pass, for example product id
                // P1 gives "P1 (product settings)".
                settings.RfaName = productId + " (product settings)";
                transaction.Start();
                FamilySymbol symbol = null;
                COperationResult result = creator.CreateFamily(settings, transaction, ref symbol);
                // Only the Failed result type rolls back; every other result type is committed and
                // its symbol added.
                if (result.result == COperationResult.ResultType.Failed)
                {
                    transaction.RollBack();
                    message = result.resultDescription;
                    return Result.Failed;
                }
                transaction.Commit();
                symbols.Add(symbol);
            }

            foreach (FamilySymbol symbol in symbols)
            {
                // Each collected symbol gets its own CInstanceCreator, in creation order, the
                // plug-in family first.
                new CInstanceCreator(app, uiDoc, symbol).placeInstances(true);
            }
            return Result.Succeeded;
        }
    }
}
