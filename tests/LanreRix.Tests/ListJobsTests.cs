/*
 * Drives the app's main screen through an AppSession as a user would. Each test starts the app on
 * hub data plus a settings file, sends text commands such as tabs, taps, typing, scrolling or
 * going offline, and asserts on the text dump of the screen. The inline Data spreads three
 * arrivals and two departures over today and tomorrow, plus one arrival a day back. Pins writes
 * the pinned flights the app reads. Lists show a date header followed by that day's flight rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CalneTix.Core.Helpers;
using CalneTix.Core.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace LanreRix.Tests
{
    /// <summary>
    /// The main screen's jobs, driven through the device as a user drives them.
    /// </summary>
    public class ListJobsTests
    {
        // Plan: minutes after the start of the current hour (the app lists flights from an hour ago on).
        // Flight 6 lies a day back: only "My flights" can show it (fetched by id).
        private const string Data = """
            {
              "Airlines": [
                { "Code": "LH", "Name": "Lufthansa", "SignUrl": "http://img.example/lh.png" },
                { "Code": "EW", "Name": "Eurowings", "SignUrl": "http://img.example/ew.png" }
              ],
              "Flights": [
                { "AmsId": 1, "Airline": "LH", "Number": 10, "City": "Zuerich", "Code": "ZRH", "Plan": 5, "Delay": 25, "Status": "delayed", "Terminal": "T1" },
                { "AmsId": 2, "Airline": "ZZ", "Number": 20, "City": "München", "Code": "MUC", "Plan": 10, "Delay": 10, "Status": "landed", "Terminal": "T2" },
                { "AmsId": 3, "Airline": "EW", "Number": 30, "City": "Köln/Bonn", "Code": "CGN", "Plan": 1450, "Terminal": "T3" },
                { "AmsId": 4, "Direction": "departure", "Airline": "EW", "Number": 40, "City": "Palma", "Code": "PMI", "Plan": 20, "Delay": 15, "Status": "boarding", "Terminal": "T2" },
                { "AmsId": 5, "Direction": "departure", "Airline": "LH", "Number": 50, "City": "Wien", "Code": "VIE", "Plan": 1460, "Status": "cancelled", "Terminal": "T1" },
                { "AmsId": 6, "Airline": "LH", "Number": 60, "City": "Berlin", "Code": "BER", "Plan": -1435, "Terminal": "T1" }
              ]
            }
            """;

        /// <summary>
        /// This is valid JSON with no flights; a refresh against it lands on the retry panel.
        /// </summary>
        private const string NoFlights = """{ "Airlines": [], "Flights": [] }""";

        /// <summary>
        /// Date headers are matched in dd.MM.yyyy with the invariant culture, so the expected text
        /// does not depend on the machine's culture.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        private static readonly string Tomorrow = DateTime.Today.AddDays(1).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

        /// <summary>settings.json with these pins (id, 1 arrival / 2 departure, ValidUntil in days from now).</summary>
        private static string Pins(params (long Id, int Type, double Days)[] pins)
        {
            // Negative Days give pins whose ValidUntil has already passed, as the expiry test
            // needs.
            var items = pins.Select(p => new PinnedFlightItem { FlightId = p.Id, FlightType = p.Type, ValidUntil = DateTime.Now.AddDays(p.Days), CurrentVersion = 1 });
            // The pin list is serialized first and stored as a string value under pinned_key, so
            // the file holds JSON inside JSON; Pins((1, 1, 2)) pins arrival 1 for two more days.
            return JsonConvert.SerializeObject(new Dictionary<string, string> { ["pinned_key"] = JsonConvert.SerializeObject(items) });
        }

        [Fact]
        public void StartShowsTheSplashThenThreeTabsWithTheArrivals()
        {
            using var app = AppSession.Start();

            Assert.StartsWith("== StartScreenActivity ==", app.BootScreen);
            var main = app.BootScreen.Substring(app.BootScreen.IndexOf("== MainActivity =="));
            Assert.Contains("tab0=\"Ankunft\"(selected) tab1=\"Abflug\" tab2=\"Meine Flüge\"", main);
            Assert.Contains("\"LH 2117  Lufthansa\"", main);
        }

        [Fact]
        public void ArrivalsShowDateHeadersTimesOriginsAirlinesTerminalsStatusesAndPins()
        {
            using var app = AppSession.Start(Data, Pins((1, 1, 2)));

            var screen = app.Run("screen");

            // There are five rows: today's header, flights 1 and 2, tomorrow's header and flight
            // 3. Flight 6 lies a day back and the departures belong to the other tab.
            Assert.Contains("rows 0-4 of 5", screen);
            Assert.Contains($"[0] \"{Today}\"", screen);
            // Plan 5 and Delay 25 show as HH:05 with HH:30 in brackets, and the pin image marks
            // flight 1, pinned in the settings.
            Assert.Matches(@"(?m)^\s*\[1\] url=http://img.example/lh.png ""\d\d:05 \(\d\d:30\)  Zuerich"" ""LH 10  Lufthansa"" ""Terminal 1"" ""Verspätet"" img=pin_red$", screen);
            // Airline ZZ is missing from the airline list, so the row gets the fallback name. The
            // pattern expects only the plan time for this landed flight despite its Delay of 10.
            Assert.Matches(@"(?m)^\s*\[2\] url=\S+ ""\d\d:10  München"" ""ZZ 20  Unbekannte Fluglinie"" ""Terminal 2"" ""Gelandet""$", screen);
            Assert.Contains($"[3] \"{Tomorrow}\"", screen);
            // Plan 1450 is 24 hours 10 minutes after the hour's start, so flight 3 sits under
            // tomorrow's header at HH:10.
            Assert.Matches(@"(?m)^\s*\[4\] url=http://img.example/ew.png ""\d\d:10  Köln/Bonn"" ""EW 30  Eurowings"" ""Terminal 3"" ""Plan""$", screen);
        }

        [Fact]
        public void DeparturesShowDestinationsPerDayWithStatusesAndPins()
        {
            using var app = AppSession.Start(Data, Pins((4, 2, 2)));

            var screen = app.Run("tab 1");

            Assert.Contains("rows 0-3 of 4", screen);
            Assert.Contains($"[0] \"{Today}\"", screen);
            Assert.Matches(@"(?m)^\s*\[1\] url=http://img.example/ew.png ""\d\d:20 \(\d\d:35\)  Palma"" ""EW 40  Eurowings"" ""Terminal 2"" ""Boarding"" img=pin_red$", screen);
            Assert.Contains($"[2] \"{Tomorrow}\"", screen);
            // Plan 1460 puts flight 5 on tomorrow at HH:20.
            Assert.Matches(@"(?m)^\s*\[3\] url=http://img.example/lh.png ""\d\d:20  Wien"" ""LH 50  Lufthansa"" ""Terminal 1"" ""Annulliert""$", screen);
        }

        [Fact]
        public void MyFlightsShowThePinnedFlightsFetchedByIdWithTheirDirection()
        {
            using var app = AppSession.Start(Data);
            Assert.Contains("\"Keine persönlichen Flüge\"", app.Run("tab 2"));

            // This pins flight 6, an arrival a day back, and departure 4; the restart lets the app
            // pick up the rewritten settings.
            File.WriteAllText(Path.Combine(app.Folder, "settings.json"), Pins((6, 1, 2), (4, 2, 2)));
            app.Restart();
            var mine = app.Run("tab 2");

            // Flight 6 is outside the arrivals window, so only My flights, which asks the hub by
            // id, can show it. Downnavy marks an arrival and upnavy a departure.
            Assert.DoesNotContain("Berlin", app.BootScreen);
            Assert.Matches(@"(?m)""\d\d:05  Berlin"" ""LH 60  Lufthansa"" ""Terminal 1"" ""Plan"" img=downnavy$", mine);
            Assert.Matches(@"(?m)""\d\d:20 \(\d\d:35\)  Palma"" ""EW 40  Eurowings"" ""Terminal 2"" ""Boarding"" img=upnavy$", mine);
            Assert.DoesNotContain("Keine persönlichen Flüge", mine);
        }

        [Fact]
        public void SearchNarrowsByCityCodeAirlineAndFlightNumberPerTab()
        {
            using var app = AppSession.Start(Data);

            // Typing Zü finds Zuerich, so the search treats the umlaut and its ue spelling alike.
            var umlaut = app.Run("type searchViewFlights Zü");
            Assert.Contains("Zuerich", umlaut);
            Assert.DoesNotContain("München", umlaut);
            // Typing with no text clears the search and restores the full list; the test clears
            // between queries so each starts from all flights.
            var all = app.Run("type searchViewFlights");
            Assert.True(new[] { "Zuerich", "München", "Köln/Bonn" }.All(all.Contains), all);
            Assert.Equal(new[] { "Köln/Bonn" }, Cities(app.Run("type searchViewFlights CGN")));
            app.Run("type searchViewFlights");
            // Euro matches part of the airline name Eurowings.
            Assert.Equal(new[] { "Köln/Bonn" }, Cities(app.Run("type searchViewFlights Euro")));
            app.Run("type searchViewFlights");
            // ZZ 20 matches airline code and flight number together.
            Assert.Equal(new[] { "München" }, Cities(app.Run("type searchViewFlights ZZ 20")));

            app.Run("tab 1");
            Assert.Equal(new[] { "Palma" }, Cities(app.Run("type searchViewFlights Palm")));
        }

        private static string[] Cities(string screen)
        {
            // A flight row has two spaces before the city and a quote after it, so this picks out
            // cities shown as rows, checking only the cities in Data.
            return new[] { "Zuerich", "München", "Köln/Bonn", "Palma", "Wien" }.Where(c => screen.Contains("  " + c + "\"")).ToArray();
        }

        [Fact]
        public void RefreshByButtonPullAndRetryReloadsFromTheHub()
        {
            using var app = AppSession.Start(Data);
            // Backdating the arrivals' update time by 20 minutes lets the later status text show
            // that the reload reset it.
            ServiceContainer.Resolve<FlightsViewModel>().LastUpdatedArrivals = DateTime.Now.AddMinutes(-20);

            File.WriteAllText(app.Hub.DataFile, Data.Replace("Zuerich", "Genf"));
            Assert.Contains("Genf", app.Run("tap imageButtonPinned"));
            Thread.Sleep(2200);
            Assert.Contains("\"Letzte Aktualisierung vor einer Minute.\"", app.Run("screen"));

            File.WriteAllText(app.Hub.DataFile, NoFlights);
            // With no flights from the hub the list offers a retry and the earlier rows are gone.
            var error = app.Run("refresh list");
            Assert.Contains("\"Erneut versuchen\"", error);
            Assert.DoesNotContain("Genf", error);

            File.WriteAllText(app.Hub.DataFile, Data);
            Assert.Contains("Zuerich", app.Run("tap buttonRefresh"));
        }

        [Fact]
        public void StartWithoutAirlinesFromTheHubKeepsRunningAndARefreshLoadsThem()
        {
            // The replace sets Airlines to null and parks the airline array under an unused key,
            // keeping the JSON valid.
            using var app = AppSession.Start(Data.Replace("\"Airlines\": [", "\"Airlines\": null, \"Unused\": ["));

            Assert.DoesNotContain("crash", app.BootScreen);
            File.WriteAllText(app.Hub.DataFile, Data);
            Assert.Contains("\"LH 10  Lufthansa\"", app.Run("tap imageButtonPinned"));
        }

        [Fact]
        public void ScrollingToTheEndAppendsTheNextPage()
        {
            const string many = """
                { "Airlines": [ { "Code": "LH", "Name": "Lufthansa" } ],
                  "Flights": [ { "AmsId": 1, "Airline": "LH", "Number": 1000, "City": "Wien", "Code": "VIE", "Plan": 30, "Repeat": 610 },
                               { "AmsId": 5000, "Direction": "departure", "Airline": "LH", "Number": 5000, "City": "Rom", "Code": "FCO", "Plan": 30, "Repeat": 610 } ] }
                """;
            using var app = AppSession.Start(many);
            // The first page brings 600 of the 610 arrivals; with one date header that makes 601
            // rows.
            Assert.Contains("rows 0-9 of 601", app.BootScreen);

            // A page the hub fails to send is asked for again on the next scroll, on either list.
            File.WriteAllText(app.Hub.DataFile, "{");
            // Scrolling near the end asks for the next page while the data file is broken JSON, so
            // that request fails.
            app.Run("scroll list 595");
            File.WriteAllText(app.Hub.DataFile, many);
            app.Run("scroll list 596");
            // The last 10 flights are appended, giving 611 rows; LH 1600 is number 1000 plus 600,
            // the first flight of page two.
            var more = app.Run("scroll list 605");

            Assert.Contains("of 611", more);
            Assert.Contains("\"LH 1600  Lufthansa\"", more);

            app.Run("tab 1");
            app.Run("scroll list 1");
            File.WriteAllText(app.Hub.DataFile, "{");
            Assert.DoesNotContain("crash", app.Run("scroll list 595"));
            File.WriteAllText(app.Hub.DataFile, many);
            app.Run("scroll list 596");
            Assert.Contains("of 611", app.Run("scroll list 605"));
        }

        [Fact]
        public void LastUpdatedTextCountsMinutesAndTurnsRedAfterFifteen()
        {
            using var app = AppSession.Start(Data);
            var viewModel = ServiceContainer.Resolve<FlightsViewModel>();

            viewModel.LastUpdatedArrivals = DateTime.Now.AddMinutes(-5);
            Thread.Sleep(2200);
            var five = app.Run("screen");
            Assert.Matches(@"""Letzte Aktualisierung vor\s+5 Minuten""", five);
            Assert.DoesNotContain("#FF0000", five);

            viewModel.LastUpdatedArrivals = DateTime.Now.AddMinutes(-20);
            Thread.Sleep(2200);
            var twenty = app.Run("screen");
            Assert.Matches(@"""Letzte Aktualisierung vor\s+20 Minuten""", twenty);
            // Twenty minutes is past the fifteen-minute limit, so the status bar turns red.
            Assert.Contains("LinearLayout#linearLayoutStatusBar bg=#FF0000", twenty);
        }

        [Fact]
        public void OfflineShowsTheErrorPanelAndOnlineReloads()
        {
            using var app = AppSession.Start(Data);

            // Offline, the list is replaced by the error panel, and the departures tab offers a
            // retry as well.
            var offline = app.Run("offline");
            Assert.Contains("\"LEIDER KONNTEN KEINE DATEN ABGERUFEN WERDEN\"", offline);
            Assert.DoesNotContain("Zuerich", offline);
            Assert.Contains("\"Erneut versuchen\"", app.Run("tab 1"));

            // Renaming Palma shows that going online fetched fresh data instead of bringing back
            // the old rows.
            File.WriteAllText(app.Hub.DataFile, Data.Replace("Palma", "Mallorca"));
            var online = app.Run("online");
            Assert.Contains("Mallorca", online);
            Assert.DoesNotContain("KEINE DATEN", online);
        }

        [Fact]
        public void PinsThreeDaysPastTheirEndAreDroppedAtStart()
        {
            // Pin 1 ended 2.5 days ago and pin 4 ended 3.5 days ago, on either side of the
            // three-day limit.
            using var app = AppSession.Start(Data, Pins((1, 1, -2.5), (4, 2, -3.5)));

            var mine = app.Run("tab 2");

            Assert.Contains("Zuerich", mine);
            Assert.DoesNotContain("Palma", mine);
            // The dropped pin is also removed from the stored settings, leaving only flight 1.
            var settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(app.Folder, "settings.json")));
            Assert.Equal(new long[] { 1 }, JsonConvert.DeserializeObject<List<PinnedFlightItem>>(settings["pinned_key"]).Select(p => p.FlightId));
        }
    }
}
