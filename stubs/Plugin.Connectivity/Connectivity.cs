// Stand-in for the Xam.Plugin.Connectivity package: the phone is always connected.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly IConnectivity _Current = new AlwaysConnected();

        public static IConnectivity Current
        {
            get { return _Current; }
        }
    }

    class AlwaysConnected : IConnectivity
    {
        public bool IsConnected
        {
            // The package reports the device's actual network state instead.
            get { return true; }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}
