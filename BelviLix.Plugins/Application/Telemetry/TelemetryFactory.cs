using BelviLix.Telemetry.Library;
using BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.Telemetry
{
    /// <summary>The plug-in's one telemetry client: created for the customer on first use, its events sent on close.</summary>
    public static class TelemetryFactory
    {
        private static TelemetryClient client;

        /// <summary>The client, made for the given customer (else the current one) on first use.</summary>
        public static TelemetryClient GetTelemetryClient(CustomerData customerData = null)
        {
            if (client == null)
            {
                customerData = customerData ?? CustomerData.CustomerSpecificData ?? new CustomerData();
                LibraryMain.Init();
                client = TelemetryClient.Create(customerData.ClientId ?? "<telemetry-client-id>", customerData.ClientKey ?? "<telemetry-client-secret>",
                    EnvironmentId.Production, 10, 10);
            }
            return client;
        }

        public static void CloseTelemetry()
        {
            client?.Close();
            client = null;
        }
    }
}
