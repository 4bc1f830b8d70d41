// Stand-in for the Xam.Plugin.Geolocator package: a GPS receiver fed by the track file named by the
// environment variable CHG_GPS_TRACK.
//
// Track file: one point a line, "lat,lon[,alt]" in degrees and metres, invariant culture (decimal
// point); blank lines and lines starting with # are skipped. Example:
//     # a few metres north every second
//     45.46420,9.18950,120
//     45.46430,9.18950,121
//
// The receiver stands at the first point. While it listens (StartListeningAsync), every listening
// interval it moves on to the next point and reports it through PositionChanged, with the speed of
// that step (distance from the previous point over the interval) and an accuracy of 5 m. After the
// last point it stays there and keeps reporting it with speed 0, as a receiver standing still does.
// The track only moves on while a handler is attached to PositionChanged, so the walk starts when
// the app starts to follow it. Without the file (or with no point in it) there is no fix: no
// events, and GetPositionAsync throws GeolocationException after its timeout.
// Events are raised through the SynchronizationContext current at StartListeningAsync, or at the
// latest attaching of a handler made on a thread that has one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly Lazy<IGeolocator> _Current = new Lazy<IGeolocator>(() => new TrackGeolocator());

        public static IGeolocator Current
        {
            get { return _Current.Value; }
        }
    }

    class TrackGeolocator : IGeolocator
    {
        const double FixAccuracy = 5;

        readonly List<Position> _Track;
        readonly object _Lock = new object();
        int _Index;
        double _Speed;
        Timer _Timer;
        TimeSpan _Interval;
        SynchronizationContext _Context;

        public TrackGeolocator()
        {
            _Track = readTrack(Environment.GetEnvironmentVariable("CHG_GPS_TRACK"));
            DesiredAccuracy = 100;
        }

        public double DesiredAccuracy { get; set; }

        public bool IsListening
        {
            get { return _Timer != null; }
        }

        EventHandler<PositionEventArgs> _PositionChanged;

        /// <summary>
        /// A handler attached on a thread with a context (the UI thread) makes the events come there,
        /// also when listening was started on a worker thread.
        /// </summary>
        public event EventHandler<PositionEventArgs> PositionChanged
        {
            add
            {
                lock (_Lock)
                {
                    _PositionChanged += value;
                    if (SynchronizationContext.Current != null)
                    {
                        _Context = SynchronizationContext.Current;
                    }
                }
            }
            remove
            {
                lock (_Lock)
                {
                    _PositionChanged -= value;
                }
            }
        }

        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            lock (_Lock)
            {
                if (_Track.Count > 0)
                {
                    return currentFix();
                }
            }
            if (timeout.HasValue && timeout.Value > TimeSpan.Zero)
            {
                await Task.Delay(timeout.Value);
            }
            throw new GeolocationException("PositionUnavailable: no GPS fix");
        }

        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null)
        {
            return Task.FromResult<IEnumerable<Address>>(new List<Address>());
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            lock (_Lock)
            {
                if (_Timer == null)
                {
                    _Context = SynchronizationContext.Current ?? _Context;
                    _Interval = minimumTime > TimeSpan.Zero ? minimumTime : TimeSpan.FromSeconds(1);
                    _Timer = new Timer(tick, null, _Interval, _Interval);
                }
            }
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (_Lock)
            {
                if (_Timer != null)
                {
                    _Timer.Dispose();
                    _Timer = null;
                }
            }
            return Task.FromResult(true);
        }

        void tick(object state)
        {
            var context = _Context;
            if (context != null)
            {
                context.Post(s => report(), null);
            }
            else
            {
                report();
            }
        }

        void report()
        {
            Position fix;
            EventHandler<PositionEventArgs> handlers;
            lock (_Lock)
            {
                handlers = _PositionChanged;
                if (_Timer == null || _Track.Count == 0 || handlers == null)
                {
                    return;
                }
                if (_Index < _Track.Count - 1)
                {
                    _Index++;
                    _Speed = distanceMetres(_Track[_Index - 1], _Track[_Index]) / _Interval.TotalSeconds;
                }
                else
                {
                    _Speed = 0;
                }
                fix = currentFix();
            }
            handlers(this, new PositionEventArgs(fix));
        }

        Position currentFix()
        {
            var point = _Track[_Index];
            return new Position
            {
                Latitude = point.Latitude,
                Longitude = point.Longitude,
                Altitude = point.Altitude,
                Accuracy = FixAccuracy,
                Speed = _Speed
            };
        }

        static List<Position> readTrack(string path)
        {
            var track = new List<Position>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return track;
            }
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                var parts = line.Split(',');
                var point = new Position
                {
                    Latitude = double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                    Longitude = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture)
                };
                if (parts.Length > 2)
                {
                    point.Altitude = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                }
                track.Add(point);
            }
            return track;
        }

        /// <summary>Great-circle distance in metres (haversine, mean earth radius).</summary>
        static double distanceMetres(Position a, Position b)
        {
            const double R = 6371000;
            double dLat = (b.Latitude - a.Latitude) * Math.PI / 180;
            double dLon = (b.Longitude - a.Longitude) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(a.Latitude * Math.PI / 180) * Math.Cos(b.Latitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
