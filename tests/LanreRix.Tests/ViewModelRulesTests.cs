/*
 * Tests that check what the flight view model produces when it is built the way the Android app
 * builds it and loads the JSON served by TestHub. They cover day grouping, delayed-time display,
 * search, pinning and version notifications, busy and synced flags, paging, and translated texts.
 * Each test starts a hub, runs the app's start-up code and then drives the view model directly.
 * Rewriting the hub's data file between calls changes what later syncs receive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalneTix.Core.Helpers;
using CalneTix.Core.ViewModels;
using LanreRix.Droid.Converters;
using Newtonsoft.Json;
using Xunit;

namespace LanreRix.Tests
{
    /// <summary>
    /// The rules the flight lists rest on: the view model as the app registers it (Application.OnCreate),
    /// against the hub stand-in.
    /// </summary>
    public class ViewModelRulesTests
    {
        // Plan and Delay: minutes after the start of the current hour; 1440 more is the same time tomorrow.
        private const string Data = """
            {
              "Airlines": [ { "Code": "LH", "Name": "Lufthansa" }, { "Code": "LX", "Name": "Swiss" } ],
              "Flights": [
                { "AmsId": 1, "Airline": "LH", "Number": 11, "City": "Muenchen", "Code": "MUC", "Plan": 30, "Delay": 5 },
                { "AmsId": 2, "Airline": "LX", "Number": 22, "City": "Zuerich", "Code": "ZRH", "Plan": 31, "Delay": 70, "Version": 2 },
                { "AmsId": 3, "Airline": "ZZ", "Number": 33, "City": "Wien", "Code": "VIE", "Plan": 1470, "Delay": -11 },
                { "AmsId": 4, "Direction": "departure", "Airline": "LH", "Number": 44, "City": "Palma", "Code": "PMI", "Plan": 40 },
                { "AmsId": 5, "Direction": "departure", "Airline": "LX", "Number": 55, "City": "Rom", "Code": "FCO", "Plan": 41, "Delay": 70 }
              ]
            }
            """;

        /// <summary>
        /// Creates the application object without a native handle and runs its start-up so the
        /// container can resolve the view model. It then awaits the initial sync, so callers get
        /// lists that are already filled.
        /// </summary>
        private static async Task<FlightsViewModel> StartApp()
        {
            new LanreRix.Droid.Application(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            var viewModel = ServiceContainer.Resolve<FlightsViewModel>();
            await viewModel.ExecuteSyncInitsCommand();
            return viewModel;
        }

        [Fact]
        public async Task ArrivalsAreGroupedByDayWithTheCurrentTimeWhenItDiffersByMoreThanTenMinutes()
        {
            using var hub = TestHub.Start(Data);
            var viewModel = await StartApp();

            // With an initial load, flights 1 and 2 (Plan 30 and 31) fall under today's header and
            // flight 3 (Plan 1470 = 1440 + 30) under tomorrow's. That gives header, flight,
            // flight, header, flight.
            var rows = viewModel.GroupedArrivals.ToList();
            var today = DateTime.Today.ToString("dd.MM.yyyy");
            var tomorrow = DateTime.Today.AddDays(1).ToString("dd.MM.yyyy");
            Assert.Equal(new[] { 0, 1, 1, 0, 1 }, rows.Select(r => r.RowType));
            Assert.Equal(new[] { today, tomorrow }, rows.Where(r => r.RowType == 0).Select(r => r.HeaderDescription));
            // Flight 1 is late by only 5 minutes, which is within ten, so only the planned time is
            // shown.
            Assert.DoesNotContain("(", rows[1].FlightTime);
            // Rebuilds flight 2's planned time the same way Data defines it: today, plus the
            // current hour, plus 31 minutes.
            var plan = DateTime.Today.AddHours(DateTime.Now.Hour).AddMinutes(31);
            // With Delay 70 the shown time is, for example, "14:31 (15:41)" when the test runs
            // during the 14 o'clock hour.
            Assert.Equal(plan.ToString("HH:mm") + " (" + plan.AddMinutes(70).ToString("HH:mm") + ")", rows[2].FlightTime);
            // Flight 3 is 11 minutes early, so it differs by more than ten and also shows a second
            // time.
            Assert.EndsWith(")", rows[4].FlightTime);
            // Airline ZZ has no entry in Airlines, so the German fallback name is shown after the
            // airline code and flight number.
            Assert.Equal("ZZ 33  Unbekannte Fluglinie", rows[4].AirlineFlightNumber);
            Assert.Equal("LH 11  Lufthansa", rows[1].AirlineFlightNumber);
            // The departures table groups use the same rule: flight 5 has Plan 41 and Delay 70,
            // which is plan + 10 and plan + 80.
            var tableRow = viewModel.TableItemGroupDepartures.SelectMany(g => g.FlightItems).Single(r => r.FlightId == 5);
            Assert.Equal(plan.AddMinutes(10).ToString("HH:mm") + " (" + plan.AddMinutes(80).ToString("HH:mm") + ")", tableRow.FlightTime);
        }

        [Fact]
        public async Task SearchMatchesCityCodeAirlinePrefixAndFlightNumberWithUmlautsFolded()
        {
            using var hub = TestHub.Start(Data);
            var viewModel = await StartApp();

            // Each call replaces the arrivals list with the filtered result and returns only the
            // flight rows' ids, skipping the headers.
            Func<string, IEnumerable<long>> search = text =>
            {
                viewModel.LoadArrivalsBySearchCriteria(text);
                return viewModel.GroupedArrivals.Where(r => r.RowType == 1).Select(r => r.FlightId);
            };

            // "zür" finds "Zuerich", so ü and ue count as the same letters.
            Assert.Equal(new long[] { 2 }, search("zür"));
            Assert.Equal(new long[] { 1 }, search("muc"));
            Assert.Equal(new long[] { 1 }, search("Luft"));
            // "hansa" matches nothing, so airline names are matched from their start only.
            Assert.Empty(search("hansa"));
            Assert.Equal(new long[] { 3 }, search("ZZ 33"));
            // An empty search returns every arrival but none of the departures 4 and 5.
            Assert.Equal(new long[] { 1, 2, 3 }, search(""));
            viewModel.LoadDeparturesBySearchCriteria("pal");
            Assert.Equal(new long[] { 4 }, viewModel.GroupedDepartures.Where(r => r.RowType == 1).Select(r => r.FlightId));
        }

        [Fact]
        public async Task PinningKeepsTheFlightInSettingsAndMyFlightsAndMarksNewerVersions()
        {
            using var hub = TestHub.Start(Data);
            var viewModel = await StartApp();

            // Pins flight 2. Settings.PinnedFlights then holds it as JSON with the Version it had
            // when pinned, and it appears as the single flight row of the personal list.
            await viewModel.UpdatePinnedFlights(2, true, 1);

            var pinned = JsonConvert.DeserializeObject<List<PinnedFlightItem>>(Settings.PinnedFlights);
            Assert.Equal(2, pinned.Single().FlightId);
            Assert.Equal(2, pinned.Single().CurrentVersion);
            Assert.Equal(2, viewModel.GroupedPersonal.Single(r => r.RowType == 1).FlightId);
            Assert.True(viewModel.GroupedArrivals.Single(r => r.FlightId == 2).Pinned);

            // Changes only flight 2's Version from 2 to 3 and starts the app again, so the stored
            // pin now refers to an older version.
            File.WriteAllText(hub.DataFile, Data.Replace("\"Version\": 2", "\"Version\": 3"));
            viewModel = await StartApp();
            // The pinned flight with a newer version gets status 2 in both lists, while unpinned
            // flight 1 keeps 0.
            Assert.Equal(2, viewModel.GroupedArrivals.Single(r => r.FlightId == 2).NotificationStatus);
            Assert.Equal(2, viewModel.GroupedPersonal.Single(r => r.RowType == 1).NotificationStatus);
            Assert.Equal(0, viewModel.GroupedArrivals.Single(r => r.FlightId == 1).NotificationStatus);

            // UpdateNotification sets the status to the value it is given, here 1.
            await viewModel.UpdateNotification(2, 1);
            Assert.Equal(1, viewModel.GroupedArrivals.Single(r => r.FlightId == 2).NotificationStatus);

            // Unpinning removes the entry from settings, the personal list and the arrivals row.
            await viewModel.UpdatePinnedFlights(2, false, 1);
            Assert.Empty(JsonConvert.DeserializeObject<List<PinnedFlightItem>>(Settings.PinnedFlights));
            Assert.DoesNotContain(viewModel.GroupedPersonal, r => r.RowType == 1);
            Assert.False(viewModel.GroupedArrivals.Single(r => r.FlightId == 2).Pinned);
        }

        [Fact]
        public async Task SyncStaysBusyUntilEveryListIsLoadedAndIsNotReportedWhenTheHubFails()
        {
            using var hub = TestHub.Start(Data);
            new LanreRix.Droid.Application(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            var viewModel = ServiceContainer.Resolve<FlightsViewModel>();
            var busyWhileLoadingDepartures = new List<bool>();
            // Records IsBusy on every change to the departures list, to show the busy flag is
            // still set while departures load during the initial sync.
            viewModel.GroupedDepartures.CollectionChanged += (sender, e) => busyWhileLoadingDepartures.Add(viewModel.IsBusy);

            await viewModel.ExecuteSyncInitsCommand();
            Assert.True(viewModel.IsSynced);
            Assert.NotEmpty(busyWhileLoadingDepartures);
            Assert.All(busyWhileLoadingDepartures, Assert.True);

            // Pins a flight so the personal list has content before the data breaks.
            await viewModel.UpdatePinnedFlights(2, true, 1);
            // "{" is invalid JSON, so every later sync fails.
            File.WriteAllText(hub.DataFile, "{");
            // Each sync command, the single-list ones and the full one, must leave IsSynced false
            // after a failure. After the last one IsBusy must also be false again.
            await viewModel.ExecuteSyncArrivalsCommand();
            Assert.False(viewModel.IsSynced);
            await viewModel.ExecuteSyncDeparturesCommand();
            Assert.False(viewModel.IsSynced);
            await viewModel.ExecuteSyncPersonalsCommand();
            Assert.False(viewModel.IsSynced);
            await viewModel.ExecuteSyncInitsCommand();
            Assert.False(viewModel.IsSynced);
            Assert.False(viewModel.IsBusy);
        }

        /// <summary>
        /// Derived class that makes the view model's protected load-more command callable from the
        /// test. It is built directly instead of being resolved from the container.
        /// </summary>
        private sealed class LoadMoreProbe : FlightsViewModel
        {
            public LoadMoreProbe() : base("Android")
            {
            }

            public Task LoadMoreDepartures()
            {
                return ExecuteLoadMoreDeparturesCommand();
            }
        }

        [Fact]
        public async Task LoadingMoreDeparturesAfterAFailedFirstLoadAppendsTheNextPage()
        {
            // The hub starts with invalid JSON, so the first sync leaves departures empty.
            using var hub = TestHub.Start("{");
            new LanreRix.Droid.Application(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            var viewModel = new LoadMoreProbe();
            await viewModel.ExecuteSyncInitsCommand();
            Assert.Empty(viewModel.GroupedDepartures);

            // After the data is repaired, loading more must still append the next page to the
            // empty list.
            File.WriteAllText(hub.DataFile, """{ "Flights": [ { "AmsId": 1, "Direction": "departure", "Number": 1, "City": "Rom", "Plan": 30, "Repeat": 610 } ] }""");
            await viewModel.LoadMoreDepartures();

            // The expected result is one header followed by ten departure rows.
            Assert.Equal(new[] { 0 }.Concat(Enumerable.Repeat(1, 10)), viewModel.GroupedDepartures.Select(r => r.RowType));
        }

        [Fact]
        public void TextsFollowTheLanguage()
        {
            using var hub = TestHub.Start(Data);
            new LanreRix.Droid.Application(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            var viewModel = ServiceContainer.Resolve<FlightsViewModel>();

            // Translations are reloaded in place for the language code given, so the same key
            // gives the German text and then the English one.
            viewModel.LoadTranslations("DE");
            Assert.Equal("Ankunft", viewModel.Translations["Table_Header_Arrival"]);
            viewModel.LoadTranslations("EN");
            Assert.Equal("Arrival", viewModel.Translations["Table_Header_Arrival"]);

            // Status texts depend on the language, and "de" works like "DE". Statuses that are not
            // known fall back to the plan or schedule text.
            Assert.Equal("Verspätet", StatusConverter.ConvertStatus("delayed", "DE"));
            Assert.Equal("Annulliert", StatusConverter.ConvertStatus("cancelled", "de"));
            Assert.Equal("Plan", StatusConverter.ConvertStatus("unknown", "DE"));
            Assert.Equal("Schedule", StatusConverter.ConvertStatus("none", "EN"));
            Assert.Equal("Terminal 3", TerminalConverter.ConvertTerminal("T3"));
            // A null terminal gives an empty string rather than an exception.
            Assert.Equal("", TerminalConverter.ConvertTerminal(null));
        }
    }
}
