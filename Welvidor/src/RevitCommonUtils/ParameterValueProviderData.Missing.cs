/*
 * Adds the Revit storage type to the parameter value provider data.
 */
namespace Welvidor.RevitCommonUtils
{
    public partial class ParameterValueProviderData
    {
        public Autodesk.Revit.DB.StorageType storageType { get; set; }
    }
}
