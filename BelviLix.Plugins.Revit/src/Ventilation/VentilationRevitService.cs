/*
 * Moves configured air devices between the plug-in and a Revit project. InsertAirDevice writes the
 * device to a temporary product database. It then either sends the device to the BelviLix data set
 * and collects the elements BelviLix places, or builds a family through a
 * RevitVentilationProductService. Reading back, GetActiveVariant matches an element's family type
 * name to a variant's product code, and CreateProductInstance turns the element into an instance
 * whose Id is the element's UniqueId. UpdateDevice and DeleteDevice find the element again by that
 * Id. Initialize must run before any method that touches the document or RevitApp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Services;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Ventilation
{
    /// <summary>
    /// The Revit side of the ventilation products: inserts a configured air device as a family (or into
    /// the BelviLix data set when Revit runs with BelviLix), reads placed devices back into product
    /// instances, and updates or deletes them.
    /// </summary>
    public class VentilationRevitService : VentilationService
    {
        /// <summary>
        /// Null until Initialize; every method that reads or changes the project dereferences it.
        /// </summary>
        private UIDocument uiDocument;
        /// <summary>
        /// Replaced by each CreateTempDatabase call; InsertAirDevice uses the latest one to delete
        /// the temporary database.
        /// </summary>
        private QPDManager databaseManager;

        public McRevApiClient McRevApi { get; set; }

        /// <summary>
        /// Null until Initialize; the catch in InsertAirDevice logs through it with ?., so nothing
        /// is logged while it is unset.
        /// </summary>
        protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }

        public VentilationRevitService(UIControlledApplication revitUiApplication) : base()
        {
            // The client is named after the customer's application, for example "X" becomes "X
            // (Ventilation)"; a null or empty name falls back to the fixed text.
            McRevApi = new McRevApiClient(!string.IsNullOrEmpty(CustomerData.CustomerSpecificData?.ApplicationName)
                                          ? CustomerData.CustomerSpecificData?.ApplicationName + " (Ventilation)"
                                          : "Ventilation plugin application");
            // The client is set up from the UIControlledApplication, before any document exists.
            McRevApi.Initialize(revitUiApplication);
        }

        /// <summary>
        /// Must be called before DeleteDevice, CreateProductInstance, UpdateDevice, InsertAirDevice
        /// or any other method that uses uiDocument or RevitApp.
        /// </summary>
        public void Initialize(Autodesk.Revit.ApplicationServices.Application revitApplication, UIDocument revitUiDocument)
        {
            RevitApp = revitApplication;
            uiDocument = revitUiDocument;
        }

        /// <summary>The device's product database as the temporary database the family creation and the data set read.</summary>
        public void CreateTempDatabase(ref AirDevice airDevice)
        {
            // A fresh manager each time; the database is closed at once, and InsertAirDevice later
            // removes it through DeleteDB with the device's QpdTempFileName.
            databaseManager = new QPDManager();
            databaseManager.OpenTempDb(ref airDevice);
            databaseManager.CloseDB();
        }

        /// <summary>With BelviLix and its data set dialog in use, the devices go to the BelviLix data set.</summary>
        public void AddProductsToDataSet(List<AirDevice> airDevices)
        {
            // Same condition as the branch in InsertAirDevice; when it does not hold, nothing is
            // added and no error is raised.
            if (!(PlatformSettings.Get().IsRevitWithMc && CustomerData.CustomerSpecificData.UseBelviLixDataSetDialog))
                return;

            foreach (AirDevice airDevice in airDevices)
            {
                var productItemId = airDevice.ID;
                // Each device sends its in-memory product database, its class id converted to the
                // QPD server id, its device type and its data set dialog properties.
                var result = McRevApi.AddProductToDataset(airDevice.QpdMemoryStream, airDevice.ClassId.ToQpdSrvClassId(), airDevice.DeviceType,
                                                          ref productItemId, BelviLixMgr.GetDatasetDialogProperties(airDevice));
                result.VerifyBelviLixApiResult("Add product to dataset.");
            }
        }

        /// <summary>The instance's own additional properties become the variant's instance properties (stored on the placed instance).</summary>
        public void CopyAdditionalParamFromInstanceToVariant(ProductInstance productInstance, AirDevice airDevice)
        {
            // Returns without changes when the variant is not found, the instance is not an
            // AirDeviceInstance, or it has no additional properties.
            var variant = airDevice.GetVariantById(productInstance.VariantId);
            if (variant == null || !(productInstance is AirDeviceInstance deviceInstance) || deviceInstance.AdditionalProperties == null)
                return;

            // Each property is rebuilt as a new KeyValueItem, and the variant's whole list is
            // replaced, not merged.
            variant.AdditionalInstanceProperties = deviceInstance.AdditionalProperties.ConvertAll(param => new KeyValueItem
            {
                Guid = param.Guid,
                Item = param.Item,
                Shared = param.Shared,
                Value = param.Value,
                Visible = param.Visible
            });
        }

        /// <summary>Deletes the placed instance; false when it is not in the project.</summary>
        public bool DeleteDevice(ProductInstance productInstance)
        {
            // A null instance or empty Id returns false without touching the document; the Id is
            // the element's UniqueId, which GetElement accepts.
            Element element = string.IsNullOrEmpty(productInstance?.Id) ? null : uiDocument.Document.GetElement(productInstance.Id);
            if (element == null)
                return false;

            // Revit allows document changes only inside a started transaction, so the deletion
            // gets its own.
            using (Transaction transaction = new Transaction(uiDocument.Document, "Delete air device"))
            {
                transaction.Start();
                RevitUtils.DeleteFamilyInstance(uiDocument, element.Id);
                transaction.Commit();
            }
            return true;
        }

        /// <summary>The variant whose family type the element is (types are named by the variant's product code).</summary>
        public AirDeviceVariant GetActiveVariant(AirDevice airDevice, Element element)
        {
            // A non-family element gives a null type name; null variants are skipped, and with
            // duplicate product codes the first variant wins.
            string typeName = (element as FamilyInstance)?.Symbol.Name;
            return airDevice.Variants.Find(variant => variant != null && variant.ProductCodeAll == typeName);
        }

        /// <summary>
        /// The placed element as a product instance of the variant: position in mm (Z the offset from its
        /// level), orientation, duct system, airflow and pressure drop; a climate beam also its powers and
        /// pipe systems.
        /// </summary>
        public ProductInstance CreateProductInstance(Element element, AirDevice airDevice, AirDeviceVariant variant)
        {
            var familyInstance = element as FamilyInstance;
            if (familyInstance == null || variant == null)
                return null;

            // A ClimateBeam device gets a ClimateBeamInstance so that the beam branch below
            // applies.
            var instance = airDevice is ClimateBeam ? new ClimateBeamInstance() : new AirDeviceInstance();
            // An element without a point location is read as standing at the origin.
            XYZ point = (familyInstance.Location as LocationPoint)?.Point ?? XYZ.Zero;
            XYZ pointMm = RevitUtils.PointToMillimeters(point);
            double offset = familyInstance.GetOffset(out bool hasOffset);
            Transform transform = familyInstance.GetTransform();

            instance.Id = familyInstance.UniqueId;
            instance.ProductId = airDevice.ID;
            instance.VariantId = variant.ID;
            // X and Y are the location in millimetres; Z is the value from GetOffset when the
            // element has one, else the point's Z in millimetres.
            instance.Position = new Point3D(pointMm.X, pointMm.Y, hasOffset ? offset : pointMm.Z);
            // Direction is the instance's local X axis and Normal its local Z axis, both taken
            // from its transform.
            instance.Direction = new Vector3D(transform.BasisX.X, transform.BasisX.Y, transform.BasisX.Z);
            instance.Normal = new Vector3D(transform.BasisZ.X, transform.BasisZ.Y, transform.BasisZ.Z);
            instance.SystemId = GetDuctSystemId(familyInstance);
            double airFlow = familyInstance.GetAirFlow(out bool hasFlow);
            // The airflow read from the element wins when present; otherwise the variant's value
            // is used, as for pressure drop, LockDp and the additional properties.
            instance.AirFlow = hasFlow ? (float)airFlow : variant.AirFlow;
            instance.PressureDrop = variant.PressureDrop;
            instance.LockDp = variant.LockDp;
            instance.AdditionalProperties = variant.AdditionalProperties;

            if (instance is ClimateBeamInstance beamInstance && variant is ClimateBeamVariant beamVariant)
            {
                beamInstance.HeatingPower = beamVariant.HeatingPower;
                beamInstance.CoolingPower = beamVariant.CoolingPower;
                // Each of the four pipe systems is looked up separately in the document with its
                // own code.
                beamInstance.HeatingSystem = RevitSystemsService.GetPipeSystem(uiDocument.Document, familyInstance, 331);
                beamInstance.CoolingSystem = RevitSystemsService.GetPipeSystem(uiDocument.Document, familyInstance, 341);
                beamInstance.HeatingRetSystem = RevitSystemsService.GetPipeSystem(uiDocument.Document, familyInstance, 361);
                beamInstance.CoolinRetSystem = RevitSystemsService.GetPipeSystem(uiDocument.Document, familyInstance, 371);
            }

            return instance;
        }

        /// <summary>
        /// A terminal made from the BelviLix product database (no plug-in data on its family) as an air
        /// device of one variant, when the customer supports such products; null otherwise.
        /// </summary>
        public AirDevice HandleMcDatabaseProduct(FamilyInstance familyInstance)
        {
            // Customers without this support never get database products back as devices.
            if (!CustomerData.CustomerSpecificData.SupportMcDatabaseProducts)
                return null;

            var parameters = new CElementParameters(familyInstance.Symbol);
            var manufacturer = string.Empty;
            var partClassId = 0;
            // Both the part type id and the manufacturer must be readable from the type's
            // parameters, or the element is not treated as a database product.
            if (!parameters.tryGetValue("magiPartTypeId", ref partClassId) || !parameters.tryGetValue("Manufacturer", ref manufacturer))
                return null;

            var classId = partClassId.ToQpdDictionaryClassId();
            // The manufacturer and class must be on the customer's supported list.
            if (!CustomerData.CustomerSpecificData.IsDbProductSupportedByPlugin(manufacturer, classId))
                return null;

            // The airflow is used even when the element reports none.
            double airFlow = familyInstance.GetAirFlow(out _);
            // The device is identified by the family name and its single variant by the type name,
            // so GetActiveVariant later finds that variant from the element's type.
            var device = new AirDevice
            {
                ID = familyInstance.Symbol.FamilyName,
                ProductCodeAll = familyInstance.Symbol.FamilyName,
                ClassId = (uint)classId
            };
            device.Variants.Add(new AirDeviceVariant { ID = familyInstance.Symbol.Name, ProductCodeAll = familyInstance.Symbol.Name, AirFlow = (float)airFlow });
            return device;
        }

        /// <summary>
        /// The placed instance takes the new instance's variant (family type), airflow, pressure drop and
        /// duct system.
        /// </summary>
        public override bool UpdateDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice)
        {
            // The element is found by the UniqueId stored in the original instance; if it is
            // missing, nothing changes and the result is false.
            var familyInstance = string.IsNullOrEmpty(origInst?.Id) ? null : uiDocument.Document.GetElement(origInst.Id) as FamilyInstance;
            if (familyInstance == null)
                return false;

            // The group wraps the service's transactions and the type change; Assimilate merges
            // them into one undo step, and any exception rolls all of it back and returns false.
            using (TransactionGroup group = new TransactionGroup(uiDocument.Document, "Update air device"))
            {
                group.Start();
                try
                {
                    var productService = CreateProductService(newDevice, newInst, familyInstance);
                    string statusMsg = string.Empty;
                    // The family type for the new variant is obtained and its family parameters
                    // are written before the instance is switched to it.
                    var symbol = productService.GetFamilySymbol(ref statusMsg);
                    productService.SetFamilyParams();

                    // The type changes only when it differs; an inactive type is activated first,
                    // as Revit requires before an instance can use it.
                    if (familyInstance.Symbol.Id != symbol.Id)
                    {
                        using (Transaction transaction = new Transaction(uiDocument.Document, "Change air device type"))
                        {
                            transaction.Start();
                            if (!symbol.IsActive)
                                symbol.Activate();
                            familyInstance.ChangeTypeId(symbol.Id);
                            transaction.Commit();
                        }
                    }

                    // Done on the same newDevice the product service was built with, before the
                    // instance parameters are written.
                    CopyAdditionalParamFromInstanceToVariant(newInst, newDevice);
                    productService.SetFamilyInstanceParams();
                    // An empty SystemId leaves the instance's system connections as they are.
                    if (!string.IsNullOrEmpty(newInst.SystemId))
                        productService.SetFamilyInstanceSystems();

                    group.Assimilate();
                    return true;
                }
                catch (Exception)
                {
                    group.RollBack();
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts the configured device: into the BelviLix data set (BelviLix places it) when Revit runs
        /// with BelviLix and its data set dialog, else as a family whose instances the user places.
        /// </summary>
        public override string InsertAirDevice(AirDevice airDevice, bool withVariants = false, string familyName = null, string systemId = null, bool oneInstanceOnly = false)
        {
            try
            {
                // A given system id is applied only to the selected variant.
                if (!string.IsNullOrEmpty(systemId))
                    airDevice.GetSelectedVariant().SystemId = systemId;
                // Only the selected variant becomes a family type, unless all chosen variants are inserted.
                if (!withVariants)
                    airDevice.Variants.ForEach(variant => variant.IncludeInProject = variant.ID == airDevice.GetSelectedVariantId());

                CreateTempDatabase(ref airDevice);

                // The same condition as in AddProductsToDataSet selects the BelviLix path.
                bool success = PlatformSettings.Get().IsRevitWithMc && CustomerData.CustomerSpecificData.UseBelviLixDataSetDialog
                    ? ProductToBelviLix(airDevice, familyName)
                    : ProductToRevit(airDevice, withVariants, familyName, oneInstanceOnly);

                // The temporary database is removed after either path returns.
                databaseManager.DeleteDB(airDevice.QpdTempFileName);
                // Success returns the selected variant's product code; failure returns null, and
                // so does an exception, after its message is written to the journal.
                return success ? airDevice.GetSelectedVariantProductCodeAll() : null;
            }
            catch (Exception e)
            {
                RevitApp?.WriteJournalComment("Insert air device: " + e.Message, false);
                return null;
            }
        }

        /// <summary>
        /// The heating and cooling service is used only when both the device and the instance are
        /// climate beam types; familyInstance is passed when an existing placement is updated.
        /// </summary>
        private RevitVentilationProductService CreateProductService(AirDevice airDevice, AirDeviceInstance instance, FamilyInstance familyInstance = null)
        {
            if (airDevice is ClimateBeam climateBeam && instance is ClimateBeamInstance beamInstance)
                return new RevitHeatCoolVentilationProductService(CustomerSpecificData.ApplicationName, RevitApp, uiDocument, climateBeam, beamInstance, string.Empty, familyInstance);
            return new RevitVentilationProductService(CustomerSpecificData.ApplicationName, RevitApp, uiDocument, airDevice, instance, string.Empty, familyInstance);
        }

        private bool ProductToRevit(AirDevice airDevice, bool withVariants, string familyName, bool oneInstanceOnly)
        {
            // The service type is chosen from the device alone here, since there is no instance
            // yet.
            var productService = airDevice is ClimateBeam climateBeam
                ? new RevitHeatCoolVentilationProductService(RevitApp, uiDocument, climateBeam, familyName)
                : new RevitVentilationProductService(RevitApp, uiDocument, airDevice, familyName);

            string statusMsg = string.Empty;
            // With variants, every variant marked for inclusion is added as a type; otherwise only
            // the selected one is. oneInstanceOnly is passed on to both calls.
            return withVariants
                ? productService.AddProductWithVariants(airDevice, ref statusMsg, oneInstanceOnly)
                : productService.AddProduct(out statusMsg, oneInstanceOnly);
        }

        /// <summary>
        /// The device goes to the BelviLix data set and BelviLix places it; the instances it places are
        /// collected by a DynamicModelUpdater and get the product's family parameters.
        /// </summary>
        private bool ProductToBelviLix(AirDevice airDevice, string familyName)
        {
            // Passed by ref; whatever id comes back is used to start the installation and as the
            // fallback family name.
            var productItemId = airDevice.ID;
            var result = McRevApi.AddProductToDataset(airDevice.QpdMemoryStream, airDevice.ClassId.ToQpdSrvClassId(), airDevice.DeviceType,
                                                      ref productItemId, BelviLixMgr.GetDatasetDialogProperties(airDevice));
            if (!result.VerifyBelviLixApiResult("Add product to dataset."))
                return false;

            // The updater is registered before the installation starts so that the elements
            // BelviLix places are collected; the finally block unregisters it on every exit,
            // including a failed check.
            DynamicModelUpdater modelUpdater = null;
            try
            {
                modelUpdater = new DynamicModelUpdater(uiDocument.Application.ActiveAddInId);
                // It listens only to the Revit category derived from the device's class id.
                modelUpdater.Register(uiDocument.Document, airDevice.ClassId.ToBuiltInCategory());

                result = McRevApi.StartProductInstallation(airDevice.ClassId.ToQpdSrvClassId(), productItemId, airDevice.GetSelectedVariantId());
                if (!result.VerifyBelviLixApiResult("Start product installation."))
                    return false;

                // Without a given family name, the data set's product item id is used.
                var productService = new RevitVentilationProductService(RevitApp, uiDocument, airDevice, familyName ?? productItemId);
                foreach (var familyInstance in modelUpdater.GetCollectedElements().OfType<FamilyInstance>())
                {
                    // The family name is set for each collected element before its family
                    // parameters are written with that element's category.
                    productService.FamilyName = familyInstance.Symbol.FamilyName;
                    productService.SetFamilyParams(familyInstance.Symbol.BuiltInCategoryValue());
                }
            }
            finally
            {
                modelUpdater?.UnRegister();
            }
            return true;
        }

        /// <summary>The supply or return air system of the element's first such duct connector; empty when none.</summary>
        private static string GetDuctSystemId(FamilyInstance familyInstance)
        {
            // A null MEPModel or ConnectorManager gives no connector; only HVAC connectors that
            // belong to a supply or return air system count, and the first one wins.
            var connector = familyInstance.MEPModel?.ConnectorManager?.Connectors.Cast<Connector>()
                .FirstOrDefault(c => c.Domain == Domain.DomainHvac && c.MEPSystem != null &&
                                     (c.DuctSystemType == DuctSystemType.SupplyAir || c.DuctSystemType == DuctSystemType.ReturnAir));
            // The system's UniqueId is returned, or an empty string when there is none, which
            // UpdateDevice reads as "leave the systems alone".
            return connector?.MEPSystem?.UniqueId ?? string.Empty;
        }
    }
}
