/*
 * Implements ISettingsManager on Android and registers it with Xamarin.Forms DependencyService.
 * Besides the forwarding members, it starts image or video choosers through MainActivity, reads
 * the last known device location, and lists or reads files in the external Downloads folder. The
 * two picker methods share state with MainActivity: each clears both of the activity's picker
 * slots, sets the static ImageSelected flag and stores the new picker in one slot. Only then does
 * it launch a chooser with request code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Bravatec.Xamarin.Forms;
using QuaviVik;
using QuaviVik.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

[assembly: Xamarin.Forms.Dependency(typeof(SettingsManager))]
namespace QuaviVik.Droid
{
    /// <summary>
    /// Android side of ISettingsManager; storage, password, connectivity and encryption calls pass
    /// straight to the shared Bravatec.Xamarin.Droid helpers.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        private MediaPicker mp;
        private MediaPicker mp_video;
        /// <summary>
        /// Static and shared by all instances: it is true after InitMediaPicker and false after
        /// InitMediaPicker_video, so the most recent call decides its value.
        /// </summary>
        public static bool ImageSelected = true;
        private Android.Locations.Location _currentLocation;
        Android.Locations.LocationManager locMgr;
        string _locationProvider;
        /// <summary>
        /// Starts at (0, 0) and keeps the last fix found, so GetCurrentLocation falls back to the
        /// previous value when no new fix is available.
        /// </summary>
        Position p_CurrentLocation = new Position(0, 0); // lat lon
        public bool Save(string filename, string text)
        {
            return Bravatec.Xamarin.Droid.SettingsManager.Save(filename, text);
        }



        public string Load(string filename)
        {
            return Bravatec.Xamarin.Droid.SettingsManager.Load(filename);
        }

        public Bravatec.Xamarin.Forms.MediaPicker InitMediaPicker()
        {

            // Each call creates a new picker and replaces the one kept in this field.
            mp = new Bravatec.Xamarin.Forms.MediaPicker();
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);

            // Forms.Context is cast to MainActivity, so this works only while MainActivity is the
            // current Forms context.
            MainActivity activity = (MainActivity)Xamarin.Forms.Forms.Context;
            activity.MediaPickerNonVideo = null;
            activity.MediaPickerVideo = null;
            ImageSelected = true;
            activity.MediaPickerNonVideo = mp;
            // StartActivityForResult returns at once, so the picker is handed back before the user
            // has picked anything.
            activity.StartActivityForResult(
                Intent.CreateChooser(imageIntent, "Select photo"), 1);

            // GotImage is true for the image picker and false for the video picker, mirroring
            // ImageSelected.
            mp.GotImage = true;
            return mp;
        }

        public Bravatec.Xamarin.Forms.MediaPicker InitMediaPicker_video()
        {

            mp_video = new Bravatec.Xamarin.Forms.MediaPicker();
            var videoIntent = new Intent();
            videoIntent.SetType("video/*");
            videoIntent.SetAction(Intent.ActionGetContent);

            MainActivity activity = (MainActivity)Xamarin.Forms.Forms.Context;

            activity.MediaPickerNonVideo = null;
            activity.MediaPickerVideo = null;
            // Video mode is marked by false, so a later image call switches the shared flag back.
            ImageSelected = false;
            activity.MediaPickerVideo = mp_video;
            activity.StartActivityForResult(
                Intent.CreateChooser(videoIntent, "Select video"), 1);


            mp_video.GotImage = false;
            return mp_video;
        }



        public string LoadPassword(string Username)
        {
            return Bravatec.Xamarin.Droid.SettingsManager.LoadPassword(Username);
        }



        public bool SavePassword(string Username, string Password)
        {
            return Bravatec.Xamarin.Droid.SettingsManager.SavePassword(Username, Password);
        }

        public string InternetConnectionStatus()
        {
            return Bravatec.Xamarin.Droid.SettingsManager.InternetConnectionStatus();
        }

        /// <summary>
        /// Has no effect on Android.
        /// </summary>
        public void SetSleepMode(bool On)
        {
        }

        public global::Xamarin.Forms.Maps.Position GetCurrentLocation()
        {
            locMgr = (Android.Locations.LocationManager)
                Android.App.Application.Context.GetSystemService("location");

            var locationCriteria = new Android.Locations.Criteria() { Accuracy = Android.Locations.Accuracy.Fine };
            // Uses whichever enabled provider comes first in the returned list, not the most
            // accurate one.
            IList<string> acceptableProviders = locMgr.GetProviders(enabledOnly: true);
            if (acceptableProviders.Any())
                _locationProvider = acceptableProviders.First();
            else _locationProvider = String.Empty;
            // With no enabled provider, the previous position (initially 0, 0) is returned
            // unchanged.
            if (string.IsNullOrEmpty(_locationProvider))
                return p_CurrentLocation;
            // Returns a cached fix without requesting a new one, and it can be null; a null result
            // leaves the stored position unchanged.
            _currentLocation = locMgr.GetLastKnownLocation(_locationProvider);
            if (_currentLocation != null)
                p_CurrentLocation = new Position(_currentLocation.Latitude, _currentLocation.Longitude);
            return p_CurrentLocation;
        }
        public List<string> GetExternalStorage()
        {
            // Joins the external storage root and the Downloads folder name, for example
            // "/storage/emulated/0" + "/" + "Download".
            string documentsPath = Android.OS.Environment.ExternalStorageDirectory.Path + @"/" + Android.OS.Environment.DirectoryDownloads;
            // Lists only the top-level files as full paths, and throws if the folder does not
            // exist.
            var filePaths = Directory.GetFiles(documentsPath);
            return filePaths.ToList();

        }
        /// <summary>
        /// Reads the named file in Downloads fully into a byte array sized to the file's length.
        /// </summary>
        public byte[] SaveFiles(string filename)
        {
            // Get the root path in android device.
            string documentsPath = Android.OS.Environment.ExternalStorageDirectory.Path + @"/" + Android.OS.Environment.DirectoryDownloads;
            // Path.Combine returns filename unchanged if it is an absolute path.
            string filePath = System.IO.Path.Combine(documentsPath, filename);
            byte[] buffer;
            using (FileStream file = File.OpenRead(filePath))
            {
                buffer = new byte[file.Length];
                // Read may return fewer bytes than asked. For a 10000-byte file, a first read of
                // 4096 leaves sum at 4096 and length at 5904, and the loop repeats until length
                // reaches 0.
                int length = (int)file.Length;  // get file length
                int count;                      // actual number of bytes read
                int sum = 0;                    // total number of bytes read

                // read until Read method returns 0 (end of the stream has been reached)
                while (length > 0 && (count = file.Read(buffer, sum, length)) > 0)
                {
                    sum += count;  // sum is a buffer offset for next reading
                    length -= count;
                }
                // If Read returns 0 early, for example because the file shrank, the rest of the
                // buffer stays zero-filled.
                return buffer;
            }
        }

        public string EncryptToken(string textToEncrypt, string encryptionPassword)
        {
            return Bravatec.Xamarin.Droid.SecurePassword.Encrypt(textToEncrypt, encryptionPassword);
        }

        public string DecryptToken(string textToDecrypt, string decryptionPassword)
        {
            return Bravatec.Xamarin.Droid.SecurePassword.Decrypt(textToDecrypt, decryptionPassword);
        }
    }
}
