/*
 * Drives a logged-in phone session against a server to check how a manager reviews a team member's
 * checklists: signing items off, ticking a whole group, undoing that, and filtering to started
 * items. The phone's screen is text in which each tappable line starts with a bracketed number,
 * and the helpers turn visible text into the number that "tap" needs. OpenedStaff1 opens the
 * member's folders and returns the outstanding count from before any change. Home and Outstanding
 * then read that count again so it can be compared. Tests that build their own ServerFixture set
 * Options.BravatecApiBaseUrl back to the shared fixture's Url at the end.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Forms;
using Xunit;

namespace QuaviVik.Tests
{
    /// <summary>
    /// xUnit gives every class in the "server" collection the same ServerFixture instance and does
    /// not run those classes in parallel.
    /// </summary>
    [Collection("server")]
    public class TeamChecklistsTests
    {
        private readonly ServerFixture _server;

        public TeamChecklistsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The number of the tappable line `up` tappable lines over the first line holding the text (0: the nearest, a
        /// row's box or a member's row).
        /// </summary>
        private static string Number(Phone.Phone phone, string text, int up = 0)
        {
            var lines = phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // Keeps only the lines above the first match that start with a bracketed number,
            // reversed so the nearest comes first. For an item row, 0 is its box, 1 its button and
            // 2 the row itself. If the text is absent, FindIndex gives -1, Take yields nothing and
            // ElementAt throws.
            string line = lines.Take(lines.FindIndex(l => l.Contains(text))).Where(l => Regex.IsMatch(l, @"^\[\d+\]")).Reverse().ElementAt(up);
            // Cuts out the digits between the brackets, so "[12] tap:" gives "12".
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        /// <summary>
        /// The number of the home icon, which goes back to the team: the tappable line after the tab buttons.
        /// </summary>
        private static string Home(Phone.Phone phone)
        {
            // These lines are not trimmed, so only an unindented line starting with "[" after the
            // tab buttons matches.
            string line = phone.Screen().Split('\n').SkipWhile(l => !l.EndsWith("button \"Staff checklists\"")).Skip(1).First(l => l.StartsWith("["));
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        /// <summary>
        /// staff1's outstanding count on the team list.
        /// </summary>
        private static string Outstanding(Phone.Phone phone)
        {
            var lines = phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // The count is the line just above the member's name. A missing name makes IndexOf
            // return -1, and the index -2 throws.
            return lines[lines.IndexOf("Sam Reed") - 1];
        }

        /// <summary>
        /// As the manager, opens Checklists → Staff checklists → staff1 and shows all his folders (not only the
        /// overdue ones); the outstanding count the team list showed.
        /// </summary>
        private static string OpenedStaff1(Phone.Phone phone)
        {
            ServerFixture.Tap(phone, "Checklists");
            ServerFixture.Tap(phone, "Staff checklists");
            string count = Outstanding(phone);
            // Run returns the screen after the tap. The regex requires Bar Service to be listed
            // under Folders with a navigation arrow.
            Assert.Matches(@"Folders\n\[\d+\] tap:\n  image Bravatec.Xamarin.Shell.Images.navigation_arrow.png\n  Bar Service\n", phone.Run("tap " + Number(phone, "Sam Reed")));
            ServerFixture.Tap(phone, "<  Sam Reed");
            return count;
        }

        [Fact]
        public void TheManagerSignsOffAnItemWaitingForHimAndTheMembersCountFalls()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                string count = OpenedStaff1(phone);
                phone.Run("tap " + Number(phone, "Bar Service"));
                // Up 2 opens the item's own row rather than its box or button.
                phone.Run("tap " + Number(phone, "Check ID at the bar", 2));
                Assert.Contains("Check ID at the bar\nAwaiting Manager", phone.Screen());
                Assert.Contains("Check ID at the bar\nAuthorised", phone.Run("tap " + Number(phone, "Authorise")));
                phone.Run("back");

                phone.Run("tap " + Home(phone));
                // Authorising one awaiting item lowers the team list count by exactly one.
                Assert.Equal((int.Parse(count) - 1).ToString(), Outstanding(phone));
            }
        }

        [Fact]
        public void TheManagerSignsOnlySelfSignedOrManagerOnlyItemsAndNoneOnceTheFinalIsSigned()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                OpenedStaff1(phone);
                string screen = phone.Run("tap " + Number(phone, "Bar Service"));
                // Disabled boxes stop the manager ticking these items from the list, so each is
                // opened below to see why authorising is refused.
                Assert.Contains("tap: (disabled)\n    [ ]\n  Pour a pint", screen);
                Assert.Contains("tap: (disabled)\n    [ ]\n  Clean the glass washer", screen);
                phone.Run("tap " + Number(phone, "Pour a pint", 2));
                Assert.Contains("This checklist item has not yet been signed off by this team member", phone.Run("tap " + Number(phone, "Authorise")));
                phone.Run("answer OK");
                phone.Run("back");
                phone.Run("tap " + Number(phone, "Clean the glass washer", 2));
                Assert.Contains("This checklist item has been marked as Not Applicable", phone.Run("tap " + Number(phone, "Authorise")));
                phone.Run("answer OK");
                phone.Run("back");
                // Unlike Bar Service's items, this Cellar box is enabled.
                Assert.Contains("tap:\n    [ ]\n  Clean the beer lines", phone.Run("tap " + Number(phone, "Cellar")));
                Assert.Contains("Check ID at the bar", ServerFixture.Tap(phone, "<  Cellar"));

                phone.Run("tap " + Home(phone));
                phone.Run("tap " + Number(phone, "Sam Reed"));
                phone.Run("tap " + Number(phone, "Closing Up"));
                // Closing Up's final item is already signed, so authorising is refused.
                Assert.Contains("The final sign off has been signed off", phone.Run("tap " + Number(phone, "Set the alarm")));
                // After dismissing the message, the box is still unticked.
                Assert.Contains("[ ]\n  Set the alarm", phone.Run("answer OK"));
            }
        }

        [Fact]
        public void TickAllSignsOffTheGroupsReadyItemsAndUndoTakesThemBack()
        {
            // Uses its own ServerFixture instead of the shared _server, so these sign-offs are
            // made on that fixture.
            using (var server = new ServerFixture())
            using (var phone = server.LoggedIn("manager", "manager1"))
            {
                string count = OpenedStaff1(phone);
                phone.Run("tap " + Number(phone, "Cellar"));
                // Both Cellar items become ticked, and the button between each row and its box
                // still shows 0.
                Assert.Matches(@"\[x\]\n  Change a keg\n\[\d+\] tap:\n  \[\d+\] button """"\n  0\n  \[\d+\] tap:\n    \[x\]\n  Clean the beer lines", ServerFixture.Tap(phone, "Tick all"));
                // Undo returns both boxes to unticked.
                Assert.Matches(@"\[ \]\n  Change a keg\n\[\d+\] tap:\n  \[\d+\] button """"\n  0\n  \[\d+\] tap:\n    \[ \]\n  Clean the beer lines", ServerFixture.Tap(phone, "Undo"));
                // Ticked again so that the count check below sees two signed items.
                ServerFixture.Tap(phone, "Tick all");

                phone.Run("tap " + Home(phone));
                // Two signed items lower the outstanding count by two.
                Assert.Equal((int.Parse(count) - 2).ToString(), Outstanding(phone));
                phone.Run("tap " + Number(phone, "Sam Reed"));
                // The header link leads back to the team list with its column headings.
                Assert.Contains("Team Members\nItems\nOutstanding", ServerFixture.Tap(phone, "<  Sam Reed"));
                phone.Run("tap " + Number(phone, "Sam Reed"));
                // A signed item's box stays ticked but becomes disabled.
                Assert.Contains("(disabled)\n    [x]\n  Clean the beer lines", phone.Run("tap " + Number(phone, "Cellar")));
            }
            // Points the API base URL back at the shared fixture for the tests that follow.
            Options.BravatecApiBaseUrl = _server.Url;
        }

        /// <summary>
        /// Filters the shown folder to the Started items; the page then shown.
        /// </summary>
        private static string StartedOnly(Phone.Phone phone)
        {
            phone.Run("tap " + Number(phone, "Filters"));
            var lines = phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // LastIndexOf picks the final "Started" label on the filter panel, and its checkbox is
            // the line right after it.
            string box = lines[lines.LastIndexOf("Started") + 1];
            phone.Run("tap " + box.Substring(1, box.IndexOf(']') - 1));
            // CrossGrey closes the panel, and the filtered page is returned.
            return phone.Run("tap " + Number(phone, "CrossGrey"));
        }

        /// <summary>
        /// The manager's view of staff1's Till Training filtered to the Started items.
        /// </summary>
        private static string StartedTillTraining(ServerFixture server)
        {
            using (var phone = server.LoggedIn("manager", "manager1"))
            {
                OpenedStaff1(phone);
                phone.Run("tap " + Number(phone, "Till Training"));
                return StartedOnly(phone);
            }
        }

        [Fact]
        public void TheStartedFilterKeepsTheItemsTheMemberHasCommentsOrEvidenceOn()
        {
            // The file exists before staff1 logs in and is chosen by path in the upload dialog.
            string file = Path.Combine(StartTests.NewFilesFolder(), "float.txt");
            File.WriteAllText(file, "float counted");
            using (var server = new ServerFixture())
            {
                // Before staff1 does anything, the Started filter shows the guide item but not the
                // float item.
                string screen = StartedTillTraining(server);
                Assert.Contains("Read the till guide", screen);
                Assert.DoesNotContain("Count a till float", screen);
                using (var phone = server.LoggedIn("staff1", "staff1"))
                {
                    ServerFixture.Tap(phone, "Checklists");
                    ServerFixture.Tap(phone, "Till Training");
                    ServerFixture.Tap(phone, "Read the till guide");
                    phone.Run("tap " + Number(phone, "Till guide"));
                    // Opening the guide and authorising leaves the item Awaiting Manager.
                    Assert.Contains("Awaiting Manager", phone.Run("tap " + Number(phone, "Authorise")));
                    phone.Run("back");
                    ServerFixture.Tap(phone, "Count a till float");
                    phone.Run("tap " + Number(phone, "Upload Evidence"));
                    phone.Run("answer Upload from device");
                    Assert.Contains("Evidence has been uploaded", phone.Run("answer " + file));
                    phone.Run("answer OK");
                }
                // A fresh manager session rereads the filtered view after staff1's changes.
                screen = StartedTillTraining(server);
                Assert.Contains("Count a till float", screen);
                // After the upload, the float item is shown and the guide item, now awaiting the
                // manager, is gone.
                Assert.DoesNotContain("Read the till guide", screen);
            }
            Options.BravatecApiBaseUrl = _server.Url;
        }
    }
}
