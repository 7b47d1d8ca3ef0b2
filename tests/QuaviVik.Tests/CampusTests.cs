/*
 * Exercises the home screen and the campus features reached from it: tiles, the Discover folder
 * browser, campus search with its history, portal links and the footer tabs. Most tests log in
 * through the shared server fixture and find controls by visible text. TapOn walks up from a label
 * to the numbered line that owns it, and Number reads the number printed before a given label.
 * Opened files and links are checked through the phone's record of opened URIs. A few are then
 * checked against the server, either by fetching them over HTTP or by logging in with the sign-on
 * token they carry.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Forms;
using QuaviVik.Stubs;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class CampusTests
    {
        private readonly ServerFixture _server;

        public CampusTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void HomeTilesOpenAPageAndDiscoverWhoseSearchedFolderOpensItsFile()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                string home = phone.Screen();
                Assert.Contains("70%\nCourses\n100%\nChecklists\n", home);
                Assert.Contains("My Courses\n  85%\n", home);
                Assert.Contains("  Team Progress\n[", home);
                // Nothing has crashed while logging in and drawing the home screen.
                Assert.Empty(phone.Crashes);
                Assert.Contains("== < Library (Bookshelf) ==\nFire Safety\n", TapOn(phone, "Fire Safety Library"));
                phone.Run("back");

                TapOn(phone, "Discover");
                // The search entry is found by its empty text and placeholder; typing filters the
                // folders so only matching ones remain.
                string found = phone.Run("type " + Number(phone.Screen(), "entry \"\" (Search...)") + " safety");
                Assert.Contains("  Fire Safety Policy\n", found);
                Assert.DoesNotContain("Staff Handbook", found);
                Assert.Contains("  Evacuation Plan\n", TapOn(phone, "Fire Safety"));
                TapOn(phone, "Evacuation Plan");

                string file = phone.OpenedUris.Last();
                Assert.Equal(_server.Url + "files/resources/305_EvacuationPlan.pdf", file);
                // Downloads the opened file from the test server; a PDF begins with the "%PDF"
                // header.
                Assert.StartsWith("%PDF", new HttpClient().GetStringAsync(file).Result);

                // The entry's label now carries the text typed earlier, so it is looked up as
                // "safety" rather than empty; typing replaces that text.
                string all = phone.Run("type " + Number(phone.Screen(), "entry \"safety\" (Search...)") + " staff");
                Assert.Contains("  Staff Handbook\n", all);
                Assert.Contains("Courses completed: 1 of 2", TapOn(phone, "My Stats"));
            }
        }

        [Fact]
        public void ADiscoverFolderOpensWhateverItsIdAndItsBackButtonReturnsToItsParent()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                TapOn(phone, "Discover");
                Assert.Contains("  Cocktails\n", TapOn(phone, "Bar Guides"));
                Assert.Contains("No Results", TapOn(phone, "Cocktails"));

                // TapOn picks the last line with this text, which inside the empty folder is the
                // folder's own back button, so the parent's listing with both folders reappears.
                string back = TapOn(phone, "Cocktails");
                Assert.Contains("  Bar Guides\n", back);
                Assert.Contains("  Cocktails\n", back);
            }
        }

        [Fact]
        public void CampusSearchLaunchesAnELearningResultInTheBrowserSignedIn()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                Assert.Matches(@"History\n\[\d+\] fire safety\n(.|\n)*Popular\n\[\d+\] allergens\n", TapOn(phone, "Search"));
                // On this page entry 3 is the search field and entry 2 the search button, as the
                // later search tests also assume.
                phone.Run("type 3 fire");
                Assert.Contains("  Fire Warden Induction\n  eLearning\n", phone.Run("tap 2"));
                TapOn(phone, "Fire Safety Awareness");

                string opened = phone.OpenedUris.Last();
                Assert.StartsWith("https://course.learning.example/?SSO=", opened);
                var dataAccess = new DataAccess();
                // The text after "SSO=" is a sign-on token; logging in with it instead of a name
                // and password shows whose session the browser link carries.
                var login = dataAccess.GetObject<LoginResult>(ServerFixture.Call(cb => dataAccess.Login(null, null, opened.Substring(opened.IndexOf("SSO=") + 4), cb)));
                Assert.Equal(1001, login.MultiUserInfo.MultiUserId);
            }
        }

        [Fact]
        public void CampusSearchOpensALibraryPdfOnAnOlderAndroidOnceStorageIsGranted()
        {
            // This test builds its own phone on a fresh files folder instead of using the
            // fixture's login, and grants storage access first so the PDF can be written to the
            // device's downloads folder.
            string files = StartTests.NewFilesFolder();
            DeviceBridge.Permissions["Storage"] = "Granted";
            using (var phone = new Phone.Phone(_server.Url.ToString(), files, 25))
            {
                // Starts the Android main activity and logs in by hand: tap 1, the two credential
                // entries, then tap 3.
                phone.Start(typeof(QuaviVik.Droid.MainActivity));
                phone.Run("tap 1");
                phone.Run("type 1 manager");
                phone.Run("type 2 manager1");
                phone.Run("tap 3");
                TapOn(phone, "Search");
                phone.Run("type 3 policy");
                phone.Run("tap 2");
                TapOn(phone, "Fire Safety Policy");

                // The opened URI is a local file path under the phone's files folder, not a server
                // URL.
                string pdf = new Uri(phone.OpenedUris.Last()).LocalPath;
                Assert.StartsWith(Path.Combine(files, "sdcard", "Download"), pdf);
                Assert.EndsWith("FireSafetyPolicy.pdf", pdf);
                Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            }
            // Clears the granted permission so it does not carry over into other tests.
            DeviceBridge.Permissions.Remove("Storage");
        }

        [Fact]
        public void ASearchNeedsThreeCharactersAndADeletedHistoryEntryIsGone()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                TapOn(phone, "Search");
                phone.Run("type 3 fo");
                Assert.Contains("Search term must be at least 3 characters", phone.Run("tap 2"));
                phone.Run("answer OK");

                string shown = phone.Run("type 3 ");
                // The control numbered one after a history entry deletes that entry: with food
                // hygiene at [5], this taps 6. Reopening the search page below shows the deletion
                // was kept.
                string history = phone.Run("tap " + (int.Parse(Number(shown, "food hygiene")) + 1));
                Assert.DoesNotContain("] food hygiene\nimage", history);
                Assert.Contains("] allergens\nimage", history);
                phone.Run("back");
                Assert.DoesNotContain("] food hygiene\nimage", TapOn(phone, "Search"));
            }
        }

        [Fact]
        public void TilesShowComingSoonForAnUnknownPageAndOpenAPortalWithOrWithoutSignOn()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                Assert.Contains("+-- alert: Coming Soon --", TapOn(phone, "Rewards"));
                phone.Run("answer OK");
                Assert.Contains("+-- alert: Coming Soon --", TapOn(phone, "Account Settings"));
                phone.Run("answer OK");

                TapOn(phone, "Prepped");
                // The first portal opens its login page with a return address into the app and a
                // sign-on token; the second opens a plain address without one.
                Assert.Matches("^https://site-a.example/Login.aspx\\?ReturnUrl=cplapps10://uk.co.quavivik&SSO=.+", phone.OpenedUris.Last());
                TapOn(phone, "Pathway Portal");
                Assert.Equal("https://site-b.example/", phone.OpenedUris.Last());
            }
        }

        [Fact]
        public void TheFooterTabsOpenTheirPagesAndMarkTheChosenOne()
        {
            using (var phone = _server.LoggedIn("staff2", "staff2"))
            {
                // The home tab's selected icon is absent on the first home screen and present
                // after tapping the Home tab.
                Assert.DoesNotContain("nav_home_selected.svg", phone.Screen());
                Assert.Contains("== < Activity Centre (ActivityCenter) ==\nNews: ", TapOn(phone, "Activity"));
                phone.Run("back");
                Assert.Contains("[1] button \"Health and Safety\"\n[2] button \"Onboarding\"", TapOn(phone, "Library"));
                phone.Run("back");
                Assert.Contains("== < My Stats (StatsIndividual) ==", TapOn(phone, "Stats"));
                phone.Run("back");
                Assert.Contains("image nav_home_selected.svg\n  Home\n", TapOn(phone, "Home"));
            }
        }

        /// <summary>
        /// Taps what shows this text, the last such on the screen: a numbered line, or the numbered line it is under.
        /// </summary>
        private static string TapOn(Phone.Phone phone, string text)
        {
            var lines = phone.Screen().Split('\n');
            // Strips a leading "[n] " before comparing, so a label on its own numbered line
            // matches too. Taking the last match prefers later occurrences, such as a page's own
            // back button, over earlier list entries.
            int i = Array.FindLastIndex(lines, l => Regex.Replace(l, @"^\[\d+\] ", "").Trim() == text);
            // Walks up to the nearest line that starts with a bracket once indented: "[7] tap:",
            // an image line, then "  Discover" taps 7. A text absent from the screen gives index
            // -1, and the lookup throws.
            while (!lines[i].TrimStart().StartsWith("["))
            {
                i--;
            }
            return phone.Run("tap " + Regex.Match(lines[i], @"\[(\d+)\]").Groups[1].Value);
        }

        private static string Number(string screen, string text)
        {
            // Returns the number in the first "[n] text" match, or an empty string when the text
            // is not on screen.
            return Regex.Match(screen, @"\[(\d+)\] " + Regex.Escape(text)).Groups[1].Value;
        }
    }
}
