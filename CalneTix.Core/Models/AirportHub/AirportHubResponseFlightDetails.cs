/*
 * Models the response of GetFlightDetails for one flight: the airline record, the flight itself
 * and a list of extra blocks. The file defines its own copies of the airline, destination, origin,
 * via and flight-number types instead of reusing the list models. A change to one set of types
 * therefore does not carry over to the other.
 */
using System;
using System.Collections.Generic;

namespace CalneTix.Core.AirportHub
{
    public class AirportHubResponseFlightDetails
    {
        public Airline Airline { get; set; }
        public FlightWithDetails Flight { get; set; }
        public List<Block> Blocks { get; set; }
    }



    /// <summary>
    /// Data is typed object, so its shape is not fixed here. Id and DataSource are the typed fields
    /// a reader has for deciding how to interpret it.
    /// </summary>
    public class Block
    {
        public string Id { get; set; }
        public object Data { get; set; }
        public string DataSource { get; set; }
    }



    /// <summary>
    /// Combines the fields of the arrival and departure records, including Touchdown and Onblocks
    /// as well as Offblocks, Takeoff, Checkin and Gate. This lets one type describe a flight in
    /// either direction.
    /// </summary>
    public class FlightWithDetails
    {
        public string Current { get; set; }
        public string Estimate { get; set; }
        public string Touchdown { get; set; }
        public string Offblocks { get; set; }
        public string Onblocks { get; set; }
        public string Takeoff { get; set; }
        public string Status { get; set; }
        public DestinationDetails Destination { get; set; }
        public ViaDetails Via { get; set; }
        public string Checkin { get; set; }
        public string Gate { get; set; }
        public string LastChange { get; set; }
        public int AmsId { get; set; }
        public string Name { get; set; }
        public string Airline { get; set; }
        public FlightNumberDetails Flight { get; set; }
        public string Plan { get; set; }
        public string Aircraft { get; set; }
        public string Terminal { get; set; }
        public int Version { get; set; }
        public bool Expired { get; set; }
        public OriginDetails Origin { get; set; }
    }

    public class DestinationDetails
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
    public class OriginDetails
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class ViaDetails
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class FlightNumberDetails
    {
        public string Number { get; set; }
        public string Suffix { get; set; }
    }

    /// <summary>
    /// Has the same fields as AirportHubResponseAirline but is a separate type, so values must be
    /// copied field by field to move between the two.
    /// </summary>
    public class Airline
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string LogoUrl { get; set; }
        public string SignUrl { get; set; }
        public string Code { get; set; }
        public string Phone { get; set; }
        public string Website { get; set; }
        public string DefaultTerminal { get; set; }
        /// <summary>
        /// Entries are untyped objects, as in AirportHubResponseAirline.
        /// </summary>
        public List<object> Terminals { get; set; }
        public bool LateNightCheckin { get; set; }
        public string LateNightCheckinInfo { get; set; }
        public string OnlineCheckin { get; set; }
        public string GroundService { get; set; }
        public string BaggageClaim { get; set; }
        public string CreateDate { get; set; }
        public string UpdateDate { get; set; }
    }


}
