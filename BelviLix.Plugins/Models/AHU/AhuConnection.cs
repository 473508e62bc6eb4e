using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// Size of a connection, for code that draws or joins it without knowing the unit model.
    /// </summary>
    public interface IBelviLixConnectionStub
    {
        short Id { get; }
        double Diameter { get; }
        double Width { get; }
        double Height { get; }
    }

    /// <summary>
    /// A duct or pipe connection of a unit or component. SystemType names the side ("supply",
    /// "outdoor", "extract", "exhaust", "heating_inlet", ...); SystemTypeID is its numbered id (221-229
    /// supply, 231-239 outdoor, 241-249 extract, 251-259 exhaust); SystemID is the project system it
    /// is joined to. Flow and pressure drop are kept as the properties Qv_ls and Dp_Pa.
    /// </summary>
    public class AhuConnection
    {
        public AhuConnection()
        {
            Properties = new ModelProperties();
            SystemID = string.Empty;
            SystemType = string.Empty;
            SystemTypeID = string.Empty;
            SystemDescription = string.Empty;
            ConnectionType = string.Empty;
        }

        public AhuConnection(string id) : this()
        {
            ID = id;
        }

        public AhuConnection(string id, string systemType, string systemID, double dim1, double dim2, Point3D posMp,
            Vector3D dirMp, Vector3D norMp, string connectionType) : this(id)
        {
            SystemType = systemType;
            SystemID = systemID;
            Dimension1 = dim1;
            Dimension2 = dim2;
            PositionInMainPartCS = posMp;
            DirectionInMainPartCS = dirMp;
            NormalInMainPartCS = norMp;
            ConnectionType = connectionType;
        }

        public string ID { get; set; }
        public string Name { get; set; }

        [XmlElement("prop")]
        public ModelProperties Properties { get; set; }

        public string SystemID { get; set; }
        public string SystemType { get; set; }
        public string SystemTypeID { get; set; }
        public string SystemDescription { get; set; }
        public string ConnectionType { get; set; }
        public Point3D PositionInMainPartCS { get; set; }
        public Vector3D DirectionInMainPartCS { get; set; }
        public Vector3D NormalInMainPartCS { get; set; }

        /// <summary>
        /// Diameter of a circular connection, else its width (mm).
        /// </summary>
        public double Dimension1 { get; set; }

        /// <summary>
        /// 0 for a circular connection, else its height (mm).
        /// </summary>
        public double Dimension2 { get; set; }

        /// <summary>
        /// True when the connection meets a duct or pipe in the project (false: plugged).
        /// </summary>
        public bool ConnectionStatus { get; set; }

        [XmlIgnore]
        public double Qv_ls
        {
            get => Properties.GetProperty("Qv_ls")?.GetValue<double>() ?? 0.0;
            set => Properties.SetPropertyValue("Qv_ls", "Flow", value, "l/s");
        }

        [XmlIgnore]
        public double Dp_Pa
        {
            get => Properties.GetProperty("Dp_Pa")?.GetValue<double>() ?? 0.0;
            set => Properties.SetPropertyValue("Dp_Pa", "Pressure drop", value, "Pa");
        }

        [XmlIgnore]
        public short Id => short.TryParse(SystemTypeID, out var id) ? id : (short)0;

        [XmlIgnore]
        public double Diameter => IsCircular() ? Dimension1 : 0.0;

        [XmlIgnore]
        public double Width => IsCircular() ? 0.0 : Dimension1;

        [XmlIgnore]
        public double Height => IsCircular() ? 0.0 : Dimension2;

        public bool IsCircular()
        {
            return Math.Abs(Dimension2) < 0.001;
        }

        /// <summary>
        /// A duct opening that is closed with a plug and not led to the project.
        /// </summary>
        public bool IsPlug()
        {
            return !ConnectionStatus && string.Equals(ConnectionType, "duct", StringComparison.OrdinalIgnoreCase);
        }

        public EWA_SystemType GetSystemTypeEWA()
        {
            switch ((SystemType ?? string.Empty).ToLower())
            {
                case "supply":
                    return EWA_SystemType.Supply;
                case "outdoor":
                    return EWA_SystemType.OutdoorAir;
                case "extract":
                    return EWA_SystemType.Extract;
                case "exhaust":
                    return EWA_SystemType.Exhaust;
                case "heating_inlet":
                case "cooling_inlet":
                    return EWA_SystemType.Water_Inlet;
                case "heating_outlet":
                case "cooling_outlet":
                    return EWA_SystemType.Water_Outlet;
                case "related_ahu":
                    return EWA_SystemType.Related_AHU;
            }
            return EWA_SystemType.Invalid_System_Type;
        }

        /// <summary>
        /// The liquid a pipe connection carries (heating or chilled water); a duct carries none.
        /// </summary>
        public Utils.PipeSystemType GetPipeSystemType()
        {
            var type = (SystemType ?? string.Empty).ToLower();
            if (type.StartsWith("heating_"))
                return Utils.PipeSystemType.HeatingHydronic;
            if (type.StartsWith("cooling_"))
                return Utils.PipeSystemType.ChilledWater;
            return Utils.PipeSystemType.Undefined_PST;
        }

        public static List<Type> GetKnownTypes()
        {
            return new List<Type> { typeof(AhuConnection) };
        }
    }
}
