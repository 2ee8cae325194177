/*
 * Models one page of departure flights returned by GetDepartureFlights, with the same paging
 * counters as the arrival page. Destination, Via and Flight are defined here but are also used by
 * the arrival and personal-status flight models. Changing them therefore affects all three.
 */
using System;
using System.Collections.Generic;

namespace CalneTix.Core.AirportHub
{
    public class AirportHubResponseDepartureFlightList
    {
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
        public int TotalItems { get; set; }
        public int ItemsPerPage { get; set; }
        public List<AirportHubFlightListDepartureData> Items { get; set; }
    }

    /// <summary>
    /// One departing flight. In place of the arrival record's Touchdown, Onblocks, Origin and Belt,
    /// it carries Offblocks, Takeoff, Destination, Checkin and Gate.
    /// </summary>
    public class AirportHubFlightListDepartureData
    {
        public string Current { get; set; }
        public string Estimate { get; set; }
        public string Offblocks { get; set; }
        public string Takeoff { get; set; }
        public string Status { get; set; }
        public Destination Destination { get; set; }
        public Via Via { get; set; }
        public string Checkin { get; set; }
        public string Gate { get; set; }
        public string LastChange { get; set; }
        public int AmsId { get; set; }
        public string Name { get; set; }
        public string Airline { get; set; }
        public Flight Flight { get; set; }
        public string Plan { get; set; }
        public string Aircraft { get; set; }
        public string Terminal { get; set; }
        public int Version { get; set; }
        public bool Expired { get; set; }
    }

    public class Destination
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class Via
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// Shared by all three list models. The details model uses its own FlightNumberDetails type,
    /// which has the same two fields.
    /// </summary>
    public class Flight
    {
        public string Number { get; set; }
        public string Suffix { get; set; }
    }
}
