using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BelviLix.Plugins.QPD;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// An air device (terminal, duct accessory, climate beam, fan coil) as the configurator gives it:
    /// the product with its variants; the selected variant is the one inserted.
    /// </summary>
    [XmlInclude(typeof(ClimateBeam))]
    [XmlInclude(typeof(FanCoil))]
    [XmlInclude(typeof(Silencer))]
    public class AirDevice : DBCommon
    {
        public List<AirDeviceVariant> Variants { get; set; } = new List<AirDeviceVariant>();

        /// <summary>Id of the selected variant; empty selects the first variant.</summary>
        public string SelectedVariantId { get; set; }

        /// <summary>True when the user may pick a family symbol in the insert view (no family of the product yet).</summary>
        public bool AllowSymbolSelection { get; set; }

        public string GetSelectedVariantId()
        {
            if (!string.IsNullOrEmpty(SelectedVariantId))
                return SelectedVariantId;
            return Variants.Count > 0 ? Variants[0].ID : null;
        }

        public AirDeviceVariant GetSelectedVariant() => GetVariantById(GetSelectedVariantId());

        public AirDeviceVariant GetVariantById(string id) => Variants.Find(variant => variant != null && variant.ID == id);

        public string GetSelectedVariantProductCodeAll() => GetSelectedVariant()?.ProductCodeAll;

        /// <summary>The temporary database made of the product's database for its insertion.</summary>
        [XmlIgnore]
        public string QpdTempFileName { get; set; }

        /// <summary>The product's geometry model (Q-model) from its database; null when it has none.</summary>
        public MemoryStream GetModelStream() => QpdMemoryStream?.GetFamilyModelStream(out _);
    }
}
