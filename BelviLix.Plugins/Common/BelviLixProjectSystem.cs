namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// A system of the project (duct or pipe system) as the plug-in offers it: its id and name, kind, and for liquid
    /// systems the fluid's temperatures (Temp1 supply, Temp2 return when known), density and specific heat capacity.
    /// </summary>
    public partial class BelviLixProjectSystem
    {
        public BelviLixProjectSystem()
        {
        }

        public BelviLixProjectSystem(string id, string name, MagiDefines.EWA_SystemType systemTypeId, Utils.PipeSystemType pipeSystemType,
            double temp1 = 0, double fluidDensity = 0, string fluidName = "", string fluidId = "", double specificHeatCapacity = 0,
            bool hasOwnSpecificHeatCapacity = false)
        {
            ID = id;
            Name = name;
            SystemTypeID = systemTypeId;
            PipeSystemType = pipeSystemType;
            Temp1 = temp1;
            FluidDensity = fluidDensity;
            FluidName = fluidName;
            FluidId = fluidId;
            SpecificHeatCapacity = specificHeatCapacity;
            HasOwnSpecificHeatCapacity = hasOwnSpecificHeatCapacity;
        }

        /// <summary>A choice that stands for no system of the project ("Not selected", "Can be defined later").</summary>
        public static BelviLixProjectSystem DummySystem(string name, MagiDefines.EWA_SystemType systemTypeId, Utils.PipeSystemType pipeSystemType)
        {
            return new BelviLixProjectSystem(string.Empty, name, systemTypeId, pipeSystemType);
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public MagiDefines.EWA_SystemType SystemTypeID { get; set; }
        public Utils.PipeSystemType PipeSystemType { get; set; }
        public double Temp1 { get; set; }
        public double? Temp2 { get; set; }
        public double FluidDensity { get; set; }
        public string FluidName { get; set; }
        public string FluidId { get; set; }
        public double SpecificHeatCapacity { get; set; }
        public bool HasOwnSpecificHeatCapacity { get; set; }
    }
}
