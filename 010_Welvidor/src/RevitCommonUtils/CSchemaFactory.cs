using System;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CSchemaFactory
    {
        /// <summary>
        /// Fixed schema identifier; changing it would stop existing stored entities from being
        /// found.
        /// </summary>
        public static Guid SchemaId_ElementSettings = new Guid("4142A05D-4095-4108-A86A-27180E33A2C8");
    }
}
