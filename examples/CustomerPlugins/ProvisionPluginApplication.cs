/*
 * Declares the fire-seal plug-in's Revit application and its one command. The constructor fills
 * the inherited CustomerData, including an XRecordApplicationName. After a successful base
 * startup, OnStartup adds an Add-Ins panel with one push button, which finds InsertFireSeals
 * through a literal class-name constant. The command builds a new application, initializes it with
 * only the UIApplication, and runs the inherited insert. Any exception becomes a Failed result
 * whose message is the exception text.
 */
using System;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Revit.ProvisionForVoid;

namespace CustomerPlugins.RevitApplication
{
  /// <summary>
  /// The manufacturer's fire-seal plug-in: fire seals, selected in its configurator, placed in provisions for void.
  /// </summary>
  public class CustomerProvisionPluginApplication : ProvisionRevitApplication, IExternalApplication
  {
    private const string ThisPluginName = "Ventora BelviLix Fire Seal Plugin for Revit";

    private const string DimensioningSoftwareName = "Ventora fire seal selection";

    /// <summary>
    /// The configurator's address: the setting BELVILIX_CONFIGURATOR_URL, else this machine's.
    /// </summary>
    private static string ConfiguratorUrl
    {
      // Unlike the hood and device addresses, the variable gives only a base here, and
      // "/fire-seals" is always appended. For example, a base B gives B/fire-seals, and selections
      // are downloaded from B/fire-seals/selection/.
      get { return (Environment.GetEnvironmentVariable("BELVILIX_CONFIGURATOR_URL") ?? "http://localhost/ventora") + "/fire-seals"; }
    }

    public CustomerProvisionPluginApplication()
    {
      try
      {
        this.CustomerData = CustomerData.CreateCustomerData(CustomerDevicePluginApplication.CustomerName, "<customer-id>", ThisPluginName,
          Assembly.GetExecutingAssembly().GetName().Version.ToString(), "<application-id>", DimensioningSoftwareName,
          "<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>");
        this.CustomerData.WebApplicationUrl = ConfiguratorUrl;
        this.CustomerData.XMLDownloadUrl = ConfiguratorUrl + "/selection/";
        this.CustomerData.XRecordApplicationName = "VentoraFireSeals";
      }
      catch (Exception ex)
      {
        // Errors are shown rather than rethrown, so the command still gets an application whose
        // CustomerData may be incomplete.
        this.ShowException(ex);
      }
    }

    public override Result OnStartup(UIControlledApplication application)
    {
      // A base startup that did not succeed ends startup here, before any panel is created.
      Result result = base.OnStartup(application);
      if (result != Result.Succeeded)
      {
        return result;
      }

      try
      {
        // The panel is named after the manufacturer plus " fire seals". If creating it throws, the
        // error is shown and startup reports Failed.
        RibbonPanel panel = application.CreateRibbonPanel(Tab.AddIns, CustomerDevicePluginApplication.CustomerName + " fire seals");
        // Revit loads the command through this assembly's path and the ClassName constant, so the
        // two must name the InsertFireSeals class exactly.
        panel.AddItem(new PushButtonData("InsertFireSeals", "Insert fire seals", Assembly.GetExecutingAssembly().Location, InsertFireSeals.ClassName)
          { ToolTip = "Places fire seals, selected in the configurator, in the picked provisions for void." });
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
  /// Command class for inserting fire seals.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertFireSeals : IExternalCommand
  {
    /// <summary>
    /// This is a literal, so renaming the class or its namespace breaks the button unless the text
    /// is changed too.
    /// </summary>
    public const string ClassName = "CustomerPlugins.RevitApplication.InsertFireSeals";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var provisionApp = new CustomerProvisionPluginApplication();

      try
      {
        // Unlike the other commands, this passes only commandData.Application to InitCommand, not
        // the whole command data.
        provisionApp.InitCommand(commandData.Application);
        provisionApp.CommandInsert();
        return Result.Succeeded;
      }
      catch (Exception ex)
      {
        // Setting message lets Revit show the error text along with the Failed result.
        message = ex.Message;
        provisionApp.ShowException(ex);
        return Result.Failed;
      }
    }
  }
}
