/*
 * Drives the benefits tiles and the coffee chats list through a scripted phone, logged in as one
 * of the users each test names. Each step reads the phone's text dump, where a tappable line
 * starts with its number in brackets, and turns a visible label into a "tap n" command. TapTile
 * finds a tile by its image name, Act finds an action under a chat row, and Tap pulls the number
 * out of the chosen line. Each command returns the new screen, which the assertions then search.
 */
using System.Linq;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class BenefitsTests
    {
        private readonly ServerFixture _server;

        public BenefitsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void BenefitsDrillsDownToAContentPageWithItsBannerWhoseBookshelfLinkOpensTheFile()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                ServerFixture.Tap(phone, "Benefits");
                string wellbeing = TapTile(phone, "9401_Wellbeing.png");
                Assert.Contains("[1] < Back", wellbeing);
                string content = TapTile(phone, "9411_EmployeeAssistance.png");
                Assert.Contains("(BenefitsContent) ==\nweb (html)\n  image https://resources.example/media/9412_AssistanceBanner.png\n  Employee Assistance\n  Free and confidential support", content);
                // Entry 1 on the content page is its bookshelf link, which opens the handbook as a
                // file under the test server's URL.
                phone.Run("tap 1");
                Assert.Equal(_server.Url + "files/resources/301_StaffHandbook.pdf", phone.OpenedUris.Last());

                // Back returns to the wellbeing subpage, where entry 1 is its back link, so the
                // top-level benefits page comes back and shows no back link of its own.
                phone.Run("back");
                Assert.Contains("9402_Savings.png", phone.Run("tap 1"));
                Assert.DoesNotContain("< Back", phone.Screen());
            }
        }

        [Fact]
        public void ALeafLinkOpensItsLibraryCategoryOrItsResource()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "Benefits");
                TapTile(phone, "9401_Wellbeing.png");
                Assert.Contains("(Bookshelf) ==\nHealth and Safety\n[1] button \"Fire Safety\"", TapTile(phone, "9413_HealthAndSafety.png"));
                phone.Run("back");
                // Backing out of the bookshelf leaves the wellbeing subpage, where entry 1 is the
                // back link to the top-level tiles, so the savings tile can be found next.
                phone.Run("tap 1");

                TapTile(phone, "9402_Savings.png");
                TapTile(phone, "9421_StaffDiscounts.png");
                Assert.Equal(_server.Url + "files/resources/307_StaffDiscounts.pdf", phone.OpenedUris.Last());
            }
        }

        [Fact]
        public void MarkCompleteChangesTheChatsStatus()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                string chats = ServerFixture.Tap(phone, "Coffee Chats");
                // Row 3 is the chat still to be done; after the action the same row shows the new
                // status and no longer offers the action.
                Assert.Contains("[3] row\n  Career goals\n  Alex Boyd\n  Tue 20 May 2025, 15:30\n  To be completed", chats);
                string done = Act(phone, "Career goals", "Mark Complete");
                Assert.Contains("Career goals\n  Alex Boyd\n  Tue 20 May 2025, 15:30\n  Completed", done);
                Assert.DoesNotContain("Mark Complete", done);
            }
        }

        [Fact]
        public void ArchiveMovesAChatToTheArchivedListAndWithoutTheApiTheTileAsksToSetUpTheAccount()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                ServerFixture.Tap(phone, "Coffee Chats");
                // Each action returns the refreshed list, so the chat must vanish from the current
                // list and appear under the archived tab, and the reverse after unarchiving.
                Assert.DoesNotContain("Settling in", Act(phone, "Settling in", "Archive"));
                Assert.Contains("Settling in", ServerFixture.Tap(phone, "Archived"));
                Assert.DoesNotContain("Settling in", Act(phone, "Settling in", "Unarchive"));
                Assert.Contains("Settling in", ServerFixture.Tap(phone, "Current"));
            }
            // This user has no account for the chat service, so the tile raises an alert instead
            // of the list, and confirming it opens the identity site.
            using (var phone = _server.LoggedIn("staff2", "staff2"))
            {
                Assert.Contains("+-- alert: Account not configured --", ServerFixture.Tap(phone, "Coffee Chats"));
                phone.Run("answer OK");
                Assert.Equal("https://identity.example/", phone.OpenedUris.Last());
            }
        }

        /// <summary>
        /// Taps the benefits tile that shows this image.
        /// </summary>
        private static string TapTile(Phone.Phone phone, string image)
        {
            // The tile's number sits on the line just above the one ending with the image name:
            // with "[4] tap:" followed by the image line, this taps 4. An image not on screen
            // gives index -1, and the lookup at -2 throws.
            var lines = phone.Screen().Split('\n').ToList();
            return Tap(phone, lines[lines.FindIndex(l => l.EndsWith(image)) - 1]);
        }

        /// <summary>
        /// Taps a context action of the chat row with this topic.
        /// </summary>
        private static string Act(Phone.Phone phone, string topic, string action)
        {
            var lines = phone.Screen().Split('\n').ToList();
            // The search starts at the row whose trimmed line equals the topic, so the first
            // matching action line after it belongs to that row. If the topic is absent, FindIndex
            // gives -1, Skip treats that as nothing to skip, and the whole screen is searched.
            return Tap(phone, lines.Skip(lines.FindIndex(l => l.Trim() == topic)).First(l => l.EndsWith("action \"" + action + "\"")));
        }

        private static string Tap(Phone.Phone phone, string line)
        {
            line = line.Trim();
            // Takes the digits between the leading bracket and the first closing one: "[12] row"
            // yields "12". The trimmed line must start with the bracket.
            return phone.Run("tap " + line.Substring(1, line.IndexOf(']') - 1));
        }
    }
}
