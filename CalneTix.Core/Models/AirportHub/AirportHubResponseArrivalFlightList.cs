/*
 * Models one page of arrival flights returned by GetArrivalFlights in IWebService. The paging
 * counters place the page within the whole result, and Items holds the flights on that page.
 * Origin, defined here, is also used by the personal-status flight model.
 */
using System;
using System.Collections.Generic;

namespace CalneTix.Core.AirportHub
{
    public class AirportHubResponseArrivalFlightList
    {
        /// <summary>
        /// A caller can compare CurrentPage with TotalPages to decide whether to request another
        /// page. It then passes the next number as currentPage to GetArrivalFlights.
        /// </summary>
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
        public int TotalItems { get; set; }
        public int ItemsPerPage { get; set; }
        public List<AirportHubFlightListArrivalData> Items { get; set; }
    }

    /// <summary>
    /// One arriving flight. Times such as Estimate, Touchdown and Onblocks are kept as strings, so
    /// any parsing into dates happens in the caller.
    /// </summary>
    public class AirportHubFlightListArrivalData
    {
        public string Current { get; set; }
        public string Estimate { get; set; }
        public string Touchdown { get; set; }
        public string Onblocks { get; set; }
        public string Status { get; set; }
        public Origin Origin { get; set; }
        public Via Via { get; set; }
        public string Belt { get; set; }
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


    public class Origin
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }

}
