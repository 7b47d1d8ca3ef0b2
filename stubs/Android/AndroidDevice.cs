// Stand-in for the Android OS: the state of the stand-in device, set by the phone stand-in and
// tests (what the phone answers, opens and stores goes through QuaviVik.Stubs.DeviceBridge in stubs/Plugins).
using System.Collections.Generic;
using System.IO;

namespace QuaviVik.Stubs.Android
{
    /// <summary>The state of the stand-in Android device; Reset gives a new phone's defaults.</summary>
    public static class AndroidDevice
    {
        /// <summary>The app's package (003's AndroidManifest.xml).</summary>
        public static string PackageName = "uk.co.QuaviVik";
        public static int ApiLevel;
        public static int PlayServicesResult;
        public static List<string> LogLines;
        public static TextWriter LogEcho;
        public static global::Android.App.NotificationManager Notifications;
        public static global::Android.Locations.LocationManager Location;
        public static UiThread UiThread;

        static AndroidDevice()
        {
            Reset();
        }

        public static void Reset()
        {
            ApiLevel = 33;
            PlayServicesResult = 0;
            LogLines = new List<string>();
            Notifications = new global::Android.App.NotificationManager();
            Location = new global::Android.Locations.LocationManager();
        }

        /// <summary>The app's stored-files folder (DeviceBridge.FilesFolder), created when missing.</summary>
        public static string FilesFolder => Directory.CreateDirectory(DeviceBridge.FilesFolder).FullName;
    }
}
