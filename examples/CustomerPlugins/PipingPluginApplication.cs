using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Revit.Piping;
using BelviLix.Plugins.Revit.Ribbon;

namespace CustomerPlugins.RevitApplication
{
  /// <summary>
  /// The manufacturer's piping plug-in: pumps and valves with their actuators, selected in its configurator. Its ribbon
  /// is the BelviLix Connect tab with the manufacturer's panel of the piping commands.
  /// </summary>
  public class CustomerPipingPluginApplication : PipingRevitApplication, IExternalApplication
  {
    private const string ThisPluginName = "Ventora BelviLix Piping Plugin for Revit";

    private const string DimensioningSoftwareName = "Ventora piping configurator";

    /// <summary>
    /// The configurator's address: the setting BELVILIX_CONFIGURATOR_URL, else this machine's.
    /// </summary>
    private static string ConfiguratorUrl
    {
      get { return Environment.GetEnvironmentVariable("BELVILIX_CONFIGURATOR_URL") ?? "http://localhost/ventora/piping-configurator"; }
    }

    public CustomerPipingPluginApplication()
    {
      try
      {
        this.CustomerData = CustomerData.CreateCustomerData(CustomerDevicePluginApplication.CustomerName, "<customer-id>", ThisPluginName,
          Assembly.GetExecutingAssembly().GetName().Version.ToString(), "<application-id>", DimensioningSoftwareName,
          "<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>");
        this.CustomerData.WebApplicationUrl = ConfiguratorUrl;
        this.CustomerData.XMLDownloadUrl = ConfiguratorUrl + "/selection/";
        // The products go to the BelviLix add-in's data set when that add-in is loaded.
        this.CustomerData.UseBelviLixDataSetDialog = true;
        // The products' own parameters are the shared parameters of this file beside the add-in.
        this.CustomerData.SharedParamFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BelviLixSharedParameters.txt");
        this.CustomerData.SharedParamGroupName = "BelviLix";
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
        new RibbonApplication(application, Assembly.GetExecutingAssembly(), new Ribbon
        {
          Commands = new List<RibbonCommand>
          {
            new RibbonCommand { Id = "InsertPump", Text = "Insert pump", ClassName = typeof(InsertPump).FullName, ToolTip = "Inserts a pump, selected in the configurator for the pipe you pick." },
            new RibbonCommand { Id = "InsertValve", Text = "Insert valve", ClassName = typeof(InsertValve).FullName, ToolTip = "Inserts a valve with its actuator, selected in the configurator." },
            new RibbonCommand { Id = "ImportValve", Text = "Import valve", ClassName = typeof(ImportValve).FullName, ToolTip = "Inserts the valve with its actuator of the configurator's last session." },
            new RibbonCommand { Id = "ViewPump", Text = "View pump", ClassName = typeof(ViewPump).FullName, ToolTip = "Opens the product page of a placed pump in the configurator." },
          },
        }).CreateRibbon();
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
  /// Command class for inserting a pump into the pipe the user picks.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertPump : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var pipingApp = new CustomerPipingPluginApplication();
      pipingApp.InitCommand(commandData);
      pipingApp.CommandInsertPumpProduct();
      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Command class for inserting a valve with its actuator.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertValve : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var pipingApp = new CustomerPipingPluginApplication();
      pipingApp.InitCommand(commandData);
      pipingApp.CommandInsertValveAndActuatorProducts();
      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Command class for importing the valve with its actuator of the configurator's last session.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ImportValve : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var pipingApp = new CustomerPipingPluginApplication();
      pipingApp.InitCommand(commandData);
      pipingApp.CommandImportValveAndActuatorProducts();
      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Command class for viewing the product page of a placed pump.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class ViewPump : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var pipingApp = new CustomerPipingPluginApplication();
      pipingApp.InitCommand(commandData);
      pipingApp.CommandViewPumpProduct("Select the pump to view");
      return Result.Succeeded;
    }
  }
}
