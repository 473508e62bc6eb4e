using System.Collections.Generic;
using BelviLix.Plugins.Models.Provision;

namespace BelviLix.Plugins.Services
{
    /// <summary>
    /// What the provision application needs from the host program: the provisions for void the user picks, the
    /// fire-seal products placed in them, and the provisions kept on placed products.
    /// </summary>
    public abstract class ProvisionService
    {
        /// <summary>The provisions pre-selected or picked; null when none.</summary>
        public abstract ProvisionForVoids GetProvisions(bool selectSingle = false);

        /// <summary>Places the products in their provisions; the families and types placed (empty on failure).</summary>
        public abstract Dictionary<string, string> InsertProvisionProducts(bool singleOnly, ProvisionForVoids provisionForVoids, ProvisionProducts provisionProducts, bool showDialog = true);

        /// <summary>The provisions kept (under dataKey) on the manufacturer's placed products, with their families.</summary>
        public abstract Dictionary<ProvisionForVoid, string> GetProvisionsFromProducts(string manufacturerName, string dataKey);

        /// <summary>Shows the element in the model.</summary>
        public abstract void ActivateProvisionObject(string id);
    }
}
