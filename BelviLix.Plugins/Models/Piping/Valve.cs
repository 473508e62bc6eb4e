using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelviLix.Plugins.Application.ProductDesigner.Design;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.QPD;

namespace BelviLix.Plugins.Models.Piping
{
    /// <summary>
    /// A valve product as the configurator gives it, with the actuator chosen for it (none for a plain valve).
    /// Valve and actuator each bring the product database (QPD) of their series; PipingRevitService combines
    /// them into one product.
    /// </summary>
    public class Valve : DBCommon
    {
        private MemoryStream modelStream;

        public List<ValveVariant> Variants { get; set; } = new List<ValveVariant>();

        public string SelectedVariantId { get; set; }

        public Actuator Actuator { get; set; }


        /// <summary>The part class name of the valve series.</summary>
        public string Class { get; set; } = string.Empty;

        /// <summary>The id of the valve's geometry (Q-)model.</summary>
        public string GeometryModelID { get; set; } = string.Empty;

        /// <summary>
        /// The variables of the valve's Q-model whose design planes carry the actuator: the actuator is placed on
        /// the plane that the first one offsets.
        /// </summary>
        public List<string> ActuatorPlaneVariables { get; set; } = new List<string>();

        /// <summary>The selected variant; the first one when none is selected.</summary>
        public ValveVariant GetSelectedVariant()
        {
            return Variants.Find(variant => variant.ID == SelectedVariantId) ?? Variants.FirstOrDefault();
        }

        public bool ContainsActuator()
        {
            return Actuator != null && Actuator.GetSelectedVariant() != null;
        }

        /// <summary>
        /// True when the valve's product database holds no record of its selected variant: its records are then
        /// written by the configurator's ids, not by product codes.
        /// </summary>
        public bool ShouldCreateDatabase()
        {
            var variant = GetSelectedVariant();
            return variant != null && (QpdMemoryStream == null || !QpdMemoryStream.GetVariantIds().Contains(variant.ID));
        }

        /// <summary>The valve's Q-model: the one set, else the family's model in its product database.</summary>
        public MemoryStream GetModelStream()
        {
            if (modelStream == null && QpdMemoryStream != null)
                modelStream = QpdMemoryStream.GetFamilyModelStream(out _);
            return modelStream;
        }

        public void SetModelStream(MemoryStream stream)
        {
            modelStream = stream;
        }

        /// <summary>
        /// The Q-models to combine, the valve's first and the actuator's second; false (and none) unless the valve
        /// has an actuator and both have a Q-model.
        /// </summary>
        public bool CombineModels(out List<MemoryStream> models)
        {
            models = new List<MemoryStream>();
            if (!ContainsActuator())
                return false;

            var valveModel = GetModelStream();
            var actuatorModel = Actuator.GetModelStream();
            if (valveModel == null || actuatorModel == null)
                return false;

            models.Add(valveModel);
            models.Add(actuatorModel);
            return true;
        }

        /// <summary>True when the actuator's data (codes, weights, descriptions, electrical data) are to be
        /// joined to the valve's: the valve has an actuator with a product database.</summary>
        public bool CombineData()
        {
            return ContainsActuator() && Actuator.QpdMemoryStream != null;
        }

        public List<string> GetDesignPlaneVariables()
        {
            return ActuatorPlaneVariables;
        }

        /// <summary>The parameters of the combined product: the valve variant's, then the actuator variant's that
        /// the valve does not have.</summary>
        public List<KeyValueItem> CombinedAdditionalParams()
        {
            var parameters = new List<KeyValueItem>(GetSelectedVariant()?.AdditionalProperties ?? new List<KeyValueItem>());
            if (ContainsActuator())
                parameters.AddRange(Actuator.GetSelectedVariant().AdditionalProperties.Where(item => !parameters.Exists(p => p.Item == item.Item)));
            return parameters;
        }
    }

    public class ValveVariant : ProductVariant
    {
        public string Class { get; set; } = string.Empty;

        /// <summary>The Q-model variable values of the variant ("name=value;…").</summary>
        public string GeometryModelParams { get; set; } = string.Empty;

        public List<KeyValueItem> AdditionalProperties { get; set; } = new List<KeyValueItem>();
    }

    /// <summary>An actuator chosen for a valve, with its product database.</summary>
    public class Actuator : DBCommon
    {
        public List<ActuatorVariant> Variants { get; set; } = new List<ActuatorVariant>();

        public string SelectedVariantId { get; set; }


        public ActuatorVariant GetSelectedVariant()
        {
            return Variants.Find(variant => variant.ID == SelectedVariantId) ?? Variants.FirstOrDefault();
        }

        public string GetSelectedVariantId()
        {
            return GetSelectedVariant()?.ID;
        }

        /// <summary>The actuator's Q-model: the family's model in its product database.</summary>
        public MemoryStream GetModelStream()
        {
            return QpdMemoryStream?.GetFamilyModelStream(out _);
        }
    }

    public class ActuatorVariant : ProductVariant
    {
        /// <summary>How the actuator's model joins the valve's (QmdSubModelFlags).</summary>
        public QmdSubModelFlags SubModelFlags { get; set; } = QmdSubModelFlags.Part;

        public List<KeyValueItem> AdditionalProperties { get; set; } = new List<KeyValueItem>();

        public QmdSubModelFlags GetSubModelFlags()
        {
            return SubModelFlags;
        }
    }
}
