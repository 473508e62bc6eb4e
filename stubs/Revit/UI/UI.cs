// Stand-in for Revit's API (Autodesk.Revit.UI): not Revit. The host program makes these objects; the ribbon is
// kept as plain records the host prints. Image properties are WPF types, as in Revit, so a call that sets them
// fails under Mono (no WPF there); their values are held as plain objects.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
	public enum Result
	{
		Failed = -1,
		Succeeded = 0,
		Cancelled = 1,
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	/// <summary>
	/// Carries only the application, while Revit's ExternalCommandData also gives the active View
	/// and the JournalData.
	/// </summary>
	public class ExternalCommandData
	{
		internal ExternalCommandData(UIApplication application) { Application = application; }

		public UIApplication Application { get; private set; }
	}

	public partial class UIApplication
	{
		private readonly Autodesk.Revit.ApplicationServices.Application m_application;
		internal UIDocument m_activeUIDocument;

		public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { m_application = application; }

		public Autodesk.Revit.ApplicationServices.Application Application { get { return m_application; } }
		/// <summary>The document the user works in: the one set for a command, else the last project opened.</summary>
		public UIDocument ActiveUIDocument
		{
			get
			{
				if (m_activeUIDocument != null) return m_activeUIDocument;
				Document project = m_application.m_documents.LastOrDefault(d => !d.IsFamilyDocument);
				return project == null ? null : new UIDocument(project);
			}
		}
	}

	public partial class UIDocument
	{
		private readonly Document m_document;

		public UIDocument(Document document) { m_document = document; }

		public Document Document { get { return m_document; } }
		public UIApplication Application { get { return new UIApplication(m_document.Application) { m_activeUIDocument = this }; } }

		public View ActiveView
		{
			get { return m_document.ActiveView; }
			// The setter only stores the view's id, so a null view throws a NullReferenceException
			// here, where Revit throws its own ArgumentNullException.
			set { m_document.m_activeViewId = value.Id.Value; }
		}
	}

	public partial class UIControlledApplication
	{
		private readonly Autodesk.Revit.ApplicationServices.ControlledApplication m_controlledApplication;
		/// <summary>The application's UI side, as Revit keeps it in this private field (add-ins reach it by reflection).</summary>
		private readonly UIApplication m_uiapplication;
		internal readonly List<RibbonPanel> m_panels = new List<RibbonPanel>();

		internal UIControlledApplication(Autodesk.Revit.ApplicationServices.Application application)
		{
			m_controlledApplication = new Autodesk.Revit.ApplicationServices.ControlledApplication(application);
			m_uiapplication = new UIApplication(application);
		}

		public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get { return m_controlledApplication; } }

		public void CreateRibbonTab(string tabName)
		{
			if (HasTab(tabName))
				throw new Autodesk.Revit.Exceptions.ArgumentException("Tab " + tabName + " already exists.");
			Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Title = tabName });
		}

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			if (!HasTab(tabName))
				throw new Autodesk.Revit.Exceptions.ArgumentException("Tab " + tabName + " does not exist.");
			if (m_panels.Any(p => p.m_tab == tabName && p.Name == panelName))
				throw new Autodesk.Revit.Exceptions.ArgumentException("Panel " + panelName + " already exists in tab " + tabName + ".");
			RibbonPanel panel = new RibbonPanel(tabName, panelName);
			m_panels.Add(panel);
			return panel;
		}

		public List<RibbonPanel> GetRibbonPanels(string tabName)
		{
			return m_panels.Where(p => p.m_tab == tabName).ToList();
		}
	}

	public partial class RibbonPanel
	{
		internal readonly string m_tab;
		internal readonly List<RibbonItem> m_items = new List<RibbonItem>();

		internal RibbonPanel(string tab, string name)
		{
			m_tab = tab;
			Name = name;
			Title = name;
		}

		public string Name { get; private set; }
		public string Title { get; set; }

		public RibbonItem AddItem(RibbonItemData itemData)
		{
			RibbonItem item = itemData.CreateItem();
			m_items.Add(item);
			return item;
		}
	}

	public abstract class RibbonItemData
	{
		protected RibbonItemData(string name) { Name = name; }

		public string Name { get; private set; }

		internal abstract RibbonItem CreateItem();
	}

	public partial class PushButtonData : RibbonItemData
	{
		/// <summary>
		/// The assembly name is dropped and the button keeps only the class name, whereas Revit's
		/// PushButtonData keeps it as AssemblyName, the file it loads the command from.
		/// </summary>
		public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
		{
			Text = text;
			ClassName = className;
		}

		public string Text { get; set; }
		public string ClassName { get; set; }

		internal override RibbonItem CreateItem() { return new PushButton(this); }
	}

	public abstract partial class RibbonItem
	{
		protected RibbonItem(string name, string text)
		{
			Name = name;
			ItemText = text;
		}

		public string Name { get; private set; }
		public string ItemText { get; set; }
		public string ToolTip { get; set; }
		public string LongDescription { get; set; }
	}

	public class PushButton : RibbonItem
	{
		private object m_image;
		private object m_largeImage;
		private object m_toolTipImage;

		internal PushButton(PushButtonData data) : base(data.Name, data.Text)
		{
			ClassName = data.ClassName;
			ToolTip = data.ToolTip;
			LongDescription = data.LongDescription;
			m_image = data.m_image;
			m_largeImage = data.m_largeImage;
			m_toolTipImage = data.m_toolTipImage;
		}

		public string ClassName { get; private set; }

		public System.Windows.Media.ImageSource Image { get { return (System.Windows.Media.ImageSource)m_image; } set { m_image = value; } }
		public System.Windows.Media.ImageSource LargeImage { get { return (System.Windows.Media.ImageSource)m_largeImage; } set { m_largeImage = value; } }
		public System.Windows.Media.ImageSource ToolTipImage { get { return (System.Windows.Media.ImageSource)m_toolTipImage; } set { m_toolTipImage = value; } }
	}
}
