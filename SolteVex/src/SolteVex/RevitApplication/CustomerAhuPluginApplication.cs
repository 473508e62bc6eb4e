/*
 * Wires up a Revit add-in for air handling units. Five external command classes (ValidateAhu,
 * UpdateAhu, ImportAhu, ViewAhu, InsertAhu) each build a fresh CustomerAhuPluginApplication, call
 * InitCommand with their command data, then call one of its Command methods. Four of them wrap
 * that call in a TransactionGroup, which is assimilated on success so that a command's edits form
 * one undo step; ViewAhu runs without a group. The application class fills CustomerData and
 * creates the connector module in its constructor, and on startup reads the UI language from the
 * current user's registry, writes it back and builds the ribbon. The public Command methods catch
 * exceptions and show them rather than rethrowing, and insert and update continue only when the
 * user saved a result holding at least one unit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.AHU;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.DorsaNia.ConnectionModule;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.AHU;
using BelviLix.Plugins.Revit.Ribbon;
using BelviLix.Plugins.Revit.UI;
using BelviLix.Plugins.Updater;
using Application = Autodesk.Revit.UI.UIApplication;
using ComponentManager = BelviLix.Plugins.Revit.BelviLixMgr;

namespace SolteVex.RevitApplication
{

  /// <summary>
  /// Manual transaction mode lets Execute open its own TransactionGroup instead of Revit opening
  /// one for the command.
  /// </summary>
  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
  public class ValidateAhu : Autodesk.Revit.UI.IExternalCommand
  {
    /// <summary>
    /// Pair of full type names for a ribbon binding: CreateRibbon picks ClassName when no Loader
    /// assembly is set and LoaderClassName otherwise, as it does for ImportAhu.
    /// </summary>
    public const string ClassName = "SolteVex.RevitApplication.ValidateAhu";
    public const string LoaderClassName = "SolteVex.RevitApplication.LoaderValidateAhu";

    /// <summary>
    /// A new application object is created on every invocation, so CustomerData, knownTypes and the
    /// connector module are rebuilt each time the command runs.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var application = new CustomerAhuPluginApplication();

      try
      {
        // The group spans every transaction the command commits on the active document. If an
        // exception leaves the using block before Assimilate, the group is disposed while still
        // started, and the Revit API rolls it back.
        using (var transactionGroup = new TransactionGroup(commandData.Application.ActiveUIDocument.Document))
        {
          transactionGroup.Start(Properties.LocalizedLanguage.strCommandValidateAHUName);

          // Order matters: the command methods work on revitUiDoc and revitApp of the base class,
          // and InitCommand is the only call that receives commandData before them.
          application.InitCommand(commandData);
          application.CommandValidateAhu();

          // Assimilate merges the transactions committed inside the group into one undo entry,
          // named by the string passed to Start.
          transactionGroup.Assimilate();
        }
      }
      catch (Exception ex)
      {
        // Revit shows message for a Failed result, and ShowException also reports the exception
        // through the plugin itself.
        message = ex.Message;
        application.ShowException(ex);
        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
  public class UpdateAhu : Autodesk.Revit.UI.IExternalCommand
  {
    public const string ClassName = "SolteVex.RevitApplication.UpdateAhu";
    public const string LoaderClassName = "SolteVex.RevitApplication.LoaderUpdateAhu";


    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var application = new CustomerAhuPluginApplication();

      try
      {
        using (var transactionGroup = new TransactionGroup(commandData.Application.ActiveUIDocument.Document))
        {
          // The update command's localized name becomes the label of the undo entry.
          transactionGroup.Start(Properties.LocalizedLanguage.strCommandUpdateAHUName);

          application.InitCommand(commandData);
          // CommandUpdateAhu may return early after CheckForUpdates; the group is then assimilated
          // with nothing committed in it.
          application.CommandUpdateAhu();

          transactionGroup.Assimilate();
        }
      }
      catch (Exception ex)
      {
        message = ex.Message;
        application.ShowException(ex);
        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
  public class ImportAhu : Autodesk.Revit.UI.IExternalCommand
  {
    public const string ClassName = "SolteVex.RevitApplication.ImportAhu";
    public const string LoaderClassName = "SolteVex.RevitApplication.LoaderImportAhu";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var application = new CustomerAhuPluginApplication();

      try
      {
        using (var transactionGroup = new TransactionGroup(commandData.Application.ActiveUIDocument.Document))
        {
          // Uses the same localized string that CreateRibbon shows as the Import button's text.
          transactionGroup.Start(Properties.LocalizedLanguage.strCommandImportAHU);

          application.InitCommand(commandData);
          application.CommandImportAhu();

          transactionGroup.Assimilate();
        }
      }
      catch (Exception ex)
      {
        message = ex.Message;
        application.ShowException(ex);
        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Customer layer over RevitAhuPluginApplication. The constants feed CustomerData, and the
  /// Command methods are the entry points the command classes call. It also serves as the
  /// IExternalApplication, whose OnStartup stores this object in the static instance.
  /// </summary>
  public class CustomerAhuPluginApplication : RevitAhuPluginApplication, IExternalApplication
  {

    // Customer related properties
    private const string CustomerName = "Dorritor";
    /// <summary>
    /// Used both as the dimensioning software name in CustomerData and as the ribbon panel title.
    /// </summary>
    private const string AhuDimensioningSoftwareName = "Dorritor ASTRA";

    /// <summary>
    /// Identifies the plugin to CustomerData, the Updater and the connector module.
    /// </summary>
    private const string ThisPluginName = "Dorritor ASTRA BelviLix Cloud Plugin for Revit";
    private const string PluginApplicationId = "00000000-0000-0000-0000-000000000000";
    private const string BelviLixApplicationId = "YOUR_APPLICATION_ID";
    /// <summary>
    /// Passed to the Updater and appended as the last level of the registry key built by
    /// GetRegistryKey.
    /// </summary>
    private const string Platform = "mcrev";

    /// <summary>
    /// When set, ribbon buttons bind to the Loader* class names, and RibbonApplication receives
    /// this assembly.
    /// </summary>
    public Assembly Loader { get; set; }

    /// <summary>
    /// Falls back to the executing assembly when no Loader is set.
    /// </summary>
    public Assembly Assembly => Loader != null ? Loader : Assembly.GetExecutingAssembly();

    /// <summary>
    /// OnStartup sets this to the application object Revit created; if it is still null, the
    /// Instance getter creates one under instanceLock.
    /// </summary>
    private static CustomerAhuPluginApplication instance;
    private static readonly object instanceLock = new object();

    /// <summary>
    /// Replaced in the constructor by AhuProject's known types with BelviLixAhu's appended, then
    /// handed to the connector module and to CommandImportAhu.
    /// </summary>
    private readonly List<Type> knownTypes = new List<Type>();
    private readonly DorsaNiaWebConnectorModule connectorModule;
    /// <summary>
    /// Rooted at the folder of this assembly file. The insert, import, update and view commands
    /// call CheckForUpdates with it before doing anything else; validate does not.
    /// </summary>
    private readonly Updater updater = new Updater(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Platform, ThisPluginName, CustomerName, false);

    /// <summary>
    /// If any step throws, the exception is shown and the remaining steps are skipped, which leaves
    /// later fields such as connectorModule unset.
    /// </summary>
    public CustomerAhuPluginApplication()
    {
      try
      {
        // CustomerData has to exist before the lines below set its properties.
        CustomerData = CustomerData.CreateCustomerData(CustomerName,
                                                        PluginApplicationId,
                                                        ThisPluginName,
                                                        GetAssemblyPluginVersion<CustomerAhuPluginApplication>(),
                                                        GetApplicationId<CustomerAhuPluginApplication>(),
                                                        AhuDimensioningSoftwareName,
                                                        BelviLixApplicationId,
                                                        GetClientId<CustomerAhuPluginApplication>(),
                                                        GetClientKey<CustomerAhuPluginApplication>());

        CustomerData.XRecordApplicationName = "Dorritor ASTRABelviLixPlugin";
        CustomerData.XRecordVariableName = "Dorritor ASTRABelviLixPluginData";
        CustomerData.RegistryFolder = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dorritor";
        CustomerData.DialogManufacturerImage = Properties.Resources.logo.ToImageSource();

        // The list from AhuProject receives BelviLixAhu's types on the next line, so the connector
        // module is given both sets.
        knownTypes = AhuProject.GetKnownTypes();
        knownTypes.AddRange(BelviLixAhu.GetKnownTypes());

        CustomerData.ArrowRightSupply = "arrow_right_RGB_200_18_19.png";
        CustomerData.ArrowRightOutdoor = "arrow_right_RGB_0_170_230.png";
        CustomerData.ArrowRightExhaust = "arrow_right_RGB_230_120_0.png";
        CustomerData.ArrowRightExtract = "arrow_right_RGB_245_212_0.png";

        CustomerData.PluginRegistryKey = @"SOFTWARE\DorsaNia\BelviLix plugin";
        CustomerData.ConfiguratorWebAppUrlRegValue = "ConfiguratorUrl";
        CustomerData.ConfiguratorApiUrlRegValue = "ApiUrl";

        CustomerData.SchemaNames = new List<string> { "AhuCommonSchema.xsd", "AhuSchema.xsd", "AhuComponentSchema.xsd" };

        CustomerData.XMLDownloadUrl = string.Empty;
        CustomerData.WebApplicationUrl = CustomerData.GetConfiguratorUrl(string.Empty);
        // Each object starts with a new session id, and CommandInsertAhu replaces it again for
        // every insert.
        CustomerData.SessionGuid = Guid.NewGuid();

        // DXF conversion draws inserts and 3D faces only; splines, lines and circles are switched
        // off.
        CustomerData.DxfConverterSettings.DrawInserts = true;
        CustomerData.DxfConverterSettings.Draw3DFaces = true;
        CustomerData.DxfConverterSettings.DrawSplines = false;
        CustomerData.DxfConverterSettings.DrawLines = false;
        CustomerData.DxfConverterSettings.DrawCircles = false;

        CustomerData.ServerInvokes = true;

        // Created last, once knownTypes holds both sets of types.
        connectorModule = new DorsaNiaWebConnectorModule(ThisPluginName, knownTypes);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// Returns the static instance. instanceLock makes the null check and the creation one step, so
    /// concurrent first calls cannot create two objects.
    /// </summary>
    public CustomerAhuPluginApplication Instance
    {
      get
      {
        lock (instanceLock)
        {
          if (instance == null)
            instance = new CustomerAhuPluginApplication();
        }
        return instance;
      }
    }

    /// <summary>
    /// Stores this object as the shared instance before the base startup runs, then applies the
    /// saved language and builds the ribbon. Any failure is shown and reported to Revit as Failed.
    /// </summary>
    public override Result OnStartup(UIControlledApplication uiApp)
    {
      try
      {
        instance = this;

        base.OnStartup(uiApp);

        // GetCurrentCulture makes sure the registry key exists and returns its LanguageCode, "en"
        // by default; ChangeUiCulture writes that value back and creates the ribbon.
        ChangeUiCulture(GetCurrentCulture(), uiApp);
      }
      catch (Exception ex)
      {
        ShowException(ex);
        return Result.Failed;
      }

      return Result.Succeeded;
    }

    /// <summary>
    /// Insert flow: check for updates, collect a project from the current view and the picked
    /// ducts, open the dimensioning software in Insert mode, and install the result only when it
    /// was saved.
    /// </summary>
    public void CommandInsertAhu()
    {
      try
      {
        if (CheckForUpdates(updater))
          return;

        // Passed by ref; the override below always sets it to false, and the value is then
        // forwarded to ShowInstallDialog.
        var validateSystems = false;
        var project = CommandInsertAhu(ref validateSystems, CustomerData, true);

        // Null means one of the guards in CommandInsertAhu rejected the document or view and has
        // already shown a message.
        if (project == null)
          return;

        var result = connectorModule.OpenDimensioningSoftware(project, ConnectionMode.Insert, out bool? saveClicked, "", "", ".xml");

        // A null or false saveClicked, a null result or an empty unit list each end the command
        // without installing anything.
        if (saveClicked == null || !(bool)saveClicked || result?.Ahus == null || result.Ahus.Count == 0)
          return;

        ShowInstallDialog(validateSystems, CustomerData, result, InstallViewMode.Install);

      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    public void CommandImportAhu()
    {
      try
      {
        if (CheckForUpdates(updater))
          return;

        // Import does not use the connector module; CustomerData and knownTypes go straight to the
        // base CommandImportAhu.
        CommandImportAhu(CustomerData, knownTypes);

      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// Validates the selected units. When the user picks Update in the warning dialog, the update
    /// flow runs on exactly those units.
    /// </summary>
    public void CommandValidateAhu()
    {
      try
      {
        var commandValidateAhu = CommandValidateAhu(CustomerData, true);

        // Null covers every path where validation stopped, found no warnings, or the dialog was
        // closed.
        if (commandValidateAhu != null && commandValidateAhu.Count > 0)
          UpdateAhu(commandValidateAhu);

      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    public void CommandUpdateAhu()
    {
      try
      {
        if (CheckForUpdates(updater))
          return;

        // With no argument, UpdateAhu passes null to CommandUpdateAhu and leaves the choice of
        // units to the base class.
        UpdateAhu();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// The guards reject family documents, the project browser, and elevation or section views,
    /// each with a message and a null return. Otherwise the method builds a project holding one
    /// PluginAhu tied to customerData.
    /// </summary>
    public override AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData, bool separateInletAndOutlet)
    {
      if (revitUiDoc.Document.IsFamilyDocument)
      {
        MessageBox.Show("Command is not allowed in family document.", customerData.ApplicationNameAndVersion);
        return null;
      }

      if (revitUiDoc.ActiveView.ViewType == ViewType.ProjectBrowser)
      {
        MessageBox.Show("Please select the floor plan view.", customerData.ApplicationNameAndVersion);
        return null;
      }

      if (revitUiDoc.ActiveView.ViewType == ViewType.Elevation || revitUiDoc.ActiveView.ViewType == ViewType.Section)
      {
        MessageBox.Show("This type of component cannot be placed in elevation or section view.", customerData.ApplicationNameAndVersion);
        return null;
      }

      customerData.SessionGuid = Guid.NewGuid();
      validateSystems = false;

      var project = new AhuProject();
      var pluginAhu = new PluginAhu
      {
        CustomerData = customerData
      };

      // The unit is added at index 0, which the next call and ValidateAhu both read.
      project.Ahus.Add(pluginAhu);

      // The user picks ductwork for the unit, and per the prompt, Esc goes on without air flow
      // data. CommandInsertAhu() passes true for separateInletAndOutlet.
      ComponentManager.GetAirFlowsAndPressureDrops(revitUiDoc, "Select all ductworks for air handling unit and hit Finish button or continue without data by pressing Esc button", project.Ahus[0], separateInletAndOutlet);


      return project;
    }

    /// <summary>
    /// Returns the selected units only when validation produced warnings and the user confirmed the
    /// dialog. It returns null for an empty selection, an unconnected or uncalculated unit, no
    /// warnings, or a dialog that was closed.
    /// </summary>
    public override List<BaseBelviLixAhu> CommandValidateAhu(CustomerData customerData, bool separateInletAndOutlet = false)
    {
      var belvilixAhuDocuments = ComponentManager.SelectBelviLixAhuOrComponent(revitApp, revitUiDoc, string.Format(Properties.LocalizedLanguage.strSelectAHU, customerData.ManufacturerName), true, customerData, false, separateInletAndOutlet);

      if (belvilixAhuDocuments == null || belvilixAhuDocuments.Count == 0)
      {
        MessageBox.Show(string.Format(Properties.LocalizedLanguage.strValidateNoPartFound, customerData.ManufacturerName), customerData.ApplicationNameAndVersion);
        return null;
      }

      // Every selected element is cast to BelviLixAhu, so the selection must contain only such
      // units. A single unconnected unit stops validation for all of them.
      if (belvilixAhuDocuments.Find(ahu => !((BelviLixAhu)ahu).IsConnectedToDucts()) != null)
      {
        MessageBox.Show(Properties.LocalizedLanguage.strValidateAHUNotConnectedToDucts, customerData.ApplicationNameAndVersion);
        return null;
      }

      // Runs after the connection check, so when both problems apply, the unconnected message is
      // the one shown.
      if (belvilixAhuDocuments.Find(ahu => !((BelviLixAhu)ahu).IsCalculated()) != null)
      {
        MessageBox.Show(Properties.LocalizedLanguage.strValidateUnitIsNotCalculated, customerData.ApplicationNameAndVersion);
        return null;
      }

      var warningTexts = new List<string>();

      // Each unit is cast to PluginAhu and its warnings appended, so a single dialog lists the
      // warnings of every unit.
      belvilixAhuDocuments.ForEach(a =>
                                  warningTexts.AddRange(((PluginAhu)a)
                                    .Validate(customerData, separateAndOutletValidation: true)));

      if (warningTexts.Count > 0)
      {
        // Warnings are joined with a blank line between them: warnings A and B show as A, an empty
        // line, then B.
        var warningView = new WarningView
        {
          DataContext =
                 string.Join("\n\n", warningTexts.ToArray())
        };

        // The Update button is shown and Cancel is relabelled Close, so a true dialog result means
        // the user asked to update.
        warningView.UpdateButton.Visibility = Visibility.Visible;
        warningView.CancelButton.Content = "Close";

        // GetValueOrDefault turns a null dialog result into false.
        if (warningView.ShowDialog().GetValueOrDefault())
        {
          return belvilixAhuDocuments;
        }
      }
      else
      {
        MessageBox.Show(Properties.LocalizedLanguage.strValidateAHUIsOK, customerData.ApplicationNameAndVersion);
      }

      return null;
    }

    public void CommandViewData()
    {
      try
      {
        if (CheckForUpdates(updater))
          return;

        CommandViewAhu(CustomerData);

      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// Counts duct connections that are not plugs across both connection groups, comparing the type
    /// in lower case, and returns true for more than four without running the base check. For
    /// example, three supply/outdoor plus two exhaust/extract ducts give 5 &gt; 4 and return true,
    /// while two and two give 4 and fall through to the base check.
    /// </summary>
    public override bool ValidateAhu(AhuProject project, CustomerData customerData, bool useBelviLixParam = false)
    {
      // Only the first unit of the project is examined.
      var ahu = project.Ahus[0];

      if (ahu.GetSupplyAndOutdoorConnections().Count(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug()) + ahu.GetExhaustAndExtractConnections().Count(c => c.ConnectionType.ToLower() == "duct" && !c.IsPlug()) > 4)
      {
        return true;
      }

      return base.ValidateAhu(project, customerData, useBelviLixParam);
    }

    /// <summary>
    /// Builds the update project, validates it, opens the dimensioning software in Update mode, and
    /// posts the result back only when the user saved at least one unit.
    /// </summary>
    private void UpdateAhu(List<BaseBelviLixAhu> ahusToUpdate = null)
    {
      var project = CommandUpdateAhu(ahusToUpdate, CustomerData, true);

      if (project == null || project.Ahus.Count <= 0)
        return;

      // The return value is ignored; the project goes to the connector whatever it returns.
      ValidateAhu(project, CustomerData, false);

      var result = connectorModule.OpenDimensioningSoftware(project, ConnectionMode.Update, out bool? saveClicked, "", "", ".xml");

      if (saveClicked == null || !(bool)saveClicked || result?.Ahus == null || result.Ahus.Count == 0)
        return;
      
      // Receives both the project that was sent and the result that came back.
      CommandUpdateAhuPost(project, result, CustomerData);
    }

    /// <summary>
    /// Converts a GDI bitmap to a WPF ImageSource. The HBITMAP from GetHbitmap is released with
    /// DeleteObject after the conversion, and a false return raises a Win32Exception.
    /// </summary>
    System.Windows.Media.ImageSource ToImageSource(System.Drawing.Bitmap bitmap)
    {
      var hBmp = bitmap.GetHbitmap();
      System.Windows.Media.ImageSource imageSource =
                    System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                                                 hBmp,
                                                                                 IntPtr.Zero,
                                                                                 Int32Rect.Empty,
                                                                                 System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

      if (!DeleteObject(hBmp))
      {

        throw new System.ComponentModel.Win32Exception();
      }

      return imageSource;
    }

    /// <summary>
    /// SetLastError lets the parameterless Win32Exception pick up the error code from the failed
    /// call.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
    static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Reads LanguageCode under the plugin key in HKCU, first creating the key path with "en" when
    /// it is missing. Returns "en" if the key or the value is still absent.
    /// </summary>
    private string GetCurrentCulture()
    {
      var culture = "en";
      var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetRegistryKey(), true);

      if (key == null)
      {
        CreateSubKey(culture);
        key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetRegistryKey(), true);
      }

      culture = key?.GetValue("LanguageCode")?.ToString() ?? culture;
      Microsoft.Win32.Registry.CurrentUser.Close();

      return culture;
    }

    private void ChangeUiCulture(string cultureCode, UIControlledApplication uiApp)
    {
      // A null or empty code returns before saving the language and before the ribbon is created.
      if (string.IsNullOrEmpty(cultureCode)) return;
      SaveCultureToRegistry(cultureCode);
      CreateRibbon(uiApp);
    }

    /// <summary>
    /// Writes only when the key already exists; this method does not create it.
    /// </summary>
    private void SaveCultureToRegistry(string cultureCode)
    {
      var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetRegistryKey(), true);

      if (key == null)
        return;

      key.SetValue("LanguageCode", cultureCode);
      Microsoft.Win32.Registry.CurrentUser.Close();
    }

    /// <summary>
    /// Registers one button, Import, whose class name switches to the loader variant when a Loader
    /// assembly is set.
    /// </summary>
    private void CreateRibbon(UIControlledApplication uiApp)
    {
      var commands = new List<RibbonCommand>
      {
        new RibbonCommand
        {
          Id = "bf18d720a5d74dd899aa49021b440ab0",
          Text = Properties.LocalizedLanguage.strCommandImportAHU,
          ClassName = Loader == null ? ImportAhu.ClassName : ImportAhu.LoaderClassName,
          LargeImage = Properties.Resources.Import16x16,
          SmallImage = Properties.Resources.Import32x32,
          ToolTip = Properties.LocalizedLanguage.strCommandImportAHUTooltip,
          ToolTipImage = Properties.Resources.logo,
          Description = string.Format(Properties.LocalizedLanguage.strCommandImportAHUDescription, CustomerName)
        }
      };

      var ribbon = new Ribbon
      {
        Commands = commands,
        PanelTitle = AhuDimensioningSoftwareName
      };

      // The Assembly property supplies either the loader assembly or the executing assembly for
      // the button bindings.
      var ribbonApp = new RibbonApplication(uiApp, Assembly, ribbon);

      ribbonApp.CreateRibbon();
    }

    /// <summary>
    /// For example, "SOFTWARE\DorsaNia\BelviLix plugin" plus "mcrev" gives
    /// SOFTWARE\DorsaNia\BelviLix plugin\mcrev under HKCU.
    /// </summary>
    private string GetRegistryKey()
    {
      return CustomerData.PluginRegistryKey + "\\" + Platform;
    }

    /// <summary>
    /// Builds the key path one level at a time under HKCU, then opens the full key and stores
    /// cultureCode as LanguageCode.
    /// </summary>
    private void CreateSubKey(string cultureCode)
    {
      var path = GetRegistryKey();

      var subKey = string.Empty;

      // Creates each level of the path in turn, for example "SOFTWARE", then
      // "SOFTWARE\DorsaNia", and so on down to the final "mcrev" level. A level that returns
      // null is skipped and the loop goes on with the next one.
      foreach (var key in path.Split('\\'))
      {
        subKey = subKey == string.Empty ? key : subKey + "\\" + key;
        var reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKey);

        if (reg == null)
        {
          continue;
        }

        reg.Close();
      }

      // The key is reopened writable after the loop; if it is still missing, the null checks skip
      // the write.
      var test = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetRegistryKey(), true);

      test?.SetValue("LanguageCode", cultureCode);
      test?.Close();

      Microsoft.Win32.Registry.CurrentUser.Close();
    }
  }

  /// <summary>
  /// Unlike the other commands, this one runs without a TransactionGroup.
  /// </summary>
  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
  public class ViewAhu : Autodesk.Revit.UI.IExternalCommand
  {
    public const string ClassName = "SolteVex.RevitApplication.ViewAhu";
    public const string LoaderClassName = "SolteVex.RevitApplication.LoaderViewAhu";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var application = new CustomerAhuPluginApplication();

      try
      {
        application.InitCommand(commandData);
        // CommandViewData catches its own exceptions, so this catch sees failures that escape it,
        // such as those from InitCommand.
        application.CommandViewData();
      }
      catch (Exception ex)
      {
        message = ex.Message;
        application.ShowException(ex);
        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }

  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
  public class InsertAhu : Autodesk.Revit.UI.IExternalCommand
  {
    public const string ClassName = "SolteVex.RevitApplication.InsertAhu";
    public const string LoaderClassName = "SolteVex.RevitApplication.LoaderInsertAhu";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      var application = new CustomerAhuPluginApplication();

      try
      {
        using (var transactionGroup = new TransactionGroup(commandData.Application.ActiveUIDocument.Document))
        {
          // The insert command's localized name labels the undo entry.
          transactionGroup.Start(Properties.LocalizedLanguage.strCommandInsertAHUName);

          application.InitCommand(commandData);
          // A rejected view or a cancelled dialog simply returns, and the group is still
          // assimilated with whatever was committed.
          application.CommandInsertAhu();

          transactionGroup.Assimilate();
        }
      }
      catch (Exception ex)
      {
        message = ex.Message;
        application.ShowException(ex);
        return Result.Failed;
      }

      return Result.Succeeded;
    }
  }
}
