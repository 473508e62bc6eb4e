using System;
using System.Drawing;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Revit.Device;

namespace CustomerPlugins.RevitApplication
{
  /// <summary>
  /// The manufacturer's device plug-in: a device that its configurator selects for a place in a duct.
  /// </summary>
  public class CustomerDevicePluginApplication : RevitDevicePluginApplication, IExternalApplication
  {
    /// <summary>
    /// The manufacturer; the ribbon panel is named by it.
    /// </summary>
    public const string CustomerName = "Ventora";

    private const string ThisPluginName = "Ventora BelviLix Device Plugin for Revit";

    private const string DimensioningSoftwareName = "Ventora device configurator";

    private const string RevitCommandInsertDevice = "Insert Ventora device";

    /// <summary>
    /// The configurator's address: the setting BELVILIX_CONFIGURATOR_URL, else this machine's.
    /// </summary>
    private static string ConfiguratorUrl
    {
      get { return Environment.GetEnvironmentVariable("BELVILIX_CONFIGURATOR_URL") ?? "http://localhost/ventora/device-configurator"; }
    }

    public CustomerDevicePluginApplication()
    {
      try
      {
        this.CustomerData = CustomerData.CreateCustomerData(CustomerName, "<customer-id>", ThisPluginName,
          Assembly.GetExecutingAssembly().GetName().Version.ToString(), "<application-id>", DimensioningSoftwareName,
          "<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>");
        this.CustomerData.WebApplicationUrl = ConfiguratorUrl;
        this.CustomerData.XMLDownloadUrl = ConfiguratorUrl + "/selection/";
        this.ConnectorModule = new WebConnectorModule(BelviLixDevice.GetKnownTypes());
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
      }
    }

    public override Result OnStartup(UIControlledApplication application)
    {
      Result result = base.OnStartup(application);
      if (result != Result.Succeeded)
      {
        return result;
      }

      try
      {
        this.CreatePluginRibbon(application);
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
        return Result.Failed;
      }

      return Result.Succeeded;
    }

    /// <summary>
    /// The manufacturer's panel on the Add-Ins tab with the device button.
    /// </summary>
    private void CreatePluginRibbon(UIControlledApplication application)
    {
      RibbonPanel panel = this.GetPluginRibbonPanel(application);
      this.AddDeviceButton(panel);
    }

    private void AddDeviceButton(RibbonPanel panel)
    {
      // Blank placeholder images (the manufacturer's art is not part of the example).
      this.AddPluginButton(Assembly.GetExecutingAssembly(), panel, RevitCommandInsertDevice, InsertDevice.ClassName,
        new Bitmap(32, 32).ToImageSource(), new Bitmap(16, 16).ToImageSource(),
        "Inserts a device, selected in the configurator, into a duct or bend.");
    }

    /// <summary>
    /// The device that the configurator selected gets this command's Revit document and application.
    /// </summary>
    protected override bool InstallDevice(PluginDevice device)
    {
      (device as BaseBelviLixDevice)?.AddRevitCommandData(revitUiDoc, revitApp);
      return base.InstallDevice(device);
    }
  }

  /// <summary>
  /// Command class for inserting a device.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertDevice : IExternalCommand
  {
    public const string ClassName = "CustomerPlugins.RevitApplication.InsertDevice";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var deviceApp = new CustomerDevicePluginApplication();

      try
      {
        deviceApp.InitCommand(commandData);
        return deviceApp.CommandInsertDevice() ? Result.Succeeded : Result.Cancelled;
      }
      catch (Exception ex)
      {
        message = ex.Message;
        deviceApp.ShowException(ex);
        return Result.Failed;
      }
    }
  }
}
