using Bravatec.Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Bravatec.Xamarin.Droid.Device))]

namespace Bravatec.Xamarin.Droid
{
    /// <summary>
    /// The device calls of the shell: the count on the launcher's badge.
    /// </summary>
    public class Device : IDevice
    {
        public static int? BadgeCount { get; private set; }

        public int? GetNotificationBadgeCount()
        {
            return BadgeCount;
        }

        public void SetNotificationBadgeCount(int? count)
        {
            BadgeCount = count;
        }

        /// <summary>
        /// The bytes of a file of the device's media library, by its path.
        /// </summary>
        public byte[] GetAssetsLibrary(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }

        /// <summary>
        /// Before Android 10 a download needs the storage permission.
        /// </summary>
        public bool OldAPILevel()
        {
            return Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Q;
        }
    }
}
