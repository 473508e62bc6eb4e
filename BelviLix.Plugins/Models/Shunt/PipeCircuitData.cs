namespace BelviLix.Plugins.Models.Shunt
{
    /// <summary>
    /// A pipe circuit of a shunt: its supply (SystemId1) and return (SystemId2) systems and their temperatures
    /// (°C, as invariant-culture text).
    /// </summary>
    public class PipeCircuitData
    {
        public string SystemId1 { get; set; }
        public string SystemId2 { get; set; }
        public string TempSupply { get; set; }
        public string TempReturn { get; set; }
    }

    /// <summary>
    /// The primary (network) circuit: its flow (l/s) and the driving pressure (Pa) available to the shunt.
    /// </summary>
    public class PrimaryCircuit : PipeCircuitData
    {
        public double Flow_ls { get; set; }
        public double DrivingPressure_Pa { get; set; }
    }

    /// <summary>
    /// The secondary circuit the shunt feeds: its flow (l/s) and pressure drop (Pa).
    /// </summary>
    public class SecondaryCircuit : PipeCircuitData
    {
        public double Flow_ls { get; set; }
        public double PressureDrop_pa { get; set; }
    }

    /// <summary>
    /// What the user picked for one pipe of a circuit: the prompt and caption of the pick, and the pipe's total
    /// pressure (Pa), fluid temperature (°C) and system.
    /// </summary>
    public class PipeSelectionData
    {
        public PipeSelectionData(string prompt, string caption = "")
        {
            Prompt = prompt;
            Caption = caption;
        }

        public string Prompt { get; }
        public string Caption { get; }
        public double Pressure { get; set; }
        public double Temperature { get; set; }
        public string SystemId { get; set; }
    }
}
