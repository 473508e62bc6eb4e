using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Models.Provision
{
    /// <summary>
    /// The fire-seal families of a product range: circular inner (around a round duct or pipe), circular outer
    /// (reservation), rectangular inner, rectangular outer (reservation), rectangular with a circular inner.
    /// </summary>
    public enum FamilyType
    {
        Cin,
        Cout,
        Rin,
        Rout,
        Rcin
    }

    /// <summary>
    /// A fire-seal family file (.rfa) and the family type it stands for.
    /// </summary>
    public class FamilyInfo
    {
        public FamilyType Type { get; set; }
        public string FilePath { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The fire-seal products the configurator chose for provisions, the families they are placed with and the
    /// names of the family parameters that take their data. With shared parameters the products' own
    /// parameters (by shared-parameter GUID) are written instead, into one family per product system.
    /// </summary>
    public class ProvisionProducts
    {
        public bool SharedParams { get; set; }

        public List<ProvisionProduct> Products { get; set; } = new List<ProvisionProduct>();

        public List<FamilyInfo> FamilyInfo { get; set; } = new List<FamilyInfo>();

        /// <summary>
        /// The family parameter (Value) that takes each product value (Item: ProductCode, ProductDetail, VolumeL,
        /// LengthM, AreaSqM, Amount).
        /// </summary>
        public List<KeyValueItem> ParameterNameItems { get; set; } = new List<KeyValueItem>();

        [XmlIgnore]
        public int Count => Products.Count;

        /// <summary>Null when the products name no family parameters.</summary>
        [XmlIgnore]
        public Dictionary<string, string> ParameterNames =>
            ParameterNameItems.Count == 0 ? null : ParameterNameItems.ToDictionary(item => item.Item, item => item.Value);

        public bool UseSharedParams()
        {
            return SharedParams;
        }

        public IEnumerator<ProvisionProduct> GetEnumerator()
        {
            return Products.GetEnumerator();
        }
    }

    /// <summary>
    /// A fire-seal product for one provision (UniqueId): a seal around the MEP elements, or a reservation (an
    /// empty seal for later), its sizes, product data and what it does to the provision (adjust its size, lock
    /// it, set its status).
    /// </summary>
    public class ProvisionProduct
    {
        public string UniqueId { get; set; }
        public bool IsMepProduct { get; set; }
        public bool IsReservationProduct { get; set; }
        public string ProductSystemName { get; set; }
        public string FamilySpecifier { get; set; }
        public string ProductCode { get; set; }
        public string ProductDetail { get; set; }
        public double VolumeL { get; set; }
        public double LengthM { get; set; }
        public double AreaSqM { get; set; }
        public int Amount { get; set; }
        public bool AdjustSize { get; set; }
        public bool LockProvision { get; set; }
        public ProvisionProductStatus Status { get; set; }
        public ProvisionProductSize Size { get; set; }
        public List<ProvisionProductParameter> Parameters { get; set; } = new List<ProvisionProductParameter>();

        /// <summary>A round seal around a round element: inner and outer diameter.</summary>
        [XmlIgnore]
        public bool IsValidCircular => IsMepProduct && HasLength && Size.DiameterInnerMm > 0 && Size.DiameterOuterMm > 0;

        /// <summary>A round reservation: outer diameter.</summary>
        [XmlIgnore]
        public bool IsValidCircularRes => IsReservationProduct && HasLength && Size.DiameterOuterMm > 0;

        /// <summary>A rectangular seal with the inner and outer heights split above and below the axis.</summary>
        [XmlIgnore]
        public bool IsValidRectangular => IsMepProduct && HasSplitOuter && Size.HeightInnerTopMm > 0 && Size.HeightInnerBottomMm > 0 && Size.WidthInnerMm > 0;

        /// <summary>A rectangular seal with whole inner and outer heights.</summary>
        [XmlIgnore]
        public bool IsValidRectangularLegacy => IsMepProduct && HasWholeOuter && Size.HeightInnerMm > 0 && Size.WidthInnerMm > 0;

        [XmlIgnore]
        public bool IsValidRectangularRes => IsReservationProduct && HasSplitOuter;

        [XmlIgnore]
        public bool IsValidRectangularResLegacy => IsReservationProduct && HasWholeOuter;

        /// <summary>A rectangular seal around a round element: outer heights and width, inner diameter.</summary>
        [XmlIgnore]
        public bool IsValidRectangularCircular => IsMepProduct && HasSplitOuter && Size.HeightOuterMm > 0 && Size.DiameterInnerMm > 0;

        private bool HasLength => Size != null && Size.LengthMm > 0;

        private bool HasSplitOuter => HasLength && Size.HeightOuterTopMm > 0 && Size.HeightOuterBottomMm > 0 && Size.WidthOuterMm > 0;

        private bool HasWholeOuter => HasLength && Size.HeightOuterTopMm <= 0 && Size.HeightOuterBottomMm <= 0 && Size.HeightOuterMm > 0 && Size.WidthOuterMm > 0;
    }

    /// <summary>
    /// The sizes (mm) of a fire-seal product.
    /// </summary>
    public class ProvisionProductSize
    {
        public double LengthMm { get; set; }
        public double DiameterInnerMm { get; set; }
        public double DiameterOuterMm { get; set; }
        public double WidthInnerMm { get; set; }
        public double WidthOuterMm { get; set; }
        public double HeightInnerMm { get; set; }
        public double HeightOuterMm { get; set; }
        public double HeightInnerTopMm { get; set; }
        public double HeightInnerBottomMm { get; set; }
        public double HeightOuterTopMm { get; set; }
        public double HeightOuterBottomMm { get; set; }
    }

    /// <summary>
    /// The status a product gives its provision (written to the provision when Code is 1 or more).
    /// </summary>
    public class ProvisionProductStatus
    {
        public int Code { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>
    /// A product value for a shared parameter (Id: its GUID), of the instance or of the type.
    /// </summary>
    public class ProvisionProductParameter
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public bool Instance { get; set; }
    }
}
