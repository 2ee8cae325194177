/*
 * Turns each incoming Firebase data message into a local notification whose tap opens
 * MainActivity. The message text, flight id and flight type are read from the payload and passed
 * on as intent extras.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Support.V4.App;
using Android.Util;
using Firebase.Messaging;

namespace LanreRix.Droid.PlatformSpecific
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        public override void OnMessageReceived(RemoteMessage message)
        {
            IDictionary<string, string> data = message.Data;
            string messageText = string.Empty;
            long flightId = 0;
            int flightType = 0;

            // Only the "message", "ams" and "flightType" keys are used; a missing key leaves its
            // default of empty text or 0. A non-numeric id or type makes Convert throw
            // FormatException, and no notification is shown.
            foreach (string key in data.Keys)
            {
                string value = data[key];
                if (key.Equals("message"))
                {
                    messageText = value;
                }
                if (key.Equals("ams"))
                {
                    flightId = Convert.ToInt64(value);
                }
                if (key.Equals("flightType"))
                {
                    flightType = Convert.ToInt32(value);
                }
            }

            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings back an existing MainActivity with the activities above it removed,
            // instead of stacking another copy on top.
            intent.AddFlags(ActivityFlags.ClearTop);

            // Each pass writes the same three extras, so the result is as if they were written
            // once; with an empty payload, the intent carries no extras.
            foreach (string key in data.Keys)
            {
                intent.PutExtra("flightId", flightId);
                intent.PutExtra("flightType", flightType);
                intent.PutExtra("message", messageText);
            }

            // OneShot lets the pending intent fire only once.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);

            // A channel id is required for the notification to show on Android 8 and later;
            // auto-cancel dismisses it when tapped.
            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.ahead)
                .SetContentTitle("Airport Vallezo")
                .SetContentText(messageText)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            // Reusing NOTIFICATION_ID means each new message replaces the previous notification
            // rather than adding another.
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
        }
    }
}
