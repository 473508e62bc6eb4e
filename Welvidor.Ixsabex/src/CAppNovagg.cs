/*
 * Adds a Revit ribbon button at startup and records whether the BelviLix add-in's assembly is
 * already loaded in the process. OnStartup first runs the detection and stores the result in a
 * static flag. It then creates or reuses the shared "BelviLix Connect" tab and a panel found by
 * its fixed internal name. The button runs the CExtImportFile class from this same assembly, and
 * OnShutdown does nothing.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Ixsabex;

public class CAppNovagg : IExternalApplication
{
	/// <summary>
	/// Set once in each OnStartup. Any detection failure leaves it false, and it is public static
	/// so other code can read it.
	/// </summary>
	public static bool belviLixLoaded = false;

	public virtual Result OnStartup(UIControlledApplication app)
	{
		belviLixLoaded = this.isBelviLixLoaded(app.ControlledApplication.VersionNumber);
		_ = base.GetType().Module.Assembly;
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		try
		{
			// Creating a tab that already exists throws ArgumentException; ignoring it lets
			// add-ins share one tab.
			app.CreateRibbonTab("BelviLix Connect");
		}
		catch (Autodesk.Revit.Exceptions.ArgumentException)
		{
		}
		RibbonPanel ribbonPanel = null;
		try
		{
			// The GUID-like string is the panel's internal name, used for the lookup below; Title
			// is what users see.
			ribbonPanel = app.CreateRibbonPanel("BelviLix Connect", "d5c4a012-9197-494f-8f51-7735d4311c73");
			ribbonPanel.Title = "Solribex";
		}
		catch (Autodesk.Revit.Exceptions.ArgumentException)
		{
			// If creation failed, the existing panel is found by name; if none matches,
			// ribbonPanel stays null.
			foreach (RibbonPanel item in app.GetRibbonPanels("BelviLix Connect"))
			{
				if (item.Name.Equals("d5c4a012-9197-494f-8f51-7735d4311c73"))
				{
					ribbonPanel = item;
					break;
				}
			}
		}
		// Revit loads the assembly at this path and runs the named class when the button is
		// clicked.
		PushButton pushButton = (PushButton)ribbonPanel.AddItem(new PushButtonData("763136d027e84eefade616c91dad45ee-d361b054cb024c2a854b76ab6b8715df", "Novagg AHU", executingAssembly.Location, "Welvidor.Ixsabex.CExtImportFile"));
		pushButton.Image = StaticUtils.GetEmbeddedImage(executingAssembly, "logo_ribbon_16.bmp");
		pushButton.LargeImage = StaticUtils.GetEmbeddedImage(executingAssembly, "logo_ribbon_32.bmp");
		pushButton.ToolTip = "Add Novagg air handling unit";
		pushButton.LongDescription = "Add air handling units designed with Novagg dimensioning application with the Ixsabex BelviLix plugin";
		pushButton.ToolTipImage = StaticUtils.GetEmbeddedImage(executingAssembly, "Novagg_Logo.png");
		return Result.Succeeded;
	}

	public virtual Result OnShutdown(UIControlledApplication app)
	{
		return Result.Succeeded;
	}

	/// <summary>
	/// Returns true only when the manifest for this version exists and the Assembly path in its
	/// first AddIn entry exactly matches the file of a loaded, non-dynamic assembly; any exception
	/// gives false.
	/// </summary>
	private bool isBelviLixLoaded(string platformVersion)
	{
		try
		{
			if (string.IsNullOrEmpty(platformVersion))
			{
				return false;
			}
			if (!int.TryParse(platformVersion, out var _))
			{
				return false;
			}
			// Versions above 2026 are looked up under Program Files, and the rest under
			// ProgramData; for example "2025" resolves to
			// ProgramData\Autodesk\Revit\Addins\2025\BelviLix.addin.
			string path = ((!int.TryParse(platformVersion, out var result) || result > 2026) ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
			string path2 = Path.Combine(path, "Autodesk", "Revit", "Addins", platformVersion, "BelviLix.addin");
			if (!string.IsNullOrEmpty(path2) && File.Exists(path2))
			{
				System.Xml.Linq.XDocument xDocument = System.Xml.Linq.XDocument.Load(path2);
				System.Xml.Linq.XElement xElement = null;
				// Only the first AddIn element is read; the loop breaks after it.
				foreach (System.Xml.Linq.XElement item in xDocument.Root.Elements(System.Xml.Linq.XName.Get("AddIn")))
				{
					xElement = item.Element(System.Xml.Linq.XName.Get("Assembly"));
					break;
				}
				if (xElement != null)
				{
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					foreach (Assembly assembly in assemblies)
					{
						// string.Equals here is ordinal and case-sensitive, so the path must match
						// character for character.
						if (!assembly.IsDynamic && xElement.Value.Equals(assembly.ManifestModule.FullyQualifiedName))
						{
							return true;
						}
					}
				}
				return false;
			}
			return false;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
