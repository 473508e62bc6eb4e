using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Models.Hood
{
    /// <summary>
    /// A kitchen hood as the configurator gives it: its frame (mm), its modules with their extract and supply
    /// devices, and the product database of those devices (DatabaseFileName).
    /// </summary>
    public class Hood
    {
        public string ProductCode { get; set; } = string.Empty;

        /// <summary>The height of the frame's bottom above the level, and of the devices' top (mm).</summary>
        public double BottomOffset { get; set; }

        public double TopOffset { get; set; }

        /// <summary>The frame's outer size (mm), its width with the extensions at both ends.</summary>
        public int WidthWithExtensions { get; set; }

        public int Depth { get; set; }

        public int Height { get; set; }

        public List<HoodModule> HoodModules { get; set; } = new List<HoodModule>();

        /// <summary>The product database (QPD) of the modules' devices that came with the hood.</summary>
        public string DatabaseFileName { get; set; } = string.Empty;

        public bool DatabaseExistent => !string.IsNullOrEmpty(DatabaseFileName) && File.Exists(DatabaseFileName);

        /// <summary>The temporary product database the devices are made from (QPDManager.OpenTempDb).</summary>
        [XmlIgnore]
        public string QpdTempFileName { get; set; }

        /// <summary>The Q-models of the extract and supply devices (QPDManager.CopyHoodRecords).</summary>
        [XmlIgnore]
        public MemoryStream ExtractModelStream { get; set; }

        [XmlIgnore]
        public MemoryStream SupplyModelStream { get; set; }

        /// <summary>The names of the project's systems the user chose for the hood ("Not selected" or none for no
        /// system).</summary>
        public string SupplySystemName { get; set; } = string.Empty;

        public string ExtractSystemName { get; set; } = string.Empty;

        public string DrainageSystemName { get; set; } = string.Empty;

        public string WaterSystemName { get; set; } = string.Empty;

        /// <summary>The systems the user chose for the hood's devices and connections.</summary>
        [XmlIgnore]
        public BelviLixProjectSystem ExtractSystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem SupplySystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem DrainageSystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem WaterSystem { get; set; }
    }

    /// <summary>A module of a hood: its extract device (and supply device) at its position along the frame.</summary>
    public class HoodModule
    {
        /// <summary>The product code the module's device families are named by.</summary>
        public string ProductCodeAddin { get; set; } = string.Empty;

        /// <summary>The distance of the module's devices from the frame's origin along its width (mm).</summary>
        public int Position { get; set; }

        /// <summary>The Q-model variable values of the devices ("name=value;…").</summary>
        public string QModelParameters { get; set; } = string.Empty;

        public string ExtractDeviceId { get; set; } = string.Empty;

        public double ExtractAirFlow { get; set; }

        public string SupplyDeviceId { get; set; } = string.Empty;

        public double SupplyAirFlow { get; set; }

        public bool HasSupplyDevice => !string.IsNullOrEmpty(SupplyDeviceId);
    }
}
