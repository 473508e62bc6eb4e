using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Welvidor.RevitAPI.ExtStorage
{
	public static class DataStorageExtension
	{
		/// <summary>
		/// The document's data storage of the name that holds an entity of the schema; null when there is none.
		/// </summary>
		public static DataStorage DataStorageByName(this Document document, Guid schemaId, string name)
		{
			Schema schema = Schema.Lookup(schemaId);
			return new FilteredElementCollector(document).OfClass(typeof(DataStorage)).Cast<DataStorage>()
				.FirstOrDefault(d => d.Name == name && schema != null && d.GetEntity(schema).IsValid());
		}
	}
}
