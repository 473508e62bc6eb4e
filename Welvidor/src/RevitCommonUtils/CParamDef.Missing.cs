using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CParamDef
    {
        /// <summary>
        /// The binding for the category, or else the one for the part class (see categoryBinding and
        /// partClassBinding: INVALID and 0 take the first one). Null when neither matches.
        /// </summary>
        public CParameterBinding parameterBinding(BuiltInCategory category, int partClassId)
        {
            CParameterBinding binding = categoryBinding(category);
            if (binding == null)
                binding = partClassBinding(partClassId);
            return binding;
        }
    }
}
