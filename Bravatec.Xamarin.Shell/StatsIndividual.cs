/*
 * Shows a person's name and position above a scrolling list of courses, with a loading indicator
 * and a No Stats label sharing the list's grid cell. A timer polls every half second until the
 * data manager's l_ProductsUsed has entries. It then asks GetMultiUserValidProducts for this
 * person's courses. The completion matches each course to an entry of l_ProductsUsed by product id
 * or custom course id for its icon and title, then writes its status. Rows, label and indicator
 * are changed on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// One person's stats: each of his courses with its result. The user's own (b_MyStats) are a page of the Stats
    /// host, with its nav buttons; a team member's are opened from the team stats.
    /// </summary>
    public class StatsIndividual : Forms.Menu.MenuContainerPage
    {
        private readonly DataManager DataManager;
        /// <summary>
        /// The person whose courses are asked for; the Stats host passes 0 for its own page when
        /// the user has no MultiUser.
        /// </summary>
        private readonly int i_MultiUserId;
        private readonly StackLayout sl_Courses;
        private readonly Label lbl_NoStatsMsg;
        private readonly ActivityIndicator ai_Loading;

        public StatsIndividual(DataManager dataManager, object ParentPage, int MultiUserId, string Name, string Position, bool b_MyStats) : base(false)
        {
            DataManager = dataManager;
            i_MultiUserId = MultiUserId;
            Title = b_MyStats ? "My Stats" : Name;
            BackgroundColor = DataManager.Options.PageBackground;

            Grid g_Main = new Grid { RowSpacing = 0 };
            // Row 0 holds the nav buttons and row 1 the name and position; both size to their
            // content. Row 2 takes the rest of the height for the courses.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Nav buttons are added only when the page is hosted by Stats and the user is a multi
            // user; otherwise the auto row 0 stays empty and takes no height.
            if (ParentPage is Stats && DataManager.MultiUser != null)
            {
                // Added without a row or column, so it lands in row 0, column 0.
                g_Main.Children.Add(new StatsNavButtons(DataManager, (Stats)ParentPage, StatsPage.MyStats));
            }
            g_Main.Children.Add(new StackLayout
            {
                Padding = new Thickness(15, 10),
                Children =
                {
                    new FontLabel { Text = Name, FontFamily = DataManager.Options.TextFamilyBold, FontSize = DataManager.Options.LargeTextSize, TextColor = DataManager.Options.DarkText },
                    new FontLabel { Text = Position, FontFamily = DataManager.Options.TextFamilyLight, FontSize = DataManager.Options.SecondaryTextSize, TextColor = DataManager.Options.CaptionTextColor },
                }
            }, 0, 1);
            sl_Courses = new StackLayout { Padding = new Thickness(15, 0), Spacing = 5 };
            g_Main.Children.Add(new ScrollView { Content = sl_Courses }, 0, 2);
            // The label, the indicator and the scroll view overlap in row 2; after a load the
            // indicator is hidden and the label shows only if there are no courses.
            lbl_NoStatsMsg = new Label { Text = "No Stats", IsVisible = false, FontSize = DataManager.Options.SecondaryTextSize, TextColor = DataManager.Options.CaptionTextColor, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Main.Children.Add(lbl_NoStatsMsg, 0, 2);
            ai_Loading = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Main.Children.Add(ai_Loading, 0, 2);
            Content = g_Main;

            // The course names come with the courses used, which the Stats host loads.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                // Returning true keeps the timer running, so it polls every 500 ms for as long as
                // l_ProductsUsed is empty.
                if (DataManager.l_ProductsUsed.Count == 0)
                {
                    return true;
                }
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidProducts", new List<Param> { new Param("MultiUserId", i_MultiUserId) }, GetValidProductsCompleted);
                // Returning false stops the timer, so the procedure is called once per page.
                return false;
            });
        }

        private void GetValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                // If reading the result throws, no rows are added and the indicator keeps running;
                // the exception goes to the fault handler.
                List<ValidProduct> l = DataManager.DataAccess.GetList<ValidProduct>(result, true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (ValidProduct vp in l)
                    {
                        // A ProductId of 0 marks a custom course, matched by CustomCourseId
                        // instead. For example, ProductId 12 finds the entry with ProductId 12,
                        // and ProductId 0 with CustomCourseId 7 finds CustomCourseId 7. With no
                        // match p is null, GetUrl is given null and the title reads Course.
                        ProductsUsed p = DataManager.l_ProductsUsed.FirstOrDefault(f => vp.ProductId != 0 ? f.ProductId == vp.ProductId : f.CustomCourseId == vp.CustomCourseId);
                        // CurrentStatus is a string code: "-1" is Complete, "-2" Failed (shown in
                        // red below), "-3" Not started. Any other value reads as in progress with
                        // its percentage, e.g. PercentageComplete 40 gives In progress 40%.
                        string status = vp.CurrentStatus == "-1" ? "Complete" : vp.CurrentStatus == "-2" ? "Failed" : vp.CurrentStatus == "-3" ? "Not started" : "In progress " + vp.PercentageComplete + "%";
                        sl_Courses.Children.Add(new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new CachedImageExtended { Source = HelperMethods.GetUrl(p?.IconUrl), HeightRequest = 40, WidthRequest = 40 },
                                new FontLabel { Text = p?.Title ?? "Course", TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand },
                                new FontLabel { Text = status, TextColor = vp.CurrentStatus == "-2" ? Color.Red : DataManager.Options.CaptionTextColor, VerticalOptions = LayoutOptions.Center },
                            }
                        });
                    }
                    // Rows are only ever appended, once per page, so the label shows exactly when
                    // the list came back empty.
                    lbl_NoStatsMsg.IsVisible = l.Count == 0;
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
    }
}
