using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    /// <summary>
    /// A shunt unit as the configurator dimensions it: the product chosen (its id in the product database the
    /// configurator gave and the configured product code), the primary and secondary circuits and the valves.
    /// The whole model is kept as XML in the placed element's storage.
    /// </summary>
    public class Shunt
    {
        public Shunt()
        {
            PrimCircuit = new PrimaryCircuit();
            SecCircuit = new SecondaryCircuit();
            CValve = new ControlValve();
            BValve = new BalancingValve();
        }

        /// <summary>The unique id of the placed element; empty until placed.</summary>
        public string Handle { get; set; }

        /// <summary>The shunt station's product id in the product database (also its family name).</summary>
        public string ProductId { get; set; }

        public string ProductCode { get; set; }

        public string Description { get; set; }

        public short SizingMode { get; set; }

        /// <summary>The product database the configurator gave with the shunt (the file beside its selection; a
        /// full path once the application has read the selection).</summary>
        public string QpdFileName { get; set; }

        /// <summary>The content of that product database, read with the selection and kept in the placed element's
        /// XML: the file is gone once the plug-in's temporary folder is cleared.</summary>
        public string Qpd { get; set; }

        public PrimaryCircuit PrimCircuit { get; set; }

        public SecondaryCircuit SecCircuit { get; set; }

        public ControlValve CValve { get; set; }

        public BalancingValve BValve { get; set; }

        /// <summary>The temporary product database of an insert (QPDManager.OpenTempDb).</summary>
        [XmlIgnore]
        public string QpdTempFileName { get; internal set; }

        /// <summary>The temporary product database holding the shunt's records (QPDManager.SetDatabaseStream).</summary>
        [XmlIgnore]
        public MemoryStream QpdMemoryStream { get; internal set; }
    }

    /// <summary>
    /// Shunt units picked together (recalculation).
    /// </summary>
    public class Shunts : List<Shunt>
    {
    }
}
