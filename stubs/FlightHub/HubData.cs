// Stand-in for the flight hub server's data: the JSON data file (see sample-data.json) and the
// flights it describes, expanded to the shapes the app's AirportHubService reads.
// Times: a flight's Plan is in minutes after the start of the hour in which the file is read
// (the hub reads it on every request), Delay in minutes after Plan gives Current.
// Repeat N with Every M makes N flights: ids AmsId+i, flight numbers Number+i, Plan+i*M.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FlightHub
{
    public class HubData
    {
        #region File contents

        public List<JObject> Airlines { get; set; } = new List<JObject>();
        public List<JObject> SecurityCheckpoints { get; set; } = new List<JObject>();
        public List<JObject> AircraftImages { get; set; } = new List<JObject>();
        public Dictionary<string, JToken> Content { get; set; } = new Dictionary<string, JToken>();
        public Dictionary<string, List<string>> Blocks { get; set; } = new Dictionary<string, List<string>>();
        public List<FlightEntry> Flights { get; set; } = new List<FlightEntry>();

        #endregion

        public static HubData Read(string path)
        {
            return JsonConvert.DeserializeObject<HubData>(File.ReadAllText(path));
        }

        public static string Iso(DateTime time)
        {
            return time.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public JObject AirlineOf(string code)
        {
            return Airlines.FirstOrDefault(a => (string)a["Code"] == code);
        }

        public List<JObject> ImagesOf(string airline, string aircraft)
        {
            return AircraftImages.Where(i => (string)i["Airline"] == airline && (string)i["AircraftType"] == aircraft).ToList();
        }

        /// <summary>
        /// Every flight of the file, repeats expanded, with times relative to now.
        /// </summary>
        public List<HubFlight> Expand(DateTime now)
        {
            var hour = now.Date.AddHours(now.Hour);
            var result = new List<HubFlight>();
            foreach (var entry in Flights)
            {
                for (int i = 0; i < Math.Max(1, entry.Repeat); i++)
                {
                    result.Add(new HubFlight(entry, i, hour, now));
                }
            }
            return result;
        }
    }

    public class FlightEntry
    {
        public long AmsId { get; set; }
        public string Direction { get; set; } = "arrival";
        public string Airline { get; set; }
        public int Number { get; set; }
        public string City { get; set; }
        public string Code { get; set; }
        public int Plan { get; set; }
        public int Delay { get; set; }
        public string Status { get; set; } = "none";
        public string Terminal { get; set; }
        public string Aircraft { get; set; }
        public string Gate { get; set; }
        public string Checkin { get; set; }
        public string Belt { get; set; }
        public int Version { get; set; } = 1;
        public int Repeat { get; set; } = 1;
        public int Every { get; set; }
        public List<string> Blocks { get; set; }
    }

    public class HubFlight
    {
        public HubFlight(FlightEntry entry, int index, DateTime hour, DateTime now)
        {
            Entry = entry;
            Arrival = entry.Direction != "departure";
            Plan = hour.AddMinutes(entry.Plan + index * entry.Every);
            var current = Plan.AddMinutes(entry.Delay);
            var number = (entry.Number + index).ToString(CultureInfo.InvariantCulture);
            Json = new JObject
            {
                ["AmsId"] = entry.AmsId + index,
                ["Name"] = entry.Airline + " " + number,
                ["Airline"] = entry.Airline,
                ["Flight"] = new JObject { ["Number"] = number, ["Suffix"] = "" },
                ["Plan"] = HubData.Iso(Plan),
                ["Current"] = HubData.Iso(current),
                [EventOf(entry.Status)] = HubData.Iso(current),
                ["Status"] = entry.Status,
                [Arrival ? "Origin" : "Destination"] = new JObject { ["Name"] = entry.City, ["Code"] = entry.Code },
                ["Aircraft"] = entry.Aircraft,
                ["Terminal"] = entry.Terminal,
                ["Gate"] = entry.Gate,
                ["Checkin"] = entry.Checkin,
                ["Belt"] = entry.Belt,
                ["LastChange"] = HubData.Iso(hour),
                ["Version"] = entry.Version,
                ["Expired"] = current < now
            };
        }

        public FlightEntry Entry { get; }
        public bool Arrival { get; }
        public DateTime Plan { get; }
        public JObject Json { get; }
        public long Id => (long)Json["AmsId"];
        public bool Expired => (bool)Json["Expired"];

        /// <summary>
        /// The time field that the status fills besides Current (the detail screens name it).
        /// </summary>
        private static string EventOf(string status)
        {
            switch (status)
            {
                case "landed":
                    return "Touchdown";
                case "onblocks":
                case "arrived":
                case "baggage":
                case "baggagecomplete":
                case "endbaggage":
                    return "Onblocks";
                case "offblocks":
                    return "Offblocks";
                case "departed":
                case "enroute":
                    return "Takeoff";
                default:
                    return "Estimate";
            }
        }
    }
}
