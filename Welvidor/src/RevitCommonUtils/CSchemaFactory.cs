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

        /// <summary>
        /// The schema with the given id, made on first use in the session: one string map field
        /// (ElementSettings.FieldName) of named settings.
        /// </summary>
        public static Schema GetSchema(Guid schemaId)
        {
            Schema schema = Schema.Lookup(schemaId);
            if (schema == null)
            {
                SchemaBuilder builder = new SchemaBuilder(schemaId);
                builder.SetSchemaName("ElementSettings");
                builder.AddMapField(Welvidor.RevitAPI.ExtStorage.ElementSettings.FieldName, typeof(string), typeof(string));
                schema = builder.Finish();
            }
            return schema;
        }
    }
}
