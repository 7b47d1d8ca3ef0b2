/*
 * A page listing the user's valid courses from the GetMultiUserValidCombined procedure, under a
 * row with a search entry and button. The constructor builds the controls and then starts the
 * load. The results arrive through a callback and are assigned to the list on the main thread. A
 * tap passes the tapped item's product id, custom course id and title to FindCourse.LaunchCourse.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The user's courses: tapping one launches it, and the search box opens Search Courses with the typed text.
    /// </summary>
    public class Courses : ContentPage
    {
        DataManager DataManager;

        ListView lv_Courses;

        Entry e_Search;

        public Courses(DataManager dm, object courses = null)
        {
            DataManager = dm;
            Title = "Courses";
            BackgroundColor = dm.Options.PageBackground;

            e_Search = new CustomEntry
            {
                BackgroundColor = Color.White,
                TextColor = dm.Options.DarkText,
                PlaceholderColor = dm.Options.PlaceholderTextColour,
                Placeholder = HelperMethods.GetTranslationText("Search", dm),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var btn_Search = new Button { Text = "Search", BackgroundColor = dm.Options.Primary, TextColor = dm.Options.ButtonText };
            // The typed text is passed as it stands, and may be null when nothing was typed; the
            // multi-user id falls back to 0 when there is no MultiUser.
            btn_Search.Clicked += (s, e) => Navigation.PushAsync(new FindCourse(DataManager, e_Search.Text, DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : 0));

            // Each row is a TextCell bound to the item's Title and Description.
            lv_Courses = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
            lv_Courses.ItemTemplate.SetBinding(TextCell.TextProperty, "Title");
            lv_Courses.ItemTemplate.SetBinding(TextCell.DetailProperty, "Description");
            lv_Courses.ItemTapped += (s, e) =>
            {
                // The cast assumes each item is an AllProductsUsed, which holds because only such
                // a list is assigned to ItemsSource.
                var pu = (AllProductsUsed)e.Item;
                FindCourse.LaunchCourse(DataManager, pu.ProductId, pu.CustomCourseId, pu.Title, false);
            };

            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 10, Children = { e_Search, btn_Search } },
                    lv_Courses
                }
            };

            // The load is started last, so lv_Courses already exists when the callback assigns its
            // ItemsSource.
            GetValidCombinedProducts();
        }

        /// <summary>
        /// Reloads the user's valid courses (also when a course viewer closes).
        /// </summary>
        public void GetValidCombinedProducts()
        {
            // The multi-user id falls back to 0 with no MultiUser, as the search button does.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidCombined", new List<Param> { new Param("MultiUserId", DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : 0) }, (res) =>
            {
                try
                {
                    var l_Products = DataManager.DataAccess.GetList<AllProductsUsed>(res, true);
                    // ItemsSource is replaced as a whole, so a reload replaces the list rather
                    // than appending to it.
                    Device.BeginInvokeOnMainThread(() => lv_Courses.ItemsSource = l_Products);
                }
                catch (Exception e)
                {
                    // On a failure, the list keeps whatever it showed before.
                    DataManager.GenericFaultHandling(e);
                }
            });
        }
    }
}
