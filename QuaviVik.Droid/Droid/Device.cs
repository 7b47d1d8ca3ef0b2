using System;
using System.IO;
using System.Net.Http;
using Android.OS;
using Bravatec.Xamarin.Forms;
using PCLStorage;

[assembly: Xamarin.Forms.Dependency(typeof(Bravatec.Xamarin.Droid.Device))]

namespace Bravatec.Xamarin.Droid
{
    /// <summary>
    /// The device calls of the shell: the count on the launcher's badge, and documents downloaded to the device.
    /// </summary>
    public class Device : IDevice
    {
        private static readonly HttpClient Client = new HttpClient();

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
        /// Before Android 10 an app may write to the shared Downloads folder.
        /// </summary>
        public bool OldAPILevel()
        {
            return Build.VERSION.SdkInt < BuildVersionCodes.Q;
        }

        /// <summary>
        /// Downloads the document to Downloads as "{resourceId}_{file name}", opens it in the device's viewer and tells
        /// the handler that it is complete, or of the exception.
        /// </summary>
        public async void IntentDocument(int resourceId, string url, Action<DownloadEventArgs> handler, string resourceType = null)
        {
            string path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, Android.OS.Environment.DirectoryDownloads, resourceId + "_" + Path.GetFileName(new Uri(url).LocalPath));
            File.WriteAllBytes(path, new byte[0]);
            var args = new DownloadEventArgs { File = await FileSystem.Current.GetFileFromPathAsync(path) };
            try
            {
                File.WriteAllBytes(path, await Client.GetByteArrayAsync(url));
                args.Complete = true;
                global::Xamarin.Forms.Device.OpenUri(new Uri(path));
            }
            catch (Exception ex)
            {
                args.Exception = ex;
            }
            handler(args);
        }
    }
}
