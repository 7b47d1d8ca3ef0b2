/*
 * Loads the rounds through a chain of procedure callbacks: the user's team link, then the team's
 * configuration if there is a link, then the survey sections. A spinner shows until the rounds
 * arrive. yourTeam is shared state that the chain fills before GetRounds runs, and each round
 * button passes it on. It stays null when the user has no team link.
 */
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The quizzes the user can play: the rounds of the surveys assigned to him. Tapping a round opens its first
    /// question, which loads the feedback texts and the time limit for the round.
    /// </summary>
    public class QuizHome : ContentPage
    {
        DataManager dm;
        Generic_Configuration yourTeam;
        StackLayout sl_Rounds;

        public QuizHome(DataManager data)
        {
            dm = data;
            Title = "Quiz";
            BackgroundColor = dm.Options.QuizPrimaryBGColor;
            sl_Rounds = new StackLayout
            {
                Padding = 20,
                Spacing = 10,
                Children = { new ActivityIndicator { IsRunning = true, Color = dm.Options.ActivityIndicatorColor } }
            };
            Content = new ScrollView { Content = sl_Rounds };

            //The user's team: the link of the user to a team (table 17), then the team's configuration
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link", new List<Param>()
            {
                new Param("Id", null),
                new Param("Object_Generic_Configuration_Table_Id", 17),
                new Param("Link_Generic_Configuration_Table_Id", 2),
                new Param("Link_Id", dm.MultiUser.MultiUserId)
            }, ar =>
            {
                // With no link, the team lookup is skipped and yourTeam stays null.
                var l_Links = dm.DataAccess.GetList<GenericLink>(ar);
                if (l_Links.Count == 0)
                {
                    GetRounds();
                    return;
                }
                // If the user has several links, only the last one's object is looked up.
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration", new List<Param>()
                {
                    new Param("Id", l_Links.Last().Object_Id)
                }, ar_Team =>
                {
                    // FirstOrDefault leaves yourTeam null when the configuration call returns
                    // nothing.
                    yourTeam = dm.DataAccess.GetList<Generic_Configuration>(ar_Team).FirstOrDefault();
                    GetRounds();
                });
            });
        }

        private void GetRounds()
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveySections", new List<Param>()
            {
                new Param("Id", null),
                new Param("MultiUserId", dm.MultiUser.MultiUserId)
            }, ar =>
            {
                // Rounds without questions are dropped, which guarantees that the First call below
                // has an item to return.
                var l_Rounds = dm.DataAccess.GetList<Generic_SurveySection>(ar).Where(w => w.Questions.Count > 0).ToList();
                // The callback may run off the UI thread, so the list is rebuilt on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Removes the spinner before the buttons or the empty message are added.
                    sl_Rounds.Children.Clear();
                    if (l_Rounds.Count == 0)
                    {
                        sl_Rounds.Children.Add(new Label { Text = "There are no quiz rounds for you yet.", TextColor = dm.Options.QuizPrimaryText, FontFamily = dm.Options.QuizFontFamily });
                    }
                    foreach (Generic_SurveySection round in l_Rounds)
                    {
                        var btn_Round = new Button
                        {
                            Text = StringExtentions.ConvertUnicode(round.Title),
                            BackgroundColor = dm.Options.QuizButtonBG,
                            TextColor = dm.Options.QuizButtonText,
                            FontFamily = dm.Options.QuizFontFamilyBold,
                            CornerRadius = 5,
                            AutomationId = "qz_QuizHome_RoundBtn"
                        };
                        btn_Round.Clicked += (sender, e) =>
                        {
                            // Opens the round at its lowest QuestionOrder question, passing the
                            // full question list, the assignment and the team.
                            Navigation.PushAsync(new QuizSurveyQuestion(dm, round, round.Questions, round.Questions.OrderBy(o => o.QuestionOrder).First(), round.SurveyAssign, yourTeam), true);
                        };
                        sl_Rounds.Children.Add(btn_Round);
                    }
                });
            });
        }
    }

    /// <summary>
    /// The introduction of a quiz round.
    /// </summary>
    public class QuizRoundIntro : ContentPage
    {
    }

    /// <summary>
    /// The introduction video of a quiz.
    /// </summary>
    public class QuizIntroVideo : ContentPage
    {
    }
}
