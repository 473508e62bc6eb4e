using System.Collections.Generic;
using System.Xml.Serialization;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// One size/configuration of an air device: design airflow (l/s), pressure drop (Pa), the duct
    /// system it serves and the additional type and instance properties written to the family.
    /// </summary>
    [XmlInclude(typeof(ClimateBeamVariant))]
    [XmlInclude(typeof(FanCoilVariant))]
    public class AirDeviceVariant : ProductVariant
    {
        public float AirFlow { get; set; }
        public float PressureDrop { get; set; }
        /// <summary>The pressure drop is locked (not adjusted by the duct sizing).</summary>
        public bool LockDp { get; set; }
        public string SystemId { get; set; }
        public string GeometryModelParams { get; set; }
        public string DataConnectorDescription { get; set; }
        public ElectConnDimData ElectConnData { get; set; }
        public List<KeyValueItem> AdditionalProperties { get; set; } = new List<KeyValueItem>();
        public List<KeyValueItem> AdditionalInstanceProperties { get; set; } = new List<KeyValueItem>();

        /// <summary>To be made a family type of the project (chosen in the configurator or the insert view).</summary>
        public bool IncludeInProject { get; set; }

        public bool AddToProject() => IncludeInProject;
    }
}
