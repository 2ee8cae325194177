// Stand-in for the flight hub server (api.flight-hub.example): answers the app's
// /Apps/DalteDor/... calls from a JSON data file read anew on every request. The device reaches
// it as its HTTP proxy; Kestrel answers the proxied absolute-form requests by their path.
// Start: dotnet run --project stubs/FlightHub -- --urls http://127.0.0.1:5080 [data.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FlightHub
{
    public static class HubServer
    {
        private const string Base = "/Apps/DalteDor";

        /// <summary>
        /// The sample data shipped beside the hub.
        /// </summary>
        public static string SampleFile => Path.Combine(AppContext.BaseDirectory, "sample-data.json");

        public static void Main(string[] args)
        {
            var dataFile = args.Where((a, i) => !a.StartsWith("-") && (i == 0 || !args[i - 1].StartsWith("-"))).FirstOrDefault();
            var builder = WebApplication.CreateBuilder(args);
            Map(builder.Build(), Path.GetFullPath(dataFile ?? SampleFile)).Run();
        }

        /// <summary>
        /// Starts the hub on the given URL (e.g. http://127.0.0.1:5080) serving the data file; dispose to stop.
        /// </summary>
        public static WebApplication Start(string url, string dataFile)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = Map(builder.Build(), Path.GetFullPath(dataFile));
            app.Start();
            return app;
        }

        private static WebApplication Map(WebApplication app, string dataFile)
        {
            app.MapGet(Base + "/Flights/GetArrivals", (HttpRequest r) => Json(List(dataFile, r, true)));
            app.MapGet(Base + "/Flights/GetDepartures", (HttpRequest r) => Json(List(dataFile, r, false)));
            app.MapGet(Base + "/Flights/Get/{id}", (long id) => Details(dataFile, id));
            app.MapGet(Base + "/Flights/GetMultiple/{ids}", (string ids) =>
            {
                var flights = HubData.Read(dataFile).Expand(DateTime.Now);
                return Json(ids.Split(',').Select(id => flights.FirstOrDefault(f => f.Id.ToString() == id.Trim()))
                    .Where(f => f != null).Select(f => f.Json));
            });
            app.MapGet(Base + "/SecurityCheckpoints/GetWaitTimes", () => Json(HubData.Read(dataFile).SecurityCheckpoints));
            app.MapGet(Base + "/Airlines/Get", () => Json(HubData.Read(dataFile).Airlines));
            app.MapGet(Base + "/Airlines/GetAircraftImages/{airline}/{aircraft}", (string airline, string aircraft) =>
                Json(HubData.Read(dataFile).ImagesOf(airline, aircraft)));
            return app;
        }

        #region Flights

        private static object List(string dataFile, HttpRequest request, bool arrivals)
        {
            var query = request.Query;
            var from = DateTime.TryParse(query["from"], out var f) ? f : DateTime.MinValue;
            var till = DateTime.TryParse(query["till"], out var t) ? t : DateTime.MaxValue;
            var expired = string.Equals(query["includeExpired"], "true", StringComparison.OrdinalIgnoreCase);
            var size = int.TryParse(query["pagesize"], out var s) && s > 0 ? s : 30;
            var page = int.TryParse(query["page"], out var p) && p > 0 ? p : 1;
            var flights = HubData.Read(dataFile).Expand(DateTime.Now)
                .Where(x => x.Arrival == arrivals && x.Plan >= from && x.Plan <= till && (expired || !x.Expired))
                .OrderBy(x => x.Plan).ThenBy(x => x.Id).ToList();
            return new
            {
                CurrentPage = page,
                TotalPages = Math.Max(1, (flights.Count + size - 1) / size),
                TotalItems = flights.Count,
                ItemsPerPage = size,
                Items = flights.Skip((page - 1) * size).Take(size).Select(x => x.Json)
            };
        }

        private static IResult Details(string dataFile, long id)
        {
            var data = HubData.Read(dataFile);
            var flight = data.Expand(DateTime.Now).FirstOrDefault(x => x.Id == id);
            if (flight == null)
            {
                return Results.NotFound();
            }
            var entry = flight.Entry;
            var blocks = entry.Blocks ?? data.Blocks.GetValueOrDefault(entry.Direction) ?? new();
            return Json(new
            {
                Airline = data.AirlineOf(entry.Airline) ?? new JObject { ["Code"] = entry.Airline },
                Flight = flight.Json,
                Blocks = blocks.Select(block => new { Id = block, Data = BlockData(data, entry, block) })
            });
        }

        /// <summary>
        /// What a block's fragment reads from its Data; null for blocks that read the flight itself.
        /// </summary>
        private static object BlockData(HubData data, FlightEntry entry, string block)
        {
            switch (block)
            {
                case "SecurityCheckpointsList":
                    return data.SecurityCheckpoints;
                case "AirlineAircraftImages":
                    var images = data.ImagesOf(entry.Airline, entry.Aircraft);
                    return images.Count > 0 ? images : null;
                default:
                    return data.Content.GetValueOrDefault(block);
            }
        }

        #endregion

        private static IResult Json(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json");
        }
    }
}
