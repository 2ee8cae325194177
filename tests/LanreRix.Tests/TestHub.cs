using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using FlightHub;
using Microsoft.AspNetCore.Builder;

namespace LanreRix.Tests
{
    /// <summary>
    /// Starts the flight-hub stand-in inside the test process on a free 127.0.0.1 port, routes every
    /// HttpClient through it (HttpClient.DefaultProxy), and gives the test a fresh settings file
    /// (CrossSettings.FilePath). Dispose stops the hub and deletes the test's files.
    /// <code>
    /// using var hub = TestHub.Start();               // a copy of the shipped sample data
    /// using var hub = TestHub.Start("{ \"Flights\": [ ... ] }");   // JSON text, or a data file's path
    /// File.WriteAllText(hub.DataFile, ...);         // the hub reads it anew on every request
    /// </code>
    /// </summary>
    public sealed class TestHub : IDisposable
    {
        private readonly WebApplication app;
        private readonly string folder;

        private TestHub(string data)
        {
            // Each hub gets a unique folder, so data and settings files of different tests never
            // share a path.
            folder = Path.Combine(Path.GetTempPath(), "lanrerix-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DataFile = Path.Combine(folder, "data.json");
            // Null or an existing path is copied, so edits never touch the shipped sample;
            // anything else is taken as JSON text.
            if (data == null || File.Exists(data))
            {
                File.Copy(data ?? HubServer.SampleFile, DataFile);
            }
            else
            {
                File.WriteAllText(DataFile, data);
            }
            SettingsFile = Path.Combine(folder, "settings.json");
            // Set before the app starts, so its settings land in this folder.
            Plugin.Settings.CrossSettings.FilePath = SettingsFile;
            // Port 0 lets the OS pick a free port, and the chosen address is read back from
            // app.Urls.
            app = HubServer.Start("http://127.0.0.1:0", DataFile);
            Url = app.Urls.First();
            // This is process-wide: every HttpClient without its own proxy sends its requests to
            // the hub, whatever host it names.
            HttpClient.DefaultProxy = new WebProxy(Url);
        }

        /// <summary>The hub's address, e.g. http://127.0.0.1:41234.</summary>
        public string Url { get; }

        /// <summary>The data file the hub serves (a copy: the test may edit it).</summary>
        public string DataFile { get; }

        /// <summary>The settings file of this test (empty at start).</summary>
        public string SettingsFile { get; }

        /// <summary>Starts the hub with the sample data (data null), JSON text or a data file's path.</summary>
        public static TestHub Start(string data = null)
        {
            return new TestHub(data);
        }

        public void Dispose()
        {
            // Reset before the hub stops, so no later request goes to a closed port.
            HttpClient.DefaultProxy = new WebProxy();
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
            // The recursive delete removes the data and settings files along with the folder.
            Directory.Delete(folder, true);
        }
    }
}
