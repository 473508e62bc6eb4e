using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.Spaces;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// A placed (or to be placed) product in a space: its variant, position (mm) and orientation, the
    /// system it serves and what the configurator asks to do with it.
    /// </summary>
    [XmlInclude(typeof(AirDeviceInstance))]
    [XmlInclude(typeof(ClimateBeamInstance))]
    public class ProductInstance
    {
        public enum OperationType
        {
            None,
            Insert,
            Update,
            Replace,
            Delete
        }

        /// <summary>Unique id of the family instance in the project; empty for a new instance.</summary>
        public string Id { get; set; } = string.Empty;
        /// <summary>Id of the product (device) the instance is a variant of.</summary>
        public string ProductId { get; set; }
        public string VariantId { get; set; }
        public Point3D Position { get; set; }
        public Vector3D Direction { get; set; } = new Vector3D(1, 0, 0);
        public Vector3D Normal { get; set; } = new Vector3D(0, 0, 1);
        public string SystemId { get; set; }
        public OperationType Operation { get; set; }
        /// <summary>Confirmed by the user in the insert view.</summary>
        public bool CanExecuteOperation { get; set; }
    }
}
