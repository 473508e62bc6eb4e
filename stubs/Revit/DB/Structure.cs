// Stand-in for Revit's API (walls and their types, the structural material and asset of a type): not Revit, plain
// records. A wall runs along its location line; its type names its structural material, whose structural asset
// (a property set element) holds the density in internal units (kg/ft³).
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class WallType : ElementType
	{
		internal WallType() { m_categoryId = (long)BuiltInCategory.OST_Walls; }

		/// <summary>A wall type of the structural material (the stand-in's way to have one in a project).</summary>
		public static WallType Create(Document document, string name, ElementId structuralMaterialId)
		{
			WallType type = document.AddElement(new WallType { m_name = name });
			type.AddBuiltIn(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, "Structural Material", StorageType.ElementId).SetInternal(structuralMaterialId);
			return type;
		}
	}

	public class Wall : Element
	{
		internal Wall() { m_categoryId = (long)BuiltInCategory.OST_Walls; }

		public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
		{
			document.CheckModifiable();
			if (!(document.GetElement(wallTypeId) is WallType))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The type is no wall type.");
			return document.AddElement(new Wall { m_typeId = wallTypeId.Value, m_levelId = levelId.Value, m_location = new LocationCurve(curve) });
		}
	}

	public enum StructuralAssetClass
	{
		Undefined = 0,
		Basic = 1,
		Generic = 2,
		Metal = 3,
		Concrete = 4,
		Wood = 5,
		Liquid = 6,
		Gas = 7,
		Plastic = 8,
	}

	public class StructuralAsset
	{
		public StructuralAsset(string name, StructuralAssetClass assetClass)
		{
			Name = name;
			StructuralAssetClass = assetClass;
		}

		public string Name { get; set; }
		public StructuralAssetClass StructuralAssetClass { get; }
		/// <summary>kg/ft³.</summary>
		public double Density { get; set; }
	}

	/// <summary>An element holding a structural asset.</summary>
	public class PropertySetElement : Element
	{
		internal string m_assetName;
		internal StructuralAssetClass m_assetClass;
		internal double m_density;

		public static PropertySetElement Create(Document document, StructuralAsset structuralAsset)
		{
			document.CheckModifiable();
			return document.AddElement(new PropertySetElement { m_name = structuralAsset.Name, m_assetName = structuralAsset.Name, m_assetClass = structuralAsset.StructuralAssetClass, m_density = structuralAsset.Density });
		}

		public StructuralAsset GetStructuralAsset()
		{
			return new StructuralAsset(m_assetName, m_assetClass) { Density = m_density };
		}
	}

	public partial class Material
	{
		internal long m_structuralAssetId = -1;
		internal string m_materialCategory = "";
		internal string m_materialClass = "";

		public ElementId StructuralAssetId { get { return new ElementId(m_structuralAssetId); } set { m_document.CheckModifiable(); m_structuralAssetId = value.Value; } }
		public string MaterialCategory { get { return m_materialCategory; } set { m_document.CheckModifiable(); m_materialCategory = value; } }
		public string MaterialClass { get { return m_materialClass; } set { m_document.CheckModifiable(); m_materialClass = value; } }
	}
}
