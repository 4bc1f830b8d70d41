/*
 * Scans for Bluetooth LE peripherals, connects to them, and subscribes to heart-rate and cadence
 * measurement notifications, keeping the latest raw packets and derived totals in public fields
 * for other code to read. ScanForDevicesAsync collects discovered and already connected devices
 * and passes each to checkToConnectAsync until both sensor fields are set. That method matches
 * services and characteristics by lowercased name substrings and attaches handlers. ResetData
 * writes a zeroed cadence packet back to the sensor and clears the rollover counters. Exceptions
 * in the async methods are caught and discarded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Extensions;
using Challenger.Storage;

namespace Challenger.NonPersistent
{
    public class BLEDevice
    {
		public List<KnownDevice> KnownDevices;

		public IDevice HeartRate;
		public IDevice Cadence;

		/// <summary>
		/// Raw bytes of the most recent heart-rate notification, overwritten on each update with no
		/// parsing here.
		/// </summary>
		public byte[] LastHeartRate;
		/// <summary>
		/// The previous cadence packet; the handler compares its bytes 1 and 3 with each new packet
		/// to spot wraps, and ResetData edits it in place.
		/// </summary>
		public byte[] LastCadRate;
		public byte[] LastCadRate2;

		public int CadencePerMinute;
		public int TotalRotationCounter;
		public int TotalTimeCounter;

		public int RPM;

		IBluetoothLE _BLE;
		private IAdapter _Adapter;
		/// <summary>
		/// The two counters hold detected wraps of bytes 1 and 3, and _StartWheel the first nonzero
		/// byte 1, subtracted so the rotation total starts near zero.
		/// </summary>
		private int _CadenceReadCounter;
		private int _RotationCounter;
		private int _TimeCounter;
		private int _StartWheel;

		public BLEDevice()
		{
			KnownDevices = new List<KnownDevice>();

			_BLE = CrossBluetoothLE.Current;
			_Adapter = CrossBluetoothLE.Current.Adapter;
			_Adapter.ScanMode = ScanMode.Balanced;
			// The timeout is in milliseconds, so one scan runs up to 10 seconds.
			_Adapter.ScanTimeout = 10000;
			CadencePerMinute = 0;
			_CadenceReadCounter = 0;
			TotalRotationCounter = 0;
			TotalTimeCounter = 0;
			_RotationCounter = 0;
			_TimeCounter = 0;
			RPM = 0;
			_StartWheel = 0;
        }

		public IBluetoothLE GetBLE()
        {
			return _BLE;
        }

		public IAdapter GetAdapter()
        {
			return _Adapter;
        }

        public async Task ScanForDevicesAsync()
        {
			try
			{
				List<IDevice> foundDevices = new List<IDevice>();
				// Discovered devices go into a list local to this call, which is walked only after
				// scanning stops.
				_Adapter.DeviceDiscovered += (s, a) =>
				{
					foundDevices.Add(a.Device);
				};

				await _Adapter.StartScanningForDevicesAsync();

				foreach (var conD in _Adapter.ConnectedDevices)
				{
					foundDevices.Add(conD);
				}

				foreach (var d in foundDevices)
				{
					// Awaited, so the HeartRate/Cadence check below sees this device's setup and
					// stops the loop once both sensors are found.
					await checkToConnectAsync(d);

					if (HeartRate != null && Cadence != null)
						break;
				}
			}
			catch (Exception)
			{
				
			}
		}

		private async Task checkToConnectAsync(IDevice device)
        {
			try
			{
						// Connects only when needed; a device with both a heart and a cadence
						// named service is assigned to both fields.
						if (device.State != DeviceState.Connected)
						{
							await _Adapter.ConnectToDeviceAsync(device);
						}
						var servicesAsync = await device.GetServicesAsync();
						foreach (Plugin.BLE.Abstractions.Contracts.IService service in servicesAsync)
						{
							if (service.Name.ToLower().Contains("heart"))
							{
								HeartRate = device;
								var chars = await service.GetCharacteristicsAsync();
								foreach (var character in chars)
								{
									if (character.CanUpdate && character.Name.ToLower().Contains("measurement"))
									{
										character.ValueUpdated +=  (o, args) => {
											var val = args.Characteristic.Value;
											LastHeartRate = val;
										};

										await character.StartUpdatesAsync();
									}
		}
		                    }
							else if (service.Name.ToLower().Contains("cadence"))
							{
								Cadence = device;

								var chars = await service.GetCharacteristicsAsync();
								foreach (var character in chars)
								{
									if (character.CanUpdate && character.Name.ToLower().Contains("measurement"))
									{
										character.ValueUpdated += (o, args) => {
											var val = args.Characteristic.Value;

											// Only a nonzero byte 1 on the first packet sets the
											// offset; a first value of 0 leaves _StartWheel at 0.
											if (LastCadRate == null && val[1] > 0)
											{
												_StartWheel = val[1];
											}

											// A drop in byte 1 from the previous packet counts as
											// one wrap, e.g. 250 then 4 adds one; several wraps
											// between two packets still count once.
											if (LastCadRate != null && LastCadRate.Length > 0 && val[1] < LastCadRate[1])
											{
												_RotationCounter++;
											}
											if (LastCadRate != null && LastCadRate.Length > 0 && val[3] < LastCadRate[3])
											{
												_TimeCounter++;
											}

											LastCadRate = val;

											if (val != null && val.Length > 1)
											{
												// Adds 256 per counted wrap of byte 1, then
												// subtracts the first nonzero byte 1 seen. Example:
												// start 10, one wrap, now 20 gives 20 + 256 - 10 =
												// 266.
												TotalRotationCounter = val[1] + (256 * _RotationCounter);
												TotalRotationCounter = TotalRotationCounter - _StartWheel;

												// Time rollovers are tracked on byte 3 only, with
												// the same 256-per-wrap step as rotations.
												TotalTimeCounter = val[3] + (256 * _TimeCounter);
											}
										};
										await character.StartUpdatesAsync();
									}
		                }
		            }
				}
				
			}
			catch (Exception)
			{
				
			}
		}

		public async Task ResetData(IDevice device)
        {
			try
			{
				// A disconnected device leaves all state unchanged.
				if (device.State != DeviceState.Connected)
				{
					return;
				}

				var servicesAsync = await device.GetServicesAsync();
				foreach (Plugin.BLE.Abstractions.Contracts.IService service in servicesAsync)
				{
					if (service.Name.ToLower().Contains("cadence"))
					{
						var chars = await service.GetCharacteristicsAsync();
						foreach (var character in chars)
						{
							if (character.CanWrite && character.Name.ToLower().Contains("measurement"))
							{
								// Bytes 1 to 4 are zeroed in place on the cached last packet
								// (a 5-byte one when none or a shorter one arrived), which then
								// also becomes the comparison base for rollover detection.
								if (LastCadRate == null || LastCadRate.Length < 5)
								{
									Array.Resize(ref LastCadRate, 5);
								}
								LastCadRate[1] = 0;
								LastCadRate[2] = 0;
								LastCadRate[3] = 0;
								LastCadRate[4] = 0;
								// Counters are cleared only when the write reports success;
								// otherwise the zeroed packet stays as the comparison base while
								// the counters keep their values.
								if (await character.WriteAsync(this.LastCadRate))
								{
									_RotationCounter = 0;
									_TimeCounter = 0;
									_StartWheel = 0;
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
        
    }
}
