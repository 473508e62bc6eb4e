// Stand-in for Revit's API (Autodesk.Revit.DB.ExtensibleStorage): not Revit, a plain in-memory model. Schemas are
// kept for the session, as Revit does; an element keeps its entities, so they are saved with the document's XML
// and undone by a rollback. Fields hold text, whole numbers, maps of strings or arrays of bytes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
	public enum AccessLevel
	{
		Public = 1,
		Vendor = 2,
		Application = 3
	}

	public class Schema
	{
		private static readonly Dictionary<Guid, Schema> s_schemas = new Dictionary<Guid, Schema>();

		internal readonly List<string> m_fields = new List<string>();

		internal Schema(Guid guid, string name) { GUID = guid; SchemaName = name; }

		public Guid GUID { get; private set; }
		public string SchemaName { get; internal set; }
		public string VendorId { get; internal set; }
		public string Documentation { get; internal set; }
		public AccessLevel ReadAccessLevel { get; internal set; }
		public AccessLevel WriteAccessLevel { get; internal set; }

		public static Schema Lookup(Guid guid)
		{
			Schema schema;
			return s_schemas.TryGetValue(guid, out schema) ? schema : null;
		}

		/// <summary>The schema's field of the name; null when it has none.</summary>
		public Field GetField(string fieldName) { return m_fields.Contains(fieldName) ? new Field(fieldName) : null; }

		internal static Schema Register(Schema schema)
		{
			if (s_schemas.ContainsKey(schema.GUID))
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("A schema with the GUID " + schema.GUID + " already exists.");
			return s_schemas[schema.GUID] = schema;
		}
	}

	public class SchemaBuilder
	{
		private readonly Schema m_schema;

		public SchemaBuilder(Guid guid) { m_schema = new Schema(guid, ""); }

		public void SetSchemaName(string schemaName) { m_schema.SchemaName = schemaName; }
		public void SetVendorId(string vendorId) { m_schema.VendorId = vendorId; }
		public void SetReadAccessLevel(AccessLevel readAccessLevel) { m_schema.ReadAccessLevel = readAccessLevel; }
		public void SetWriteAccessLevel(AccessLevel writeAccessLevel) { m_schema.WriteAccessLevel = writeAccessLevel; }
		public void SetDocumentation(string documentation) { m_schema.Documentation = documentation; }

		public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
		{
			if (fieldType != typeof(string) && fieldType != typeof(int))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in keeps simple fields of text or whole numbers only.");
			m_schema.m_fields.Add(fieldName);
			return new FieldBuilder();
		}

		public FieldBuilder AddArrayField(string fieldName, Type fieldType)
		{
			if (fieldType != typeof(byte))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in keeps arrays of bytes only.");
			m_schema.m_fields.Add(fieldName);
			return new FieldBuilder();
		}

		public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType)
		{
			if (keyType != typeof(string) || valueType != typeof(string))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in keeps maps of strings only.");
			m_schema.m_fields.Add(fieldName);
			return new FieldBuilder();
		}

		public Schema Finish() { return Schema.Register(m_schema); }
	}

	public class Field
	{
		internal Field(string fieldName) { FieldName = fieldName; }

		public string FieldName { get; private set; }
	}

	public class FieldBuilder
	{
		internal FieldBuilder() { }

		public string Documentation { get; private set; }

		public FieldBuilder SetDocumentation(string documentation) { Documentation = documentation; return this; }
	}

	/// <summary>The values of one schema's fields on one element. It keeps its schema's name and field names, so a
	/// document read from its XML in a later session registers the schemas of its entities again.</summary>
	public class Entity : IXmlLoaded
	{
		internal Guid m_schemaId;
		internal string m_schemaName;
		internal List<string> m_fields = new List<string>();
		internal List<EntityValue> m_values = new List<EntityValue>();

		public Entity() { }
		public Entity(Schema schema) { m_schemaId = schema.GUID; m_schemaName = schema.SchemaName; m_fields.AddRange(schema.m_fields); }

		void IXmlLoaded.OnXmlLoaded()
		{
			if (IsValid() && Schema.Lookup(m_schemaId) == null)
			{
				Schema schema = new Schema(m_schemaId, m_schemaName);
				schema.m_fields.AddRange(m_fields);
				Schema.Register(schema);
			}
		}

		public T Get<T>(Field field) { return Get<T>(field.FieldName); }
		public void Set<T>(Field field, T value) { Set(field.FieldName, value); }

		public Schema Schema { get { return Schema.Lookup(m_schemaId); } }
		public bool IsValid() { return m_schemaId != Guid.Empty; }

		private EntityValue Value(string fieldName)
		{
			if (!IsValid() || !Schema.m_fields.Contains(fieldName))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The field " + fieldName + " is not in the entity's schema.");
			return m_values.FirstOrDefault(v => v.m_field == fieldName);
		}

		/// <summary>The field's value; a field never set gives its type's empty value ("", 0, no items).</summary>
		public T Get<T>(string fieldName)
		{
			EntityValue v = Value(fieldName);
			if (typeof(T) == typeof(string))
				return (T)(object)(v == null || v.m_text == null ? "" : v.m_text);
			if (typeof(T) == typeof(int))
				return (T)(object)(v == null || v.m_text == null ? 0 : int.Parse(v.m_text, CultureInfo.InvariantCulture));
			if (typeof(T) == typeof(IList<byte>))
				return (T)(object)new List<byte>(v == null ? new List<byte>() : v.m_bytes);
			return (T)(object)new Dictionary<string, string>(v == null ? new Dictionary<string, string>() : v.m_map);
		}

		public void Set<T>(string fieldName, T value)
		{
			EntityValue v = Value(fieldName);
			if (v == null)
				m_values.Add(v = new EntityValue { m_field = fieldName });
			if (value is IDictionary<string, string> map)
				v.m_map = new Dictionary<string, string>(map);
			else if (value is IList<byte> bytes)
				v.m_bytes = new List<byte>(bytes);
			else
				v.m_text = Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}

	internal class EntityValue
	{
		internal string m_field;
		internal Dictionary<string, string> m_map = new Dictionary<string, string>();
		internal string m_text;
		internal List<byte> m_bytes = new List<byte>();
	}
}

namespace Autodesk.Revit.DB
{
	public partial class Element
	{
		internal List<Entity> m_entities = new List<Entity>();

		/// <summary>A copy of the element's entity of the schema (an invalid entity when it has none).</summary>
		public Entity GetEntity(Schema schema)
		{
			Entity entity = m_entities.FirstOrDefault(e => e.m_schemaId == schema.GUID);
			return entity == null ? new Entity() : (Entity)ObjectXml.Read(ObjectXml.Write(entity));
		}

		public void SetEntity(Entity entity)
		{
			m_document?.CheckModifiable();
			if (!entity.IsValid())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The entity is not valid.");
			m_entities.RemoveAll(e => e.m_schemaId == entity.m_schemaId);
			m_entities.Add((Entity)ObjectXml.Read(ObjectXml.Write(entity)));
		}

		/// <summary>Removes the element's entity of the schema; false when it had none.</summary>
		public bool DeleteEntity(Schema schema)
		{
			m_document?.CheckModifiable();
			return m_entities.RemoveAll(e => e.m_schemaId == schema.GUID) > 0;
		}
	}
}
