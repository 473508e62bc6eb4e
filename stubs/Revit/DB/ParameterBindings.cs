// Stand-in for Revit's API (shared parameter files, project parameter bindings, parameter value providers, family
// parameter associations): not Revit, a plain in-memory model. A shared parameter file is Revit's tab-separated text file (*META, *GROUP and
// *PARAM lines). A binding is kept on the document's SharedParameterElement of the definition, so it is saved and
// rolled back with the document; binding adds the parameter to the elements of the bound categories that exist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		/// <summary>
		/// Reads shared parameter files into groups of external definitions, and stores category
		/// bindings on SharedParameterElement: BindingMap's Insert and ReInsert create or reuse
		/// that element, record the instance-or-type choice and the category ids, and add a
		/// parameter to matching existing elements, which value providers then find by id.
		/// </summary>
		public Autodesk.Revit.Creation.Application Create { get { return new Autodesk.Revit.Creation.Application(); } }

		/// <summary>The file named by SharedParametersFilename; null when it is not set or does not exist.</summary>
		public DefinitionFile OpenSharedParameterFile()
		{
			if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
				return null;
			return DefinitionFile.Read(SharedParametersFilename);
		}
	}
}

namespace Autodesk.Revit.Creation
{
	public partial class Application
	{
		internal Application() { }

		public CategorySet NewCategorySet() { return new CategorySet(); }
		public InstanceBinding NewInstanceBinding(CategorySet categorySet) { return new InstanceBinding { Categories = categorySet }; }
		public TypeBinding NewTypeBinding(CategorySet categorySet) { return new TypeBinding { Categories = categorySet }; }
	}
}

namespace Autodesk.Revit.DB
{
	public class DefinitionFile
	{
		/// <summary>The data types of the file that name a spec of the stand-in; other types are written as spec ids.</summary>
		private static readonly Dictionary<string, ForgeTypeId> s_dataTypes = new Dictionary<string, ForgeTypeId>
		{
			{ "TEXT", SpecTypeId.String.Text },
			{ "INTEGER", SpecTypeId.Int.Integer },
			{ "YESNO", SpecTypeId.Boolean.YesNo },
			{ "NUMBER", SpecTypeId.Number },
			{ "LENGTH", SpecTypeId.Length },
			{ "ANGLE", SpecTypeId.Angle },
			{ "HVAC_AIR_FLOW", SpecTypeId.AirFlow },
			{ "HVAC_PRESSURE", SpecTypeId.HvacPressure },
			{ "HVAC_DUCT_SIZE", SpecTypeId.DuctSize },
			{ "PIPING_FLOW", SpecTypeId.Flow },
			{ "PIPING_PRESSURE", SpecTypeId.PipingPressure },
			{ "HVAC_POWER", SpecTypeId.HvacPower },
		};

		private readonly DefinitionGroups m_groups = new DefinitionGroups();

		private DefinitionFile(string filename) { Filename = filename; }

		public string Filename { get; private set; }
		public DefinitionGroups Groups { get { return m_groups; } }

		internal static DefinitionFile Read(string filename)
		{
			DefinitionFile file = new DefinitionFile(filename);
			Dictionary<string, DefinitionGroup> groups = new Dictionary<string, DefinitionGroup>();
			foreach (string line in File.ReadAllLines(filename))
			{
				string[] f = line.Split('\t');
				if (f[0] == "GROUP" && f.Length >= 3)
				{
					groups[f[1]] = new DefinitionGroup(f[2]);
					file.m_groups.m_items.Add(groups[f[1]]);
				}
				else if (f[0] == "PARAM")
				{
					// PARAM GUID NAME DATATYPE DATACATEGORY GROUP VISIBLE DESCRIPTION USERMODIFIABLE ...
					ForgeTypeId spec;
					Guid guid;
					if (f.Length < 9 || !Guid.TryParse(f[1], out guid) || !groups.ContainsKey(f[5]) || !s_dataTypes.TryGetValue(f[3], out spec) && !f[3].Contains(":"))
						throw new Autodesk.Revit.Exceptions.InvalidOperationException("The shared parameter file " + filename + " is invalid: " + line);
					DefinitionGroup group = groups[f[5]];
					group.m_definitions.Add(new ExternalDefinition(f[2], guid, spec ?? new ForgeTypeId(f[3])) { m_visible = f[6] == "1", m_description = f[7], m_groupName = group.Name });
				}
			}
			return file;
		}
	}

	public class DefinitionGroups : IEnumerable<DefinitionGroup>
	{
		internal readonly List<DefinitionGroup> m_items = new List<DefinitionGroup>();

		public bool IsEmpty { get { return m_items.Count == 0; } }
		public DefinitionGroup get_Item(string name) { return m_items.FirstOrDefault(g => g.Name == name); }
		public IEnumerator<DefinitionGroup> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class DefinitionGroup
	{
		internal readonly Definitions m_definitions = new Definitions();

		internal DefinitionGroup(string name) { Name = name; }

		public string Name { get; private set; }
		public Definitions Definitions { get { return m_definitions; } }
	}

	public class Definitions : IEnumerable<Definition>
	{
		private readonly List<Definition> m_items = new List<Definition>();

		internal void Add(Definition definition) { m_items.Add(definition); }
		public IEnumerator<Definition> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public static class GroupTypeId
	{
		public static ForgeTypeId Electrical { get { return new ForgeTypeId("autodesk.parameter.group:electrical-1.0.0"); } }
		public static ForgeTypeId ElectricalEngineering { get { return new ForgeTypeId("autodesk.parameter.group:electricalEngineering-1.0.0"); } }
	}

	public class CategorySet : IEnumerable<Category>
	{
		private readonly List<Category> m_items = new List<Category>();

		public bool Insert(Category category) { if (Contains(category)) return false; m_items.Add(category); return true; }
		public bool Contains(Category category) { return m_items.Any(c => c.Id == category.Id); }
		public IEnumerator<Category> GetEnumerator() { return m_items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public abstract class Binding
	{
	}

	public abstract class ElementBinding : Binding
	{
		public CategorySet Categories { get; set; }
	}

	public class InstanceBinding : ElementBinding
	{
		internal InstanceBinding() { }
	}

	public class TypeBinding : ElementBinding
	{
		internal TypeBinding() { }
	}

	/// <summary>The document's shared parameters bound to categories, by their definitions.</summary>
	public class BindingMap
	{
		private readonly Document m_document;

		internal BindingMap(Document document) { m_document = document; }

		/// <summary>
		/// Only an ExternalDefinition is looked up, so Contains gives false and the indexer gives
		/// null for an InternalDefinition, unlike Revit, which also finds a binding by the
		/// InternalDefinition of a bound parameter.
		/// </summary>
		private SharedParameterElement Bound(Definition definition)
		{
			ExternalDefinition x = definition as ExternalDefinition;
			SharedParameterElement e = x == null ? null : SharedParameterElement.Lookup(m_document, x.GUID);
			return e != null && e.m_categoryIds.Count > 0 ? e : null;
		}

		public bool Contains(Definition definition) { return Bound(definition) != null; }

		/// <summary>A copy of the binding; changes to it take effect through ReInsert.</summary>
		public Binding this[Definition definition]
		{
			get
			{
				SharedParameterElement e = Bound(definition);
				if (e == null)
					return null;
				CategorySet categories = new CategorySet();
				foreach (long id in e.m_categoryIds) categories.Insert(m_document.Settings.Categories.ById(id));
				return e.m_isInstance ? (ElementBinding)new InstanceBinding { Categories = categories } : new TypeBinding { Categories = categories };
			}
		}

		public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
		{
			return !Contains(key) && Bind(key, item, groupTypeId);
		}

		public bool ReInsert(Definition key, Binding item, ForgeTypeId groupTypeId)
		{
			return Bind(key, item, groupTypeId);
		}

		private bool Bind(Definition key, Binding item, ForgeTypeId groupTypeId)
		{
			m_document.CheckModifiable();
			ExternalDefinition x = key as ExternalDefinition;
			ElementBinding binding = item as ElementBinding;
			// This stub throws for any other definition, unlike Revit, whose ReInsert also accepts
			// the InternalDefinition of a parameter that is already bound.
			if (x == null || binding == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("Only shared parameters are bound to categories here.");
			// The group is set only when the element is created here, so a ReInsert with another
			// groupTypeId leaves the group unchanged, whereas Revit moves the parameter to the
			// given group.
			SharedParameterElement e = SharedParameterElement.Lookup(m_document, x.GUID)
				?? m_document.AddElement(new SharedParameterElement(new InternalDefinition(x.Name, BuiltInParameter.INVALID, x.GetDataType()) { m_group = groupTypeId }, x.GUID));
			e.m_isInstance = binding is InstanceBinding;
			e.m_categoryIds = binding.Categories.Select(c => c.Id.Value).ToList();
			foreach (Element target in m_document.Elements<Element>().Where(t => e.m_categoryIds.Contains(t.m_categoryId) && (t is ElementType) != e.m_isInstance && t.get_Parameter(x.GUID) == null))
				target.AddParameter(new Parameter(new ExternalDefinition(x.Name, x.GUID, x.GetDataType()) { m_group = groupTypeId }, FamilyManager.StorageOf(x.GetDataType()), false) { m_id = e.m_id });
			return true;
		}
	}

	public class ParameterElement : Element
	{
		internal InternalDefinition m_definition;

		public InternalDefinition GetDefinition() { return m_definition; }
	}

	public class SharedParameterElement : ParameterElement
	{
		internal Guid m_guid;
		internal bool m_isInstance;
		internal List<long> m_categoryIds = new List<long>();

		internal SharedParameterElement(InternalDefinition definition, Guid guid)
		{
			m_definition = definition;
			m_name = definition.Name;
			m_guid = guid;
		}

		public static SharedParameterElement Lookup(Document document, Guid guid)
		{
			return document.Elements<SharedParameterElement>().FirstOrDefault(e => e.m_guid == guid);
		}
	}

	public partial class Document
	{
		public BindingMap ParameterBindings { get { return new BindingMap(this); } }
	}

	public partial class Parameter
	{
		/// <summary>The family parameter that drives this element parameter of a family document, or -1.</summary>
		internal long m_familyParameterId = -1;
	}

	public partial class FamilyManager
	{
		/// <summary>Lets the family parameter drive the element parameter, which takes the current type's value.</summary>
		public void AssociateElementParameterToFamilyParameter(Parameter elementParameter, FamilyParameter familyParameter)
		{
			m_document.CheckModifiable();
			if (familyParameter != null && familyParameter.m_storageType != elementParameter.m_storageType)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The parameters have different storage types.");
			elementParameter.m_familyParameterId = familyParameter == null ? -1 : familyParameter.m_id;
			StoredValue value = familyParameter == null || CurrentType == null ? null : CurrentType.Get(familyParameter);
			value?.CopyTo(elementParameter);
		}
	}

	public partial class Element
	{
		/// <summary>The stand-in has no groups: no element is in one.</summary>
		public ElementId GroupId { get { return ElementId.InvalidElementId; } }
	}

	/// <summary>Reads the value of one parameter, known by its id, from elements.</summary>
	public abstract class FilterableValueProvider
	{
		internal abstract Parameter Find(Element element);

		public bool IsIntegerValueSupported(Element element) { return Find(element)?.StorageType == StorageType.Integer; }
		public bool IsDoubleValueSupported(Element element) { return Find(element)?.StorageType == StorageType.Double; }
		public bool IsStringValueSupported(Element element) { return Find(element)?.StorageType == StorageType.String; }
		public bool IsElementIdValueSupported(Element element) { return Find(element)?.StorageType == StorageType.ElementId; }
		public int GetIntegerValue(Element element) { return Find(element).AsInteger(); }
		public double GetDoubleValue(Element element) { return Find(element).AsDouble(); }
		public string GetStringValue(Element element) { return Find(element).AsString(); }
		public ElementId GetElementIdValue(Element element) { return Find(element).AsElementId(); }
	}

	public class ParameterValueProvider : FilterableValueProvider
	{
		private readonly ElementId m_parameter;

		public ParameterValueProvider(ElementId parameter) { m_parameter = parameter; }

		internal override Parameter Find(Element element) { return element.m_parameters.FirstOrDefault(p => p.m_id == m_parameter.Value); }
	}
}
