using Autodesk.Revit.DB;
using BelviLix.Plugins;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.AHU
{
    /// <summary>
    /// A connector of a placed unit or component with the unit connection it serves: the connection's
    /// SystemTypeID, and for a pipe connection whether water goes in or out and which liquid. Duct
    /// connectors carry no system kind (they are matched by SystemTypeID alone).
    /// </summary>
    public class ConnectorData
    {
        public ConnectorData(string systemTypeID, Connector connector)
            : this(systemTypeID, EWA_SystemType.Invalid_System_Type, Utils.PipeSystemType.Undefined_PST, connector)
        {
        }

        public ConnectorData(string systemTypeID, EWA_SystemType systemType, Utils.PipeSystemType pipeSystemType, Connector connector)
        {
            SystemTypeID = systemTypeID;
            SystemType = systemType;
            PipeSystemType = pipeSystemType;
            Connector = connector;
        }

        public string SystemTypeID { get; }
        public EWA_SystemType SystemType { get; }
        public Utils.PipeSystemType PipeSystemType { get; }
        public Connector Connector { get; }
    }
}
