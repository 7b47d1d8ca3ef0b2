/*
 * Walks the certificates and stats pages as staff and as a manager. The local Tap finds the first
 * screen line showing a text or image name and climbs to the nearest numbered line above it, since
 * a row's text sits on unnumbered lines under its number. Rows counts rows in the screen text.
 * Tests check certificate links and refusals, team stats paging, filtering, search and one
 * person's page.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class StatsTests
    {
        private readonly ServerFixture _server;

        public StatsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Taps the first numbered thing that shows this text (or image): the line itself, or the row or tap it stands in.
        /// </summary>
        private static string Tap(Phone.Phone phone, string text)
        {
            var lines = phone.Screen().Split('\n').ToList();
            // A line matches if it equals the text once trimmed or ends in a space and the text,
            // as an image line ending in its name does.
            int i = lines.FindIndex(l => l.Trim() == text || l.EndsWith(" " + text));
            // If no line matches, i is -1 and indexing throws; the same happens if no numbered
            // line lies above the match.
            while (!Regex.IsMatch(lines[i], @"^\s*\[\d+\]"))
            {
                i--;
            }
            // The number between the brackets of the found line is what the phone taps.
            return phone.Run("tap " + Regex.Match(lines[i], @"\[(\d+)\]").Groups[1].Value);
        }

        private static int Rows(string screen)
        {
            // Each row is a numbered line ending in "] row" followed by a newline, so counting
            // that pattern counts rows.
            return Regex.Matches(screen, @"\] row\n").Count;
        }

        [Fact]
        public void StaffOpenTheCertificateOfAPassedCourse()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                Assert.Contains("Food Hygiene Level 2", ServerFixture.Tap(phone, "Certificates"));

                // The certificate opens as a web view whose address ends in a 36-character session
                // id of hex digits and dashes.
                Assert.Matches(@"\(ViewCertificate\) ==\nweb https://certificates\.example/xconsole/Certificate\.ashx\?SessionId=[0-9a-f-]{36}$", Tap(phone, "Food Hygiene Level 2"));
            }
        }

        [Fact]
        public void AManagerSeesWhoInTheTeamHoldsACourse()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "Certificates");
                Tap(phone, "Descendants");
                string people = phone.Run("tap 5");
                Assert.Contains("[5] Descendants\n[6] row\n  Sam Reed\n", people);
                // The people list must render without the phone reporting a crash.
                Assert.DoesNotContain("crashed", people);
                Tap(phone, "Courses");

                string screen = Tap(phone, "Food Hygiene Level 2");
                Assert.Matches(@"Sam Reed\n\s*Apr 02\n2024", screen);
                Assert.Matches(@"Jordan Pike\n\s*Mar 01\n2024", screen);
                // Neither of these two people has a date line under their name, so neither is
                // shown as holding the course.
                Assert.DoesNotMatch(@"(Alex Boyd|Morgan Hale)\n\s*\w{3} \d\d\n", screen);
            }
        }

        [Fact]
        public void AManagerPagesAndFiltersTheTeamStatsToFailuresAndOpensAPerson()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                Assert.Contains("Allergen Awareness\nIn progress 40%", ServerFixture.Tap(phone, "Stats"));
                string team = ServerFixture.Tap(phone, "TEAM STATS");
                // The first load holds 50 rows; scrolling loads more, for 55 in all.
                Assert.Equal(50, Rows(team));
                Assert.Matches(@"\[9\] row\n\s*Morgan Hale\n", team);
                Assert.Equal(55, Rows(phone.Run("scroll 9")));
                // Tapping a course icon in a row raises an alert naming the most accessed course.
                Assert.Contains("| Most accessed course: Food Hygiene Level 2", Tap(phone, "https://cdn.example/courses/401-icon.png"));
                phone.Run("answer OK");

                Tap(phone, "Bravatec.Xamarin.Shell.Images.filter.svg");
                // Choosing Failed in the filter leaves 8 rows and drops the people who did not
                // fail.
                string failed = phone.Run("answer Failed");
                Assert.Contains("Alex Boyd", failed);
                Assert.DoesNotContain("Sam Reed", failed);
                Assert.DoesNotContain("Morgan Hale", failed);
                Assert.Equal(8, Rows(failed));

                string person = Tap(phone, "Alex Boyd");
                Assert.Contains("== < Alex Boyd (StatsIndividual) ==", person);
                Assert.Contains("Food Hygiene Level 2\nFailed", person);
            }
        }

        [Fact]
        public void ACertificateIsRefusedWhenFakedNotOnlineOrForManagersOnly()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                ServerFixture.Tap(phone, "Certificates");
                Assert.Contains("This course was not completed on this platform.", Tap(phone, "Wine Knowledge"));
                phone.Run("answer OK");
                Assert.Contains("Certificate not available online for this course.", Tap(phone, "Fire Safety"));
            }
            using (var phone = _server.LoggedIn("staff2", "staff2"))
            {
                ServerFixture.Tap(phone, "Certificates");
                Assert.Contains("Only Managers are allowed to save your certificate", Tap(phone, "Customer Service"));
            }
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "Certificates");
                Assert.Contains("(ViewCertificate) ==", Tap(phone, "Certificate"));
            }
        }

        [Fact]
        public void TheTeamStatsSearchByNameAndAFailedSearchWithoutFailuresShowsNoStats()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "Stats");
                ServerFixture.Tap(phone, "TEAM STATS");
                phone.Run("type 5 reed");
                string cleared = Tap(phone, "Bravatec.Xamarin.Shell.Images.whiteOnGreyX.png");
                // The clear icon empties the search entry without leaving the page disabled.
                Assert.Contains("[5] entry \"\" (Search (by name or position))", cleared);
                Assert.DoesNotContain("(disabled)", cleared);
                // After clearing, the full list comes back: 55 rows once scrolled.
                Assert.Equal(55, Rows(phone.Run("scroll 9")));
                phone.Run("type 5 reed");
                string found = Tap(phone, "Bravatec.Xamarin.Shell.Images.search.svg");
                // Searching "reed" leaves a single row.
                Assert.Equal(1, Rows(found));
                Assert.Contains("Sam Reed", found);

                Tap(phone, "Bravatec.Xamarin.Shell.Images.filter.svg");
                phone.Run("answer Failed");
                phone.Run("type 5 Hale");
                string none = Tap(phone, "Bravatec.Xamarin.Shell.Images.search.svg");
                // The Failed filter stays on, and a name search matching no one who failed gives
                // no rows and "No Stats".
                Assert.Equal(0, Rows(none));
                Assert.Contains("No Stats", none);
            }
        }
    }
}
