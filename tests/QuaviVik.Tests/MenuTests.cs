/*
 * Drives the app's menu through a scripted phone against the shared test server. The tests cover
 * the login refusal, the count bubbles under menu buttons, the tiles, logging out, and coming back
 * after time away. Each test starts its own phone, mostly through the fixture's LoggedIn, and
 * asserts on the screen text that Run, Tap and Screen return; Bubble reads a count out of that
 * text. The server's tables are shared between tests, so counts are read before an action and
 * compared after it rather than assumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell.Menu;
using QuaviVik.Droid;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class MenuTests
    {
        private readonly ServerFixture _server;

        public MenuTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AWrongPasswordShowsTheRefusalAndAnEmptyFieldTheLoginAlert()
        {
            // A phone is built directly rather than through LoggedIn because this test must see
            // the login fail; the fresh files folder means no saved account.
            using (var phone = new Phone.Phone(_server.Url.ToString(), StartTests.NewFilesFolder()))
            {
                phone.Start(typeof(MainActivity));
                phone.Run("tap 1");
                // Tapping the login button with both fields empty raises an alert, which must be
                // answered before the fields can be typed into.
                Assert.Contains("Please enter your username and password", phone.Run("tap 3"));
                phone.Run("answer OK");
                phone.Run("type 1 manager");
                phone.Run("type 2 nope");
                Assert.Contains("The user name or password is incorrect.", phone.Run("tap 3"));
            }
        }

        /// <summary>
        /// The count in the bubble under a menu button; "" when it shows none.
        /// </summary>
        private static string Bubble(Phone.Phone phone, string button)
        {
            // The pattern matches the button line, a newline, then zero or more digits, so a
            // button with no bubble yields "". For example, "button \"News\"\n4" gives "4". If the
            // button is not on the screen at all, the match fails and Value is also "".
            return Regex.Match(phone.Screen(), "button \"" + button + "\"\n(\\d*)").Groups[1].Value;
        }

        [Fact]
        public void TheBubblesCountFromTheTablesAndFollowASignOffAndPublishedNews()
        {
            // Declared outside the blocks because it is read with the first phone and checked with
            // the third.
            int news;
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                Assert.Equal("", Bubble(phone, "Inbox"));
                // int.Parse throws on "", so this test needs staff1 to start with at least one
                // checklist item pending.
                int items = int.Parse(Bubble(phone, "Checklists"));
                news = int.Parse(Bubble(phone, "News"));
                ServerFixture.Tap(phone, "Checklists");
                ServerFixture.Tap(phone, "Kitchen Induction");
                ServerFixture.Tap(phone, "Hand washing routine");
                Assert.Contains("Hand washing routine\nAuthorised", phone.Run("tap 1"));
                // Two backs return to the menu, where the bubbles are shown again with the
                // signed-off item no longer counted.
                phone.Run("back");
                phone.Run("back");
                Assert.Equal((items - 1).ToString(), Bubble(phone, "Checklists"));
            }
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                Assert.Equal("3", Bubble(phone, "Inbox"));
                Assert.Equal("", Bubble(phone, "Checklists"));
                ServerFixture.Tap(phone, "News");
                ServerFixture.Tap(phone, "Create");
                ServerFixture.Tap(phone, "Text");
                // NewsTests.Number with tapAbove returns the tap area above the label, so this
                // selects the radio option rather than the text.
                phone.Run("tap " + NewsTests.Number(phone, "Everyone", true));
                phone.Run("type " + NewsTests.Number(phone, "(Headline)") + " Team meeting");
                // The empty content editor is found by its rendered form, editor "" {.
                phone.Run("type " + NewsTests.Number(phone, "editor \"\" {") + " Monday at ten");
                Assert.Contains("News published", ServerFixture.Tap(phone, "Publish"));
            }
            // A new login reloads the bubbles, so the item the manager published for everyone
            // raises staff1's News count by one.
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                Assert.Equal((news + 1).ToString(), Bubble(phone, "News"));
            }
        }

        [Fact]
        public void TheBubbleTotalCountsOnlyPositiveCounts()
        {
            // Counts 3, -2 and 4 give 3 + 4 = 7; the negative count adds nothing.
            var bubbles = new List<NotificationBubble> { new NotificationBubble { Counted = 3 }, new NotificationBubble { Counted = -2 }, new NotificationBubble { Counted = 4 } };

            Assert.Equal(7, BaseMenuData.TotalNotifications(bubbles));
            // A null list totals 0 rather than throwing.
            Assert.Equal(0, BaseMenuData.TotalNotifications(null));
        }

        [Fact]
        public void TilesOpenTheirPagesAndTheGuardHoldsUntilTheMenuAppearsAgain()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                Assert.Contains("== < Events (Events) ==", ServerFixture.Tap(phone, "Events"));
                phone.Run("back");

                // b_TileClicked is a static flag: it stays set while the tile's page is open and
                // is cleared only once back shows the menu again.
                Assert.Contains("button \"Induction\"", ServerFixture.Tap(phone, "Career Pathway"));
                Assert.True(BaseMenuData.b_TileClicked);
                phone.Run("back");
                Assert.False(BaseMenuData.b_TileClicked);

                ServerFixture.Tap(phone, "Prepped");
                // This tile opens an external address rather than a page, so the last URI the
                // phone opened is checked instead of the screen.
                string opened = phone.OpenedUris.Last();
                Assert.StartsWith("https://training.example/Login.aspx?ReturnUrl=cplapps10://uk.co.quavivik&SSO=", opened);
                var dataAccess = new DataAccess();
                // The token after "SSO=" (+4 skips those four characters) is passed as Login's
                // third argument with no user or password. It must log in as the manager's user
                // id.
                var login = dataAccess.GetObject<LoginResult>(ServerFixture.Call(cb => dataAccess.Login(null, null, opened.Substring(opened.IndexOf("SSO=") + 4), cb)));
                Assert.Equal(1001, login.MultiUserInfo.MultiUserId);
            }
        }

        [Fact]
        public void LogoutEndsTheSessionAndReturnsToLandingToLogInAgain()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                // The session id is taken from the app's data manager before logging out, so it
                // can be replayed afterwards.
                string session = ((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).SessionId;

                Assert.Contains("Welcome to QuaviVik", ServerFixture.Tap(phone, "Log Out"));
                var dataAccess = new DataAccess();
                // The old session must now be refused. Any exception from the bubble-count
                // procedure counts as a refusal.
                Assert.ThrowsAny<Exception>(() => dataAccess.GetList<NotificationBubble>(ServerFixture.Call(cb => dataAccess.CallProcedure(session, "Get_MultiUser_Notification_Bubble_Counts",
                    new List<Param> { new Param("MultiUserId", 1002), new Param("Application_Id", 10) }, cb)), true));

                // No typing happens here: the login page comes back filled, so tapping the login
                // button alone reaches the menu.
                phone.Run("tap 1");
                Assert.Contains("== Menu", phone.Run("tap 3"));
            }
        }

        [Fact]
        public void ComingBackWithin55MinutesOpensThePushAndLaterStartsAgain()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                phone.Run("sleep");
                // The push carries a message id of 5 while the app sleeps; resuming must open the
                // messages page for it.
                phone.Run("push QuaviVikPushMessageIdToLaunch 5");
                Assert.Contains("(MessagesPage) ==", phone.Run("resume"));
                phone.Run("back");

                // After 50 minutes away the menu is kept; after 60 the app returns to login, so
                // the limit lies between the two.
                Assert.Contains("== Menu", phone.Run("away 50"));
                Assert.Contains("(Login) ==", phone.Run("away 60"));
            }
        }
    }
}
