using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Welvidor.RevitAPI.ExtStorage
{
	/// <summary>
	/// Named text settings of an element, kept in one string map field of an extensible-storage schema on
	/// the element. Changes are written to the element by SaveSettings.
	/// </summary>
	public class ElementSettings
	{
		/// <summary>
		/// The map field of the schema that holds the settings.
		/// </summary>
		public const string FieldName = "Settings";

		protected readonly Autodesk.Revit.DB.Element m_element;
		protected readonly Schema m_schema;
		protected readonly IDictionary<string, string> m_values;

		public ElementSettings(Autodesk.Revit.DB.Element element, Schema schema)
		{
			m_element = element;
			m_schema = schema;
			Entity entity = element.GetEntity(schema);
			m_values = entity.IsValid() ? entity.Get<IDictionary<string, string>>(FieldName) : new Dictionary<string, string>();
		}

		/// <summary>
		/// The value of the setting; an empty string when it is not set.
		/// </summary>
		public string GetValue(string name)
		{
			string value;
			return m_values.TryGetValue(name, out value) ? value : string.Empty;
		}

		public void SetValue(string name, string value)
		{
			m_values[name] = value;
		}

		/// <summary>
		/// Removes the setting; nothing when it is not set.
		/// </summary>
		public void ClearValue(string name)
		{
			m_values.Remove(name);
		}

		/// <summary>
		/// Writes the settings to the element, inside the caller's transaction.
		/// </summary>
		public void SaveSettings()
		{
			Entity entity = new Entity(m_schema);
			entity.Set(FieldName, m_values);
			m_element.SetEntity(entity);
		}
	}
}
