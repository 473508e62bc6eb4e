using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Services
{
    /// <summary>How the rooms of a command are chosen.</summary>
    public enum RoomSelectionType
    {
        /// <summary>Elements drawn by the user (detail lines), handed over by the outline drawing.</summary>
        FromModelElements,
        /// <summary>A space picked in the model.</summary>
        Space,
        /// <summary>An outline of detail lines (room bounding lines) selected for the command.</summary>
        SystemBoundaryLines,
        /// <summary>MEP spaces picked in the model.</summary>
        PolygonalSpace,
        /// <summary>One room element given by the application.</summary>
        PolygonalRoom,
        /// <summary>An area drawn with lines, made into one space.</summary>
        Rectangular
    }

    /// <summary>The room shapes a command accepts.</summary>
    public enum SupportedRoomShapes
    {
        Polygon,
        All,
        Rectangle,
        Multiple,
        Rectangular,
        AllowedArea,
        Any,
        OnlyRectangular
    }

    /// <summary>
    /// The platform side of the room commands: reading the spaces of the model and placing, updating,
    /// replacing and deleting the products that the configurator put into them.
    /// </summary>
    public abstract class SpaceService
    {
        public abstract SpaceProject SpaceSelection(string prompt, bool singleOnly = false, RoomSelectionType selType = RoomSelectionType.PolygonalSpace, double roomHeight = 0, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.Rectangular, bool showErrorMessageForDisallowedShapes = false);

        public abstract SpaceProject ReadSpacesFromActiveProject();

        /// <summary>Places a new instance; returns the product code of its variant, empty on failure.</summary>
        public abstract string PlaceAirDevice(Space pluginSpace, AirDevice airDevice, ProductInstance productInstance, VentilationService ventilationService);

        public abstract string UpdateDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice, VentilationService ventilationService, Space space);

        public abstract string ReplaceDevice(Space space, ProductInstance origInstance, ProductInstance newInstance, AirDevice newDevice, VentilationService ventilationService);

        public abstract bool DeleteDevice(Space space, ProductInstance productInstance);

        /// <summary>Lets the user confirm the operations of the returned project; false = cancelled.</summary>
        public abstract bool ShowInsertProductsView(SpaceProject customerSpaceProject, object viewConfig = null, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null);
    }
}
