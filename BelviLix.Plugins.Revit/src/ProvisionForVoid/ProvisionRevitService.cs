/*
 * Handles the Revit side of the provision-for-void workflow: choosing provision instances,
 * inserting fire seal products for them, mapping placed products back to their provisions and
 * showing an element. Initialize must run first, because the other members read the UI application
 * or active document it stores. Selection prefers instances the user has already selected and
 * otherwise prompts in the view; the provision data is then read through a provision reader.
 * Insertion is delegated to a products service, whose result is either returned directly or
 * reported in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Provision;
using BelviLix.Plugins.Revit.Filters;
using BelviLix.Plugins.Services;
using Newtonsoft.Json;
using Windows = System.Windows;

namespace BelviLix.Plugins.Revit.ProvisionForVoid
{
    public class ProvisionRevitService : ProvisionService
    {
        #region Properties

        protected UIApplication RevitUiApp { get; set; }
        protected UIDocument RevitUiDoc { get; set; }

        #endregion Properties

        #region Public methods

        public void Initialize(UIApplication revitUiApp)
        {
            this.RevitUiApp = revitUiApp;
            RevitUiDoc = revitUiApp.ActiveUIDocument;
        }

        #region ProvisionHandler

        public override ProvisionForVoids GetProvisions(bool selectSingle = false)
        {
            var provisionReader = new ProvisionReader(RevitUiApp);
            if (provisionReader.PreSelectedInstances(out var provisionForVoidInstances))
            {
                // Pre-selection takes precedence over prompting; with selectSingle, more than one
                // pre-selected instance causes a throw.
                if (selectSingle && provisionForVoidInstances.Count > 1) throw new Exception("Only single pre-selected provision for void instance is allowed.");
            }
            else
            {
                var caption = CustomerSpecificData.ApplicationNameAndVersion;
                // With no usable pre-selection the user picks in the view, limited by
                // ProvisionFilter; pressing ESC leaves the list as PreSelectedInstances returned
                // it.
                if (selectSingle)
                {
                    var element = RevitUtils.SelectSingle(RevitUiDoc, new ProvisionFilter(), caption, "Select single provision for void instance, cancel selection with ESC button",
                        out var isCancelled);
                    if (!isCancelled) provisionForVoidInstances.Add(element as FamilyInstance);
                }
                else
                {
                    var elements = RevitUtils.SelectSingleOrMultiple(RevitUiDoc, new ProvisionFilter(), caption, "Select single or multiple provision for void instances, cancel selection with ESC button",
                        out var isCancelled);
                    // A multiple selection replaces the list, and elements that are not family
                    // instances become null entries.
                    if (!isCancelled) provisionForVoidInstances = elements.Select(element => element as FamilyInstance).ToList();
                }
            }

            // Null, rather than empty data, is returned when nothing was chosen.
            return provisionForVoidInstances.Any() ? provisionReader.ReadProvisionData(provisionForVoidInstances) : null;
        }

        #endregion ProvisionHandler

        #region Insert

        public override Dictionary<string, string> InsertProvisionProducts(bool singleOnly, ProvisionForVoids provisionForVoids, ProvisionProducts provisionProducts, bool showDialog = true)
        {
            // In single mode, more than one product is rejected before anything is inserted.
            if (singleOnly && provisionProducts.Count > 1) throw new Exception("Only single product is allowed to be inserted");

            // The tracker list is handed to the products service and is not read again here.
            var materialTracker = new List<string>();
            var revitProducts = new RevitProvisionProductsService(RevitUiApp, provisionProducts, materialTracker);
            // AddProducts reports success, the product count, a result dictionary and an error
            // text in one call.
            var isSuccess = revitProducts.AddProducts(provisionForVoids, CustomerSpecificData.XRecordApplicationName, out var products, out var dictionary, out var errorMessage);

            // Without a dialog, the dictionary is returned even when insertion failed.
            if (!showDialog) return dictionary;

            var caption = CustomerSpecificData.ApplicationNameAndVersion;
            if (isSuccess)
            {
                // A count of 1 gives "product"; 0, 2 or more give "products".
                var productsOrProduct = products == 1 ? "product" : "products";
                var message = $"Fire seal {productsOrProduct} inserted to project and model.";
                Windows.MessageBox.Show(message, caption,
                    Windows.MessageBoxButton.OK, Windows.MessageBoxImage.Information);
                return dictionary;
            }
            else
            {
                var productsOrProduct = products == 1 ? "product" : "products";
                var message = $"Fire seal {productsOrProduct} insert failed.{Environment.NewLine}{errorMessage}";
                Windows.MessageBox.Show(message, caption, 
                    Windows.MessageBoxButton.OK, Windows.MessageBoxImage.Stop);
                // On failure with a dialog, the caller gets an empty dictionary instead of the
                // partial result.
                return new Dictionary<string, string>();
            }
        }

        #endregion Insert

        public override Dictionary<BelviLix.Plugins.Models.Provision.ProvisionForVoid, string> GetProvisionsFromProducts(string manufacturerName, string dataKey)
        {
            try
            {
                // Only generic model instances for the given manufacturer are scanned.
                var provisionProductInstances = RevitUtils.GetFamilyInstancesByCategoryAndManufacturer(RevitUiDoc, BuiltInCategory.OST_GenericModel, manufacturerName);
                var productProvisions = new Dictionary<BelviLix.Plugins.Models.Provision.ProvisionForVoid, string>();
                foreach (var instance in provisionProductInstances)
                {
                    try
                    {
                        // The metadata stored under dataKey is deserialized as provision JSON; a
                        // read or parse error skips only this instance.
                        var metaData = instance.GetMetaData(dataKey);
                        var provision = JsonConvert.DeserializeObject<BelviLix.Plugins.Models.Provision.ProvisionForVoid>(metaData);
                        var familyName = string.Empty;
                        // Elements that are not family instances map to an empty family name.
                        if (instance is FamilyInstance familyInstance) familyName = familyInstance.Symbol.Family.Name;
                        // Add throws on a duplicate key; that instance is then skipped and the
                        // entries gathered so far are kept.
                        productProvisions.Add(provision, familyName);
                    }
                    catch
                    {
                    }
                }

                return productProvisions;
            }
            catch
            {
                // A failure in the scan itself yields an empty map.
                return new Dictionary<BelviLix.Plugins.Models.Provision.ProvisionForVoid, string>();
            }
        }

        public override void ActivateProvisionObject(string id)
        {
            // The id is passed unchanged to ShowElement on the stored UI document.
            RevitUiDoc.ShowElement(id);
        }

        #endregion Public methods
    }
}
