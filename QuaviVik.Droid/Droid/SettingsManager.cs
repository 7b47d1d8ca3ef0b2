using System.IO;
using Android.App;
using Android.Content;
using Android.Net;

namespace Bravatec.Xamarin.Droid
{
    /// <summary>
    /// The app's settings on the device: each value in its own file in the app's files folder; a saved password
    /// encrypted with the device's id.
    /// </summary>
    public static class SettingsManager
    {
        private static string Folder
        {
            get { return Application.Context.FilesDir.AbsolutePath; }
        }

        public static bool Save(string filename, string text)
        {
            File.WriteAllText(Path.Combine(Folder, filename), text ?? "");
            return true;
        }

        /// <summary>
        /// The value saved under the name, or null when none is.
        /// </summary>
        public static string Load(string filename)
        {
            string path = Path.Combine(Folder, filename);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static bool SavePassword(string username, string password)
        {
            return Save("Password_" + username, SecurePassword.Encrypt(password, DeviceId));
        }

        public static string LoadPassword(string username)
        {
            string saved = Load("Password_" + username);
            return string.IsNullOrEmpty(saved) ? null : SecurePassword.Decrypt(saved, DeviceId);
        }

        /// <summary>
        /// "no connection" when the device has no network, else the kind of network it has.
        /// </summary>
        public static string InternetConnectionStatus()
        {
            var connectivity = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var network = connectivity.ActiveNetworkInfo;
            return network == null || !network.IsConnected ? "no connection" : network.TypeName;
        }

        private static string DeviceId
        {
            get { return Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId); }
        }
    }
}
