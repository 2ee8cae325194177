// Stands in for Xam.Plugin.Connectivity: CrossConnectivity.Current reads the device's network state and raises its changes.
using Android.StandIn;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : System.EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    /// <summary>
    /// The plugin's interface also has reachability checks and connection types.
    /// </summary>
    public interface IConnectivity
    {
        event ConnectivityChangedEventHandler ConnectivityChanged;

        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private static DeviceConnectivity current;

        /// <summary>One per device (a new phone drops the old one's subscribers).</summary>
        public static IConnectivity Current
        {
            get
            {
                // The plugin keeps one lazily made instance; this stub makes a new one whenever
                // Platform.Generation changes.
                if (current == null || current.Generation != Platform.Generation)
                {
                    current = new DeviceConnectivity();
                }
                return current;
            }
        }

        private sealed class DeviceConnectivity : IConnectivity
        {
            public DeviceConnectivity()
            {
                Generation = Platform.Generation;
                Platform.NetworkChanged += connected => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
            }

            public event ConnectivityChangedEventHandler ConnectivityChanged;

            public int Generation { get; }

            public bool IsConnected => Platform.IsConnected;
        }
    }
}
