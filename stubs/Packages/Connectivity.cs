// Stand-in for the Plugin.Connectivity package (Xam.Plugin.Connectivity): reports the phone's
// network state, which the device can switch off and on.
using Android.Runtime;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Abstractions.IConnectivity Current { get; } = new Connectivity();

        class Connectivity : Abstractions.IConnectivity
        {
            public bool IsConnected => Host.IsNetworkConnected;
        }
    }
}
