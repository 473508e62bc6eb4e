using System;
using System.Collections.Generic;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.TalneFen.ConnectionModule
{
    /// <summary>
    /// The connector to the TalneFen dimensioning software: the same run through the plug-in UI program
    /// and its selection XML as the DorsaNia one. TalneFen's add-in names its runs InsertAHU and
    /// UpdateAHU; the web application is asked for a new unit or to open the one sent.
    /// </summary>
    public class TalneFenWebConnectorModule : WebConnectorModule
    {
        public TalneFenWebConnectorModule(List<Type> knownTypes)
            : base(knownTypes)
        {
        }

        public override AhuProject OpenDimensioningSoftware(AhuProject projectIn, ConnectionMode mode, out bool? retVal,
            string specialName = "", string specialValue = "", string downloadExtension = ".xml")
        {
            var webMode = mode == ConnectionMode.UpdateAHU ? ConnectionMode.Open : mode == ConnectionMode.InsertAHU ? ConnectionMode.New : mode;
            return base.OpenDimensioningSoftware(projectIn, webMode, out retVal, specialName, specialValue, downloadExtension);
        }
    }
}
