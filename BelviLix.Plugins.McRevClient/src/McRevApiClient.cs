/*
 * Gives the plugin one set of BelviLix calls that work across API versions V1 to V5. Initialize
 * hooks two Revit application events so the first to fire registers a McAccessServer with the
 * external service; when the host grants access, that server fills the static ApiAccess and
 * ApiVersion. Each public call then switches on ApiVersion, casts the shared access object to the
 * matching versioned interface and forwards the call, returning the API result as an int.
 * Arguments a version does not accept are dropped for that version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using Welvidor.BelviLix.API;
using Welvidor.BelviLix.API.V1;
using Welvidor.BelviLix.API.V2;
using Welvidor.BelviLix.API.V3;
using Welvidor.BelviLix.API.V4;
using Welvidor.BelviLix.API.V5;

namespace BelviLix.Plugins.McRevClient
{
    public class McRevApiClient
    {
        /// <summary>
        /// Returned by GetDataset when the active API version has no dataset call, that is V1 and
        /// V2.
        /// </summary>
        public const Int32 ApiNotSupported = -1;
        /// <summary>
        /// Set by McAccessServer when access is granted; it stays 0 until then, and any value not
        /// matched by a case, 0 included, selects the V5 branch in each dispatcher.
        /// </summary>
        public static int ApiVersion { get; set; }
        /// <summary>
        /// Typed as object so one property can hold any versioned access interface; the AccessV1 to
        /// AccessV5 properties below cast it.
        /// </summary>
        public static object ApiAccess { get; set; }
        public static bool ApiAccessGranted { get; set; } = false;
        public static int Version { get; set; }

        /// <summary>
        /// Each view uses as, so it is null when the stored object does not implement that
        /// version's interface.
        /// </summary>
        private Welvidor.BelviLix.API.V1.IApiAccess AccessV1 => ApiAccess as Welvidor.BelviLix.API.V1.IApiAccess;
        private Welvidor.BelviLix.API.V2.IApiAccess AccessV2 => ApiAccess as Welvidor.BelviLix.API.V2.IApiAccess;
        private Welvidor.BelviLix.API.V3.IApiAccess AccessV3 => ApiAccess as Welvidor.BelviLix.API.V3.IApiAccess;
        private Welvidor.BelviLix.API.V4.IApiAccess AccessV4 => ApiAccess as Welvidor.BelviLix.API.V4.IApiAccess;
        private Welvidor.BelviLix.API.V5.IApiAccess AccessV5 => ApiAccess as Welvidor.BelviLix.API.V5.IApiAccess;

        private readonly string appName;
        /// <summary>
        /// Per instance, unlike the static API state; guards against registering twice when both
        /// events fire.
        /// </summary>
        private bool registered;

        public McRevApiClient(string appName)
        {
            this.appName = appName;
        }

        /// <summary>
        /// Subscribes to both ApplicationInitialized and DocumentOpened, and registration happens
        /// in whichever handler runs first; the handlers stay subscribed and later return at once.
        /// </summary>
        public void Initialize(UIControlledApplication application)
        {
            application.ControlledApplication.ApplicationInitialized += delegate (object sender,
                ApplicationInitializedEventArgs args)
            {
                if (registered)
                {
                    return;
                }
                else
                {
                    RegisterToMcRevApi();
                    // The flag is set even when RegisterToMcRevApi found no service and returned
                    // early, so registration is not retried.
                    registered = true;
                }

            };

            application.ControlledApplication.DocumentOpened += delegate (object sender,
                DocumentOpenedEventArgs args)
            {
                if (registered)
                {
                    return;
                }
                else
                {
                    RegisterToMcRevApi();
                    registered = true;
                }
            };

        }

        /// <summary>
        /// productId is passed by ref through to the API call at every version; xmlAttributes and
        /// hideDialog are forwarded only for V4 and later and ignored below that.
        /// </summary>
        public int AddProductToDataset(MemoryStream qpdFile, int productClass, string deviceType, ref string productId, string xmlAttributes = "", bool hideDialog = false)
        {
            switch (ApiVersion)
            {
                case Constants.IApiVersion1:
                    return AddProductToDatasetV1(qpdFile, productClass, deviceType, ref productId);
                case Constants.IApiVersion2:
                    return AddProductToDatasetV2(qpdFile, productClass, deviceType, ref productId);
                case Constants.IApiVersion3:
                    return AddProductToDatasetV3(qpdFile, productClass, deviceType, ref productId);
                case Constants.IApiVersion4:
                    return AddProductToDatasetV4(qpdFile, productClass, deviceType, ref productId, xmlAttributes, hideDialog);
                default:
                    return AddProductToDatasetV5(qpdFile, productClass, deviceType, ref productId, xmlAttributes, hideDialog);
            }

        }


        /// <summary>
        /// variantId is forwarded from V4 on and preDefinedProperties only for V5; familyName goes
        /// to the API's id parameter.
        /// </summary>
        public int StartProductInstallation(int productClass, string familyName, string variantId = "", string preDefinedProperties ="")
        {
            switch (ApiVersion)
            {
                case Constants.IApiVersion1:
                    return StartProductInstallationV1(productClass, familyName);
                case Constants.IApiVersion2:
                    return StartProductInstallationV2(productClass, familyName);
                case Constants.IApiVersion3:
                    return StartProductInstallationV3(productClass, familyName);
                case Constants.IApiVersion4:
                    return StartProductInstallationV4(productClass, familyName, variantId);
                default:
                    return StartProductInstallationV5(productClass, familyName, variantId, preDefinedProperties);
            }

        }

        /// <summary>
        /// dataSetStream is passed by ref through to the API; V1 and V2 return ApiNotSupported
        /// without calling anything.
        /// </summary>
        public int GetDataset(ref MemoryStream dataSetStream)
        {
            switch (ApiVersion)
            {
                case Constants.IApiVersion1:
                case Constants.IApiVersion2:
                    return ApiNotSupported;
                case Constants.IApiVersion3:
                    return GetDatasetV3(ref dataSetStream);
                case Constants.IApiVersion4:
                    return GetDatasetV4(ref dataSetStream);
                default:
                    return GetDatasetV5(ref dataSetStream);

            }
        }

        private int GetDatasetV3(ref MemoryStream dataSetStream)
        {
            // The API's result is cast to int so it can be checked with
            // McRevApiUtils.VerifyBelviLixApiResult.
            return (int) AccessV3.Api.ProjectManagement.GetDataset(ref dataSetStream);
        }

        private int GetDatasetV4(ref MemoryStream dataSetStream)
        {
            return (int)AccessV4.Api.ProjectManagement.GetDataset(ref dataSetStream);
        }

        private int GetDatasetV5(ref MemoryStream dataSetStream)
        {
            return (int)AccessV5.Api.ProjectManagement.GetDataset(ref dataSetStream);
        }


        /// <summary>
        /// V1 to V3 take the same four arguments; only the interface view differs.
        /// </summary>
        private int AddProductToDatasetV1(MemoryStream qpdFile, int productClass, string deviceType, ref string productId)
        {
            return (int)AccessV1.Api.ProductManagement.AddProductToDataset(qpdFile, productClass, deviceType, ref productId);
        }

        private int AddProductToDatasetV2(MemoryStream qpdFile, int productClass, string deviceType, ref string productId)
        {
            return (int)AccessV2.Api.ProductManagement.AddProductToDataset(qpdFile, productClass, deviceType, ref productId);
        }


        private int AddProductToDatasetV3(MemoryStream qpdFile, int productClass, string deviceType, ref string productId)
        {
            return (int)AccessV3.Api.ProductManagement.AddProductToDataset(qpdFile, productClass, deviceType, ref productId);
        }

        private int AddProductToDatasetV4(MemoryStream qpdFile, int productClass, string deviceType, ref string productId, string xmlAttributes, bool hideDialog)
        {
            return (int)AccessV4.Api.ProductManagement.AddProductToDataset(qpdFile, productClass, deviceType, ref productId, xmlAttributes, hideDialog);
        }

        private int AddProductToDatasetV5(MemoryStream qpdFile, int productClass, string deviceType, ref string productId, string xmlAttributes, bool hideDialog)
        {
            return (int)AccessV5.Api.ProductManagement.AddProductToDataset(qpdFile, productClass, deviceType, ref productId, xmlAttributes, hideDialog);
        }

        private int StartProductInstallationV1(int productClass, string id)
        {
            return (int)AccessV1.Api.ProductManagement.StartProductInstallation(productClass, id);
        }

        private int StartProductInstallationV2(int productClass, string id)
        {
            return (int)AccessV2.Api.ProductManagement.StartProductInstallation(productClass, id);
        }

        private int StartProductInstallationV3(int productClass, string id)
        {
            return (int)AccessV3.Api.ProductManagement.StartProductInstallation(productClass, id);
        }

        private int StartProductInstallationV4(int productClass, string id, string variantId)
        {
            return (int)AccessV4.Api.ProductManagement.StartProductInstallation(productClass, id, variantId);
        }

        private int StartProductInstallationV5(int productClass, string id, string variantId, string preDefinedProperties)
        {
            return (int)AccessV5.Api.ProductManagement.StartProductInstallation(productClass, id, variantId, preDefinedProperties);
        }


        /// <summary>
        /// Finds the external service by the fixed id also returned by McAccessServer.GetServiceId,
        /// adds a new server, and makes it active alongside the servers already active.
        /// </summary>
        private void RegisterToMcRevApi()
        {
            var serviceId = new ExternalServiceId(new Guid("CB418246-BE6C-4B5A-83CF-397F4BD706E7"));

            var server = ExternalServiceRegistry.GetService(serviceId) as MultiServerService;

            // Returns quietly when the service is missing or is not a MultiServerService, leaving
            // the API state unset.
            if (server == null)
            {
                return;
            }

            // A fresh Guid is generated on each call; because McAccessServer keeps Id in a static
            // field, this also becomes the Id of any earlier instance.
            var access = new McAccessServer { Id = Guid.NewGuid(), AppName = appName };
            server.AddServer(access);
            // The current active list is extended rather than replaced, so other servers stay
            // active.
            IList<Guid> actives = server.GetActiveServerIds();
            actives.Add(access.Id);
            server.SetActiveServers(actives);
        }

    }
}
