// Stand-in for the Plugin.BLE package: the contracts, enums and event arguments the app uses. The
// sensors themselves are in BluetoothLE.cs.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    public enum ScanMode
    {
        /// <summary>
        /// Only Balanced exists here; the package's ScanMode also has other modes, such as low
        /// power and low latency.
        /// </summary>
        Balanced
    }

    public enum DeviceState
    {
        /// <summary>
        /// Only two states exist here; the package also has Connecting and Limited.
        /// </summary>
        Disconnected,
        Connected
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        ScanMode ScanMode { get; set; }
        /// <summary>Milliseconds.</summary>
        int ScanTimeout { get; set; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        Task StartScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        DeviceState State { get; }
        Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IService
    {
        string Name { get; }
        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        string Name { get; }
        bool CanUpdate { get; }
        bool CanWrite { get; }
        byte[] Value { get; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task StartUpdatesAsync();
        Task<bool> WriteAsync(byte[] data);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceEventArgs(Contracts.IDevice device)
        {
            Device = device;
        }

        public Contracts.IDevice Device { get; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(Contracts.ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public Contracts.ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    // The app only names this namespace in a using.
    internal static class Placeholder
    {
    }
}

namespace Plugin.BLE.Abstractions.Extensions
{
    // The app only names this namespace in a using.
    internal static class Placeholder
    {
    }
}
