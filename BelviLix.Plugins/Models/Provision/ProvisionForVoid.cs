using System.Collections.Generic;
using System.Globalization;

namespace BelviLix.Plugins.Models.Provision
{
    /// <summary>
    /// The application that a provision's data is meant for.
    /// </summary>
    public enum ProvisionInterface
    {
        Unknown = 0,
        Magi = 1
    }

    /// <summary>
    /// Revit categories of the provision data read by their numbers: provision-for-void families are mechanical
    /// equipment; cable trays carry wires.
    /// </summary>
    public enum BuiltInCategoryEx : long
    {
        ProvisionForVoid = -2001140,
        CableTrays = -2008130,
        Wires = -2008039
    }

    /// <summary>
    /// A provision for void (an opening through a wall or slab for ducts, pipes or cable trays): its instance,
    /// orientation ("Horizontal" or "Vertical"), location (feet) and centre (mm), axis, size, fire rating and the
    /// MEP and structural elements it was made for. Kept as JSON on the fire seal placed in it.
    /// </summary>
    public class ProvisionForVoid
    {
        public string UniqueId { get; set; }
        public string Type { get; set; }
        public string Owner { get; set; }
        public string Status { get; set; }
        public string LevelName { get; set; }
        public ProvisionXYZ Location { get; set; }
        public ProvisionXYZ LocationMm { get; set; }
        public ProvisionXYZ Direction { get; set; }
        public bool? Automatic { get; set; }
        public string FireRating { get; set; }
        public string ProductStatus { get; set; }
        public ProvisionMepSize Size { get; set; }
        public ProvisionInterface Interface { get; set; }
        public List<MepElement> MepElements { get; } = new List<MepElement>();
        public List<StructuralElement> StructuralElements { get; } = new List<StructuralElement>();

        public bool IsHorizontal()
        {
            return Type == "Horizontal";
        }

        public bool IsVertical()
        {
            return Type == "Vertical";
        }

        /// <summary>The provision and the elements read for it are marked for the application.</summary>
        public void SetInterface(ProvisionInterface provisionInterface)
        {
            Interface = provisionInterface;
            if (Size != null)
                Size.Interface = provisionInterface;
            foreach (MepElement mepElement in MepElements)
            {
                mepElement.Interface = provisionInterface;
                if (mepElement.Size != null)
                    mepElement.Size.Interface = provisionInterface;
                if (mepElement.Insulation != null)
                    mepElement.Insulation.Interface = provisionInterface;
            }
            foreach (StructuralElement structuralElement in StructuralElements)
                structuralElement.Interface = provisionInterface;
        }
    }

    /// <summary>
    /// The provisions read together.
    /// </summary>
    public class ProvisionForVoids : List<ProvisionForVoid>
    {
    }

    /// <summary>
    /// A point or direction of the provision data; with a number format the coordinates keep only its decimals
    /// ("F1": 1234.56 becomes 1234.6).
    /// </summary>
    public class ProvisionXYZ
    {
        public ProvisionXYZ()
        {
        }

        public ProvisionXYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public ProvisionXYZ(double x, double y, double z, string format)
            : this(Round(x, format), Round(y, format), Round(z, format))
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        private static double Round(double value, string format)
        {
            return double.Parse(value.ToString(format, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The size (mm) of a provision or of an MEP element through it: round (diameter, inner and outer diameter)
    /// or rectangular (width and height), and the length along the axis.
    /// </summary>
    public class ProvisionMepSize
    {
        public ProvisionInterface Interface { get; set; }
        public double DiameterMm { get; set; }
        public double InnerDiameterMm { get; set; }
        public double OuterDiameterMm { get; set; }
        public double WidthMm { get; set; }
        public double HeightMm { get; set; }
        public double LengthMm { get; set; }
    }

    /// <summary>
    /// A duct, pipe or cable tray through a provision: where it crosses the provision's mid-plane, its axis,
    /// type data, size, insulation, wires (cable trays) and angle (0–90°) to the structure.
    /// </summary>
    public class MepElement
    {
        public ProvisionInterface Interface { get; set; }
        public string UniqueId { get; set; }
        public long Id { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string MaterialCode { get; set; }
        public ProvisionXYZ Location { get; set; }
        public ProvisionXYZ LocationMm { get; set; }
        public ProvisionXYZ Direction { get; set; }
        public ProvisionMepSize Size { get; set; }
        public MepInsulation Insulation { get; set; }
        public List<MepWire> Wires { get; set; }
        public double AngleDeg { get; set; }
    }

    /// <summary>
    /// The insulation on an MEP element: its type (code), codes and thickness (mm).
    /// </summary>
    public class MepInsulation
    {
        public ProvisionInterface Interface { get; set; }
        public string UniqueId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string NationalCode { get; set; }
        public string MaterialCode { get; set; }
        public string CoatingMaterialCode { get; set; }
        public double ThicknessMm { get; set; }
    }

    /// <summary>
    /// Wires of one kind in a cable tray: their count, name and size (mm).
    /// </summary>
    public class MepWire
    {
        public MepWire()
        {
        }

        public MepWire(int count, string name, double widthMm, double heightMm)
        {
            Count = count;
            Name = name;
            WidthMm = widthMm;
            HeightMm = heightMm;
        }

        public int Count { get; set; }
        public string Name { get; set; }
        public double WidthMm { get; set; }
        public double HeightMm { get; set; }
    }

    /// <summary>
    /// A wall, slab or beam that a provision goes through: its type, structural material and fire rating.
    /// </summary>
    public class StructuralElement
    {
        public ProvisionInterface Interface { get; set; }
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string MaterialName { get; set; }
        public string MaterialCategory { get; set; }
        public string MaterialClass { get; set; }
        public string FireRating { get; set; }
        public ProvisionStructuralAsset StructuralAsset { get; set; }
    }

    public class ProvisionStructuralAsset
    {
        public double DensityKgM3 { get; set; }
    }
}
