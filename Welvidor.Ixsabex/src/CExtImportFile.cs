using System.Diagnostics;
using System.Windows.Forms;
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Welvidor.RevitCommonUtils;
using Autodesk.Revit.DB.ExtensibleStorage;
namespace Welvidor.Ixsabex
{
	/// <summary>
	/// Manual regeneration and manual transactions: any model change made by this command must open
	/// its own transaction.
	/// </summary>
	[Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	public class CExtImportFile : IExternalCommand
	{	
		// private members
		private Autodesk.Revit.UI.UIDocument m_uiDoc;
		private Autodesk.Revit.ApplicationServices.Application m_app; 


		/// <summary>
		/// Entry point of the import command. Writes the exception details to the journal
		/// and returns Failed when something unexpected happens.
		/// </summary>
		public virtual Result Execute (ExternalCommandData commandData,
		                       ref string message,
		                       ElementSet elements)
		{
			// Only assigned in the catch block; the try block always returns directly.
			Result result;
			try {
				initCommand(commandData);

				// Each step shows its own message before returning false, so a false result maps
				// to Failed without setting the message.
				if (!runCommand())
					return Autodesk.Revit.UI.Result.Failed;
				
				return Autodesk.Revit.UI.Result.Succeeded;
			}
			catch (Exception ex) {				
				// Shown to the user, while the exception type, text and stack trace go to the
				// journal below.
				message = "An unexpected error occurred during the command execution.\nPlease contact the provider for assistance.";				
				string newLine = "\n\r";
				commandData.Application.Application.WriteJournalComment ( newLine +"Novagg BelviLix Cloud Plugin for Revit"+ " exception:"+newLine+ ex.GetType().Namespace+ "::" + ex.GetType().Name+ "\n\r" +
				                                                          ex.Message+ "\n\r" + ex.StackTrace, true);
				result = Autodesk.Revit.UI.Result.Failed;
			}
			return result;
		}

		/// <summary>
		/// sets private members from exteternal command data
		/// </summary>
		/// <param name="commandData"></param>
		private void initCommand(ExternalCommandData commandData){
			// Must run before runCommand, which reads both members.
			m_uiDoc = commandData.Application.ActiveUIDocument;
			m_app = commandData.Application.Application;
		}				

		/// <summary>
		/// Method called to run the command to start the command processing
		/// </summary>
		private bool runCommand(){

			// The using block runs Dispose even on an early return, which deletes the temp copy of
			// the file and closes telemetry.
			using ( CMcConn McConn = new CMcConn() )
			{

				// The view is checked first, so the user is not asked for a file that could not be
				// placed anyway.
				if ( ! McConn.checkValidView ( m_uiDoc ) )
					return false;
				
				if ( ! McConn.initialize () )
					return false;
				
				if ( ! McConn.selectImportFile () )
					return false;
				
				if ( ! McConn.createAndInstallFamily ( m_uiDoc,  m_app) )
					return false;
				
			}

			return true;			
		}
	}
}
