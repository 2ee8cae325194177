/*
 * Fetches flight lists, flight details, airlines, security checkpoint wait times, aircraft images
 * and menu markup with HTTP GET, and deserializes the JSON replies into the hub response types
 * with Json.NET. Every method opens its own HttpClient and awaits one request. On a non-OK status
 * each returns null, except GetAirlines, which returns an empty list. Only GetFlightDetails and
 * GetAirlines catch exceptions; in the others, network or parse failures reach the caller. The
 * arrival and departure list queries share ConvertDateTime for their start time. Hub paths are
 * appended to urlHub, while GetMenuHTML uses its own host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using CalneTix.Core.AirportHub;
using Newtonsoft.Json;
using CalneTix.Core.Interfaces;

namespace CalneTix.Core.Services
{
    /// <summary>
    /// Airport service
    /// </summary>
    public class AirportHubService : IWebService
    {
        /// <summary>
        /// Base address for every hub request. Each path starts with a slash and is concatenated
        /// directly, so this value must not end with one.
        /// </summary>
        private readonly string urlHub = "http://api.flight-hub.example";
        
        /// <summary>
        /// Convert date time the specific format for the airport hub.
        /// </summary>
        /// <returns>Probably formatted date</returns>
        private string ConvertDateTime()
        {
            // The query window starts one hour before the current local time, so it also covers
            // the past hour. AddHours rolls the date over, so 00:30:00 becomes 23:30:00 of the
            // previous day.
            DateTime dt = DateTime.Now.AddHours(-1);

            // Builds year-month-day, a literal T, then hour:minute:second, all zero-padded; for
            // example 9:05:03 becomes T09:05:03. No time-zone offset is appended, so the hub
            // receives local time as is.
            return dt.Year.ToString("0000") + "-" + dt.Month.ToString("00") + "-" + dt.Day.ToString("00") + "T" + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00");
        } 

        #region GetArrivalFlights
        /// <summary>
        /// Get arrival flights
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="currentPage"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<AirportHubResponseArrivalFlightList> GetArrivalFlights(int pageSize, int currentPage)
        {
            using (var client = new HttpClient())
            {
                // The pageSize argument is overwritten, so each request asks for 600 items
                // whatever the caller passes. currentPage is sent unchanged.
                pageSize = 600;
                // The query combines the start from ConvertDateTime, a fixed far-future end and
                // includeExpired=true, concatenated without URL encoding.
                var result = await client.GetAsync(new Uri(this.urlHub + "/Apps/DalteDor/Flights/GetArrivals?from=" + ConvertDateTime() + "&till=2055-01-01&includeExpired=true&pagesize=" + pageSize + "&page=" + currentPage));
                // Any non-OK status, including other 2xx codes, yields null. Callers must handle
                // null as well as exceptions from GetAsync, reading or parsing.
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null;
                }
                string jsonContent = await result.Content.ReadAsStringAsync();

                var responseObject = JsonConvert.DeserializeObject<AirportHubResponseArrivalFlightList>(jsonContent);

                return responseObject;
            }
        }
        #endregion

        #region GetDepartureFlights
        /// <summary>
        /// Get departure flights
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="currentPage"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<AirportHubResponseDepartureFlightList> GetDepartureFlights(int pageSize, int currentPage)
        {
            using (var client = new HttpClient())
            {
                pageSize = 600;
                // Same query shape as the arrivals request, with pageSize likewise forced to 600.
                var result = await client.GetAsync(new Uri(this.urlHub + "/Apps/DalteDor/Flights/GetDepartures?from=" + ConvertDateTime() + "&till=2055-01-01&includeExpired=true&pagesize=" + pageSize + "&page=" + currentPage));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null;
                }
                
                // Response to json string
                string jsonContent = await result.Content.ReadAsStringAsync();

                var responseObject = JsonConvert.DeserializeObject<AirportHubResponseDepartureFlightList>(jsonContent);

                return responseObject;
            }
        }
        #endregion

        #region GetFlightDetails
        public async System.Threading.Tasks.Task<AirportHubResponseFlightDetails> GetFlightDetails(long id)
        {
            using (var client = new HttpClient())
            {
                // Request and parse failures are swallowed here, so null stands for both a non-OK
                // status and an exception.
                try
                {
                    // The numeric id becomes the last path segment.
                    var result = await client.GetAsync(new Uri(this.urlHub + "/Apps/DalteDor/Flights/Get/" + id.ToString()));
                    if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return null;
                    }
                    
                    // Response to json string
                    string jsonContent = await result.Content.ReadAsStringAsync();

                    var responseObject = JsonConvert.DeserializeObject<AirportHubResponseFlightDetails>(jsonContent);

                    return responseObject;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        #endregion

        #region GetSecurityCheckPoints
        /// <summary>
        /// Get security checkpoints
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<AirportHubResponseSecurityCheckPoint>> GetSecurityCheckPoints()
        {
            using (var client = new HttpClient())
            {
                // There is no try block here: network and parse exceptions propagate to the
                // caller.
                var result = await client.GetAsync(new Uri(this.urlHub + "/Apps/DalteDor/SecurityCheckpoints/GetWaitTimes"));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null;
                }
                
                // Response to json string
                string jsonContent = await result.Content.ReadAsStringAsync();

                var responseObject = JsonConvert.DeserializeObject<List<AirportHubResponseSecurityCheckPoint>>(jsonContent);

                return responseObject;
            }
        }
        #endregion

        #region GetAirlines
        /// <summary>
        /// A non-OK status or any exception yields an empty list, so callers cannot tell an error
        /// from a reply that lists no airlines.
        /// </summary>
        public async System.Threading.Tasks.Task<List<AirportHubResponseAirline>> GetAirlines()
        {
            using (var client = new HttpClient())
            {
                try
                {
                    var result = await client.GetAsync(new Uri(this.urlHub + "/Apps/DalteDor/Airlines/Get/"));
                    if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return new List<AirportHubResponseAirline>(); 
                    }
                    
                    // Response to json string
                    string jsonContent = await result.Content.ReadAsStringAsync();

                    var responseObject = JsonConvert.DeserializeObject<List<AirportHubResponseAirline>>(jsonContent);

                    return responseObject;
                }
                catch (Exception)
                {
                    return new List<AirportHubResponseAirline>();
                }
            }
        }
        #endregion

        #region GetPersonalArrivalsByIds
        /// <summary>
        /// Get personal arrivals by ids
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<AirportHubFlightListPersonalData>> GetPersonalArrivalsByIds(string flightIdParameter)
        {
            using (var client = new HttpClient())
            {
                // flightIdParameter is appended to the path as given. The caller must format the
                // id list, and nothing here escapes it.
                var result = await client.GetAsync(new Uri(this.urlHub + "/Apps/DalteDor/Flights/GetMultiple/" + flightIdParameter));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null;
                }
                
                // Response to json string
                string jsonContent = await result.Content.ReadAsStringAsync();

                var responseObject = JsonConvert.DeserializeObject<List<AirportHubFlightListPersonalData>>(jsonContent);

                return responseObject;
            }
        }
        #endregion

        #region GetPersonalDeparturesByIds
        /// <summary>
        /// Get personal departures by ids
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<AirportHubFlightListPersonalData>> GetPersonalDeparturesByIds(string flightIdParameter)
        {
            using (var client = new HttpClient())
            {
                // Requests the same GetMultiple path as GetPersonalArrivalsByIds, so the result
                // depends only on the ids passed in.
                var result = await client.GetAsync(new Uri(this.urlHub + "/Apps/DalteDor/Flights/GetMultiple/" + flightIdParameter));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null;
                }
                
                // Response to json string
                string jsonContent = await result.Content.ReadAsStringAsync();

                var responseObject = JsonConvert.DeserializeObject<List<AirportHubFlightListPersonalData>>(jsonContent);

                return responseObject;
            }
        }
        #endregion

        #region GetAircraftByAirlineAndAirCraftType
        /// <summary>
        /// Get aircraft by airline and aircraft code
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<AirportHubResponseAircraftImage>> GetAircraftByAirlineAndAirCraftType(string airlineCode, string aircraftCode)
        {
            using (var client = new HttpClient())
            {
                // Both codes become path segments without escaping. A null code concatenates as an
                // empty segment.
                var result = await client.GetAsync(new Uri(this.urlHub + "/Apps/DalteDor/Airlines/GetAircraftImages/" + airlineCode + "/" + aircraftCode));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null; 
                }
                
                // Response to json string
                string jsonContent = await result.Content.ReadAsStringAsync();

                var responseObject = JsonConvert.DeserializeObject<List<AirportHubResponseAircraftImage>>(jsonContent);

                return responseObject;
            }
        }
        #endregion

        public async System.Threading.Tasks.Task<string> GetMenuHTML(string language)
        {
            using (var client = new HttpClient())
            {
                // The menu comes from a separate host, one page per language; "DE" requests
                // de.aspx. language must not be null, because ToLower is called on it.
                var result = await client.GetAsync(new Uri("https://apps.airport-portal.example/static/app-menu/" + language.ToLower() + ".aspx"));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null;
                }

                // The body is returned as raw text, without any parsing.
                return await result.Content.ReadAsStringAsync(); 
            }
        }
    }
}
