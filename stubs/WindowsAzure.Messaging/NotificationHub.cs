// Stands in for Azure Notification Hubs' Android client: registrations (token, tags) kept in a JSON file; empty tokens refused, and every call while the device is offline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Newtonsoft.Json;

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        public string HubName { get; set; }

        public string RegistrationId { get; set; }

        public string PNSHandle { get; set; }

        public List<string> Tags { get; set; } = new List<string>();
    }

    public class NativeRegistration : Registration
    {
    }

    public class NotificationHub : IDisposable
    {
        private static readonly object Gate = new object();
        private readonly string hubName;

        /// <summary>
        /// Unlike the real client, which uses the connection string to reach the hub, this stub
        /// ignores connectionString and context and keeps only the hub path; registrations go to a
        /// local JSON file, and a random id is made here instead of one the service assigns.
        /// </summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            hubName = notificationHubPath;
        }

        /// <summary>Where registrations are kept: HUB_REGISTRATIONS_FILE, else beside the default settings file.</summary>
        public static string RegistrationsFile { get; set; } = Environment.GetEnvironmentVariable("HUB_REGISTRATIONS_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanreRix", "hub-registrations.json");

        /// <summary>All registrations kept in RegistrationsFile.</summary>
        public static List<NativeRegistration> ReadRegistrations()
        {
            lock (Gate)
            {
                return File.Exists(RegistrationsFile)
                    ? JsonConvert.DeserializeObject<List<NativeRegistration>>(File.ReadAllText(RegistrationsFile)) ?? new List<NativeRegistration>()
                    : new List<NativeRegistration>();
            }
        }

        /// <summary>Creates, or updates, the registration of this token with these tags.</summary>
        public NativeRegistration Register(string pnsHandle, params string[] tags)
        {
            Check(pnsHandle);
            lock (Gate)
            {
                var all = ReadRegistrations();
                var registration = all.FirstOrDefault(r => r.HubName == hubName && r.PNSHandle == pnsHandle);
                if (registration == null)
                {
                    registration = new NativeRegistration { HubName = hubName, PNSHandle = pnsHandle, RegistrationId = Guid.NewGuid().ToString("N") };
                    all.Add(registration);
                }
                registration.Tags = (tags ?? new string[0]).ToList();
                Write(all);
                return registration;
            }
        }

        public void UnregisterAll(string pnsHandle)
        {
            Check(pnsHandle);
            lock (Gate)
            {
                var all = ReadRegistrations();
                all.RemoveAll(r => r.HubName == hubName && r.PNSHandle == pnsHandle);
                Write(all);
            }
        }

        public void Dispose()
        {
        }

        private static void Check(string pnsHandle)
        {
            if (string.IsNullOrWhiteSpace(pnsHandle))
            {
                throw new ArgumentException("pnsHandle");
            }
            if (!Android.StandIn.Platform.IsConnected)
            {
                throw new IOException("The notification hub cannot be reached: the device is offline.");
            }
        }

        private static void Write(List<NativeRegistration> all)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(RegistrationsFile)));
            File.WriteAllText(RegistrationsFile, JsonConvert.SerializeObject(all, Formatting.Indented));
        }
    }
}
