/*
 * Loads the document's fluid table by deserializing the XML text stored under the "MC Options" key
 * of a named data storage element into a list of fluid types held in repeated Type elements. A
 * missing storage element, a failed deserialization or a null result all produce an empty
 * instance. Callers therefore always get an object but must check Itemlist for null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Fluid
{
    [XmlRoot(ElementName = "FluidTypes")]
    public class McRevFluidTypes
    {
        public static McRevFluidTypes GetFluidTypes(Document doc)
        {
            McRevFluidTypes ret = null;
            try
            {
                string xmlStr = GetFluidTypesDataAsXml(doc);
                ret = XmlSerializeUtils.DeserializeObjectUnicode<McRevFluidTypes>(xmlStr);
                if (ret == null)
                    ret = new McRevFluidTypes();
            }
            catch (Exception)
            {
                ret = new McRevFluidTypes();
            }
            return ret;
        }

        private static string GetFluidTypesDataAsXml(Document doc)
        {
            // The storage element is found by its name, "MC Fluid Types", within the
            // element-settings schema.
            DataStorage dataStorage = doc.DataStorageByName(CSchemaFactory.SchemaId_ElementSettings, "MC Fluid Types");
            if (dataStorage != null)
            {
                ElementSettings elemSetting = new ElementSettings(dataStorage, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));
                string temp = elemSetting.GetValue("MC Options");
                return temp;
            }
            return string.Empty;
        }

        [XmlElement(ElementName = "Type")]
        public List<McRevFluidType> Itemlist { get; set; }
    }
}
