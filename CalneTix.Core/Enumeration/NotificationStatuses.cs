namespace CalneTix.Core
{
    /// <summary>
    /// Notification state of a list item, as FlightsViewModel writes it (0, 1).
    /// </summary>
    public enum NotificationStatuses
    {
        /// <summary>
        /// Values match NotificationStatus 0 and 1, so int casts agree.
        /// </summary>
        Unselected = 0,
        Observing = 1
    }
}
