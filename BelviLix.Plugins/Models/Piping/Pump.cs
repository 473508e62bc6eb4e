using System.Collections.Generic;
using System.Xml.Serialization;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.QPD;

namespace BelviLix.Plugins.Models.Piping
{
    /// <summary>
    /// A pump product as the configurator gives it: its variants (sizes) and the one selected, with the
    /// product database (QPD) of the pump series.
    /// </summary>
    public class Pump : DBCommon
    {
        public List<PumpVariant> Variants { get; set; } = new List<PumpVariant>();

        public string SelectedVariantId { get; set; }

        /// <summary>The temporary product database the pump is inserted from (QPDManager.OpenTempDb).</summary>
        [XmlIgnore]
        public string QpdTempFileName { get; set; }

        /// <summary>The selected variant; the first one when none is selected.</summary>
        public PumpVariant GetSelectedVariant()
        {
            return Variants.Find(variant => variant.ID == SelectedVariantId) ?? (Variants.Count > 0 ? Variants[0] : null);
        }

        public string GetSelectedVariantProductCodeAll()
        {
            return GetSelectedVariant()?.ProductCodeAll;
        }

        /// <summary>
        /// True when the product database holds no record of the selected variant, so that QPDManager has to
        /// write it (CreatePumpRecords) before a family can be made of it.
        /// </summary>
        public bool ShouldCreateDatabase()
        {
            var variant = GetSelectedVariant();
            return variant != null && (QpdMemoryStream == null || !QpdMemoryStream.GetVariantIds().Contains(variant.ID));
        }
    }

    public class PumpVariant : ProductVariant
    {
        /// <summary>Parameters the variant's family type gets (duty point, user values).</summary>
        public List<KeyValueItem> AdditionalProperties { get; set; } = new List<KeyValueItem>();

        /// <summary>The unique id of the piping system the pump is placed in; empty for none.</summary>
        public string SystemUniqueId { get; set; } = string.Empty;

        /// <summary>The Q-model variable values of the variant ("name=value;…").</summary>
        public string GeometryModelParams { get; set; } = string.Empty;

        public double Weight { get; set; }
    }

    /// <summary>What the pump's configurator needs from the pipe the user picked.</summary>
    public class PumpPipeworkData
    {
        public string SystemUniqueId { get; set; }

        public double SupplyTemp { get; set; }

        public MagiDefines.EWA_SystemType PumpSystemType { get; set; }

        public double Flow { get; set; }

        public double PressureDrop { get; set; }

        public double CirculationSupplyTemp { get; set; }

        public double CirculationFlow { get; set; }

        public double CirculationPressureDrop { get; set; }
    }
}
