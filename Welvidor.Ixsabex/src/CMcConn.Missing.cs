using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Ixsabex
{
	public partial class CMcConn
	{
		/// <summary>
		/// Creates the families of the units in the selected file and loads them, lets the user
		/// place one instance of each, offers to attach their duct connectors to the project's
		/// systems and sends one telemetry event per placed unit. Shows its own message on
		/// failure.
		/// </summary>
		public bool createAndInstallFamily(UIDocument uiDoc, Autodesk.Revit.ApplicationServices.Application app)
		{
			List<FamilySymbol> symbols;
			using (CAhuFamilyCreator familyCreator = new CAhuFamilyCreator(app, uiDoc.Document, m_templateFolder, m_xmlFilePath))
			{
				symbols = familyCreator.CreateFamilies();
			}
			if (symbols.Count == 0)
			{
				System.Windows.Forms.MessageBox.Show("Air handling unit families could not be created from the file", belviLix_Revit_Plugin_Name, MessageBoxButtons.OK);
				return false;
			}

			NewClient();
			List<Element> instances = new List<Element>();
			foreach (FamilySymbol symbol in symbols)
			{
				List<Element> placed = new CInstanceCreator(app, uiDoc, symbol).placeInstances(true);
				if (placed.Count == 0)
				{
					continue;
				}
				instances.AddRange(placed);
				string productCode = "";
				string productId = "";
				using (CElementParameters symbolParams = new CElementParameters(symbol))
				{
					symbolParams.tryGetValue(CSharedParamId.ProductCode, ref productCode);
					symbolParams.tryGetValue(CSharedParamId.ProductId, ref productId);
				}
				AddTelemetryEvent(uiDoc, productId, productCode);
			}

			using (CAhuSystems systems = new CAhuSystems(uiDoc.Document, instances))
			{
				systems.readSystems();
				if (systems.supplySystems.Count + systems.outdoorSystems.Count + systems.extractSystems.Count + systems.exhaustSystems.Count > 0)
				{
					using (CAhuSystemDialog dialog = new CAhuSystemDialog("Select systems", null))
					{
						dialog.init(systems);
						if (dialog.ShowDialog() == DialogResult.OK && !systems.setSystems(systems))
						{
							System.Windows.Forms.MessageBox.Show("The air handling unit could not be connected to the selected systems", belviLix_Revit_Plugin_Name, MessageBoxButtons.OK);
						}
					}
				}
			}
			SendEvents();
			return true;
		}
	}
}
