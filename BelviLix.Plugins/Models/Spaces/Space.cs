using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// A room as the configurator sees it: design airflows (l/s) and loads (W), heights (mm), the
    /// outline and the products in it.
    /// </summary>
    public class Space
    {
        /// <summary>Unique id of the MEP space; empty for an outline drawn with lines.</summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public double SupplyAirFlow { get; set; }
        public double ExtractAirflow { get; set; }
        public double CoolingDemand { get; set; }
        public double HeatingDemand { get; set; }
        public double Height { get; set; }
        public double CeilingHeight { get; set; }
        public List<SpaceCurve> Curves { get; set; } = new List<SpaceCurve>();
        public List<ProductInstance> ProductInstances { get; set; } = new List<ProductInstance>();
        /// <summary>The host's level object the space stands on (not sent to the configurator).</summary>
        [XmlIgnore]
        public object Level { get; set; }
    }

    /// <summary>One edge of a space outline, in mm.</summary>
    public class SpaceCurve
    {
        public string Type { get; set; }
        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }
    }

    public class Spaces : List<Space>
    {
    }

    /// <summary>A level with its spaces.</summary>
    public class Floor
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public Spaces SpaceList { get; set; } = new Spaces();
    }

    /// <summary>What goes to the configurator and comes back: the spaces (or floors) and the air devices in them.</summary>
    public class SpaceProject
    {
        public Spaces SpaceList { get; set; } = new Spaces();
        public List<Floor> Floors { get; set; } = new List<Floor>();
        public List<Ventilation.AirDevice> AirDevices { get; set; } = new List<Ventilation.AirDevice>();
        /// <summary>The settings the rooms already have (null when none are stored).</summary>
        public RoomSettings RoomSettings { get; set; }
    }
}
