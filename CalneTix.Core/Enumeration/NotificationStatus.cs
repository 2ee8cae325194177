namespace CalneTix.Core.Enumeration
{
    /// <summary>
    /// Notification state of a list item as FlightsViewModel writes it: 2 is a pinned flight with a newer version.
    /// </summary>
    public enum NotificationStatus
    {
        Unselected = 0,
        Observing = 1,
        /// <summary>
        /// Set when a row's Version exceeds the pin's CurrentVersion, e.g. 5 &gt; 4.
        /// </summary>
        NotificationOnly = 2
    }
}
