/*
 * Imports a Braritec project zip into the active Revit document. Execute stores the active UI
 * document and application, then runCommand calls one CMcConn through a fixed series of steps:
 * view check, level and zip choice, extraction, XML reading, then placement. A step that returns
 * false has already told the user; the chain stops there and the command reports Failed. Any
 * exception is written to the journal and reported with a generic message instead.
 */
using System;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Attributes;


namespace Welvidor.Braritec
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around the command, so the transactions and
    /// transaction group opened in CMcConn are the only ones.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CBraritecImportFile : IExternalCommand
    {
        private UIDocument m_uiDoc;
        private Autodesk.Revit.ApplicationServices.Application m_app;

        public virtual Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Must run before runCommand, which builds its CMcConn from the two fields set
                // here.
                initCommand(commandData);

                if (runCommand() == false)
                {
                    return Autodesk.Revit.UI.Result.Failed;
                }

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception e)
            {

                string m = "An unexpected error occurred during the command execution.\n" +
                "Please contact the provider for assistance.";

                // Revit shows this message to the user because Failed is returned just below.
                message = m;

                CJournal.WriteToJournal(commandData.Application.Application, e, m);
                return Autodesk.Revit.UI.Result.Failed;
            }

        }

        private void initCommand(ExternalCommandData commandData)
        {
            m_uiDoc = commandData.Application.ActiveUIDocument;
            m_app = commandData.Application.Application;
        }

        private bool runCommand()
        {
            // Every step reads state that an earlier step stored in this one instance (zip path,
            // level id, extracted file paths, parsed project), so the calls below cannot be
            // reordered.
            var mcConn = new CMcConn(m_app, m_uiDoc);

            /* Check for valid view */
            if (mcConn.CheckValidView() == false)
            {
                return false;
            }

            /* Select level and project file */
            if (mcConn.GetLevelAndProjectFile() == false)
            {
                return false;
            }

            /* Select import file */
            if (mcConn.SelectImportFile() == false)
            {
                return false;
            }

            /* Deserialize xml */
            if (mcConn.DeserializeXmlFile() == false)
            {
                return false;
            }

            /* Create felilies and install. */
            if (mcConn.CreateAndInstallFamilies() == false)
            {
                return false;
            }
            return true;
        }

    }
}
