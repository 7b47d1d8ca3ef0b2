/*
 * Walks the checklist sign-off rules through the phone: viewing linked resources, uploading
 * evidence, the folder's final sign-off, manager-only items, the not-applicable toggle and
 * comments. Opened logs in as staff and navigates to one item. Number finds the tappable line a
 * fixed count of lines above a label, because a checkbox or row shows its number on a line before
 * its caption. Most tests share one server and confirm a change was saved by going back twice and
 * reopening the page. The evidence test runs its own server so it starts from unviewed, unsigned
 * items.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Bravatec.Xamarin.Forms;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class ChecklistsTests
    {
        /// <summary>
        /// One client is reused by the tests to fetch opened files from the server.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private readonly ServerFixture _server;

        public ChecklistsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The number of the tappable line `above` lines over the first line holding the text (a box over its label, a
        /// row over its name).
        /// </summary>
        private static string Number(Phone.Phone phone, string text, int above = 2)
        {
            // Lines are trimmed first, so the bracket check also works on indented lines.
            var lines = phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // Searches from index `above` so that i - above is never negative, and takes the first
            // line holding the text whose line `above` earlier is numbered. With "[1] tap:", "[
            // ]", "Authorise", the text is at 2 and "1" is returned. With above 0, the line must
            // itself be numbered and contain the text. No match throws.
            string line = lines[Enumerable.Range(above, lines.Count - above).First(i => lines[i].Contains(text) && lines[i - above].StartsWith("[")) - above];
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        private static Phone.Phone Opened(ServerFixture server, string group, string item)
        {
            // The caller owns the returned phone and disposes it.
            var phone = server.LoggedIn("staff1", "staff1");
            ServerFixture.Tap(phone, "Checklists");
            ServerFixture.Tap(phone, group);
            ServerFixture.Tap(phone, item);
            return phone;
        }

        [Fact]
        public void StaffViewsTheResourceOfAnItemAndSignsItOffForTheManager()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                ServerFixture.Tap(phone, "Checklists");
                ServerFixture.Tap(phone, "My checklists");
                ServerFixture.Tap(phone, "Till Training");
                ServerFixture.Tap(phone, "Read the till guide");
                // The resource link opens the till guide from the server; viewing it is what lets
                // the sign-off below go through, and the next test is refused without it.
                phone.Run("tap " + Number(phone, "Till guide"));
                Assert.EndsWith("/files/resources/311_till-guide.pdf", phone.OpenedUris.Last());
                Assert.Contains("Till guide", Http.GetStringAsync(phone.OpenedUris.Last()).Result);

                Assert.Contains("Read the till guide\nAwaiting Manager", phone.Run("tap " + Number(phone, "Authorise")));
            }
        }

        [Fact]
        public void AnItemWaitsForItsResourcesItsEvidenceTheRestOfTheFolderAndItsManager()
        {
            // Each file is written to a new folder; the phone is later given its path as the
            // answer to the file picker.
            string file = Path.Combine(StartTests.NewFilesFolder(), "float.txt");
            File.WriteAllText(file, "float counted");
            string photo = Path.Combine(StartTests.NewFilesFolder(), "till.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2 });
            // A private server keeps its own data, and the shared server's first test signs off
            // this same till guide item.
            using (var server = new ServerFixture())
            using (var phone = Opened(server, "Till Training", "Read the till guide"))
            {
                // No resource has been viewed on this server, so sign-off is refused with an alert
                // that must be dismissed before the next command.
                Assert.Contains("Linked resources need to be viewed prior to sign off", phone.Run("tap " + Number(phone, "Authorise")));
                phone.Run("answer OK");
                phone.Run("back");

                ServerFixture.Tap(phone, "Count a till float");
                Assert.Contains("Evidence must be uploaded prior to sign off", phone.Run("tap " + Number(phone, "Authorise")));
                phone.Run("answer OK");
                // The upload button offers a choice sheet; after the choice, the phone takes the
                // file path as the next answer.
                phone.Run("tap " + Number(phone, "Upload Evidence"));
                phone.Run("answer Upload from device");
                Assert.Contains("Evidence has been uploaded", phone.Run("answer " + file));
                phone.Run("answer OK");
                // The uploaded file is listed under its own name and opens from the server with
                // the same text.
                phone.Run("tap " + Number(phone, "float.txt"));
                Assert.Equal("float counted", Http.GetStringAsync(phone.OpenedUris.Last()).Result);
                phone.Run("tap " + Number(phone, "Upload Evidence"));
                phone.Run("answer Take photo from camera");
                Assert.Contains("Evidence has been uploaded", phone.Run("answer " + photo));
                // A camera upload is listed as photo.jpg whatever the source name, and the server
                // stores it under the documents path with the bytes unchanged.
                Assert.Contains("photo.jpg", phone.Run("answer OK"));
                Assert.Equal(File.ReadAllBytes(photo), Http.GetByteArrayAsync(server.Url + "files/documents/2_photo.jpg").Result);
                // A file without an extension is also accepted; after this third upload the item
                // signs off and waits for the manager.
                string tally = Path.Combine(StartTests.NewFilesFolder(), "tally");
                File.WriteAllText(tally, "tally counted");
                phone.Run("tap " + Number(phone, "Upload Evidence"));
                phone.Run("answer Upload from device");
                Assert.Contains("Evidence has been uploaded", phone.Run("answer " + tally));
                phone.Run("answer OK");
                Assert.Contains("Awaiting Manager", phone.Run("tap " + Number(phone, "Authorise")));
                phone.Run("back");

                ServerFixture.Tap(phone, "Till training final sign-off");
                // Other items in this folder, such as the till guide, are not complete on this
                // server, so the final sign-off is refused.
                Assert.Contains("All other checklist items within this folder need to be completed prior to final sign off", phone.Run("tap " + Number(phone, "Authorise")));
                phone.Run("answer OK");
                phone.Run("back");

                // Tapping the folder's back header leaves this folder so another can be opened.
                ServerFixture.Tap(phone, "< Till Training");
                ServerFixture.Tap(phone, "Kitchen Induction");
                ServerFixture.Tap(phone, "Knife skills check");
                Assert.Contains("This checklist item is manager only sign off", phone.Run("tap " + Number(phone, "Authorise")));
            }
            // Sets the API base URL back to the shared server's address, so later tests use it
            // rather than the private server disposed above.
            Options.BravatecApiBaseUrl = _server.Url;
        }

        [Fact]
        public void NotApplicableClearsTheSignOffAndIsKeptUntilUndone()
        {
            using (var phone = Opened(_server, "Kitchen Induction", "Allergen briefing"))
            {
                // Authorising first shows that switching to not applicable also clears an existing
                // sign-off.
                Assert.Contains("Awaiting Manager", phone.Run("tap " + Number(phone, "Authorise")));
                // Not applicable unticks the Authorise box and ticks its own.
                Assert.Contains("Allergen briefing\nNot Applicable\n[1] tap:\n  [ ]\nAuthorise\n[2] tap:\n  [x]", phone.Run("tap " + Number(phone, "Not Applicable")));
                phone.Run("back");
                phone.Run("back");

                // Going back twice and reopening shows the status came from the server, not only
                // from the open page.
                ServerFixture.Tap(phone, "Checklists");
                ServerFixture.Tap(phone, "Kitchen Induction");
                Assert.Contains("Allergen briefing\nNot Applicable", ServerFixture.Tap(phone, "Allergen briefing"));
                // Tapping the toggle again undoes it, and the item returns to not started.
                Assert.Contains("Allergen briefing\nNot Started", phone.Run("tap " + Number(phone, "Not Applicable")));
            }
        }

        [Fact]
        public void ACommentIsPostedEditedAndDeletedAndABlankOneIgnored()
        {
            using (var phone = Opened(_server, "Kitchen Induction", "Allergen briefing"))
            {
                // Posting while the comment box is still empty adds no comment, so no edit icon
                // appears.
                Assert.DoesNotContain("EditIconBlack", ServerFixture.Tap(phone, "Comment"));
                // With above 0, the entry line is itself numbered and holds the placeholder text.
                phone.Run("type " + Number(phone, "(Type Comment...)", 0) + " Fridge & freezer temps checked");
                Assert.Contains("Sam Reed\nFridge & freezer temps checked\n", ServerFixture.Tap(phone, "Comment"));
                phone.Run("back");
                phone.Run("back");

                ServerFixture.Tap(phone, "Checklists");
                ServerFixture.Tap(phone, "Kitchen Induction");
                Assert.Contains("Sam Reed\nFridge & freezer temps checked\n", ServerFixture.Tap(phone, "Allergen briefing"));
                // The edit icon opens a sheet whose EDIT COMMENT choice turns the comment into an
                // editor. The editor's label holds the current text and is found here by its
                // start.
                phone.Run("tap " + Number(phone, "EditIconBlack", 0));
                phone.Run("answer EDIT COMMENT");
                phone.Run("type " + Number(phone, "editor \"Fridge", 0) + " Fridge temps logged");
                // Saving asks for confirmation, and the change is stored after the Yes answer.
                Assert.Contains("Save Changes?", ServerFixture.Tap(phone, "Save Changes"));
                phone.Run("answer Yes");
                phone.Run("back");
                phone.Run("back");

                ServerFixture.Tap(phone, "Checklists");
                ServerFixture.Tap(phone, "Kitchen Induction");
                Assert.Contains("Sam Reed\nFridge temps logged\n", ServerFixture.Tap(phone, "Allergen briefing"));
                // Deleting also asks first, and the returned screen already lacks the comment; the
                // reopening below checks that the server has removed it too.
                phone.Run("tap " + Number(phone, "delete_dark", 0));
                Assert.DoesNotContain("Fridge temps", phone.Run("answer Delete"));
                phone.Run("back");
                phone.Run("back");

                ServerFixture.Tap(phone, "Checklists");
                ServerFixture.Tap(phone, "Kitchen Induction");
                Assert.DoesNotContain("Fridge temps", ServerFixture.Tap(phone, "Allergen briefing"));
            }
        }

        [Fact]
        public void AnAuthorisedItemShowsItsEvidenceAndAnItemNoLongerNotApplicableHoldsTheFinalSignOff()
        {
            using (var phone = Opened(_server, "Opening Up", "Check the fire exits"))
            {
                // This item is already authorised and lists its evidence, but opening the evidence
                // file reports a failed download in an alert.
                Assert.Contains("Check the fire exits\nAuthorised", phone.Screen());
                Assert.Contains("File has failed to download", phone.Run("tap " + Number(phone, "fire-exit-check")));
                phone.Run("answer OK");
                phone.Run("back");

                ServerFixture.Tap(phone, "Unlock the doors");
                // Two taps set and then clear not applicable, which leaves the item incomplete, so
                // the folder's final sign-off stays blocked.
                phone.Run("tap " + Number(phone, "Not Applicable"));
                phone.Run("tap " + Number(phone, "Not Applicable"));
                phone.Run("back");
                ServerFixture.Tap(phone, "Opening final sign-off");
                Assert.Contains("All other checklist items within this folder need to be completed prior to final sign off", phone.Run("tap " + Number(phone, "Authorise")));
            }
        }
    }
}
