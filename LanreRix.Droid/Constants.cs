/*
 * Holds the Service Bus listen connection string and the notification hub name as compile-time
 * constants.
 */
namespace LanreRix.Droid
{
    public class Constants
    {

        public const string ListenConnectionString = "Endpoint=sb://<your-namespace>.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<your-shared-access-key>";
        public const string NotificationHubName = "push";
    }
}
