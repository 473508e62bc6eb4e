// Stand-in for Revit's API (family documents, loading families into projects, placing instances): not Revit,
// a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Document
	{
		public FamilyManager FamilyManager { get { return IsFamilyDocument ? new FamilyManager(this) : null; } }
		public Family OwnerFamily { get { return IsFamilyDocument ? (Family)GetElement(new ElementId(m_data.m_family.m_ownerFamilyId)) : null; } }
		public Autodesk.Revit.Creation.Document Create { get { return new Autodesk.Revit.Creation.Document(this); } }
		public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate { get { return IsFamilyDocument ? new Autodesk.Revit.Creation.FamilyItemFactory(this) : null; } }

		internal static DocumentData Copy(DocumentData data)
		{
			return (DocumentData)ObjectXml.Read(ObjectXml.Write(data));
		}

		public bool LoadFamily(string filename)
		{
			Family family;
			return LoadFamily(filename, null, out family);
		}

		public bool LoadFamily(string filename, out Family family)
		{
			return LoadFamily(filename, null, out family);
		}

		public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
		{
			CheckModifiable();
			if (!System.IO.File.Exists(filename))
				throw new Autodesk.Revit.Exceptions.FileNotFoundException("The file " + filename + " does not exist.");
			// The family file is read as XML and turned into document data here. Revit reads its
			// binary family files, which XElement.Load cannot parse.
			DocumentData data = DataFromXml(System.Xml.Linq.XElement.Load(filename));
			if (!data.m_isFamilyDocument)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file " + filename + " is not a family.");
			return Load(data, System.IO.Path.GetFileNameWithoutExtension(filename), familyLoadOptions, out family);
		}

		/// <summary>Loads this family document into a project (or into another family), in a transaction of its own there.</summary>
		public Family LoadFamily(Document targetDocument)
		{
			return LoadFamily(targetDocument, null);
		}

		public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
		{
			if (!IsFamilyDocument)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is not a family document.");
			if (targetDocument.IsModifiable)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The target document is modifiable: it must not have an open transaction.");
			Family family;
			using (Transaction t = new Transaction(targetDocument, "Load family"))
			{
				t.Start();
				targetDocument.Load(Copy(m_data), OwnerFamily.Name, familyLoadOptions, out family);
				t.Commit();
			}
			return family;
		}

		private bool Load(DocumentData data, string name, IFamilyLoadOptions options, out Family family)
		{
			Family found = Elements<Family>().FirstOrDefault(f => f.Name == name && f.m_familyData != null);
			family = found;
			bool overwrite = false;
			if (found != null)
			{
				bool inUse = Elements<FamilyInstance>().Any(i => i.Symbol.m_familyId == found.m_id);
				if (options == null || !options.OnFamilyFound(inUse, out overwrite))
				{
					family = null;
					return false;
				}
			}
			else
			{
				Family owner = data.m_elements.OfType<Family>().First(f => f.m_id == data.m_family.m_ownerFamilyId);
				family = AddElement(new Family { m_name = name, m_familyCategoryId = owner.m_familyCategoryId, m_categoryId = owner.m_familyCategoryId });
			}
			family.m_familyData = data;
			// The family element's extensible storage comes with the family.
			family.m_entities = data.m_elements.First(e => e.m_id == data.m_family.m_ownerFamilyId).m_entities.ToList();
			// So do the family's own parameters (keep text readable, always vertical, ...).
			family.m_parameters.Clear();
			foreach (Parameter p in data.m_elements.First(e => e.m_id == data.m_family.m_ownerFamilyId).m_parameters) family.AddParameter(p);
			long familyId = family.m_id;
			foreach (FamilyType type in data.m_family.m_types)
			{
				string typeName = string.IsNullOrWhiteSpace(type.m_name) ? name : type.m_name;
				FamilySymbol symbol = Elements<FamilySymbol>().FirstOrDefault(s => s.m_familyId == familyId && s.m_name == typeName);
				if (symbol != null && !overwrite)
					continue;
				if (symbol == null)
					symbol = AddElement(new FamilySymbol { m_name = typeName, m_familyId = family.m_id, m_categoryId = family.m_familyCategoryId });
				symbol.m_parameters.Clear();
				symbol.m_instanceDefaults.Clear();
				foreach (FamilyParameter fp in data.m_family.m_parameters)
				{
					StoredValue value = type.Get(fp);
					if (value != null && fp.m_storageType == StorageType.ElementId)
						value = new StoredValue { m_elementId = ProjectMaterial(data, value.m_elementId) };
					if (fp.m_isInstance)
					{
						if (value != null) symbol.m_instanceDefaults[fp.m_id] = value;
						continue;
					}
					Parameter p = symbol.AddParameter(fp.NewParameter());
					value?.CopyTo(p);
				}
				symbol.AddBuiltInParameters();
			}
			return true;
		}

		/// <summary>A family's material as Revit brings it into the project: the project's material of that name, made
		/// as a copy of the family's when there is none. Ids of other elements (-1 included) stay as they are.</summary>
		private long ProjectMaterial(DocumentData family, long id)
		{
			Material material = family.m_elements.OfType<Material>().FirstOrDefault(m => m.m_id == id);
			if (material == null)
				return id;
			Material found = Elements<Material>().FirstOrDefault(m => m.m_name == material.m_name);
			if (found != null)
				return found.m_id;
			Material copy = (Material)ObjectXml.Read(ObjectXml.Write(material));
			copy.m_appearanceAssetId = -1;
			return AddElement(copy).m_id;
		}

		/// <summary>Opens a copy of a loaded family as a family document.</summary>
		public Document EditFamily(Family loadedFamily)
		{
			if (IsModifiable)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has an open transaction.");
			if (loadedFamily.m_familyData == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The family is not editable.");
			Document doc = new Document(Application, Copy(loadedFamily.m_familyData));
			doc.m_data.m_title = loadedFamily.Name;
			// The family document's own family has the loaded family's name, so loading it back updates that family.
			doc.OwnerFamily.m_name = loadedFamily.Name;
			Application.m_documents.Add(doc);
			return doc;
		}
	}

	public partial class FamilySymbol
	{
		partial void AddTypeParameters();

		internal void AddBuiltInParameters()
		{
			AddBuiltIn(BuiltInParameter.SYMBOL_NAME_PARAM, "Type Name", StorageType.String, null, true).SetInternal(m_name);
			AddBuiltIn(BuiltInParameter.ALL_MODEL_FAMILY_NAME, "Family Name", StorageType.String, null, true).SetInternal(Family.Name);
			AddTypeParameters();
		}
	}

	public partial class FamilyInstance
	{
		partial void AddFamilyContent(DocumentData familyData);

		internal override void OnAdded()
		{
			FamilySymbol symbol = Symbol;
			Family family = symbol.Family;
			foreach (FamilyParameter fp in family.m_familyData.m_family.m_parameters.Where(p => p.m_isInstance))
			{
				Parameter p = AddParameter(fp.NewParameter());
				StoredValue value;
				if (symbol.m_instanceDefaults.TryGetValue(fp.m_id, out value)) value.CopyTo(p);
			}
			AddBuiltIn(BuiltInParameter.ELEM_TYPE_PARAM, "Type", StorageType.ElementId, null, true).SetInternal(symbol.Id);
			AddBuiltIn(BuiltInParameter.ELEM_FAMILY_PARAM, "Family", StorageType.ElementId, null, true).SetInternal(family.Id);
			// A family nested in a family document can be switched off.
			if (m_document.IsFamilyDocument)
				AddBuiltIn(BuiltInParameter.IS_VISIBLE_PARAM, "Visible", StorageType.Integer, SpecTypeId.Boolean.YesNo).SetInternal(1);
			if (m_levelId != -1)
				AddBuiltIn(BuiltInParameter.FAMILY_LEVEL_PARAM, "Level", StorageType.ElementId, null, true).SetInternal(new ElementId(m_levelId));
			// An instance on a level of a project stands at an offset from it.
			if (m_levelId != -1 && !m_document.IsFamilyDocument && Location is LocationPoint point)
				AddBuiltIn(BuiltInParameter.RBS_OFFSET_PARAM, "Offset", StorageType.Double, SpecTypeId.Length).SetInternal(point.Point.Z - ((Level)m_document.GetElement(new ElementId(m_levelId))).Elevation);
			// An air terminal's air flow is a parameter of the instance.
			if (m_categoryId == (long)BuiltInCategory.OST_DuctTerminal)
				AddBuiltIn(BuiltInParameter.RBS_DUCT_FLOW_PARAM, "Flow", StorageType.Double, SpecTypeId.AirFlow);
			AddFamilyContent(family.m_familyData);
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Structure;

	public partial class Document
	{
		internal readonly Autodesk.Revit.DB.Document m_document;

		internal Document(Autodesk.Revit.DB.Document document) { m_document = document; }

		private FamilyInstance Place(XYZ location, FamilySymbol symbol, Level level, Element host)
		{
			m_document.CheckModifiable();
			if (!symbol.IsActive)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
			FamilyInstance instance = new FamilyInstance
			{
				m_typeId = symbol.m_id,
				m_categoryId = symbol.m_categoryId,
				m_levelId = level == null ? -1 : level.m_id,
				m_hostId = host == null ? -1 : host.m_id,
				m_location = new LocationPoint(location),
			};
			return m_document.AddElement(instance);
		}

		/// <summary>
		/// Here and in the two overloads below, structuralType is dropped before Place. Revit uses
		/// it to make the instance a structural beam, brace, column or footing.
		/// </summary>
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
		{
			return Place(location, symbol, null, null);
		}

		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
		{
			return Place(location, symbol, level, null);
		}

		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType structuralType)
		{
			return Place(location, symbol, host as Level, host is Level ? null : host);
		}
	}

	public partial class FamilyItemFactory
	{
		internal readonly Autodesk.Revit.DB.Document m_document;

		internal FamilyItemFactory(Autodesk.Revit.DB.Document document) { m_document = document; }
	}
}

namespace Autodesk.Revit.DB.Structure
{
	public enum StructuralType
	{
		NonStructural = 0,
		Beam = 1,
		Brace = 2,
		Column = 3,
		Footing = 4,
		UnknownFraming = 5,
	}
}
