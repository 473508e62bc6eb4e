using Autodesk.Revit.DB;
using Welvidor.RevitAPI.ExtStorage;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Named settings of a family or family type, kept in extensible storage on it (the element
    /// settings schema), so they travel with the family when it is loaded into a project.
    /// </summary>
    public class CFamilySettings : ElementSettings
    {
        public CFamilySettings(Element elem)
            : base(elem, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings))
        {
        }
    }

    /// <summary>
    /// Names of the family settings.
    /// </summary>
    public static class CFamilySettingNames
    {
        public const string QpdConnectorInfo = "QpdConnectorInfo";
        public const string ProductAttachmentsXML = "ProductAttachmentsXML";
        public const string LinkedSizesXML = "LinkedSizesXML";
        public const string DatasetHeaderRecordData = "DatasetHeaderRecordData";
    }
}
