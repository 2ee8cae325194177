/*
 * Describes one airline from the list returned by GetAirlines in IWebService, with contact,
 * check-in and terminal details. The flight details model repeats the same fields in its own
 * Airline type.
 */
using System.Collections.Generic;

namespace CalneTix.Core.AirportHub
{
    public class AirportHubResponseAirline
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
        /// Terminals entries are untyped objects, so any reader has to inspect or cast each element
        /// itself.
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
