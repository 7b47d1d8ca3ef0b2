// Stand-in for Plugin.DeviceInfo (CrossDeviceInfo), not the real package: the id is DeviceBridge.DeviceId.
using Plugin.DeviceInfo.Abstractions;
using QuaviVik.Stubs;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();

        private class DeviceInfoImplementation : IDeviceInfo
        {
            public string Id => DeviceBridge.DeviceId;
        }
    }
}
