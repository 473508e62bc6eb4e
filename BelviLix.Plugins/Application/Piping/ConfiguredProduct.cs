using System;
using System.Collections.Generic;
using System.IO;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Models.CustomerData;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Application
{
    /// <summary>The product the user configures in the configurator (the plug-in UI program): its selection file,
    /// the plug-in's own model XML of the product, and the files it names beside it.</summary>
    internal static class ConfiguredProduct
    {
        /// <summary>
        /// The product of kind T the user configures for the request (the configurator's address with the product
        /// kind and the values asked for), and the folder of its selection file; null when the configurator is
        /// cancelled.
        /// </summary>
        public static T Open<T>(string product, bool continueSession, out string folder, params (string Name, string Value)[] values) where T : class
        {
            folder = null;
            string address = CustomerData.CustomerSpecificData?.WebApplicationUrl + "?product=" + product;
            foreach (var (name, value) in values)
                address += "&" + name + "=" + Uri.EscapeDataString(value ?? string.Empty);

            string selection = new WebConnectorModule(new List<Type>()).OpenConfigurator(address, product + ".xml", continueSession, out bool? done);
            if (done != true || string.IsNullOrEmpty(selection) || !File.Exists(selection))
                return null;

            folder = Path.GetDirectoryName(selection);
            return CXmlSerializeUtils.DeserializeObject<T>(File.ReadAllText(selection), new Type[0]);
        }

        /// <summary>The file the selection names, in the selection's folder; null for none or when it is missing.</summary>
        public static string FilePath(string folder, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            string path = Path.Combine(folder, Path.GetFileName(fileName.Replace('\\', '/')));
            return File.Exists(path) ? path : null;
        }
    }
}
