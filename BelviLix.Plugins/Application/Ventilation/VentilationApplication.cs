using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Services;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// The ventilation and room commands of a plug-in: each hands its products or rooms to the
    /// configurator and puts what comes back into the project through the ventilation and space
    /// services of the platform.
    /// </summary>
    public abstract class VentilationApplication : BasePluginApplication
    {
        public static VentilationService VentilationService { get; set; }
        public static SpaceService SpaceService { get; set; }
        public static PipingService PipingService { get; set; }

        /// <summary>Configures one product and inserts its selected variant (or all its variants).</summary>
        public virtual void CommandInsert(InsertMode insertMode, InsertProductsViewConfig viewConfig = null, int operation = 0)
        {
            try
            {
                var device = Configure<AirDevice>("product&operation=" + operation, null);
                if (device != null)
                    VentilationService.InsertAirDevice(device, insertMode == InsertMode.AllVariants);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>Configures a duct accessory of the product class and inserts it on the duct the user picks.</summary>
        public virtual void CommandInsertDuctAccessory(InsertProductsViewConfig viewConfig = null, uint productClass = 5462081u)
        {
            try
            {
                var device = Configure<AirDevice>("product&class=" + productClass, null);
                if (device != null)
                    VentilationService.InsertAirDevice(device, false, null, null, true);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// Fan coils: the pipe systems are chosen (in the systems dialog when userPipeSelection) and given
        /// to the configured unit's variants, which are then inserted.
        /// </summary>
        public virtual void CommandInsertFanCoil(InsertMode insertMode, bool userPipeSelection = true, PlatformSettings platformSettings = null, InsertProductsViewConfig viewConfig = null)
        {
            try
            {
                var systems = VentilationSystemsSelection(new object[] { userPipeSelection, null });
                if (systems == null)
                    return;

                var fanCoil = Configure<AirDevice>("fancoil", null) as ClimateBeam;
                if (fanCoil == null)
                    return;

                foreach (var variant in fanCoil.Variants.OfType<ClimateBeamVariant>())
                {
                    variant.HeatingSupplySystem = systems.Find(s => s.PluginSystemType == PluginSystemTypes.HeatingSupply) ?? variant.HeatingSupplySystem;
                    variant.HeatingReturnSystem = systems.Find(s => s.PluginSystemType == PluginSystemTypes.HeatingReturn) ?? variant.HeatingReturnSystem;
                    variant.CoolingSupplySystem = systems.Find(s => s.PluginSystemType == PluginSystemTypes.CoolingSupply) ?? variant.CoolingSupplySystem;
                    variant.CoolingReturnSystem = systems.Find(s => s.PluginSystemType == PluginSystemTypes.CoolingReturn) ?? variant.CoolingReturnSystem;
                }
                VentilationService.InsertAirDevice(fanCoil, insertMode == InsertMode.AllVariants, null, systems.Find(s => s.PluginSystemType == PluginSystemTypes.Supply)?.ID);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>Opens the configurator's project of this CAD project and keeps the link it answers with.</summary>
        public virtual void CommandLinkToProjectView()
        {
            try
            {
                var link = new CADSelToolProjectLink();
                GetSelectionToolCADProjectLink(link);
                var answer = Configure<CADSelToolProjectLink>("projectlink&project=" + Uri.EscapeDataString(link.ProjectId ?? string.Empty), null);
                if (answer == null)
                    return;
                link.ProjectId = answer.ProjectId;
                link.ProjectExternalId = answer.ProjectExternalId;
                LinkSelectionToolProjectToCADProject(link);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>Designs the products of every space of the project.</summary>
        public virtual void CommandDesign(InsertProductsViewConfig viewConfig)
        {
            ImportProductsToSpaces(null, null, viewConfig);
        }

        /// <summary>
        /// The products of the project's spaces come from the configurator's design and are placed,
        /// updated, replaced or deleted as it says.
        /// </summary>
        public virtual void ImportProductsToSpaces(List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems, InsertProductsViewConfig config)
        {
            try
            {
                var project = SpaceService.ReadSpacesFromActiveProject();
                if (project == null || project.Floors.All(f => f.SpaceList.Count == 0))
                {
                    ShowMessage("The project has no spaces.");
                    return;
                }
                project.SpaceList.AddRange(project.Floors.SelectMany(f => f.SpaceList));

                var systems = (ventilationSystems ?? new List<BelviLixProjectSystem>()).Concat(pipingSystems ?? new List<BelviLixProjectSystem>()).ToList();
                ApplyProducts(project, Configure<SpaceProject>("design", project), config, systems);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// The selected rooms (spaces, or an outline drawn with lines) with their products go to the
        /// configurator; its answer is confirmed and carried out.
        /// </summary>
        public virtual void EditRoom(RoomSelectionType selType = RoomSelectionType.Space, double roomHeight = 0, InsertProductsViewConfig viewConfig = null, Func<List<ProductInstance>, object[]> systemsSelectionAllowanceFunc = null, bool singleOnly = true, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.Any, bool showErrorMessageForDisallowedShapes = false)
        {
            try
            {
                var project = SelectRooms(selType, roomHeight, singleOnly, allowedRoomShapes, showErrorMessageForDisallowedShapes);
                if (project == null)
                    return;

                List<BelviLixProjectSystem> systems = null;
                if (systemsSelectionAllowanceFunc != null)
                {
                    systems = VentilationSystemsSelection(systemsSelectionAllowanceFunc(project.SpaceList.SelectMany(s => s.ProductInstances).ToList()));
                    if (systems == null)
                        return;
                }
                ApplyProducts(project, Configure<SpaceProject>("room", project), viewConfig, systems);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        public virtual void ViewRoomAirDistribution(RoomSelectionType selType, double roomHeight, Func<List<ProductInstance>, object[]> systemsSelectionAllowanceFunc = null)
        {
            ViewRooms("airdistribution", selType, roomHeight);
        }

        public virtual void ViewRoom(RoomSelectionType selType, double roomHeight)
        {
            ViewRooms("roomview", selType, roomHeight);
        }

        public virtual void ViewRoomSound(RoomSelectionType selType, double roomHeight)
        {
            ViewRooms("sound", selType, roomHeight);
        }

        /// <summary>Shows the products of the space the user picks in the configurator.</summary>
        public virtual void ViewProduct()
        {
            ViewRooms("productview", RoomSelectionType.PolygonalSpace, 0);
        }

        public virtual void ViewProductSoundData()
        {
            ViewRooms("productsound", RoomSelectionType.PolygonalSpace, 0);
        }

        /// <summary>The settings the rooms (elements by unique id) have in common.</summary>
        public abstract RoomSettings GetRoomSettings(List<string> idList);

        /// <summary>The systems chosen for the products (values: show the dialog, the preselected system ids); null = cancelled.</summary>
        public abstract List<BelviLixProjectSystem> VentilationSystemsSelection(object[] values);

        public abstract bool LinkSelectionToolProjectToCADProject(CADSelToolProjectLink projectLinkInfo);

        public abstract bool GetSelectionToolCADProjectLink(CADSelToolProjectLink projectLinkInfo);

        /// <summary>The rooms of a command with their stored settings; null (after a message) when none is selected.</summary>
        protected SpaceProject SelectRooms(RoomSelectionType selType, double roomHeight, bool singleOnly = true, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.Any, bool showErrorMessageForDisallowedShapes = false)
        {
            if (selType == RoomSelectionType.Space)
                selType = RoomSelectionType.PolygonalSpace;
            else if (selType == RoomSelectionType.SystemBoundaryLines || selType == RoomSelectionType.FromModelElements)
                selType = RoomSelectionType.Rectangular;

            var project = SpaceService.SpaceSelection("Select spaces", singleOnly, selType, roomHeight, allowedRoomShapes, showErrorMessageForDisallowedShapes);
            if (project == null || project.SpaceList.Count == 0)
            {
                ShowMessage("No spaces selected.");
                return null;
            }
            var ids = project.SpaceList.Select(s => s.Id).Where(id => !string.IsNullOrEmpty(id)).ToList();
            project.RoomSettings = ids.Count > 0 ? GetRoomSettings(ids) : null;
            return project;
        }

        private void ViewRooms(string page, RoomSelectionType selType, double roomHeight)
        {
            try
            {
                var project = SelectRooms(selType, roomHeight);
                if (project != null)
                    Configure<SpaceProject>(page, project);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// Carries out the configurator's answer after the user confirmed it: each confirmed product
        /// instance is placed, updated, replaced or deleted in its space. Spaces and instances are matched
        /// to the rooms sent (by id), whose instances are the placed ones.
        /// </summary>
        protected void ApplyProducts(SpaceProject sent, SpaceProject answer, InsertProductsViewConfig viewConfig, List<BelviLixProjectSystem> systems)
        {
            if (answer == null || answer.SpaceList.Count == 0)
                return;
            if (!SpaceService.ShowInsertProductsView(answer, viewConfig, systems, PlatformSettings))
                return;

            for (int i = 0; i < answer.SpaceList.Count; i++)
            {
                var answerSpace = answer.SpaceList[i];
                var space = sent.SpaceList.Find(s => !string.IsNullOrEmpty(s.Id) && s.Id == answerSpace.Id)
                            ?? (i < sent.SpaceList.Count && string.IsNullOrEmpty(answerSpace.Id) ? sent.SpaceList[i] : answerSpace);

                foreach (var instance in answerSpace.ProductInstances.Where(p => p.CanExecuteOperation))
                {
                    var device = answer.AirDevices.Find(d => d.ID == instance.ProductId) ?? answer.AirDevices.Find(d => d.Variants.Exists(v => v?.ID == instance.VariantId));
                    var placed = space.ProductInstances.Find(p => !string.IsNullOrEmpty(p.Id) && p.Id == instance.Id);
                    switch (instance.Operation)
                    {
                        case ProductInstance.OperationType.Insert:
                            SpaceService.PlaceAirDevice(space, device, instance, VentilationService);
                            break;
                        case ProductInstance.OperationType.Update:
                            SpaceService.UpdateDevice((placed ?? instance) as AirDeviceInstance, instance as AirDeviceInstance, device, VentilationService, space);
                            break;
                        case ProductInstance.OperationType.Replace:
                            SpaceService.ReplaceDevice(space, placed ?? instance, instance, device, VentilationService);
                            break;
                        case ProductInstance.OperationType.Delete:
                            SpaceService.DeleteDevice(space, placed ?? instance);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the configurator on a page (the rooms given as the plug-in's model XML in a file beside the
        /// data file, named in the address) and reads its answer; null when cancelled or not of that kind.
        /// </summary>
        protected virtual T Configure<T>(string page, object input) where T : class
        {
            string address = CustomerData.WebApplicationUrl + "?cadLogin=true&page=" + page;
            if (input != null)
            {
                string inputFile = CustomerData.GetApplicationTempFilePath(CustomerData.SessionGuid + ".rooms");
                Directory.CreateDirectory(Path.GetDirectoryName(inputFile));
                using (var writer = new StreamWriter(inputFile))
                    new XmlSerializer(input.GetType()).Serialize(writer, input);
                address += "&rooms=" + Uri.EscapeDataString(inputFile);
            }

            var connector = new ConnectionModule.WebConnectorModule(null) { CustomerSpecificData = CustomerData };
            string selectionFile = connector.OpenConfigurator(address, CustomerData.SessionGuid + ".xml", false, out bool? done);
            if (done != true || selectionFile == null)
                return null;

            T answer;
            try
            {
                using (var reader = new StreamReader(selectionFile))
                    answer = new XmlSerializer(typeof(T)).Deserialize(reader) as T;
            }
            catch (InvalidOperationException)
            {
                return null;
            }

            // The product databases came into the session folder beside the selection.
            var devices = answer is SpaceProject project ? project.AirDevices : answer is AirDevice device ? new List<AirDevice> { device } : new List<AirDevice>();
            foreach (var airDevice in devices.Where(d => !string.IsNullOrEmpty(d.QpdFileName)))
                airDevice.QpdFileName = Path.Combine(Path.GetDirectoryName(selectionFile), airDevice.QpdFileName);
            return answer;
        }

        /// <summary>A message to the user.</summary>
        protected virtual void ShowMessage(string text)
        {
            System.Windows.MessageBox.Show(text, CustomerData.ApplicationName);
        }
    }
}
