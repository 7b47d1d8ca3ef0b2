/*
 * Starts the Android app head on a simulated phone against the shared test server and checks what
 * its settings manager offers: saved settings and passwords, token encryption, network status,
 * location, the downloads folder, the media picker, SSO app links and the notification and Play
 * Services checks at start-up. Each test starts its own phone, and phones given the same files
 * folder share stored data.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Bravatec.Xamarin.Forms;
using QuaviVik.Droid;
using QuaviVik.Stubs.Android;
using Xamarin.Forms;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class AndroidHeadTests
    {
        private readonly ServerFixture _server;

        public AndroidHeadTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Each phone gets the server address, its own files folder unless one is passed, an API
        /// level and a Play Services value, and has the main activity started before it is
        /// returned.
        /// </summary>
        private Phone.Phone Started(string files = null, int apiLevel = 33, int playServices = 0)
        {
            var phone = new Phone.Phone(_server.Url.ToString(), files ?? StartTests.NewFilesFolder(), apiLevel, playServices);
            phone.Start(typeof(MainActivity));
            return phone;
        }

        /// <summary>
        /// Read fresh on each use; the cast throws InvalidCastException if the registered
        /// ISettingsManager is not a SettingsManager.
        /// </summary>
        private static SettingsManager Settings
        {
            get { return (SettingsManager)DependencyService.Get<ISettingsManager>(); }
        }

        [Fact]
        public void SettingsAndTheSavedPasswordOutlastTheAppAndTheNetworkStateIsReported()
        {
            // Both starts get this folder, so the second app run reads what the first saved.
            string files = StartTests.NewFilesFolder();
            using (Started(files))
            {
                Settings.Save("Colour", "pink");
                Settings.SavePassword("manager", "manager1");
                // NetworkAvailable is static state shared with other tests, so it is set back to
                // true before the block ends.
                QuaviVik.Stubs.DeviceBridge.NetworkAvailable = false;
                Assert.Equal("no connection", Settings.InternetConnectionStatus());
                QuaviVik.Stubs.DeviceBridge.NetworkAvailable = true;
                Assert.NotEqual("no connection", Settings.InternetConnectionStatus());
            }
            using (Started(files))
            {
                Assert.Equal("pink", Settings.Load("Colour"));
                Assert.Equal("manager1", Settings.LoadPassword("manager"));
                Assert.Null(Settings.Load("Never saved"));
            }
        }

        [Fact]
        public void ATokenComesBackOnlyWithThePasswordItWasEncryptedWith()
        {
            using (Started())
            {
                string encrypted = Settings.EncryptToken("session-token", "device-1");

                Assert.DoesNotContain("session-token", encrypted);
                Assert.Equal("session-token", Settings.DecryptToken(encrypted, "device-1"));
                // ThrowsAny accepts CryptographicException or any type derived from it, so the
                // test does not fix which exact error a wrong password gives.
                Assert.ThrowsAny<CryptographicException>(() => Settings.DecryptToken(encrypted, "device-2"));
            }
        }

        [Fact]
        public void TheLocationIsTheFirstEnabledProvidersLastFixOrZeroWithNone()
        {
            using (Started())
            {
                Assert.Equal(0, Settings.GetCurrentLocation().Latitude);

                // With network off and gps on, gps is the provider read, so its last known fix is
                // what comes back.
                AndroidDevice.Location.Providers["network"] = false;
                AndroidDevice.Location.Providers["gps"] = true;
                AndroidDevice.Location.LastKnown["gps"] = new Android.Locations.Location("gps") { Latitude = 51.5, Longitude = -0.12 };
                var position = Settings.GetCurrentLocation();

                Assert.Equal(51.5, position.Latitude);
                Assert.Equal(-0.12, position.Longitude);
            }
        }

        [Fact]
        public void DownloadsListsItsOwnFilesAndReadsOneWhole()
        {
            string files = StartTests.NewFilesFolder();
            string downloads = Path.Combine(files, "sdcard", "Download");
            Directory.CreateDirectory(Path.Combine(downloads, "sub"));
            File.WriteAllText(Path.Combine(downloads, "notes.txt"), "staff notes");
            // The file in the sub folder must not be listed: the expected array holds only
            // notes.txt.
            File.WriteAllText(Path.Combine(downloads, "sub", "hidden.txt"), "x");
            using (Started(files))
            {
                Assert.Equal(new[] { Path.Combine(downloads, "notes.txt") }, Settings.GetExternalStorage());
                Assert.Equal("staff notes", System.Text.Encoding.UTF8.GetString(Settings.SaveFiles("notes.txt")));
            }
        }

        [Fact]
        public void ThePickedFileReachesTheMediaPickerTheActivityHolds()
        {
            string files = StartTests.NewFilesFolder();
            string photo = Path.Combine(files, "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            using (var phone = Started(files))
            {
                // The video picker is opened and answered with the photo path; only that picker
                // ends up set, holding the path without an image.
                phone.Run("call InitMediaPicker_video");
                phone.Run("answer " + photo);

                var activity = (MainActivity)phone.Activity;
                Assert.Null(activity.MediaPickerNonVideo);
                Assert.Equal(photo, activity.MediaPickerVideo.FilePath);
                Assert.False(activity.MediaPickerVideo.GotImage);
            }
        }

        [Fact]
        public void AnAppLinkWithAnIssuedSsoValueLogsInToTheMenu()
        {
            var dataAccess = new DataAccess();
            var manager = dataAccess.GetObject<LoginResult>(ServerFixture.Call(cb => dataAccess.Login("manager", "manager1", null, cb)));
            // SsoSet is a web method, so the session goes in the params under Session, as Dispatch
            // reads it; it returns the SSO value that the app link below carries.
            var sso = dataAccess.GetObject<StringResult>(ServerFixture.Call(cb => dataAccess.GetData("SsoSet", new System.Collections.Generic.List<Param>
                { new Param("Session", manager.SessionId), new Param("Key", 42), new Param("Guid", Guid.Empty.ToString()) }, cb))).Value;

            using (var phone = Started())
            {
                // Opening the link makes the app log in with that value, and the menu heading
                // shows the login worked; Store.UseSso removes the value on that login, so the
                // same link would not work twice.
                Assert.Contains("== Menu", phone.Run("link consoleapps10://uk.co.QuaviVik/Login?SSO=" + sso));
            }
        }

        [Fact]
        public void TheChannelIsCreatedFromApi26AndAnUnresolvablePlayServicesErrorFinishes()
        {
            // API level 26 gets the notification channel "All" and level 25 gets none; Play
            // Services value 1 leaves the activity running while 8 makes it finish.
            using (Started(apiLevel: 26))
            {
                Assert.Contains(AndroidDevice.Notifications.Channels, c => c.Id == "All");
            }
            using (var phone = Started(apiLevel: 25, playServices: 1))
            {
                Assert.Empty(AndroidDevice.Notifications.Channels);
                Assert.False(phone.Activity.IsFinishing);
            }
            using (var phone = Started(playServices: 8))
            {
                Assert.True(phone.Activity.IsFinishing);
            }
        }
    }
}
