/*
 * Ties an air handling unit model and its duct components to Revit family instances. It serializes
 * the model and has CPluginAhuCreator build family symbols from that XML. It then places or swaps
 * instances and writes offsets, parameters, documents, plugs and MEP system links onto them. Model
 * connection positions are in millimetres in the main part's frame, and Revit connectors are
 * converted into instance-local millimetres so GetDuct, GetConnectorData and the system-copying
 * code can pair them by position. UpdateAction picks the placement, replacement or update path,
 * and Instance must still refer to the old unit until SetSystems has moved its systems across.
 * AddRevitCommandData must run before any member that uses UiDoc or RvtApp.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using BelviLix.AHU;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Application.ProgressView;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.TalneFen;
using BelviLix.Plugins.MainPart;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.QPD;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

#endregion

namespace BelviLix.Plugins.Revit.AHU
{
  /// <summary>
  /// Serialized both by data contract, where the KnownType hook names GetKnownTypes, and by
  /// XmlSerializeUtils. The Revit objects and the command context carry XmlIgnore, so only model
  /// data ends up in the XML stored on families.
  /// </summary>
  [DataContract]
  [KnownType("GetKnownTypes")]
  public class BaseBelviLixAhu : PluginAhu
  {
    /// <summary>
    /// Revit's internal length unit is the foot, and one foot is 304.8 mm. A connector at 0.5 ft on
    /// local X is therefore compared as 152.4 mm against the model's millimetre positions.
    /// </summary>
    private const double FeetToMillimeters = 304.8;
    private const double MillimetersToRevitInternalUnit = 0.00328084;
    private const double LiterPerSecondToRevitInternalUnit = 28.316846592000005;
    private const double PaToRevitInternalUnit = 0.3048;

    /// <summary>
    /// Construction and deserialization both go through InitializeProperties, so the string members
    /// start empty rather than null.
    /// </summary>
    public BaseBelviLixAhu()
    {
      InitializeProperties();
    }

    /// <summary>
    /// The placed unit or component instance this model is bound to. Remove, GetDuct, AddPlug and
    /// ReplaceAhu all read it, and InstallToPureRevit switches it to a new instance only after the
    /// old instance's systems have been transferred.
    /// </summary>
    [XmlIgnore]
    public FamilyInstance Instance { get; set; }

    /// <summary>
    /// Set by UpdateComponentSymbol to the unit instance that a rebuilt component belongs to.
    /// </summary>
    [XmlIgnore]
    public FamilyInstance ParentInstance { get; set; }

    public string UserCode { get; set; }

    public string CustomPartGeometry_ACAD_BlockName { get; set; }

    public string MagiPartType { get; set; }

    /// <summary>
    /// Family symbol assigned to a component by UpdateComponentSymbol when its family is rebuilt in
    /// the replace or update path.
    /// </summary>
    [XmlIgnore]
    public FamilySymbol ElementSymbol { get; set; }

    /// <summary>
    /// Set only through AddRevitCommandData; every transaction in this class is opened on its
    /// document.
    /// </summary>
    [XmlIgnore]
    public UIDocument UiDoc { get; private set; }

    [XmlIgnore]
    public Autodesk.Revit.ApplicationServices.Application RvtApp { get; private set; }

    /// <summary>
    /// Extends the base list with this class and the Revit-side connection and component types, so
    /// serializers can resolve those subclasses in the data. The same list is passed to
    /// XmlSerializeUtils when the model is written to or read from family XML.
    /// </summary>
    public static List<Type> GetKnownTypes()
    {
      var knownTypes = PluginAhu.GetKnownTypes();
      knownTypes.Add(typeof(BaseBelviLixAhu));
      knownTypes.Add(typeof(RevitAhuConnection));
      knownTypes.Add(typeof(BelviLixAhuConnection));
      knownTypes.Add(typeof(BelviLixAhuComponent));
      return knownTypes;
    }

    /// <summary>
    /// Data contract deserialization does not run constructors, so the defaults are reapplied here
    /// before the stored member values are read in.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializingMethod(StreamingContext context)
    {
      InitializeProperties();
    }

    /// <summary>
    /// Resets identifiers to empty or invalid and drops all Revit references. Members present in
    /// serialized data overwrite these values afterwards.
    /// </summary>
    private void InitializeProperties()
    {
      SystemID = string.Empty;
      SystemTypeID = EWA_SystemType.Invalid_System_Type;
      UserCode = string.Empty;
      CustomPartGeometry_ACAD_BlockName = string.Empty;
      MagiPartType = string.Empty;
      ElementSymbol = null;
      Instance = null;
      ParentInstance = null;
    }

    /// <summary>
    /// Returns true whenever it completes. The Replace action and the Selected flag on the new unit
    /// steer InstallToPureRevit into ReplaceAhu and steer SetSystems into the system transfer.
    /// </summary>
    public override bool Replace(PluginAhu newAhu)
    {
      var newRevitItem = newAhu as BaseBelviLixAhu;
      // Newly selected unit inherits height and instance from this one; newAhu must be a
      // BaseBelviLixAhu, or the null cast throws.
      newRevitItem.InstallationHeightMm = InstallationHeightMm;
      newRevitItem.Instance = Instance;
      newRevitItem.UpdateAction = UpdateActions.Replace;
      newRevitItem.Selected = true;
      return true;
    }

    /// <summary>
    /// Lighter than Replace: only the action and the instance reference move across, so the new
    /// unit keeps its own height and selection. The action is set through the base type before the
    /// cast.
    /// </summary>
    public override bool PreReplace(PluginAhu newAhu)
    {
      newAhu.UpdateAction = UpdateActions.Replace;
      var newRevitItem = newAhu as BaseBelviLixAhu;
      newRevitItem.Instance = Instance;
      return true;
    }

    /// <summary>
    /// Matches by SystemType across all children. Every pipe connection of every source child
    /// pushes its SystemID onto each own-child connection of the same SystemType, so when several
    /// source connections share a type, the last one visited wins.
    /// </summary>
    public override void CopyPipeConnectionSystemsForComponents(PluginAhu copyFromAhu)
    {
      foreach (var fromChild in copyFromAhu.Childs)
      {
        foreach (var connection in fromChild.Connections.Where(type => type.ConnectionType == "pipe"))
        {
          foreach (var component in Childs)
          {
            var connections = component.Connections.FindAll(conn => conn.SystemType == connection.SystemType);
            if (connections.Count > 0)
            {
              connections.ForEach(conn => conn.SystemID = connection.SystemID);
            }
          }
        }
      }
    }

    /// <summary>
    /// Must be called before any member that opens transactions, reads the document or creates
    /// families, because UiDoc and RvtApp stay null until then.
    /// </summary>
    public void AddRevitCommandData(UIDocument uiDocument, Autodesk.Revit.ApplicationServices.Application application)
    {
      this.UiDoc = uiDocument;
      this.RvtApp = application;
    }

    public override void SaveAhu()
    {

    }

    /// <summary>
    /// Deletes the bound instance in its own transaction when there is one. Instance itself is not
    /// cleared, and the result is true in both cases.
    /// </summary>
    public override bool Remove()
    {
      if (this.Instance != null)
      {
        Transaction transaction = new Transaction(this.UiDoc.Document);
        transaction.Start("Delete family instance");
        this.UiDoc.Document.Delete(this.Instance.Id);
        transaction.Commit();
      }
      return true;
    }

    /// <summary>
    /// Deletes the given instance in its own transaction. SetSystems calls it to drop the old unit
    /// after its connector-to-system pairs have been recorded.
    /// </summary>
    public bool Remove(FamilyInstance instance)
    {
      Transaction transaction = new Transaction(this.UiDoc.Document);
      transaction.Start("Delete air handling unit");
      this.UiDoc.Document.Delete(instance.Id);
      transaction.Commit();
      return true;
    }


    /// <summary>
    /// Carries system assignments over from a previously placed unit so the new one joins the same
    /// duct and pipe systems. Connection data is copied only when the source is a BelviLixAhu with
    /// connections. Offsets and component pipe systems are copied in every case. Returns false when
    /// any own connection has no source connection with the same SystemTypeID.
    /// </summary>
    public override bool CopyConnectionSystems(PluginAhu copyFromAhu)
    {
      var statusOk = true;
      SystemID = copyFromAhu.SystemID;
      if (copyFromAhu.Connections != null && copyFromAhu.Connections.Count > 0)
      {
        var values = copyFromAhu as BelviLixAhu;
        if (values != null)
        {
          // Connector data is read from the source unit's Revit instance and paired with the
          // source's connections by position.
          var connectors = GetConnectors(values.Instance, values);
          foreach (var connection in Connections)
          {
            var connectionFrom = copyFromAhu.Connections.Find(con => con.SystemTypeID == connection.SystemTypeID);
            if (connectionFrom != null)
            {
              // Because && binds tighter than ||, a connector matches on one of two conditions.
              // Pipe connectors match on a defined EWA type together with a defined pipe system
              // type. Duct connectors, whose pipe type stays Undefined_PST, match on SystemTypeID
              // alone.
              var connData = connectors.FirstOrDefault(conn => conn.SystemType == connectionFrom.GetSystemTypeEWA() &&
                                                               conn.PipeSystemType ==
                                                               connectionFrom.GetPipeSystemType() &&
                                                               conn.SystemType != EWA_SystemType.Invalid_System_Type &&
                                                               conn.PipeSystemType !=
                                                               Utils.PipeSystemType.Undefined_PST ||
                                                               conn.SystemTypeID == connectionFrom.SystemTypeID);

              // The "-1" default marks a matched connector that belongs to no MEP system, and
              // SetDuctSystem skips connections carrying it. A matched connector in a system gives
              // that system's UniqueId. When no connector matched at all, the source's stored
              // SystemID is used instead.
              string systemID = Convert.ToString(-1);
              if (connData != null)
              {
                if (connData.Connector.MEPSystem != null)
                {
                  systemID = connData.Connector.MEPSystem.UniqueId;
                }
              }
              else
              {
                systemID = connectionFrom.SystemID;
              }

              // Every own connection sharing this SystemTypeID receives the value, not just the
              // current one.
              Connections.Where(conn => conn.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.SystemID = systemID);
              UpdateConnectionStatus(connData, connection);
            }
            else
            {
              // An own connection with no counterpart is left without a system and makes the
              // overall result false, but the loop goes on.
              connection.SystemID = string.Empty;
              statusOk = false;
            }
          }
        }
      }
      // These three calls also run when no connection data was copied, so component selections,
      // component pipe systems and offsets are always refreshed from the source.
      SetComponentSystemSelections();
      CopyPipeConnectionSystemsForComponents(copyFromAhu);
      CopyOffsetValues(copyFromAhu);
      return statusOk;
    }

    /// <summary>
    /// Stores the related unit's element id on the unit instance through CPluginAhuCreator, inside
    /// a transaction of its own.
    /// </summary>
    public void SetRelatedAhuId(FamilyInstance ahuInstance, FamilyInstance relatedAhuInstance)
    {
      Transaction trans = new Transaction(UiDoc.Document, "Set related ahu id");
      trans.Start();
      CPluginAhuCreator.setRelatedAhuId(ahuInstance, relatedAhuInstance.Id);
      trans.Commit();
    }

    /// <summary>
    /// Returns 0 when no duct is found at the connection's position, otherwise the duct's airflow.
    /// As a side effect it refreshes pressure drop, airflow and system name on every connection
    /// with the same SystemTypeID.
    /// </summary>
    public override double GetAirflowFromDuct(AhuConnection connection)
    {
      var ductElement = GetDuct(connection);
      double airFlow = 0.0;
      if (ductElement != null)
      {
        airFlow = GetAirflowFromDuct(ductElement, connection);
        UpdateDuctConnectionData(ductElement, connection);
      }
      return airFlow;
    }

    /// <summary>
    /// The caller's pressureDrop is both the start value and the floor. It comes back unchanged
    /// when there is no duct, and otherwise is replaced only by a larger absolute duct value.
    /// </summary>
    public override double GetPressureDropFromDuct(AhuConnection connection, double pressureDrop)
    {
      var ductElement = GetDuct(connection);
      if (ductElement != null)
      {
        GetPressureDropFromDuct(ductElement, connection, ref pressureDrop);
      }
      return pressureDrop;
    }

    public override void SetRelatedAhuId(PluginAhu relatedAhu)
    {

    }

    /// <summary>
    /// Reads offsets back from the model. A value within 0.001 of zero counts as unset and leaves
    /// InstallationHeightMm unchanged; any other value is rounded to one decimal, so 1234.56
    /// becomes 1234.6. Children without an instance fall back to 0 and keep their height.
    /// </summary>
    public void GetOffset()
    {
      bool hasValue;
      var offset = this.Instance.GetOffset(out hasValue);
      if (Math.Abs(offset) > 0.001)
      {
        InstallationHeightMm = Math.Round(offset, 1);
      }

      foreach (var ahu in Childs)
      {
        offset = 0.0;
        // Each child is cast to BaseBelviLixAhu to reach its Instance, so every child must be of
        // that type.
        var instance = ((BaseBelviLixAhu)ahu).Instance;
        if (instance != null)
        {
          offset = instance.GetOffset(out hasValue);
        }

        if (Math.Abs(offset) > 0.001)
        {
          // The offset is applied to every child with the same ID, so duplicate IDs all receive
          // this child's offset.
          Childs.Where(c => c.ID == ahu.ID).ToList().ForEach(t => t.InstallationHeightMm = Math.Round(offset, 1));
        }
      }
    }

    /// <summary>
    /// Writes a component's offset, visible properties and connection values in one transaction.
    /// When a pressure drop was written, it then marks the family itself with a text note about the
    /// value's source. Documents are attached last, in a separate transaction.
    /// </summary>
    public void SetDuctComponentParameters(Element element, PluginAhu component)
    {
      Transaction trans = new Transaction(UiDoc.Document, "Set duct component parameters");
      trans.Start();
      FamilyInstance instance = element as FamilyInstance;
      var setPressureDrop = false;
      //Height offset
      element.SetOffset(component.InstallationHeightMm);
      foreach (var property in component.Properties)
      {
        if (component.Properties.GetVisibility(property.ID))
        {
          // Visible properties are written as text in the form "value unit", for example "500 mm",
          // so the parameter keeps the unit as displayed instead of a converted number.
          element.SetNamedParameter(property.Description, property.GetValue<string>() + " " + property.Unit);
        }
      }

      foreach (var connection in component.Connections)
      {
        //Related AHU is set in own method
        if (connection.GetSystemTypeEWA() == EWA_SystemType.Related_AHU)
        {
          continue;
        }

        // Only these three connection values reach a component. Flow and pressure go through the
        // typed SetNamedParameter path in Revit units, while sound is written as text with a "dB"
        // suffix.
        if (connection.Properties.Exists(p => p.ID == "Qv_ls"))
        {
          SetNamedParameter(element, connection.Properties.GetProperty("Qv_ls"), connection,
            UnitTypeId.LitersPerSecond, string.Empty);
        }

        if (connection.Properties.Exists(p => p.ID == "Dp_Pa"))
        {
          SetNamedParameter(element, connection.Properties.GetProperty("Dp_Pa"), connection,
            UnitTypeId.Pascals, string.Empty);
          setPressureDrop = true;
        }

        if (connection.Properties.Exists(p => p.ID == "SoundGeneration_dB"))
        {
          SetNamedParameter(element, connection.Properties.GetProperty("SoundGeneration_dB"), connection,
            null, "dB");
        }
      }

      // The project transaction is committed before EditFamily, because Revit does not allow
      // EditFamily while a transaction is open on the project document.
      trans.Commit();
      if (setPressureDrop && instance != null)
      {
        // Any failure while editing the family is swallowed. The component keeps the parameters
        // already committed to the project even when the note cannot be added.
        try
        {
          var doc = UiDoc.Document.EditFamily(instance.Symbol.Family);
          using (var trans2 = new Transaction(doc, "Set duct component parameters in family"))
          {
            trans2.Start();
            var paramName = "Pressure drop info";
            var famManager = doc.FamilyManager;
            // An existing text parameter with this name is reused, so repeated runs do not add a
            // second one.
            var pressureDropParam = famManager.get_Parameter(paramName) ??
              famManager.AddPluginParameter(paramName, "PG_MECHANICAL_AIRFLOW",
                "Text", true);
            famManager.Set(pressureDropParam, "Pressure drop value is calculated by AHU dimensioning software.");
            trans2.Commit();
          }

          // Loading the edited family back replaces the project's copy through FamilyLoadOptions.
          // The family document is then closed without saving it to a file.
          doc.LoadFamily(UiDoc.Document, new FamilyLoadOptions());
          doc.Close(false);
        }
        catch
        {
        }
      }

      SetDuctComponentDocuments(element, component);
    }

    /// <summary>
    /// Records component element ids on the unit instance. Nothing is written when there is no unit
    /// instance or the id list is empty.
    /// </summary>
    protected void SetComponentIdsToAhuInstance(FamilyInstance ahuInstance, List<ElementId> componentIds)
    {
      if (ahuInstance != null && componentIds.Count > 0)
      {
        Transaction trans = new Transaction(UiDoc.Document, " Set component ids to ahu instance");
        trans.Start();
        FamilyInstance familyInstance = ahuInstance;
        CPluginAhuCreator.setComponentIds(familyInstance, componentIds);
        trans.Commit();
      }
    }

    /// <summary>
    /// Returns false here; an override supplies the actual behaviour.
    /// </summary>
    protected virtual bool InstallToDrw(bool move)
    {
      return false;
    }

    /// <summary>
    /// Main install path. It serializes ahuObject, rewrites the XML through ValidateXmlData, has
    /// CPluginAhuCreator build family symbols from it, then places or swaps an instance for each
    /// symbol. Any exception stops the progress view, shows "Family creation failed." and returns
    /// false. An empty symbol list and a placement that yields no element also return false.
    /// </summary>
    protected bool InstallToPureRevit(BelviLixAhu ahuObject)
    {
      ProgressViewRunner viewRunner = new ProgressViewRunner(() => new ProgressbarView("Creating the families...", null, ""));
      try
      {
        var ahuData = XmlSerializeUtils.SerializeObject(ahuObject, GetKnownTypes().ToArray());
        ahuData = ValidateXmlData(ahuData);
        // Family templates are taken from the FamilyTemplates folder under the installation
        // directory.
        String root = InstallationInfo.GetInstance().GetInstallationDirectory();

        viewRunner.Start(1000);


        var hsmFamilyCreator = new CPluginAhuCreator(RvtApp, UiDoc.Document, root + "\\FamilyTemplates", ahuData);
        List<FamilySymbol> symbols = hsmFamilyCreator.CreateFamilies();
        viewRunner.Stop(2000);

        if (symbols == null || symbols.Count == 0)
        {
          MessageBox.Show("Family creation failed.", CustomerData.ApplicationName, MessageBoxButton.OK);
          return false;
        }
        FamilyInstance ahuInstance = null;
        var children = new List<BelviLixAhuComponent>();
        foreach (FamilySymbol symbol in symbols)
        {
          var elements = new List<Element>();
          // New units and added components are placed by CInstanceCreator. A symbol that yields no
          // placed element ends the whole install with false, and symbols placed before it stay in
          // the model.
          if (UpdateAction == UpdateActions.NewAHU || UpdateAction == UpdateActions.AddAhuComponent)
          {
            CInstanceCreator instanceCreator = new CInstanceCreator(RvtApp, UiDoc, symbol);
            var instances = instanceCreator.placeInstances(true);
            if (instances != null)
            {
              elements.AddRange(instances);
            }

            if (elements.Count <= 0)
            {
              return false;
            }
          }
          else // Replace or update family
          {
            // On the replace and update path, the unit symbol either gets a new instance from
            // ReplaceAhu or keeps the bound Instance. Component symbols are only rebound to their
            // child models and collected; they are not added to elements, so they skip the
            // parameter writes below.
            if (symbol.CategoryIdValue() == (int)BuiltInCategory.OST_MechanicalEquipment)
            {
              ahuInstance = UpdateAction == UpdateActions.Replace ? ReplaceAhu(symbol) : Instance;
              elements.Add(ahuInstance);
            }
            else
            {
              // Set a new symbol to the current component symbol
              // Set a subcomponents to the new Ahu parent object
              BelviLixAhuComponent component = UpdateComponentSymbol(symbol);
              SetFamilySymbolParams(symbol, component.Url, component.Name, component.Description, component.Manufacturer);
              if (component == null)
              {
                throw new Exception("Cannot find ahu instance when family symbol is updated to the duct component data.");
              }

              children.Add(component);
            }
          }

          if (elements.Count > 0)
          {
            // Order matters here. SetAhuSystems runs while Instance still refers to the old unit,
            // which SetSystems needs during a replace. Instance is switched to newAhu before
            // AddPlug, which reads it.
            if (symbol.CategoryIdValue() == (int)BuiltInCategory.OST_MechanicalEquipment) // Ahu
            {
              FamilyInstance newAhu = (FamilyInstance)elements.First();
              SetAhuSystems(newAhu);
              SetFamilySymbolParams(newAhu.Symbol, ahuObject.Url, ahuObject.Name, ahuObject.Description, ahuObject.Manufacturer);
              SetAhuParametersAndDocuments(newAhu, this);
              SetAdditionalParams(symbol);
              Instance = newAhu;
              AddPlug();
            }
            else // Duct component
            {
              // A placed component instance carries its own XML, which SetDuctComponentSystems and
              // SetDuctComponentParameters use to find the matching child by ID.
              FamilyInstance newDuctComponent = (FamilyInstance)elements.First();
              SetDuctComponentSystems(newDuctComponent);
              SetDuctComponentParameters(newDuctComponent);
            }
          }
        }
        // Childs is replaced only when components were rebound, so the new-unit and add-component
        // paths keep their existing child list.
        if (children.Count > 0)
        {
          Childs.Clear();
          Childs.AddRange(children);
        }
      }
      catch
      {
        // Stopping the progress view may itself throw here. That error is dropped so the user
        // still sees the failure message.
        try
        {
          viewRunner.Stop(2000);
        }
        catch
        {
          // ignored
        }
        MessageBox.Show("Family creation failed.", CustomerData.ApplicationName, MessageBoxButton.OK);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Checks only connections whose type contains "duct" and whose ConnectionStatus is true.
    /// Returns false as soon as one of them reaches a duct reporting a pressure drop below 0.0001
    /// in absolute value. Connections without a duct, or whose duct reports no value, pass.
    /// </summary>
    protected bool ValidatePressureDropValues()
    {
      List<AhuConnection> connections = Connections.FindAll(conn => conn.ConnectionType.Contains("duct") && conn.ConnectionStatus);
      double pressureDropValidationLimit = 0.0001;
      foreach (AhuConnection connection in connections)
      {
        Element ductElement = GetDuct(connection);
        // Starting from 0 makes the result simply the absolute duct value, since
        // GetPressureDropFromDuct keeps the larger of the two.
        double pressureDrop = 0.0;
        var getPropertyValueStatus = GetPressureDropFromDuct(ductElement, connection, ref pressureDrop);
        if (getPropertyValueStatus)
        {
          if (Math.Abs(pressureDrop) < pressureDropValidationLimit)
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Finds the HVAC connector of Instance at the connection's position and follows it to the
    /// nearest duct. The connector origin is moved into its owner's local frame and scaled from
    /// feet to millimetres, and it must lie within 0.0001 mm of the model position. Returns null
    /// when no connector matches or no duct is reached.
    /// </summary>
    protected Element GetDuct(AhuConnection connection)
    {
      Element ductElement = null;
      double discrepancy = 0.0001;
      XYZ firstLocation = new XYZ(Convert.ToDouble(connection.PositionInMainPartCS.X), Convert.ToDouble(connection.PositionInMainPartCS.Y), Convert.ToDouble(connection.PositionInMainPartCS.Z));
      foreach (Connector conn in Instance.MEPModel.ConnectorManager.Connectors)
      {
        if (conn.Domain != Domain.DomainHvac)
        {
          continue;
        }

        // The connector's owner supplies the transform, so the position is taken in the frame of
        // the element that actually carries the connector.
        FamilyInstance fi = (FamilyInstance)conn.Owner;
        Transform transform = fi.GetTransform().Inverse;
        XYZ connectorLocation = transform.OfPoint(conn.Origin);
        XYZ secondLocation = new XYZ(connectorLocation.X * FeetToMillimeters, connectorLocation.Y * FeetToMillimeters, connectorLocation.Z * FeetToMillimeters);

        if (firstLocation.DistanceTo(secondLocation) < discrepancy)
        {
          ductElement = this.GetDuctNearConnector(conn, string.Empty);
          break;
        }
      }
      return ductElement;
    }

    /// <summary>
    /// Only HVAC connectors update the status. ConnectionStatus becomes true when no plug sits on
    /// the connector, for every connection with the same SystemTypeID. AddPlug later plugs the
    /// connections whose status is false.
    /// </summary>
    protected void UpdateConnectionStatus(ConnectorData connData, AhuConnection connection)
    {
      if (connData != null && connData.Connector.Domain == Domain.DomainHvac)
      {
        Plug plug = new Plug();
        var isPlugged = plug.IsPlugged(connData.Connector);
        Connections.Where(conn => conn.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.ConnectionStatus = !isPlugged);
      }
    }

    /// <summary>
    /// Collects ConnectorData for each connector of element that GetConnectorData can pair with a
    /// connection of ahuOrComponent; unpaired connectors are left out. element must be a
    /// FamilyInstance with an MEP model.
    /// </summary>
    protected List<ConnectorData> GetConnectors(Element element, BaseBelviLixAhu ahuOrComponent)
    {
      List<ConnectorData> connectors = new List<ConnectorData>();
      FamilyInstance ahu = (FamilyInstance)element;
      foreach (Connector conn in ahu.MEPModel.ConnectorManager.Connectors)
      {
        ConnectorData connData = GetConnectorData(conn, ahuOrComponent);
        if (connData != null)
        {
          connectors.Add(connData);
        }
      }
      return connectors;
    }

    /// <summary>
    /// Writes url, model, description and manufacturer onto the family symbol, skipping empty
    /// values. The description is cut to its first 250 characters, so a 300-character text keeps
    /// characters 0 to 249. Failures roll back the transaction and are otherwise dropped.
    /// </summary>
    private void SetFamilySymbolParams(FamilySymbol familySymbol, string url, string model, string description,
      string manufacturer)
    {
      Transaction transaction = null;
      try
      {
        using (transaction = new Transaction(this.UiDoc.Document, "Set family symbol parameters"))
        {
          transaction.Start();
          if (!string.IsNullOrEmpty(url))
          {
            familySymbol.SetModelUrl(url);
          }
          if (!string.IsNullOrEmpty(model))
          {
            familySymbol.SetModelModel(model);
          }
          if (!string.IsNullOrEmpty(description))
          {
            familySymbol.SetModelDescription(description.Substring(0, Math.Min(description.Length, 250)));
          }
          if (!string.IsNullOrEmpty(manufacturer))
          {
            familySymbol.SetModelManufacturer(manufacturer);
          }
          transaction.Commit();
        }
      }
      catch
      {
        // Rollback is attempted only while the transaction object is still valid and reports
        // Started.
        if (transaction != null && transaction.IsValidObject && transaction.GetStatus() == TransactionStatus.Started)
        {
          transaction.RollBack();
        }
      }
    }

    /// <summary>
    /// Copies the unit height. Then, for each source child, it copies the height onto every own
    /// child that Compare reports equal to it.
    /// </summary>
    private void CopyOffsetValues(PluginAhu copyFromAhu)
    {
      InstallationHeightMm = copyFromAhu.InstallationHeightMm;
      foreach (var component in copyFromAhu.Childs)
      {
        Childs.Where(c => c.Compare(component)).ToList()
          .ForEach(t => t.InstallationHeightMm = component.InstallationHeightMm);
      }
    }
    /// <summary>
    /// Pushes AdditionalParams into the unit family. It edits the family document, writes the
    /// parameters for all family types in one family transaction, reloads the family into the
    /// project, closes the family copy and then copies the values onto existing instances. Does
    /// nothing when there are no additional parameters; any error is shown in a message box and the
    /// remaining steps are skipped.
    /// </summary>
    private void SetAdditionalParams(FamilySymbol familySymbol)
    {
      if (AdditionalParams.Count == 0) return;
      try
      {
        var familyDoc = UiDoc.Document.EditFamily(familySymbol.Family);
        List<FamilyType> allFamilyTypes = familyDoc.GetFamilyTypes();
        using (var trans = new Transaction(familyDoc, "Set params for family " + familySymbol.Family.Name))
        {
          trans.Start();
          RevitAdditionalParameters.SetAdditionalParameters(familyDoc,
            RvtApp,
            allFamilyTypes,
            familySymbol.FamilyName,
            AdditionalParams);
          trans.Commit();
        }

        familyDoc.LoadFamily(UiDoc.Document, new FamilyLoadOptions());
        familyDoc.Close(false);

        // Update shared parameters to instances after the parameters are loaded to family
        UpdateSharedParametersToInstances(familySymbol);
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message);
      }
    }
    /// <summary>
    /// Fixes the maximum width, height and length on the unit family as formulas taken from the
    /// instance type's values. Runs only when RvtApp reports a version number above 2015 and an
    /// instance is bound.
    /// </summary>
    private void SetAhuFamilyParametersToReadonly()
    {
      if (RvtApp != null && Convert.ToUInt32(RvtApp.VersionNumber) > 2015)
      {
        if (this.Instance != null)
        {
          var doc = this.UiDoc.Document.EditFamily(this.Instance.Symbol.Family);
          Transaction trans = new Transaction(doc);
          trans.Start("Set params to read-only");
          var hasValue = false;
          Element element = UiDoc.Document.GetElement(Instance.GetTypeId());
          SetFamilyParameterToReadOnly(doc, CSharedParamId.maxflow_width, element.GetMcWidth(out hasValue));
          SetFamilyParameterToReadOnly(doc, CSharedParamId.maxflow_height, element.GetMcHeight(out hasValue));
          SetFamilyParameterToReadOnly(doc, CSharedParamId.maxflow_length, element.GetMcLength(out hasValue));
          doc.LoadFamily(UiDoc.Document, new FamilyLoadOptions());
          trans.Commit();
        }
      }
    }
    /// <summary>
    /// Copies AdditionalParams onto every instance of the symbol, after SetAdditionalParams has
    /// loaded the parameters into the family. The parameter type comes from the shared parameter
    /// file named in CustomerData and defaults to "Text" when no definition is found. Parameters
    /// that are missing or read-only on an instance are skipped.
    /// </summary>
    private void UpdateSharedParametersToInstances(FamilySymbol familySymbol)
    {
      // The shared parameter file is set on the application before it is opened, so it stays the
      // active file after this method returns.
      RvtApp.SharedParametersFilename = CustomerData.SharedParamFilename;
      var def = RvtApp.OpenSharedParameterFile();

      using (var trans = new Transaction(UiDoc.Document, "Update shared parameters to existing instance."))
      {
        trans.Start();
        foreach (FamilyInstance instance in Welvidor.RevitAPI.Element.FamilySymbolExtension.Instances(familySymbol))
        {
          foreach (var param in AdditionalParams)
          {
            var revitUnit = "Text";
            var definition = def.GetParameterDefinition(param.Guid, CustomerData.SharedParamGroupName);
            if (definition != null)
              revitUnit = RevitUtils.GetParameterType(definition);

            if (string.IsNullOrEmpty(revitUnit))
              continue;

            var parameter = instance.LookupParameter(param.Item);
            if (parameter == null || parameter.IsReadOnly)
              continue;

            switch (parameter.StorageType)
            {
              case StorageType.Double:
                {
                  double value;
                  // Only a decimal point is allowed, so "12.5" parses to 12.5, while "-1.5" or
                  // "1,000" fail and leave 0. When a unit type is found, the value is converted
                  // from that unit into Revit internal units.
                  double.TryParse(param.Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
                  ForgeTypeId unit = param.Unit.GetParameterUnitType(definition?.GetDataType());

                  if (unit != null)
                    value = value.ToRevitUnits(unit);
                  parameter.Set(value);
                  break;
                }
              case StorageType.Integer:
                {
                  int id;
                  // An integer that fails to parse leaves the parameter untouched, whereas a
                  // double that fails to parse is written as 0.
                  if (int.TryParse(param.Value, out id))
                    parameter.Set(id);

                  break;
                }
              case StorageType.String:
                {
                  // A literal backslash-n sequence in the stored value becomes a real line break.
                  var value = param.Value.Replace(@"\n", Environment.NewLine);
                  parameter.Set(value);
                  break;
                }
            }
          }
        }

        trans.Commit();
      }
    }

    /// <summary>
    /// Adds the shared parameter to the family as a type parameter when it is absent, then sets its
    /// formula to the invariant-culture number, so 1.25 becomes the formula "1.25". A family
    /// parameter driven by a formula cannot be edited from the project.
    /// </summary>
    private void SetFamilyParameterToReadOnly(Document familyDoc, CSharedParamId sharedParamId, double paramValue)
    {
      var paramDefs = CParamDefs.instance(RvtApp);
      CSharedParamDef paramRemainingPressure = paramDefs.definition(sharedParamId);

      var paramFamily = familyDoc.FamilyManager.get_Parameter(paramRemainingPressure.guid);
      if (paramFamily == null)
      {
        paramFamily = familyDoc.FamilyManager.AddParameter(paramRemainingPressure.externalDefinition,
          paramRemainingPressure.externalDefinition.GroupTypeId(), false);
      }
      familyDoc.FamilyManager.SetFormula(paramFamily, paramValue.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Writes the unit's offset, pressure rises, visible properties and connection values in one
    /// project transaction, then attaches documents in another. The offset is written only for a
    /// new unit, because ReplaceAhu copies the old unit's offset and an update keeps the current
    /// one.
    /// </summary>
    private void SetAhuParametersAndDocuments(Element element, PluginAhu ahu)
    {
      Transaction trans = new Transaction(UiDoc.Document, "Set AHU parameters");
      trans.Start();
      if (this.UpdateAction == UpdateActions.NewAHU)
      {
        //Height offset
        element.SetOffset(ahu.InstallationHeightMm);
      }

      // Pressure rises of zero or below are written as 0 Pa.
      double supplyPressure = 0.0;
      if (ahu.PressureRiseSupply > 0)
      {
        supplyPressure = ahu.PressureRiseSupply;
      }
      double extractPressure = 0.0;
      if (ahu.PressureRiseExtract > 0)
      {
        extractPressure = ahu.PressureRiseExtract;
      }
      element.SetNamedParameter("Pressure rise, supply", supplyPressure, UnitTypeId.Pascals);
      element.SetNamedParameter("Pressure rise, extract", extractPressure, UnitTypeId.Pascals);

      string propertyDescription = string.Empty;
      foreach (var property in ahu.Properties)
      {
        if (ahu.Properties.GetVisibility(property.ID))
        {
          propertyDescription = property.Description;
          StaticUtils.RemoveIllegalRevitCharacters(ref propertyDescription);
          // The unit text, compared in lower case, picks a typed Revit value for pa, l/s, m3/h and
          // m3/s. Any other unit is written as text, so a property of 3 with unit "kW" becomes "3
          // kW".
          switch (property.Unit.ToLower())
          {
            case "pa":
              element.SetNamedParameter(propertyDescription, property.GetValue<double>(), UnitTypeId.Pascals);
              break;
            case "l/s":
              element.SetNamedParameter(propertyDescription, property.GetValue<double>(), UnitTypeId.LitersPerSecond);
              break;
            case "m3/h":
              element.SetNamedParameter(propertyDescription, property.GetValue<double>(), UnitTypeId.CubicMetersPerHour);
              break;
            case "m3/s":
              element.SetNamedParameter(propertyDescription, property.GetValue<double>(), UnitTypeId.CubicMetersPerSecond);
              break;
            default:
              element.SetNamedParameter(propertyDescription, $"{property.GetValue<string>()} {property.Unit}");
              break;
          }
        }
      }
      foreach (var connection in ahu.Connections)
      {
        //Related AHU is set in own method
        if (connection.GetSystemTypeEWA() == EWA_SystemType.Related_AHU)
        {
          continue;
        }

        foreach (var property in connection.Properties)
        {
          var value = 0.0;
          // Values that parse as numbers take their unit type from the switch. Only the listed
          // property IDs are written; every other connection property is skipped.
          var isDouble = Double.TryParse(property.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
          ForgeTypeId unitType = UnitTypeId.Acres;
          var propertyPreDescription = string.Empty;
          var isToBeSet = true;
          switch (property.ID)
          {
            case "Qv_ls":
              if (isDouble)
                unitType = UnitTypeId.LitersPerSecond;
              break;
            case "Dp_Pa":
              if (isDouble)
                unitType = UnitTypeId.Pascals;
              break;
            case "AirFlowMin_ls":
              if (isDouble)
                unitType = UnitTypeId.LitersPerSecond;
              break;
            case "AirFlowMax_ls":
              if (isDouble)
                unitType = UnitTypeId.LitersPerSecond;
              break;
            case "AirFlowOperationPointMin_ls":
              if (isDouble)
                unitType = UnitTypeId.LitersPerSecond;
              break;
            case "AirFlowOperationPointMax_ls":
              if (isDouble)
                unitType = UnitTypeId.LitersPerSecond;
              break;
            // Sound generation is written as text with a "dB" suffix, whether or not the value
            // parsed as a number.
            case "SoundGeneration_dB":
              propertyPreDescription = "dB";
              break;
            case "DpMin_pa":
              if (isDouble)
                unitType = UnitTypeId.Pascals;
              break;
            case "DpMax_pa":
              if (isDouble)
                unitType = UnitTypeId.Pascals;
              break;
            default:
              isToBeSet = false;  
              break;
          }
          
          if (isToBeSet)
          {
            SetNamedParameter(element, property, connection, unitType, propertyPreDescription);
          }
        }
      }

      trans.Commit();

      // Documents are set after the parameter transaction has been committed, in their own
      // transaction.
      SetAhuDocuments(element, this);
    }

    /// <summary>
    /// Update-only counterpart that writes into the family definition instead of the instance. Each
    /// value is set by parameter name in the edited family, with connection values named
    /// "&lt;connection description&gt; &lt;property description&gt;", and the family is then
    /// reloaded into the project.
    /// </summary>
    private void UpdateAhuFamilyParameters(PluginAhu ahu)
    {
      if (this.Instance != null && this.UpdateAction == UpdateActions.UpdateAHU)
      {
        var doc = this.UiDoc.Document.EditFamily(this.Instance.Symbol.Family);
        Transaction trans = new Transaction(doc);
        trans.Start("Set family parameters");
        Element element = UiDoc.Document.GetElement(Instance.GetTypeId());

        double supplyPressure = 0.0;
        if (ahu.PressureRiseSupply > 0)
        {
          supplyPressure = ahu.PressureRiseSupply;
        }
        double extractPressure = 0.0;
        if (ahu.PressureRiseExtract > 0)
        {
          extractPressure = ahu.PressureRiseExtract;
        }
        SetFamilyParameter(doc, "Pressure rise, supply", supplyPressure.ToString(CultureInfo.InvariantCulture));
        SetFamilyParameter(doc, "Pressure rise, extract", extractPressure.ToString(CultureInfo.InvariantCulture));

        foreach (var property in ahu.Properties)
        {
          if (ahu.Properties.GetVisibility(property.ID))
          {
            var propertyDescription = property.Description;
            StaticUtils.RemoveIllegalRevitCharacters(ref propertyDescription);
            SetFamilyParameter(doc, propertyDescription, property.GetValue<string>());
          }
        }

        foreach (var connection in ahu.Connections)
        {
          //Related AHU is set in own method
          if (connection.GetSystemTypeEWA() == EWA_SystemType.Related_AHU)
          {
            continue;
          }

          var description = GetConnectionDescription(connection);

          foreach (var property in connection.Properties)
          {
            SetFamilyParameter(doc, $"{description} {property.Description}", property.GetValue<string>());
          }
        }

        doc.LoadFamily(UiDoc.Document, new FamilyLoadOptions());
        trans.Commit();
      }
    }
    /// <summary>
    /// Names the family does not have are ignored. String parameters take the raw text; all others
    /// go through SetValueString, which reads the text as a display value in the family's units.
    /// </summary>
    private void SetFamilyParameter(Document familyDoc, string description, string value)
    {
      var param = familyDoc.FamilyManager.get_Parameter(description);
      if (param != null)
      {
        switch (param.StorageType)
        {
          case StorageType.String:
            familyDoc.FamilyManager.Set(param, value);
            break;
          default:
            {
              familyDoc.FamilyManager.SetValueString(param, value);
              break;
            }
        }
      }
    }
    /// <summary>
    /// Writes documents only when the unit has any; element must be a FamilyInstance.
    /// </summary>
    private void SetAhuDocuments(Element element, PluginAhu ahu)
    {
      if (ahu.Documents != null && ahu.Documents.Count > 0)
      {
        FamilyInstance instance = (FamilyInstance)element;
        if (instance == null)
        {
          throw new Exception("Cannot find air handling unit instance when trying to set documents.");
        }
        Transaction trans = new Transaction(UiDoc.Document, "Set ahu documents");
        trans.Start();
        SetDocuments(instance, ahu.Documents);
        trans.Commit();
      }
    }
    private void SetDuctComponentDocuments(Element element, PluginAhu component)
    {
      if (component.Documents != null && component.Documents.Count > 0)
      {
        FamilyInstance instance = (FamilyInstance)element;
        if (instance == null)
        {
          throw new Exception("Cannot find duct component instance when trying to set documents.");
        }
        Transaction trans = new Transaction(UiDoc.Document, "Set duct component documents");
        trans.Start();
        SetDocuments(instance, component.Documents);
        trans.Commit();
      }
    }
    /// <summary>
    /// Existing documents on the instance are cleared first, so the list replaces them rather than
    /// adding to them. Entries of type "url" are not added.
    /// </summary>
    private void SetDocuments(FamilyInstance instance, DocumentProperties documentProperties)
    {
      if (documentProperties != null && documentProperties.Count > 0)
      {
        CPluginAhuCreator.clearDocuments(instance);

        foreach (var document in documentProperties.Where(doc => doc.Type != "url"))
        {
          CPluginAhuCreator.addDocument(instance, document.Description, document.Type, document.Content);
        }
      }
    }

    /// <summary>
    /// Returns true whenever the duct reports a pressure drop, even when that value did not exceed
    /// the incoming one. With an incoming 120 and a duct value of -150 the result is 150; a duct
    /// value of 80 leaves 120.
    /// </summary>
    private bool GetPressureDropFromDuct(Element ductElement, AhuConnection connection, ref double pressureDrop)
    {
      if (ductElement != null)
      {
        bool hasPressureDropPropertyValue;
        var ductPressureDrop = ductElement.GetMcDuctingTotalPressureDrop(out hasPressureDropPropertyValue);
        if (hasPressureDropPropertyValue)
        {
          ductPressureDrop = Math.Abs(ductPressureDrop);
          if (ductPressureDrop > pressureDrop)
          {
            pressureDrop = ductPressureDrop;
          }
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Overwrites Dp_Pa and Qv_ls on every connection with the same SystemTypeID. It also
    /// overwrites Name when the duct's first connector yields a system name. The pressure drop
    /// starts from 0, so it ends as the absolute duct value or 0. ductElement must be an MEPCurve.
    /// </summary>
    private void UpdateDuctConnectionData(Element ductElement, AhuConnection connection)
    {
      double pressureDrop = 0;
      GetPressureDropFromDuct(ductElement, connection, ref pressureDrop);
      var airflow = GetAirflowFromDuct(ductElement, connection);
      Connections.Where(c => c.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.Dp_Pa = pressureDrop);
      Connections.Where(c => c.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.Qv_ls = airflow);
      MEPCurve duct = (MEPCurve)ductElement;
      string systemName = string.Empty;
      foreach (Connector connector in duct.ConnectorManager.Connectors)
      {
        systemName = connector.MEPSystem.Name;
        break;
      }
      if (!string.IsNullOrEmpty(systemName))
      {
        Connections.Where(c => c.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.Name = systemName);
      }
    }

    /// <summary>
    /// Routes the unit instance through SetSystems, using this model's own connections for the
    /// position matching.
    /// </summary>
    private void SetAhuSystems(Element element)
    {
      BaseBelviLixAhu ahu = this;
      if (ahu == null)
      {
        throw new Exception("Cannot get the air handling unit when trying to set systems.");
      }
      SetSystems(element, ahu);
    }

    /// <summary>
    /// The component model is rebuilt from the XML stored on the placed instance, and that
    /// deserialized copy supplies the connection positions used to pair connectors.
    /// </summary>
    private void SetDuctComponentSystems(FamilyInstance instance)
    {
      var xmlData = CPluginAhuCreator.getXmlData(instance);
      var component = XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
      PluginAhu ahuComponent = Childs.First(c => c.ID == component.ID);
      if (ahuComponent == null)
      {
        throw new Exception("Cannot find the duct component ID when trying to set systems.");
      }

      BaseBelviLixAhu componentAhu = component;
      if (componentAhu == null)
      {
        throw new Exception("Cannot get the duct component when trying to set systems.");
      }

      this.SetSystems(instance, componentAhu);
    }

    /// <summary>
    /// Pairs a Revit connector with a model connection by position. Only End, Curve and Physical
    /// connectors qualify, positions must agree within 0.0001 mm, and the first match ends the
    /// search. HVAC connectors pair with "duct" connections and yield data only for supply, return
    /// or exhaust air. Piping connectors pair with "pipe" connections and yield data only for the
    /// four heating and cooling inlet and outlet types; anything else returns null.
    /// </summary>
    private ConnectorData GetConnectorData(Connector conn, BaseBelviLixAhu ahuOrComponent)
    {
      double discrepancy = 0.0001;
      ConnectorData connData = null;

      if (conn.ConnectorType == ConnectorType.End || conn.ConnectorType == ConnectorType.Curve ||
           conn.ConnectorType == ConnectorType.Physical)
      {
        if (conn.Domain == Domain.DomainHvac)
        {
          foreach (AhuConnection ahuConnection in ahuOrComponent.Connections.Where(type => type.ConnectionType == "duct"))
          {
            XYZ firstLocation = new XYZ(Convert.ToDouble(ahuConnection.PositionInMainPartCS.X), Convert.ToDouble(ahuConnection.PositionInMainPartCS.Y), Convert.ToDouble(ahuConnection.PositionInMainPartCS.Z));
            XYZ secondLocation = this.GetConnectorLocation(conn);
            if (firstLocation.DistanceTo(secondLocation) < discrepancy)
            {
              if (conn.DuctSystemType == DuctSystemType.SupplyAir)
              {
                if (conn.AssignedFlowDirection == FlowDirectionType.Out)
                {
                  connData = new ConnectorData(ahuConnection.SystemTypeID, conn);
                }
                else
                {
                  connData = new ConnectorData(ahuConnection.SystemTypeID, conn);
                }
              }
              else if (conn.DuctSystemType == DuctSystemType.ReturnAir ||
                        conn.DuctSystemType == DuctSystemType.ExhaustAir)
              {
                connData = new ConnectorData(ahuConnection.SystemTypeID, conn);
              }
              break;
            }
          }
        }
        if (conn.Domain == Domain.DomainPiping)
        {
          foreach (AhuConnection ahuConnection in ahuOrComponent.Connections.Where(type => type.ConnectionType == "pipe"))
          {
            XYZ firstLocation = new XYZ(Convert.ToDouble(ahuConnection.PositionInMainPartCS.X), Convert.ToDouble(ahuConnection.PositionInMainPartCS.Y), Convert.ToDouble(ahuConnection.PositionInMainPartCS.Z));
            XYZ secondLocation = this.GetConnectorLocation(conn);
            if (firstLocation.DistanceTo(secondLocation) < discrepancy)
            {
              // The connection's SystemType text sets both the EWA inlet or outlet type and the
              // Revit pipe system type; "cooling_outlet", for example, gives Water_Outlet with
              // ChilledWater.
              if (ahuConnection.SystemType == "heating_inlet")
              {
                connData = new ConnectorData(ahuConnection.SystemTypeID, EWA_SystemType.Water_Inlet, Utils.PipeSystemType.HeatingHydronic, conn);
              }
              else if (ahuConnection.SystemType == "heating_outlet")
              {
                connData = new ConnectorData(ahuConnection.SystemTypeID, EWA_SystemType.Water_Outlet, Utils.PipeSystemType.HeatingHydronic, conn);
              }
              else if (ahuConnection.SystemType == "cooling_inlet")
              {
                connData = new ConnectorData(ahuConnection.SystemTypeID, EWA_SystemType.Water_Inlet, Utils.PipeSystemType.ChilledWater, conn);
              }
              else if (ahuConnection.SystemType == "cooling_outlet")
              {
                connData = new ConnectorData(ahuConnection.SystemTypeID, EWA_SystemType.Water_Outlet, Utils.PipeSystemType.ChilledWater, conn);
              }
              break;
            }
          }
        }
      }
      return connData;
    }

    /// <summary>
    /// Moves the connector origin into its owner's local frame and scales it from feet to
    /// millimetres, so local (1, 0, 0.5) ft becomes (304.8, 0, 152.4) mm. That matches the frame of
    /// PositionInMainPartCS. The owner must be a FamilyInstance.
    /// </summary>
    private XYZ GetConnectorLocation(Connector conn)
    {
      FamilyInstance owner = (FamilyInstance)conn.Owner;
      Transform transform = owner.GetTransform().Inverse;
      XYZ connectorLocation = transform.OfPoint(conn.Origin);
      XYZ connLocationInMm = new XYZ(connectorLocation.X * FeetToMillimeters, connectorLocation.Y * FeetToMillimeters, connectorLocation.Z * FeetToMillimeters);
      return connLocationInMm;
    }

    /// <summary>
    /// Connects element's connectors to existing mechanical and piping systems and does nothing for
    /// UpdateAHU. All systems in the document are gathered first. Outside a replace, each paired
    /// connector gets the system named by its model connection's SystemID.
    /// </summary>
    private void SetSystems(Element element, BaseBelviLixAhu ahuOrComponent)
    {
      if (UpdateAction == UpdateActions.UpdateAHU)
      {
        return;
      }

      List<ConnectorData> connectorDatas = this.GetConnectors(element, ahuOrComponent);
      FilteredElementCollector filter = new FilteredElementCollector(UiDoc.Document);
      filter.WherePasses(new ElementClassFilter(typeof(MechanicalSystem)));
      IList<Element> elements = filter.ToElements();
      List<MechanicalSystem> mechanicalSystems = elements.Cast<MechanicalSystem>().ToList();
      FilteredElementCollector pipeFilter = new FilteredElementCollector(UiDoc.Document);
      pipeFilter.WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.Plumbing.PipingSystem)));
      IList<Element> pipeElements = pipeFilter.ToElements();
      List<Autodesk.Revit.DB.Plumbing.PipingSystem> pipeSystems = pipeElements.Cast<Autodesk.Revit.DB.Plumbing.PipingSystem>().ToList();

      // For a replace, the new connectors are first matched to the old instance's connectors that
      // already belong to a system. The old instance is then deleted, and only after that are the
      // recorded systems assigned. End connectors still without a system afterwards fall back to
      // the SystemID-based assignment.
      if (UpdateAction == UpdateActions.Replace)
      {
        FamilyInstance ahuInstance = element as FamilyInstance;
        if (ahuInstance == null || ahuOrComponent.Instance == null)
        {
          throw new Exception("Cannot get the instance when trying to set systems.");
        }
        Dictionary<Connector, MechanicalSystem> ahuMechanicalSystems = new Dictionary<Connector, MechanicalSystem>();
        Dictionary<Connector, Autodesk.Revit.DB.Plumbing.PipingSystem> ahuPipeSystems = new Dictionary<Connector, Autodesk.Revit.DB.Plumbing.PipingSystem>();
        var oldConnectorDatas = GetConnectors(ahuOrComponent.Instance, ahuOrComponent);
        foreach (ConnectorData connFromInstance in oldConnectorDatas)
        {
          if (connFromInstance.Connector.MEPSystem != null && connFromInstance.Connector.Owner.Id == ahuOrComponent.Instance.Id && (connFromInstance.Connector.ConnectorType == ConnectorType.End ||
               connFromInstance.Connector.ConnectorType == ConnectorType.Curve ||
               connFromInstance.Connector.ConnectorType == ConnectorType.Physical))
          {
            if (connFromInstance.Connector.Domain == Domain.DomainHvac)
            {
              // A duct connector pairs on SystemTypeID, owner, domain, duct system type and flow
              // direction. The pair is kept only when the old system still exists and this unit
              // has a connection with a non-blank SystemTypeID equal to it.
              ConnectorData connData = connectorDatas.FirstOrDefault(conn => conn.SystemTypeID == connFromInstance.SystemTypeID && conn.Connector.Owner.Id == element.Id &&
                conn.Connector.Domain == connFromInstance.Connector.Domain && conn.Connector.DuctSystemType == connFromInstance.Connector.DuctSystemType &&
                conn.Connector.AssignedFlowDirection == connFromInstance.Connector.AssignedFlowDirection);
              if (connData != null)
              {
                MechanicalSystem mechanicalSystem = mechanicalSystems.FirstOrDefault(m => m.UniqueId == connFromInstance.Connector.MEPSystem.UniqueId);
                if (mechanicalSystem != null)
                {
                  AhuConnection ahuConnection = Connections.FirstOrDefault(conn => conn.SystemTypeID == connData.SystemTypeID && !string.IsNullOrWhiteSpace(conn.SystemTypeID));
                  if (ahuConnection != null)
                  {
                    ahuMechanicalSystems.Add(connData.Connector, mechanicalSystem);
                  }
                }
              }
            }
            else if (connFromInstance.Connector.Domain == Domain.DomainPiping)
            {
              // A pipe connector pairs without SystemTypeID, on owner, domain, pipe system type
              // and flow direction. The pair is kept when the old system exists and a connection
              // has the matching EWA type.
              ConnectorData connData = connectorDatas.FirstOrDefault(conn => conn.Connector.Owner.Id == element.Id && conn.Connector.Domain == connFromInstance.Connector.Domain &&
                conn.Connector.PipeSystemType == connFromInstance.Connector.PipeSystemType && conn.Connector.AssignedFlowDirection == connFromInstance.Connector.AssignedFlowDirection);
              if (connData != null)
              {
                Autodesk.Revit.DB.Plumbing.PipingSystem pipeSystem = pipeSystems.FirstOrDefault(m => m.UniqueId == connFromInstance.Connector.MEPSystem.UniqueId);
                if (pipeSystem != null)
                {
                  AhuConnection ahuConnection = Connections.FirstOrDefault(conn => conn.GetSystemTypeEWA() == connData.SystemType);
                  if (ahuConnection != null)
                  {
                    ahuPipeSystems.Add(connData.Connector, pipeSystem);
                  }
                }
              }
            }
          }
        }
        this.Remove(ahuOrComponent.Instance);
        foreach (var keyValuePair in ahuMechanicalSystems)
        {
          SetConnectorToMechanicalSystem(keyValuePair.Key, keyValuePair.Value);
        }
        foreach (var keyValuePair in ahuPipeSystems)
        {
          SetConnectorToPipingSystem(keyValuePair.Key, keyValuePair.Value);
        }

        foreach (Connector connector in ahuInstance.MEPModel.ConnectorManager.Connectors)
        {
          if (connector.MEPSystem == null && connector.Owner.Id == ahuInstance.Id && connector.ConnectorType == ConnectorType.End)
          {
            ConnectorData connData = GetConnectorData(connector, ahuOrComponent);
            if (connData != null)
            {
              SetDuctAndPipeSystems(ahuOrComponent, element, connData, mechanicalSystems, pipeSystems);
            }
          }
        }
      }
      else
      {
        foreach (ConnectorData connData in connectorDatas)
        {
          SetDuctAndPipeSystems(ahuOrComponent, element, connData, mechanicalSystems, pipeSystems);
        }
      }
    }

    /// <summary>
    /// Connector data with an empty SystemTypeID is skipped. An undefined pipe system type marks a
    /// duct connector, which is resolved against the sorted duct connections; a defined pipe type
    /// goes to SetPipeSystem.
    /// </summary>
    private void SetDuctAndPipeSystems(BaseBelviLixAhu ahuOrComponent, Element element, ConnectorData connData, List<MechanicalSystem> mechanicalSystems, List<Autodesk.Revit.DB.Plumbing.PipingSystem> pipeSystems)
    {
      if (!string.IsNullOrEmpty(connData.SystemTypeID) && connData.PipeSystemType == Utils.PipeSystemType.Undefined_PST)
      {
        List<AhuConnection> sortedDuctConnections = ahuOrComponent.SortDuctConnections();
        this.SetDuctSystem(connData.Connector, sortedDuctConnections.FirstOrDefault(c => c.SystemTypeID == connData.SystemTypeID), mechanicalSystems, element);
      }
      else if (!string.IsNullOrEmpty(connData.SystemTypeID) && connData.PipeSystemType != Utils.PipeSystemType.Undefined_PST)
      {
        AhuConnection connection = ahuOrComponent.Connections.FirstOrDefault(c => c.SystemTypeID == connData.SystemTypeID);
        SetPipeSystem(connData.Connector, connection, pipeSystems);
      }
    }

    /// <summary>
    /// Binds a rebuilt component symbol to its child model. The symbol's family XML identifies the
    /// component by ID, and the matching child receives the symbol and the unit instance as parent.
    /// Returns null when no child has that ID, and requires a bound unit Instance.
    /// </summary>
    private BelviLixAhuComponent UpdateComponentSymbol(FamilySymbol componentSymbol)
    {
      if (this.Instance == null)
      {
        throw new Exception("Cannot find ahu instance when family symbol is updated to the duct component data.");
      }
      var xmlData = CPluginAhuCreator.getXmlData(componentSymbol.Family);
      var component = XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(
        xmlData, BelviLixAhuComponent.GetKnownTypes().ToArray());
      var ahu = (BaseBelviLixAhu)this;
      foreach (var child in ahu.Childs)
      {
        BelviLixAhuComponent c = (BelviLixAhuComponent)child;
        if (c.ID == component.ID)
        {
          c.ElementSymbol = componentSymbol;
          c.ParentInstance = this.Instance;
          return c;
        }
      }

      return null;
    }

    /// <summary>
    /// Finds the child with the ID stored in the instance's XML and records the instance id on
    /// every child with that ID. It then sets the symbol's model data and writes the instance
    /// parameters through the public overload.
    /// </summary>
    private void SetDuctComponentParameters(FamilyInstance instance)
    {
      var xmlData = CPluginAhuCreator.getXmlData(instance);
      var component = XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
      PluginAhu ahuComponent = Childs.First(c => c.ID == component.ID);
      if (ahuComponent == null)
      {
        throw new Exception("Appropriate duct component not found when updating duct component parameters.");
      }

      Childs.Where(c => c.ID == component.ID).Cast<BelviLixAhuComponent>()
        .ToList()
        .ForEach(i => i.ComponentId = instance.Id);
      SetFamilySymbolParams(instance.Symbol, ahuComponent.Url, ahuComponent.Name, ahuComponent.Description,
        ahuComponent.Manufacturer);
      SetDuctComponentParameters(instance, ahuComponent);
    }

    /// <summary>
    /// Creates the replacement unit at the old unit's point and level. Plugs are removed from the
    /// old connectors first; the new instance is then created, rotated and given the old offset in
    /// three separate transactions. The old instance is not deleted here; SetSystems does that
    /// after moving its systems.
    /// </summary>
    private FamilyInstance ReplaceAhu(FamilySymbol familySymbol)
    {
      FamilyInstance newInstance = null;
      Transaction trans = new Transaction(this.UiDoc.Document);
      Level level = this.UiDoc.Document.GetElement(this.Instance.LevelId) as Level;
      LocationPoint point = this.Instance.Location as LocationPoint;
      // The rotation inputs come from the old instance. faceOrientation takes its hand direction,
      // handOrientation takes the cross product of hand and facing, and rotateInstance receives
      // them in that order.
      XYZ handOrientation = this.Instance.HandOrientation.CrossProduct(this.Instance.FacingOrientation);
      XYZ faceOrientation = this.Instance.HandOrientation;
      Plug plug = new Plug(this.UiDoc);
      foreach (Connector conn in this.Instance.MEPModel.ConnectorManager.Connectors)
      {
        plug.DeletePlug(conn);
      }
      trans.Start("Replace air handling unit");
      familySymbol.Activate();
      newInstance = this.UiDoc.Document.Create.NewFamilyInstance(point.Point, familySymbol, level, StructuralType.NonStructural);
      trans.Commit();
      trans.Start("Rotate air handling unit");
      CInstanceCreator.rotateInstance(newInstance, faceOrientation, handOrientation);
      trans.Commit();
      trans.Start("Set offset");
      // Failures raised while setting the offset go through PreprocessFailure, and failures are
      // cleared after a rollback.
      FailureHandlingOptions failureOptions = trans.GetFailureHandlingOptions();
      failureOptions.SetClearAfterRollback(true);
      failureOptions.SetFailuresPreprocessor(new PreprocessFailure());
      trans.SetFailureHandlingOptions(failureOptions);
      newInstance.SetOffset(this.Instance.GetOffset(out _));
      trans.Commit();
      if (newInstance == null)
      {
        throw new Exception("Cannot get ahu instance when ahu is going to replace the old ahu.");
      }
      return newInstance;
    }

    /// <summary>
    /// Starts from the connection's Qv_ls and takes the duct's airflow only when the duct reports
    /// one. A zero from GetAirFlow triggers GetMcAirFlow, and the flag from whichever call ran last
    /// decides.
    /// </summary>
    private double GetAirflowFromDuct(Element ductElement, AhuConnection connection)
    {
      double airflow = connection.Qv_ls;
      if (ductElement != null)
      {
        bool hasVolumeFlow;
        var value = ductElement.GetAirFlow(out hasVolumeFlow);
        if (Math.Abs(value) <= 0.0)
        {
          value = ductElement.GetMcAirFlow(out hasVolumeFlow);
        }
        if (hasVolumeFlow)
        {
          airflow = value;
        }
      }
      return airflow;
    }

    /// <summary>
    /// Walks from a connector through connected elements until it reaches a duct or flex duct.
    /// Fittings are crossed by recursing into their HVAC connectors, passing the current owner's id
    /// so the walk does not step back. Meeting that ignored element ends the search on this
    /// connector with null, as do connectors without a system or not connected.
    /// </summary>
    private Element GetDuctNearConnector(Connector connector, string ignoredElementId)
    {
      MEPSystem system = connector.MEPSystem;
      if (system != null)
      {
        if (connector.IsConnected)
        {
          ConnectorSet refs = connector.AllRefs;
          if (refs != null)
          {
            foreach (Connector conn in refs)
            {
              if (conn.ConnectorType == ConnectorType.End ||
                  conn.ConnectorType == ConnectorType.Curve ||
                  conn.ConnectorType == ConnectorType.Physical)
              {
                Element owner = conn.Owner;
                if (ignoredElementId.Equals(owner.Id.ToString()))
                {
                  return null;
                }
                BuiltInCategory bic = (BuiltInCategory)owner.CategoryIdValue();
                if (bic == BuiltInCategory.OST_DuctCurves || bic == BuiltInCategory.OST_FlexDuctCurves)
                {
                  return owner;
                }
                FamilyInstance fi = (FamilyInstance)owner;
                foreach (Connector c2 in fi.MEPModel.ConnectorManager.Connectors)
                {
                  if (c2.Domain == Domain.DomainHvac)
                  {
                    Element ductRef = this.GetDuctNearConnector(c2, connector.Owner.Id.ToString());
                    if (ductRef != null)
                      return ductRef;
                  }
                }
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Adds a plug to each End HVAC connector of the unit whose paired connection has
    /// ConnectionStatus false, at the connector's local position and on the unit's level. Skipped
    /// for UpdateAHU. A failed plug throws, which InstallToPureRevit turns into its failure
    /// message.
    /// </summary>
    private void AddPlug()
    {
      if (this.UpdateAction == UpdateActions.UpdateAHU)
      {
        return;
      }
      if (this.Instance == null)
      {
        throw new Exception("Cannot get the air handling unit instance when add plug feature is called.");
      }
      Level level = this.GetLevel();
      foreach (Connector connector in this.Instance.MEPModel.ConnectorManager.Connectors)
      {
        if (connector.Domain == Domain.DomainHvac)
        {
          if (connector.Owner.Id == this.Instance.Id && connector.ConnectorType == ConnectorType.End)
          {
            ConnectorData connData = this.GetConnectorData(connector, this);
            if (connData != null)
            {
              AhuConnection ahuConnection = Connections.FirstOrDefault(c => c.SystemTypeID == connData.SystemTypeID && c.ConnectionStatus == false);
              if (ahuConnection != null)
              {
                Plug plug = new Plug(this.UiDoc);
                XYZ location = GetConnectorLocation(connData.Connector);
                var success = plug.CreatePlug(connData.Connector, location, level);
                if (!success)
                {
                  throw new Exception("Cannot create plug to ahu duct connection.");
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the level whose id equals the unit's LevelId, or null when none matches.
    /// </summary>
    private Level GetLevel()
    {
      var filter = CElementIter.elements(this.UiDoc.Document, BuiltInCategory.OST_Levels);
      Level levelElement = filter.OfType<Level>().FirstOrDefault(e => e.Id == this.Instance.LevelId);
      return levelElement;
    }

    /// <summary>
    /// The connection's SystemID is compared with piping system UniqueIds; no match leaves the
    /// connector as it is.
    /// </summary>
    private void SetPipeSystem(Connector connector, AhuConnection connection, List<Autodesk.Revit.DB.Plumbing.PipingSystem> pipeSystems)
    {
      var pipeSystem = pipeSystems.FirstOrDefault(p => p.UniqueId == connection.SystemID);
      if (pipeSystem != null)
      {
        SetConnectorToPipingSystem(connector, pipeSystem);
      }
    }

    /// <summary>
    /// Only mechanical equipment gets duct systems this way. A SystemID of "-1", which
    /// CopyConnectionSystems sets for a connector without a system, is skipped, and errors are
    /// swallowed.
    /// </summary>
    private void SetDuctSystem(Connector connector, AhuConnection ahuConnection, List<MechanicalSystem> mechanicalSystems, Element element)
    {
      if (ahuConnection != null && element.CategoryIdValue() == (int)BuiltInCategory.OST_MechanicalEquipment && ahuConnection.SystemID != "-1")
      {
        try
        {
          MechanicalSystem mechanicalSystem = mechanicalSystems.FirstOrDefault(m => m.UniqueId == ahuConnection.SystemID);
          if (mechanicalSystem != null)
          {
            SetConnectorToMechanicalSystem(connector, mechanicalSystem);
          }
        }
        catch (Exception)
        {
        }
      }
    }

    private string ValidateXmlData(string xmlData)
    {
      // Only BelviLixAhu data is rewritten; for any other type the serialized XML goes on
      // unchanged.
      if (this is BelviLixAhu)
      {
        // The serialized data is read back into a separate object, adjusted and written out again,
        // so the XML handed to CPluginAhuCreator differs from the serialized ahuObject.
        var belviLixAhuXml =
          XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
        belviLixAhuXml.SystemID = "NOT IN USE";
        if (string.IsNullOrWhiteSpace(ProductCode))
        {
          // This fills ProductCode on the live model as well as on the copy, because
          // UpdateAhuProductCode searches symbols by this.ProductCode. A name such as "A:B" gives
          // "AB".
          ProductCode = Name.Replace(":", string.Empty);
        }

        if (string.IsNullOrWhiteSpace(belviLixAhuXml.ProductCode))
        {
          belviLixAhuXml.ProductCode = belviLixAhuXml.Name.Replace(":", string.Empty);
        }

        // Every property of every duct connection is made visible in the copy.
        belviLixAhuXml.Connections.Where(s => s.ConnectionType == "duct")
          .ToList()
          .ForEach(c => c.Properties.ToList().ForEach(p => p.Visibility = "true"));

        foreach (var property in belviLixAhuXml.Properties)
        {
          var description = property.Description;
          StaticUtils.RemoveIllegalRevitCharacters(ref description);
          belviLixAhuXml.Properties.Where(prop => prop.ID == property.ID).ToList()
            .ForEach(p => p.Description = description);
        }

        belviLixAhuXml.Vendor = CustomerData.ManufacturerName;
        belviLixAhuXml.Childs.ToList().ForEach(comp => comp.Vendor = CustomerData.ManufacturerName);

        // Component codes are made unique before the unit code, each checked against family
        // symbols already in the project.
        UpdateComponentProductCode(ref belviLixAhuXml);
        UpdateAhuProductCode(ref belviLixAhuXml);

        belviLixAhuXml.CustomerData = CustomerData;
        // When no geometry model exists yet, one is built from the unit's DXF temp file and then
        // from each component's. A component whose DXF conversion fails keeps its previous
        // GmModel.
        if (!belviLixAhuXml.GmModelExists)
        {
          var qpdConstructor = new DxfService(CustomerData.GetApplicationTempFilePath(belviLixAhuXml.DxfFileName));

          var nNodes = 0;
          var Model = string.Empty;

          if (qpdConstructor.CreateGmModel(ref nNodes, ref Model))
          {
            belviLixAhuXml.GmModel.nNodes = nNodes;
            belviLixAhuXml.GmModel.Model = Model;
          }

          foreach (var component in belviLixAhuXml.Childs)
          {
            qpdConstructor.DxfFileName = CustomerData.GetApplicationTempFilePath(component.DxfFileName);
            if (!qpdConstructor.CreateGmModel(ref nNodes, ref Model))
              continue;

            component.GmModel.nNodes = nNodes;
            component.GmModel.Model = Model;
          }
        }

        xmlData = XmlSerializeUtils.SerializeObject(belviLixAhuXml, BelviLixAhu.GetKnownTypes().ToArray());
      }

      return xmlData;
    }

    /// <summary>
    /// Chooses the unit's product code from mechanical equipment symbols whose name contains
    /// ProductCode. A symbol whose stored model passes Compare and has the same ID lends its code
    /// and ends the search. If symbols were examined but none matched that way, a suffix is added:
    /// with ProductCode "X" and a symbol named "X_1" present, the code becomes "X_2". With no
    /// candidate symbols the code is left unchanged.
    /// </summary>
    private void UpdateAhuProductCode(ref BelviLixAhu belviLixAhu)
    {
      var filters = new FilteredElementCollector(UiDoc.Document).WherePasses(new ElementClassFilter(typeof(FamilySymbol)))
        .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_MechanicalEquipment)).Cast<FamilySymbol>()
        .Where(family =>
          family.Name.Contains(ProductCode));

      bool result = true;
      foreach (var symbol in filters)
      {
        var xmlData = CPluginAhuCreator.getXmlData(symbol.Family);
        if (!string.IsNullOrEmpty(xmlData))
        {
          var ahuXml =
            XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
          var ahu = (PluginAhu)ahuXml;
          result = this.Compare(ahu);
          if (!result)
            continue;

          belviLixAhu.ProductCode = ahu.ProductCode;
          if (!string.Equals(belviLixAhu.ID, ahu.ID))
          {
            result = false;
          }
          else
          {
            break;
          }
        }
        else
        {
          MessageBox.Show("The xml data from the ahu family is empty.", "Xml data", MessageBoxButton.OK);
        }
      }

      if (!result)
      {
        bool checkIndex = true;
        int index = 1;
        while (checkIndex)
        {
          var ahuProductCode = $"{this.ProductCode}_{index.ToString()}";
          index++;
          FamilySymbol availableFamily = new FilteredElementCollector(UiDoc.Document).WherePasses(new ElementClassFilter(typeof(FamilySymbol)))
            .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_MechanicalEquipment)).Cast<FamilySymbol>()
            .FirstOrDefault(family =>
              family.Name == ahuProductCode);
          if (availableFamily == null)
          {
            belviLixAhu.ProductCode = ahuProductCode;
            checkIndex = false;
          }
        }
      }
    }

    /// <summary>
    /// Gives each component a code of the form "&lt;ProductCode or
    /// Name&gt;_&lt;Width&gt;x&lt;Height&gt;x&lt;Length&gt;_&lt;n&gt;". n starts at the number of
    /// duct accessory symbols whose name contains that base and rises for each further component
    /// with the same base. For "Fan_500x300x800" with two such symbols present, the first component
    /// gets "_2" and the next gets "_3".
    /// </summary>
    private void UpdateComponentProductCode(ref BelviLixAhu belviLixAhu)
    {
      var dict = new Dictionary<string, int>();
      foreach (var comp in belviLixAhu.Childs)
      {
        var ductProductCode = string.Empty;
        if (comp.ProductCode == string.Empty)
        {
          ductProductCode = $"{comp.Name}_{comp.Width}x{comp.Height}x{comp.Length}";
        }
        else
        {
          ductProductCode = $"{comp.ProductCode}_{comp.Width}x{comp.Height}x{comp.Length}";
        }

        var count = 0;
        if (dict.ContainsKey(ductProductCode))
        {
          count = dict[ductProductCode];
        }
        else
        {
          count = new FilteredElementCollector(UiDoc.Document).WherePasses(new ElementClassFilter(typeof(FamilySymbol)))
            .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_DuctAccessory)).Cast<FamilySymbol>()
            .Where(family =>
              family.Name.Contains(ductProductCode)).ToList().Count();
        }

        // The post-increment writes the current count and then raises it. The raised count is
        // stored so the next component with the same base continues from there.
        belviLixAhu.Childs.Where(p => p.ID == comp.ID).ToList().ForEach(p => p.ProductCode = ductProductCode + "_" + (count++).ToString());
        dict[ductProductCode] = count;
      }
    }

    /// <summary>
    /// Attaches a duct connector to a mechanical system after checking that the system type's
    /// classification equals the connector's duct system type as integers. A system without base
    /// equipment takes the connector as its base equipment. Otherwise the connector is added only
    /// when it has no system and is not connected. Mismatches and errors show a dialog and return
    /// false.
    /// </summary>
    private bool SetConnectorToMechanicalSystem(Connector connector, MechanicalSystem system)
    {
      MechanicalSystemType systemType = (MechanicalSystemType)this.UiDoc.Document.GetElement(system.GetTypeId());
      if ((int)systemType.SystemClassification != (int)connector.DuctSystemType)
      {
        TaskDialog.Show("Base Equipment", "Cannot set base equipment to mechanical system.");
        return false;
      }
      else
      {
        Transaction trans = null;
        try
        {
          trans = new Transaction(this.UiDoc.Document, "Set system");
          trans.Start();
          if (system.BaseEquipmentConnector == null)
          {
            system.BaseEquipmentConnector = connector;
          }
          else
          {
            if (connector.MEPSystem == null && !connector.IsConnected)
            {
              ConnectorSet conns = new ConnectorSet();
              conns.Insert(connector);
              system.Add(conns);
            }
          }
          trans.Commit();
        }
        catch (Exception ex)
        {
          if (trans != null && trans.GetStatus() == TransactionStatus.Started)
          {
            trans.RollBack();
          }
          TaskDialog.Show("Set system", "Cannot set the system. " + ex.Message.ToString());
          return false;
        }
      }
      return true;
    }
    /// <summary>
    /// Piping counterpart of the mechanical variant: the connector is always added to the system
    /// rather than set as base equipment. A null system throws ArgumentNullException.
    /// </summary>
    private bool SetConnectorToPipingSystem(Connector connector, Autodesk.Revit.DB.Plumbing.PipingSystem system)
    {
      if (system == null) throw new ArgumentNullException("system");
      Autodesk.Revit.DB.Plumbing.PipingSystemType systemType = (Autodesk.Revit.DB.Plumbing.PipingSystemType)this.UiDoc.Document.GetElement(system.GetTypeId());
      if ((int)systemType.SystemClassification != (int)connector.PipeSystemType)
      {
        TaskDialog.Show("Base Equipment", "Cannot set the equipment to piping system.");
        return false;
      }
      else
      {
        try
        {
          Transaction trans = new Transaction(this.UiDoc.Document, "Set system");
          trans.Start();
          ConnectorSet conns = new ConnectorSet();
          conns.Insert(connector);
          system.Add(conns);
          trans.Commit();
        }
        catch (Exception ex)
        {
          TaskDialog.Show("Set system", "Cannot set the system. " + ex.Message.ToString());
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Uses SystemDescription when present. Otherwise it joins the SystemType with its first letter
    /// upper-cased to the last character of SystemTypeID, so "heating_inlet" with an ID ending in
    /// "2" gives "Heating_inlet 2".
    /// </summary>
    private string GetConnectionDescription(AhuConnection connection)
    {
      // Connection description (direction + running index)
      var validConnectionName = $"{char.ToUpper(connection.SystemType[0])}{connection.SystemType.Substring(1)} {connection.SystemTypeID.Last()}";

      if (!string.IsNullOrEmpty(connection.SystemDescription)) return connection.SystemDescription;

      return validConnectionName;
    }

    /// <summary>
    /// Writes one connection value onto the element under "&lt;connection description&gt;
    /// &lt;property description&gt;". With an empty unitType the value is written as a number in
    /// forgeTypeId units; otherwise it is written as text with unitType appended. If the first name
    /// is rejected, it retries with the generated direction-and-index name, which differs from the
    /// first only when the connection has a SystemDescription.
    /// </summary>
    private void SetNamedParameter(Element element, ModelProperty property, AhuConnection connection, ForgeTypeId forgeTypeId, string unitType)
    {

      var validConnectionName = GetConnectionDescription(connection);
      bool status;

      if (string.IsNullOrEmpty(unitType))
      {
        // Value without unit
        status = element.SetNamedParameter(validConnectionName + " " + property.Description, property.GetValue<double>(), forgeTypeId);
      }
      else
      {
        // pre-defined value string
        status = element.SetNamedParameter(validConnectionName + " " + property.Description, property.GetValue<string>() + " " + unitType);
      }

      if (status)
        return;

      // Try the direction + running index format if the first one failed
      validConnectionName = $"{char.ToUpper(connection.SystemType[0])}{connection.SystemType.Substring(1)} {connection.SystemTypeID.Last()}";
      if (string.IsNullOrEmpty(unitType))
      {
        element.SetNamedParameter(validConnectionName + " " + property.Description, property.GetValue<double>(), forgeTypeId);
      }
      else
      {
        element.SetNamedParameter(validConnectionName + " " + property.Description, property.GetValue<string>() + " " + unitType);
      }
    }
  }
}
