using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Product data of one connector of a product family: its Revit connector id, the product model's
    /// connector and the product database's function, sub-item and system, and the circuit it is on.
    /// Kept as XML in the family settings (CFamilySettingNames.QpdConnectorInfo).
    /// </summary>
    public class CConnectorInfo
    {
        public int id { get; set; }
        public int qmdConnectorId { get; set; }
        public int qpdFunctionId { get; set; }
        public int qpdSubItemId { get; set; }
        public int qpdSystemId { get; set; }
        public bool isCooling { get; set; }
        public bool isHeating { get; set; }
        public bool isPrimaryCircuit { get; set; }
        public bool isSecondaryCircuit { get; set; }
    }

    /// <summary>
    /// The connector data of one family.
    /// </summary>
    public class CConnectorInfoArray
    {
        public CConnectorInfoArray()
        {
            connectorInfoSet = new List<CConnectorInfo>();
        }

        public List<CConnectorInfo> connectorInfoSet { get; set; }
    }
}
