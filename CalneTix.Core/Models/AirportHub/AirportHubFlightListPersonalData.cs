/*
 * Holds one flight returned by GetPersonalArrivalsByIds or GetPersonalDeparturesByIds in
 * IWebService. Because one type serves both directions, it carries the departure fields
 * (Offblocks, Takeoff, Destination, Checkin, Gate) and also the arrival fields (Touchdown,
 * Onblocks, Origin, Belt). It reuses the Destination, Via, Flight and Origin types from the
 * flight-list models.
 */
using System;

namespace CalneTix.Core.AirportHub
{
    public class AirportHubFlightListPersonalData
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
        /// <summary>
        /// Unlike the other time fields, this one is typed object, so callers must check its
        /// runtime type before treating it as a time string.
        /// </summary>
        public object Touchdown { get; set; }
        public string Onblocks { get; set; }
        public Origin Origin { get; set; }
        public string Belt { get; set; }
    }
}
