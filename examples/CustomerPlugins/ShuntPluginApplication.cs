/*
 * Declares the shunt plug-in's Revit application and four commands. The constructor fills
 * CustomerData. After a successful base startup, OnStartup adds one Add-Ins panel with four push
 * buttons, each bound through a literal ClassName constant to a subclass of ShuntCommand.
 * ShuntCommand.Execute holds the shared flow: it builds a new application, calls InitCommand with
 * the command data, then calls the subclass's Run, which calls one inherited command. Adding a
 * command needs a subclass carrying the attributes and a ClassName, plus a button here.
 */
using System;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Revit.Shunt;

namespace CustomerPlugins.RevitApplication
{
  /// <summary>
  /// The manufacturer's shunt plug-in: shunt units dimensioned in its configurator, placed, copied, recalculated and
  /// viewed.
  /// </summary>
  public class CustomerShuntPluginApplication : ShuntRevitApplication, IExternalApplication
  {
    private const string ThisPluginName = "Ventora BelviLix Shunt Plugin for Revit";

    private const string DimensioningSoftwareName = "Ventora shunt dimensioning";

    /// <summary>
    /// The configurator's address: the setting BELVILIX_CONFIGURATOR_URL, else this machine's.
    /// </summary>
    private static string ConfiguratorUrl
    {
      // The variable gives only the base address, and "/shunt-dimensioning" is always appended.
      // Selections are downloaded from that address with "/selection/" added.
      get { return (Environment.GetEnvironmentVariable("BELVILIX_CONFIGURATOR_URL") ?? "http://localhost/ventora") + "/shunt-dimensioning"; }
    }

    public CustomerShuntPluginApplication()
    {
      try
      {
        this.CustomerData = CustomerData.CreateCustomerData(CustomerDevicePluginApplication.CustomerName, "<customer-id>", ThisPluginName,
          Assembly.GetExecutingAssembly().GetName().Version.ToString(), "<application-id>", DimensioningSoftwareName,
          "<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>");
        this.CustomerData.WebApplicationUrl = ConfiguratorUrl;
        this.CustomerData.XMLDownloadUrl = ConfiguratorUrl + "/selection/";
      }
      catch (Exception ex)
      {
        // Errors are shown and swallowed, so commands may run with CustomerData unset or partly
        // filled.
        this.ShowException(ex);
      }
    }

    public override Result OnStartup(UIControlledApplication application)
    {
      // A failed base startup returns at once, so no panel or buttons are made.
      Result result = base.OnStartup(application);
      if (result != Result.Succeeded)
      {
        return result;
      }

      try
      {
        RibbonPanel panel = application.CreateRibbonPanel(Tab.AddIns, CustomerDevicePluginApplication.CustomerName + " shunts");
        // The assembly path is read once and shared by all four buttons.
        string assembly = Assembly.GetExecutingAssembly().Location;
        // If any AddItem throws, the buttons added before it stay on the panel, and startup
        // reports Failed.
        panel.AddItem(new PushButtonData("InsertShunt", "Insert shunt", assembly, InsertShunt.ClassName) { ToolTip = "Dimensions a shunt unit in the configurator and places it." });
        panel.AddItem(new PushButtonData("CopyShunt", "Copy shunt", assembly, CopyShunt.ClassName) { ToolTip = "Places another unit of a placed shunt." });
        panel.AddItem(new PushButtonData("RecalculateShunt", "Recalculate shunt", assembly, RecalculateShunt.ClassName) { ToolTip = "Dimensions placed shunt units again with the project's flows and pressures." });
        panel.AddItem(new PushButtonData("ViewShunt", "View shunt", assembly, ViewShunt.ClassName) { ToolTip = "Shows a placed shunt's dimensioning in the configurator." });
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  /// <summary>
  /// The commands of the shunt plug-in: each makes the application, hands it this command's Revit data and runs the
  /// application's command.
  /// </summary>
  public abstract class ShuntCommand : IExternalCommand
  {
    /// <summary>
    /// Execute runs the same for every shunt command, and only Run differs.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      // A new application on every run repeats the constructor setup. InitCommand comes before Run
      // so that the command Run calls gets this run's Revit data.
      var shuntApp = new CustomerShuntPluginApplication();

      try
      {
        shuntApp.InitCommand(commandData);
        Run(shuntApp);
        return Result.Succeeded;
      }
      catch (Exception ex)
      {
        // Any exception from InitCommand or Run becomes a Failed result, with the exception text
        // as Revit's message.
        message = ex.Message;
        shuntApp.ShowException(ex);
        return Result.Failed;
      }
    }

    /// <summary>
    /// Run receives the application after InitCommand and chooses which inherited command to call.
    /// </summary>
    protected abstract void Run(CustomerShuntPluginApplication shuntApp);
  }

  /// <summary>
  /// Manual transaction mode leaves opening transactions to the code the command calls.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertShunt : ShuntCommand
  {
    /// <summary>
    /// This must equal the full class name, because the InsertShunt button finds its command
    /// through it.
    /// </summary>
    public const string ClassName = "CustomerPlugins.RevitApplication.InsertShunt";

    protected override void Run(CustomerShuntPluginApplication shuntApp) { shuntApp.CommandInsert(); }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class CopyShunt : ShuntCommand
  {
    /// <summary>
    /// This must stay equal to CopyShunt's namespace-qualified name.
    /// </summary>
    public const string ClassName = "CustomerPlugins.RevitApplication.CopyShunt";

    protected override void Run(CustomerShuntPluginApplication shuntApp) { shuntApp.CommandCopy(); }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class RecalculateShunt : ShuntCommand
  {
    /// <summary>
    /// This must stay equal to RecalculateShunt's namespace-qualified name.
    /// </summary>
    public const string ClassName = "CustomerPlugins.RevitApplication.RecalculateShunt";

    protected override void Run(CustomerShuntPluginApplication shuntApp) { shuntApp.CommandRecalculate(); }
  }

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ViewShunt : ShuntCommand
  {
    /// <summary>
    /// This must stay equal to ViewShunt's namespace-qualified name.
    /// </summary>
    public const string ClassName = "CustomerPlugins.RevitApplication.ViewShunt";

    protected override void Run(CustomerShuntPluginApplication shuntApp) { shuntApp.CommandView(); }
  }
}
