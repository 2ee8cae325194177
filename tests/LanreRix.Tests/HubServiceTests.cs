using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalneTix.Core;
using CalneTix.Core.AirportHub;
using CalneTix.Core.Services;
using Newtonsoft.Json;
using Xunit;

namespace LanreRix.Tests
{
    /// <summary>
    /// The app's flight-hub client (AirportHubService, the app's IWebService) against the hub stand-in.
    /// </summary>
    public class HubServiceTests
    {
        // Plan: minutes after the start of the current hour; the app asks for flights from an hour ago on.
        private const string Data = """
            {
              "Airlines": [ { "Code": "LH", "Name": "Lufthansa", "Phone": "+49 1", "Website": "http://lh.example", "GroundService": "Ground" } ],
              "SecurityCheckpoints": [ { "Terminal": "T1", "WaitTime": 7, "Status": "open" }, { "Terminal": "T2", "Status": "closed" }, { "Terminal": "T3", "Status": "inoperative" } ],
              "AircraftImages": [ { "Airline": "LH", "AircraftType": "A320", "Url": "http://img.example/1.jpg" } ],
              "Content": { "ContentColumnsBlock": { "Header1": "Bahn" } },
              "Blocks": { "departure": [ "FlightsDepartureDetails", "SecurityCheckpointsList", "AirlineAircraftImages", "ContentColumnsBlock" ] },
              "Flights": [
                { "AmsId": 1, "Airline": "LH", "Number": 10, "City": "Zürich", "Code": "ZRH", "Plan": 30, "Delay": 20, "Status": "delayed", "Terminal": "T1", "Aircraft": "A320" },
                { "AmsId": 2, "Direction": "departure", "Airline": "LH", "Number": 20, "City": "München", "Code": "MUC", "Plan": 1450, "Terminal": "T2", "Aircraft": "A320", "Gate": "A1" },
                { "AmsId": 3, "Direction": "departure", "Airline": "ZZ", "Number": 30, "City": "Wien", "Code": "VIE", "Plan": -180 },
                { "AmsId": 10, "Direction": "departure", "Airline": "LH", "Number": 100, "City": "Palma", "Code": "PMI", "Plan": 60, "Repeat": 3, "Every": 10 }
              ]
            }
            """;

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// service, which reaches the hub started inside that test.
        /// </summary>
        private readonly AirportHubService service = new AirportHubService();

        [Fact]
        public async Task SampleArrivalsFillASecondPageOverTodayAndTomorrow()
        {
            // With no data argument the hub serves a copy of the shipped sample file, which holds
            // enough arrivals to spill onto a second page.
            using var hub = TestHub.Start();

            var first = await service.GetArrivalFlights(30, 1);
            var second = await service.GetArrivalFlights(30, 2);

            // The first page holds 600 flights and the sample needs exactly two pages, so the
            // second page carries TotalItems minus 600.
            Assert.Equal(2, first.TotalPages);
            Assert.Equal(600, first.Items.Count);
            Assert.Equal(2, second.CurrentPage);
            Assert.Equal(first.TotalItems - 600, second.Items.Count);
            var all = first.Items.Concat(second.Items).ToList();
            // Pages must not overlap: the count of distinct AmsIds across both pages must equal
            // the item count.
            Assert.Equal(all.Count, all.Select(f => f.AmsId).Distinct().Count());
            var plans = all.Select(f => Convert.ToDateTime(f.Plan)).ToList();
            Assert.Equal(plans.OrderBy(p => p), plans);
            // The merged list is ordered by plan time and reaches into tomorrow, so paging runs
            // across the day boundary.
            Assert.Contains(plans, p => p.Date == DateTime.Today.AddDays(1));
            Assert.All(all, f => Assert.NotNull(f.Origin.Name));
        }

        [Fact]
        public async Task DeparturesAreThoseFromAnHourAgoInPlanOrder()
        {
            using var hub = TestHub.Start(Data);

            var departures = await service.GetDepartureFlights(30, 1);

            Assert.Equal(1, departures.TotalPages);
            // Repeat 3 on flight 10 yields ids 11 and 12 with numbers 101 and 102. Flight 1 is an
            // arrival, flight 3 at minus 180 minutes is before the hour-ago cutoff, and flight 2
            // at 1450 minutes comes last.
            Assert.Equal(new[] { 10, 11, 12, 2 }, departures.Items.Select(f => f.AmsId));
            Assert.Equal(new[] { "LH 100", "LH 101", "LH 102" }, departures.Items.Take(3).Select(f => f.Name));
            // Every 10 puts the repeats ten minutes apart, at minutes 60, 70 and 80.
            Assert.Equal(Convert.ToDateTime(departures.Items[0].Plan).AddMinutes(10), Convert.ToDateTime(departures.Items[1].Plan));
            // 1450 minutes after the start of the current hour is 24 hours 10 minutes on, which
            // falls on tomorrow at any hour.
            Assert.Equal(DateTime.Today.AddDays(1), Convert.ToDateTime(departures.Items[3].Plan).Date);
            Assert.Equal("München", departures.Items[3].Destination.Name);
        }

        [Fact]
        public async Task DetailsCarryTheirBlocksAndAnUnknownIdGivesNull()
        {
            using var hub = TestHub.Start(Data);

            var details = await service.GetFlightDetails(2);

            Assert.Equal("Lufthansa", details.Airline.Name);
            Assert.Equal("A1", details.Flight.Gate);
            Assert.Equal("MUC", details.Flight.Destination.Code);
            // The block ids follow the Blocks list for the flight's direction, in that order. Each
            // block's Data is raw JSON that the caller deserializes into the matching response
            // type.
            Assert.Equal(new[] { "FlightsDepartureDetails", "SecurityCheckpointsList", "AirlineAircraftImages", "ContentColumnsBlock" }, details.Blocks.Select(b => b.Id));
            var checkpoints = JsonConvert.DeserializeObject<List<AirportHubResponseSecurityCheckPoint>>(details.Blocks[1].Data.ToString());
            Assert.Equal(new[] { "open", "closed", "inoperative" }, checkpoints.Select(c => c.Status));
            var images = JsonConvert.DeserializeObject<List<AirportHubResponseAircraftImage>>(details.Blocks[2].Data.ToString());
            Assert.Equal("http://img.example/1.jpg", Assert.Single(images).Url);
            Assert.Equal("Bahn", JsonConvert.DeserializeObject<AirportHubResponseContentColumnsBlock>(details.Blocks[3].Data.ToString()).Header1);
            // An id the hub does not know yields null instead of throwing.
            Assert.Null(await service.GetFlightDetails(99));
        }

        [Fact]
        public async Task PinnedFlightsComeByIdWithTheirDirection()
        {
            using var hub = TestHub.Start(Data);

            // Ids go in as one comma-separated string; 99 matches no flight and is left out of the
            // result.
            var flights = await service.GetPersonalArrivalsByIds("1,2,99");

            Assert.Equal(new[] { 1, 2 }, flights.Select(f => f.AmsId));
            Assert.Equal("Zürich", flights[0].Origin.Name);
            Assert.Null(flights[0].Destination);
            // Current minus Plan equals flight 1's Delay of 20 minutes.
            Assert.Equal(20, (Convert.ToDateTime(flights[0].Current) - Convert.ToDateTime(flights[0].Plan)).TotalMinutes);
            Assert.Equal("München", flights[1].Destination.Name);
            Assert.Null(flights[1].Origin);
        }

        [Fact]
        public async Task WaitTimesAirlinesAndAircraftImagesComeFromTheDataFile()
        {
            using var hub = TestHub.Start(Data);

            var checkpoints = await service.GetSecurityCheckPoints();
            var airline = Assert.Single(await service.GetAirlines());
            var images = await service.GetAircraftByAirlineAndAirCraftType("LH", "A320");

            Assert.Equal(new[] { "T1", "T2", "T3" }, checkpoints.Select(c => c.Terminal));
            Assert.Equal(7, checkpoints[0].WaitTime);
            Assert.Equal(("LH", "+49 1", "http://lh.example", "Ground"), (airline.Code, airline.Phone, airline.Website, airline.GroundService));
            Assert.Equal("http://img.example/1.jpg", Assert.Single(images).Url);
            // Images are matched on both airline code and aircraft type; airline ZZ has none, so
            // the list is empty.
            Assert.Empty(await service.GetAircraftByAirlineAndAirCraftType("ZZ", "A320"));

            // The hub rereads its data file on each request, so the renamed airline only shows if
            // the next call goes back to the hub instead of reusing the earlier list.
            File.WriteAllText(hub.DataFile, Data.Replace("\"Lufthansa\"", "\"Lufthansa Cargo\""));
            Assert.Equal("Lufthansa Cargo", Assert.Single(await service.GetAirlines()).Name);
        }
    }
}
