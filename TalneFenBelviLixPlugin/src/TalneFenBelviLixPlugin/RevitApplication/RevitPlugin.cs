using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.AHU;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.TalneFen.ConnectionModule;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.AHU;
using BelviLix.Plugins.Revit.TalneFen.Properties;
using BelviLix.Plugins.Revit.Ribbon;
using BelviLix.Plugins.Revit.UI;
using BelviLix.Plugins.Updater;
using DrawingImage = System.Drawing.Image;

namespace TalneFenBelviLixPlugin.RevitApplication
{
  /// <summary>
  /// This class is external application.
  /// </summary>
  public class CustomerAhuPluginApplication : RevitAhuPluginApplication, IExternalApplication
  {
    /// <summary>
    /// Import command text in Revit environment.
    /// </summary>
    private const string RevitCommandImportAhu = "Import Solribex AHU";

    /// <summary>
    /// Validate command text in Revit environment.
    /// </summary>
    private const string RevitCommandValidateAhu = "Validate Solribex AHU";

    /// <summary>
    /// View command text in Revit environment.
    /// </summary>
    private const string RevitCommandViewData = "View Solribex AHU data";

    /// <summary>
    /// Name of the customer.
    /// </summary>
    private const string customerName = "Solribex";

    /// <summary>
    /// Name of the ahu dimensioning software.
    /// </summary>
    private const string ahuDimensioningSoftwareName = "TalneFen";

    /// <summary>
    /// Name of the plugin
    /// </summary>
    private const string thisPluginName = "TalneFen BelviLix Cloud Plugin for Revit";

    /// <summary>
    /// New instance.
    /// </summary>
    private static CustomerAhuPluginApplication instance;

    /// <summary>
    /// Lock object guarding the singleton instance.
    /// </summary>
    private static readonly object instanceLock = new object();

    /// <summary>
    /// Known types.
    /// </summary>
    private List<Type> knownTypes = new List<Type>();

    /// <summary>
    /// Updater for Plug&#95;ins
    /// </summary>
    private Updater updater = new Updater (System.IO.Path.GetDirectoryName (System.Reflection.Assembly.GetExecutingAssembly().Location), "mcrev", thisPluginName, "TalneFen", false);

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomerAhuPluginApplication" /> class.
    /// </summary>
    public CustomerAhuPluginApplication()
    {
      try
      {
        this.CustomerData = CustomerData.CreateCustomerData (customerName, "<customer-id>", thisPluginName, this.GetAssemblyPluginVersion<CustomerAhuPluginApplication>(), this.GetApplicationId<CustomerAhuPluginApplication>(), ahuDimensioningSoftwareName, "<product-key>", this.GetClientId<CustomerAhuPluginApplication>(), this.GetClientKey<CustomerAhuPluginApplication>());
        this.CustomerData.XRecordApplicationName    = "TalneFenBelviLixPlugin";
        this.CustomerData.XRecordVariableName       = "TalneFenBelviLixPluginData";

        this.CustomerData.UseBelviLixDataSetDialog   = true;
        this.CustomerData.DialogManufacturerImage   = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.logo.ToImageSource();
        this.CustomerData.CloudClientCryptoKey      = "<cloud-client-crypto-key>";
        this.CustomerData.UseBelviLixDataSetDialog   = false;

        // The known-type list is replaced, then extended with the BelviLixAhu types. The same
        // combined list goes to the connector and to CommandImportAhu, so a type left out here is
        // missing in both.
        this.knownTypes                             = AhuProject.GetKnownTypes();
        this.knownTypes.AddRange(BelviLixAhu.GetKnownTypes());

        // A fresh session id is created each time an instance is constructed.
        this.CustomerData.SessionGuid = Guid.NewGuid();

        // ConnectorModule is static on AhuPluginApplication, so each new instance replaces the
        // connector used by every command. It is given the merged known-type list built just
        // above.
        AhuPluginApplication.ConnectorModule = new TalneFenWebConnectorModule(knownTypes);
      }
      catch (Exception ex)
      {
        // A failure is only shown, so the object is still built. CustomerData, knownTypes or
        // ConnectorModule may then be left partly set up for the commands that follow.
        this.ShowException(ex);
      }
    }

    /// <summary>
    /// Gets the loader.
    /// </summary>
    /// <value>The loader.</value>
    public Assembly Loader { get; set; }

    /// <summary>
    /// Gets the assembly.
    /// </summary>
    /// <value>The assembly.</value>
    public Assembly Assembly
    {
      get
      {
        // With no Loader set, resources and the ribbon are tied to this assembly. When Loader is
        // set, its assembly is used instead.
        return this.Loader ?? Assembly.GetExecutingAssembly();
      }
    }

    /// <summary>
    /// Gets the singleton instance of this class.
    /// </summary>
    public CustomerAhuPluginApplication Instance
    {
      get
      {
        // The lock keeps two callers from each creating an instance when the field is still null.
        lock (instanceLock)
        {
          if (instance == null)
          {
            instance = new CustomerAhuPluginApplication();
          }
        }

        return instance;
      }
    }

    /// <summary>
    /// Base method when starting the external application in Revit environment.
    /// </summary>
    /// <param name="application">Revit UI controlled application.</param>
    /// <returns>Implementation state of the result.</returns>
    public override Result OnStartup(UIControlledApplication application)
    {
      try
      {
        // This registers the object Revit created at startup as the shared instance, so the
        // Instance getter returns it instead of building another.
        instance = this;
        // The base startup runs before the ribbon is built. If it throws, no ribbon is created and
        // startup reports Failed.
        base.OnStartup(application);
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
    /// Command insert Ahu method
    /// </summary>
    public void CommandInsertAhu()
    {
      try
      {
        // If the update check returns true, the command stops before doing any work. Every command
        // here except view starts with this check.
        if (CheckForUpdates (updater))
        {
          return;
        }
        bool validateSystems = false;
        var ahuProject = this.CommandInsertAhu(ref validateSystems, this.CustomerData, false);
        // A null project ends the insert before the dimensioning software is opened.
        if (ahuProject == null)
        {
          return;
        }

        // Open in EXselect PRO
        bool? isDimensioningToolOpen;
        // The project goes out in insert mode with ".xml" as the file extension. The returned
        // project, not the one sent, is what gets installed.
        var updatedAhuProject = AhuPluginApplication.ConnectorModule.OpenDimensioningSoftware(ahuProject, ConnectionMode.InsertAHU, out isDimensioningToolOpen, string.Empty, string.Empty, ".xml");
        // A null or false open state and a result with no units are all treated as a silent
        // cancel. In those cases the install dialog is never shown.
        if (isDimensioningToolOpen == null || !isDimensioningToolOpen.GetValueOrDefault() || updatedAhuProject == null || updatedAhuProject.Ahus == null || updatedAhuProject.Ahus.Count == 0)
        {
          return;
        }

        this.ShowInstallDialog(validateSystems, this.CustomerData, updatedAhuProject, InstallViewMode.Insert);
      }
      catch (System.Exception ex)
      {
        this.ShowException(ex);
      }
    }

    /// <summary>
    /// Command import Ahu method
    /// </summary>
    public void CommandImportAhu()
    {
      try
      {
        if (CheckForUpdates (updater))
        {
          return;
        }
        this.CommandImportAhu(this.CustomerData, this.knownTypes);
      }
      catch (System.Exception ex)
      {
        this.ShowException(ex);
      }
    }

    /// <summary>
    /// Command validate Ahu method
    /// </summary>
    public void CommandValidateAhu()
    {
      List<BaseBelviLixAhu> ahuList = null;
      try
      {
        if (CheckForUpdates (updater))
        {
          return;
        }
        ahuList = this.CommandValidateAhu(this.CustomerData, true);
        if (ahuList != null && ahuList.Count > 0)
        {
          this.UpdateAhu(ahuList);
        }
      }
      catch (System.Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// Update Ahu command
    /// </summary>
    public void CommandUpdateAhu()
    {
      try
      {
        if (CheckForUpdates (updater))
        {
          return;
        }
        // No list is given, so the null default is passed on to CommandUpdateAhu.
        UpdateAhu();
      }
      catch (System.Exception ex)
      {
        this.ShowException(ex);
      }
    }

    /// <summary>
    /// Commands the insert Ahu.
    /// </summary>
    /// <param name="validateSystems">True if systems generated in dimensioning software are validated after the installation automatically to match the airflows of ductworks.</param>
    /// <param name="customerData">Customer data.</param>
    /// <param name="separateInletAndOutlet">True if ahu has separate outlet and inlet required.</param>
    /// <returns>Created ahu project with changed flows.</returns>
    public override AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData, bool separateInletAndOutlet)
    {
      // Each insert gets its own session id, separate from the one set when the object was
      // constructed.
      customerData.SessionGuid = Guid.NewGuid();
      // The by-ref flag is always reset to false here, so the install dialog in CommandInsertAhu()
      // receives false.
      validateSystems = false;

      // The project always holds exactly one placeholder unit that carries the customer data. The
      // selection step fills in that unit's airflows and pressure drops as project.Ahus[0].
      var project = new AhuProject();
      var mockAhu = new PluginAhu();
      mockAhu.CustomerData = customerData;
      project.Ahus.Add(mockAhu);

      try
      {
        // The prompt lets the user press Esc to continue without data. The project is still
        // returned in that case, holding the one placeholder unit.
        BelviLixMgr.GetAirFlowsAndPressureDrops(revitUiDoc, "Select all ductworks for air handling unit and hit Finish button or continue without data by pressing Esc button", project.Ahus[0], separateInletAndOutlet);
      }
      catch (BelviLix.Plugins.ApplicationException ex)
      {
        throw ex;
      }

      return project;
    }

    /// <summary>
    /// Commands the validate Ahu.
    /// </summary>
    /// <returns>List of changed ahus.</returns>
    /// <param name="customerData">Customer data.</param>
    /// <param name="separateInletAndOutlet">True if ahu has separate outlet and inlet required.</param>
    public override List<BaseBelviLixAhu> CommandValidateAhu(CustomerData customerData, bool separateInletAndOutlet = false)
    {
      var resultList = BelviLixMgr.SelectBelviLixAhuOrComponent(revitApp, revitUiDoc, "Select " + customerData.ManufacturerName + " air handling unit", true, customerData, false, separateInletAndOutlet);
      // A null or empty selection shows a message and ends the command with null.
      if (resultList == null || resultList.Count == 0)
      {
        MessageBox.Show("There is not found any " + customerData.ManufacturerName + " part. Validate command will be cancelled.", customerData.ApplicationNameAndVersion);
        return null;
      }

      // Every selected item is cast to BelviLixAhu, so any other BaseBelviLixAhu type throws here.
      // The checks run in a fixed order: duct connection, then calculated flows, then Validate
      // warnings. The first unit that fails a check cancels the command for all units.
      var ahuNotConnectedToDuct = resultList.Find(ahu => ((BelviLixAhu)ahu).IsConnectedToDucts() == false);
      if (ahuNotConnectedToDuct != null)
      {
        MessageBox.Show("The selected air handling unit is not connected to ducts. Please connect the air handling unit to ducts. Validate command will be cancelled.", customerData.ApplicationNameAndVersion);
        return null;
      }

      var ahuWithoutFlowValue = resultList.Find(ahu => ((BelviLixAhu)ahu).IsCalculated() == false);
      if (ahuWithoutFlowValue != null)
      {
        MessageBox.Show("The selected air handling unit is not calculated. Please balance ductwork before running this feature. Validate command will be cancelled.", customerData.ApplicationNameAndVersion);
        return null;
      }

      var warningTexts = new List<string>();
      // Each unit's Validate returns its own warning texts. An empty total counts as a match with
      // the ductwork.
      resultList.ForEach(a => warningTexts.AddRange(a.Validate(customerData, false)));
      if (warningTexts.Count > 0)
      {
        var warningView = new WarningView();
        // Warnings from all selected units are joined with a blank line between each one.
        warningView.DataContext = string.Join("\n\n", warningTexts.ToArray());
        // The dialog here only reports warnings, so the update button is hidden and Cancel is
        // relabelled to close it.
        warningView.UpdateButton.Visibility = System.Windows.Visibility.Hidden;
        warningView.CancelButton.Content = "Close";
        var dialogResult = warningView.ShowDialog();
      }
      else
      {
        MessageBox.Show("Selected air handling unit matches to the requirements of the ductworks.", customerData.ApplicationNameAndVersion);
      }

      return null;
    }

    /// <summary>
    /// View command method
    /// </summary>
    public void CommandViewData()
    {
      try
      {
        // Viewing data skips the update check that the other commands run first.
        this.CommandViewAhu(this.CustomerData);
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
      }
    }

    /// <summary>
    /// Updates the ahus.
    /// </summary>
    /// <param name="ahusToUpdate">Ahus to update.</param>
    private void UpdateAhu(List<BaseBelviLixAhu> ahusToUpdate = null)
    {
      var ahuProject = this.CommandUpdateAhu(ahusToUpdate, this.CustomerData, true);
      // Only a project with at least one unit is sent to the dimensioning software. Anything else
      // ends the update silently.
      if (ahuProject != null && ahuProject.Ahus.Count > 0)
      {
        bool? isDimensioningToolOpen;
        // The same exchange runs in update mode. The post step below needs both the project that
        // was sent and the one that came back.
        var updatedUpdatedAhuProject = AhuPluginApplication.ConnectorModule.OpenDimensioningSoftware(ahuProject, ConnectionMode.UpdateAHU, out isDimensioningToolOpen, string.Empty, string.Empty, ".xml");
        if (isDimensioningToolOpen == null || !isDimensioningToolOpen.GetValueOrDefault() || updatedUpdatedAhuProject == null || updatedUpdatedAhuProject.Ahus == null || updatedUpdatedAhuProject.Ahus.Count == 0)
        {
          return;
        }

        // Both the project sent and the one returned are passed, so the post step can compare the
        // units before and after the dimensioning software changed them.
        this.CommandUpdateAhuPost(ahuProject, updatedUpdatedAhuProject, this.CustomerData);
      }
    }

    /// <summary>
    /// Creates the plugin ribbon.
    /// </summary>
    /// <param name="uiApp">UI controlled application.</param>
    private void CreatePluginRibbon(UIControlledApplication uiApp)
    {
      var commandList = new List<RibbonCommand>
      {
        new RibbonCommand
        {
          Id = "df608a67ec87446f9f78c2abad380a7c",
          Text = RevitCommandImportAhu,
          ClassName = Loader == null ? ImportAhu.ClassName : ImportAhu.LoaderClassName,
          LargeImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.Import32x32,
          SmallImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.Import16x16,
          ToolTip = "Import Solribex air handling unit",
          ToolTipImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.logo,
          Description = "Import Solribex air handling unit from file"
        },
        new RibbonCommand
        {
          Id = "7bd7c825d4d145feac16b32b03aaa81b",
          Text = RevitCommandValidateAhu,
          ClassName = Loader == null ? global::TalneFenBelviLixPlugin.RevitApplication.ValidateAhu.ClassName : global::TalneFenBelviLixPlugin.RevitApplication.ValidateAhu.LoaderClassName,
          LargeImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.Validate32x32,
          SmallImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.Validate16x16,
          ToolTip = "Validate Solribex air handling unit",
          ToolTipImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.logo,
          Description = "Validate Solribex air handling unit with current dimensioning point"
        },
        new RibbonCommand
        {
          Id = "ac17c4cae73b4c07acb9a789cc9e0f1e",
          Text = RevitCommandViewData,
          ClassName = Loader == null ? ViewAhu.ClassName : ViewAhu.LoaderClassName,
          LargeImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.View32x32,
          SmallImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.View16x16,
          ToolTip = "View Solribex air handling unit's data",
          ToolTipImage = BelviLix.Plugins.Revit.TalneFen.Properties.Resources.logo,
          Description = "View technical data of the air handling unit or it's components"
        }
      };
      // The Assembly property is passed here, so the ribbon binds to the Loader assembly whenever
      // one is set.
      var ribbonApplication = new RibbonApplication (uiApp, Assembly, new Ribbon{Commands = commandList});
      ribbonApplication.CreateRibbon();
    }
  }

  /// <summary>
  /// Command class for insert.
  /// </summary>
  [Transaction(TransactionMode.ReadOnly)]
  [Regeneration(RegenerationOption.Manual)]
  public class InsertAhu : IExternalCommand
  {
    /// <summary>
    /// The class name.
    /// </summary>
    public const string ClassName = "TalneFenBelviLixPlugin.RevitApplication.InsertAhu";

    /// <summary>
    /// The loader class name.
    /// </summary>
    public const string LoaderClassName = "TalneFenBelviLixPlugin.RevitApplication.LoaderInsertAhu";

    /// <summary>
    /// Revit command method
    /// </summary>
    /// <param name="commandData">Revit external command data.</param>
    /// <param name="message">Result message string.</param>
    /// <param name="elements">Elements.</param>
    /// <returns>Command result state.</returns>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      // Every ribbon click builds a fresh application object instead of using Instance. The
      // constructor therefore runs again each time: it makes a new SessionGuid, rebuilds
      // knownTypes and replaces the shared ConnectorModule.
      var ahuApp = new CustomerAhuPluginApplication();

      try
      {
        // InitCommand has to run before the command method, so the command works against this
        // invocation's commandData.
        ahuApp.InitCommand(commandData);
        ahuApp.CommandInsertAhu();
      }
      catch (Exception ex)
      {
        // The command methods catch their own exceptions, so this path is reached mainly by
        // failures in InitCommand. The message is handed back to Revit together with
        // Result.Failed.
        message = ex.Message;
        ahuApp.ShowException(ex);

        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Command class for import.
  /// </summary>
  [Transaction(TransactionMode.ReadOnly)]
  [Regeneration(RegenerationOption.Manual)]
  public class ImportAhu : IExternalCommand
  {
    /// <summary>
    /// The class name.
    /// </summary>
    public const string ClassName = "TalneFenBelviLixPlugin.RevitApplication.ImportAhu";

    /// <summary>
    /// The loader class name.
    /// </summary>
    public const string LoaderClassName = "TalneFenBelviLixPlugin.RevitApplication.LoaderImportAhu";

    /// <summary>
    /// Revit command method
    /// </summary>
    /// <param name="commandData">Revit external command data.</param>
    /// <param name="message">Result message string.</param>
    /// <param name="elements">Elements.</param>
    /// <returns>Command result state.</returns>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var ahuApp = new CustomerAhuPluginApplication();

      try
      {
        ahuApp.InitCommand(commandData);
        ahuApp.CommandImportAhu();
      }
      catch (Exception ex)
      {
        message = ex.Message;
        ahuApp.ShowException(ex);

        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Command class for validate.
  /// </summary>
  [Transaction(TransactionMode.ReadOnly)]
  [Regeneration(RegenerationOption.Manual)]
  public class ValidateAhu : IExternalCommand
  {
    /// <summary>
    /// The class name.
    /// </summary>
    public const string ClassName = "TalneFenBelviLixPlugin.RevitApplication.ValidateAhu";

    /// <summary>
    /// The loader class name.
    /// </summary>
    public const string LoaderClassName = "TalneFenBelviLixPlugin.RevitApplication.LoaderValidateAhu";

    /// <summary>
    /// Revit command method
    /// </summary>
    /// <param name="commandData">Revit external command data.</param>
    /// <param name="message">Result message string.</param>
    /// <param name="elements">Elements.</param>
    /// <returns>Command result state.</returns>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var ahuApp = new CustomerAhuPluginApplication();

      try
      {
        ahuApp.InitCommand(commandData);
        ahuApp.CommandValidateAhu();
      }
      catch (Exception ex)
      {
        message = ex.Message;
        ahuApp.ShowException(ex);

        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Command class for update.
  /// </summary>
  [Transaction(TransactionMode.ReadOnly)]
  [Regeneration(RegenerationOption.Manual)]
  public class UpdateAhu : IExternalCommand
  {
    /// <summary>
    /// The class name.
    /// </summary>
    public const string ClassName = "TalneFenBelviLixPlugin.RevitApplication.UpdateAhu";

    /// <summary>
    /// The loader class name.
    /// </summary>
    public const string LoaderClassName = "TalneFenBelviLixPlugin.RevitApplication.LoaderUpdateAhu";

    /// <summary>
    /// Revit command method
    /// </summary>
    /// <param name="commandData">Revit external command data.</param>
    /// <param name="message">Result message string.</param>
    /// <param name="elements">Elements.</param>
    /// <returns>Command result state.</returns>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var ahuApp = new CustomerAhuPluginApplication();

      try
      {
        ahuApp.InitCommand(commandData);
        ahuApp.CommandUpdateAhu();
      }
      catch (Exception ex)
      {
        message = ex.Message;
        ahuApp.ShowException(ex);

        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Command class for view command.
  /// </summary>
  [Transaction(TransactionMode.ReadOnly)]
  [Regeneration(RegenerationOption.Manual)]
  public class ViewAhu : IExternalCommand
  {
    /// <summary>
    /// The class name.
    /// </summary>
    public const string ClassName = "TalneFenBelviLixPlugin.RevitApplication.ViewAhu";

    /// <summary>
    /// The loader class name.
    /// </summary>
    public const string LoaderClassName = "TalneFenBelviLixPlugin.RevitApplication.LoaderViewAhu";

    /// <summary>
    /// Revit command method
    /// </summary>
    /// <param name="commandData">Revit external command data.</param>
    /// <param name="message">Result message string.</param>
    /// <param name="elements">Elements.</param>
    /// <returns>Command result state.</returns>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var ahuApp = new CustomerAhuPluginApplication();

      try
      {
        ahuApp.InitCommand(commandData);
        ahuApp.CommandViewData();
      }
      catch (Exception ex)
      {
        message = ex.Message;
        ahuApp.ShowException(ex);

        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }
}
