namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// A connection node placed with a main device (supply or return air plenum connection): its class
    /// id, connection size (mm) and airflow (l/s).
    /// </summary>
    public class AdditionalVentilationDevice
    {
        public uint ClassId { get; set; }
        public DeviceDimData AirDeviceDimData { get; set; } = new DeviceDimData();
        public float AirFlow { get; set; }
    }

    /// <summary>Connection size in mm: D1 the diameter or width, D2 the height (0 = round).</summary>
    public class DeviceDimData
    {
        public float D1 { get; set; }
        public float D2 { get; set; }
    }

    /// <summary>Electrical connection data of a variant.</summary>
    public class ElectConnDimData
    {
        public int ConnId { get; set; }
        public float Voltage { get; set; }
        public int Phases { get; set; }
        public float Power { get; set; }
        public float Current { get; set; }
        public float CosPhi { get; set; }
    }

    /// <summary>
    /// Shape of a duct device (property Shape_ID): a square duct takes the fixed-rectangle template,
    /// a rectangular one the adjustable-rectangle template.
    /// </summary>
    public enum DeviceShape
    {
        Round = 0,
        Square = 1,
        Rectangular = 2,
        RectangleFixed = Square,
        RectangleAdjustable = Rectangular
    }
}
