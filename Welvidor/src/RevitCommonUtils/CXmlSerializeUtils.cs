using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace Welvidor.RevitCommonUtils
{
	/// <summary>
	/// Class for XML serializing objects
	/// </summary>
	public class CXmlSerializeUtils
	{
		/// <summary>
		/// Creates an XML from given object
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj">Object to be serializeds</param>
		/// <param name="extra_types">additional types to be serialized, or null</param>
		/// <returns>String representation of the object</returns>
		public static string SerializeObject<T>(T obj,Type[] extra_types)
		{
			MemoryStream file_stream = null;
			string content = null;
			StreamReader sr = null;
			
			XmlSerializer xml_serializer = null;
			
			file_stream = null;
			sr = null;
			
			content = String.Empty;

			// A null extra_types uses the single-type constructor; extra types are needed for
			// derived types serialized through a base-typed member.
			if (extra_types != null)
				xml_serializer = new XmlSerializer(typeof(T), extra_types);
			else
				xml_serializer = new XmlSerializer(typeof(T));

			file_stream = new MemoryStream();

			// XmlSerializer writes the UTF-8 declaration and byte-order mark here, and the UTF-8
			// reader below removes the mark.
			xml_serializer.Serialize(file_stream, obj);
			
			file_stream.Position = 0;
			sr = new StreamReader(file_stream, System.Text.Encoding.UTF8);

			// The result includes the XML declaration, which says utf-8 even though the value is
			// now a .NET string.
			content = sr.ReadToEnd();

			//  close file filestream
			file_stream.Close();
			
			return content;
		}
		
		/// <summary>
		/// Creates an XML file from given object in files system and writes it in given file
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		public static void SerializeObject<T>(T obj, string file_name, Type[] extra_types)
		{
			// define XML serialize class
			FileStream file_stream = null;
			XmlSerializer xml_serializer = null;
			
			// create file and open it for writing
			file_stream = new FileStream(file_name,
				FileMode.Create, FileAccess.Write, FileShare.None);
			
			if (extra_types != null)
				xml_serializer = new XmlSerializer(typeof(T), extra_types);
			else
				xml_serializer = new XmlSerializer(typeof(T));
			
			// If Serialize throws, the Close call below is skipped and the stream stays open until
			// it is finalized.
			xml_serializer.Serialize (file_stream, obj);
			
			//  close file filestream
			file_stream.Close();
		}
		
		/// <summary>
		/// Returns a object which is deserialized from given file
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="file_name">file where from object is deserialized</param>
		/// <returns></returns>
		public static T DeserializeObjectFromFile<T>(string file_name, Type[] extra_types)
		{
			// define XML serialize class
			FileStream file_stream = null;
			XmlSerializer xml_serializer = null;
			
			// open file for reading
			file_stream = new FileStream(file_name,
				FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			
			if (extra_types != null)
				xml_serializer = new XmlSerializer(typeof(T), extra_types);
			else
				xml_serializer = new XmlSerializer(typeof(T));
			
			// deserialize object from file
			T item = (T)xml_serializer.Deserialize(file_stream);
			file_stream.Close();
			
			return item;
		}
		
		public static T DeserializeObject<T>(string xmlContent, Type[] extra_types)
		{
			XmlSerializer xml_serializer = null;

			// create a stream object
			MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlContent));

			if (extra_types != null)
				xml_serializer = new XmlSerializer(typeof(T), extra_types);
			else
				xml_serializer = new XmlSerializer(typeof(T));

			// deserialize content from stream
			return (T)xml_serializer.Deserialize(stream);
		}
	}
}
