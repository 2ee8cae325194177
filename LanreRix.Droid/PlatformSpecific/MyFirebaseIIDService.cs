/*
 * Handles Firebase token refreshes by storing the new token in Settings.RegistrationId, where
 * Notifications later reads it, and registering it with an Azure notification hub.
 */
using CalneTix.Core.Helpers;
using Android.App;
using Android.Util;
using Firebase.Iid;
using WindowsAzure.Messaging;

namespace LanreRix.Droid.PlatformSpecific
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";
        // Replaced by a new hub instance on each registration.
        NotificationHub hub;

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Settings.RegistrationId = refreshedToken;
            Log.Debug(TAG, "FCM token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        void SendRegistrationToServer(string token)
        {
            // Register with NotificationHub
            hub = new NotificationHub("push",
                                    "Endpoint=sb://push-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>", this);
            // Registers with no tags; flight tags are added later by
            // Notifications.RegisterPushForFlight.
            var tags = new System.Collections.Generic.List<string>() { };
            // Registration failures are swallowed, so a token refresh never throws; the token has
            // already been saved in Settings either way.
            try
            {
                var regID = hub.Register(token, tags.ToArray()).RegistrationId;

                Log.Debug(TAG, $"Successful registration of ID {regID}");
            }
            catch (System.Exception)
            {
            }
        }
    }
}
