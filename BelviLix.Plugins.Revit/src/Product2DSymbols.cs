using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Welvidor.RevitAPI.Element;

namespace BelviLix.Plugins.Revit
{
	//
	// Summary:
	//     Product 2D symbols class.
	public class Product2DSymbols
	{
		// Default value: "MagiMcs.ddq"
		public const string DefaultDictionary = "MagiMcs.ddq";
		// Default value: "MCX1150GEN_STD003A"
		public const string DefaultAtd2DSymbolId = "MCX1150GEN_STD003A";
		// Default value: "MCX1260GEN_PUMP001"
		public const string DefaultPump2DSymbolId = "MCX1260GEN_PUMP001";
		// Default value: "MCX1050GEN_01_ARR_001"
		public const string DefaultAirFlow2DSymbolId = "MCX1050GEN_01_ARR_001";

		//
		// Summary:
		//     Download family 2D symbol (rfa) from the product server.
		//
		// Parameters:
		//   rfaFilename:
		//     The family filename without extension.
		//
		//   seriesId:
		//     Series id in string.
		//
		//   revitApp:
		//     Autodesk.Revit.ApplicationServices.Application.
		//
		//   pluginName:
		//     Name of the running product in string.
		//
		// Returns:
		//     Downloaded 2D symbol file path.
		public static string Download2DSymbolRfaFile(string rfaFilename, string seriesId, Autodesk.Revit.ApplicationServices.Application revitApp, string pluginName)
		{
			try
			{
				// The download address is built from the Revit version and the series id, so each
				// Revit release and series reads its own folder on the product server.
				// The product server is a setting, BELVILIX_PRODUCT_SERVER, that points at this machine.
				string url = (Environment.GetEnvironmentVariable("BELVILIX_PRODUCT_SERVER") ?? "http://localhost") + "/product/qpd/";
				string text = rfaFilename + ".rfa";
				url += $"rfa2d_r{revitApp.VersionNumber}/{seriesId}/{text}";
				WebClient webClient = new WebClient();
				// Files are cached per plugin and per Revit version under the common application
				// data folder, so one machine can keep families for several Revit versions side by
				// side.
				string text2 = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\{pluginName}\\{revitApp.VersionNumber}";
				string text3 = text2 + "\\" + text;
				if (!Directory.Exists(text2))
				{
					Directory.CreateDirectory(text2);
				}

				// An existing file is never downloaded again, so a cached family stays in use even
				// if the server copy changes; delete the cached file to force a new download.
				if (!File.Exists(text3))
				{
					webClient.DownloadFile(url, text3);
				}

				return text3;
			}
			catch
			{
				// Any failure, including a failed download or a folder that cannot be created,
				// gives an empty string instead of an exception, so callers must check for an
				// empty path.
				return string.Empty;
			}
		}
	}

	//
	// Summary:
	//     Mcr connector family class.
	public class ConnectorFamily
	{
		//
		// Summary:
		//     Connector family type.
		public enum ConnectorType
		{
			SupplyAirRectangular = 1,
			SupplyAirCircular = 2,
			ReturnAirRectangular = 3,
			ReturnAirCircular = 4,
			OutdoorExhaustAirRectangular = 5,
			OutdoorExhaustAirCircular = 6,
			OutdoorSupplyAirRectangular = 7,
			OutdoorSupplyAirCircular = 8,
			Fluid = 9,
			ColdWater = 10,
			HotWater = 11,
			HotSupplyFluid = 12,
			Sprinkler = 13,
			Gas = 14,
			Sewer = 15,
			Electrical = 16,
			TeleData = 17,
			Extra = 18
		}

		//
		// Summary:
		//     ConnectionNode folder.
		public const string ConnectionNodesFolder = "ConnectionNodes";

		//
		// Summary:
		//     SupplyAirRectangular connection node family name.
		public const string FamilyNameSupplyAirRectangular = "Plugin_ConnectionNode_Supply_Air_Rectangular.rfa";

		//
		// Summary:
		//     SupplyAirCircular connection node family name.
		public const string FamilyNameSupplyAirCircular = "Plugin_ConnectionNode_Supply_Air_Round.rfa";

		//
		// Summary:
		//     OutdoorReturnAirRectangular connection node family name.
		public const string FamilyNameOutdoorReturnAirRectangular = "Plugin_ConnectionNode_Return_Air_Rectangular.rfa";

		//
		// Summary:
		//     OutdoorReturnAirCircular connection node family name.
		public const string FamilyNameOutdoorReturnAirCircular = "Plugin_ConnectionNode_Return_Air_Round.rfa";

		//
		// Summary:
		//     OutdoorSupplyAirRectangular connection node family name.
		public const string FamilyNameOutdoorSupplyAirRectangular = "Plugin_ConnectionNode_Outdoor_Supply_Air_Rectangular.rfa";

		//
		// Summary:
		//     OutdoorSupplyAirCircular connection node family name.
		public const string FamilyNameOutdoorSupplyAirCircular = "Plugin_ConnectionNode_Outdoor_Supply_Air_Round.rfa";

		//
		// Summary:
		//     OutdoorExhaustOutdoorAirRectangular connection node family name.
		public const string FamilyNameOutdoorExhaustAirRectangular = "Plugin_ConnectionNode_Outdoor_Exhaust_Air_Rectangular.rfa";

		//
		// Summary:
		//     OutdoorExhaustAirCircular connection node family name.
		public const string FamilyNameOutdoorExhaustAirCircular = "Plugin_ConnectionNode_Outdoor_Exhaust_Air_Round.rfa";

		//
		// Summary:
		//     DomesticWaterCold connection node family name.
		public const string FamilyNameDomesticWaterCold = "Plugin_ConnectionNode_Domestic_Cold.rfa";

		//
		// Summary:
		//     DomesticWaterHot connection node family name.
		public const string FamilyNameDomesticWaterHot = "Plugin_ConnectionNode_Domestic_Hot.rfa";

		//
		// Summary:
		//     Gas connection node family name.
		public const string FamilyNameGas = "Plugin_ConnectionNode_Gas.rfa";

		//
		// Summary:
		//     Sewer connection node family name.
		public const string FamilyNameSewer = "Plugin_ConnectionNode_Sewer.rfa";

		//
		// Summary:
		//     Hydronic connection node family name.
		public const string FamilyNameHydronic = "Plugin_ConnectionNode_Hydronic.rfa";

		//
		// Summary:
		//     PipeOther connection node family name.
		public const string FamilyNamePipeOther = "Plugin_ConnectionNode_Pipe_Other.rfa";

		//
		// Summary:
		//     ConnectorFamily constructor.
		//
		// Parameters:
		//   connectorType:
		//     Connector type.
		//
		//   extraFamilyName:
		//     Connector family name with extension when connector type is Extra.
		public ConnectorFamily(ConnectorType connectorType, string extraFamilyName = "")
		{
			// Connection node families are looked up in a folder next to the running assembly, not
			// in the model or on the server.
			string text = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (!string.IsNullOrEmpty(text))
			{
				// If the assembly location gives no directory, FamilyPath stays null and
				// ConnectorFamilyFileName is never set.
				FamilyPath = Path.Combine(text, "ConnectionNodes");
			}

			string fileName = string.Empty;
			switch (connectorType)
			{
				case ConnectorType.SupplyAirRectangular:
					fileName = "Plugin_ConnectionNode_Supply_Air_Rectangular.rfa";
					break;
				case ConnectorType.SupplyAirCircular:
					fileName = "Plugin_ConnectionNode_Supply_Air_Round.rfa";
					break;
				case ConnectorType.ReturnAirRectangular:
					fileName = "Plugin_ConnectionNode_Return_Air_Rectangular.rfa";
					break;
				case ConnectorType.ReturnAirCircular:
					fileName = "Plugin_ConnectionNode_Return_Air_Round.rfa";
					break;
				case ConnectorType.OutdoorSupplyAirRectangular:
					fileName = "Plugin_ConnectionNode_Outdoor_Supply_Air_Rectangular.rfa";
					break;
				case ConnectorType.OutdoorSupplyAirCircular:
					fileName = "Plugin_ConnectionNode_Outdoor_Supply_Air_Round.rfa";
					break;
				case ConnectorType.OutdoorExhaustAirRectangular:
					fileName = "Plugin_ConnectionNode_Outdoor_Exhaust_Air_Rectangular.rfa";
					break;
				case ConnectorType.OutdoorExhaustAirCircular:
					fileName = "Plugin_ConnectionNode_Outdoor_Exhaust_Air_Round.rfa";
					break;
				case ConnectorType.ColdWater:
					fileName = "Plugin_ConnectionNode_Domestic_Cold.rfa";
					break;
				case ConnectorType.HotWater:
					fileName = "Plugin_ConnectionNode_Domestic_Hot.rfa";
					break;
				case ConnectorType.Gas:
					fileName = "Plugin_ConnectionNode_Gas.rfa";
					break;
				case ConnectorType.Sewer:
					fileName = "Plugin_ConnectionNode_Sewer.rfa";
					break;
				// Fluid and HotSupplyFluid share the hydronic family, so both map to the same
				// file.
				case ConnectorType.Fluid:
					fileName = "Plugin_ConnectionNode_Hydronic.rfa";
					break;
				case ConnectorType.HotSupplyFluid:
					fileName = "Plugin_ConnectionNode_Hydronic.rfa";
					break;
				case ConnectorType.Sprinkler:
					fileName = "Plugin_ConnectionNode_Pipe_Other.rfa";
					break;
				case ConnectorType.Extra:
					// For Extra the caller must pass the family file name with its extension,
					// because it is combined with the folder as given.
					fileName = extraFamilyName;
					break;
				// Electrical and TeleData have no connection node family; with an empty name,
				// Path.Combine returns just the folder path.
				case ConnectorType.Electrical:
				case ConnectorType.TeleData:
					fileName = string.Empty;
					break;
			}

			if (!string.IsNullOrEmpty(FamilyPath))
			{
				ConnectorFamilyFileName = Path.Combine(FamilyPath, fileName);
			}
		}

		//
		// Summary:
		//     Gets and sets the mcr family file name and path.
		public string ConnectorFamilyFileName { get; set; }

		//
		// Summary:
		//     Gets and sets the mcr connection node family file path.
		public string FamilyPath { get; set; }
	}

	//
	// Summary:
	//     Class for connectors.
	public static class ConnectorInfo
	{
		//
		// Summary:
		//     Get connector from the connector data.
		//
		// Parameters:
		//   connector:
		//     Revit api connector.
		//
		// Returns:
		//     Connector in CConnectorInfo.
		public static Welvidor.RevitCommonUtils.CConnectorInfo Get(Autodesk.Revit.DB.Connector connector)
		{
			// The connector owner is assumed to be a family instance; any other owner makes the
			// cast null and the next line throws.
			Autodesk.Revit.DB.FamilyInstance familyInstance = connector.Owner as Autodesk.Revit.DB.FamilyInstance;
			Welvidor.RevitCommonUtils.CConnectorInfoArray cConnectorInfoArray =
				Welvidor.RevitCommonUtils.StaticUtils.familyConnectorData(familyInstance.Symbol.Family);
			if (cConnectorInfoArray != null)
			{
				foreach (Welvidor.RevitCommonUtils.CConnectorInfo connectorInfo in cConnectorInfoArray.connectorInfoSet)
				{
					// Connector data is matched by connector id, and the first match wins.
					if (connectorInfo.id == connector.Id)
					{
						return connectorInfo;
					}
				}
			}

			// Null means the family has no connector data or none with this connector's id.
			return null;
		}
	}

	//
	// Summary:
	//     Class for creating a mcr connector.
	public class ConnectorCreator
	{
		private System.Collections.Generic.List<BelviLixConnectionStub> coldWaterConnectionStubs;
		private System.Collections.Generic.List<BelviLixConnectionStub> sewerConnectionStubs;
		private Autodesk.Revit.DB.Family coldWaterConnectorFamily;
		private Autodesk.Revit.DB.Family sewerConnectorFamily;

		//
		// Summary:
		//     Constructor.
		//
		// Parameters:
		//   revitDoc:
		//     Revit Document.
		//
		//   connectors:
		//     List of connector types.
		//
		//   modelStream:
		//     Model file stream.
		//
		//   modelParameters:
		//     Input parameters for model decoder.
		public ConnectorCreator(Autodesk.Revit.DB.Document revitDoc, System.Collections.Generic.List<ConnectorTypeAndSystemId> connectors, System.IO.MemoryStream modelStream, string modelParameters)
		{
			RevitDoc = revitDoc;
			Connectors = connectors;
			ModelStream = modelStream;
			ModelParameters = modelParameters;
			SetFamiliesForConnectors();
		}

		//
		// Summary:
		//     Property for connectors.
		private System.Collections.Generic.List<ConnectorTypeAndSystemId> Connectors { get; }

		//
		// Summary:
		//     Property for model file stream.
		private System.IO.MemoryStream ModelStream { get; }

		//
		// Summary:
		//     Property for input parameters for model decoder.
		private string ModelParameters { get; }

		//
		// Summary:
		//     Property for revit document.
		private Autodesk.Revit.DB.Document RevitDoc { get; }

		//
		// Summary:
		//     Create connector family instances.
		//
		// Parameters:
		//   familyInstance:
		//     Revit family instance.
		//
		//   familyInstances:
		//     List of mcr connector family instances.
		//
		//   statusMessage:
		//     Status message.
		public void CreateConnectorFamilyInstances(Autodesk.Revit.DB.FamilyInstance familyInstance,
			out System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance> familyInstances,
			out string statusMessage)
		{
			familyInstances = new System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance>();

			// Cold water is created before sewer; if cold water fails, the sewer step never runs
			// and nothing is returned through familyInstances.
			if (!CreateColdWaterConnectors(familyInstance, out Autodesk.Revit.DB.FamilyInstance coldWaterConnectorFamilyInstance, out statusMessage))
				throw new Exception("Cold water connector creation failed." + Environment.NewLine + statusMessage);

			if (!CreateSewerConnectors(familyInstance, out Autodesk.Revit.DB.FamilyInstance sewerConnectorFamilyInstance, out statusMessage))
				throw new Exception("Sewer connector creation failed." + Environment.NewLine + statusMessage);

			// A null instance means nothing was created because no family was loaded or the
			// equipment already had that connector, which still counts as success.
			if (coldWaterConnectorFamilyInstance != null)
				familyInstances.Add(coldWaterConnectorFamilyInstance);
			if (sewerConnectorFamilyInstance != null)
				familyInstances.Add(sewerConnectorFamilyInstance);
		}

		//
		// Summary:
		//     Load mcr connector families with connector data.
		private void SetFamiliesForConnectors()
		{
			try
			{
				// Without connectors, a model stream or decoder parameters, no families are loaded
				// and every later create call returns true without doing anything.
				if (Connectors == null || ModelStream == null || string.IsNullOrEmpty(ModelParameters)) return;

				foreach (var connector in Connectors)
				{
					switch (connector.Type)
					{
						case ConnectorFamily.ConnectorType.ColdWater:
							// A new model service is built for each connector entry from the same
							// stream.
							var coldWaterConnectorPorts = new QPD.QmodelService(ModelStream, ModelParameters).GetConnectionPortsDomesticColdWater();
							SetConnectionStubs(coldWaterConnectorPorts, ref coldWaterConnectionStubs);
							// A family is loaded only when the model has at least one port of this
							// kind, so a null family later means there were no ports.
							if (coldWaterConnectorPorts.Any())
								coldWaterConnectorFamily = LoadConnectorFamily(connector.Type);
							break;

						case ConnectorFamily.ConnectorType.Sewer:
							var sewerConnectorPorts = new QPD.QmodelService(ModelStream, ModelParameters).GetConnectionPortsSewer();
							SetConnectionStubs(sewerConnectorPorts, ref sewerConnectionStubs);
							if (sewerConnectorPorts.Any())
								sewerConnectorFamily = LoadConnectorFamily(connector.Type);
							break;
					}
				}
			}
			catch
			{
				// Do nothing.
			}
		}

		//
		// Summary:
		//     Get model's connectors to MCR's model.
		//
		// Parameters:
		//   ports:
		//     A list of connection ports.
		//
		//   connectionStubs:
		//     A list of connection stubs.
		private void SetConnectionStubs(System.Collections.Generic.List<QPD.ConnectionPort> ports, ref System.Collections.Generic.List<BelviLixConnectionStub> connectionStubs)
		{
			// With no ports the stub list is left as it was, possibly null; this is safe only
			// because the family is not loaded in that case either.
			if (ports.Any())
			{
				connectionStubs = ports.Select(port =>
					new BelviLixConnectionStub
					{
						Position = port.Position,
						Direction = port.Direction,
						Normal = port.Normal,
						Diameter = port.Diameter
					}).ToList();
			}
		}

		//
		// Summary:
		//     Create sewer connectors.
		//
		// Parameters:
		//   familyInstance:
		//     Revit family instance.
		//
		//   connectorFamilyInstance:
		//     Active MCR connector family instance.
		//
		//   statusMsg:
		//     Status message.
		//
		// Returns:
		//     True if no errors else false.
		private bool CreateSewerConnectors(Autodesk.Revit.DB.FamilyInstance familyInstance,
			out Autodesk.Revit.DB.FamilyInstance connectorFamilyInstance, out string statusMsg)
		{
			return CreatePipingConnectors(familyInstance, sewerConnectorFamily, sewerConnectionStubs, Autodesk.Revit.DB.Domain.DomainPiping, Autodesk.Revit.DB.Plumbing.PipeSystemType.Sanitary, Autodesk.Revit.DB.FlowDirectionType.Out, out connectorFamilyInstance, out statusMsg);
		}

		//
		// Summary:
		//     Create cold water connectors.
		//
		// Parameters:
		//   familyInstance:
		//     Revit family instance.
		//
		//   connectorFamilyInstance:
		//     Active MCR connector family instance.
		//
		//   statusMsg:
		//     Status message.
		//
		// Returns:
		//     True if no errors else false.
		private bool CreateColdWaterConnectors(Autodesk.Revit.DB.FamilyInstance familyInstance,
			out Autodesk.Revit.DB.FamilyInstance connectorFamilyInstance, out string statusMsg)
		{
			return CreatePipingConnectors(familyInstance, coldWaterConnectorFamily, coldWaterConnectionStubs, Autodesk.Revit.DB.Domain.DomainPiping, Autodesk.Revit.DB.Plumbing.PipeSystemType.DomesticColdWater, Autodesk.Revit.DB.FlowDirectionType.In, out connectorFamilyInstance, out statusMsg);
		}

		//
		// Summary:
		//     Create piping connectors.
		//
		// Parameters:
		//   familyInstance:
		//     Revit family instance.
		//
		//   connectorFamily:
		//     Piping connector family.
		//
		//   connectionStubs:
		//     A list of connection stubs.
		//
		//   domain:
		//     A Domain value.
		//
		//   pipeSystemType:
		//     A PipeSystemType value.
		//
		//   flowDirectionType:
		//     A FlowDirectionType value.
		//
		//   connectorFamilyInstance:
		//     A piping connector family instance.
		//
		//   statusMessage:
		//     Status message in string.
		//
		// Returns:
		//     True in success else false.
		private bool CreatePipingConnectors(Autodesk.Revit.DB.FamilyInstance familyInstance, Autodesk.Revit.DB.Family connectorFamily, System.Collections.Generic.List<BelviLixConnectionStub> connectionStubs, Autodesk.Revit.DB.Domain domain, Autodesk.Revit.DB.Plumbing.PipeSystemType pipeSystemType, Autodesk.Revit.DB.FlowDirectionType flowDirectionType, out Autodesk.Revit.DB.FamilyInstance connectorFamilyInstance, out string statusMsg)
		{
			connectorFamilyInstance = null;
			statusMsg = string.Empty;

			// If connector family does not exist return true.
			if (connectorFamily == null)
				return true;

			// If family already includes wanted connector return true.
			if (familyInstance.ContainsConnector(domain, pipeSystemType, flowDirectionType))
				return true;

			// Only the first stub is used, so a model with several ports of one kind gets a single
			// connector node.
			connectorFamilyInstance = CreatePipingConnectorFamilyInstance(familyInstance, connectorFamily, connectionStubs.First(), domain, pipeSystemType, flowDirectionType, out statusMsg);
			return connectorFamilyInstance != null;
		}

		//
		// Summary:
		//     Create a piping connector family instance.
		//
		// Parameters:
		//   familyInstance:
		//     A Family instance.
		//
		//   family:
		//     A piping connector family.
		//
		//   connectionStub:
		//     A mcr connection stub.
		//
		//   domain:
		//     A Domain value.
		//
		//   systemType:
		//     A PipeSystemType value.
		//
		//   flowDirection:
		//     A FlowDirectionType value.
		//
		//   statusMsg:
		//     Status message in string.
		//
		// Returns:
		//     A FamilyInstance in success else null.
		private Autodesk.Revit.DB.FamilyInstance CreatePipingConnectorFamilyInstance(Autodesk.Revit.DB.FamilyInstance familyInstance, Autodesk.Revit.DB.Family family, BelviLixConnectionStub connectionStub, Autodesk.Revit.DB.Domain domain, Autodesk.Revit.DB.Plumbing.PipeSystemType systemType, Autodesk.Revit.DB.FlowDirectionType flowDirection, out string statusMsg)
		{
			// Creation, rotation and system assignment each run in their own transaction, so a
			// failure in a later step leaves the committed node from an earlier step in the model.
			Autodesk.Revit.DB.FamilyInstance hostedFamilyInstance = CreateConnectorFamilyInstance(familyInstance, family.LookupSymbol(), connectionStub, out statusMsg);
			if (hostedFamilyInstance == null) return null;
			if (!RotateConnector(familyInstance, connectionStub, hostedFamilyInstance, out statusMsg)) return null;

			var hostedFamilyInstances = new System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance> { hostedFamilyInstance };
			if (!DefinePipingConnectorInstanceAndSystem(hostedFamilyInstances, domain, systemType, flowDirection, out statusMsg))
				return null;

			return hostedFamilyInstance;
		}

		//
		// Summary:
		//     Define piping connector instance and piping system.
		//
		// Parameters:
		//   connectorInstances:
		//     A list of family instances.
		//
		//   domain:
		//     A Domain value.
		//
		//   pipeSystemType:
		//     A PipeSystemType value.
		//
		//   flowDirectionType:
		//     A FlowDirectionType value.
		//
		//   statusMsg:
		//     Status message in string.
		//
		// Returns:
		//     True in success else false.
		private bool DefinePipingConnectorInstanceAndSystem(System.Collections.Generic.List<Autodesk.Revit.DB.FamilyInstance> connectorInstances, Autodesk.Revit.DB.Domain domain, Autodesk.Revit.DB.Plumbing.PipeSystemType pipeSystemType, Autodesk.Revit.DB.FlowDirectionType flowDirectionType,
			out string statusMsg)
		{
			statusMsg = string.Empty;

			using var trans = new Autodesk.Revit.DB.Transaction(RevitDoc, "Define connector instance");
			try
			{
				trans.Start();
				foreach (var connectorInstance in connectorInstances)
				{
					connectorInstance.MEPModel.ConnectorManager.Connectors
						.Cast<Autodesk.Revit.DB.Connector>()
						.Where(connector => connector.Domain == domain &&
											connector.PipeSystemType == pipeSystemType &&
											connector.Direction == flowDirectionType)
						.ToList()
						.ForEach(connector =>
						{
							var connectorSet = new Autodesk.Revit.DB.ConnectorSet();
							connectorSet.Insert(connector);

							// The connector is taken out of its current system first so it can be
							// added to the configured one.
							if (connector.MEPSystem != null && connector.MEPSystem.UniqueId != string.Empty)
							{
								var currentMepSystem = RevitSystemsService.MepSystemWithId(RevitDoc, connector.MEPSystem.UniqueId);
								currentMepSystem.Remove(connectorSet);
							}

							// When no system id is set for this connector type, the connector is
							// left outside any system.
							if (GetConnectorSystem(pipeSystemType, out string systemId))
							{
								var mepSystem = RevitSystemsService.MepSystemWithId(RevitDoc, systemId);
								// The set holds one connector, so the add runs once.
								connectorSet.Cast<Autodesk.Revit.DB.Connector>()
								   .ToList()
								   .ForEach(newConnector => mepSystem.Add(connectorSet));
							}
						});
				}

				trans.Commit();

				return true;
			}
			catch
			{
				trans.RollBack();
				statusMsg = "Connector definition failed.";
			}

			return false;
		}

		//
		// Summary:
		//     Create connector family instance.
		//
		// Parameters:
		//   familyInstance:
		//     Active family instance.
		//
		//   familySymbol:
		//     Connector family's symbol.
		//
		//   stub:
		//     A mcr connection stub.
		//
		//   statusMsg:
		//     A status message in string.
		//
		// Returns:
		//     A FamilyInstance derived instance.
		private Autodesk.Revit.DB.FamilyInstance CreateConnectorFamilyInstance(Autodesk.Revit.DB.FamilyInstance familyInstance, Autodesk.Revit.DB.FamilySymbol familySymbol, BelviLixConnectionStub stub, out string statusMsg)
		{
			statusMsg = string.Empty;
			if (familyInstance == null || familySymbol == null) return null;

			using var trans = new Autodesk.Revit.DB.Transaction(RevitDoc, "Create connector instance");
			try
			{
				trans.Start();

				// The equipment is expected to have a level, because its project elevation is used
				// just below.
				var level = RevitDoc.GetElement(familyInstance.LevelId) as Autodesk.Revit.DB.Level;
				var locationPoint = familyInstance.GetLocationPoint();
				// Stub positions are in millimetres relative to the equipment's location point and
				// are converted to Revit internal units.
				var offsetPoint = new Autodesk.Revit.DB.XYZ(
					stub.Position.X.ToRevitUnits(Autodesk.Revit.DB.UnitTypeId.Millimeters),
					stub.Position.Y.ToRevitUnits(Autodesk.Revit.DB.UnitTypeId.Millimeters),
					stub.Position.Z.ToRevitUnits(Autodesk.Revit.DB.UnitTypeId.Millimeters));
				// The level's project elevation is subtracted because the node is placed with that
				// level as its reference.
				var nodePoint = new Autodesk.Revit.DB.XYZ(
					locationPoint.Point.X + offsetPoint.X,
					locationPoint.Point.Y + offsetPoint.Y,
					locationPoint.Point.Z + offsetPoint.Z - level.ProjectElevation);

				var connectorFamilyInstance = RevitDoc.NewFamilyInstance(nodePoint, familySymbol, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
				// Only circular stubs (shape id 0) get the MC_D diameter parameter; other shapes
				// keep the family default size.
				if (stub.ShapeID == 0) // Circular.
					connectorFamilyInstance.SetNamedParameter("MC_D", stub.Diameter, Autodesk.Revit.DB.UnitTypeId.Millimeters);

				trans.Commit();

				return connectorFamilyInstance;
			}
			catch
			{
				trans.RollBack();
				statusMsg = "Connector family instance creation failed.";
			}

			return null;
		}

		//
		// Summary:
		//     Rotate connector family instance.
		//
		// Parameters:
		//   familyInstance:
		//     Revit family instance.
		//
		//   modelConnector:
		//     Revit MEPModel connector.
		//
		//   instance:
		//     Revit connector family instance.
		//
		//   statusMsg:
		//     Status message.
		//
		// Returns:
		//     True if no errors else false.
		private bool RotateConnector(Autodesk.Revit.DB.FamilyInstance familyInstance, BelviLixConnectionStub modelConnector, Autodesk.Revit.DB.FamilyInstance instance, out string statusMsg)
		{
			statusMsg = string.Empty;

			using var trans = new Autodesk.Revit.DB.Transaction(RevitDoc, "Rotate connector instance");
			try
			{
				trans.Start();

				Autodesk.Revit.DB.XYZ rotateAxis;
				var dirVector = modelConnector.Direction.ToXYZ();
				var norVector = modelConnector.Normal.ToXYZ();
				// A vertical direction cannot use the Z axis for the half-turn, so X is used
				// instead.
				if (dirVector.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.BasisZ) || dirVector.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.BasisZ.Negate()))
					rotateAxis = Autodesk.Revit.DB.XYZ.BasisX;
				else
					rotateAxis = Autodesk.Revit.DB.XYZ.BasisZ;

				// The node is first aligned to the stub direction and normal, then turned half a
				// revolution so it faces away from the equipment.
				Welvidor.RevitCommonUtils.CInstanceCreator.rotateInstance(instance, dirVector, norVector); // Direction pointing away from equipment node.
				Welvidor.RevitCommonUtils.CInstanceCreator.rotateInstance(instance, rotateAxis, Math.PI);
				var locationPoint = familyInstance.GetLocationPoint();
				if (locationPoint != null)
				{
					// Last, the node is turned around a vertical axis through the equipment origin
					// by the equipment's own rotation, because stub offsets and directions are
					// given in the equipment's unrotated frame.
					var point = new Autodesk.Revit.DB.XYZ(locationPoint.Point.X, locationPoint.Point.Y, locationPoint.Point.Z);
					var axis = Autodesk.Revit.DB.Line.CreateUnbound(point, Autodesk.Revit.DB.XYZ.BasisZ);
					Autodesk.Revit.DB.ElementTransformUtils.RotateElement(instance.Document, instance.Id, axis, locationPoint.Rotation);
				}

				trans.Commit();
			}
			catch
			{
				statusMsg = "Connector rotation failed.";
				trans.RollBack();
				return false;
			}

			return true;
		}

		//
		// Summary:
		//     Load connector family.
		//
		// Parameters:
		//   connectorType:
		//     Connector type.
		//
		// Returns:
		//     Revit family.
		private Autodesk.Revit.DB.Family LoadConnectorFamily(ConnectorFamily.ConnectorType connectorType)
		{
			Autodesk.Revit.DB.Transaction trans = null;
			try
			{
				var connectorFamily = new ConnectorFamily(connectorType);
				string famFileName = connectorFamily.ConnectorFamilyFileName;
				if (!File.Exists(famFileName)) return null;

				using (trans = new Autodesk.Revit.DB.Transaction(RevitDoc, "Load connector family"))
				{
					trans.Start();
					var families = RevitUtils.GetFamiliesWithName(RevitDoc, Path.GetFileNameWithoutExtension(famFileName)).ToList();
					// If a family with the file's name is already in the document, it is reused
					// and the empty transaction is rolled back, so loading twice never duplicates
					// the family.
					if (families.Any())
					{
						trans.RollBack();
						return families.First();
					}

					var family = Welvidor.RevitCommonUtils.StaticUtils.loadFamilyFromDisk(RevitDoc, Autodesk.Revit.DB.BuiltInCategory.OST_MechanicalEquipment, famFileName);

					// A null load result falls through and the transaction is rolled back when
					// disposed.
					if (family != null)
					{
						trans.Commit();
						return family;
					}
				}
			}
			catch
			{
				if (trans != null && trans.IsValidObject && trans.HasStarted()) trans.RollBack();
			}

			return null;
		}

		//
		// Summary:
		//     Get piping connector's related system id from connectors.
		//
		// Parameters:
		//   pipeSystemType:
		//     Pipe system type.
		//
		//   systemId:
		//     MEPSystem id in string.
		//
		// Returns:
		//     True in success else false.
		private bool GetConnectorSystem(Autodesk.Revit.DB.Plumbing.PipeSystemType pipeSystemType, out string systemId)
		{
			systemId = string.Empty;
			switch (pipeSystemType)
			{
				case Autodesk.Revit.DB.Plumbing.PipeSystemType.DomesticColdWater:
					// First throws if Connectors has no entry of this type; the surrounding catch
					// then reports the definition as failed.
					systemId = Connectors.First(c => c.Type == ConnectorFamily.ConnectorType.ColdWater).SystemId;
					break;
				case Autodesk.Revit.DB.Plumbing.PipeSystemType.Sanitary:
					systemId = Connectors.First(c => c.Type == ConnectorFamily.ConnectorType.Sewer).SystemId;
					break;
				default:
					return false;
			}

			// An empty system id counts as no system, so the connector is not added to any system.
			return systemId != string.Empty;
		}
	}

	//
	// Summary:
	//     Connectors type & systemId class.
	public class ConnectorTypeAndSystemId
	{
		//
		// Summary:
		//     Connector type and systemId constructor.
		public ConnectorTypeAndSystemId(ConnectorFamily.ConnectorType type, string systemId = "")
		{
			Type = type;
			SystemId = systemId;
		}

		//
		// Summary:
		//     Property for connector type.
		public ConnectorFamily.ConnectorType Type { get; set; }

		//
		// Summary:
		//     Property for MEPSystem ID.
		public string SystemId { get; set; }
	}
}
