// Stand-in for Revit's API (materials and their appearance assets: Material's look, AppearanceAssetElement,
// AppearanceAssetEditScope, Autodesk.Revit.DB.Visual assets and their properties): not Revit, plain named
// property sets saved with the document.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
	public partial class Material
	{
		internal Color m_color = new Color(127, 127, 127);
		internal int m_transparency;
		internal int m_shininess;
		internal long m_appearanceAssetId = -1;

		public Color Color { get { return m_color; } set { m_document.CheckModifiable(); m_color = value; } }
		public int Transparency { get { return m_transparency; } set { m_document.CheckModifiable(); m_transparency = value; } }
		public int Shininess { get { return m_shininess; } set { m_document.CheckModifiable(); m_shininess = value; } }

		public ElementId AppearanceAssetId
		{
			get { return new ElementId(m_appearanceAssetId); }
			set { m_document.CheckModifiable(); m_appearanceAssetId = value.Value; }
		}
	}

	/// <summary>An element holding an appearance asset that materials use.</summary>
	public partial class AppearanceAssetElement : Element
	{
		internal Asset m_asset = new Asset();

	}

	/// <summary>Edits an appearance asset: Start hands out the asset, Commit keeps the changes (made in the document's open transaction).</summary>
	public class AppearanceAssetEditScope : System.IDisposable
	{
		private readonly Document m_document;
		private bool m_started;

		public AppearanceAssetEditScope(Document document) { m_document = document; }

		public Asset Start(ElementId assetElementId)
		{
			m_document.CheckModifiable();
			AppearanceAssetElement element = m_document.GetElement(assetElementId) as AppearanceAssetElement;
			if (element == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not an appearance asset element.");
			m_started = true;
			return element.m_asset;
		}

		public void Commit(bool updateRenderingAsset)
		{
			if (!m_started)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The edit scope has not been started.");
			m_started = false;
		}

		public void Dispose() { m_started = false; }
	}
}

namespace Autodesk.Revit.DB.Visual
{
	/// <summary>An appearance asset: named properties (colours, numbers) that give a material its look.</summary>
	public class Asset
	{
		internal List<AssetProperty> m_properties = new List<AssetProperty>();

		public AssetProperty FindByName(string name) { return m_properties.FirstOrDefault(p => p.m_name == name); }
	}

	public abstract class AssetProperty
	{
		internal string m_name;
		internal bool m_readOnly;

		public string Name { get { return m_name; } }
		public bool IsEditable() { return !m_readOnly; }
	}

	public class AssetPropertyDouble : AssetProperty
	{
		internal double m_value;

		public double Value { get { return m_value; } set { m_value = value; } }
	}

	/// <summary>Four doubles: a colour's red, green and blue from 0 to 1, and alpha.</summary>
	public class AssetPropertyDoubleArray4d : AssetProperty
	{
		internal double[] m_values = new double[] { 0, 0, 0, 1 };

		public void SetValueAsColor(Color color)
		{
			m_values = new double[] { color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0, m_values[3] };
		}
	}
}
