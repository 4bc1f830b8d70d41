// Stand-in for the Xam.Plugin.Geolocator package: the types of its Abstractions namespace that the
// app uses. The receiver itself is in Geolocator.cs.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Holds only part of the package's IGeolocator, which also tells whether geolocation is
    /// available and enabled and raises a PositionError event.
    /// </summary>
    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres above the ellipsoid.</summary>
        public double Altitude { get; set; }
        /// <summary>Metres.</summary>
        public double Accuracy { get; set; }
        /// <summary>Metres per second.</summary>
        public double Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public enum ActivityType
    {
        /// <summary>
        /// Only Other exists here; the package's ActivityType also has navigation and fitness
        /// kinds.
        /// </summary>
        Other
    }

    public class ListenerSettings
    {
        public ActivityType ActivityType { get; set; }
        public bool AllowBackgroundUpdates { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public double? DeferralDistanceMeters { get; set; }
        public TimeSpan? DeferralTime { get; set; }
        public bool ListenForSignificantChanges { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(string message) : base(message)
        {
        }
    }

    /// <summary>An address found for a position (none are found here).</summary>
    public class Address
    {
    }
}
