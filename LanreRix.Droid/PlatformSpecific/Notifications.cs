/*
 * Re-registers the device with an Azure notification hub, using the ids of the pinned flights as
 * tags. The registration id comes from Settings, where MyFirebaseIIDService stores it. All
 * existing registrations are removed first, and a new one is made only when at least one flight is
 * pinned. With nothing pinned, the device ends up with no registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using CalneTix.Core.Helpers;
using Newtonsoft.Json;
using WindowsAzure.Messaging;

namespace LanreRix.Droid.PlatformSpecific
{
    public class Notifications
    {
        private NotificationHub Hub;

        public async Task RegisterPushForFlight(Context context)
        {
            var registrationId = Settings.RegistrationId;
            // RetrieveFlights returns null when nothing usable is saved, so the result falls back
            // to an empty tag array. Invalid JSON makes it throw before the hub is created.
            var tags = (RetrieveFlights() ?? new List<string>()).ToArray();

            // The using block disposes the hub once both steps have run.
            using (Hub = new NotificationHub("push",
                                    "Endpoint=sb://push-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>", context))
            {
                try
                {
                    // Run on a thread-pool thread so the caller's thread is not held during the
                    // hub call; an unregister failure is ignored and registration still goes
                    // ahead.
                    await Task.Run(() =>
                    {
                        Hub.UnregisterAll(registrationId);
                    });
                }
                catch (Exception ex)
                {
                    
                }

                try
                {
                    if (tags.Count() > 0)
                    {
                        await Task.Run(() =>
                        {
                            Hub.Register(registrationId, tags);
                        });
                    }



                }
                catch (Exception queryEx)
                {
                    // A registration failure is shown to the user as a long toast rather than
                    // thrown.
                    Android.Widget.Toast.MakeText(context, queryEx.Message, Android.Widget.ToastLength.Long).Show();
                }

            }
        }

        /// <summary>
        /// Turns the PinnedFlights JSON into a list of flight id strings. Example:
        /// [{"FlightId":42}] gives ["42"]. It returns null when the setting is null or deserializes
        /// to null.
        /// </summary>
        public List<string> RetrieveFlights()
        {
            if (Settings.PinnedFlights != null)
            {
                var list = new List<string>();
                var flights = JsonConvert.DeserializeObject<List<PinnedFlightItem>>(Settings.PinnedFlights);
                if(flights != null)
                {
                    foreach (var pin in flights)
                    {
                        list.Add(pin.FlightId.ToString());
                    }
                    return list;
                }
            }
            return null;
        }
    }
}
