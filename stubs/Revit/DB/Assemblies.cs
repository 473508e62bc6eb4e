// Stand-in for Revit's API (assemblies and their 3D views): not Revit, plain records. An assembly instance groups
// member elements; its type name is its name; an assembly view is a 3D view tied to one assembly instance.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class AssemblyInstance : Element
	{
		internal List<long> m_memberIds = new List<long>();
		internal long m_namingCategoryId;

		internal AssemblyInstance() { m_categoryId = (long)BuiltInCategory.OST_Assemblies; }

		/// <summary>
		/// Unlike Revit, which throws outside an open transaction, this stub never checks that the
		/// document is modifiable.
		/// </summary>
		public static AssemblyInstance Create(Document document, ICollection<ElementId> assemblyMemberIds, ElementId namingCategoryId)
		{
			if (assemblyMemberIds.Count == 0 || assemblyMemberIds.Any(id => document.GetElement(id) == null))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The members are not valid elements of the document.");
			Category naming = document.Settings.Categories.ById(namingCategoryId.Value);
			AssemblyInstance assembly = new AssemblyInstance { m_namingCategoryId = namingCategoryId.Value, m_memberIds = assemblyMemberIds.Select(id => id.Value).ToList() };
			// Revit names a new assembly type after its naming category.
			assembly.m_name = naming.Name + " " + (document.Elements<AssemblyInstance>().Count() + 1).ToString("000");
			document.AddElement(assembly);
			foreach (ElementId id in assemblyMemberIds) document.GetElement(id).m_assemblyInstanceId = assembly.m_id;
			return assembly;
		}

		public string AssemblyTypeName
		{
			get { return m_name; }
			set { m_document.CheckModifiable(); m_name = value; }
		}

		public ICollection<ElementId> GetMemberIds() { return m_memberIds.Select(id => new ElementId(id)).ToList(); }
	}

	public partial class Element
	{
		internal long m_assemblyInstanceId = -1;

		public ElementId AssemblyInstanceId { get { return new ElementId(m_assemblyInstanceId); } }
	}

	public enum TagOrientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	/// <summary>A tag of one element in one view, of a tag family's type, with its head at a point.</summary>
	public class IndependentTag : Element
	{
		internal long m_taggedId;
		internal long m_viewId;
		internal XYZ m_headPosition;
		internal bool m_hasLeader;
		internal TagOrientation m_orientation;

		/// <summary>
		/// Nor is a transaction checked here, unlike Revit.
		/// </summary>
		public static IndependentTag Create(Document document, ElementId symbolId, ElementId ownerViewId, Reference referenceToTag, bool addLeader, TagOrientation tagOrientation, XYZ pnt)
		{
			FamilySymbol symbol = document.GetElement(symbolId) as FamilySymbol;
			if (symbol == null || !(document.GetElement(ownerViewId) is View) || document.GetElement(referenceToTag.ElementId) == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The tag type, view or tagged element is not valid.");
			return document.AddElement(new IndependentTag { m_name = symbol.Name, m_typeId = symbolId.Value, m_categoryId = symbol.m_categoryId, m_taggedId = referenceToTag.m_elementId,
				m_viewId = ownerViewId.Value, m_headPosition = pnt, m_hasLeader = addLeader, m_orientation = tagOrientation });
		}
	}

	public partial class View3D : View
	{
		internal long m_assemblyInstanceId = -1;
		internal bool m_isTemplate;

		internal View3D() { m_viewType = ViewType.ThreeD; }

		public bool IsTemplate { get { return m_isTemplate; } }
		public ElementId AssociatedAssemblyInstanceId { get { return new ElementId(m_assemblyInstanceId); } }
	}

	public static class AssemblyViewUtils
	{
		/// <summary>
		/// Revit throws an ArgumentException for an id that is not an assembly instance; this stub
		/// fails on the cast instead, or with a null reference for a missing id.
		/// </summary>
		public static View3D Create3DOrthographic(Document document, ElementId assemblyInstanceId)
		{
			AssemblyInstance assembly = (AssemblyInstance)document.GetElement(assemblyInstanceId);
			return document.AddElement(new View3D { m_name = "3D Orthographic: " + assembly.Name, m_assemblyInstanceId = assemblyInstanceId.Value });
		}
	}

	public partial class FilteredElementCollector
	{
		public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
		{
			m_elements = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
		}
	}
}
