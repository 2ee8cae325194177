using CalneTix.Core.AirportHub;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace CalneTix.Core.Interfaces
{
    /// <summary>
    /// Remote calls for flight, airline, checkpoint and menu data. Every member is asynchronous and
    /// returns the models from the AirportHub namespace. The list responses carry CurrentPage,
    /// TotalPages and ItemsPerPage, so a caller can keep paging until currentPage reaches
    /// TotalPages. The personal-status lookups take one preformatted string rather than a typed
    /// collection, so callers must build it in the documented shape themselves. Flight details are
    /// keyed by a long id, while list items expose an int AmsId.
    /// </summary>
    public interface IWebService
    {
        /// <summary>
        /// Loads the arrival flights for a given page-size.
        /// </summary>
        /// <param name="pageSize">The size of the next page.</param>
        /// <param name="currentPage">The number of the next page.</param>
        /// <returns>AirportHubResponseArrivalFlightList</returns>
        Task<AirportHubResponseArrivalFlightList> GetArrivalFlights(int pageSize, int currentPage);

        /// <summary>
        /// Loads the departure flights for a given page-size.
        /// </summary>
        /// <param name="pageSize">The size of the next page.</param>
        /// <param name="currentPage">The number of the next page.</param>
        /// <returns>AirportHubResponseDepartureFlightList</returns>
        Task<AirportHubResponseDepartureFlightList> GetDepartureFlights(int pageSize, int currentPage);

        /// <summary>
        /// Loads the flight details for one flight.
        /// </summary>
        /// <param name="id">Flight ID.</param>
        Task<AirportHubResponseFlightDetails> GetFlightDetails(long id);

        /// <summary>
        /// Loads the latest secutiry checkpoints.
        /// </summary>
        Task<List<AirportHubResponseSecurityCheckPoint>> GetSecurityCheckPoints();

        /// <summary>
        /// Loads the airlines.
        /// </summary>
        Task<List<AirportHubResponseAirline>> GetAirlines();

        /// <summary>
        /// Loads the active arrival flights that were set by a personal status.
        /// </summary>
        /// <param name="flightIdParameter">The expected paramters: flightIdParameters=[{42418, 1},{42419,2}]</param>
        /// <returns>A list of flights from the personal status settings that belong to the given set.</returns>
        Task<List<AirportHubFlightListPersonalData>> GetPersonalArrivalsByIds(string flightIdParameter);

        /// <summary>
        /// Loads the active departure flights that were set by a personal status.
        /// </summary>
        /// <param name="flightIdParameter">The expected paramters: flightIdParameters=[{42418, 1},{42419,2}]</param>
        /// <returns>A list of flights from the personal status settings that belong to the given set.</returns>
        Task<List<AirportHubFlightListPersonalData>> GetPersonalDeparturesByIds(string flightIdParameter);

        /// <summary>
        /// Returns the aircraft images for a given aircraft and airline combination.
        /// </summary>
        /// <param name="airlineCode">TAE</param>
        /// <param name="aircraftCode">12N</param>
        Task<List<AirportHubResponseAircraftImage>> GetAircraftByAirlineAndAirCraftType(string airlineCode, string aircraftCode);

         /// <summary>
        /// Retrieves the menu HTML that is also used for the MHTML-Site.
        /// </summary>
        /// <param name="language">representing the current language: de, en</param>
        Task<string> GetMenuHTML(String language);
    }
}
