using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using BelviLix.Plugins.Revit.ProvisionForVoid;

namespace BelviLix.Plugins.Revit
{
    public static class RevitFamilyExtensions
    {
        /// <summary>
        ///     Determines if a family instance contains connectors of a given domain, system type, and flow direction.
        /// </summary>
        /// <param name="instance">The family instance to check.</param>
        /// <param name="domain">The domain of the connector.</param>
        /// <param name="systemType">The system type of the connector.</param>
        /// <param name="flowDirection">The flow direction of the connector.</param>
        /// <returns>True if the family instance contains connectors with the specified characteristics, otherwise false.</returns>
        public static bool ContainsConnector(this FamilyInstance instance, Domain domain, PipeSystemType systemType, FlowDirectionType flowDirection)
        {
            try
            {
                return instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(connector => connector.Domain == domain &&
                                                                                                           connector.PipeSystemType == systemType &&
                                                                                                           connector.Direction == flowDirection).ToList().Any();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for instances placed by a curve or with no location, since the "as" cast
        /// yields null.
        /// </summary>
        public static LocationPoint GetLocationPoint(this FamilyInstance instance)
        {
            try
            {
                var location = instance.Location;

                if (location != null)
                {
                    return location as LocationPoint;
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Only settings whose FamilyVersion is "3" are returned; other versions and construction
        /// failures give null.
        /// </summary>
        public static PFVFamilySettings GetPfvFamilySettings(this Family family)
        {
            try
            {
                var settings = new PFVFamilySettings(family);

                if (settings.FamilyVersion == "3")
                {
                    return settings;
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Null means the settings could not be built for this instance.
        /// </summary>
        public static PFVElementSourceSettings GetPfvSourceSettings(this FamilyInstance instance)
        {
            try
            {
                return new PFVElementSourceSettings(instance);
            }
            catch
            {
                // ignored
            }

            return null;
        }
    }
}
