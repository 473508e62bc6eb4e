using System;

namespace BelviLix.Plugins.Models.Shunt
{
    /// <summary>
    /// The control valve configurations of a shunt. A configuration stored as 0 on a family is the control and
    /// balancing valve.
    /// </summary>
    public enum ControlValveTypesEnum
    {
        ControlValve = 0,
        AdjustableControlValve = 1,
        PressureIndependentControlValve = 2,
        ControlAndBalancingValve = 3
    }

    /// <summary>
    /// The control valve of a shunt: its configuration (ControlValveTypesEnum), position, Kv values (m³/h at
    /// 1 bar) and pressure drops (Pa).
    /// </summary>
    public class ControlValve
    {
        public int Type { get; set; }
        public short Position { get; set; }
        public double KV { get; set; }
        public double KVS { get; set; }
        public double KVSMin { get; set; }
        public double KVSMax { get; set; }
        public double PressureDropPa { get; set; }
        public double DPMinPa { get; set; }
        public double DPMaxPa { get; set; }
    }

    /// <summary>
    /// The balancing valve of a shunt: its Kv at the smallest and at the largest pressure drop of its setting
    /// range.
    /// </summary>
    public class BalancingValve
    {
        public double KvForMinDp { get; set; }
        public double KvForMaxDp { get; set; }

        /// <summary>The pressure drop (kPa) of the flow (l/s) at KvForMinDp.</summary>
        public double CalcMinPressureDropWithKv(double flow_ls)
        {
            return PressureDropKpa(flow_ls, KvForMinDp);
        }

        /// <summary>The pressure drop (kPa) of the flow (l/s) at KvForMaxDp.</summary>
        public double CalcMaxPressureDropWithKv(double flow_ls)
        {
            return PressureDropKpa(flow_ls, KvForMaxDp);
        }

        /// <summary>
        /// Δp = (Q / Kv)² bar with Q in m³/h: 0.5 l/s (1.8 m³/h) through Kv 1.8 gives 1 bar, 100 kPa. No drop
        /// without a Kv.
        /// </summary>
        private static double PressureDropKpa(double flow_ls, double kv)
        {
            if (kv <= 0)
                return 0;
            return Math.Pow(flow_ls * 3.6 / kv, 2) * 100;
        }
    }
}
