/*
 * Shows course-progress statistics for the descendants of a user in a hierarchy. The page has a
 * horizontally scrolling summary strip, a search and filter bar, and a list with one row per
 * descendant, drawn as proportional bars for failed, in-progress, complete and not-started
 * courses. The constructor builds the layout and starts a timer that waits for the products-used
 * list, then loads the summary and the stats. Loading runs LoadDescLoggedInUserStats, then
 * LoadDescStats (the hierarchy procedure), then CallSiteList or CallPositionList if those lists
 * are empty, then a query method, a completion handler, and finally DrawDescStats, which binds
 * l_ItemstoDraw on the main thread. Handlers and callbacks share the paging fields (page index,
 * more-data flag, search term, failed filter), and these decide whether a result replaces the list
 * or is appended to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Descendants stats page
    /// </summary>
    public class StatsDescendantsV2 : Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Supplies the options, session id, API and data access, the logged-in MultiUser, and the
        /// shared site, position and products-used lists that the stats rows are resolved against.
        /// </summary>
        private readonly DataManager DataManager;
        /// <summary>
        /// Scroll handler fades this out and collapses its grid row once the list is scrolled, and
        /// restores it near the top.
        /// </summary>
        private ScrollView sv_SummaryScroller;
        /// <summary>
        /// Four rows: 0 nav buttons, 1 summary strip, 2 search bar, 3 list with its overlays.
        /// </summary>
        private Grid g_Main;

        //Summary widgets
        private StackLayout sl_Summary;

        //Page Statuses
        private int i_PageSize = 50;
        /// <summary>
        /// Root user of the hierarchy being shown. That user's own row is drawn first, and it is
        /// excluded from the sorted descendant rows.
        /// </summary>
        private int i_CurrentMultiUserId;
        /// <summary>
        /// Zero-based page requested from the stats API. Page 0 makes the completion handler clear
        /// l_ItemstoDraw, so the result replaces the list. Higher pages append to it.
        /// </summary>
        private int i_CurrentPageIndex = 0;
        /// <summary>
        /// Set by LoadDescStats when the search is cleared, and consumed by the first completed
        /// query for that user.
        /// </summary>
        private bool b_FirstLoadForUser = true;
        /// <summary>
        /// Gates the ItemAppearing pager. Recomputed after each completed page from how many
        /// descendants that pass produced.
        /// </summary>
        private bool b_MoreDataToLoad = true;
        /// <summary>
        /// Recorded once per user, on the first completed page, as whether the raw row count
        /// equalled the page size.
        /// </summary>
        private bool b_MoreThanOnePageOfData = false;
        /// <summary>
        /// Raised when a query is started and lowered once its results are drawn.
        /// </summary>
        private bool b_QueryRunning = false;
        /// <summary>
        /// Set when a search is run. While set, emptying the search box reloads the unfiltered page
        /// 0 instead of only clearing the text.
        /// </summary>
        private bool b_CanResetSearch = false;

        /// <summary>
        /// Starts with two columns (entry and search button). The completion handler adds a third
        /// for fr_Filter.
        /// </summary>
        private Grid g_Buttons;
        /// <summary>
        /// Built in the constructor but only placed into g_Buttons by
        /// MobileHierarchyStatsQueryCompleted, when the configuration check passes.
        /// </summary>
        private Frame fr_Filter;
        /// <summary>
        /// When this is a Stats page, the nav button bar is added as the first child of g_Main.
        /// </summary>
        private object p_ParentPage;
        /// <summary>
        /// Hierarchy returned for the current user. Used to resolve names, sites and positions of
        /// stats rows, and to size the single-request failed and search queries.
        /// </summary>
        private List<Forms.MultiUser> l_Users;
        private string s_Mode = "";
        private int i_Skip;

        private bool DrawingMoreProducts = false;
        /// <summary>
        /// Set true whenever a result has been drawn. Readable by other classes in the assembly.
        /// </summary>
        internal bool DescStatsDrawn = false;
        private ListView lv_ListDescendants;
        /// <summary>
        /// Accumulates every descendant loaded for the current user across all pages. The "All"
        /// filter redraws from it without calling the API, and LoadDescStats empties it.
        /// </summary>
        private List<Forms.ParentHPCCCombinedDescendants> l_AllParentRawData = new List<Forms.ParentHPCCCombinedDescendants>();
        /// <summary>
        /// Descendants gathered in the current pass, which may span several chained short pages.
        /// Drawn and then cleared by MobileHierarchyStatsQueryCompleted.
        /// </summary>
        private List<Forms.ParentHPCCCombinedDescendants> l_ParentRawData = new List<Forms.ParentHPCCCombinedDescendants>();
        /// <summary>
        /// Rebuilt from scratch on each failed-filter result, then drawn with FirstCall so it
        /// replaces the list.
        /// </summary>
        private List<Forms.ParentHPCCCombinedDescendants> l_FailedRawData = new List<Forms.ParentHPCCCombinedDescendants>();
        /// <summary>
        /// The list bound to the ListView. The same instance is rebound after each change, so it
        /// must not be replaced without also resetting ItemsSource.
        /// </summary>
        internal List<DescStatsListItem> l_ItemstoDraw = new List<DescStatsListItem>();
        /// <summary>
        /// Rows with a failed segment. Recreated whenever DrawDescStats runs with FirstCall.
        /// </summary>
        private List<DescStatsListItem> l_FailedCourses;
        /// <summary>
        /// Rows with an in-progress segment. Recreated alongside l_FailedCourses.
        /// </summary>
        private List<DescStatsListItem> l_PartCompleteCourses;
        /// <summary>
        /// Last item of the bound list, refreshed in ItemAppearing. It is the trigger for loading
        /// the next page and the scroll target after a redraw.
        /// </summary>
        private DescStatsListItem nl_Last;
        /// <summary>
        /// Full-page overlay that starts invisible and fully transparent.
        /// </summary>
        private Grid g_Overlay;
        /// <summary>
        /// True once a page-0 query has started. Stops the hierarchy and position callbacks from
        /// starting a second first query.
        /// </summary>
        private bool CalledFirstQuery = false;
        /// <summary>
        /// When true, queries request failed courses only in a single request, and ItemAppearing
        /// paging is switched off.
        /// </summary>
        private bool FailedCoursesFilter = false;
        private Entry e_Search;
        /// <summary>
        /// A non-blank term switches off ItemAppearing paging and the chaining of short pages in
        /// MobileHierarchyStatsQueryCompleted.
        /// </summary>
        private string SearchTerm = "";
        private double previousScrollPosition = 0;
        /// <summary>
        /// Starts as an empty summary so the widgets have an object to read until the API returns
        /// one.
        /// </summary>
        private Forms.HPCCNextGenDescendantSummary currentSummary = new Forms.HPCCNextGenDescendantSummary();

        /// <summary>
        /// One recognizer shared by the most and least accessed course icons. It reads the tapped
        /// image's ClassId.
        /// </summary>
        private TapGestureRecognizer tap_Course = new TapGestureRecognizer();
        private TapGestureRecognizer tap_Search = new TapGestureRecognizer();
        private TapGestureRecognizer tap_Filter = new TapGestureRecognizer();

        private Frame fr_Search;
        private Label lbl_NoStatsMsg;
        /// <summary>
        /// Doubles as a busy flag: ItemAppearing won't request another page while it is visible,
        /// and DrawDescStats hides it.
        /// </summary>
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Set by the filter handler along with b_ShowPartCourses.
        /// </summary>
        private bool b_ShowFailedCourses = false;
        private bool b_ShowPartCourses = false;

        /// <summary>
        /// Builds every view, wires all handlers, then defers the first load to a polling timer.
        /// The handlers refer to ai_Loading before it is created, which works because they only run
        /// after construction completes.
        /// </summary>
        public StatsDescendantsV2(DataManager dataManager, object ParentPage) : base(false)
        {
            DataManager = dataManager;
            p_ParentPage = ParentPage;
            DescStatsDrawn = false;

            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            Title = "Descendants Stats";

            // When the app shows its own nav bar menu, the navigation back button is hidden.
            if (DataManager.Options.ShowNavBarMenu)
                NavigationPage.SetHasBackButton(this, false);

            // Only set when the options provide an image, so the page keeps its colour background
            // otherwise.
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            //Main grid
            g_Main = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            g_Main.Padding = 0;
            g_Main.BackgroundColor = DataManager.Options.PageBackground;
            // Rows 0 to 2 size to their content. Row 3, the list, takes the remaining height. The
            // scroll handler switches row 1 between Auto and 0.
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            // The nav bar is added without a row, so it lands in row 0 as the first child.
            // ScrollNavButtonIntoView and ChangeMyStatsLabel depend on that position.
            if (p_ParentPage is Stats && DataManager.MultiUser != null)
            {
                g_Main.Children.Add(new StatsNavButtons(DataManager, (Stats)p_ParentPage, StatsPage.DescStats));
            }

            //Summary bar
            sl_Summary = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20 };

            // The 150 height matches the 150-high summary frames drawn by CallDescendantsSummary.
            sv_SummaryScroller = new ScrollView
            {
                Content = sl_Summary,
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                HeightRequest = 150,
                Padding = new Thickness(0),
                Margin = new Thickness(20, 0, 20, 5)
            };
            // The summary strip goes into row 1, the row that the scroll handler collapses.
            g_Main.Children.Add(sv_SummaryScroller, 0, 1);

            //Refresh background colour
            Grid gr_Refresh = new Grid
            {
                Padding = 0,
                Margin = 0,
                Opacity = .8
            };

            //Search section
            e_Search = new CustomEntry
            {
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = Forms.HelperMethods.GetTranslationText("Search (by name or position)", DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                FontSize = DataManager.Options.PrimaryTextSize,
                AutomationId = "sts_dscv2_EntrySearch"
            };

            // The search button's opacity also serves as the "has text" flag: 1 when the box holds
            // text, 0.8 when empty. tap_Search only runs a search at opacity 1.
            e_Search.TextChanged += (sender, e) =>
            {
                gr_Refresh.Opacity = (e.NewTextValue.Length > 0) ? 1 : .8;
                // Fires when the box becomes empty after a search. b_CanResetSearch is cleared
                // first, so a re-raised TextChanged from the assignment below cannot start a
                // second query.
                if (e_Search.Text?.Length == 0 && b_CanResetSearch)
                {
                    SearchTerm = "";
                    b_CanResetSearch = false;
                    // Kept disabled until DrawDescStats re-enables it after the reload is drawn.
                    e_Search.IsEnabled = false;
                    e_Search.Text = "";
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    b_QueryRunning = true;
                    // Page 0 makes MobileHierarchyStatsQueryCompleted clear l_ItemstoDraw, so the
                    // unfiltered list replaces the search results.
                    i_CurrentPageIndex = 0;
                    CombinedStatsProductsQuery();
                }
            };

            //Search entry
            Frame e_SearchDetails = new Frame { HasShadow = false, BackgroundColor = Color.Transparent, Padding = new Thickness(10, 0, 0, 0), Content = e_Search, HeightRequest = 60, Margin = new Thickness(10, 0, 5, 0) };
            // Clear button sitting in the same grid cell as the entry, right-aligned over it.
            Grid cl = new Grid
            {
                Padding = 0,
                Margin = new Thickness(15),
                HeightRequest = 25,
                WidthRequest = 25,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                AutomationId = "sts_dscv2_Clear"
            };

            // Clear widget
            cl.Children.Add(
                new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.whiteOnGreyX.png"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    DownsampleToViewSize = true,
                    HeightRequest = 25,
                    WidthRequest = 25,
                    Margin = 0
                });
            // Transparent box laid over the icon so the whole 25x25 cell receives the tap.
            cl.Children.Add(
                new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    HeightRequest = 25
                });
            // Clear tap. After a search it resets state and empties the text. The empty text
            // raises TextChanged, which still sees b_CanResetSearch set and issues the page-0
            // reload.
            cl.GestureRecognizers.Add(new TapGestureRecognizer
            {
                // Clear widget tapped, clear text
                Command = new Command(x =>
                {
                    // The Text?.Length check is false for null text, so a null box takes the else
                    // branch.
                    if (e_Search.Text?.Length > 0 && b_CanResetSearch)
                    {
                        SearchTerm = "";
                        e_Search.IsEnabled = false;
                        // Order matters: b_CanResetSearch is still true here, so the TextChanged
                        // raised by this assignment performs the reload.
                        e_Search.Text = "";
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        b_QueryRunning = true;
                        i_CurrentPageIndex = 0;
                    }
                    else
                    {
                        // No search has been run, so the drawn list stays and only the text is cleared.
                        e_Search.Text = "";
                    }
                }),
            });

            //Search button widget
            fr_Search = new Frame { HasShadow = false, HeightRequest = 40, WidthRequest = 40, IsClippedToBounds = true, BackgroundColor = DataManager.Options.Primary, Padding = 0, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 15, 10, 15), AutomationId = "sts_dscv2_Search" };

            // Search icon inside gr_Refresh, the grid whose opacity TextChanged toggles.
            gr_Refresh.Children.Add(
                new SvgCachedImage
                {
                    Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.search.svg"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    DownsampleToViewSize = true,
                    HeightRequest = 30,
                    Margin = 5
                });

            // Transparent box covering the icon so taps anywhere in the button reach tap_Search on
            // fr_Search.
            gr_Refresh.Children.Add(
                new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    HeightRequest = 30
                });
            // The gr_Refresh grid becomes the content of the search button.
            fr_Search.Content = gr_Refresh;

            //Filter button widget
            fr_Filter = new Frame { HasShadow = false, HeightRequest = 40, WidthRequest = 40, IsClippedToBounds = true, BackgroundColor = DataManager.Options.Primary, Padding = 0, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 15, 5, 15), AutomationId = "sts_dscv2_Filter" };

            // Icon for the filter button, which stays off screen until the completion handler adds
            // it.
            fr_Filter.Content = new SvgCachedImage
            {
                Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.filter.svg"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                Margin = 5
            };
            // The filter button's tap handler opens an action sheet.
            fr_Filter.GestureRecognizers.Add(tap_Filter);
            // Offers "All" and "Failed". Cancel or dismissal returns a value matching neither
            // branch, so nothing changes.
            tap_Filter.Tapped += async (sender, e) =>
            {
                // DisplayActionSheet returns the chosen button text, "Cancel", or null.
                string action = await DisplayActionSheet("Filter", "Cancel", null, new string[] { "All", "Failed" });

                // "All" redraws locally from l_AllParentRawData without an API call. FirstCall
                // rebuilds l_ItemstoDraw starting with the root user's row.
                if (action == "All")
                {
                    i_CurrentPageIndex = 0;
                    b_MoreDataToLoad = true;
                    FailedCoursesFilter = false;
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    b_ShowFailedCourses = false;
                    b_ShowPartCourses = false;
                    // DrawDescStats queues its ItemsSource binding on the main thread. The scroll
                    // queued next therefore runs after the new list is bound.
                    DrawDescStats(l_AllParentRawData, true);
                    // Jumps back to the first row. An empty list makes l_ItemstoDraw[0] throw, and
                    // the catch turns that into the "No one with courses" alert.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            lv_ListDescendants.ScrollTo(l_ItemstoDraw[0], ScrollToPosition.End, false);
                        }
                        catch {
                            DisplayAlert("Courses", "No one with courses", "OK");
                        }
                    });
                }

                // "Failed" fetches failed courses for the whole hierarchy in one request. The
                // result replaces the list and disables paging through FailedCoursesFilter.
                if (action == "Failed")
                {
                    i_CurrentPageIndex = 0;
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    b_ShowFailedCourses = true;
                    b_ShowPartCourses = false;
                    FailedCoursesFilter = true;

                    CombinedStatsProductsQuery();
                }
            };

            // Bar of row 2: search entry with clear button, search button, and later the filter
            // button.
            g_Buttons = new Grid
            {
                Padding = 0,
                BackgroundColor = Color.Transparent,
                RowSpacing = 2
            };

            // Star widths split the bar, e.g. on a 360-wide bar 1* and 0.2* give about 300 and 60.
            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

            g_Buttons.Children.Add(e_SearchDetails, 0, 0);
            // The clear button shares cell 0,0 with the entry so it overlays the entry's right
            // edge.
            g_Buttons.Children.Add(cl, 0, 0);
            g_Buttons.Children.Add(fr_Search, 1, 0);

            // The search bar goes into row 2, below the summary strip.
            g_Main.Children.Add(g_Buttons, 0, 2);

            fr_Search.GestureRecognizers.Add(tap_Search);
            // Search tap: runs a single-request search for the current text, then plays a press
            // animation.
            tap_Search.Tapped += async (sender, e) =>
            {
                // Opacity 1 means TextChanged saw non-empty text and no search has yet been
                // started for that text.
                if (gr_Refresh.Opacity == 1)
                {
                    // Lets a later clearing of the text reload the unfiltered list.
                    b_CanResetSearch = true;
                    // The ListView still shows the old instance until DrawDescStats rebinds to
                    // this new one.
                    l_ItemstoDraw = new List<DescStatsListItem>();
                    e_Search.IsEnabled = false;
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    b_QueryRunning = true;
                    i_CurrentPageIndex = 0;
                    // Drops the button back to 0.8, so repeat taps do nothing until the text
                    // changes again.
                    gr_Refresh.Opacity = .8;
                    SearchTerm = e_Search.Text;
                    // SearchCombinedStatsProductsQuery is async void and not awaited, so the scale
                    // animation below runs while the request is in flight.
                    SearchCombinedStatsProductsQuery(SearchTerm);
                    await fr_Search.ScaleTo(.8, 250); //Scale effect 
                    await Task.Delay(200);
                    await fr_Search.ScaleTo(1, 250); //Scale effect 
                }
            };

            //Main list of descendants
            lv_ListDescendants = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate) { RowHeight = 55 };
            // Uses the page background, which is made transparent later when a background image is
            // set.
            lv_ListDescendants.BackgroundColor = DataManager.Options.PageBackground;
            lv_ListDescendants.SeparatorVisibility = SeparatorVisibility.None;
            lv_ListDescendants.AutomationId = "sts_dscv2_Listview";
            // Each row is rendered by ListViewDescStats, bound to a DescStatsListItem.
            lv_ListDescendants.ItemTemplate = new DataTemplate(typeof(ListViewDescStats));
            lv_ListDescendants.ItemTapped += Lv_ListDescendants_ItemTapped;
            // Infinite-scroll pager: when the last row appears, it requests the next page, and the
            // result is appended.
            lv_ListDescendants.ItemAppearing += (sender, e2) =>
            {
                DescStatsListItem o = e2.Item as DescStatsListItem;
                // nl_Last is refreshed on every appearing row, so it always tracks the current
                // tail of the bound list.
                nl_Last = Enumerable.Cast<DescStatsListItem>(lv_ListDescendants.ItemsSource).Last();

                // Failed and search results arrive in one request sized from the hierarchy, so
                // there are no further pages to fetch.
                if (FailedCoursesFilter || !string.IsNullOrWhiteSpace(SearchTerm)) return;

                // The visible indicator acts as a lock, so only one page request is outstanding at
                // a time.
                if (o == nl_Last && b_MoreDataToLoad && !ai_Loading.IsVisible)
                {
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    // A non-zero index makes the completion handler append rather than clear.
                    i_CurrentPageIndex++;
                    CombinedStatsProductsQuery();
                    GC.Collect();
                }
            };
            // Drives the collapsing of the summary strip.
            lv_ListDescendants.Scrolled += Lv_ListDescendants_Scrolled;
            // The list fills row 3, the star-sized row.
            g_Main.Children.Add(lv_ListDescendants, 0, 3);

            //Loading overlay
            g_Overlay = new Grid { IsVisible = false, BackgroundColor = Color.Black, Opacity = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // Text shown on the overlay grid.
            g_Overlay.Children.Add(
                new Label
                {
                    Text = "Loading More Stats...",
                    FontSize = DataManager.Options.SecondaryTextSize,
                    FontFamily = DataManager.Options.TextFamily,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                });

            // Arguments are left 0, right 1, top 0, bottom 4, so the overlay spans all four rows.
            g_Main.Children.Add(g_Overlay, 0, 1, 0, 4);

            //No stats message
            lbl_NoStatsMsg = new Label { Text = "No Stats", IsVisible = false, FontSize = DataManager.Options.SecondaryTextSize, FontFamily = DataManager.Options.TextFamily, TextColor = DataManager.Options.AlternativeTextOnDarkBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // Shares row 3 with the list and is centred over it. DrawDescStats shows it when there
            // are no rows.
            g_Main.Children.Add(lbl_NoStatsMsg, 0, 3);

            //Loading indicator
            ai_Loading = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };


            // Also in row 3, on top of the list. It starts visible and running until the first
            // draw hides it.
            g_Main.Children.Add(ai_Loading, 0, 3);

            // With a page image, g_Main is wrapped in an outer grid above the image, and g_Main
            // and the list turn transparent so the image shows through.
            if (DataManager.Options.PageBackgroundImageSource != null)
            {
                Grid gOuter = new Grid();
                g_Main.BackgroundColor = Color.Transparent;
                gOuter.Children.Add(new Image { Source = DataManager.Options.PageBackgroundImageSource, Aspect = Aspect.AspectFill });
                lv_ListDescendants.BackgroundColor = Color.Transparent;
                gOuter.Children.Add(g_Main);
                // Content's first child is then the background Image, not a child of g_Main.
                Content = gOuter;
            }
            else Content = g_Main;

            // On clicking the course summary information in an expanded view of the course stats for
            // an individual
            tap_Course.Tapped += (sender, e) =>
            {
                // ClassId was set in CallDescendantsSummary to the section heading plus the course
                // name, e.g. "Most accessed course: " followed by that course, and the alert shows
                // that text.
                CachedImageExtended cie = (CachedImageExtended)sender;
                DisplayAlert("", cie.ClassId, "OK");
            };


            // Start the timer to draw the Descendants Summary and initial stats page
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                // Returning true keeps the 500 ms timer polling until the shared products-used
                // list has entries.
                if (DataManager.l_ProductsUsed.Count == 0)
                {
                    return true;
                }

                // The summary and the stats both start from the logged-in user.
                CallDescendantsSummary(DataManager.MultiUser.MultiUserId);
                // No argument gives 0, which LoadDescLoggedInUserStats turns into the logged-in
                // user's id.
                LoadDescLoggedInUserStats();
                // Returning false stops the timer, so the initial load runs only once.
                return false;
            });
        }

        /// <summary>
        /// Near the top, the summary is shown. Once scrolled, the strip fades out and its row
        /// collapses to zero height.
        /// </summary>
        private void Lv_ListDescendants_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Below 10 pixels counts as the top. The row returns to Auto height so the strip takes
            // space again.
            if (e.ScrollY < 10)
            {
                previousScrollPosition = e.ScrollY;
                sv_SummaryScroller.FadeTo(1, 500);
                g_Main.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Auto);
                return;
            }

            // Checking Opacity == 1 means the fade-out starts once. During the 500 ms animation
            // opacity is below 1, so later scroll events skip this.
            if (sv_SummaryScroller.Opacity == 1)
            {
                previousScrollPosition = e.ScrollY;
                sv_SummaryScroller.FadeTo(0, 500);
                g_Main.RowDefinitions[1].Height = new GridLength(0.0, GridUnitType.Absolute);

                // On Android the handler unhooks itself after the first collapse, so there the
                // strip stays hidden when scrolling back to the top.
                if (Device.RuntimePlatform == Device.Android)
                {
                    lv_ListDescendants.Scrolled -= Lv_ListDescendants_Scrolled;
                }
            }
        }

        /// <summary>
        /// Clears the selection so no highlight remains and the same row can be tapped again, then
        /// opens the individual stats page for that row's user.
        /// </summary>
        private void Lv_ListDescendants_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            DescStatsListItem rd = e.Item as DescStatsListItem;
            // The row's id, name and position are passed to StatsIndividual, with this page as its
            // parent.
            Navigation.PushAsync(new StatsIndividual(DataManager, this, rd.MultiUserId, rd.NameText, rd.Position, false));
        }

        /// <summary>
        /// Completion callback for a course reset. GetObject reads the result and throws on
        /// failure, so the success alert only appears when it parses.
        /// </summary>
        private void CourseResetCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.DataAccess.GetObject<Forms.StringResult>(result);

                // The alert is marshalled to the main thread because the callback may arrive on
                // another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Success", "This course has been reset. NB. Stats can take approx 2 hours to update", "OK");
                });


            }
            catch (Exception e)
            {
                // Failures, including a result that can't be parsed, go to the app-wide fault
                // handler.
                DataManager.GenericFaultHandling(e);
            }
        }


        /// <summary>
        /// Method to call Descendants Stats for Logged In User directly or from a stats nav button
        /// </summary>
        internal async void CallDescendantsSummary(int MultiUserId)
        {
            try
            {
                // The BrandingId is the first query parameter here, so it begins with "?". A
                // BrandingId of 7 gives "?BrandingId=7". Without one, the path is unchanged.
                var Branding = DataManager.Options.BrandingId.HasValue ? "?BrandingId=" + DataManager.Options.BrandingId.Value : "";
                // Item2 of the returned tuple holds the deserialised list.
                var l = (await DataManager.api.CallApiAsync<List<Forms.HPCCNextGenDescendantSummary>>($"/v1/stats/StatsSummary{Branding}")).Item2;

                //If results from API call, populate summary object
                if (l?.Count > 0)
                {
                    // Only the first record is used. An empty or null result leaves the previous
                    // summary and cards untouched.
                    currentSummary = l[0];

                    //Draw the summary widgets once the products used list is loaded
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        if (DataManager.l_ProductsUsed.Count == 0)
                        {
                            return true;
                        }

                        // The card views are built on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Clearing first means repeated calls replace the cards instead of
                            // adding duplicates.
                            sl_Summary.Children.Clear();

                            // These strings are both the card headings and the switch keys below,
                            // so a heading can't change without changing its case.
                            List<string> l_Sections = new List<string>();
                            l_Sections.Add("% descendants fully complete");
                            l_Sections.Add("% not started any courses");
                            l_Sections.Add("Total courses not started");
                            l_Sections.Add("Most accessed course");
                            l_Sections.Add("Least accessed course");

                            //If summary object is present, draw widgets accordingly
                            foreach (string s in l_Sections)
                            {
                                //Frame to surround widget info
                                Frame fr = new Frame { HasShadow = false, HeightRequest = 150, WidthRequest = 250, Padding = 5, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                                // Row 0 is a fixed 35-unit heading with a one-pixel grey rule
                                // aligned to its bottom. Each case adds row 1 for the value.
                                Grid g = new Grid();
                                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
                                g.Children.Add(new FontLabel { Text = s, TextColor = Color.Black, FontFamily = DataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(12, 0, 0, 0), FontSize = DataManager.Options.PrimaryTextSize });
                                // The grey rule under the heading.
                                g.Children.Add(new BoxView { BackgroundColor = Color.LightGray, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 0, 0), HeightRequest = 1 });

                                // The grid becomes the card's content.
                                fr.Content = g;

                                // Each case adds the second row and fills it from currentSummary.
                                switch (s)
                                {
                                    //% descendants fully completed summary
                                    case "% descendants fully complete":
                                        // A default row is star-sized, so the value fills the rest
                                        // of the 150-high card.
                                        g.RowDefinitions.Add(new RowDefinition());
                                        FontLabel lp = new FontLabel { TextColor = Color.Black, FontFamily = DataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(12, 0, 0, 0), FontSize = DataManager.Options.PrimaryTextSize };
                                        // A PercentCompliant of 42 shows as "42%".
                                        lp.Text = $"{currentSummary.PercentCompliant}%";
                                        g.Children.Add(lp, 0, 1);
                                        break;

                                    //% of descendants not started any courses
                                    case "% not started any courses":
                                        g.RowDefinitions.Add(new RowDefinition());
                                        FontLabel lnsap = new FontLabel { TextColor = Color.Black, FontFamily = DataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(12, 0, 0, 0), FontSize = DataManager.Options.PrimaryTextSize };
                                        // The not-started percentage, shown with a "%" sign.
                                        lnsap.Text = $"{currentSummary.PercentNotStarted}%";
                                        g.Children.Add(lnsap, 0, 1);
                                        break;

                                    //Total courses not started
                                    case "Total courses not started":
                                        g.RowDefinitions.Add(new RowDefinition());
                                        FontLabel lts = new FontLabel { TextColor = Color.Black, FontFamily = DataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(12, 0, 0, 0), FontSize = DataManager.Options.PrimaryTextSize };
                                        // A plain count, so no "%" suffix.
                                        lts.Text = $"{currentSummary.NotStarted}";
                                        g.Children.Add(lts, 0, 1);
                                        break;

                                    //Most or least accessed courses
                                    case "Most accessed course":
                                    // Most and least accessed cards share one layout: a 70-wide
                                    // icon column and a text column.
                                    case "Least accessed course":
                                        g.RowDefinitions.Add(new RowDefinition());
                                        // Grid that holds the course icon and name.
                                        Grid g_MostLeast = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
                                        g_MostLeast.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) });
                                        g_MostLeast.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                                        FontLabel lpml = new FontLabel { TextColor = Color.Black, FontFamily = DataManager.Options.TextFamilyBold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(12, 0, 0, 0), FontSize = DataManager.Options.PrimaryTextSize };

                                        // Course icon. It is left without a source when no product
                                        // matches.
                                        CachedImageExtended ceip = new CachedImageExtended
                                        {
                                            HorizontalOptions = LayoutOptions.Center,
                                            VerticalOptions = LayoutOptions.Center,
                                            DownsampleToViewSize = true,
                                            HeightRequest = 50,
                                            WidthRequest = 50
                                        };

                                        // The icon takes column 0, the 70-wide column.
                                        g_MostLeast.Children.Add(ceip);

                                        // Only the text and the product looked up differ between
                                        // the two cards.
                                        switch (s)
                                        {
                                            //Most accessed course
                                            case "Most accessed course":
                                                // Name of the most accessed course.
                                                lpml.Text = currentSummary.MostAccessed;

                                                // The icon comes from the shared products list by
                                                // product id.
                                                Forms.ProductsUsed maxp = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == currentSummary.MostAccessedProductId);

                                                if (maxp != null)
                                                {
                                                    // GetUrl turns the product's IconUrl into the image
                                                    // source.
                                                    ceip.Source = Forms.HelperMethods.GetUrl(maxp.IconUrl);
                                                }

                                                break;

                                            //Least accessed course
                                            case "Least accessed course":
                                                // Name of the least accessed course.
                                                lpml.Text = currentSummary.LeastAccessed;

                                                // Same lookup as for the most accessed course.
                                                Forms.ProductsUsed minp = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == currentSummary.LeastAccessedProductId);

                                                if (minp != null)
                                                {
                                                    ceip.Source = Forms.HelperMethods.GetUrl(minp.IconUrl);
                                                }

                                                break;
                                        }

                                        // The course name goes in column 1, beside the icon.
                                        g_MostLeast.Children.Add(lpml, 1, 0);
                                        // Read back by the tap_Course handler, which shows it in
                                        // an alert.
                                        ceip.ClassId = s + ": " + lpml.Text;
                                        // The shared recognizer handles taps on both icons.
                                        ceip.GestureRecognizers.Add(tap_Course);
                                        // The icon and name grid goes into row 1 of the card.
                                        g.Children.Add(g_MostLeast, 0, 1);
                                        break;
                                }

                                // Cards are added in l_Sections order.
                                sl_Summary.Children.Add(fr);
                            }

                        });
                        // Stops the polling timer after one draw.
                        return false;
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Method to load the descendants stats for the logged in user, or the given multi user
        /// </summary>
        /// <param name="MultiUserId"></param>
        internal void LoadDescLoggedInUserStats(int MultiUserId = 0)
        {
            // LoadDescStats empties the list, so the hierarchy callback queries the stats again,
            // also when the same user is reloaded.
            CalledFirstQuery = false;
            // The default 0 means the logged-in user. Any other id shows that user's descendants.
            i_CurrentMultiUserId = MultiUserId;

            if (i_CurrentMultiUserId == 0)
                i_CurrentMultiUserId = DataManager.MultiUser.MultiUserId;


            // ClearSearch true empties the search box and marks the next result as the first page
            // for this user.
            LoadDescStats(i_CurrentMultiUserId, true);
        }

        /// <summary>
        /// Method to load the hierarchy of the given multi user before querying the stats
        /// </summary>
        internal void LoadDescStats(int MultiUserId, bool ClearSearch = true)
        {
            // Unbinds the list and shows the indicator while the hierarchy loads, and hides any
            // previous "No Stats" message.
            i_CurrentMultiUserId = MultiUserId;
            lv_ListDescendants.ItemsSource = null;
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoStatsMsg.IsVisible = false;

            // Emptying the text raises TextChanged. If a search had run, that handler also issues
            // a page-0 query.
            if (ClearSearch)
            {
                e_Search.Text = "";
                b_FirstLoadForUser = true;
            }

            // Ids of zero or below leave the list unbound with the indicator running.
            if (i_CurrentMultiUserId > 0)
            {
                i_CurrentPageIndex = 0;
                b_MoreDataToLoad = true;

                //Clear current lists, we are loading for a new user
                l_AllParentRawData.Clear();
                l_ParentRawData.Clear();
                b_QueryRunning = true;

                // Fetches the hierarchy for the current user. The callback stores it in l_Users,
                // which every later step reads.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_MultiUsersHierarchyInfoLite", new List<Forms.Param> { new Forms.Param("MultiId", DataManager.MultiUser.MultiId), new Forms.Param("MultiUserId", i_CurrentMultiUserId) }, (result) =>
                {
                    try
                    {
                        l_Users = DataManager.DataAccess.GetList<Forms.MultiUser>(result, true);

                        // An empty hierarchy stops here and nothing is queried.
                        if (l_Users.Count > 0)
                        {
                            //Check we've got site and position lists before querying stats
                            if (DataManager.l_Sites?.Count == 0)
                                CallSiteList();
                            else if (DataManager.l_Positions?.Count == 0)
                                CallPositionList();
                            else if (!CalledFirstQuery)
                                CombinedStatsProductsQuery();
                        }
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Stores the site list and always continues to CallPositionList, which starts the first
        /// stats query.
        /// </summary>
        private void CallSiteList()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Forms.Param> { new Forms.Param("MultiId", DataManager.MultiUser.MultiId) }, (result) =>
                                  {
                                      try
                                      {
                                          // Replaces the shared site list used to resolve each
                                          // row's site name.
                                          DataManager.l_Sites = DataManager.DataAccess.GetList<Forms.Site_View>(result, true);

                                          CallPositionList();
                                      }
                                      catch { }
                                  });
        }

        /// <summary>
        /// Stores active positions and then starts the first stats query unless one has already
        /// started.
        /// </summary>
        private void CallPositionList()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPositionsUsedAtMulti", new List<Forms.Param> { new Forms.Param("MultiId", DataManager.MultiUser.MultiId), new Forms.Param("Active", true) }, (result) =>
            {
                try
                {
                    //Set position list
                    DataManager.l_Positions = DataManager.DataAccess.GetList<Forms.Position>(result, true);

                    // Guards against a duplicate page-0 query when the hierarchy callback has
                    // already started one.
                    if (!CalledFirstQuery)
                        CombinedStatsProductsQuery();

                }
                catch { }
            });
        }


        /// <summary>
        /// Method to perform query for stats
        /// </summary>
        private async void CombinedStatsProductsQuery()
        {
            // Page 0 marks the first query as started. Later pages set the flag false again.
            CalledFirstQuery = (i_CurrentPageIndex == 0);

            // Under the failed filter, one page covers the whole hierarchy, e.g. 120 users gives
            // 121. Otherwise pages hold 50.
            i_PageSize = FailedCoursesFilter ? l_Users.Count + 1 : 50;

            // Here BrandingId follows other parameters, so it starts with "&".
            var Branding = DataManager.Options.BrandingId.HasValue ? "&BrandingId=" + DataManager.Options.BrandingId.Value : "";

            if (FailedCoursesFilter)
            {
                if (l_Users == null) return;

                // The API call is awaited, so the calling thread is not held while it runs. The
                // completion handler runs once it responds.
                var l = (await DataManager.api.CallApiAsync<List<Forms.HPCCCombinedDescendantsQuery>>($"/v1/stats/CombinedStatsProductsQuery?CurrentMultiUserId={i_CurrentMultiUserId}&CurrentPageIndex={0}&PageSize={l_Users.Count}&FailedCourses=true" + Branding)).Item2;

                // The failed result replaces the list.
                FailedStatsQueryCompleted(l);
            }
            else
            {
                // Regular paged query, e.g. page 2 with size 50. The result goes to the handler
                // that appends or chains pages.
                var l = (await DataManager.api.CallApiAsync<List<Forms.HPCCCombinedDescendantsQuery>>($"/v1/stats/CombinedStatsProductsQuery?CurrentMultiUserId={i_CurrentMultiUserId}&CurrentPageIndex={i_CurrentPageIndex}&PageSize={i_PageSize}&FailedCourses=false" + Branding)).Item2;

                // Appends, replaces or chains pages depending on page index and search.
                MobileHierarchyStatsQueryCompleted(l);
            }
        }

        /// <summary>
        /// Same endpoint with a SearchTerm parameter. The page size covers the whole hierarchy, so
        /// the search needs one request and paging stays off.
        /// </summary>
        private async void SearchCombinedStatsProductsQuery(string s_SearchTerm)
        {
            CalledFirstQuery = i_CurrentPageIndex == 0;

            // One more than the hierarchy size, so a single page holds every match.
            i_PageSize = l_Users.Count + 1;

            var Branding = DataManager.Options.BrandingId.HasValue ? "&BrandingId=" + DataManager.Options.BrandingId.Value : "";

            // A null term becomes empty, and spaces and symbols are percent-encoded, e.g. "Anne
            // Marie" becomes "Anne%20Marie".
            var s_EscapedSearchTerm = Uri.EscapeDataString(s_SearchTerm ?? "");

            if (FailedCoursesFilter)
            {
                // Failed courses matching the term, all in one request.
                var l = (await DataManager.api.CallApiAsync<List<Forms.HPCCCombinedDescendantsQuery>>($"/v1/stats/CombinedStatsProductsQuery?CurrentMultiUserId={i_CurrentMultiUserId}&CurrentPageIndex={0}&PageSize={l_Users.Count}&FailedCourses=true&SearchTerm={s_EscapedSearchTerm}" + Branding)).Item2;

                FailedStatsQueryCompleted(l);
            }
            else
            {
                // The tap handler sets the page index to 0 before calling, so the result replaces
                // the list.
                var l = (await DataManager.api.CallApiAsync<List<Forms.HPCCCombinedDescendantsQuery>>($"/v1/stats/CombinedStatsProductsQuery?CurrentMultiUserId={i_CurrentMultiUserId}&CurrentPageIndex={i_CurrentPageIndex}&PageSize={i_PageSize}&FailedCourses=false&SearchTerm={s_EscapedSearchTerm}" + Branding)).Item2;

                // The set search term suppresses page chaining in the handler and draws directly.
                MobileHierarchyStatsQueryCompleted(l);
            }
        }

        /// <summary>
        /// Turns failed-filter rows into one descendant per user and draws them as a fresh list.
        /// Errors go to the fault handler.
        /// </summary>
        private void FailedStatsQueryCompleted(List<Forms.HPCCCombinedDescendantsQuery> l)
        {
            try
            {
                // A null response is treated as empty, which draws only what FirstCall adds and
                // shows "No Stats" if nothing is left.
                if (l == null)
                    l = new List<Forms.HPCCCombinedDescendantsQuery>();

                // The API returns one row per user and course. Grouping by user gives one entry
                // per descendant.
                var l_GrpdDescendants = l
                    .GroupBy(g => g.MultiUserId)
                    .ToList();

                var l_GrpdChild = new List<KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>>();
                var l_GrpdDescendantsAll = new List<KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>>();
                var l_GrpdDescendantsFound = new List<KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>>();

                // Both branches build the same pairs, and the search term only chooses the
                // accumulator. After the loop, l_GrpdChild holds every group.
                for (int i = 0; i < l_GrpdDescendants.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(SearchTerm))
                    {
                        l_GrpdDescendantsFound.Add(new KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>(l_GrpdDescendants[i].Key, l_GrpdDescendants[i].ToList()));

                        l_GrpdChild = l_GrpdDescendantsFound.ToList();
                    }
                    else
                    {
                        l_GrpdDescendantsAll.Add(new KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>(l_GrpdDescendants[i].Key, l_GrpdDescendants[i].ToList()));

                        l_GrpdChild = l_GrpdDescendantsAll.ToList();
                    }
                }

                // Emptied so each failed result starts from an empty list.
                l_FailedRawData.Clear();


                //Gather certain attributes
                foreach (var hcdq in l_GrpdChild)
                {
                    // A user absent from l_Users gives null mu, and the null-propagating reads
                    // then give a name of a single space and null surname, site and position.
                    Forms.MultiUser mu = l_Users.FirstOrDefault(f => f.MultiUserId == hcdq.Value.First().MultiUserId); //Get any name related information for this attribute
                    // Site name for the row. Null when the user or site isn't found.
                    Forms.Site_View ss = DataManager.l_Sites.FirstOrDefault(f => f.SiteId == mu?.SiteId); // Get site information
                    // Position description for the row, looked up the same way as the site.
                    Forms.Position sp = DataManager.l_Positions.FirstOrDefault(f => f.PositionId == mu?.PositionId); // Get position information

                    //Skip the dummy "Virtual" user at the top of hierarchy views
                    if (mu?.Firstname.ToLower() == "virtual") continue;

                    // NoOfFailedCourses counts this user's rows with status "-2", e.g. statuses
                    // "-2", "-1", "-2" give 2.
                    Forms.ParentHPCCCombinedDescendants phcd = new Forms.ParentHPCCCombinedDescendants
                    {
                        //Store a list of the combined descendant stats per multi user id
                        l_ProductStatuses = l.Where(w => w.MultiUserId == hcdq.Value.First().MultiUserId).ToList(),
                        //Store the name
                        NameText = $"{mu?.Firstname} {mu?.Surname}",
                        //Store surname for sorting
                        Surname = mu?.Surname,
                        //Store position
                        Position = sp?.Description,
                        //Store site
                        Site = ss?.SiteName,
                        l_MultiProducts = DataManager.l_ProductsUsed,
                        MultiUserId = hcdq.Value.First().MultiUserId,
                        NoOfFailedCourses = l.Count(c => c.MultiUserId == hcdq.Value.First().MultiUserId && c.CurrentStatus == "-2")
                    };

                    // One entry per user in response order. DrawDescStats sorts them by surname.
                    l_FailedRawData.Add(phcd);
                }

                // FirstCall clears the drawn list and puts the root user's row first.
                DrawDescStats(l_FailedRawData, true);
                // Marks the query finished and the stats drawn.
                b_QueryRunning = false;
                DescStatsDrawn = true;
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Handles regular and search pages. It adds each user to both accumulators, then either
        /// requests the next page straight away or draws what this pass gathered.
        /// </summary>
        private void MobileHierarchyStatsQueryCompleted(List<Forms.HPCCCombinedDescendantsQuery> l)
        {
            try
            {
                // A null response is treated as an empty page, which ends any chain of short
                // pages.
                if (l == null)
                    l = new List<Forms.HPCCCombinedDescendantsQuery>();

                // One group per user, as in FailedStatsQueryCompleted.
                var l_GrpdDescendants = l
                    .GroupBy(g => g.MultiUserId)
                    .ToList();

                var l_GrpdChild = new List<KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>>();
                var l_GrpdDescendantsAll = new List<KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>>();
                var l_GrpdDescendantsFound = new List<KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>>();

                // As in the failed handler, both branches end with every group in l_GrpdChild.
                for (int i = 0; i < l_GrpdDescendants.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(SearchTerm))
                    {
                        l_GrpdDescendantsFound.Add(new KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>(l_GrpdDescendants[i].Key, l_GrpdDescendants[i].ToList()));

                        l_GrpdChild = l_GrpdDescendantsFound.ToList();
                    }
                    else
                    {
                        l_GrpdDescendantsAll.Add(new KeyValuePair<int, List<Forms.HPCCCombinedDescendantsQuery>>(l_GrpdDescendants[i].Key, l_GrpdDescendants[i].ToList()));

                        l_GrpdChild = l_GrpdDescendantsAll.ToList();
                    }
                }

                // Page 0 means a fresh load or search, so drawn rows are discarded. Later pages
                // keep them and append.
                if (i_CurrentPageIndex == 0)
                    l_ItemstoDraw.Clear();

                foreach (var hcdq in l_GrpdChild)
                {
                    // A user missing from l_Users yields a blank name and no site or position.
                    Forms.MultiUser mu = l_Users.FirstOrDefault(f => f.MultiUserId == hcdq.Value.First().MultiUserId); //Get any name related information for this attribute
                    Forms.Site_View ss = DataManager.l_Sites.FirstOrDefault(f => f.SiteId == mu?.SiteId); // Get site information
                    Forms.Position sp = DataManager.l_Positions.FirstOrDefault(f => f.PositionId == mu?.PositionId); // Get position information

                    //Skip the dummy "Virtual" user at the top of hierarchy views
                    if (mu?.Firstname.ToLower() == "virtual") continue;

                    // Same per-user entry as the failed handler, including the "-2" failed count.
                    Forms.ParentHPCCCombinedDescendants phcd = new Forms.ParentHPCCCombinedDescendants
                    {
                        //Store a list of the combined descendant stats per multi user id
                        l_ProductStatuses = l.Where(w => w.MultiUserId == hcdq.Value.First().MultiUserId).ToList(),
                        //Store the name
                        NameText = $"{mu?.Firstname} {mu?.Surname}",
                        //Store surname for sorting
                        Surname = mu?.Surname,
                        //Store position
                        Position = sp?.Description,
                        //Store site
                        Site = ss?.SiteName,
                        //Store user id
                        MultiUserId = hcdq.Value.First().MultiUserId,
                        l_MultiProducts = DataManager.l_ProductsUsed,
                        NoOfFailedCourses = l.Count(c => c.MultiUserId == hcdq.Value.First().MultiUserId && c.CurrentStatus == "-2")
                    };

                    // The entry goes into both lists: the all-pages store used by the "All"
                    // filter, and this pass's buffer that is drawn and then cleared.
                    l_AllParentRawData.Add(phcd);
                    l_ParentRawData.Add(phcd);
                }

                // Counts descendants gathered this pass, not raw rows, against the page size. 50
                // users on a 50 page leaves paging on, and 12 turns it off.
                b_MoreDataToLoad = l_ParentRawData.Count >= i_PageSize;

                // Only the first completed page for the user records whether it came back full.
                if (b_FirstLoadForUser)
                {
                    b_FirstLoadForUser = false;
                    // Compares raw rows, which can exceed the user count when a user has several
                    // courses.
                    b_MoreThanOnePageOfData = l.Count == i_PageSize;
                }

                // A short but non-empty page without a search fetches the next page without
                // drawing. For example, page 0 gives 30 users, page 1 is requested and returns
                // nothing, and that empty result reaches the else branch, which draws all 30.
                if (!b_MoreDataToLoad && l_GrpdDescendants.Count > 0 && string.IsNullOrWhiteSpace(SearchTerm))
                {
                    i_CurrentPageIndex++;

                    CombinedStatsProductsQuery();
                }
                else
                {
                    // FirstCall is true only when nothing is drawn yet and there is no search, so
                    // only that draw adds the root user's row at the top.
                    DrawDescStats(l_ParentRawData, l_ItemstoDraw.Count == 0 && string.IsNullOrWhiteSpace(SearchTerm));
                    // Emptied after drawing so the next pass doesn't redraw these users.
                    // Duplicates are skipped in DrawDescStats anyway.
                    l_ParentRawData.Clear();
                    b_QueryRunning = false;
                    DescStatsDrawn = true;

                    // Runs on the main thread because it changes the button grid.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //Enable the filter function
                        if (DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 1606 && c.Value == "1") && g_Buttons.ColumnDefinitions.Count == 2)
                        {
                            // The Count == 2 check above means the 50-wide filter column is added
                            // once, however many pages complete.
                            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                            // The filter button takes the new third column.
                            g_Buttons.Children.Add(fr_Filter, 2, 0);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Turns raw per-user stats into list items with bar widths and corner radii, then binds
        /// them on the main thread. FirstCall starts a new list headed by the root user. Otherwise
        /// rows are appended.
        /// </summary>
        private void DrawDescStats(List<Forms.ParentHPCCCombinedDescendants> l_RawData, bool FirstCall = false)
        {
            if (FirstCall)
            {
                l_ItemstoDraw.Clear();
                l_FailedCourses = new List<DescStatsListItem>();
                l_PartCompleteCourses = new List<DescStatsListItem>();

                // The root user heads the list when present in this batch. Otherwise the list
                // starts with descendants.
                var lm = l_RawData.FirstOrDefault(f => f.MultiUserId == i_CurrentMultiUserId);//Logged in user

                if (lm != null)
                {
                    DescStatsListItem rd = new DescStatsListItem()
                    {
                        NameText = lm.NameText,
                        Position = lm.Position,
                        Site = lm.Site,
                        FontFamily = DataManager.Options.TextFamily,
                        FontFamilyBold = DataManager.Options.TextFamilyBold,
                        FontFamilyLight = DataManager.Options.TextFamilyLight,
                        FontSize = DataManager.Options.PrimaryTextSize,
                        MultiUserId = lm.MultiUserId
                    };

                    // Share rounded to two places then scaled, e.g. 3 failed of 10 gives 0.3 and
                    // so 30. For a root user with no statuses 0/0 gives NaN, which fails every > 0
                    // and == 100 test, so all segments get zero width.
                    double d_FailedCoursesWidthPerc = Math.Round((double)lm.l_ProductStatuses.Count(c => c.CurrentStatus == "-2") / lm.l_ProductStatuses.Count, 2) * 100;

                    // Star widths make the segments share the row proportionally, e.g. 30*, 50*
                    // and 20* give 30%, 50% and 20%. A zero share gets an absolute 0 so it takes
                    // no space.
                    rd.FailedCourseWidth = d_FailedCoursesWidthPerc > 0 ? new GridLength(d_FailedCoursesWidthPerc, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
                    rd.ShowFailedCourses = d_FailedCoursesWidthPerc > 0;

                    // "-1" counts as complete, "-2" as failed and "-3" as not started. Any other
                    // status counts as in progress.
                    List<string> CalcStatuses = new List<string>() { "-1", "-2", "-3" };

                    // The not-started share, built on "-3".
                    double d_NoOfNotStartedCoursesWidthPerc = Math.Round((double)lm.l_ProductStatuses.Count(c => c.CurrentStatus == "-3") / lm.l_ProductStatuses.Count, 2) * 100;
                    // In-progress share, for statuses outside CalcStatuses.
                    double d_NoOfInProgressCoursesWidthPerc = Math.Round((double)lm.l_ProductStatuses.Count(c => !CalcStatuses.Contains(c.CurrentStatus)) / lm.l_ProductStatuses.Count, 2) * 100;
                    // Complete share, built on "-1".
                    double d_NoOfCompleteCoursesWidthPerc = Math.Round((double)lm.l_ProductStatuses.Count(c => c.CurrentStatus == "-1") / lm.l_ProductStatuses.Count, 2) * 100;

                    // A zero share hides the in-progress segment.
                    rd.ShowInProgressCourses = d_NoOfInProgressCoursesWidthPerc > 0;
                    // Same star or zero width rule as for the failed segment.
                    rd.InProgressCourseWidth = d_NoOfInProgressCoursesWidthPerc > 0 ? new GridLength(d_NoOfInProgressCoursesWidthPerc, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                    // The variable is reused to hold failed plus in-progress, which decides
                    // whether in-progress ends the bar. For example, 30 + 50 = 80 is not 100.
                    d_NoOfInProgressCoursesWidthPerc = Math.Round((double)lm.l_ProductStatuses.Count(c => c.CurrentStatus == "-2") / lm.l_ProductStatuses.Count, 2) * 100;
                    d_NoOfInProgressCoursesWidthPerc += Math.Round((double)lm.l_ProductStatuses.Count(c => !CalcStatuses.Contains(c.CurrentStatus)) / lm.l_ProductStatuses.Count, 2) * 100;

                    // A zero share hides the complete segment.
                    rd.ShowCompleteCourses = d_NoOfCompleteCoursesWidthPerc > 0;
                    rd.CompleteCourseWidth = d_NoOfCompleteCoursesWidthPerc > 0 ? new GridLength(d_NoOfCompleteCoursesWidthPerc, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                    // Failed is the leftmost segment. It is rounded all round when it fills the
                    // bar, otherwise only on the left, since CornerRadius takes top-left,
                    // top-right, bottom-left, bottom-right.
                    rd.FailedCoursesCornerRadius = d_FailedCoursesWidthPerc == 100.0 ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0);

                    // After a failed segment, in-progress rounds its right corners only when the
                    // two fill the bar. Without one, it is the first segment and rounds all
                    // corners at 100 (the int 3 converts to a uniform radius), otherwise the left.
                    rd.InProgressCoursesCornerRadius = rd.ShowFailedCourses ? d_NoOfInProgressCoursesWidthPerc == 100.0 ? new CornerRadius(0, 3, 0, 3) : new CornerRadius(0) : d_NoOfInProgressCoursesWidthPerc == 100.0 ? 3 : new CornerRadius(3, 0, 3, 0);

                    // Complete is first only when failed and in-progress are hidden. Otherwise it
                    // is square when not-started follows, and rounds its right corners when it
                    // ends the bar.
                    rd.CompleteCoursesCornerRadius = !rd.ShowFailedCourses && !rd.ShowInProgressCourses ? d_NoOfCompleteCoursesWidthPerc == 100.0 ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0) : d_NoOfNotStartedCoursesWidthPerc > 0 ? new CornerRadius(0) : new CornerRadius(0, 3, 0, 3);

                    // Not started is the rightmost segment.
                    rd.NotStartedCourseWidth = d_NoOfNotStartedCoursesWidthPerc > 0 ? new GridLength(d_NoOfNotStartedCoursesWidthPerc, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                    // The root row is added first, before any descendant.
                    l_ItemstoDraw.Add(rd);

                    // Also recorded in the failed-courses list.
                    if (rd.ShowFailedCourses)
                    {
                        l_FailedCourses.Add(rd);
                    }

                    // Also recorded in the part-complete list.
                    if (rd.ShowInProgressCourses)
                    {
                        l_PartCompleteCourses.Add(rd);
                    }
                }
            }

            //Work out widths for each descendant, other than the current user, and add to display list
            foreach (var pp in l_RawData
                    .Where(w => w.MultiUserId != i_CurrentMultiUserId && w.NameText != "" && w.Position != "Site")
                    .OrderBy(o => o.Surname))
            {
                //Check if this descendant is already in our output list
                if (l_ItemstoDraw.Any(a => a.MultiUserId == pp.MultiUserId)) continue;

                // Fresh item for this descendant, carrying the page's font settings.
                DescStatsListItem rd = new DescStatsListItem()
                {
                    NameText = pp.NameText,
                    Position = pp.Position,
                    Site = pp.Site,
                    FontFamily = DataManager.Options.TextFamily,
                    FontFamilyBold = DataManager.Options.TextFamilyBold,
                    FontFamilyLight = DataManager.Options.TextFamilyLight,
                    FontSize = DataManager.Options.PrimaryTextSize,
                    MultiUserId = pp.MultiUserId
                };

                // A descendant with no course rows gets a single full-width not-started segment
                // instead of percentages.
                if (pp.l_ProductStatuses.Count > 0)
                {
                    // Same percentage rules as the root row, e.g. 1 failed of 4 gives 25.
                    double d_FailedCoursesWidthPerc = Math.Round((double)pp.l_ProductStatuses.Count(c => c.CurrentStatus == "-2") / pp.l_ProductStatuses.Count, 2) * 100;

                    rd.FailedCourseWidth = d_FailedCoursesWidthPerc > 0 ? new GridLength(d_FailedCoursesWidthPerc, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                    // Shows the failed segment only when its share is above zero.
                    rd.ShowFailedCourses = d_FailedCoursesWidthPerc > 0;

                    // The same three statuses as the root row.
                    List<string> CalcStatuses = new List<string>() { "-1", "-2", "-3" };

                    // Not-started share.
                    double d_NoOfNotStartedCoursesWidthPerc = Math.Round((double)pp.l_ProductStatuses.Count(c => c.CurrentStatus == "-3") / pp.l_ProductStatuses.Count, 2) * 100;
                    // In-progress share.
                    double d_NoOfInProgressCoursesWidthPerc = Math.Round((double)pp.l_ProductStatuses.Count(c => !CalcStatuses.Contains(c.CurrentStatus)) / pp.l_ProductStatuses.Count, 2) * 100;
                    // Complete share.
                    double d_NoOfCompleteCoursesWidthPerc = Math.Round((double)pp.l_ProductStatuses.Count(c => c.CurrentStatus == "-1") / pp.l_ProductStatuses.Count, 2) * 100;

                    // A zero share hides the in-progress segment.
                    rd.ShowInProgressCourses = d_NoOfInProgressCoursesWidthPerc > 0;
                    // Zero in-progress takes no space.
                    rd.InProgressCourseWidth = d_NoOfInProgressCoursesWidthPerc > 0 ? new GridLength(d_NoOfInProgressCoursesWidthPerc, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);

                    // A zero share hides the complete segment.
                    rd.ShowCompleteCourses = d_NoOfCompleteCoursesWidthPerc > 0;
                    // Zero complete takes no space.
                    rd.CompleteCourseWidth = d_NoOfCompleteCoursesWidthPerc > 0 ? new GridLength(d_NoOfCompleteCoursesWidthPerc, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
                    // Reused for the failed plus in-progress total that the corner rule below
                    // tests against 100.
                    d_NoOfInProgressCoursesWidthPerc = Math.Round((double)pp.l_ProductStatuses.Count(c => c.CurrentStatus == "-2") / pp.l_ProductStatuses.Count, 2) * 100;
                    // Adds the in-progress share to that total.
                    d_NoOfInProgressCoursesWidthPerc += Math.Round((double)pp.l_ProductStatuses.Count(c => !CalcStatuses.Contains(c.CurrentStatus)) / pp.l_ProductStatuses.Count, 2) * 100;
                    // Same left-edge rule as the root row.
                    rd.FailedCoursesCornerRadius = d_FailedCoursesWidthPerc == 100.0 ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0);

                    // Same in-progress corner rule as the root row.
                    rd.InProgressCoursesCornerRadius = rd.ShowFailedCourses ? d_NoOfInProgressCoursesWidthPerc == 100.0 ? new CornerRadius(0, 3, 0, 3) : new CornerRadius(0) : d_NoOfInProgressCoursesWidthPerc == 100.0 ? 3 : new CornerRadius(3, 0, 3, 0);

                    // Same complete corner rule as the root row.
                    rd.CompleteCoursesCornerRadius = !rd.ShowFailedCourses && !rd.ShowInProgressCourses ? d_NoOfCompleteCoursesWidthPerc == 100.0 ? new CornerRadius(3) : new CornerRadius(3, 0, 3, 0) : d_NoOfNotStartedCoursesWidthPerc > 0 ? new CornerRadius(0) : new CornerRadius(0, 3, 0, 3);

                    // Not started is the rightmost segment.
                    rd.NotStartedCourseWidth = d_NoOfNotStartedCoursesWidthPerc > 0 ? new GridLength(d_NoOfNotStartedCoursesWidthPerc, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
                }
                else
                {
                    // All segments except not started are hidden.
                    rd.ShowCompleteCourses = false;
                    rd.ShowFailedCourses = false;
                    rd.ShowInProgressCourses = false;
                    // 1* gives the lone not-started segment the full width.
                    rd.NotStartedCourseWidth = new GridLength(1, GridUnitType.Star);
                }

                // Appended after any rows drawn from earlier pages.
                l_ItemstoDraw.Add(rd);

                // Also recorded in the failed-courses list.
                if (rd.ShowFailedCourses)
                {
                    l_FailedCourses.Add(rd);
                }

                // Also recorded in the part-complete list.
                if (rd.ShowInProgressCourses)
                {
                    l_PartCompleteCourses.Add(rd);
                }
            }

            // Callers include API and data-access callbacks, so the binding and indicator changes
            // are posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                //Clear the source first to force a redraw
                lv_ListDescendants.ItemsSource = null;
                // The same list instance is rebound, so the ListView needs the null first to pick
                // up the changes.
                lv_ListDescendants.ItemsSource = l_ItemstoDraw;

                // Under the failed filter no scroll is attempted.
                if (!FailedCoursesFilter)
                {
                    // nl_Last still points at the previous tail, so after a page is appended the
                    // view stays where paging was triggered.
                    lv_ListDescendants.ScrollTo(nl_Last, ScrollToPosition.End, false);
                }

                // Set again here, once the list is bound on the main thread.
                DescStatsDrawn = true;
                // Hiding the indicator also releases the ItemAppearing lock for the next page.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                // The search box is disabled when a search or reset starts, and enabled again
                // here.
                e_Search.IsEnabled = true;
                // Removes focus from the search box once results are shown.
                e_Search.Unfocus();
                // "No Stats" shows only when the final list is empty.
                lbl_NoStatsMsg.IsVisible = l_ItemstoDraw.Count < 1;
            });
        }

        /// <summary>
        /// Method to allow calling scroll into view for the correct button clicked
        /// </summary>
        /// <param name="deviceWidth">Width of the device</param>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // Works only when the nav bar is Content's first child. With a page background image
            // that child is the Image, and without a Stats parent it is the summary scroller, so
            // the call does nothing.
            if (((Grid)Content).Children[0] is StatsNavButtons)
            {
                ((StatsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// Method to change the button name of the logged in user
        /// </summary>
        /// <param name="Name"></param>
        internal void ChangeMyStatsLabel(string Name = "MY STATS")
        {
            // Same first-child check as ScrollNavButtonIntoView. It passes the new label to the
            // nav bar, defaulting to "MY STATS".
            if (((Grid)Content).Children[0] is StatsNavButtons)
            {
                ((StatsNavButtons)((Grid)Content).Children[0]).ChangeMyStatsLabel(Name);
            }
        }
    }
}
