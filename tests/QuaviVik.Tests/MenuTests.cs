using System;
using System.Collections.Generic;
using System.Linq;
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
            using (var phone = new Phone.Phone(_server.Url.ToString(), StartTests.NewFilesFolder()))
            {
                phone.Start(typeof(MainActivity));
                phone.Run("tap 1");
                Assert.Contains("Please enter your username and password", phone.Run("tap 3"));
                phone.Run("answer OK");
                phone.Run("type 1 manager");
                phone.Run("type 2 nope");
                Assert.Contains("The user name or password is incorrect.", phone.Run("tap 3"));
            }
        }

        [Fact]
        public void TheBubblesShowEachTilesCountCappedAt99AndNoneForAUserWithout()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                string screen = phone.Screen();
                Assert.Contains("button \"Inbox\"\n3\n", screen);
                Assert.Contains("button \"News\"\n99+\n", screen);
                Assert.Contains("button \"Checklists\"\n2\n", screen);
            }
            using (var phone = _server.LoggedIn("staff2", "staff2"))
            {
                Assert.DoesNotMatch(@"button ""[^""]+""\n\d", phone.Screen());
            }
        }

        [Fact]
        public void TheBubbleTotalCountsOnlyPositiveCounts()
        {
            var bubbles = new List<NotificationBubble> { new NotificationBubble { Counted = 3 }, new NotificationBubble { Counted = -2 }, new NotificationBubble { Counted = 4 } };

            Assert.Equal(7, BaseMenuData.TotalNotifications(bubbles));
            Assert.Equal(0, BaseMenuData.TotalNotifications(null));
        }

        [Fact]
        public void TilesOpenTheirPagesAndTheGuardHoldsUntilTheMenuAppearsAgain()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                Assert.Contains("== < Events (Events) ==", ServerFixture.Tap(phone, "Events"));
                phone.Run("back");

                Assert.Contains("button \"Induction\"", ServerFixture.Tap(phone, "Career Pathway"));
                Assert.True(BaseMenuData.b_TileClicked);
                phone.Run("back");
                Assert.False(BaseMenuData.b_TileClicked);

                ServerFixture.Tap(phone, "Prepped");
                string opened = phone.OpenedUris.Last();
                Assert.StartsWith("https://training.example/Login.aspx?ReturnUrl=cplapps10://uk.co.quavivik&SSO=", opened);
                var dataAccess = new DataAccess();
                var login = dataAccess.GetObject<LoginResult>(ServerFixture.Call(cb => dataAccess.Login(null, null, opened.Substring(opened.IndexOf("SSO=") + 4), cb)));
                Assert.Equal(1001, login.MultiUserInfo.MultiUserId);
            }
        }

        [Fact]
        public void LogoutEndsTheSessionAndReturnsToLandingToLogInAgain()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                string session = ((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).SessionId;

                Assert.Contains("Welcome to QuaviVik", ServerFixture.Tap(phone, "Log Out"));
                var dataAccess = new DataAccess();
                Assert.ThrowsAny<Exception>(() => dataAccess.GetList<NotificationBubble>(ServerFixture.Call(cb => dataAccess.CallProcedure(session, "Get_MultiUser_Notification_Bubble_Counts",
                    new List<Param> { new Param("MultiUserId", 1002), new Param("Application_Id", 10) }, cb)), true));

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
                phone.Run("push QuaviVikPushMessageIdToLaunch 5");
                Assert.Contains("(MessagesPage) ==", phone.Run("resume"));
                phone.Run("back");

                Assert.Contains("== Menu", phone.Run("away 50"));
                Assert.Contains("(Login) ==", phone.Run("away 60"));
            }
        }
    }
}
