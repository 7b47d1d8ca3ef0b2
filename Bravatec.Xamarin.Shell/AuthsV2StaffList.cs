/*
 * Builds and refreshes a page that lists staff checklist authorisations for the current
 * multi-user's descendants. The constructor lays out a three-row grid: a hidden filters bar, then
 * navigation buttons when a multi-user is set, then a loading indicator, a scrolling list and an
 * empty-list message stacked in the same cell. It then starts stored-procedure calls. The
 * descendants result is kept on the parent page, de-duplicated, and passed on to GetStaffCounts.
 * Authorisation groups are fetched only when none are cached yet. Each time the page appears, it
 * either redraws the staff list from the parent's descendants or calls GetHitLinks, depending on
 * b_StaffList.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthsV2StaffList : MenuContainerPage
    {
        private DataManager DataManager;
        private FontLabel lbl_NoStaffAuthorisationsMsg;
        private AuthsV2Main s_ParentPage;
        private StackLayout sl_Authorisations;
        private ActivityIndicator ai_Loading;
        private AuthorisationAssignV2 aav_Picked;
        private bool AuthoriseGroupText;
        private string s_Text;
        private int i_StaffMuid;
        private Grid g_Content;
        private int i_TickAllAuthGroupId;
        private ScrollView sv_AuthsScroller;
        private int i_FoldersInRoot;
        private bool isNavigating;
        private Grid g_Filters;
        /// <summary>
        /// One-shot flag: OnAppearing resets it and returns early, so setting it skips exactly one
        /// refresh.
        /// </summary>
        internal bool b_SkipOnAppearing;

        /// <summary>
        /// Internal, so code outside this file can read or replace the staff entries behind the
        /// current view.
        /// </summary>
        internal List<AuthorisationAssignV2> l_StaffDescendants = new List<AuthorisationAssignV2>();
        /// <summary>
        /// Starts at "Root", the group id that stands for the top of the folder tree.
        /// </summary>
        private string s_ParentGroupId = "Root";
        /// <summary>
        /// OnAppearing clears this whenever it redraws the staff list, so the breadcrumb trail only
        /// lasts while drilling below the staff view.
        /// </summary>
        internal List<AuthorisationGroups> l_Breadcrumbs = new List<AuthorisationGroups>();
        /// <summary>
        /// True by default, so the first OnAppearing draws the staff list instead of calling
        /// GetHitLinks.
        /// </summary>
        internal bool b_StaffList = true;
        private List<string> l_AuthFilters = new List<string>();
        /// <summary>
        /// The five status names used in filtering, kept in this fixed order.
        /// </summary>
        private List<string> Statuses = new List<string> {"Not Started", "Started", "Awaiting Manager", "Authorised", "Not Applicable" };
        private List<string> EditedStatuses = new List<string>();
        private List<Generic_Configuration> l_ManagerOnlyAuths = new List<Generic_Configuration> { };
        internal List<AuthorisationAssignToolCount> l_OutstandingDescendants = new List<AuthorisationAssignToolCount>();
        private bool b_Outstanding = true;
        private List<AuthorisationAssignV2> l_DescendantAssigns = new List<AuthorisationAssignV2>();
        private List<Generic_Configuration> l_ExcludedGroups = new List<Generic_Configuration>();
        private List<AuthorisationAssignV2> l_Filteredlist = new List<AuthorisationAssignV2>();
        private DateTime dt_DataCall;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Consuming the flag here means the next appearance refreshes as normal again.
            if (b_SkipOnAppearing)
            {
                b_SkipOnAppearing = false;
                return;
            }
            if(b_StaffList)
            {
                l_Breadcrumbs.Clear();
                // Draws from the parent page's list, which the GetDescendants callback in the
                // constructor fills and de-duplicates.
                DrawStaffList(s_ParentPage.l_Descendants);
            }
            else
            {
                GetHitLinks(false);
            }
            // Cleared after the redraw is started, so a new navigation is allowed once the page is
            // shown again.
            isNavigating = false;
        }


        public AuthsV2StaffList(DataManager dataManager, AuthsV2Main ParentPage) : base(false)
        {
            DataManager = dataManager;
            s_ParentPage = ParentPage;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            Grid mainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            
            // Row 0 holds the filters bar, row 1 the optional navigation buttons, and row 2 takes
            // the remaining height for the content.
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // Starts hidden; tapping anywhere on it opens the filter list.
            g_Filters = new Grid
            {
                IsVisible = false,
                BackgroundColor = Color.White,
                Margin = 10,
                HeightRequest = 40,
                AutomationId = "ath_Stf_OpenFilters",
            };
            // A fixed 40-unit column for the icon and a star column for the label.
            g_Filters.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
            g_Filters.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            CachedImageExtended image = new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreOptionsBlack.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = 5,
            };

            g_Filters.Children.Add(image, 0, 0);

            FontLabel lbl_FilterMsg = new FontLabel
            {
                Text = "Filters",
                TextColor = DataManager.Options.DarkerGrey,
                FontFamily = DataManager.Options.TextFamilyLight,
                FontSize = dataManager.Options.SecondaryTextSize,
                Margin = new Thickness(15, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            g_Filters.Children.Add(lbl_FilterMsg, 1, 0);

            // Moves the icon below the label in drawing order within the bar.
            g_Filters.LowerChild(image);

            // Spans columns 0 and 1 of row 0, the right bound being exclusive, and is added last
            // so it covers the whole bar.
            g_Filters.Children.Add(new BoxView { Color = Color.Transparent}, 0, 2, 0, 1);

            // No position is given, so the bar goes to row 0, column 0.
            mainGrid.Children.Add(g_Filters);

            g_Filters.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
             {
                 DrawFilterList();
                 
             }) });

			// The navigation buttons are only added when there is a multi-user; otherwise row 1
			// stays empty and its Auto height collapses.
			if (DataManager.MultiUser != null)
			{
                mainGrid.Children.Add(new AuthorisationsNavButtons(DataManager, s_ParentPage, AuthorisationsPage.AuthorisationsPages.StaffAuthorisations), 0, 1);
			}

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            g_Content = new Grid { RowSpacing = 0 };
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            Grid g_Filter = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10
            };
            g_Filter.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });

            sl_Authorisations = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 3,
            };
            ScrollView sv_Authorisations = new ScrollView
            {
                Content = sl_Authorisations,
                Padding = new Thickness(0, 1)
            };

            // Row 0 of g_Content, which has Auto height, is left empty here, so the list takes the
            // whole area.
            g_Content.Children.Add(sv_Authorisations, 0, 1);

            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The indicator, the list and the empty message all share row 2; later children draw
            // on top, so the message sits above the list and the list above the indicator.
            mainGrid.Children.Add(ai_Loading, 0, 2);

            mainGrid.Children.Add(g_Content, 0, 2);

            lbl_NoStaffAuthorisationsMsg = new FontLabel
            {
                Text = "No Staff Checklists",
                IsVisible = false,
                FontSize = dataManager.Options.SecondaryTextSize,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = DataManager.Options.TextFamily,
            };

            mainGrid.Children.Add(lbl_NoStaffAuthorisationsMsg, 0, 2);

            Content = mainGrid;

            // Defaults to 4 when configuration key 303 is absent. When the key exists,
            // int.TryParse sets minutes to 0 if its Value is not a whole number.
            var minutes = 4;
            // LastOrDefault means that if several entries carry key 303, the last one in the list
            // wins.
            var config = dataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(a => a.Generic_Configuration_Key_Id == 303);
            if(config != null)
            {
                int.TryParse(config.Value, out minutes);
            }

            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetDescendants", new List<Param> {
                new Param("MultiId", dataManager.MultiUser.MultiId),
                new Param("MultiUserId", dataManager.MultiUser.MultiUserId)
            }, (ar) =>
              {
                  // The callback runs when the procedure returns, so the parent's list stays as it
                  // was until then.
                  s_ParentPage.l_Descendants = dataManager.DataAccess.GetList<MultiUserAuthsSummary>(ar);
                  // Keeps the first row per MultiUserId. For example, rows with ids 5, 5 and 7
                  // become two entries, and the first row for 5 is kept.
                  s_ParentPage.l_Descendants = s_ParentPage.l_Descendants.GroupBy(s => s.MultiUserId).Select(t => t.First()).ToList();

                  GetStaffCounts();
              });

            // The groups are only requested while the cached list is empty, so the page reuses any
            // groups already loaded; passing Expired as true also requests expired groups.
            if (DataManager.l_MultiAuths.Count == 0)
			{
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationGroupsByMultiId", new List<Bravatec.Xamarin.Forms.Param>
                {
                    new Bravatec.Xamarin.Forms.Param("MultiId", DataManager.MultiUser.MultiId),
                    new Bravatec.Xamarin.Forms.Param("Expired", true)
                }, GetAuthorisationGroupsCompleted);
            }
        }
    }
}
