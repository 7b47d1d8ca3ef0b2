/*
 * Checks the first page a new install shows, that a saved account sends the next start straight to
 * a filled login page, and the styling of an entry. NewFilesFolder gives each phone its own empty
 * temp folder, and the other test classes use it too. Two phones sharing one folder is how the
 * saved account carries over to the second start.
 */
using System;
using System.IO;
using QuaviVik.Droid;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class StartTests
    {
        private readonly ServerFixture _server;

        public StartTests(ServerFixture server)
        {
            _server = server;
        }

        public static string NewFilesFolder()
        {
            // Format "N" writes the GUID as 32 hex digits with no dashes, so each call creates a
            // new folder name.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quavivik-test-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void TheFirstPageIsLandingWithoutASavedAccountAndLoginWithOne()
        {
            string files = NewFilesFolder();
            using (var phone = new Phone.Phone(_server.Url.ToString(), files))
            {
                Assert.Contains("Welcome to QuaviVik", phone.Start(typeof(MainActivity)));
                phone.Run("tap 1");
                phone.Run("type 1 staff1");
                phone.Run("type 2 staff1");
                Assert.Contains("== Menu", phone.Run("tap 3"));
            }

            // Same files folder as above, so this phone starts with the account the first one
            // saved.
            using (var phone = new Phone.Phone(_server.Url.ToString(), files))
            {
                string screen = phone.Start(typeof(MainActivity));
                Assert.Contains("(Login) ==", screen);
                Assert.Contains("entry \"staff1\" (Username)", screen);
            }
        }

        [Fact]
        public void AnEntryGetsTheGreyFillAndPaddingOfCustomEntry()
        {
            using (var phone = new Phone.Phone(_server.Url.ToString(), NewFilesFolder()))
            {
                phone.Start(typeof(MainActivity));

                // Opening the login page shows the username entry's grey fill and 5,10,5,10
                // padding in the screen text.
                Assert.Contains("(Username) {bg #EFEFEF, pad 5,10,5,10}", phone.Run("tap 1"));
            }
        }
    }
}
