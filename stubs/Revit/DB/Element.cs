// Stand-in for Revit's API (Autodesk.Revit.DB elements): not Revit, a plain in-memory model for running the add-ins.
// An element belongs to one document, has an id, a name, a category, a type and a list of parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Element : IXmlLoaded
	{
		internal long m_id = -1;
		internal string m_name = "";
		internal long m_categoryId = -1;
		internal long m_typeId = -1;
		internal long m_levelId = -1;
		internal string m_uniqueId = Guid.NewGuid().ToString();
		internal List<Parameter> m_parameters = new List<Parameter>();
		internal Location m_location;
		[NonSerialized] internal Document m_document;
		[NonSerialized] internal bool m_invalid;

		protected Element() { }

		public ElementId Id { get { return new ElementId(m_id); } }
		public Document Document { get { return m_document; } }
		public bool IsValidObject { get { return !m_invalid; } }
		public string UniqueId { get { return m_uniqueId; } }
		public virtual string Name { get { return m_name; } set { m_document?.CheckModifiable(); m_name = value; } }
		public ElementId LevelId { get { return new ElementId(m_levelId); } }
		public Location Location { get { return m_location; } }

		public Category Category { get { return m_categoryId == -1 || m_document == null ? null : m_document.Settings.Categories.ById(m_categoryId); } }

		public ElementId GetTypeId() { return new ElementId(m_typeId); }

		public ParameterSet Parameters
		{
			get
			{
				ParameterSet set = new ParameterSet();
				foreach (Parameter p in m_parameters) set.Insert(p);
				return set;
			}
		}

		public Parameter get_Parameter(BuiltInParameter parameterId)
		{
			return m_parameters.FirstOrDefault(p => p.m_builtIn == parameterId && parameterId != BuiltInParameter.INVALID);
		}

		public Parameter get_Parameter(Guid guid)
		{
			return m_parameters.FirstOrDefault(p => p.m_guid == guid);
		}

		public Parameter get_Parameter(Definition definition)
		{
			return m_parameters.FirstOrDefault(p => p.Definition.Matches(definition));
		}

		public Parameter LookupParameter(string name)
		{
			return m_parameters.FirstOrDefault(p => p.Definition.Name == name);
		}

		/// <summary>Adds a parameter to this element (built-in parameters of the element kind, bound or family parameters).</summary>
		internal Parameter AddParameter(Parameter p)
		{
			p.m_element = this;
			m_parameters.Add(p);
			return p;
		}

		internal Parameter AddBuiltIn(BuiltInParameter bip, string name, StorageType storage, ForgeTypeId spec = null, bool readOnly = false)
		{
			Parameter p = get_Parameter(bip);
			return p ?? AddParameter(new Parameter(new InternalDefinition(name, bip, spec ?? SpecTypeId.String.Text), storage, readOnly));
		}

		internal virtual void OnAdded() { }

		/// <summary>True when deleting the element with this id deletes this element too (an instance of a deleted type, ...).</summary>
		internal virtual bool DependsOn(long id) { return m_typeId == id; }

		public virtual void OnXmlLoaded()
		{
			foreach (Parameter p in m_parameters) p.m_element = this;
		}
	}

	public abstract class Location
	{
	}

	public class LocationPoint : Location
	{
		internal XYZ m_point;
		internal double m_rotation;

		internal LocationPoint(XYZ point) { m_point = point; }

		/// <summary>
		/// The setter stores the point without the open-transaction check that Element.Name makes;
		/// Revit throws when an element's location is changed outside a transaction.
		/// </summary>
		public XYZ Point { get { return m_point; } set { m_point = value; } }
		public double Rotation { get { return m_rotation; } }
	}

	public class LocationCurve : Location
	{
		internal Curve m_curve;

		internal LocationCurve(Curve curve) { m_curve = curve; }

		/// <summary>
		/// The setter stores the curve without the open-transaction check that Element.Name makes;
		/// Revit throws when an element's location is changed outside a transaction.
		/// </summary>
		public Curve Curve { get { return m_curve; } set { m_curve = value; } }
	}

	public partial class ElementType : Element
	{
		/// <summary>
		/// This base version gives an empty string. In Revit, FamilyName gives the name of the
		/// family the type belongs to, including system families.
		/// </summary>
		public virtual string FamilyName { get { return ""; } }
	}

	public partial class Level : Element
	{
		internal double m_elevation;

		internal Level(double elevation, string name)
		{
			m_elevation = elevation;
			m_name = name;
			m_categoryId = (long)BuiltInCategory.OST_Levels;
		}

		public double Elevation { get { return m_elevation; } set { m_document?.CheckModifiable(); m_elevation = value; } }
		/// <summary>The elevation from the project's base point (the stand-in's project base point is at 0).</summary>
		public double ProjectElevation { get { return m_elevation; } }

		public static Level Create(Document document, double elevation)
		{
			return document.AddElement(new Level(elevation, "Level " + (document.Elements<Level>().Count() + 1)));
		}
	}

	public partial class Category
	{
		internal long m_id;
		internal string m_name;
		internal long m_parentId = -1;
		internal Color m_lineColor;
		internal long m_materialId = -1;
		[NonSerialized] internal Document m_document;

		public ElementId Id { get { return new ElementId(m_id); } }
		public string Name { get { return m_name; } }
		public Category Parent { get { return m_parentId == -1 ? null : m_document.Settings.Categories.ById(m_parentId); } }
		public BuiltInCategory BuiltInCategory { get { return m_id < 0 ? (BuiltInCategory)m_id : BuiltInCategory.INVALID; } }

		public CategoryNameMap SubCategories
		{
			get
			{
				CategoryNameMap map = new CategoryNameMap();
				foreach (Category c in m_document.Settings.Categories.All.Where(c => c.m_parentId == m_id)) map.Insert(c.Name, c);
				return map;
			}
		}

		public Color LineColor { get { return m_lineColor; } set { m_document.CheckModifiable(); m_lineColor = value; } }

		public Material Material
		{
			get { return m_materialId == -1 ? null : m_document.GetElement(new ElementId(m_materialId)) as Material; }
			set { m_document.CheckModifiable(); m_materialId = value == null ? -1 : value.m_id; }
		}

		public static Category GetCategory(Document document, BuiltInCategory categoryId)
		{
			return document.Settings.Categories.get_Item(categoryId);
		}
	}

	public class CategoryNameMap : IEnumerable<Category>
	{
		private readonly SortedDictionary<string, Category> m_map = new SortedDictionary<string, Category>();

		public int Size { get { return m_map.Count; } }
		public bool Contains(string key) { return m_map.ContainsKey(key); }
		public Category this[string key] { get { Category c; return m_map.TryGetValue(key, out c) ? c : null; } }
		public bool Insert(string key, Category item) { if (m_map.ContainsKey(key)) return false; m_map[key] = item; return true; }
		public IEnumerator<Category> GetEnumerator() { return m_map.Values.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>The categories of one document: the built-in ones, made when first asked for, and the subcategories added to them.</summary>
	public class Categories : IEnumerable<Category>
	{
		[NonSerialized] internal Document m_document;

		internal IEnumerable<Category> All { get { return m_document.m_data.m_categories; } }

		public Category get_Item(BuiltInCategory categoryId)
		{
			return ById((long)categoryId);
		}

		public Category get_Item(string name)
		{
			return All.FirstOrDefault(c => c.m_parentId == -1 && c.Name == name)
				?? CategoryNames.Names.Where(n => n.Value == name).Select(n => get_Item(n.Key)).FirstOrDefault();
		}

		internal Category ById(long id)
		{
			Category c = All.FirstOrDefault(x => x.m_id == id);
			string name;
			if (c == null && id < 0 && CategoryNames.Names.TryGetValue((BuiltInCategory)id, out name))
			{
				c = new Category { m_id = id, m_name = name, m_document = m_document };
				m_document.m_data.m_categories.Add(c);
			}
			return c;
		}

		public Category NewSubcategory(Category parentCategory, string name)
		{
			m_document.CheckModifiable();
			if (parentCategory.SubCategories.Contains(name))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The name '" + name + "' is already in use.");
			Category c = new Category { m_id = m_document.NewId(), m_name = name, m_parentId = parentCategory.m_id, m_document = m_document };
			m_document.m_data.m_categories.Add(c);
			return c;
		}

		public IEnumerator<Category> GetEnumerator() { return All.Where(c => c.m_parentId == -1).ToList().GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class Settings
	{
		private readonly Categories m_categories;

		internal Settings(Document document) { m_categories = new Categories { m_document = document }; }

		public Categories Categories { get { return m_categories; } }
	}

	public class Color
	{
		internal byte m_red, m_green, m_blue;

		public Color(byte red, byte green, byte blue) { m_red = red; m_green = green; m_blue = blue; }

		public byte Red { get { return m_red; } }
		public byte Green { get { return m_green; } }
		public byte Blue { get { return m_blue; } }
	}

	public partial class Material : Element
	{
	}

	public class ElementSet : IEnumerable<Element>
	{
		private readonly List<Element> m_items = new List<Element>();

		public int Size { get { return m_items.Count; } }
		public bool IsEmpty { get { return m_items.Count == 0; } }
		public void Insert(Element e) { if (!m_items.Contains(e)) m_items.Add(e); }
		public bool Contains(Element e) { return m_items.Contains(e); }
		public IEnumerator<Element> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
