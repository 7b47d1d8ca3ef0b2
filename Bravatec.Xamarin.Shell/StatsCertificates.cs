/*
 * Builds a Xamarin.Forms page that lists certificate pass records for the signed-in user. When
 * that multi user has descendants, it can also list the descendants' records or every descendant's
 * record for one chosen course, and it opens or shares a certificate when a row is tapped. The
 * constructor lays out a four-row grid and fetches the descendant users. It loads the user's own
 * records once the product list is known, either straight from DataManager.l_ProductsUsed or
 * through GetProductsUsed and GetProductsUsedCompleted. Every record lookup ends by rebuilding
 * l_ItemsToDraw, binding it to lv_List and clearing the spinner, and the search box filters that
 * list or the descendant rows. DownloadCertificate gets an SSO value through SsoSet before
 * ManipulateSSO views or shares the certificate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.IO;
using Plugin.DownloadManager;
using System.Net.Http.Headers;
using PCLStorage;
using Xamarin.Essentials;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// State lives in the fields below and is shared by UI handlers and data-access callbacks; the
    /// callbacks pass their view changes to Device.BeginInvokeOnMainThread, while the lists they
    /// fill are plain fields read by the handlers.
    /// </summary>
    public class StatsCertificates : MenuContainerPage
    {
        private DataManager DataManager;
        private int _isNavigating;
        Stats s_ParentPage;
        Label lbl_NoRecordsMsg;
        ListView lv_List, lv_DescendantsList, lv_Courses;
        internal ActivityIndicator ai_Loading;
        /// <summary>
        /// Searched only when a record has neither a ProductId nor a CustomCourseId; a record with
        /// no match here keeps the fallback title "Certificate" and an empty icon.
        /// </summary>
        private List<Events_View> l_EventsMulti = new List<Events_View>();
        /// <summary>
        /// The multi user id most recently passed to LoadCerts; it fills in records returned with
        /// MultiUserId 0, and the "my certs" filter reloads with it.
        /// </summary>
        private int i_CurrentMultiUserId;
        /// <summary>
        /// Chunk size for CallDescCerts: page n sends ids n*100 to n*100+99 of the id array.
        /// </summary>
        private int PageSize = 100;
        private List<ProductsUsed> TempProductsUsed = new List<ProductsUsed>();//This will match the parent pages ProductsUsed that might be from a custom API URL that we don't want to stomp on
        CustomEntry e_Search;
        /// <summary>
        /// Id used to load the user's own records: a fixed id in example mode, otherwise the multi
        /// user id when a multi user exists, else the single user id.
        /// </summary>
        int UseMuid;
        /// <summary>
        /// Example mode flag; it makes every date show the current day, keeps
        /// GetProductsUsedCompleted from replacing the shared product list, and adds an explanatory
        /// alert after multi-user draws.
        /// </summary>
        bool TempCert;
        /// <summary>
        /// Grows across every page fetched by CallDescCerts and is never cleared there, so repeated
        /// runs add to earlier results.
        /// </summary>
        private List<GetMultiUserPassDatesResult> l_DescendantsCertificates = new List<GetMultiUserPassDatesResult>();
        /// <summary>
        /// Raw descendant summaries from the API, duplicates included; Lv_Courses_ItemTapped sends
        /// all their ids and looks names up here.
        /// </summary>
        private List<MultiUserSummary> l_DescendantUsers = new List<MultiUserSummary>();
        /// <summary>
        /// Rows shown in lv_DescendantsList and filtered by the search box; one row per distinct
        /// non-virtual MultiUserId.
        /// </summary>
        private List<ListViewItemUser> descendantsUsersSource = new List<ListViewItemUser>();
        private List<courseslistview> l_prods = new List<courseslistview>();
        private StackLayout sl_FilterStates, sl_DescendantFilter;
        internal Grid g_Main;
        /// <summary>
        /// Set to true once a descendant row list is built; the team filter's timer polls it every
        /// 500 ms before showing the list.
        /// </summary>
        private bool CalledDescendants = false;
        /// <summary>
        /// Message label placed in row 3 while team views load or come back empty; it is null
        /// whenever it is not in the grid, so the next team view makes a new one.
        /// </summary>
        private FontLabel f_Label = null;
        /// <summary>
        /// Rows currently bound to lv_List; each draw clears and refills it, and the search filters
        /// it by CourseNameText.
        /// </summary>
        private List<CertsListViewItem> l_ItemsToDraw = new List<CertsListViewItem>();
        private ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Debounce flag for ItemClicked, so repeated taps within a second start only one download.
        /// </summary>
        private bool DownloadItemClicked = false;

        public ILoadingOverlayControl OverlayController
        {
            get
            {
                // Resolved from DependencyService on first use and cached; if resolution yields
                // null, the ?? tries again on the next access, and ShowOverlay and HideOverlay
                // skip work while it is null.
                return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
            }
        }

        /// <summary>
        /// Passing ExampleCert as true puts the page in example mode. The product list and the user
        /// id are chosen before the first certificate load, which runs at the end of this
        /// constructor or later from GetProductsUsedCompleted.
        /// </summary>
        public StatsCertificates(DataManager dataManager, Stats ParentPage, bool ExampleCert = false) : base(false)
        {
            this.DataManager = dataManager;
            this.s_ParentPage = ParentPage;
            this.BackgroundColor = this.DataManager.Options.PageBackground;
            this.Padding = 0;
            // Uses the configured "Certificates" entry of PageTitles when there is one, else the
            // literal; the same title is reused in the "My ..." filter label.
            this.Title = (this.DataManager.Options.PageTitles != null && this.DataManager.Options.PageTitles.Keys.Contains("Certificates") ? this.DataManager.Options.PageTitles["Certificates"] : "Certificates");
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            if(dataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImageSource = dataManager.Options.BackgroundImage;
            }

            if (ExampleCert)
            {
                UseMuid = 112457;
            }
            else
            {
                // One of MultiUser or SingleUser must be non-null here; the multi user wins when
                // both exist.
                UseMuid = dataManager.MultiUser != null ? dataManager.MultiUser.MultiUserId : dataManager.SingleUser.SingleId;
            }
            TempCert = ExampleCert;
            g_Main = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = dataManager.Options.PageBackground,
            };
            // Rows 0 to 2 size to their content: search frame, top filter labels, descendant sub
            // filters. Rows 1 and 2 only receive children when the user has descendants. Row 3
            // takes the remaining height and is shared by lv_List, lbl_NoRecordsMsg, ai_Loading
            // and, later, lv_DescendantsList, lv_Courses and f_Label.
            g_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            #region Search Bar, changeable based on Filter
            // Starts disabled; each successful draw enables it, so the user cannot filter before
            // there are rows.
            e_Search = new CustomEntry()
            {
                Text = "",
                BackgroundColor = Color.White,
                TextColor = this.DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = this.DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", this.DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                AutomationId = "sts_cert_EntrySearch",
            };
            // Other code detaches this handler while it clears the text, so resetting the box
            // neither records a search activity nor refilters.
            e_Search.TextChanged += E_Search_TextChanged;
            Frame searchFrame = new Frame()
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0,10,0),
                Content = e_Search,
                HeightRequest = 60,
                Margin = new Thickness(0,3,0,0),
            };
            g_Main.Children.Add(searchFrame);
            #endregion
            #region Descendants Listview (hidden by default, unless set to Team)
            // Created for every user but only added to the grid by the team filters; tapping a row
            // loads that descendant's records into lv_List.
            lv_DescendantsList = new ListView()
            {
                BackgroundColor = Color.Transparent,
                RowHeight = 50,
                SeparatorVisibility = SeparatorVisibility.None,
                AutomationId = "sts_cers_ListViewDescendants",
            };
            lv_DescendantsList.ItemTemplate = new DataTemplate(typeof(ListViewRowRecipients));
            lv_DescendantsList.ItemTapped += Lv_DescendantsList_ItemTapped;

            // The filter bar and the descendant fetch exist only when HasDescendants is explicitly
            // true; OnFilterButtonClick relies on sl_FilterStates and sl_DescendantFilter being
            // set, and they are set only here.
            if (dataManager.MultiUser != null && dataManager.MultiUser.HasDescendants.HasValue && dataManager.MultiUser.HasDescendants.Value)
            {
                sl_FilterStates = new StackLayout() { Spacing = 8, BackgroundColor = Color.Transparent, Orientation = StackOrientation.Horizontal, Margin = new Thickness(15, 0, 0, 10), };
                // Label colour doubles as selection state: the selected top filter shows
                // AltPrimary, or Primary when the two options are equal, and an unselected one
                // shows Secondary.
                FontLabel myCertsLabel = new FontLabel
                {
                    Text = "My "+ this.Title,
                    ClassId = "my certs",
                    TextColor = (this.DataManager.Options.Primary == this.DataManager.Options.AltPrimary) ? this.DataManager.Options.Primary : this.DataManager.Options.AltPrimary,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = dataManager.Options.LargeTextSize,
                    Margin = new Thickness(5),
                    FontFamily = dataManager.Options.TextFamilyBold,
                    AutomationId = "sts_certs_Mycerts",
                };
                TapGestureRecognizer myCertsGestureRecogniser = new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // Runs only while the label shows the unselected colour, so tapping "My"
                        // while it is already active does nothing.
                        if (myCertsLabel.TextColor == dataManager.Options.Secondary)
                        {
                            OnFilterButtonClick("my certs");
                        }
                    }),
                };

                myCertsLabel.GestureRecognizers.Add(myCertsGestureRecogniser);
                
                // Starts in the unselected Secondary colour because the page opens on the user's
                // own records.
                FontLabel f_Team = new FontLabel
                {
                    Text = "Descendants",
                    ClassId = "team",
                    TextColor = this.DataManager.Options.Secondary,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = dataManager.Options.LargeTextSize,
                    Margin = new Thickness(5),
                    FontFamily = dataManager.Options.TextFamilyBold,
                    AutomationId = "sts_certs_Team",
                };
                sl_FilterStates.Children.Add(myCertsLabel);
                sl_FilterStates.Children.Add(f_Team);
                g_Main.Children.Add(sl_FilterStates, 0, 1);
                #region SubFilters for our Descendants
                // Hidden until a team filter is chosen; "my certs" hides it again.
                sl_DescendantFilter = new StackLayout() { Spacing = 4, BackgroundColor = Color.Transparent, Orientation = StackOrientation.Horizontal, Margin = new Thickness(15, 0, 0, 10), IsVisible = false };
                FontLabel fl_Courses = new FontLabel
                {
                    Text = "Courses",
                    ClassId = "team_courses",
                    TextColor = this.DataManager.Options.Secondary,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    Margin = new Thickness(5),
                    FontFamily = dataManager.Options.TextFamily,
                    AutomationId = "sts_certs_Team_Courses",
                };
                // Starts highlighted because the team filter first shows the descendant list.
                FontLabel fl_Descendants = new FontLabel
                {
                    Text = "Descendants",
                    ClassId = "team_desc",
                    TextColor = this.DataManager.Options.Primary,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    Margin = new Thickness(5),
                    FontFamily = dataManager.Options.TextFamily,
                    AutomationId = "sts_certs_Team_Descendants",
                };
                sl_DescendantFilter.Children.Add(fl_Courses);
                sl_DescendantFilter.Children.Add(fl_Descendants);
                g_Main.Children.Add(sl_DescendantFilter, 0, 2);
                #endregion
                #region Gesture Recognisers for Team Stuff ;) 
                // Unlike the "My" tap, this one has no colour guard, so tapping "Descendants"
                // again reruns the team load. It first resets the sub filters so "Descendants" is
                // highlighted.
                TapGestureRecognizer teamTap = new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        fl_Descendants.TextColor = dataManager.Options.Primary;
                        fl_Courses.TextColor = dataManager.Options.Secondary;
                        OnFilterButtonClick("team");
                    }),
                };
                // Highlights "Courses" and asks for the course list of online certificate configs.
                TapGestureRecognizer teamCoursesTap = new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        fl_Descendants.TextColor = dataManager.Options.Secondary;
                        fl_Courses.TextColor = dataManager.Options.Primary;
                        OnFilterButtonClick("team_courses");
                    }),
                };
                // Highlights "Descendants" and shows the descendant list; "team_desc" also removes
                // any course list that is on screen.
                TapGestureRecognizer teamDescendantsTap = new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        fl_Descendants.TextColor = dataManager.Options.Primary;
                        fl_Courses.TextColor = dataManager.Options.Secondary;
                        OnFilterButtonClick("team_desc");
                    }),
                };
                fl_Courses.GestureRecognizers.Add(teamCoursesTap);
                fl_Descendants.GestureRecognizers.Add(teamDescendantsTap);
                f_Team.GestureRecognizers.Add(teamTap);
                #endregion
                #region Threaded Managers Descendants list to display
                // The API call runs on a pool thread, but .Result blocks the constructor until the
                // descendant list comes back or the call throws.
                try
                {
                    (bool Success, List<MultiUserSummary> Result) descendantsAPIResponse = Task.Run(async () => await DataManager.api.CallApiAsync<List<MultiUserSummary>>("v1/misc/Descendants", RequestMethod.GET)).Result;
                    bool apiSuccessDescendant = descendantsAPIResponse.Success;
                    List<MultiUserSummary> apiResultDescendant = descendantsAPIResponse.Result;

                    if (apiSuccessDescendant == true)
                    {
                        l_DescendantUsers = apiResultDescendant;
                        // Groups by MultiUserId and keeps the first summary of each group, so a
                        // user listed twice gives one row; with ids 5, 5 and 8 two rows are made.
                        foreach (MultiUserSummary s in l_DescendantUsers.GroupBy(t => t.MultiUserId).Select(w => w.FirstOrDefault()))
                        {
                            // Virtual users are left out: only rows whose VirtualUser is null or 0
                            // are kept.
                            if (!s.VirtualUser.HasValue || s.VirtualUser.Value == 0)
                            {
                                ListViewItemUser l = new ListViewItemUser
                                {
                                    MultiUserId = s.MultiUserId,
                                    MultiId = s.MultiId,
                                    Title = s.Title,
                                    Firstname = s.Firstname,
                                    Surname = s.Surname,
                                    TextColour = this.DataManager.Options.DarkText,
                                    VirtualUser = s.VirtualUser,
                                    dm = this.DataManager,
                                    TitleTextFontFamily = this.DataManager.Options.TextFamily,
                                    TitleTextFontSize = this.DataManager.Options.SecondaryTextSize,
                                };
                                descendantsUsersSource.Add(l);
                            }
                        }
                        // Setting the flag before the list is bound is enough for the team timer,
                        // because that timer also assigns ItemsSource itself.
                        CalledDescendants = true;
                        Device.BeginInvokeOnMainThread(delegate
                        {
                            lv_DescendantsList.ItemsSource = descendantsUsersSource;
                        });
                    }
                } catch (Exception e)
                {
                    // CalledDescendants stays false on this path and on an unsuccessful response,
                    // so a later team view keeps its spinner and its 500 ms poll running.
                    DataManager.APIFaultMessage("Misc/Descendants");
                }
                #endregion
            }

            #endregion
            #region Main Certificates ListView, we can draw our own certs, or a Descendant's based on their MultiUserId
            // RecycleElement makes the list reuse cells, so ListViewCerts must take all it shows
            // from the bound CertsListViewItem.
            lv_List = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                RowHeight = 55,
                SeparatorVisibility = SeparatorVisibility.None,
                AutomationId = "sts_certs_Listview",
            };
            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewCerts));
            // ItemClicked debounces taps and starts the certificate download.
            lv_List.ItemTapped += ItemClicked;
            g_Main.Children.Add(lv_List, 0, 3);
            #endregion
            #region Search Results label
            // The text is switched between "No Search results" for an empty search and "No
            // Certificates" for an empty record set; only IsVisible decides whether it shows.
            lbl_NoRecordsMsg = new Label
            {
                Text = "No Search results",
                IsVisible = false,
                FontSize = this.DataManager.Options.PrimaryTextSize,
                TextColor = this.DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 50, 0, 0),
            };
           

            g_Main.Children.Add(lbl_NoRecordsMsg, 0, 3);
            #endregion
            #region Whirly whilst we load
            // Visible from the start because the first load has not run yet; the draw methods hide
            // it.
            ai_Loading = new ActivityIndicator
            {
                Color = this.DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            g_Main.Children.Add(ai_Loading, 0, 3);
            #endregion
            #region Background Color and Content
            // A background image is placed under g_Main in a second grid, and g_Main is made
            // transparent so the image shows through.
            if (dataManager.Options.PageBackgroundImageSource != null)
            {
                Grid combiner = new Grid();
                combiner.Children.Add (new Image
                {
                    Source = dataManager.Options.PageBackgroundImageSource,
                    Aspect = Aspect.AspectFill
                });
                combiner.Children.Add(g_Main);
                g_Main.BackgroundColor = Color.Transparent;
                this.Content = combiner;
            }
            else
            {
                this.Content = g_Main;
            }
            #endregion
            // Records need the product list for titles and icons, so loading waits for it. With an
            // empty list and a parent page, nothing is requested here and the spinner stays until
            // another caller loads records.
            if (this.DataManager.l_ProductsUsed.Count == 0)
            {
                if (this.s_ParentPage == null)
                {
                    this.DataManager.DataAccess.GetData("GetProductsUsed", new List<Param>()
                            {
                                new Param("Session", this.DataManager.SessionId),
                            }, GetProductsUsedCompleted);
                }
            }
            else
            {
                // ToList takes a separate copy, so a later reassignment of
                // DataManager.l_ProductsUsed does not change this page's lookups.
                TempProductsUsed = this.DataManager.l_ProductsUsed.ToList();
                LoadLoggedInUserCerts();
            }
        }

        /// <summary>
        /// Sends descendant ids in pages of PageSize and adds each page's results to
        /// l_DescendantsCertificates. When called with Finshed true, it rebuilds the descendant
        /// rows from users who have at least one certificate. Each callback starts the next page,
        /// so the pages are fetched one after another, never in parallel.
        /// </summary>
        private void CallDescCerts(int[] muids, int Index, bool Finshed)
        {
            DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_MultiUser_Certificates",
               new List<Param>() {
                    new Param("MultiUserId_Idlist", "idlist",muids.Skip(Index * PageSize).Take(PageSize), "Input"),
               },
               (ar) =>
               {
                   // AddRange keeps results from earlier pages; the finished branch counts
                   // certificates over all of them.
                   l_DescendantsCertificates.AddRange(
                       DataManager.DataAccess.GetList<GetMultiUserPassDatesResult>(ar, true)
                   );
                   if (Finshed)
                   {
                       // A new list object replaces the one built in the constructor, so any
                       // earlier ItemsSource keeps pointing at the old rows until it is reassigned
                       // below.
                       descendantsUsersSource = new List<ListViewItemUser>();
                       foreach (MultiUserSummary mu in l_DescendantUsers.GroupBy(t => t.MultiUserId).Select(w => w.FirstOrDefault()))
                       {
                           // Keeps users with at least one certificate and drops the signed-in
                           // multi user; this reads DataManager.MultiUser, so it must be non-null
                           // here.
                           if (l_DescendantsCertificates.Count(c => c.MultiUserId == mu.MultiUserId) > 0 && mu.MultiUserId != DataManager.MultiUser.MultiUserId)
                           {
                               if (!mu.VirtualUser.HasValue || mu.VirtualUser.Value == 0)
                               {
                                   ListViewItemUser l = new ListViewItemUser
                                   {
                                       MultiUserId = mu.MultiUserId,
                                       MultiId = mu.MultiId,
                                       Title = mu.Title,
                                       Firstname = mu.Firstname,
                                       Surname = mu.Surname,
                                       TextColour = this.DataManager.Options.DarkText,
                                       VirtualUser = mu.VirtualUser,
                                       dm = this.DataManager,
                                       TitleTextFontFamily = this.DataManager.Options.TextFamily,
                                       TitleTextFontSize = this.DataManager.Options.SecondaryTextSize,
                                   };
                                   descendantsUsersSource.Add(l);
                               }
                           }
                       }
                       CalledDescendants = true;
                       Device.BeginInvokeOnMainThread(delegate
                       {
                           lv_DescendantsList.ItemsSource = descendantsUsersSource;
                       });
                   }
                   else
                   {
                       // Index++ yields the old value and then increments. With 150 ids and a
                       // start at Index 0: page 0 gives finished = 150 < 0 = false, and page 1 is
                       // called. Page 1 gives finished = 150 < 100 = true, and page 2 is called
                       // with Finshed true. It fetches an empty slice and then builds the rows.
                       bool finished = muids.Length < PageSize * (Index++);
                       CallDescCerts(muids, Index++, finished);
                   }
               }
           );
        }

        /// <summary>
        /// Loads the tapped descendant's records into lv_List and switches row 3 back to that list.
        /// The selection is cleared first so the same row can be tapped again.
        /// </summary>
        private void Lv_DescendantsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Rows in this list come from descendantsUsersSource, so only items of type
            // ListViewItemUser run the lookup.
            if (e.Item is ListViewItemUser)
            {
                // The API call is awaited synchronously through Task.Run(...).Result, so the UI
                // waits until the records arrive.
                ListViewItemUser mus = e.Item as ListViewItemUser;
                try
                {
                    (bool Success, List<GetMultiUserPassDatesResult> Result) response = Task.Run(async () => await DataManager.api.CallApiAsync<List<GetMultiUserPassDatesResult>>(string.Format("v1/stats/MultiUserCertificates?MultiUserId={0}", mus.MultiUserId), RequestMethod.GET)).Result;
                    bool apiSuccess = response.Success;
                    List<GetMultiUserPassDatesResult> apiResult = response.Result;

                    // LoopThroughCertsAndDraw fills in records with MultiUserId 0 from
                    // i_CurrentMultiUserId, which is the user last loaded by LoadCerts, not this
                    // descendant.
                    if (apiSuccess == true)
                    {
                        LoopThroughCertsAndDraw(apiResult);
                        SwitchToDefaultListView();
                        // Set after the draw so an empty descendant record set reads "No
                        // Certificates" instead of the search message.
                        lbl_NoRecordsMsg.Text = "No Certificates";
                    }
                }
                catch (Exception e2)
                {
                    DataManager.APIFaultMessage("Stats/MultiUserCertificates");
                }
                // The handler is detached while the box is cleared so the reset does not log a
                // search or refilter the new rows.
                e_Search.TextChanged -= E_Search_TextChanged;
                e_Search.Text = "";
                e_Search.TextChanged += E_Search_TextChanged;
            }
        }

        /// <summary>
        /// Logs the search text and then filters whichever list is active. lv_List being a child of
        /// g_Main marks the certificates view; otherwise the descendant rows are filtered. Matching
        /// ignores case and spaces on both sides.
        /// </summary>
        private void E_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataManager.RecordActivity((int)FoundationActivityTypes.CERTS_COURSES_SEARCH_TEXT, "Courses - Search Text Changed - " + e_Search.Text);
            lbl_NoRecordsMsg.Text = "No Search results";
            lbl_NoRecordsMsg.IsVisible = false;
            // Grid membership, not visibility, tells which view is active; SwitchToDefaultListView
            // and the team filters add and remove lv_List to keep this test true.
            if (g_Main.Children.Contains(lv_List))
            {
                lv_List.BeginRefresh();
                if (!string.IsNullOrWhiteSpace(e_Search.Text))
                {
                    // Both strings are lowercased and stripped of spaces, so "Fire Saf" becomes
                    // "firesaf" and matches a course named "Fire Safety Basics". The materialised
                    // copy is only used to decide whether the empty-result label shows.
                    List<CertsListViewItem> l = l_ItemsToDraw.Where(w => w.CourseNameText.ToLower().Replace(" ", "").Contains(e_Search.Text.ToLower().Replace(" ", ""))).ToList();
                    // ItemsSource gets the lazy Where query, so the list reads it when it
                    // enumerates; the earlier ToList is a separate evaluation.
                    lv_List.ItemsSource = l_ItemsToDraw.Where(w => w.CourseNameText.ToLower().Replace(" ", "").Contains(e_Search.Text.ToLower().Replace(" ", "")));
                    if (l.Count == 0)
                    {
                        lbl_NoRecordsMsg.IsVisible = true;
                    }
                }
                else
                {
                    // Empty or whitespace-only text restores the full l_ItemsToDraw list.
                    lv_List.ItemsSource = l_ItemsToDraw;
                }
                lv_List.EndRefresh();
            }
            else
            {
                //Search on Descendant
                if (!string.IsNullOrWhiteSpace(e_Search.Text))
                {
                    // Same case- and space-insensitive match, applied to each descendant row's
                    // TitleText.
                    lv_DescendantsList.ItemsSource = descendantsUsersSource.Where(w => w.TitleText.ToLower().Replace(" ", "").Contains(e_Search.Text.ToLower().Replace(" ", "")));
                    if (descendantsUsersSource.Where(w => w.TitleText.ToLower().Replace(" ", "").Contains(e_Search.Text.ToLower().Replace(" ", ""))).ToList().Count == 0)
                    {
                        lbl_NoRecordsMsg.IsVisible = true;
                        return;
                    }

                }
                else
                {
                    // Clearing the text restores all descendant rows.
                    lv_DescendantsList.ItemsSource = descendantsUsersSource;
                }
            }
        }

        /// <summary>
        /// Returns row 3 to the certificate list: the descendant list, any message label and the
        /// spinner leave, and lv_List is added again. f_Label is reset to null so the next team
        /// view builds a new label.
        /// </summary>
        private void SwitchToDefaultListView()
        {
            g_Main.Children.Remove(lv_DescendantsList);
            if (f_Label != null && g_Main.Children.Contains(f_Label))
            {
                g_Main.Children.Remove(f_Label);
                f_Label = null;
            }
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;

            g_Main.Children.Add(lv_List, 0, 3);
        }

        #region Sub Nav Labels 
        /// <summary>
        /// Handles the four filter names "my certs", "team", "team_courses" and "team_desc". Each
        /// one clears the search text first without firing the search handler. Only the names
        /// without the "team_" prefix recolour the top labels, because the sub filters colour
        /// themselves in their tap commands.
        /// </summary>
        private void OnFilterButtonClick(string filter)
        {
            e_Search.TextChanged -= E_Search_TextChanged;
            e_Search.Text = "";
            e_Search.TextChanged += E_Search_TextChanged;
            // The label whose ClassId equals the filter gets the selected colour and every other
            // label gets Secondary. This colour is what the "My" tap guard later compares against.
            if (!filter.StartsWith("team_"))
            {
                foreach (View v in sl_FilterStates.Children)
                {
                    if (v != null)
                    {
                        if (v.ClassId == filter)
                        {
                            if (v is Label)
                            {
                                (v as Label).TextColor = (this.DataManager.Options.Primary == this.DataManager.Options.AltPrimary) ? this.DataManager.Options.Primary : this.DataManager.Options.AltPrimary;
                            }
                            v.BackgroundColor = Color.Transparent;
                        }
                        else
                        {
                            if (v is Label)
                            {
                                (v as Label).TextColor = this.DataManager.Options.Secondary;
                            }
                            v.BackgroundColor = Color.Transparent;
                        }
                    }
                }
            }
            // Any name starting with "my" reloads the user's own records. It passes SingleId 0, so
            // the multi-user API path runs with the id LoadCerts last stored.
            if (filter.ToLower().StartsWith("my"))
            {
                sl_DescendantFilter.IsVisible = false;
                LoadCerts(0, i_CurrentMultiUserId);
                SwitchToDefaultListView();
            }
            else
            {
                // The course view builds a new ListView on every tap and adds it to row 3 when the
                // data arrives. The handler is attached to that new instance.
                if (filter.StartsWith("team_courses"))
                {
                    l_prods.Clear();
                    lv_Courses = new ListView { BackgroundColor = this.DataManager.Options.PageBackground };
                    l_prods = new List<courseslistview>();
                    lv_Courses.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIconNoDesc));
                    // Fetches the online certificate configs for the account's MultiId; each
                    // config only becomes a row if its ProductId is found in TempProductsUsed.
                    DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetOnlineCertificatesConfig",
                        new List<Param>() { new Param("ProductId", null), new Param("MultiId", this.DataManager.Options.MultiId) },
                        (ar) =>
                        {
                            foreach (OnlineCertificatesConfigResult ccr in DataManager.DataAccess.GetList<OnlineCertificatesConfigResult>(ar, true))
                            {
                                // The first product with a matching ProductId supplies the title,
                                // icon and id of the row; configs for products outside this page's
                                // list are skipped.
                                ProductsUsed p = TempProductsUsed.Where(w => w.ProductId == ccr.ProductId).FirstOrDefault();
                                if (ccr != null && p != null)
                                {
                                    courseslistview pr = new courseslistview
                                    {
                                        TitleText = p.Title,
                                        TextColor = this.DataManager.Options.DarkText,
                                        TextSize = this.DataManager.Options.SecondaryTextSize,
                                        TextFont = this.DataManager.Options.TextFamily,
                                        IconUrl = p.IconUrl,
                                        BackgroundColour = Color.White,
                                        DividerColour = this.DataManager.Options.PageBackground,
                                        Id = p.ProductId,
                                    };
                                    l_prods.Add(pr);
                                }
                            }
                            Device.BeginInvokeOnMainThread(delegate
                            {
                                lv_Courses.IsVisible = true;
                                // Rows are sorted by title when bound; l_prods itself keeps
                                // arrival order.
                                lv_Courses.ItemsSource = l_prods.OrderBy(o => o.TitleText);
                                lv_Courses.ItemTapped += Lv_Courses_ItemTapped;
                                g_Main.Children.Add(lv_Courses, 0, 3);
                            });
                        });
                }
                else
                {
                    // Team view: the descendant controls become visible, lv_List leaves row 3, and
                    // the spinner and a waiting label appear until the descendant rows exist.
                    lv_DescendantsList.IsVisible = true;
                    sl_DescendantFilter.IsVisible = true;
                    lbl_NoRecordsMsg.IsVisible = false;
                    g_Main.Children.Remove(lv_List);
                    // Only "team_desc" removes the course list; plain "team" leaves any course
                    // list in the grid.
                    if (filter.StartsWith("team_desc") && lv_Courses != null)
                    {
                        g_Main.Children.Remove(lv_Courses);
                    }
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    // The waiting label is only created when none is present, so repeated taps do
                    // not stack labels.
                    if (f_Label == null)
                    {
                        f_Label = new FontLabel
                        {
                            Text = "Retrieving Data. Please be patient...",
                            TextColor = this.DataManager.Options.Secondary,
                            BackgroundColor = Color.Transparent,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Start,
                            FontSize = 15,
                            Margin = new Thickness(5, 50, 5, 0),
                            FontFamily = this.DataManager.Options.TextFamilyLight,
                        };
                        g_Main.Children.Add(f_Label, 0, 3);
                    }
                    // Polls every 500 ms; returning true keeps the timer running, and returning
                    // false stops it after the view has been filled once.
                    Device.StartTimer(
                        TimeSpan.FromMilliseconds(500),
                        () =>
                        {
                            // Keeps waiting while the descendant rows are not ready yet, which
                            // also covers a constructor fetch that is still running.
                            if (!CalledDescendants)
                            {
                                return true;
                            }
                            ai_Loading.IsVisible = false;
                            ai_Loading.IsRunning = false;
                            // An empty row list reuses the existing label with a new message, or
                            // makes one if SwitchToDefaultListView removed it in the meantime.
                            if (descendantsUsersSource.Count == 0)
                            {
                                if (f_Label != null)
                                {
                                    f_Label.Text = "No Descendant Certificates available";
                                }
                                else
                                {
                                    f_Label = new FontLabel
                                    {
                                        Text = "No Descendant Certificates available",
                                        TextColor = this.DataManager.Options.Secondary,
                                        BackgroundColor = Color.Transparent,
                                        HorizontalOptions = LayoutOptions.Center,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        VerticalOptions = LayoutOptions.Start,
                                        FontSize = 15,
                                        Margin = new Thickness(5, 50, 5, 0),
                                        FontFamily = this.DataManager.Options.TextFamilyLight,
                                    };
                                    g_Main.Children.Add(f_Label, 0, 3);
                                }
                            }
                            else
                            {
                                if (f_Label != null && g_Main.Children.Contains(f_Label))
                                {
                                    g_Main.Children.Remove(f_Label);
                                }
                                // The rows are rebound and the descendant list is added to row 3,
                                // replacing the message label.
                                lv_DescendantsList.ItemsSource = descendantsUsersSource;
                                g_Main.Children.Add(lv_DescendantsList, 0, 3);
                            }
                            return false;
                        }
                    );
                }
            }
        }
        #endregion
        #region Courses and Certificates
        /// <summary>
        /// Lists every descendant who holds a certificate for the tapped course, using one name per
        /// row in lv_List. The id list comes from the constructor's l_DescendantUsers, and the
        /// course goes in a one-element object and type list. Exceptions anywhere in the handler or
        /// its callback are caught and dropped without a message.
        /// </summary>
        private void Lv_Courses_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                courseslistview selected = e.Item as courseslistview;
                // A one-element list, so the loop below builds exactly one product reference.
                List<int> ids = new List<int> { selected.Id };

                Object_Type_Id[] ot = new Object_Type_Id[ids.Count];
                for (int i = 0; i < ids.Count; i++)
                {
                    // Each entry pairs the product id with the PRODUCTS table type; the __type
                    // string is sent unchanged with it.
                    ot[i] = new Object_Type_Id { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = ids[i], Type_Id = (int)FOUNDATION_TABLE.PRODUCTS };
                }

                // All descendant ids are sent, duplicates included, in a single call with no
                // paging.
                List<int> Combined = this.l_DescendantUsers.Select(s => s.MultiUserId).ToList();
                DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_MultiUser_Certificates",
                    new List<Param>() {
                        new Param("MultiUserId_Idlist", "idlist",Combined.ToArray(), "Input"),
                        new Param("Object_Table_Ids", "Object_Type_Id_List", ot, "Input")
                    },
                    (ar) =>
                    {
                        List<GetMultiUserPassDatesResult> results = new List<GetMultiUserPassDatesResult>();
                        try
                        {
                            results = DataManager.DataAccess.GetList<GetMultiUserPassDatesResult>(ar, true);
                            // An empty result leaves the screen as it was: the course list stays,
                            // and neither the label nor the spinner changes.
                            if (results.Count > 0)
                            {
                                l_ItemsToDraw.Clear();
                                foreach (GetMultiUserPassDatesResult pd in results)
                                {
                                    // Records with MultiUserId 0 take i_CurrentMultiUserId, which
                                    // the next step then looks up among the descendants.
                                    if (pd.MultiUserId == 0)
                                    {
                                        pd.MultiUserId = i_CurrentMultiUserId;
                                    }
                                    ImageSource ic = "";
                                    int imageMargin = 0;

                                    if (pd.ProductId != 0)
                                    {
                                        ProductsUsed p = TempProductsUsed.Where(f => f.ProductId == pd.ProductId).FirstOrDefault();
                                        if (p != null)
                                        {
                                            ic = HelperMethods.GetUrl(p.IconUrl);
                                        }
                                    }
                                    else if (pd.CustomCourseId != 0)
                                    {
                                        ProductsUsed p = TempProductsUsed.Where(f => f.CustomCourseId == pd.CustomCourseId).FirstOrDefault();
                                        if (p != null)
                                        {
                                            ic = HelperMethods.GetUrl(p.ImageUrl);
                                        }
                                    }
                                    else
                                    {
                                        Events_View p = l_EventsMulti.Where(f => f.EventCourseId == pd.EventCourseId).FirstOrDefault();
                                        if (p != null)
                                        {
                                            ic = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_event.png");
                                            imageMargin = 10;
                                        }
                                    }
                                    // Each record's user must exist in l_DescendantUsers, because
                                    // m is dereferenced below; the row text is that user's full
                                    // name rather than a course title.
                                    MultiUserSummary m = l_DescendantUsers.Where(w => w.MultiUserId == pd.MultiUserId).FirstOrDefault();
                                    CertsListViewItem l = new CertsListViewItem
                                    {
                                        TextColour = this.DataManager.Options.DarkText,
                                        BackgroundColour = Color.White,
                                        CourseNameText = m.FullName,
                                        DateText = (!TempCert) ? pd.PassDate.ToString("MMM dd") + "\n" + pd.PassDate.ToString("yyyy") : System.DateTime.Now.ToString("MMM dd") + Environment.NewLine + System.DateTime.Now.ToString("yyyy"),
                                        SingleId = 0,
                                        MultiUserId = pd.MultiUserId,
                                        ProductId = pd.ProductId,
                                        CustomCourseId = pd.CustomCourseId,
                                        PassDate = pd.PassDate,
                                        FakedPass = pd.FakedPass,
                                        CertId = pd.CertId,
                                        EventCourseId = pd.EventCourseId,
                                        DividerColour = DataManager.Options.PageBackground,
                                        iconUrl = ic,
                                        objectPage = this,
                                        IconMargin = imageMargin,
                                        CourseNameFontSize = this.DataManager.Options.SecondaryTextSize,
                                        DateTextSize = this.DataManager.Options.PrimaryTextSize,
                                        DateTextColour = this.DataManager.Options.CaptionTextColor,
                                    };
                                    // The signed-in multi user's own record is built but not
                                    // added, so only descendants appear.
                                    if (m.MultiUserId != DataManager.MultiUser.MultiUserId)
                                    {
                                    l_ItemsToDraw.Add(l);
                                    }
                                }
                                // UI changes run on the main thread. They bind the rows, set the
                                // empty message, stop the spinner, enable search and show the
                                // example alert in example mode.
                                Device.BeginInvokeOnMainThread(delegate
                                {
                                    lv_List.BeginRefresh();
                                    lv_List.BackgroundColor = DataManager.Options.PageBackground;
                                    lv_List.ItemsSource = l_ItemsToDraw;
                                    lv_List.EndRefresh();
                                    lbl_NoRecordsMsg.Text = "No Certificates";
                                    if (l_ItemsToDraw.Count == 0)
                                    {
                                        lbl_NoRecordsMsg.IsVisible = true;
                                    }
                                    else
                                    {
                                        lbl_NoRecordsMsg.IsVisible = false;
                                    }
                                    ai_Loading.IsRunning = false;
                                    ai_Loading.IsVisible = false;
                                    e_Search.IsEnabled = true;
                                    if (TempCert)
                                    {
                                        DisplayAlert("Example Certs", "When completing an e-learning course, you will be given a Certificate like one of these examples. You can share and/or download these certs for your greater needs. If you don't have a login and wish to gain access to the app, please contact support at " + this.DataManager.Options.LandingPageSupportNumber, "OK");
                                    }
                                    // Both lists are removed first so lv_List is re-added last and
                                    // appears in row 3 only when there are rows.
                                    g_Main.Children.Remove(lv_Courses);
                                    g_Main.Children.Remove(lv_List);

                                    if(l_ItemsToDraw.Count != 0)
                                    {
                                    g_Main.Children.Add(lv_List, 0, 3);
                                    }
                                    else
                                    {
                                        // With no rows, the descendant list is also removed,
                                        // leaving only the "No Certificates" label in row 3.
                                        g_Main.Children.Remove(lv_DescendantsList);
                                    }
                                });
                            }
                        }
                        catch (Exception e1)
                        {
                            // Calling ToString discards the exception, so a failed parse or a
                            // missing user leaves the screen unchanged.
                            e1.ToString();
                        }
                    });
            }
            catch (Exception e2)
            {
                e2.ToString();
            }
        }
        #endregion
        /// <summary>
        /// Acts only when the page content is a Grid whose first child is a StatsNavButtons. The
        /// content built in this constructor begins with the search frame or the background image
        /// instead.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if ((this.Content as Grid).Children[0] is StatsNavButtons)
            {
                ((this.Content as Grid).Children[0] as StatsNavButtons).DelayedScrollIntoView(deviceWidth);
            }
        }
        /// <summary>
        /// Sends UseMuid as the single id when a single user exists and as the multi user id when a
        /// multi user exists. If both exist, LoadCerts takes the single-user path.
        /// </summary>
        internal void LoadLoggedInUserCerts()
        {
            int SingleId = DataManager.SingleUser != null ? UseMuid : 0;
            int MultiUserId = DataManager.MultiUser != null ? UseMuid : 0;
            LoadCerts(SingleId, MultiUserId);
        }
        /// <summary>
        /// Callback for GetProductsUsed. Outside example mode it replaces the shared product list
        /// with the active products only. It then copies that list for this page and loads the
        /// user's records on the main thread.
        /// </summary>
        private void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                // Example mode keeps whatever DataManager.l_ProductsUsed already holds. If that is
                // empty, every title falls back to "Certificate" and the icons stay empty.
                if (!TempCert)
                {
                    DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result, true);
                    DataManager.l_ProductsUsed = DataManager.l_ProductsUsed.Where(w => w.Active).ToList();
                }
                TempProductsUsed = DataManager.l_ProductsUsed.ToList();
                Device.BeginInvokeOnMainThread(delegate
                {
                    LoadLoggedInUserCerts();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Clears the list, shows the spinner and hides the empty label before fetching. A positive
        /// SingleId uses the single-user procedure with a callback; otherwise a positive
        /// MultiUserId calls the API synchronously. With neither positive, nothing is fetched and
        /// the spinner keeps running.
        /// </summary>
        internal void LoadCerts(int SingleId, int MultiUserId)
        {
            // Stored before any fetch so later draws and the "my certs" filter use this id.
            i_CurrentMultiUserId = MultiUserId;
            lv_List.ItemsSource = null;
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoRecordsMsg.IsVisible = false;
            // The single-user path returns at once and draws in GetSingleUserPassDatesCompleted.
            // The multi-user path blocks on Task.Run(...).Result and draws before LoadCerts
            // returns; a failed response draws nothing.
            if (SingleId > 0)
            {
                // Get the single users certificates
                DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetSingleUserPassDates",
                    new List<Param>() { new Param("SingleId", SingleId) },
                    GetSingleUserPassDatesCompleted);
            }
            else if (MultiUserId > 0)
            {
                //GET MULTI USER PASS DATES API
                try
                {
                    (bool Success, List<GetMultiUserPassDatesResult> Result) response = Task.Run(async () => await DataManager.api.CallApiAsync<List<GetMultiUserPassDatesResult>>(string.Format("v1/stats/MultiUserCertificates?MultiUserId={0}", MultiUserId), RequestMethod.GET)).Result;
                    bool apiSuccess = response.Success;
                    List<GetMultiUserPassDatesResult> apiResult = response.Result;

                    if (apiSuccess == true)
                    {
                        GetMultiUserPassDatesCompleted(apiResult);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the API call, including one wrapped by .Result, shows the
                    // API fault message; the spinner stays on.
                    DataManager.APIFaultMessage("Stats/MultiUserCertificates");
                }
            }
        }

        /// <summary>
        /// Draws single-user records in product-title order, not in the order the procedure returns
        /// them. Records whose product is not in TempProductsUsed never appear.
        /// </summary>
        private void GetSingleUserPassDatesCompleted(IAsyncResult result)
        {
            try
            {
                List<GetSingleUserPassDatesResult> l = DataManager.DataAccess.GetList<GetSingleUserPassDatesResult>(result, true);
                l_ItemsToDraw.Clear();
                // Products come sorted by title; each contributes at most one row, taken from its
                // first matching pass record.
                foreach (ProductsUsed p in TempProductsUsed.OrderBy(o => o.Title))
                {
                    GetSingleUserPassDatesResult pd = l.Where(f => f.ProductId == p.ProductId).FirstOrDefault();
                    if (pd != null)
                    {
                        CertsListViewItem item = new CertsListViewItem
                        {
                            TextColour = this.DataManager.Options.DarkText,
                            BackgroundColour = Color.White,
                        };
                        // A blank product title falls back to "Certificate".
                        item.CourseNameText = (!string.IsNullOrWhiteSpace(p.Title)) ? p.Title : "Certificate";
                        // Two lines, the month and day and then the year; example mode shows the
                        // current date instead of the pass date.
                        item.DateText = (!TempCert) ? pd.PassDate.ToString("MMM dd") + "\n" + pd.PassDate.ToString("yyyy") : System.DateTime.Now.ToString("MMM dd") + Environment.NewLine + System.DateTime.Now.ToString("yyyy");
                        item.SingleId = pd.SingleId;
                        item.MultiUserId = 0;
                        item.ProductId = pd.ProductId;
                        item.CustomCourseId = 0;
                        item.PassDate = pd.PassDate;
                        item.FakedPass = 0;
                        // Custom courses use ImageUrl and ordinary products use IconUrl.
                        item.iconUrl = HelperMethods.GetUrl((p.CustomCourseId > 0) ? p.ImageUrl : p.IconUrl);
                        item.objectPage = this;

                        item.DividerColour = DataManager.Options.PageBackground;
                        item.CourseNameFontSize = this.DataManager.Options.SecondaryTextSize;
                        item.DateTextSize =  this.DataManager.Options.PrimaryTextSize;
                        item.DateTextColour = this.DataManager.Options.CaptionTextColor;
                        l_ItemsToDraw.Add(item);
                    }
                }
                Device.BeginInvokeOnMainThread(delegate
                {
                    lv_List.BeginRefresh();
                    lv_List.ItemsSource = l_ItemsToDraw;
                    lv_List.EndRefresh();
                    // The empty label shows whatever text it holds, which is "No Search results"
                    // unless another view changed it.
                    lbl_NoRecordsMsg.IsVisible = (l_ItemsToDraw.Count == 0) ? true : false;
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                    e_Search.IsEnabled = true;
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Forwards the API result unchanged to the shared draw routine.
        /// </summary>
        private void GetMultiUserPassDatesCompleted(List<GetMultiUserPassDatesResult> l)
        {
            LoopThroughCertsAndDraw(l);
        }

        /// <summary>
        /// Builds one row per record in the order given, for the user's own records and a tapped
        /// descendant's alike. It binds them to lv_List on the main thread, and in example mode the
        /// alert is shown on every call.
        /// </summary>
        private void LoopThroughCertsAndDraw(List<GetMultiUserPassDatesResult> l)
        {
            l_ItemsToDraw.Clear();
            foreach (GetMultiUserPassDatesResult pd in l)
            {
                // The record objects are modified in place, so the MultiUserId set here also
                // changes the list the caller passed in.
                if (pd.MultiUserId == 0)
                {
                    pd.MultiUserId = i_CurrentMultiUserId;
                }
                string productTitle = "";
                ImageSource ic = "";
                int imageMargin = 0;

                // Lookup order is ProductId first, then CustomCourseId, then the event course; a
                // record with ProductId 12 never looks at its CustomCourseId.
                if (pd.ProductId != 0)
                {
                    ProductsUsed p = TempProductsUsed.Where(f => f.ProductId == pd.ProductId).FirstOrDefault();
                    if (p != null)
                    {
                        productTitle = p.Title;
                        ic =  HelperMethods.GetUrl(p.IconUrl);
                    }
                }
                else if (pd.CustomCourseId != 0)
                {
                    ProductsUsed p = TempProductsUsed.Where(f => f.CustomCourseId == pd.CustomCourseId).FirstOrDefault();
                    if (p != null)
                    {
                        productTitle = p.Title;
                        ic = HelperMethods.GetUrl(p.ImageUrl);
                    }
                }
                else
                {
                    // Event records get a built-in event icon with a 10 unit margin, and the
                    // course name comes from the event view.
                    Events_View p = l_EventsMulti.Where(f => f.EventCourseId == pd.EventCourseId).FirstOrDefault();
                    if (p != null)
                    {
                        productTitle = p.CourseName;
                        ic = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_event.png");
                        imageMargin = 10;
                    }
                }
                // CertId, EventCourseId, FakedPass and the user ids are kept on the row because
                // DownloadCertificate builds its key and checks from them.
                CertsListViewItem item = new CertsListViewItem
                {
                    TextColour = this.DataManager.Options.DarkText,
                    BackgroundColour = Color.White,
                    CourseNameText = (!string.IsNullOrWhiteSpace(productTitle)) ? productTitle : "Certificate",
                    DateText = (!TempCert) ? pd.PassDate.ToString("MMM dd") + "\n" + pd.PassDate.ToString("yyyy") : System.DateTime.Now.ToString("MMM dd") + Environment.NewLine + System.DateTime.Now.ToString("yyyy"),
                    SingleId = 0,
                    MultiUserId = pd.MultiUserId,
                    ProductId = pd.ProductId,
                    CustomCourseId = pd.CustomCourseId,
                    PassDate = pd.PassDate,
                    FakedPass = pd.FakedPass,
                    CertId = pd.CertId,
                    EventCourseId = pd.EventCourseId,
                    DividerColour = DataManager.Options.PageBackground,
                    iconUrl = ic,
                    objectPage = this,
                    IconMargin = imageMargin,
                    CourseNameFontSize = this.DataManager.Options.SecondaryTextSize,
                    DateTextSize = this.DataManager.Options.PrimaryTextSize,
                    DateTextColour = this.DataManager.Options.CaptionTextColor,
                };
                l_ItemsToDraw.Add(item);
            }
            Device.BeginInvokeOnMainThread(delegate
            {
                lv_List.BeginRefresh();
                lv_List.ItemsSource = l_ItemsToDraw;
                lv_List.EndRefresh();
                lbl_NoRecordsMsg.IsVisible = (l_ItemsToDraw.Count == 0) ? true : false;
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
                e_Search.IsEnabled = true;
                if (TempCert)
                {
                    DisplayAlert("Example Certs", "When completing an e-learning course, you will be given a Certificate like one of these examples. You can share and/or download these certs for your greater needs. If you don't have a login and wish to gain access to the app, please contact support at " + this.DataManager.Options.LandingPageSupportNumber, "OK");
                }
            });
        }

        /// <summary>
        /// The selection is cleared so the same row can be tapped again. Every tap, ignored or not,
        /// schedules a reset one second later, so downloads are accepted again one second after the
        /// first tap of a burst.
        /// </summary>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            CertsListViewItem c = e.Item as CertsListViewItem;
            ((ListView)sender).SelectedItem = null;
            if (!DownloadItemClicked)
            {
                DownloadItemClicked = true;
                DownloadCertificate(c, false);
            }
            // Returning false makes the timer fire only once.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                DownloadItemClicked = false;
                return false;
            });
        }
        #region Download certificate
        /// <summary>
        /// Opens the certificate view, or the share sheet when ShowShareIntent is true, after the
        /// server hands back an SSO value for the row. Event rows go straight to SsoSet. Course
        /// rows are first checked with CheckCourseHasOnlineCertificate.
        /// </summary>
        internal async void DownloadCertificate(CertsListViewItem c, bool ShowShareIntent)
        {
            // Called when the user clicks on a course that they are interested in.

            if (DataManager.MultiUser == null || !DataManager.MultiUser.ManagerOnlyCerts || (DataManager.MultiUser.HasDescendants.HasValue && DataManager.MultiUser.HasDescendants.Value))
            {
                // FakedPass 1 marks a pass not earned on this platform, so no download is
                // attempted.
                if (c.FakedPass == 1)
                {
                    await DisplayAlert("Certificate Unavailable", "This course was not completed on this platform.", "OK");
                }
                else
                {
                    // The overlay appears before the server calls; ManipulateSSO and the "not
                    // available" branch hide it.
                    Device.BeginInvokeOnMainThread(delegate
                    {
                        ShowOverlay();
                    });


                    if (c.EventCourseId > 0)
                    {
                        // Event key format is "Event-" followed by the multi user id and the event
                        // course id, so user 42 and event course 7 give "Event-42-7".
                        string key = "Event-" + c.MultiUserId.ToString() + "-" + c.EventCourseId.ToString();

                        /*
                         * For online certificates, we set the redirect to "MobileConsoleToCertificateHandler" for both Event and SCORM
                         * the Handler will take over the session of MobileConsoleHandler, which is what we're doing here (simulating the basic log in)
                         * MobileConsoleToCertificateHandler will then intercept if the request is set for a certificate, if the required checks are ok
                         * it'll return the appropriate Cert back for us to push right into our WebBrowser for printing
                         * This handles both Online SCORM, as well as local Event/Webinar certificates.
                         */

                        DataManager.DataAccess.GetData("SsoSet",
                            new List<Param>()
                            {
                                new Param("Session", DataManager.SessionId),
                                new Param("Key", key),
                                new Param("Guid", "MobileConsoleToCertificateHandler")
                            }, eventRes =>
                            {
                                try
                                {
                                    // The returned StringResult value is passed to ManipulateSSO
                                    // as the session value for the certificate request.
                                    string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(eventRes).Value;
                                    ManipulateSSO(s_SsoGuid, ShowShareIntent);
                                }
                                catch (Exception ex)
                                {
                                    DataManager.GenericFaultHandling(ex);
                                }
                            }
                        );
                    }
                    else
                    {

                        // Course rows first ask whether the product or custom course has an online
                        // certificate.
                        DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "CheckCourseHasOnlineCertificate",
                    new List<Param>() { new Param("ProductId", c.ProductId), new Param("CustomCourseId", c.CustomCourseId) },
                    (result) =>
                    {
                        try
                        {

                            // Exactly one result row with HasOnlineCertificate equal to 1 is
                            // required; zero rows or several rows count as unavailable.
                            List<CheckCourseHasOnlineCertificateResult> check = DataManager.DataAccess.GetList<CheckCourseHasOnlineCertificateResult>(result, true); if (check.Count == 1 && check[0].HasOnlineCertificate == 1)
                            {
                                /*
                                 * For online certificates, we set the redirect to "MobileConsoleToCertificateHandler" for both Event and SCORM
                                 * the Handler will take over the session of MobileConsoleHandler, which is what we're doing here (simulating the basic log in)
                                 * MobileConsoleToCertificateHandler will then intercept if the request is set for a certificate, if the required checks are ok
                                 * it'll return the appropriate Cert back for us to push right into our WebBrowser for printing
                                 * This handles both Online SCORM, as well as local Event/Webinar certificates.
                                 */

                                string key = c.SingleId.ToString() + "-" + c.MultiUserId.ToString() + "-" + c.ProductId.ToString();
                                // The key is the single id, multi user id and product id joined by
                                // dashes, with the custom course id added only when positive:
                                // 0-42-15, or 0-42-15-9 for custom course 9.
                                if (c.CustomCourseId > 0)
                                {
                                    key = key + "-" + c.CustomCourseId.ToString();
                                }
                                DataManager.DataAccess.GetData("SsoSet",
                                    new List<Param>()
                                    {
                                new Param("Session", DataManager.SessionId),
                                new Param("Key", key),
                                new Param("Guid", "MobileConsoleToCertificateHandler")
                                    },
                                    resSSo =>
                                    {
                                        try
                                        {
                                            string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(resSSo).Value;
                                            ManipulateSSO(s_SsoGuid, ShowShareIntent);
                                        }
                                        catch (Exception ex)
                                        {
                                            DataManager.GenericFaultHandling(ex);
                                        }
                                    }
                                );
                            }
                            else
                            {
                                // The overlay is hidden before the alert so the message is not
                                // covered.
                                Device.BeginInvokeOnMainThread(async delegate
                                {
                                    HideOverlay();
                                    await DisplayAlert("Certificate Unavailable", "Certificate not available online for this course.", "OK");
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            DataManager.GenericFaultHandling(ex);
                        }
                    });
                    }
                }
            }
            else
            {
                // Reached when the multi user has ManagerOnlyCerts set and HasDescendants is not
                // true.
                Device.BeginInvokeOnMainThread(delegate
                {
                    DisplayAlert("Restriction", "Only Managers are allowed to save your certificate", "OK");
                });
            }
        }
        #endregion
        #region Push us to the viewer or share intent
        /// <summary>
        /// Both branches run on the main thread and hide the overlay. The share branch escapes the
        /// SSO value into the certificate handler query and adds Share=true, with a null value sent
        /// as an empty string. The other branch pushes ViewCertificate with the raw value and the
        /// example flag.
        /// </summary>
        private void ManipulateSSO(string s_SsoGuid, bool ShowShareIntent)
        {
            if (ShowShareIntent)
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    // Uri.EscapeDataString keeps characters in the SSO value from breaking the
                    // query string.
                    DependencyService.Get<IShareable>().OpenShareIntent("https://certificates.example/xconsole/Certificate.ashx?SessionId=" + Uri.EscapeDataString(s_SsoGuid ?? "") + "&Share=true");

                    HideOverlay();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    HideOverlay();
                    Navigation.PushAsync(new ViewCertificate(DataManager, s_SsoGuid, TempCert));
                });
            }
        }
        #endregion
        #region Loading overlay to show that we're generating the thing
        /// <summary>
        /// Shows the overlay only when it is not already visible, so a second download start does
        /// not show it twice; its text is always set to "Downloading...".
        /// </summary>
        internal void ShowOverlay()
        {
            if (OverlayController != null && OverlayController.IsOverlayVisible() == false)
            {
                OverlayController.ShowOverlay();
                OverlayController.ChangeOverlayText("Downloading...");
            }
        }
        /// <summary>
        /// Hides the overlay whenever a controller exists, even when it is not currently shown.
        /// </summary>
        internal void HideOverlay()
        {
            if (OverlayController != null)
            {
                OverlayController.HideOverlay();
            }
        }
        #endregion
    }
}
