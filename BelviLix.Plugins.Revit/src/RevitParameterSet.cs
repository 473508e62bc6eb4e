/*
 * Groups a Revit family with its RevitParameter list, which starts empty rather than null.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit
{
    public class RevitParameterSet
    {
        public Family Family { get; set; }

        public List<RevitParameter> Parameters { get; set; } = new List<RevitParameter>();
    }
}
