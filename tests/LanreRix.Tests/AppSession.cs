using System;
using System.IO;
using LanreRix.Device;

namespace LanreRix.Tests
{
    /// <summary>
    /// The app as a user runs it: the hub stand-in (TestHub) and a booted phone (the device stand-in)
    /// whose data folder lives beside the hub's data.
    /// <code>
    /// using var app = AppSession.Start();           // sample data; or AppSession.Start(json, settingsJson)
    /// var screen = app.Run("tab 1");                 // what the device prints after the command
    /// app.Restart();                                 // the same phone and data, the app started anew
    /// </code>
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private AppSession(string data, string settings)
        {
            Hub = TestHub.Start(data);
            Folder = Path.Combine(Path.GetDirectoryName(Hub.DataFile), "phone");
            Directory.CreateDirectory(Folder);
            // Written before the first boot, so the app reads these settings from its very first
            // screen.
            if (settings != null)
            {
                File.WriteAllText(Path.Combine(Folder, "settings.json"), settings);
            }
            // The first boot happens here, so BootScreen is already filled when Start returns.
            Restart();
        }

        public TestHub Hub { get; }

        public Phone Phone { get; private set; }

        /// <summary>The phone's data folder: settings.json, hub-registrations.json.</summary>
        public string Folder { get; }

        /// <summary>What the device printed at the start (splash, then the first screen).</summary>
        public string BootScreen { get; private set; }

        /// <summary>Starts the hub on data (null: the sample) and boots the app, with settings.json given as JSON text.</summary>
        public static AppSession Start(string data = null, string settings = null)
        {
            return new AppSession(data, settings);
        }

        public string Run(string command)
        {
            return Phone.Run(command);
        }

        public void Restart()
        {
            // The old phone is disposed before a new one opens the same folder. The files in
            // Folder are kept, so settings and registrations carry over to the restarted app.
            Phone?.Dispose();
            Phone = new Phone(Folder);
            BootScreen = Phone.Boot();
        }

        public void Dispose()
        {
            Phone?.Dispose();
            Hub.Dispose();
        }
    }
}
