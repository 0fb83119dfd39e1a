// Stand-in for Plugin.Connectivity: a connected flag, on by default, that the host switches; each change
// raises ConnectivityChanged (on the main thread, as the phone's network broadcast would).
using System;
using MvvmCross.Core.ViewModels;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        /// <summary>The host sets CrossConnectivity.Implementation.IsConnected.</summary>
        public static ConnectivityImplementation Implementation { get; } = new ConnectivityImplementation();

        public static IConnectivity Current => Implementation;
    }

    public class ConnectivityImplementation : IConnectivity
    {
        private volatile bool _isConnected = true;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected == value)
                {
                    return;
                }
                _isConnected = value;
                MvxMainThread.Run(() =>
                    ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value }));
            }
        }
    }
}
