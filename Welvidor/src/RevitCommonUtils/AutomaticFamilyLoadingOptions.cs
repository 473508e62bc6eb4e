using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    #region IFamilyLoadOptions Implementors
    /// <summary>
    /// Basic family loader implementation for automatic family loading scenarios.
    /// </summary>
    public class AutomaticFamilyLoadOptions : IFamilyLoadOptions
    {
        /// <summary>
        /// Returning true lets the load go ahead even when the family is already in use in the
        /// project, and the loaded file's parameter values replace those in the project.
        /// </summary>
        public virtual bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            // Automatically agree to overwrite parameter values.
            overwriteParameterValues = true;

            return true;
        }

        public virtual bool OnSharedFamilyFound(
          Family sharedFamily,
          bool familyInUse,
          out FamilySource source,
          out bool overwriteParameterValues)
        {
            // Automatically agree to overwrite parameter values.
            overwriteParameterValues = true;

            // The default FamilySource is passed back for nested shared families; the return value
            // true allows the load.
            source = default(FamilySource);
            return true;
        }
    }

    /// <summary>
    /// Nooverwrite family loader implementation for automatic family loading scenarios.
    /// </summary>
    public class FamilyLoadOptionsNoOverwriting : IFamilyLoadOptions
    {
        /// <summary>
        /// Returning true still loads the family, but the parameter values already in the project
        /// are kept.
        /// </summary>
        public virtual bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            overwriteParameterValues = false;

            return true;
        }

        public virtual bool OnSharedFamilyFound(
          Family sharedFamily,
          bool familyInUse,
          out FamilySource source,
          out bool overwriteParameterValues)
        {
            overwriteParameterValues = false;

            source = default(FamilySource);
            return true;
        }
    }

    #endregion

  
}
