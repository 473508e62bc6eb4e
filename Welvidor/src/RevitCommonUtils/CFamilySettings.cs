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

        public Element Elem
        {
            get { return m_element; }
        }

        /// <summary>
        /// True when no setting is set.
        /// </summary>
        public bool IsEmpty
        {
            get { return m_values.Count == 0; }
        }

        /// <summary>
        /// Drops every setting and removes them from the element, in the caller's transaction.
        /// </summary>
        public void Reset()
        {
            m_values.Clear();
            m_element.DeleteEntity(m_schema);
        }

        /// <summary>
        /// Writes the settings to the element inside the caller's open transaction, which commits them.
        /// </summary>
        public void saveWithoutCommit()
        {
            SaveSettings();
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
