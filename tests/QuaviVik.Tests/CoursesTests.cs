/*
 * Covers the course list and course search for two users. A course the user holds shows Go in the
 * results, which opens the course site with a sign-on token. A course they don't hold shows Learn
 * More, which offers contact choices. The tests also cover empty and unmatched searches,
 * registering from a result, and how the search page behaves once the server has ended the
 * session.
 */
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class CoursesTests
    {
        private readonly ServerFixture _server;

        public CoursesTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void CoursesListsTheUsersCoursesAndSearchLaunchesAnOwnedOneOrEmailsAboutAnother()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                string courses = ServerFixture.Tap(phone, "Courses");
                // Row 3 is this user's only course; no fourth row exists.
                Assert.Contains("[3] row: Allergen Awareness / Allergen Awareness for Food Handlers", courses);
                Assert.DoesNotContain("[4] row", courses);

                phone.Run("type 1 Allergen");
                Assert.Contains("Allergen Awareness for Food Handlers\n  [4] button \"Go\"", ServerFixture.Tap(phone, "Search"));
                phone.Run("tap 4");
                string opened = phone.OpenedUris.Last();
                Assert.StartsWith("https://course.learning-provider.example/?SSO=", opened);
                var dataAccess = new DataAccess();
                // Logging in with the token from the link shows it belongs to this user.
                var login = dataAccess.GetObject<LoginResult>(ServerFixture.Call(cb => dataAccess.Login(null, null, opened.Substring(opened.IndexOf("SSO=") + 4), cb)));
                Assert.Equal(1002, login.MultiUserInfo.MultiUserId);

                phone.Run("type 1 food");
                Assert.Contains("Level 2 Food Hygiene for Catering\n  [4] button \"Learn\nMore\"", phone.Run("tap 2"));
                Assert.Contains("Interested in our Level 2 Food Hygiene for Catering course?", phone.Run("tap 4"));
                // Backing out of the first prompt opens nothing, and in particular no phone call.
                phone.Run("back");
                Assert.DoesNotContain(phone.OpenedUris, u => u.StartsWith("tel:"));
                phone.Run("tap 4");
                phone.Run("answer Email Support for more details");
                Assert.Equal("mailto:support@quavivik.example", phone.OpenedUris.Last());
            }
        }

        [Fact]
        public void SearchCoursesRefusesAnEmptySearchHidesCoursesTheAppDoesNotUseOpensTilesAndRegisters()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "Courses");
                // On a fresh search page the Go button is entry 6; entry 2 searches and entry 1 is
                // the text field.
                Assert.Contains("[6] button \"Go\"", ServerFixture.Tap(phone, "Search"));
                Assert.Contains("Please type before you search", phone.Run("tap 2"));
                phone.Run("answer OK");

                phone.Run("type 1 wine");
                Assert.Contains("No Results", phone.Run("tap 2"));

                phone.Run("type 1 fire");
                phone.Run("tap 2");
                Assert.Contains("== < Fire Safety (ProductTile) ==", phone.Run("tap 3"));
                phone.Run("back");

                // This result leads to a sheet whose register choice opens the registration form.
                phone.Run("tap 4");
                Assert.Contains("(RegistrationPage) ==", phone.Run("answer Register account"));
                // Submitting with empty names and email is refused; the three entries are filled
                // before trying again.
                Assert.Contains("Please enter your first name, surname and email", phone.Run("tap 4"));
                phone.Run("answer OK");
                phone.Run("type 1 Morgan");
                phone.Run("type 2 Hale");
                phone.Run("type 3 morgan@quavivik.example");
                Assert.Contains("Your account has been registered", phone.Run("tap 4"));
                Assert.Contains("(FindCourse) ==", phone.Run("answer OK"));

                // Reads the app's own session id and ends that session on the server, so the next
                // search meets an ended session.
                string session = ((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).SessionId;
                var dataAccess = new DataAccess();
                ServerFixture.Call(cb => dataAccess.CallProcedure(session, "Unauthenticate_UserSession",
                    new List<Param> { new Param("IdList", "UniqueIdentifierList", new[] { session }, "Input") }, cb));
                phone.Run("type 1 hygiene");
                Assert.Contains("Your session has ended", phone.Run("tap 2"));
                string failed = phone.Run("answer OK");
                // After the session-ended alert, the page is left neither busy nor disabled.
                Assert.DoesNotContain("(busy)", failed);
                Assert.DoesNotContain("(disabled)", failed);
            }
        }
    }
}
