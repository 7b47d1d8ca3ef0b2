/*
 * Plays quiz rounds on the phone and checks scores, league points, navigation guards and the
 * countdown. LeaguePoints calls the league-point procedure through the logged-in app's own data
 * manager and session, so it works only while a phone is logged in. Tests read points before
 * playing and compare after, since the shared tables keep points earned by other tests. DoubleTap
 * sends two clicks straight to a button on the UI thread, so it must be run through phone.OnUi.
 */
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class QuizTests
    {
        private readonly ServerFixture _server;

        public QuizTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The league points of one earner (type 2 user, 50 site, 17 team) in the round (table 118), or in all rounds.
        /// </summary>
        private static int LeaguePoints(int earnerId, int typeId, int? roundId = null)
        {
            // Uses the app's current data manager and session id, so it answers for whoever is
            // logged in on the phone.
            var dm = (Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
            return dm.DataAccess.GetList<GenericLeaguePointTable>(ServerFixture.Call(cb => dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point", new List<Param>
            {
                new Param("MultiId", 500),
                new Param("Parent_Id", roundId),
                new Param("Generic_Configuration_Table_Id", roundId == null ? (int?)null : 118),
                new Param("Earner", "Object_Type_Id_List", new[] { new Object_Type_Id { Object_Id = earnerId, Type_Id = typeId } }, "Input")
            }, cb)), true).Sum(p => p.Value);
        }

        [Fact]
        public void ARoundPlayedRightWrongRightScoresTwoForTheUserHisSiteAndHisTeam()
        {
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                // These totals are read before playing, so the asserts below check the gain of 2
                // and not absolute values.
                int user = LeaguePoints(1002, 2), site = LeaguePoints(10, 50), team = LeaguePoints(1701, 17);
                ServerFixture.Tap(phone, "Quiz");
                Assert.Contains("(Q 1 / 3) Round 1: Food Safety", ServerFixture.Tap(phone, "Round 1: Food Safety"));
                Assert.Contains("played Correct.mp3", ServerFixture.Tap(phone, "1 day"));
                // A wrong answer plays Incorrect.mp3 and moves to the last question, which shows
                // COMPLETE instead of NEXT.
                string screen = ServerFixture.Tap(phone, "Milk");
                Assert.Contains("played Incorrect.mp3", screen);
                Assert.Contains("button \"COMPLETE\"", screen);
                screen = ServerFixture.Tap(phone, "Red");

                // Right, wrong, right gives 2 of 3. The same 2 points are added to the user, the
                // site and the team.
                Assert.Contains("You scored 2 / 3", screen);
                Assert.Contains("You: " + (user + 2) + " league points", screen);
                Assert.Contains("Your site: " + (site + 2) + " league points", screen);
                Assert.Contains("Kitchen Crew: " + (team + 2) + " league points", screen);
                Assert.Contains("== < Quiz (QuizHome) ==", ServerFixture.Tap(phone, "DONE"));
            }
        }

        [Fact]
        public void ADoubleTapOnNextOrCompleteOpensOnePage()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "Quiz");
                ServerFixture.Tap(phone, "Round 1: Food Safety");
                phone.OnUi(() => DoubleTap("NEXT"));
                // WaitIdle lets both clicks and any navigation finish before the screen is read.
                phone.WaitIdle();
                Assert.Contains("(Q 2 / 3)", phone.Screen());
                // Exactly two question pages, Q1 and Q2, must be on the stack; a third would mean
                // the second click pushed a page too.
                Assert.Equal(2, phone.OnUi(() => Application.Current.MainPage.Navigation.NavigationStack.OfType<QuizSurveyQuestion>().Count()));

                ServerFixture.Tap(phone, "NEXT");
                phone.OnUi(() => DoubleTap("COMPLETE"));
                phone.WaitIdle();
                Assert.Contains("You scored 0 / 3", phone.Screen());
                Assert.Single(phone.OnUi(() => Application.Current.MainPage.Navigation.NavigationStack.OfType<Congratulations>().ToList()));
            }
        }

        /// <summary>
        /// Two taps on the shown question's button before the first one's page is pushed.
        /// </summary>
        private static void DoubleTap(string text)
        {
            // The last page on the stack is the question shown, and its buttons sit directly in a
            // Grid.
            var page = (ContentPage)Application.Current.MainPage.Navigation.NavigationStack.Last();
            var button = ((Grid)page.Content).Children.OfType<Button>().Single(b => b.Text == text);
            for (int i = 0; i < 2; i++)
            {
                // As with a real tap, a disabled button takes no click, so the second click goes
                // through only if the first left the button enabled.
                if (button.IsEnabled)
                {
                    ((IButtonController)button).SendClicked();
                }
            }
        }

        [Fact]
        public void AnAnsweredQuestionScoresNoMoreBackIsIgnoredAndQuitAsksFirst()
        {
            using (var phone = _server.LoggedIn("staff2", "staff2"))
            {
                int before = LeaguePoints(1003, 2);
                ServerFixture.Tap(phone, "Quiz");
                ServerFixture.Tap(phone, "Round 1: Food Safety");
                // The right answer moves on to question 2.
                Assert.Contains("(Q 2 / 3)", ServerFixture.Tap(phone, "1 day"));
                // staff2's points do not change even though the answer was right.
                Assert.Equal(before, LeaguePoints(1003, 2));

                // The hardware back key is ignored; the second question stays shown.
                Assert.Contains("(Q 2 / 3)", phone.Run("back"));
                // The first tap target is the quit control, and it asks for confirmation before
                // leaving.
                Assert.Contains("Are you sure?", phone.Run("tap 1"));
                Assert.Contains("(Q 2 / 3)", phone.Run("answer Cancel"));
                phone.Run("tap 1");
                Assert.Contains("== Menu (Menu) ==", phone.Run("answer Yes"));
            }
        }

        [Fact]
        public void TheCountdownOfATimedRoundRunsOutToTheNextQuestionWithNoPoint()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "Quiz");
                string screen = ServerFixture.Tap(phone, "Round 2: Against the Clock");
                // The countdown shows a number from 5 to 10 on its own line; a timed round has no
                // NEXT button.
                Assert.Matches(@"\n([5-9]|10)(\n|$)", screen);
                Assert.DoesNotContain("NEXT", screen);

                // Waiting 11 seconds outlasts any countdown value allowed above, so time runs out
                // and the next question opens.
                screen = phone.Run("wait 11");
                Assert.Contains("played TimeElapsed.mp3", screen);
                Assert.Contains("(Q 2 / 2)", screen);
                var first = phone.OnUi(() => Application.Current.MainPage.Navigation.NavigationStack.OfType<QuizSurveyQuestion>().First());
                // The first question's page is still on the stack and now carries the "Too slow!"
                // label.
                Assert.Contains("Too slow!", phone.OnUi(() => ((Grid)first.Content).Children.OfType<Label>().Select(l => l.Text).ToList()));
                // The manager earns no points in this round (1302) for the timed-out question.
                Assert.Equal(0, LeaguePoints(1001, 2, 1302));

                // A right answer to the second question gives 1 of 2.
                Assert.Contains("You scored 1 / 2", ServerFixture.Tap(phone, "Yellow triangle"));
            }
        }
    }
}
