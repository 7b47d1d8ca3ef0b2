using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The end of a quiz round: the score, and the league points of the user, his site and his team.
    /// </summary>
    public class Congratulations : ContentPage
    {
        DataManager dm;

        /// <param name="s_Score">Points scored in the round</param>
        /// <param name="b_ShowLeaguePoints">Whether the league points are shown under the score</param>
        /// <param name="i_Questions">Number of questions in the round</param>
        /// <param name="gc_yourTeam">The user's team, if he has one</param>
        public Congratulations(DataManager data, string s_Score, bool b_ShowLeaguePoints, int i_Questions, Generic_Configuration gc_yourTeam)
        {
            dm = data;
            Title = "Congratulations";
            NavigationPage.SetHasBackButton(this, false);
            BackgroundColor = dm.Options.QuizPrimaryBGColor;

            var sl_Main = new StackLayout { Padding = 20, Spacing = 15 };
            sl_Main.Children.Add(new Label
            {
                Text = "You scored " + s_Score + " / " + i_Questions,
                FontSize = 28,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = dm.Options.QuizPrimaryText,
                FontFamily = dm.Options.QuizFontFamilyBold
            });

            if (b_ShowLeaguePoints)
            {
                sl_Main.Children.Add(LeaguePoints(dm.Options.QuizLBIndividual, "You", dm.MultiUser.MultiUserId, 2));
                sl_Main.Children.Add(LeaguePoints(dm.Options.QuizLBSite, "Your site", (int)dm.MultiUser.SiteId, 50));
                if (gc_yourTeam != null)
                {
                    sl_Main.Children.Add(LeaguePoints(dm.Options.QuizLBTeam, gc_yourTeam.Value, gc_yourTeam.Id, 17));
                }
            }

            var btn_Done = new Button
            {
                Text = "DONE",
                BackgroundColor = dm.Options.QuizPrimaryColor,
                TextColor = dm.Options.ButtonText,
                CornerRadius = 5,
                AutomationId = "qz_Congratulations_DoneBtn"
            };
            btn_Done.Clicked += (sender, e) => BackToQuizHome();
            sl_Main.Children.Add(btn_Done);

            Content = new ScrollView { Content = sl_Main };
        }

        /// <summary>
        /// Back leaves the answered questions behind too.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackToQuizHome();
            return true;
        }

        private void BackToQuizHome()
        {
            foreach (Page p in Navigation.NavigationStack.Where(w => w is QuizSurveyQuestion).ToList())
            {
                Navigation.RemovePage(p);
            }
            Navigation.PopAsync();
        }

        /// <summary>
        /// A row with the league points of one earner (type 2 user, 50 site, 17 team), filled once they are loaded.
        /// </summary>
        private View LeaguePoints(ImageSource icon, string s_Earner, int i_EarnerId, int i_TypeId)
        {
            var lbl_Points = new Label
            {
                Text = s_Earner + ": ...",
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center,
                TextColor = dm.Options.QuizPrimaryText,
                FontFamily = dm.Options.QuizFontFamily
            };
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point", new List<Param>()
            {
                new Param("Id", null),
                new Param("MultiId", dm.MultiUser.MultiId),
                new Param("Earner", "Object_Type_Id_List", new[] { new Object_Type_Id { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = i_EarnerId, Type_Id = i_TypeId } }, "Input")
            }, ar =>
            {
                int i_Total = dm.DataAccess.GetList<GenericLeaguePointTable>(ar).Sum(s => s.Value);
                Device.BeginInvokeOnMainThread(() => lbl_Points.Text = s_Earner + ": " + i_Total + " league points");
            });
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Image { Source = icon, HeightRequest = 40, WidthRequest = 40 }, lbl_Points }
            };
        }
    }
}
