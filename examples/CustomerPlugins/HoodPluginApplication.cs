/*
 * Declares the hood plug-in's Revit application and its one command. The constructor fills the
 * inherited CustomerData with the plug-in's identity and the configurator address. OnStartup runs
 * the base startup first and then builds a ribbon holding a single command bound to InsertHood.
 * Each run of InsertHood builds a new application, so the constructor's setup runs again on every
 * click, and then hands the command data over before calling the inherited insert.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Revit.Hood;
using BelviLix.Plugins.Revit.Ribbon;

namespace CustomerPlugins.RevitApplication
{
  /// <summary>
  /// The manufacturer's kitchen hood plug-in: a hood selected in its configurator, with the project's systems chosen
  /// for it. Its button is on the manufacturer's panel of the Add-Ins tab.
  /// </summary>
  public class CustomerHoodPluginApplication : HoodRevitApplication, IExternalApplication
  {
    private const string ThisPluginName = "Ventora BelviLix Hood Plugin for Revit";

    private const string DimensioningSoftwareName = "Ventora hood configurator";

    /// <summary>
    /// The configurator's address: the setting BELVILIX_CONFIGURATOR_URL, else this machine's.
    /// </summary>
    private static string ConfiguratorUrl
    {
      // The fallback applies only when the variable is unset; an empty value is kept as is.
      // Selections are downloaded from this address with "/selection/" appended.
      get { return Environment.GetEnvironmentVariable("BELVILIX_CONFIGURATOR_URL") ?? "http://localhost/ventora/hood-configurator"; }
    }

    public CustomerHoodPluginApplication()
    {
      try
      {
        // The manufacturer name comes from the device plug-in's constant, so both plug-ins report
        // the same name.
        this.CustomerData = CustomerData.CreateCustomerData(CustomerDevicePluginApplication.CustomerName, "<customer-id>", ThisPluginName,
          Assembly.GetExecutingAssembly().GetName().Version.ToString(), "<application-id>", DimensioningSoftwareName,
          "<product-key>", "<telemetry-client-id>", "<telemetry-client-secret>");
        this.CustomerData.WebApplicationUrl = ConfiguratorUrl;
        this.CustomerData.XMLDownloadUrl = ConfiguratorUrl + "/selection/";
      }
      catch (Exception ex)
      {
        // Setup errors are shown, not rethrown, so the object is still built with CustomerData
        // unset or partly filled.
        this.ShowException(ex);
      }
    }

    public override Result OnStartup(UIControlledApplication application)
    {
      // A failed base startup is passed on as is, and no ribbon is made.
      Result result = base.OnStartup(application);
      if (result != Result.Succeeded)
      {
        return result;
      }

      try
      {
        // ClassName comes from typeof, so the button stays bound to InsertHood if the class is
        // renamed.
        new RibbonApplication(application, Assembly.GetExecutingAssembly(), new Ribbon
        {
          Commands = new List<RibbonCommand>
          {
            new RibbonCommand { Id = "InsertHood", Text = "Insert hood", ClassName = typeof(InsertHood).FullName, ToolTip = "Inserts a kitchen hood, selected in the configurator, at the points you pick." },
          },
        }).CreateRibbonToAddInsTab();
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
  /// Command class for inserting a kitchen hood.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertHood : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      // No try/catch here: an exception from either call goes to Revit, and Succeeded is returned
      // whenever CommandInsert returns.
      var hoodApp = new CustomerHoodPluginApplication();
      hoodApp.InitCommand(commandData);
      hoodApp.CommandInsert();
      return Result.Succeeded;
    }
  }
}
