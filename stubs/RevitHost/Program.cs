// Stand-in for the host (Revit): a short console program that does Revit's part and no more. It reads an add-in's
// .addin manifest, loads the assembly, runs the add-in application's OnStartup where it can run here (and prints
// the ribbon it built), opens a project document (a new one with a level and a floor plan, or a stand-in XML file),
// runs the named external command, answers the command's picks from the command line in order (none left = Esc),
// prints the result, the message, the journal and the document's elements, and shuts the applications down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
	internal static class Program
	{
		private const string Usage =
			"usage: RevitHost <add-in manifest .addin> [--command <class>] [--document <stand-in xml file>] [--view <view type>]\n" +
			"                 [--pick x,y,z | --pick <element id>]... [--save <file>] [--families] [--with-belvilix]";

		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}
			string manifest = args[0], command = null, documentPath = null, savePath = null;
			bool families = false, withBelviLix = false;
			ViewType viewType = ViewType.FloorPlan;
			Application app = new Application();
			for (int i = 1; i < args.Length; i += 2)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--families": families = true; i--; break;
					case "--with-belvilix": withBelviLix = true; i--; break;
					case "--command": command = value; break;
					case "--document": documentPath = value; break;
					case "--view": viewType = (ViewType)Enum.Parse(typeof(ViewType), value); break;
					case "--pick": app.m_picks.Enqueue(value); break;
					case "--save": savePath = value; break;
					default:
						Console.Error.WriteLine(Usage);
						return 2;
				}
			}

			UIControlledApplication uiControlled = new UIControlledApplication(app);
			List<Assembly> assemblies = new List<Assembly>();
			List<string> manifests = new List<string> { manifest };
			if (withBelviLix)
				manifests.Insert(0, BelviLixManifest(app));
			foreach (string manifestPath in manifests)
			{
				XElement addins = XElement.Load(manifestPath);
				string folder = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
				foreach (XElement addin in addins.Elements("AddIn"))
				{
					Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addin.Element("Assembly")));
					assemblies.Add(assembly);
					string className = (string)addin.Element("FullClassName");
					// The active add-in id is set once, from the named manifest, and stays for the
					// whole run, even while another manifest's application starts. Revit reports
					// as active the add-in whose code is running.
					if (manifestPath == manifest && addin.Element("AddInId") != null)
						app.m_activeAddInId = new AddInId(new Guid((string)addin.Element("AddInId")));
					Console.WriteLine("Add-in " + (string)addin.Element("Name") + ": " + (string)addin.Attribute("Type") + " " + className);
					// Only Application entries get OnStartup here. A Command entry is not listed
					// under the Add-Ins tab's External Tools as Revit lists it. Instead, the first
					// such entry becomes the command that is run when no --command is given.
					if ((string)addin.Attribute("Type") == "Application")
						StartApplication(app, assembly, className, uiControlled);
					else if (command == null)
						command = className;
				}
			}
			PrintRibbon(uiControlled);
			uiControlled.ControlledApplication.RaiseApplicationInitialized();

			Document doc = documentPath == null ? app.NewProject() : app.OpenDocumentFile(documentPath);
			// DocumentOpened is raised for a new project too. Revit raises DocumentCreated, not
			// DocumentOpened, when it makes a new project.
			uiControlled.ControlledApplication.RaiseDocumentOpened(doc);
			UIDocument uiDoc = new UIDocument(doc);
			View view = doc.Elements<View>().FirstOrDefault(v => v.ViewType == viewType);
			if (view != null)
				uiDoc.ActiveView = view;
			UIApplication uiApp = new UIApplication(app) { m_activeUIDocument = uiDoc };

			int exitCode = 0;
			if (command != null)
			{
				exitCode = RunCommand(assemblies, command, new ExternalCommandData(uiApp));
				Console.WriteLine("Ribbon tabs after the command: " + Tabs());
				Idle(app, uiApp);
			}

			foreach (string comment in app.m_journal)
				Console.WriteLine("Journal: " + comment);
			foreach (Document d in app.m_documents.Where(d => d != doc))
				Console.WriteLine("Open document: " + d.Title + (d.IsFamilyDocument ? " (family)" : ""));
			Print(doc);
			if (families)
				foreach (Family family in doc.Elements<Family>().Where(f => f.m_familyData != null).ToList())
					PrintFamily(doc.EditFamily(family));
			if (savePath != null)
				doc.SaveAs(savePath, new SaveAsOptions { OverwriteExistingFile = true });
			// Only DocumentClosed is raised. Revit raises DocumentClosing before it closes a
			// document.
			uiControlled.ControlledApplication.RaiseDocumentClosed(doc);
			// Revit closes: each add-in application is shut down.
			foreach (IExternalApplication application in app.m_loadedApplications)
			{
				try { Console.WriteLine("OnShutdown: " + application.OnShutdown(uiControlled)); }
				catch (Exception e) { Console.WriteLine("OnShutdown failed: " + Describe(e)); }
			}
			return exitCode;
		}

		/// <summary>
		/// The "BelviLix for Revit" add-in's manifest, where Revit finds it: under the add-ins folder of this Revit
		/// version in %ProgramData% (the environment variable ProgramData points it at this machine's folder).
		/// </summary>
		private static string BelviLixManifest(Application app)
		{
			string programData = Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			return Path.Combine(programData, "Autodesk", "Revit", "Addins", app.VersionNumber, "BelviLix.addin");
		}

		private static void StartApplication(Application app, Assembly assembly, string className, UIControlledApplication uiControlled)
		{
			try
			{
				IExternalApplication application = (IExternalApplication)assembly.CreateInstance(className, false);
				app.m_loadedApplications.Add(application);
				Console.WriteLine("OnStartup: " + application.OnStartup(uiControlled));
			}
			catch (Exception e)
			{
				// Under Mono the ribbon images (WPF ImageSource) can't be made: there is no WPF.
				Console.WriteLine("OnStartup failed: " + Describe(e));
			}
		}

		/// <summary>An exception as the user is told of it: the one a constructor or method threw, its type and first line.</summary>
		private static string Describe(Exception e)
		{
			Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			return inner.GetType().Name + ": " + inner.Message.Split('\n')[0];
		}

		/// <summary>The ribbon's tabs in order, each with its state.</summary>
		private static string Tabs()
		{
			return string.Join(", ", Autodesk.Windows.ComponentManager.Ribbon.Tabs.Select(t => "\"" + t.Title + "\"" + (t.IsActive ? " (active)" : "")));
		}

		/// <summary>The ribbon: the tabs, and the panels and buttons of the tabs that have them.</summary>
		private static void PrintRibbon(UIControlledApplication uiControlled)
		{
			Console.WriteLine("Ribbon tabs: " + Tabs());
			foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs.Where(t => uiControlled.GetRibbonPanels(t.Title).Any()))
			{
				Console.WriteLine("Ribbon tab \"" + tab.Title + "\"");
				foreach (RibbonPanel panel in uiControlled.GetRibbonPanels(tab.Title))
				{
					Console.WriteLine("  panel \"" + panel.Title + "\" (" + panel.Name + ")" + (panel.Visible ? "" : " hidden"));
					foreach (RibbonItem item in panel.GetItems())
						foreach (PushButton button in item is SplitButton split ? split.GetItems().Cast<PushButton>() : new[] { (PushButton)item })
							Console.WriteLine("    " + (item is SplitButton ? "split button \"" + item.ItemText + "\" " : "") + "button \"" + button.ItemText + "\" runs " + button.ClassName + "; tooltip \"" + button.ToolTip + "\"");
				}
			}
		}

		private static int RunCommand(List<Assembly> assemblies, string className, ExternalCommandData data)
		{
			Type type = assemblies.Select(a => a.GetType(className, false)).FirstOrDefault(t => t != null);
			if (type == null)
			{
				Console.WriteLine("Command " + className + " not found");
				return 1;
			}
			string message = "";
			ElementSet elements = new ElementSet();
			Console.WriteLine("Running " + className);
			Result result;
			try
			{
				IExternalCommand cmd = (IExternalCommand)Activator.CreateInstance(type);
				// The element set the command may fill is never shown. Revit highlights those
				// elements when a command fails.
				result = cmd.Execute(data, ref message, elements);
			}
			catch (Exception e)
			{
				// As Revit: an exception out of the command fails it, and the user is told which.
				Console.WriteLine("Command threw " + Describe(e));
				result = Result.Failed;
			}
			Console.WriteLine("Result " + result);
			// The message is printed whatever the result. Revit shows it to the user in a dialog
			// when the command fails.
			if (!string.IsNullOrEmpty(message))
				Console.WriteLine("Message: " + message);
			return result == Result.Succeeded ? 0 : 1;
		}

		/// <summary>
		/// What Revit does after a command: it runs a command the add-in posted (a detail line command draws lines
		/// through the remaining picks) and raises Idling, a few times, as Revit does while the user is idle.
		/// </summary>
		private static void Idle(Application app, UIApplication uiApp)
		{
			for (int i = 0; i < 3; i++)
			{
				List<XYZ> points = app.m_postedCommand == null ? null : app.m_picks.Select(p => p.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray())
					.Where(v => v.Length == 3).Select(v => new XYZ(v[0], v[1], v[2])).ToList();
				if (points != null)
				{
					app.m_picks.Clear();
					Console.WriteLine("Posted command: detail lines through " + points.Count + " points");
				}
				uiApp.RunPostedCommand(points);
				uiApp.RaiseIdling();
			}
		}

		private static void Print(Document doc)
		{
			Console.WriteLine((doc.IsFamilyDocument ? "Family document " : "Project ") + doc.Title + ":");
			foreach (Element e in doc.Elements<Element>())
			{
				Console.WriteLine("  " + Describe(e));
				foreach (Parameter p in e.Parameters.Where(p => p.HasValue))
					Console.WriteLine("      " + p.Definition.Name + " = " + p.AsValueString());
				FamilyInstance instance = e as FamilyInstance;
				if (instance != null && instance.MEPModel != null)
					foreach (Connector c in instance.MEPModel.ConnectorManager.Connectors)
						Console.WriteLine("      connector " + Describe(c));
			}
		}

		/// <summary>A loaded family's document: its types with their values, then its elements.</summary>
		private static void PrintFamily(Document family)
		{
			Console.WriteLine("Family document " + family.Title + ":");
			FamilyManager manager = family.FamilyManager;
			foreach (FamilyType type in manager.TypesList)
				Console.WriteLine("  type \"" + type.Name + "\": " + string.Join(", ", manager.GetParameters().Where(type.HasValue).Select(p => p.Definition.Name + " = " + Value(type, p))));
			foreach (FamilyParameter p in manager.GetParameters().Where(p => !string.IsNullOrEmpty(p.Formula)))
				Console.WriteLine("  formula " + p.Definition.Name + " = " + p.Formula);
			foreach (Element e in family.Elements<Element>().Where(e => !(e is ModelCurve) && !(e is SketchPlane)))
			{
				Parameter material = e is GenericForm ? e.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM) : null;
				Console.WriteLine("  " + Describe(e) + (material != null && material.AsElementId() != ElementId.InvalidElementId ? ", material " + material.AsValueString() : ""));
			}
			family.Close(false);
		}

		private static string Value(FamilyType type, FamilyParameter p)
		{
			switch (p.StorageType)
			{
				case StorageType.Double: return Units.Format(p.Definition.GetDataType(), type.AsDouble(p).Value);
				case StorageType.Integer: return type.AsInteger(p).ToString();
				case StorageType.ElementId: return type.AsElementId(p).ToString();
				default: return type.AsString(p);
			}
		}

		private static string Describe(CurveArrArray profile)
		{
			Func<double, string> mm = v => Units.Format(SpecTypeId.Length, v);
			return string.Join(" | ", profile.Select(loop => string.Join(", ", loop.Select(c => c is Arc ? "arc r " + mm(((Arc)c).Radius) : c.GetType().Name.ToLower() + " " + mm(c.Length)))));
		}

		private static string Describe(Connector c)
		{
			Func<double, ForgeTypeId, string> show = (v, unit) => Math.Round(UnitUtils.ConvertFromInternalUnits(v, unit), 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
			string size = c.Shape == ConnectorProfileType.Round ? "diameter " + show(2 * c.Radius, UnitTypeId.Millimeters) + " mm"
				: show(c.Width, UnitTypeId.Millimeters) + " x " + show(c.Height, UnitTypeId.Millimeters) + " mm";
			return "\"" + c.Description + "\" " + c.Domain + " " + c.DuctSystemType + " " + c.Shape + " " + size + ", flow " + show(c.Flow, UnitTypeId.LitersPerSecond) +
				" L/s " + c.AssignedFlowDirection + ", pressure drop " + show(c.PressureDrop, UnitTypeId.Pascals) + " Pa, at " + c.Origin + " pointing " + c.CoordinateSystem.BasisZ +
				(c.MEPSystem == null ? "" : ", in system \"" + c.MEPSystem.Name + "\"");
		}

		private static string Describe(Element e)
		{
			string text = "[" + e.Id + "] " + e.GetType().Name + " \"" + e.Name + "\"" + (e.Category == null ? "" : " (" + e.Category.Name + ")");
			switch (e)
			{
				case Level level:
					return text + " elevation " + level.Elevation;
				case Extrusion extrusion:
					return text + (extrusion.IsSolid ? " solid" : " void") + " profile [" + Describe(extrusion.Sketch.Profile) + "] from " + Units.Format(SpecTypeId.Length, extrusion.StartOffset) + " to " + Units.Format(SpecTypeId.Length, extrusion.EndOffset);
				case Revolution revolution:
					return text + (revolution.IsSolid ? " solid" : " void") + " profile [" + Describe(revolution.Sketch.Profile) + "] about " + revolution.m_axis.Direction;
				case Blend blend:
					return text + (blend.IsSolid ? " solid" : " void") + " bottom [" + Describe(blend.BottomProfile) + "] top [" + Describe(blend.TopProfile) + "]";
				case Sweep sweep:
					return text + (sweep.IsSolid ? " solid" : " void") + " profile [" + Describe(sweep.ProfileSketch.Profile) + "] path [" + Describe(sweep.PathSketch.Profile) + "]";
				case ConnectorElement connector:
					return text + " " + connector.Domain + " " + connector.SystemClassification + " " + connector.Shape + " " + (connector.Shape == ConnectorProfileType.Round ? "diameter " + Units.Format(SpecTypeId.Length, 2 * connector.Radius)
						: Units.Format(SpecTypeId.Length, connector.Width) + " x " + Units.Format(SpecTypeId.Length, connector.Height)) + " at " + connector.Origin + " pointing " + connector.CoordinateSystem.BasisZ;
				case Dimension dimension:
					return text + (dimension.FamilyLabel == null ? "" : " label " + dimension.FamilyLabel.Definition.Name) + (dimension.IsLocked ? " locked" : "");
				case TextNote note:
					return text + " \"" + note.Text + "\" at " + note.Coord + " in view " + note.m_viewId;
				case AssemblyInstance assembly:
					return text + " members " + string.Join(", ", assembly.GetMemberIds());
				case IndependentTag tag:
					return text + " tags " + tag.m_taggedId + " in view " + tag.m_viewId + " at " + tag.m_headPosition;
				case View3D view:
					return text + (view.m_assemblyInstanceId == -1 ? "" : " of assembly " + view.m_assemblyInstanceId);
				case FamilySymbol symbol:
					return text + " of family \"" + symbol.Family.Name + "\"";
				case FamilyInstance instance:
					LocationPoint location = instance.Location as LocationPoint;
					Level onLevel = instance.Document.GetElement(instance.LevelId) as Level;
					return text + " of \"" + instance.Symbol.FamilyName + " : " + instance.Symbol.Name + "\" at " + location?.Point + " facing " + instance.FacingOrientation +
						(onLevel == null ? "" : " on \"" + onLevel.Name + "\"");
				default:
					return text;
			}
		}
	}
}
