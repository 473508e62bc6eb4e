using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// The design settings of a room (stored on the room's elements): heights in mm, the highest air
    /// velocity in the occupied zone (m/s) and sound level (dB(A)).
    /// </summary>
    public class RoomSettings
    {
        public double RoomHeight { get; set; }
        public double OccupiedZoneHeight { get; set; } = 1800;
        public double MaxAirVelocity { get; set; } = 0.25;
        public double MaxSoundLevel { get; set; } = 35;

        /// <summary>
        /// The settings common to all the given rooms: a value on which every room agrees is kept, a
        /// value on which they differ falls back to this instance's. No rooms give this instance.
        /// </summary>
        public RoomSettings Validate(List<RoomSettings> roomSettingsList)
        {
            var settings = roomSettingsList?.Where(s => s != null).ToList() ?? new List<RoomSettings>();
            if (settings.Count == 0)
                return this;

            return new RoomSettings
            {
                RoomHeight = Common(settings, s => s.RoomHeight, RoomHeight),
                OccupiedZoneHeight = Common(settings, s => s.OccupiedZoneHeight, OccupiedZoneHeight),
                MaxAirVelocity = Common(settings, s => s.MaxAirVelocity, MaxAirVelocity),
                MaxSoundLevel = Common(settings, s => s.MaxSoundLevel, MaxSoundLevel)
            };
        }

        private static double Common(List<RoomSettings> settings, Func<RoomSettings, double> value, double fallback)
        {
            double first = value(settings[0]);
            return settings.All(s => value(s).Equals(first)) ? first : fallback;
        }
    }
}
