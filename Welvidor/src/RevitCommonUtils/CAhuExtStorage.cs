/*
 * Gives Revit elements an extensible-storage schema with two string-to-string map fields,
 * "properties" and "documents", kept in one static field that every instance shares. The schema
 * getter builds it on first use through createSchema. createSchema first looks the fixed GUID up
 * among the schemas already registered and only builds a new one when that lookup finds nothing. A
 * failed build ends in InvalidOperationException.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Welvidor.RevitCommonUtils
{
    internal class CAhuExtStorage : CExtStorage
    {
        /// <summary>
        /// Static, so the getter and setter of any instance read and replace the same schema.
        /// </summary>
        protected static Schema sm_schema;

        public CAhuExtStorage(Autodesk.Revit.DB.Element elem) : base(elem)
        {
        }

        public override Schema schema
        {
            get
            {
                if (sm_schema == null)
                {
                    createSchema();
                }
                return sm_schema;
            }
            set
            {
                sm_schema = value;
            }
        }

        protected override void createSchema()
        {
            if (sm_schema == null)
            {
                Guid schemaGuid = new Guid("4878e97d-7bdb-4012-a366-73f7cb238807");
                // Reuses a schema already registered under this GUID, so the builder below only
                // runs when none is registered yet.
                sm_schema = Schema.Lookup(schemaGuid);
                if (sm_schema == null)
                {
                    SchemaBuilder builder = new SchemaBuilder(schemaGuid);
                    builder.SetSchemaName("BelviLix_AhuData");
                    builder.SetVendorId("EXAMPLEVENDOR");
                    builder.SetReadAccessLevel(AccessLevel.Public);
                    builder.SetWriteAccessLevel(AccessLevel.Public);
                    builder.SetDocumentation("Schema for BelviLix Ahu data");
                    builder.AddMapField("properties", typeof(string), typeof(string));
                    builder.AddMapField("documents", typeof(string), typeof(string));
                    try
                    {
                        // Any exception from Finish becomes null, so the check below reports it as
                        // a single InvalidOperationException.
                        sm_schema = builder.Finish();
                    }
                    catch (Exception)
                    {
                        sm_schema = null;
                    }
                    if (sm_schema == null)
                    {
                        throw new InvalidOperationException("Schema could not be created.");
                    }
                }
            }
        }
    }
}
