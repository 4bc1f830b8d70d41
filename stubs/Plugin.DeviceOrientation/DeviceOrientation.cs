// Stand-in for the Plugin.DeviceOrientation package: holds the screen orientation (portrait at
// start). Locking turns the screen to the locked orientation and prints "[orientation] locked <o>";
// unlocking prints "[orientation] unlocked".
using System;
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        static readonly IDeviceOrientation _Current = new HeldOrientation();

        public static IDeviceOrientation Current
        {
            get { return _Current; }
        }
    }

    class HeldOrientation : IDeviceOrientation
    {
        public DeviceOrientations CurrentOrientation { get; private set; } = DeviceOrientations.Portrait;

        public void LockOrientation(DeviceOrientations orientation)
        {
            CurrentOrientation = orientation;
            Console.WriteLine("[orientation] locked " + orientation);
        }

        public void UnlockOrientation()
        {
            Console.WriteLine("[orientation] unlocked");
        }
    }
}

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Portrait,
        Landscape,
        LandscapeFlipped
    }

    public interface IDeviceOrientation
    {
        DeviceOrientations CurrentOrientation { get; }
        void LockOrientation(DeviceOrientations orientation);
        void UnlockOrientation();
    }
}
