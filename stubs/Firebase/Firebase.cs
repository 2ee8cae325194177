// Stands in for Firebase Messaging and Instance ID: the services the device hands pushed messages and new tokens to.
using System.Collections.Generic;
using Android.App;
using Android.StandIn;

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }

    public sealed class FirebaseInstanceId
    {
        private static FirebaseInstanceId instance;
        private int generation;

        /// <summary>One per device; a new phone starts without a token.</summary>
        public static FirebaseInstanceId Instance
        {
            get
            {
                if (instance == null || instance.generation != Platform.Generation)
                {
                    instance = new FirebaseInstanceId { generation = Platform.Generation };
                }
                return instance;
            }
        }

        /// <summary>The device's current token (set by the device when Firebase hands out a new one).</summary>
        public string Token { get; set; }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public sealed class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }
}
