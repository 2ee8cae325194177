/*
 * Drives the app through AppSession's text commands ("item list 1", "tap id", "push ...", "token
 * ...", "offline") and checks what the device prints back. Checks also cover the phone folder's
 * settings.json and hub-registrations.json and, through reflection, the private event fields that
 * hold handlers. Each test boots its own session, either on the AllBlocks data or on the sample
 * data, and can start from a given settings.json. Several tests rewrite the hub's data file
 * partway through and expect the change to appear on the next refresh or retry.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Android.StandIn;
using CalneTix.Core.Helpers;
using CalneTix.Core.ViewModels;
using Xunit;

namespace LanreRix.Tests
{
    /// <summary>
    /// The detail screen's jobs and the ones around it (consent, info, menu, push), driven through the
    /// device as a user drives them.
    /// </summary>
    public class DetailJobsTests
    {
        /// <summary>
        /// A settings.json where privacy consent is already given, so the pin layout shows on the
        /// detail screen without going through the consent screen first.
        /// </summary>
        private const string Consented = """{ "dataProtection_key": "True" }""";

        /// <summary>An arrival (LH 401) showing every non-departure block, a departure (LH 402, T2) the departure ones.</summary>
        private const string AllBlocks = """
        {
          "Airlines": [ { "Code": "LH", "Name": "Lufthansa", "SignUrl": "", "LogoUrl": "http://www.airport.example/lh.png",
                          "Phone": "+49 69 1", "Website": "http://www.lufthansa.example", "GroundService": "Vallezo Ground Services", "BaggageClaim": "+49 711 2" } ],
          "SecurityCheckpoints": [
            { "Terminal": "T1", "WaitTime": 0, "Status": "open", "Indicator": "open" },
            { "Terminal": "T2", "WaitTime": 1, "Status": "open", "Indicator": "open" },
            { "Terminal": "T3", "WaitTime": 7, "Status": "open", "Indicator": "open" } ],
          "AircraftImages": [ { "Airline": "LH", "AircraftType": "A320", "Url": "http://www.airport.example/a320.jpg" } ],
          "Content": {
            "ContentAdBanner": { "Advertisement": true, "Image": "http://www.airport.example/ad.jpg?mode=crop", "Text": "Ad text" },
            "ContentTextBlock": { "Header": "Text header", "Image": "http://www.airport.example/t.jpg?mode=crop", "Link": "http://www.airport.example/text", "LinkText": "Text link", "Text": "Text body" },
            "ContentTeaserBlock": { "Image": "http://www.airport.example/s.jpg?mode=crop", "Header": "Teaser header", "Text": "Teaser body", "LinkText": "Teaser link" },
            "ContentColumnsBlock": { "Header1": "Left header", "Image1": "http://www.airport.example/l.jpg?mode=crop", "Text1": "Left body", "LinkText1": "Left link", "Link1": "http://www.airport.example/left",
                                     "Header2": "Right header", "Image2": "http://www.airport.example/r.jpg?mode=crop", "Text2": "Right body", "LinkText2": "Right link", "Link2": "http://www.airport.example/right" },
            "ContentTextBlockAlternative": { "Header": "Alt header", "Text1": "Alt body 1", "Image": "http://www.airport.example/a.jpg?mode=crop", "Text2": "Alt body 2", "LinkText": "Alt link", "Link": "http://www.airport.example/alt" }
          },
          "Flights": [
            { "AmsId": 5001, "Airline": "LH", "Number": 401, "City": "Berlin", "Code": "BER", "Plan": 90, "Terminal": "T1", "Aircraft": "A320",
              "Blocks": [ "FlightsArrivalDetails", "FlightsPushActivation", "FlightsOperatingAirline", "AirlineAircraftImages", "ContentAdBanner",
                          "ContentTextBlock", "ContentTeaserBlock", "ContentColumnsBlock", "ContentTextBlockAlternative" ] },
            { "AmsId": 5002, "Direction": "departure", "Airline": "LH", "Number": 402, "City": "Paris", "Code": "CDG", "Plan": 100, "Terminal": "T2",
              "Aircraft": "A320", "Gate": "B1", "Checkin": "1-2", "Blocks": [ "FlightsDepartureDetails", "SecurityCheckpointsList", "FlightsGroundservice" ] }
          ]
        }
        """;

        /// <summary>
        /// AllBlocks has one arrival and one departure. The first list item on each tab opens that
        /// flight, and the assertions expect one fragment for each block it lists.
        /// </summary>
        [Fact]
        public void TappingAFlightShowsOneFragmentPerBlockAndAnErrorPanelWithRetryWhenTheHubLacksIt()
        {
            using var app = AppSession.Start(AllBlocks);

            var arrival = app.Run("item list 1");
            Assert.Contains("TextView#textViewOrigin \"Berlin\"", arrival);                  // FlightsArrivalDetails
            Assert.Contains("TextView#textViewFlightName \"LH 401\"", arrival);              // FlightsPushActivation
            Assert.Contains("Button#buttonAirlinePhone \"+49 69 1\"", arrival);              // FlightsOperatingAirline
            Assert.Contains("url=http://www.airport.example/a320.jpg", arrival);             // AirlineAircraftImages
            Assert.Contains("TextView#contentAdTextViewText \"Ad text\"", arrival);          // ContentAdBanner
            Assert.Contains("TextView#TextViewHeader \"Teaser header\"", arrival);           // ContentTeaserBlock
            Assert.Contains("TextView#TextViewHeader1 \"Left header\"", arrival);            // ContentColumnsBlock
            Assert.Contains("TextView#TextViewTextParagraphTwo \"Alt body 2\"", arrival);    // ContentTextBlockAlternative
            // Splitting on the id followed by a newline counts only link rows printed with no
            // details (no text and no color), and skips longer ids such as
            // LinearLayoutActionLinkLeft. Three such rows give four pieces, and 4 - 1 = 3.
            Assert.Equal(3, arrival.Split("LinearLayout#LinearLayoutActionLink\n").Length - 1); // + ContentTextBlock's link
            Assert.Contains("location: in use", arrival);

            // "location: in use" is printed only while some location listener is registered, so
            // going back must remove the detail screen's listener.
            Assert.DoesNotContain("location: in use", app.Run("back"));
            // Tab 0 is arrivals and tab 1 is departures (see the tab labels checked in the
            // info-panel test).
            app.Run("tab 1");
            var departure = app.Run("item list 1");
            Assert.Contains("TextView#TextViewDestinationName \"Paris\"", departure);       // FlightsDepartureDetails
            Assert.Contains("TextView#textViewTerminal2Security \"1 Min\"", departure);     // SecurityCheckpointsList
            Assert.Contains("TextView#textViewGroundServiceName \"Vallezo Ground Services\"", departure); // FlightsGroundservice

            // Renumbering AmsId 5002 to 5999 leaves the open screen asking for an id the hub no
            // longer knows. The refresh should then show the error panel and no fragment
            // container.
            File.WriteAllText(app.Hub.DataFile, AllBlocks.Replace("5002", "5999"));
            var missing = app.Run("tap buttonRefresh");
            Assert.Contains("LinearLayout#linearLayoutErrorDetails", missing);
            Assert.DoesNotContain("fragments_Layout", missing);
            // The file is restored before the retry, so the retry button must load the details
            // again and remove the error panel.
            File.WriteAllText(app.Hub.DataFile, AllBlocks);
            var retried = app.Run("tap buttonReloadDetails");
            Assert.Contains("TextView#TextViewDestinationName \"Paris\"", retried);
            Assert.DoesNotContain("linearLayoutErrorDetails", retried);

            // Left by the toolbar's back button, the screen's clock stops.
            var lastUpdated = Platform.Top.FindViewById<Android.Widget.TextView>(LanreRix.Droid.Resource.Id.textViewLastUpdated);
            // The label is taken before leaving the screen. After leaving, it is set to a marker
            // and the test waits 1.2 seconds; if any timer still wrote to it in that time, the
            // marker would be gone.
            Assert.StartsWith("== MainActivity ==", app.Run("tap backButton"));
            lastUpdated.Text = "left";
            Thread.Sleep(1200);
            Assert.Equal("left", lastUpdated.Text);
        }

        [Fact]
        public void SecurityBlockShowsEachCheckpointsWaitAndAlertWithTheFlightsTerminalHighlighted()
        {
            using var app = AppSession.Start(AllBlocks);
            app.Run("tab 1");

            // T2 is the flight's terminal, so its label carries both a color and a background.
            var open = app.Run("item list 1");   // LH 402 leaves from T2
            // The trailing newline proves no "bg=" follows the color, because Details prints the
            // background after the text color on the same line.
            Assert.Contains("TextView#textViewTerminal1 \"Terminal 1\" color=#00519C\n", open);
            Assert.Contains("TextView#textViewTerminal2 \"Terminal 2\" color=#F39200 bg=#00519C", open);
            // Wait 0 shows as German "no waiting" text. Wait 1 shows as "1 Min". The T3 checkpoint
            // fills the "Tourist" row with its 7.
            Assert.Contains("TextView#textViewTerminal1Security \"Keine Wartezeit\"", open);
            Assert.Contains("TextView#textViewTerminal2Security \"1 Min\"", open);
            Assert.Contains("TextView#textViewTerminalTouristSecurity \"7 Min\"", open);
            // All three checkpoints are open, so each shows the light blue alert image once; three
            // matches split the text into four parts.
            Assert.Equal(3, open.Split("img=alert_light_blue").Length - 1);

            // Each search string includes the wait time, so only T1 (wait 0) and T3 (wait 7)
            // change: T1 becomes closed and T3 inoperative with wait 0. T2 (wait 1) stays open.
            File.WriteAllText(app.Hub.DataFile, AllBlocks
                .Replace("\"WaitTime\": 0, \"Status\": \"open\", \"Indicator\": \"open\"", "\"WaitTime\": 0, \"Status\": \"closed\", \"Indicator\": \"closed\"")
                .Replace("\"WaitTime\": 7, \"Status\": \"open\", \"Indicator\": \"open\"", "\"WaitTime\": 0, \"Status\": \"inoperative\", \"Indicator\": \"inoperative\""));
            var changed = app.Run("tap buttonRefresh");
            // A closed checkpoint expects German "closed" text with the orange image. An
            // inoperative one expects "possible with restrictions" text with the grey image.
            Assert.Contains("TextView#textViewTerminal1Security \"geschlossen\"", changed);
            Assert.Contains("ImageView#textViewTerminal1QuickLane img=alert_orange", changed);
            Assert.Contains("TextView#textViewTerminalTouristSecurity \"mit Einschränkungen möglich\"", changed);
            Assert.Contains("ImageView#textViewTerminalTouristQuickLane img=alert_grey", changed);
        }

        [Fact]
        public void PinningAfterConsentPinsTheFlightEverywhereAndRegistersItsIdUnpinningUndoesIt()
        {
            // Sample data with consent already stored, so pinning is available right away.
            using var app = AppSession.Start(null, Consented);
            app.Run("tab 1");
            app.Run("item list 1");                                                  // LH 2302 (3001)
            // A field-like C# event has a private backing field with the same name. Reading that
            // field gives the delegate, or null when no handler is attached.
            var consentHandlers = typeof(FlightsViewModel).GetField("DataProtectionAccepted", BindingFlags.Instance | BindingFlags.NonPublic);
            app.Run("tap buttonRefresh");                                            // the refreshed blocks replace the old ones
            // After a refresh exactly one consent handler must remain. The replaced blocks must
            // detach theirs; otherwise each refresh would add one more.
            Assert.Single(((Delegate)consentHandlers.GetValue(ServiceContainer.Resolve<FlightsViewModel>())).GetInvocationList());
            // No token exists yet, so the hub stub rejects the empty handle. The app is expected
            // to keep the pin, show a toast instead of crashing, and write no registration.
            var refused = app.Run("tap linearLayoutPushHandling");                   // no token yet: the hub refuses, the app goes on and says so
            Assert.Contains("CheckBox#checkboxPinned [x]", refused);
            Assert.DoesNotContain("crash:", refused);
            Assert.Contains("toast:", refused);
            Assert.Empty(Registrations(app));

            app.Run("token abc");
            app.Run("back");
            app.Run("item list 3");                                                  // LX 1073 (3002)
            app.Run("tap linearLayoutPushHandling");
            // After a token exists, pinning a second flight must register the token with every
            // pinned id, including 3001, which was pinned while registration failed. Registrations
            // sorts the tags, so the array comparison does not depend on their order.
            Assert.Equal(new[] { "3001", "3002" }, Registrations(app).Single(r => r.Token == "abc").Tags);
            // The pinned flights are kept in settings as JSON with a FlightId property.
            Assert.Contains("\"FlightId\":3002", Setting(app, "pinned_key"));
            // The list row is found by its full printed text (airline code, number, two spaces,
            // airline name), and that row must show a pin image.
            Assert.Contains("img=pin_", app.Run("back").Split('\n').Single(l => l.Contains("\"LX 1073  Swiss\"")));
            Assert.Contains("\"LX 1073  Swiss\"", app.Run("tab 2"));

            app.Run("tab 1");
            app.Run("item list 3");
            Assert.Contains("[ ]", app.Run("tap checkboxPinned"));
            // Unpinning registers the same token again with only the remaining id, so the stored
            // tags shrink to one.
            Assert.Equal(new[] { "3001" }, Registrations(app).Single(r => r.Token == "abc").Tags);
            Assert.DoesNotContain("3002", Setting(app, "pinned_key"));
            Assert.DoesNotContain("img=pin_", app.Run("back").Split('\n').Single(l => l.Contains("\"LX 1073  Swiss\"")));
            Assert.DoesNotContain("LX 1073", app.Run("tab 2"));
            // Once the detail screens are closed, no consent handler may remain on the shared view
            // model; the backing field must be null, not an empty list.
            Assert.Null(consentHandlers.GetValue(ServiceContainer.Resolve<FlightsViewModel>()));   // the closed detail screens let go of the view model
        }

        [Fact]
        public void PrivacyConsentShowsThePolicyOfTheLanguageTogglesAndUnlocksThePinButton()
        {
            // Only the language is set, so consent is missing and the pin layout must stay hidden
            // until it is given.
            using var app = AppSession.Start(null, """{ "language_key": "EN" }""");
            app.Run("tab 1");
            var detail = app.Run("item list 1");
            Assert.DoesNotContain("linearLayoutPushHandling", detail);

            var policy = app.Run("tap linearLayoutDataProtection");
            // Render trims the final newline, so one is appended to the screen before matching.
            // The expected newline then proves the URL is not followed by " (page not found)",
            // which is printed when the asset file is missing.
            Assert.Contains("WebView#webViewDataProtection url=file:///android_asset/privacypolicy_en.html\n", policy + "\n");
            // The row with the capital-L id toggles the checkbox, and each change is written to
            // settings at once as "True" or "False".
            Assert.Contains("CheckBox#checkBoxDataProtection [x]", app.Run("tap LinearLayoutDataProtection"));
            Assert.Equal("True", Setting(app, "dataProtection_key"));
            Assert.Contains("CheckBox#checkBoxDataProtection [ ]", app.Run("tap checkBoxDataProtection"));
            Assert.Equal("False", Setting(app, "dataProtection_key"));
            // Consent is switched back on before leaving, so the detail screen below must now show
            // the pin layout.
            app.Run("tap checkBoxDataProtection");

            var unlocked = app.Run("back");
            Assert.Contains("LinearLayout#linearLayoutPushHandling", unlocked);
            Assert.DoesNotContain("linearLayoutDataProtection", unlocked);
        }

        [Fact]
        public void InfoPanelSlidesInAndOutSwitchesToEnglishAfterARestartAndOpensTheLegalNotice()
        {
            using var app = AppSession.Start();

            // The info button swaps the main content for the info panel, and a second tap swaps it
            // back.
            var info = app.Run("tap imageButtonInfo");
            Assert.Contains("LinearLayout#info_content", info);
            Assert.DoesNotContain("main_content", info);
            Assert.Contains("outside: VIEW http://www.airport-operator.example/das-unternehmen/impressum/", app.Run("tap linearLayoutRechtsHinweise"));
            // Choosing English only asks for a restart. The tab labels stay German until the app
            // starts again, while the setting is already saved.
            Assert.Contains("restart the app", app.Run("tap buttonEnglish"));
            app.Run("tap Ok");
            Assert.Equal("EN", Setting(app, "language_key"));

            var closed = app.Run("tap imageButtonInfo");
            Assert.Contains("LinearLayout#main_content", closed);
            Assert.DoesNotContain("info_content", closed);
            Assert.Contains("tab1=\"Abflug\"", closed);

            // Restart keeps the same phone folder, so the new app reads language EN and labels its
            // tabs in English, with arrivals selected.
            app.Restart();
            Assert.Contains("tab0=\"Arrival\"(selected) tab1=\"Departure\" tab2=\"My Flights\"", app.BootScreen);
        }

        [Fact]
        public void MenuShowsTheWebMenuKeepingAirportLinksInsideAndOpeningOthersOutside()
        {
            using var app = AppSession.Start();

            // With no language setting, the menu loads the German page.
            Assert.Contains("WebView#webView1 url=https://apps.airport.example/static/menu/de.aspx", app.Run("tap imageButtonMenu"));
            // A link on the airport's own host stays in the WebView. The next link, on another
            // host, must leave as a VIEW intent while the WebView keeps its last URL.
            var inside = app.Run("link webView1 https://apps.airport.example/parken");
            Assert.Contains("WebView#webView1 url=https://apps.airport.example/parken", inside);
            Assert.DoesNotContain("outside:", inside);
            var outside = app.Run("link webView1 https://www.bahn.example/fahrplan");
            Assert.Contains("outside: VIEW https://www.bahn.example/fahrplan", outside);
            Assert.Contains("WebView#webView1 url=https://apps.airport.example/parken", outside);
            Assert.DoesNotContain("menu_content", app.Run("tap imageButtonMenu"));
        }

        [Fact]
        public void ContactButtonsAndContentLinksLeaveTheAppAsCallAndViewIntents()
        {
            using var app = AppSession.Start(AllBlocks);
            // The alternative text block keeps its link text but loses its link, and the file is
            // changed before the detail screen is opened.
            File.WriteAllText(app.Hub.DataFile, AllBlocks.Replace(", \"Link\": \"http://www.airport.example/alt\"", ""));
            app.Run("item list 1");
            // Tapping a link row that has no link must give a toast instead of an intent.
            Assert.Contains("toast:", app.Run("tap LinearLayoutActionLink@2"));       // a link text without its link
            File.WriteAllText(app.Hub.DataFile, AllBlocks);
            // The full data is restored and the screen refreshed, so the same row now opens its
            // link.
            app.Run("tap buttonRefresh");

            Assert.Contains("outside: CALL tel:+49 69 1", app.Run("tap buttonAirlinePhone"));
            Assert.Contains("outside: VIEW http://www.lufthansa.example", app.Run("tap buttonWebsite"));
            Assert.Contains("outside: VIEW http://www.airport.example/left", app.Run("tap LinearLayoutActionLinkLeft"));
            Assert.Contains("outside: VIEW http://www.airport.example/alt", app.Run("tap LinearLayoutActionLink@2"));
            app.Run("back");
            app.Run("tab 1");
            app.Run("item list 1");
            // On the departure's screen the phone button dials the airline's BaggageClaim number,
            // not its Phone number.
            Assert.Contains("outside: CALL tel:+49 711 2", app.Run("tap buttonAirlinePhone"));   // ground service
        }

        [Fact]
        public void PushMessagePostsANotificationThatOpensTheFlightsDetails()
        {
            using var app = AppSession.Start();

            // The push names the flight by its AmsId and type. The posted notification lists the
            // app name as title and the message as text.
            app.Run("push ams=3002 flightType=2 message=Boarding");
            Assert.StartsWith("[0] \"Airport Vallezo\" \"Boarding\"", app.Run("notifications"));
            var opened = app.Run("open 0");
            Assert.StartsWith("== FlightDetailActivity ==", opened);
            Assert.Contains("TextView#TextViewDetailsFlightName \"LX 1073\"", opened);
            // A detail screen opened from a notification still leads back to the main screen.
            Assert.StartsWith("== MainActivity ==", app.Run("back"));

            // Closed, then opened anew from a notification: only the new main screen follows the network.
            app.Run("back");
            app.Run("push ams=3002 flightType=2 message=Gate");
            app.Run("open 0");
            var connectivity = Plugin.Connectivity.CrossConnectivity.Current;
            var handlers = (Delegate)connectivity.GetType().GetField("ConnectivityChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(connectivity);
            Assert.Single(handlers.GetInvocationList());
        }

        [Fact]
        public void NewPushTokenIsStoredAndRegisteredWithTheNotificationHub()
        {
            using var app = AppSession.Start();

            // While offline the hub stub throws for every call. The app must not crash, must still
            // save the token, and must register nothing.
            app.Run("offline");
            Assert.DoesNotContain("crash:", app.Run("token old"));                    // the hub is out of reach: kept for later
            Assert.Equal("old", Setting(app, "registrationId_key"));
            Assert.Empty(Registrations(app));

            app.Run("online");
            // Back online, the new token must both replace the stored one and be registered.
            // Assert.Single with a predicate expects exactly one matching registration.
            app.Run("token abc");

            Assert.Equal("abc", Setting(app, "registrationId_key"));
            Assert.Single(Registrations(app), r => r.Token == "abc");
        }

        /// <summary>
        /// Reads settings.json anew on each call and returns null when the key is absent. GetString
        /// throws if the stored value is a number or another non-string value.
        /// </summary>
        private static string Setting(AppSession app, string key)
        {
            using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(app.Folder, "settings.json")));
            return settings.RootElement.TryGetProperty(key, out var value) ? value.GetString() : null;
        }

        /// <summary>
        /// Returns each registration's token and its tags, sorted so tests can compare arrays. It
        /// does not filter by hub name, and it returns an empty array when no registration file has
        /// been written yet.
        /// </summary>
        private static (string Token, string[] Tags)[] Registrations(AppSession app)
        {
            var file = Path.Combine(app.Folder, "hub-registrations.json");
            if (!File.Exists(file))
            {
                return Array.Empty<(string, string[])>();
            }
            using var registrations = JsonDocument.Parse(File.ReadAllText(file));
            return registrations.RootElement.EnumerateArray()
                .Select(r => (r.GetProperty("PNSHandle").GetString(), r.GetProperty("Tags").EnumerateArray().Select(t => t.GetString()).OrderBy(t => t).ToArray()))
                .ToArray();
        }
    }
}
