using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The data of one extensible-storage schema (given by the subclass) on one element. The element's entity
    /// is read on first use and kept; changes are written to the element by save(), in the caller's
    /// transaction.
    /// </summary>
    public abstract class CExtStorage
    {
        protected Autodesk.Revit.DB.Element m_element;

        /// <summary>
        /// The entity being read and changed; null while the element has none (isEmpty).
        /// </summary>
        protected CExtStorageEntity m_entity;

        protected CExtStorage(Autodesk.Revit.DB.Element elem)
        {
            m_element = elem;
        }

        public abstract Schema schema { get; set; }

        protected abstract void createSchema();

        /// <summary>
        /// True when the element holds no entity of the schema and none was started with initBlank.
        /// </summary>
        public bool isEmpty
        {
            get
            {
                loadElementData();
                return m_entity == null;
            }
        }

        /// <summary>
        /// Reads the element's entity of the schema, once.
        /// </summary>
        public void loadElementData()
        {
            if (m_entity == null)
            {
                Entity entity = m_element.GetEntity(schema);
                if (entity.IsValid())
                {
                    m_entity = new CExtStorageEntity(entity);
                }
            }
        }

        /// <summary>
        /// Starts an empty entity of the schema; the element gets it on save().
        /// </summary>
        public void initBlank()
        {
            m_entity = new CExtStorageEntity(new Entity(schema));
        }

        /// <summary>
        /// Removes the schema's entity from the element.
        /// </summary>
        public void reset()
        {
            m_element.DeleteEntity(schema);
            m_entity = null;
        }

        /// <summary>
        /// Writes the entity to the element; nothing when it is empty.
        /// </summary>
        public void save()
        {
            if (m_entity != null)
            {
                m_element.SetEntity(m_entity.ApiEntity);
            }
        }

        /// <summary>
        /// The value of a field; the type's empty value when the element holds no entity.
        /// </summary>
        public T getFieldValue<T>(string fieldName)
        {
            loadElementData();
            return m_entity == null ? new Entity(schema).Get<T>(fieldName) : m_entity.ApiEntity.Get<T>(fieldName);
        }

        /// <summary>
        /// Sets a field, starting an entity when the element holds none; save() writes it.
        /// </summary>
        public void setFieldValue<T>(string fieldName, T value)
        {
            if (isEmpty)
            {
                initBlank();
            }
            m_entity.SetFieldValue(fieldName, value);
        }
    }

    /// <summary>
    /// An entity of Revit's extensible storage, changed field by field.
    /// </summary>
    public class CExtStorageEntity
    {
        private readonly Entity m_apiEntity;

        public CExtStorageEntity(Entity entity)
        {
            m_apiEntity = entity;
        }

        public Entity ApiEntity
        {
            get { return m_apiEntity; }
        }

        public void SetFieldValue<T>(string fieldName, T value)
        {
            m_apiEntity.Set(fieldName, value);
        }
    }
}
