namespace CalneTix.Core.Models
{
    /// <summary>
    /// Row type of a list item (ListItem.RowType): a date header or a flight.
    /// </summary>
    public enum FlightListAdapterDataType
    {
        /// <summary>
        /// Header rows from the Generate methods never assign RowType; only flight rows set Data.
        /// </summary>
        Separator = 0,
        Data = 1
    }
}
