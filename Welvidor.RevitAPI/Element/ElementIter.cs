using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;

namespace Welvidor.RevitAPI.Element
{
	/// <summary>
	/// Lists of a document's elements by category and kind.
	/// </summary>
	public static class ElementIter
	{
		/// <summary>
		/// The elements of the category.
		/// </summary>
		public static List<Autodesk.Revit.DB.Element> Elements(this Document document, BuiltInCategory category)
		{
			return new FilteredElementCollector(document).OfCategory(category).ToList();
		}

		/// <summary>
		/// The element types of the class (or a subclass) with the name.
		/// </summary>
		public static List<ElementType> ElementTypes(Document document, Type type, string name)
		{
			return new FilteredElementCollector(document).OfClass(type).OfType<ElementType>().Where(t => t.Name == name).ToList();
		}

		/// <summary>
		/// The views of the category that are of the view type.
		/// </summary>
		public static List<View> ViewInstances(Document document, BuiltInCategory category, ViewType viewType)
		{
			return new FilteredElementCollector(document).OfCategory(category).OfType<View>().Where(v => v.ViewType == viewType).ToList();
		}

		/// <summary>
		/// The duct systems whose system type is of the classification.
		/// </summary>
		public static List<MechanicalSystem> MechanicalSystems(Document document, DuctSystemType systemType)
		{
			return ElementIterGeneric.Elements<MechanicalSystem>(document)
				.Where(s => document.GetElement(s.GetTypeId()) is MechanicalSystemType t && (int)t.SystemClassification == (int)systemType).ToList();
		}

		/// <summary>
		/// The piping systems of the piping system type.
		/// </summary>
		public static List<PipingSystem> PipingSystems(Document document, ElementId systemTypeId)
		{
			return ElementIterGeneric.Elements<PipingSystem>(document).Where(s => s.GetTypeId() == systemTypeId).ToList();
		}

		/// <summary>
		/// The piping system types of the classification.
		/// </summary>
		public static IEnumerable<PipingSystemType> PipingSystemTypes(Document document, MEPSystemClassification classification)
		{
			return ElementIterGeneric.Elements<PipingSystemType>(document).Where(t => t.SystemClassification == classification);
		}

		/// <summary>
		/// The loaded family of the category with the name; null when there is none.
		/// </summary>
		public static Family Family(Document document, BuiltInCategory category, string name)
		{
			return ElementIterGeneric.Elements<Family>(document).FirstOrDefault(f => f.FamilyCategory?.Id.Value == (long)category && f.Name == name);
		}

		/// <summary>
		/// The types of the family (of the category).
		/// </summary>
		public static List<FamilySymbol> FamilySymbols(Document document, BuiltInCategory category, ElementId familyId)
		{
			return ElementIterGeneric.Elements<FamilySymbol>(document)
				.Where(s => s.Family.Id == familyId && s.Category?.Id.Value == (long)category).ToList();
		}
	}

	/// <summary>
	/// Lists of a document's elements by their class.
	/// </summary>
	public static class ElementIterGeneric
	{
		public static List<T> Elements<T>(Document document) where T : Autodesk.Revit.DB.Element
		{
			return new FilteredElementCollector(document).OfClass(typeof(T)).Cast<T>().ToList();
		}

		/// <summary>
		/// A collector of the document's elements of the class, to be filtered further.
		/// </summary>
		public static FilteredElementCollector ElementsCollector<T>(this Document document) where T : Autodesk.Revit.DB.Element
		{
			return new FilteredElementCollector(document).OfClass(typeof(T));
		}
	}

	/// <summary>
	/// The types of a family.
	/// </summary>
	public static class FamilyExtension
	{
		/// <summary>
		/// The family's types, in the order they were made.
		/// </summary>
		public static List<FamilySymbol> Symbols(this Family family)
		{
			return family.GetFamilySymbolIds().OrderBy(id => id.Value).Select(id => (FamilySymbol)family.Document.GetElement(id)).ToList();
		}

		/// <summary>
		/// The family's first type, null when it has none.
		/// </summary>
		public static FamilySymbol LookupSymbol(this Family family)
		{
			return Symbols(family).FirstOrDefault();
		}
	}

	/// <summary>
	/// Placing family instances the same way in projects and in family documents.
	/// </summary>
	public static class DocumentExtension
	{
		public static FamilyInstance NewFamilyInstance(this Document document, XYZ location, FamilySymbol symbol, StructuralType structuralType)
		{
			return document.IsFamilyDocument ? document.FamilyCreate.NewFamilyInstance(location, symbol, structuralType) : document.Create.NewFamilyInstance(location, symbol, structuralType);
		}

		/// <summary>
		/// An instance hosted by the element (a level, a face's element, a sketch plane).
		/// </summary>
		public static FamilyInstance NewFamilyInstance(this Document document, XYZ location, FamilySymbol symbol, Autodesk.Revit.DB.Element host, StructuralType structuralType)
		{
			return document.IsFamilyDocument ? document.FamilyCreate.NewFamilyInstance(location, symbol, host, structuralType) : document.Create.NewFamilyInstance(location, symbol, host, structuralType);
		}
	}

	/// <summary>
	/// Subcategories and their line styles.
	/// </summary>
	public static class LineStyleUtils
	{
		/// <summary>
		/// The subcategory of the category with the name, made when it does not exist yet.
		/// </summary>
		public static Category CreateSubCategory(Document document, BuiltInCategory category, string name)
		{
			Category parent = Category.GetCategory(document, category);
			return parent.SubCategories.Contains(name) ? parent.SubCategories[name] : document.Settings.Categories.NewSubcategory(parent, name);
		}

		/// <summary>
		/// The line style of the category's subcategory with the name, made with the line colour when it
		/// does not exist yet.
		/// </summary>
		public static GraphicsStyle CreateGraphicsStyle(Document document, BuiltInCategory category, string name, Color color, GraphicsStyleType styleType)
		{
			Category parent = Category.GetCategory(document, category);
			Category subCategory = parent.SubCategories[name];
			if (subCategory == null)
			{
				subCategory = document.Settings.Categories.NewSubcategory(parent, name);
				subCategory.LineColor = color;
			}
			return subCategory.GetGraphicsStyle(styleType);
		}
	}
}
