/*
 * Calls the server's API directly through DataAccess, without a phone: logging in, running stored
 * procedures with a session id, and reading rows as typed objects. Login and Bubbles wrap the
 * callback-based calls. Bubbles' throwOnFault decides whether a refused call throws or returns an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class DataAccessTests
    {
        private readonly DataAccess _dataAccess = new DataAccess();

        public DataAccessTests(ServerFixture server)
        {
            // Aims the DataAccess calls at the shared test server before each test.
            Options.BravatecApiBaseUrl = server.Url;
        }

        private LoginResult Login(string userName, string password)
        {
            return _dataAccess.GetObject<LoginResult>(ServerFixture.Call(cb => _dataAccess.Login(userName, password, null, cb)));
        }

        private List<NotificationBubble> Bubbles(string sessionId, int multiUserId, bool throwOnFault = true)
        {
            return _dataAccess.GetList<NotificationBubble>(ServerFixture.Call(cb => _dataAccess.CallProcedure(sessionId, "Get_MultiUser_Notification_Bubble_Counts",
                new List<Param> { new Param("MultiUserId", multiUserId), new Param("Application_Id", 10) }, cb)), throwOnFault);
        }

        [Fact]
        public void LoginThenAMenuCallReturnsTheSeedDataOfThatUser()
        {
            var manager = Login("manager", "manager1");

            Assert.False(string.IsNullOrEmpty(manager.SessionId));
            Assert.Equal(1001, manager.MultiUserInfo.MultiUserId);
            // The manager's login carries a specific multi-level configuration entry, and the
            // bubble counts are not empty.
            Assert.Contains(manager.MultiUserInfo.GenericConfigMultiLevel, c => c.Generic_Configuration_Key_Id == 509 && c.Value == "1");
            Assert.NotEmpty(Bubbles(manager.SessionId, 1001));

            // The manager's direct descendants are the three staff users; sorting makes the
            // comparison independent of row order.
            var descendants = _dataAccess.GetList<MultiUser>(ServerFixture.Call(cb => _dataAccess.CallProcedure(manager.SessionId, "GetDirectDescendants",
                new List<Param> { new Param("MultiId", manager.MultiUserInfo.MultiId), new Param("MultiUserId", 1001) }, cb)), true);
            Assert.Equal(new[] { 1002, 1003, 1004 }, descendants.Select(d => d.MultiUserId).OrderBy(i => i));
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithTheServersMessage()
        {
            var ex = Assert.ThrowsAny<Exception>(() => Login("manager", "wrong"));
            Assert.Contains("incorrect", ex.Message);
        }

        [Fact]
        public void AProcedureReturnsNoRowsOfAUserOutsideTheSessionsHierarchy()
        {
            var staff = Login("staff1", "staff1");

            // A staff session asking for the manager's counts gets no rows rather than an error.
            Assert.Empty(Bubbles(staff.SessionId, 1001));
        }

        [Fact]
        public void AnUnknownOrEndedSessionIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => Bubbles(Guid.NewGuid().ToString(), 1001));
            // With throwOnFault false, the same refusal gives an empty list instead of an
            // exception.
            Assert.Empty(Bubbles(Guid.NewGuid().ToString(), 1001, false));

            var manager = Login("manager", "manager1");
            // Ends the session on the server; the same id is then refused like an unknown one.
            ServerFixture.Call(cb => _dataAccess.CallProcedure(manager.SessionId, "Unauthenticate_UserSession",
                new List<Param> { new Param("IdList", "UniqueIdentifierList", new[] { manager.SessionId }, "Input") }, cb));

            Assert.ThrowsAny<Exception>(() => Bubbles(manager.SessionId, 1001));
        }
    }
}
