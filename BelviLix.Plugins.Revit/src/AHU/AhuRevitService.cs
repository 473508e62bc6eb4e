/*
 * Sets up the AHU service for Revit. The constructor creates the McRev API client and initializes
 * it with the UI application. The client is named after the customer's application name, so "X"
 * becomes "X (AHU)", or gets a fixed fallback name when none is set. RevitApp and the stored UI
 * document stay null until Initialize is called.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Services;
using Autodesk.Revit.UI.Selection;

namespace BelviLix.Plugins.Revit.AHU
{
    public class AhuRevitService : AhuService
    {
        private UIDocument uiDocument;

        public AhuRevitService(UIControlledApplication revitUiApplication)
        {
            McRevApi =
             new McRevApiClient(string.IsNullOrEmpty(CustomerData.CustomerSpecificData?.ApplicationName) ? "AHU plugin application" : $"{CustomerData.CustomerSpecificData?.ApplicationName} (AHU)");
            McRevApi.Initialize(revitUiApplication);
        }
        #region Properties

        public McRevApiClient McRevApi { get; set; }
        protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }

        #endregion

        public void Initialize(Autodesk.Revit.ApplicationServices.Application revitApplication, UIDocument revitUiDocument)
        {
            RevitApp = revitApplication;
            uiDocument = revitUiDocument;
        }
    }
}
