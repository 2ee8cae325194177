using System;

namespace CalneTix.Core.Helpers
{
    /// <summary>
    /// Plain data holder with no checks of its own; IsDirtyVersion, NewVersion and CurrentVersion
    /// are not kept in step here, so whoever updates one updates the others.
    /// </summary>
    public class PinnedFlightItem
    {
        /// <summary>
        /// Flight id of the pinned item
        /// </summary>
        public long FlightId { get; set; }

        /// <summary>
        /// Valid until of the flight item
        /// </summary>
        public DateTime ValidUntil { get; set; }

        /// <summary>
        /// Current version of data in hockey app
        /// </summary>
        public int CurrentVersion { get; set; }

        /// <summary>
        /// Flighttype (0 -> inbound, 1 -> outbound
        /// </summary>
        public int FlightType { get; set; }

        /// <summary>
        /// This flight has a new vesion in the blob. No longer availalbe via hub/
        /// </summary>
        public bool IsDirtyVersion { get; set; }

        /// <summary>
        /// Version in the blob
        /// </summary>
        public int NewVersion { get; set; }
    }
}
