using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Models.Provision;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Application.Provision
{
    /// <summary>
    /// The fire-seal command: the provisions for void the user picks (ProvisionService) go to the configurator,
    /// and the fire-seal products it gives are placed in them.
    /// </summary>
    public abstract class ProvisionApplication : BasePluginApplication
    {
        /// <summary>The configurator's answer: the fire-seal products as XML.</summary>
        public const string ProductsDataFileName = "provision-products.xml";

        /// <summary>
        /// The host's service, made when the host starts the application; shared with the application objects
        /// that the commands make.
        /// </summary>
        public static ProvisionService ProvisionService { get; set; }

        /// <summary>Picking no provision changes nothing; showDialog: the result is told in a message.</summary>
        public virtual void CommandInsert(bool showDialog = true, bool selectSingle = false)
        {
            try
            {
                ProvisionForVoids provisions = ProvisionService.GetProvisions(selectSingle);
                if (provisions == null || provisions.Count == 0)
                    return;

                ProvisionProducts products = SelectProducts(provisions);
                if (products == null)
                    return;
                ProvisionService.InsertProvisionProducts(selectSingle, provisions, products, showDialog);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// The configurator's fire-seal products for the provisions (their ids in the address); null when the user
        /// closes it. The family files it names are the ones beside its answer.
        /// </summary>
        protected ProvisionProducts SelectProducts(ProvisionForVoids provisions)
        {
            string address = CustomerData.WebApplicationUrl + "?provisions=" +
                             string.Join(",", provisions.Select(provision => Uri.EscapeDataString(provision.UniqueId)));
            string answerFile = new WebConnectorModule(new List<Type>()).OpenConfigurator(address, ProductsDataFileName, false, out bool? done);
            if (done != true || answerFile == null)
                return null;

            ProvisionProducts products;
            using (var reader = new StreamReader(answerFile))
                products = (ProvisionProducts)new XmlSerializer(typeof(ProvisionProducts)).Deserialize(reader);
            foreach (FamilyInfo familyInfo in products.FamilyInfo.Where(info => !string.IsNullOrEmpty(info.FilePath)))
                familyInfo.FilePath = Path.Combine(Path.GetDirectoryName(answerFile), Path.GetFileName(familyInfo.FilePath));
            return products;
        }
    }
}
