using System;
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Application.Hood
{
    /// <summary>
    /// The kitchen hood plug-in: the hood the user configures in the configurator (the plug-in UI program), with
    /// the project's systems chosen for it, is handed to the platform's hood service to insert.
    /// </summary>
    public class HoodApplication : BasePluginApplication
    {
        /// <summary>The platform's hood service; one for the session (OnStartup sets it), shared by the
        /// application instances each command creates.</summary>
        public static HoodService HoodService { get; set; }

        /// <summary>
        /// The configurator is given the names of the systems of each list; the hood configured comes back with
        /// the names chosen, which pick the systems from the lists (their first, when the name is in none of
        /// them), and is inserted.
        /// </summary>
        public virtual void CommandInsert(List<BelviLixProjectSystem> supplySystems = null, List<BelviLixProjectSystem> extractSystems = null,
                                          List<BelviLixProjectSystem> drainageSystems = null, List<BelviLixProjectSystem> waterSystems = null)
        {
            try
            {
                Models.Hood.Hood hood = ConfiguredProduct.Open<Models.Hood.Hood>("hood", false, out string folder,
                    ("supply", Names(supplySystems)), ("extract", Names(extractSystems)),
                    ("drainage", Names(drainageSystems)), ("water", Names(waterSystems)));
                if (hood == null)
                    return;

                hood.DatabaseFileName = ConfiguredProduct.FilePath(folder, hood.DatabaseFileName) ?? string.Empty;
                hood.SupplySystem = Choose(supplySystems, hood.SupplySystemName);
                hood.ExtractSystem = Choose(extractSystems, hood.ExtractSystemName);
                hood.DrainageSystem = Choose(drainageSystems, hood.DrainageSystemName);
                hood.WaterSystem = Choose(waterSystems, hood.WaterSystemName);

                HoodService.InsertHood(hood);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        private static string Names(List<BelviLixProjectSystem> systems)
        {
            return string.Join("|", (systems ?? new List<BelviLixProjectSystem>()).Select(system => system.Name));
        }

        private static BelviLixProjectSystem Choose(List<BelviLixProjectSystem> systems, string name)
        {
            return systems?.FirstOrDefault(system => system.Name == name) ?? systems?.FirstOrDefault();
        }
    }
}
