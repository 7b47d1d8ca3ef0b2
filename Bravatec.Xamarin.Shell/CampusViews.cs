/*
 * Small campus views built in code. A frame type carries its own CornerRadius, a stats view and a
 * courses view fill themselves from the data layer, and an activity page lists the user's
 * notification bubbles. The stats view starts empty and adds its labels on the main thread once
 * its procedure call returns; the other views build everything in their constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A frame whose corners are rounded one by one.
    /// </summary>
    public class CustomFrame : Frame
    {
        /// <summary>
        /// Because this hides Frame.CornerRadius with new, a value set here is held apart from the
        /// base Frame property. Only code that reads the property through a CustomFrame reference
        /// sees it.
        /// </summary>
        public new CornerRadius CornerRadius { get; set; }
    }

    /// <summary>
    /// The user's course stats as a campus channel: courses completed and the average progress.
    /// </summary>
    public class DrawMyStats : ContentView
    {
        public DrawMyStats(DataManager dm, Forms.Menu.Menu menu, int i_MultiUserId)
        {
            var sl_Stats = new StackLayout { Padding = 10 };
            Content = sl_Stats;
            // The call returns through a callback, so the view is shown empty until the products
            // arrive.
            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserValidProducts", new List<Param> { new Param("MultiUserId", i_MultiUserId) }, ar =>
            {
                try
                {
                    // A failure while reading the result goes to GenericFaultHandling, and no
                    // labels are added.
                    var l_Products = dm.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(ar);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        sl_Stats.Children.Add(new Label { Text = "My Stats", FontSize = dm.Options.LargeTextSize, FontFamily = dm.Options.TextFamilyBold, TextColor = dm.Options.DarkText });
                        // Only products at 100 or more count as completed. For example, products
                        // at 100, 40 and 100 give "Courses completed: 2 of 3".
                        sl_Stats.Children.Add(new Label { Text = "Courses completed: " + l_Products.Count(p => p.PercentageComplete >= 100) + " of " + l_Products.Count, FontSize = dm.Options.PrimaryTextSize, TextColor = dm.Options.DarkText });
                        // Average throws on an empty sequence, hence the count check that shows 0.
                        // For the 100, 40 and 100 example, the average is 80, shown as "80%".
                        sl_Stats.Children.Add(new Label { Text = "Average progress: " + (l_Products.Count == 0 ? 0 : Math.Round(l_Products.Average(p => p.PercentageComplete))) + "%", FontSize = dm.Options.PrimaryTextSize, TextColor = dm.Options.DarkText });
                    });
                }
                catch (Exception ex)
                {
                    dm.GenericFaultHandling(ex);
                }
            });
        }
    }

    /// <summary>
    /// The user's courses as a campus channel: what the Courses page shows.
    /// </summary>
    public class DrawLegacyCourses : ContentView
    {
        public DrawLegacyCourses(DataManager dm, object courses, Forms.Menu.Menu menu)
        {
            // Only the Content of a new Courses page is borrowed; that page is never pushed, but
            // its constructor still starts loading the course list.
            Content = new Courses(dm, courses).Content;
        }
    }

    /// <summary>
    /// What needs the user's attention: the count of each kind of notification.
    /// </summary>
    public class ActivityCenter : ContentPage
    {
        public ActivityCenter(DataManager dm)
        {
            Title = "Activity Centre";
            var sl_Activity = new StackLayout { Padding = 10 };
            // A missing MultiUser or bubble list counts as empty, and bubbles with a zero count
            // are dropped.
            var l_Bubbles = (dm.MultiUser?.NotificationBubbles ?? new List<NotificationBubble>()).Where(b => b.Counted > 0).ToList();
            foreach (var bubble in l_Bubbles)
            {
                sl_Activity.Children.Add(new Label { Text = bubble.Description + ": " + bubble.Counted, FontSize = dm.Options.PrimaryTextSize, TextColor = dm.Options.DarkText });
            }
            // When nothing is left after filtering, a single fallback line is shown.
            if (l_Bubbles.Count == 0)
            {
                sl_Activity.Children.Add(new Label { Text = "No new activity", FontSize = dm.Options.PrimaryTextSize, TextColor = dm.Options.DarkText });
            }
            Content = new ScrollView { Content = sl_Activity };
        }
    }
}
