namespace Domain.Realm
{
    /// <summary>
    /// Direction of a flight (ListItem.FlightType).
    /// </summary>
    public enum FlightType
    {
        /// <summary>
        /// Stored as int in persisted pins, so renumbering would misread saved pins.
        /// </summary>
        Arrival = 1,
        Departure = 2
    }
}
