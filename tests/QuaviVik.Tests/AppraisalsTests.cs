/*
 * Drives the appraisals screens on a simulated phone logged in to the shared test server: a
 * manager filters the team's appraisals by view and status, and staff attach a file to their own
 * appraisal, where refused storage, a cancelled pick or an oversized file attaches nothing. The
 * helpers read the phone's screen text to find the number of the view to tap. The storage
 * permission is static state that the tests set and that is removed after each.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using QuaviVik.Stubs;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class AppraisalsTests : System.IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly ServerFixture _server;

        public AppraisalsTests(ServerFixture server)
        {
            _server = server;
        }

        public void Dispose()
        {
            DeviceBridge.Permissions.Remove("Storage");
        }

        /// <summary>
        /// Taps the numbered line (a row, a tappable view) that holds the first line showing this text.
        /// </summary>
        private static string TapRow(Phone.Phone phone, string text)
        {
            var lines = phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // The row is the nearest line starting with "[" at or above the first match; for lines
            // "[3] row" then "Annual Review", the text "Annual Review" taps 3. With no match
            // FindIndex gives -1, Take(0) is empty and Last throws InvalidOperationException.
            string row = lines.Take(lines.FindIndex(l => l.Contains(text)) + 1).Last(l => l.StartsWith("["));
            return phone.Run("tap " + row.Substring(1, row.IndexOf(']') - 1));
        }

        /// <summary>
        /// Ticks the filter box of this label: a view's box stands above its label, a status's below.
        /// </summary>
        private static string Tick(Phone.Phone phone, string label)
        {
            var lines = phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // LastIndexOf takes the label's last appearance; a label missing from the screen gives
            // -1 and the index lookups below throw.
            int i = lines.LastIndexOf(label);
            // A line two above ending in "tap:" marks a view's box; otherwise the box is the line
            // just below, as for a status.
            string box = lines[i - 2].EndsWith("tap:") ? lines[i - 2] : lines[i + 1];
            return phone.Run("tap " + box.Substring(1, box.IndexOf(']') - 1));
        }

        private static Phone.Phone Opened(ServerFixture server, string appraisal)
        {
            var phone = server.LoggedIn("staff1", "staff1");
            ServerFixture.Tap(phone, "Appraisals");
            TapRow(phone, appraisal);
            // The phone is returned at the attach prompt, so a test's first answer picks the
            // source.
            ServerFixture.Tap(phone, "Add Document");
            return phone;
        }

        [Fact]
        public void TheManagerFiltersTheTeamsAppraisalsAndOpensAPersons()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                Assert.Contains("row: Annual Review 2025 / Awaiting Manager", ServerFixture.Tap(phone, "Appraisals"));
                Assert.Contains("row\n  1\n  Sam Reed", ServerFixture.Tap(phone, "Team Appraisals"));
                phone.Run("tap 1");
                Tick(phone, "Archive");
                string archived = ServerFixture.Tap(phone, "Apply Filters");
                Assert.DoesNotContain("Alex Boyd", archived);
                Assert.Contains("row: Probation Review / Completed", TapRow(phone, "Sam Reed"));
                phone.Run("back");

                phone.Run("tap 1");
                Tick(phone, "All");
                string none = ServerFixture.Tap(phone, "Apply Filters");
                // Ticking All in this round leaves the list showing None.
                Assert.Contains("  None\n", none);
                Assert.DoesNotContain("Sam Reed", none);

                phone.Run("tap 1");
                Tick(phone, "Current");
                Tick(phone, "Awaiting Employee");
                string waiting = ServerFixture.Tap(phone, "Apply Filters");
                Assert.DoesNotContain("Sam Reed", waiting);
                Assert.Contains("row: Annual Review 2025 / Awaiting Employee", TapRow(phone, "Alex Boyd"));
                Assert.Contains("Alex Boyd: Awaiting Employee", TapRow(phone, "Annual Review 2025"));
            }
        }

        [Fact]
        public void StaffAttachAFileToTheirAppraisalAndOpenIt()
        {
            string file = Path.Combine(StartTests.NewFilesFolder(), "objectives.txt");
            File.WriteAllText(file, "my objectives");
            DeviceBridge.Permissions["Storage"] = "Granted";
            using (var phone = Opened(_server, "Annual Review 2025"))
            {
                phone.Run("answer File");
                Assert.Contains("Upload Complete", phone.Run("answer " + file));
                Assert.Contains("objectives.txt\n[", phone.Run("answer OK"));
                TapRow(phone, "objectives.txt");
                // The app records each address it opens, and fetching the last one with a plain
                // HttpClient must return the written text, which shows the upload reached the
                // server.
                Assert.Equal("my objectives", Http.GetStringAsync(phone.OpenedUris.Last()).Result);
                phone.Run("back");
                Assert.Contains("objectives.txt", TapRow(phone, "Annual Review 2025"));
            }
        }

        [Fact]
        public void RefusedStorageACancelledPickAndAFileOverTenMillionBytesAttachNothing()
        {
            string big = Path.Combine(StartTests.NewFilesFolder(), "big.pdf");
            // 10000001 bytes is one byte over ten million, the smallest size the test expects to
            // be refused.
            File.WriteAllBytes(big, new byte[10000001]);
            DeviceBridge.Permissions["Storage"] = "Denied";
            using (var phone = Opened(_server, "Probation Review"))
            {
                Assert.Contains("Storage Access Denied", phone.Run("answer File"));
                phone.Run("answer OK");
                DeviceBridge.Permissions["Storage"] = "Granted";

                ServerFixture.Tap(phone, "Add Document");
                phone.Run("answer File");
                // An empty answer cancels the pick; the screen ends at the appraisal line and the
                // Add Document button, so no document row was added.
                Assert.EndsWith("Sam Reed: Completed\n[1] button \"Add Document\"", phone.Run("answer"));

                ServerFixture.Tap(phone, "Add Document");
                phone.Run("answer File");
                Assert.Contains("File Too Large", phone.Run("answer " + big));
                Assert.EndsWith("Sam Reed: Completed\n[1] button \"Add Document\"", phone.Run("answer OK"));
            }
        }
    }
}
