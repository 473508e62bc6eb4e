/*
 * Bundles a Revit storage type, a parameter value provider and an internal parameter definition so
 * they travel as one object; the constructor stores all three without checking any of them.
 */
namespace Welvidor.RevitCommonUtils
{
    public partial class ParameterValueProviderData
    {
        public ParameterValueProviderData(Autodesk.Revit.DB.StorageType stgType, Autodesk.Revit.DB.ParameterValueProvider provider, Autodesk.Revit.DB.InternalDefinition def)
        {
            storageType = stgType;
            parameterValueProvider = provider;
            parameterDef = def;
        }

        public Autodesk.Revit.DB.ParameterValueProvider parameterValueProvider { get; set; }
        public Autodesk.Revit.DB.InternalDefinition parameterDef { get; set; }
    }
}
