using BelviLix.Telemetry.Library;
using BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.Telemetry
{
    /// <summary>The plug-in's one telemetry client: created for the customer on first use, its events sent on close.</summary>
    public static class TelemetryFactory
    {
        private static TelemetryClient client;

        public static TelemetryClient GetTelemetryClient(CustomerData customerData)
        {
            if (client == null)
            {
                LibraryMain.Init();
                client = TelemetryClient.Create(customerData.ClientId ?? customerData.ApplicationName, customerData.ClientKey,
                    EnvironmentId.Production, 100, 1000);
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
