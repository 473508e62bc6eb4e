// Stand-in for Revit's API (the ribbon of Autodesk.Revit.UI: tabs, panels, push and split buttons): not Revit. Tabs
// are the tabs of the ribbon control (Autodesk.Windows.ComponentManager.Ribbon); panels and buttons are plain
// records the host prints. Image properties are WPF types, as in Revit (see UI.cs).
using System.Collections.Generic;
using System.Linq;
using Autodesk.Windows;

namespace Autodesk.Revit.UI
{
	/// <summary>Revit's own tabs that add-ins may add panels to.</summary>
	public enum Tab
	{
		AddIns,
	}

	public partial class UIControlledApplication
	{
		internal const string AddInsTabTitle = "Add-Ins";

		internal static bool HasTab(string tabName)
		{
			return ComponentManager.Ribbon.Tabs.Any(t => t.Title == tabName);
		}

		public RibbonPanel CreateRibbonPanel(Tab tab, string panelName)
		{
			return CreateRibbonPanel(AddInsTabTitle, panelName);
		}

		public List<RibbonPanel> GetRibbonPanels(Tab tab)
		{
			return GetRibbonPanels(AddInsTabTitle);
		}
	}

	public partial class RibbonPanel
	{
		public bool Visible { get; set; } = true;

		public IList<RibbonItem> GetItems() { return m_items.ToList(); }
	}

	public partial class PushButtonData
	{
		internal object m_image;
		internal object m_largeImage;
		internal object m_toolTipImage;

		public string ToolTip { get; set; }
		public string LongDescription { get; set; }
		public System.Windows.Media.ImageSource Image { get { return (System.Windows.Media.ImageSource)m_image; } set { m_image = value; } }
		public System.Windows.Media.ImageSource LargeImage { get { return (System.Windows.Media.ImageSource)m_largeImage; } set { m_largeImage = value; } }
		public System.Windows.Media.ImageSource ToolTipImage { get { return (System.Windows.Media.ImageSource)m_toolTipImage; } set { m_toolTipImage = value; } }
	}

	public class SplitButtonData : RibbonItemData
	{
		public SplitButtonData(string name, string text) : base(name) { Text = text; }

		public string Text { get; set; }

		internal override RibbonItem CreateItem() { return new SplitButton(this); }
	}

	public partial class RibbonItem
	{
		public bool Enabled { get; set; } = true;
	}

	/// <summary>A button that holds push buttons; clicking it runs the current one.</summary>
	public class SplitButton : RibbonItem
	{
		private readonly List<PushButton> m_buttons = new List<PushButton>();

		internal SplitButton(SplitButtonData data) : base(data.Name, data.Text) { }

		public PushButton AddPushButton(PushButtonData buttonData)
		{
			PushButton button = (PushButton)buttonData.CreateItem();
			m_buttons.Add(button);
			return button;
		}

		public IList<RibbonItem> GetItems() { return m_buttons.Cast<RibbonItem>().ToList(); }
	}
}
