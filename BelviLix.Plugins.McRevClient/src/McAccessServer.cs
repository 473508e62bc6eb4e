/*
 * Acts as the Revit external server through which the BelviLix host hands this plugin its API
 * access object. McRevApiClient creates and registers it, and the host then calls OnAccessGranted
 * or OnAccessDenied. On success the access object, a granted flag and the detected API version are
 * written into McRevApiClient's static properties, which every later client call reads. The
 * server's identity is kept in a static field, so all instances report the same Id.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.DB.ExternalService;
using Welvidor.BelviLix.API;
using Welvidor.BelviLix.API.V1;
using Welvidor.BelviLix.API.V1.Client;

namespace BelviLix.Plugins.McRevClient
{
    public class McAccessServer : IApiAccessServer, IApiVersionDependent, IExternalServer
    {
        public Guid Id
        {
            get { return serverGuid; }
            set { serverGuid = value; }
        }
        public string AppName { get; set; }


        /// <summary>
        /// Static, so setting Id on any instance changes the Id every instance reports, including
        /// through GetServerId.
        /// </summary>
        private static Guid serverGuid;

        public Guid ApiVersionRequired => new Guid("6D088A4B-641A-4236-BEA5-ECF57A89CF82");

        /// <summary>
        /// Publishes the granted access to McRevApiClient's statics; nothing is stored on this
        /// instance.
        /// </summary>
        public void OnAccessGranted(IApiAccess api)
        {
            McRevApiClient.ApiAccess = api;
            McRevApiClient.ApiAccessGranted = true;
            SetApiVersion(api);
        }

        /// <summary>
        /// Only informs the user with a message box; no state changes, so ApiAccessGranted keeps
        /// its previous value.
        /// </summary>
        public void OnAccessDenied(ApiAccessFailureCode errorCode)
        {
            switch (errorCode)
            {
                case ApiAccessFailureCode.ERROR_AppVersionMissmatch:
                    MessageBox.Show("McRevClient: incompatible BelviLix version.");
                    break;
                case ApiAccessFailureCode.ERROR_ApiInitializationFailed:
                    MessageBox.Show("McRevClient: invalid BelviLix server configuration.");
                    break;
                case ApiAccessFailureCode.ERROR_InternalError_RecurringApiRequest:
                    MessageBox.Show("McRevClient: recurring api request.");
                    break;
                default:
                    MessageBox.Show("McRevClient: access denied.");
                    break;
            }
        }

        public string GetDescription()
        {
            return "MCREV API Server for " + AppName;
        }

        public string GetName()
        {
            return "MCREV API Server for " + AppName;
        }

        public Guid GetServerId()
        {
            return serverGuid;
        }

        /// <summary>
        /// This is the same GUID that RegisterToMcRevApi uses to find the service this server is
        /// added to.
        /// </summary>
        public ExternalServiceId GetServiceId()
        {
            return new ExternalServiceId(new Guid("CB418246-BE6C-4B5A-83CF-397F4BD706E7"));
        }

        public string GetVendorId()
        {
            return "MAGI";
        }

        /// <summary>
        /// Finds the highest API version among the interfaces the access object implements. For
        /// example, an interface named Welvidor.BelviLix.API.V4.IApiAccess gives "V4.IApiAccess",
        /// then "V4", and finally 4.
        /// </summary>
        private void SetApiVersion(IApiAccess api)
        {
            var version = 0;
            int minRevitVersion;
            var t = api.GetType();
            Type[] interfaces = t.GetInterfaces();

            foreach (Type i in interfaces)
            {
                if (string.IsNullOrEmpty(i.FullName))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(i.FullName) && i.FullName.Contains("Welvidor.BelviLix.API."))
                {
                    var main = i.FullName.Substring(i.FullName.IndexOf(("Welvidor.BelviLix.API."), StringComparison.InvariantCulture) + "Welvidor.BelviLix.API.".Length);

                    // Case is normalised before the leading V is trimmed, so a lowercase v is
                    // stripped too.
                    int apiVersion = int.Parse(main.Substring(0, main.IndexOf('.')).ToUpper().TrimStart('V'));
                    // Keeps the largest version seen, so the order of the interfaces does not
                    // matter.
                    if (version == 0 || apiVersion > version)
                    {
                        version = apiVersion;
                    }
                }
            }

            // If BelviLixVersion is not numeric, TryParse leaves the value at 0 and no exception is
            // thrown.
            int.TryParse(api.Info.BelviLixVersion, out minRevitVersion);


            // When the host reports BelviLix version 210, a V3 interface is treated as V2, so V2
            // calls are made even though V3 is exposed.
            if (version == Constants.IApiVersion3 && minRevitVersion == 210)
            {
                version = Constants.IApiVersion2;
            }

            McRevApiClient.ApiVersion = version;

            // Version holds the parsed BelviLix version, or 0 when it was not numeric.
            McRevApiClient.Version = minRevitVersion;

        }
    }
}
