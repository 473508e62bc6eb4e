// Stand-in for Revit's API: the stand-in's own plain XML form of its documents (not Revit's .rvt/.rfa format).
// Each object is an element named after its class; its fields are child elements named after the field
// (without the "m_" prefix). Simple values (numbers, text, enums, ids, points) are written as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
	/// <summary>
	/// Writes an object to XML and reads it back by reflection. Write takes each instance field of
	/// the class and its bases, except NonSerialized ones and those whose names contain '&lt;', and
	/// skips null values. It writes simple values as invariant-culture text, dictionaries as 'e'
	/// children keyed by a 'k' attribute, lists as 'i' or 'null' children, and other objects as
	/// nested elements. Read finds the class by element name, preferring Autodesk.Revit.DB when
	/// names clash, and fills the fields it finds. It sets missing reference fields to null or an
	/// empty collection, then calls OnXmlLoaded.
	/// </summary>
	internal static class ObjectXml
	{
		private static readonly Dictionary<string, Type> s_types = typeof(ObjectXml).Assembly.GetTypes()
			.Where(t => !t.IsAbstract || t.IsSealed)
			.GroupBy(t => t.Name)
			.ToDictionary(g => g.Key, g => g.OrderBy(t => t.Namespace == "Autodesk.Revit.DB" ? 0 : 1).First());

		private static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.Name.Contains("<"))
						yield return f;
		}

		private static string FieldTag(FieldInfo f) { return f.Name.StartsWith("m_") ? f.Name.Substring(2) : f.Name; }

		private static bool IsSimple(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Guid) || t == typeof(XYZ) || t == typeof(ElementId) || t == typeof(ForgeTypeId);
		}

		private static string ToText(object v)
		{
			switch (v)
			{
				case XYZ p: return string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", p.X, p.Y, p.Z);
				case ElementId id: return id.ToString();
				case ForgeTypeId f: return f.TypeId;
				case double d: return d.ToString("R", CultureInfo.InvariantCulture);
				case IFormattable fo: return fo.ToString(null, CultureInfo.InvariantCulture);
				default: return v.ToString();
			}
		}

		private static object FromText(Type t, string s)
		{
			if (t == typeof(string)) return s;
			if (t == typeof(XYZ))
			{
				double[] c = s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
				return new XYZ(c[0], c[1], c[2]);
			}
			if (t == typeof(ElementId)) return new ElementId(long.Parse(s, CultureInfo.InvariantCulture));
			if (t == typeof(ForgeTypeId)) return new ForgeTypeId(s);
			if (t == typeof(Guid)) return new Guid(s);
			if (t.IsEnum) return Enum.Parse(t, s);
			return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		}

		public static XElement Write(object o)
		{
			XElement e = new XElement(o.GetType().Name);
			foreach (FieldInfo f in Fields(o.GetType()))
			{
				object v = f.GetValue(o);
				if (v != null)
					e.Add(WriteValue(FieldTag(f), v));
			}
			return e;
		}

		private static XElement WriteValue(string tag, object v)
		{
			if (IsSimple(v.GetType()))
				return new XElement(tag, ToText(v));
			if (v is IDictionary dict)
				return new XElement(tag, dict.Keys.Cast<object>().Select(k => new XElement("e", new XAttribute("k", ToText(k)), IsSimple(dict[k].GetType()) ? (object)ToText(dict[k]) : Write(dict[k]))));
			if (v is IList list)
				return new XElement(tag, list.Cast<object>().Select(i => i == null ? new XElement("null") : IsSimple(i.GetType()) ? new XElement("i", ToText(i)) : Write(i)));
			return new XElement(tag, Write(v));
		}

		/// <summary>Reads an object written by Write; fills <paramref name="into"/> when given, so the object keeps its identity.</summary>
		public static object Read(XElement e, object into = null)
		{
			Type t = into != null ? into.GetType() : Resolve(e.Name.LocalName);
			object o = into ?? FormatterServices.GetUninitializedObject(t);
			Dictionary<string, XElement> children = e.Elements().GroupBy(c => c.Name.LocalName).ToDictionary(g => g.Key, g => g.First());
			foreach (FieldInfo f in Fields(t))
			{
				XElement c;
				if (children.TryGetValue(FieldTag(f), out c))
					f.SetValue(o, ReadValue(f.FieldType, c));
				else if (into != null || !f.FieldType.IsValueType)
					f.SetValue(o, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : DefaultFor(f.FieldType));
			}
			(o as IXmlLoaded)?.OnXmlLoaded();
			return o;
		}

		private static object DefaultFor(Type t)
		{
			// Collections are never left null, so hand-written files may leave out empty lists.
			if (typeof(IList).IsAssignableFrom(t) && !t.IsArray || typeof(IDictionary).IsAssignableFrom(t))
				return Activator.CreateInstance(t);
			return null;
		}

		private static Type Resolve(string name)
		{
			Type t;
			if (!s_types.TryGetValue(name, out t))
				throw new FormatException("Unknown element <" + name + "> in a stand-in document.");
			return t;
		}

		private static object ReadValue(Type t, XElement c)
		{
			if (IsSimple(t) || Nullable.GetUnderlyingType(t) != null)
				return FromText(Nullable.GetUnderlyingType(t) ?? t, c.Value);
			if (typeof(IDictionary).IsAssignableFrom(t))
			{
				IDictionary d = (IDictionary)Activator.CreateInstance(t);
				Type[] a = t.GetGenericArguments();
				foreach (XElement x in c.Elements("e"))
					d[FromText(a[0], (string)x.Attribute("k"))] = IsSimple(a[1]) ? FromText(a[1], x.Value) : Read(x.Elements().First());
				return d;
			}
			if (t.IsArray || typeof(IList).IsAssignableFrom(t))
			{
				Type it = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = c.Elements().Select(x => x.Name == "null" ? null : x.Name == "i" ? FromText(it, x.Value) : Read(x)).ToList();
				if (t.IsArray)
				{
					Array arr = Array.CreateInstance(it, items.Count);
					for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
					return arr;
				}
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object i in items) l.Add(i);
				return l;
			}
			XElement inner = c.Elements().FirstOrDefault();
			return inner == null ? null : Read(inner);
		}
	}

	/// <summary>Objects that rebuild links that are not written (owner document, owner element) after reading.</summary>
	internal interface IXmlLoaded
	{
		void OnXmlLoaded();
	}
}
