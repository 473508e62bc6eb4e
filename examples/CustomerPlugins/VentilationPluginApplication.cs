/*
 * Registers a Revit external application that adds a ribbon panel of push buttons, each bound by
 * full class name to one of the external commands below. Each click runs
 * VentilationCommand.Execute, which builds a fresh application object (its constructor fills
 * CustomerData), calls InitCommand with the command's data and then the subclass's Run, which
 * calls one application method. Drawn-room commands first start line drawing at DrawnRoomHeight;
 * the callback stores the drawn lines on that same application object and only then calls RunRoom.
 */
using System;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Revit.Spaces;
using BelviLix.Plugins.Revit.Ventilation;
using BelviLix.Plugins.Services;

namespace CustomerPlugins.RevitApplication
{
  /// <summary>
  /// The manufacturer's ventilation plug-in: air devices and fan coils configured and placed, the products of the
  /// project's spaces designed in the configurator, rooms drawn with detail lines edited and viewed, and the link
  /// to the configurator's project.
  /// </summary>
  public class CustomerVentilationPluginApplication : VentilationRevitApplication, IExternalApplication
  {
    /// <summary>
    /// Passed into CustomerData as the plug-in's name, next to the version of the running assembly.
    /// </summary>
    private const string ThisPluginName = "Ventora BelviLix Ventilation Plugin for Revit";

    private const string DimensioningSoftwareName = "Ventora air distribution";

    /// <summary>Height (mm) of a room drawn with detail lines.</summary>
    public const double DrawnRoomHeight = 2700;

    /// <summary>
    /// The configurator's address: the setting BELVILIX_CONFIGURATOR_URL, else this machine's.
    /// </summary>
    private static string ConfiguratorUrl
    {
      // The environment variable is read on every access, so it can change between commands; if it
      // is unset, the local fallback base is used, and "/air-distribution" is appended either way.
      get { return (Environment.GetEnvironmentVariable("BELVILIX_CONFIGURATOR_URL") ?? "http://localhost/ventora") + "/air-distribution"; }
    }

    /// <summary>
    /// Exceptions are shown rather than thrown, so construction still completes and CustomerData
    /// may be missing or lack its URLs.
    /// </summary>
    public CustomerVentilationPluginApplication()
    {
      try
      {
        this.CustomerData = CustomerData.CreateCustomerData(CustomerDevicePluginApplication.CustomerName, "<customer-id>", ThisPluginName,
          Assembly.GetExecutingAssembly().GetName().Version.ToString(), "<application-id>", DimensioningSoftwareName,
          "<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>");
        this.CustomerData.WebApplicationUrl = ConfiguratorUrl;
        // The download address is the configurator address followed by "/selection/"; the property
        // is read a second time here.
        this.CustomerData.XMLDownloadUrl = ConfiguratorUrl + "/selection/";
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
      }
    }

    /// <summary>
    /// The panel is only built after the base startup succeeds; any other base result is returned
    /// unchanged and no buttons are added.
    /// </summary>
    public override Result OnStartup(UIControlledApplication application)
    {
      Result result = base.OnStartup(application);
      if (result != Result.Succeeded)
      {
        return result;
      }

      try
      {
        RibbonPanel panel = application.CreateRibbonPanel(Tab.AddIns, CustomerDevicePluginApplication.CustomerName + " ventilation");
        // Each PushButtonData takes this DLL's path and a command's full type name, so Revit loads
        // the command class from this assembly; a ClassName that does not match the real type
        // breaks that button.
        string assembly = Assembly.GetExecutingAssembly().Location;
        panel.AddItem(new PushButtonData("EditSpaces", "Products in spaces", assembly, EditSpaces.ClassName) { ToolTip = "Designs the air devices of the picked spaces in the configurator and places them." });
        panel.AddItem(new PushButtonData("InsertDuctAccessory", "Insert duct accessory", assembly, InsertDuctAccessory.ClassName) { ToolTip = "Configures a duct accessory and places it on a duct." });
        panel.AddItem(new PushButtonData("InsertFanCoil", "Insert fan coil", assembly, InsertFanCoil.ClassName) { ToolTip = "Configures a fan coil and places it." });
        // The global:: prefix is needed because the application class has members named EditRoom,
        // ViewRoom, ViewRoomAirDistribution, ViewRoomSound and ViewProduct, and inside this class
        // an unqualified name would bind to that member instead of the command class.
        panel.AddItem(new PushButtonData("EditRoom", "Edit room", assembly, global::CustomerPlugins.RevitApplication.EditRoom.ClassName) { ToolTip = "Draw the room with detail lines; its products are designed in the configurator." });
        panel.AddItem(new PushButtonData("ViewRoom", "View room", assembly, global::CustomerPlugins.RevitApplication.ViewRoom.ClassName) { ToolTip = "Draw the room with detail lines to see it in the configurator." });
        panel.AddItem(new PushButtonData("ViewRoomAirDistribution", "Room air distribution", assembly, global::CustomerPlugins.RevitApplication.ViewRoomAirDistribution.ClassName) { ToolTip = "Draw the room with detail lines to see its air distribution." });
        panel.AddItem(new PushButtonData("ViewRoomSound", "Room sound", assembly, global::CustomerPlugins.RevitApplication.ViewRoomSound.ClassName) { ToolTip = "Draw the room with detail lines to see its sound levels." });
        panel.AddItem(new PushButtonData("ViewProduct", "View products", assembly, global::CustomerPlugins.RevitApplication.ViewProduct.ClassName) { ToolTip = "Shows the products of a picked space in the configurator." });
        panel.AddItem(new PushButtonData("ViewProductSoundData", "Product sound data", assembly, global::CustomerPlugins.RevitApplication.ViewProductSoundData.ClassName) { ToolTip = "Shows the sound data of the products of a picked space." });
        panel.AddItem(new PushButtonData("LinkToProjectView", "Configurator project", assembly, LinkToProjectView.ClassName) { ToolTip = "Opens the configurator's project of this model and keeps the link." });
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
        // A failure while building the panel is shown and reported to Revit as Failed; buttons
        // added before the failing one stay on the panel.
        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  /// <summary>
  /// The commands of the ventilation plug-in: each makes the application, hands it this command's Revit data and
  /// runs the application's command.
  /// </summary>
  public abstract class VentilationCommand : IExternalCommand
  {
    /// <summary>
    /// A new application object is built for every run, so no state carries over from one command
    /// to the next.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var ventilationApp = new CustomerVentilationPluginApplication();

      try
      {
        // InitCommand must come before Run, because Run calls application methods right away.
        ventilationApp.InitCommand(commandData);
        Run(ventilationApp, commandData);
        // Succeeded only means Run returned; for a drawn-room command that means drawing was
        // started, not that the room was handled.
        return Result.Succeeded;
      }
      catch (Exception ex)
      {
        // Revit shows the message text when the command returns Failed; the exception is also
        // shown through the application.
        message = ex.Message;
        ventilationApp.ShowException(ex);
        return Result.Failed;
      }
    }

    protected abstract void Run(CustomerVentilationPluginApplication ventilationApp, ExternalCommandData commandData);
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class EditSpaces : VentilationCommand
  {
    /// <summary>
    /// Must equal this class's namespace and name, because the ribbon button loads the command by
    /// this string.
    /// </summary>
    public const string ClassName = "CustomerPlugins.RevitApplication.EditSpaces";

    protected override void Run(CustomerVentilationPluginApplication ventilationApp, ExternalCommandData commandData)
    {
      // Works on picked polygonal spaces rather than drawn lines, so it passes height 0 where the
      // drawn-room commands pass the drawing height; deletable products are hidden and every room
      // shape is allowed.
      ventilationApp.EditRoom(RoomSelectionType.PolygonalSpace, 0, new InsertProductsViewConfig { ShowProductsToDelete = false }, null, false, SupportedRoomShapes.All);
    }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertDuctAccessory : VentilationCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.InsertDuctAccessory";

    protected override void Run(CustomerVentilationPluginApplication ventilationApp, ExternalCommandData commandData) { ventilationApp.CommandInsertDuctAccessory(); }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertFanCoil : VentilationCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.InsertFanCoil";

    protected override void Run(CustomerVentilationPluginApplication ventilationApp, ExternalCommandData commandData)
    {
      // Inserts the selected variant of a fan coil, with false as the second option.
      ventilationApp.CommandInsertFanCoil(InsertMode.SelectedVariant, false);
    }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ViewProduct : VentilationCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.ViewProduct";

    protected override void Run(CustomerVentilationPluginApplication ventilationApp, ExternalCommandData commandData) { ventilationApp.ViewProduct(); }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ViewProductSoundData : VentilationCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.ViewProductSoundData";

    protected override void Run(CustomerVentilationPluginApplication ventilationApp, ExternalCommandData commandData) { ventilationApp.ViewProductSoundData(); }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class LinkToProjectView : VentilationCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.LinkToProjectView";

    protected override void Run(CustomerVentilationPluginApplication ventilationApp, ExternalCommandData commandData) { ventilationApp.CommandLinkToProjectView(); }
  }

  /// <summary>
  /// A room drawn with detail lines: the command starts Revit's line tool; when the user has drawn the outline, the
  /// idling handler hands its lines to the room command, which checks the outline first.
  /// </summary>
  public abstract class DrawnRoomCommand : VentilationCommand
  {
    /// <summary>
    /// The lambda captures ventilationApp, so the object that InitCommand set up in Execute is the
    /// one that handles the drawn lines later; the selection type handed to the callback is
    /// ignored.
    /// </summary>
    protected override void Run(CustomerVentilationPluginApplication ventilationApp, ExternalCommandData commandData)
    {
      RoomSelection.PolygonDraw(commandData, (selectionType, lines, height) =>
      {
        // Set before RunRoom so that the application already holds the drawn outline when the room
        // method runs.
        ventilationApp.RoomSelectionElements = lines;
        RunRoom(ventilationApp, height);
      }, CustomerVentilationPluginApplication.DrawnRoomHeight);
    }

    protected abstract void RunRoom(CustomerVentilationPluginApplication ventilationApp, double height);
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class EditRoom : DrawnRoomCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.EditRoom";

    protected override void RunRoom(CustomerVentilationPluginApplication ventilationApp, double height)
    {
      // Unlike EditSpaces, this works on drawn boundary lines, uses the default view settings,
      // passes true and accepts rectangular rooms only.
      ventilationApp.EditRoom(RoomSelectionType.SystemBoundaryLines, height, new InsertProductsViewConfig(), null, true, SupportedRoomShapes.OnlyRectangular);
    }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ViewRoom : DrawnRoomCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.ViewRoom";

    /// <summary>
    /// Opens the drawn room in the configurator, using the height handed back by the drawing step.
    /// </summary>
    protected override void RunRoom(CustomerVentilationPluginApplication ventilationApp, double height) { ventilationApp.ViewRoom(RoomSelectionType.SystemBoundaryLines, height); }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ViewRoomAirDistribution : DrawnRoomCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.ViewRoomAirDistribution";

    protected override void RunRoom(CustomerVentilationPluginApplication ventilationApp, double height) { ventilationApp.ViewRoomAirDistribution(RoomSelectionType.SystemBoundaryLines, height); }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ViewRoomSound : DrawnRoomCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.ViewRoomSound";

    protected override void RunRoom(CustomerVentilationPluginApplication ventilationApp, double height) { ventilationApp.ViewRoomSound(RoomSelectionType.SystemBoundaryLines, height); }
  }
}
