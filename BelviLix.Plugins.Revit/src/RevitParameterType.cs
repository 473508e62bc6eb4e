/*
 * Pairs a loss method's Guid with its name, and lists the Revit parameter value kinds, from text
 * to HVAC airflow.
 */
using System;
using BelviLix.Plugins.Revit.Filters;

namespace BelviLix.Plugins.Revit
{
    public struct LossMethod
    {
        public Guid id;
        public string name;
    }

    // ReSharper disable once InconsistentNaming
    public enum RevitParameterType
    {
        Text,
        Volume,
        Length,
        Area,
        Integer,
        HvacPressure,
        HvacAirflow
    }
}
