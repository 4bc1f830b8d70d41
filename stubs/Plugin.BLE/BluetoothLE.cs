// Stand-in for the Plugin.BLE package: the Bluetooth LE sensors in range are the ones named in the
// file given by the environment variable CHG_BLE_SENSORS; what they send is read from that file.
//
// Sensor file (one entry a line; blank lines and text after # are ignored):
//     device <name> heart|cadence       a sensor in range (name without spaces)
//     <seconds> <name> <hex bytes>      a notification the sensor sends, <seconds> after its
//                                       updates were started (StartUpdatesAsync), in file order
// A heart sensor offers the service "Heart Rate" with the characteristic "Heart Rate Measurement";
// a cadence sensor offers "Cycling Speed and Cadence" with "CSC Measurement". The bytes are what
// such a sensor sends:
//     heart rate measurement: flags (00 = bpm as one byte), bpm
//     CSC measurement: flags (02 = crank data), cumulative crank revolutions (uint16, little
//     endian), last crank event time (uint16, little endian, 1/1024 s)
// Example (120 bpm; 90 rpm = 1.5 revolutions a second):
//     device HRM1 heart
//     device CAD1 cadence
//     1 HRM1 00 78
//     2 HRM1 00 79
//     1 CAD1 02 01 00 00 04      # 1 revolution, event at 1024/1024 s
//     2 CAD1 02 03 00 00 08      # 3 revolutions, event at 2048/1024 s
// A scan finds the sensors of the file that are not connected (DeviceDiscovered) and ends once they
// are found. Without the file no sensor is found. Events are raised through the
// SynchronizationContext current when the scan or the updates were started.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly Lazy<IBluetoothLE> _Current = new Lazy<IBluetoothLE>(() => new SensorFileBluetooth());

        public static IBluetoothLE Current
        {
            get { return _Current.Value; }
        }
    }

    class SensorFileBluetooth : IBluetoothLE
    {
        public SensorFileBluetooth()
        {
            Adapter = new SensorFileAdapter(readSensors(Environment.GetEnvironmentVariable("CHG_BLE_SENSORS")));
        }

        public IAdapter Adapter { get; }

        static List<Sensor> readSensors(string path)
        {
            var sensors = new List<Sensor>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return sensors;
            }
            foreach (var raw in File.ReadAllLines(path))
            {
                var hash = raw.IndexOf('#');
                var words = (hash >= 0 ? raw.Substring(0, hash) : raw)
                    .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "device" && words.Length == 3)
                {
                    sensors.Add(new Sensor(words[1], words[2]));
                    continue;
                }
                var sensor = words.Length > 2 ? sensors.FirstOrDefault(s => s.Name == words[1]) : null;
                if (sensor == null)
                {
                    throw new FormatException("CHG_BLE_SENSORS: cannot read line \"" + raw + "\"");
                }
                var hex = string.Concat(words.Skip(2));
                var bytes = new byte[hex.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                sensor.Measurement.Notifications.Add(Tuple.Create(double.Parse(words[0], CultureInfo.InvariantCulture), bytes));
            }
            return sensors;
        }
    }

    class SensorFileAdapter : IAdapter
    {
        readonly List<Sensor> _Sensors;

        public SensorFileAdapter(List<Sensor> sensors)
        {
            _Sensors = sensors;
            ScanTimeout = 10000;
        }

        public ScanMode ScanMode { get; set; }
        public int ScanTimeout { get; set; }
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get { return _Sensors.Where(s => s.State == DeviceState.Connected).ToList(); }
        }

        public async Task StartScanningForDevicesAsync()
        {
            // Sensors in range answer within a moment; connected ones do not advertise. The await
            // comes back on the caller's context, so the events are raised there.
            await Task.Delay(500);
            foreach (var sensor in _Sensors.Where(s => s.State != DeviceState.Connected).ToList())
            {
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs(sensor));
            }
        }

        public Task ConnectToDeviceAsync(IDevice device)
        {
            ((Sensor)device).State = DeviceState.Connected;
            return Task.FromResult(true);
        }
    }

    class Sensor : IDevice, IService
    {
        public Sensor(string name, string kind)
        {
            Name = name;
            if (kind == "heart")
            {
                ServiceName = "Heart Rate";
                Measurement = new Measurement("Heart Rate Measurement");
            }
            else if (kind == "cadence")
            {
                ServiceName = "Cycling Speed and Cadence";
                Measurement = new Measurement("CSC Measurement");
            }
            else
            {
                throw new FormatException("CHG_BLE_SENSORS: unknown sensor kind \"" + kind + "\" (heart or cadence)");
            }
        }

        public string Name { get; }
        public string ServiceName { get; }
        public Measurement Measurement { get; }
        public DeviceState State { get; set; }

        string IService.Name
        {
            get { return ServiceName; }
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult<IReadOnlyList<IService>>(new List<IService> { this });
        }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(new List<ICharacteristic> { Measurement });
        }

        /// <summary>Runs the action on the given context (the app's UI thread), or here without one.</summary>
        public static void Raise(SynchronizationContext context, Action action)
        {
            if (context != null)
            {
                context.Post(s => action(), null);
            }
            else
            {
                action();
            }
        }
    }

    class Measurement : ICharacteristic
    {
        bool _Started;

        public Measurement(string name)
        {
            Name = name;
            Notifications = new List<Tuple<double, byte[]>>();
        }

        public List<Tuple<double, byte[]>> Notifications { get; }
        public string Name { get; }
        public bool CanUpdate
        {
            get { return true; }
        }
        public bool CanWrite
        {
            get { return false; }
        }
        public byte[] Value { get; private set; }
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task StartUpdatesAsync()
        {
            if (!_Started)
            {
                _Started = true;
                sendNotifications(SynchronizationContext.Current);
            }
            return Task.FromResult(true);
        }

        /// <summary>The sensor takes the written bytes as its value.</summary>
        public Task<bool> WriteAsync(byte[] data)
        {
            Value = data;
            return Task.FromResult(true);
        }

        async void sendNotifications(SynchronizationContext context)
        {
            var start = DateTime.UtcNow;
            foreach (var notification in Notifications)
            {
                var wait = start.AddSeconds(notification.Item1) - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    await Task.Delay(wait).ConfigureAwait(false);
                }
                Sensor.Raise(context, () =>
                {
                    Value = notification.Item2;
                    ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                });
            }
        }
    }
}
