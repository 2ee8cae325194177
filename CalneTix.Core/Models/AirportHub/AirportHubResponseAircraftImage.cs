/*
 * Describes one aircraft image returned by GetAircraftByAirlineAndAirCraftType in IWebService.
 */
namespace CalneTix.Core.AirportHub
{   public class AirportHubResponseAircraftImage
    { 
        public string Url { get; set; }
        public string Airline { get; set; }
        public string AircraftType { get; set; }
    }
}
