/*
 * Builds and drives the shell's main menu. Each time the menu appears it refreshes notification
 * counts and, when needed, the user's descendant flag; before a deferred render it may look up a
 * notification email and show a personal-details form first. Tile taps go through handlers from
 * GenerateButtonClicks, which record the tap, clear pages above the menu, set the footer focus and
 * turn the tile name into a page, web view, channel switch, logout or external launch. The career
 * pathway tile runs chains of stored-procedure callbacks through GetAllGroupData and
 * GetPathwayData that fill pathway lists on the shared DataManager before pushing pathway pages.
 * Static members total notification bubbles per tile or sidebar token (shown as 99+ past 99), log
 * out to a new navigation root, unauthenticate stored sessions and handle app resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Bravatec.Core;
using HtmlAgilityPack;
using Plugin.DeviceInfo;
using Plugin.FilePicker.Abstractions;
using Newtonsoft.Json;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Classes;


namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// Menu data for the shell. Instances take an Options object, while the static members work on
    /// Application.Current.MainPage and the DataManager held statically by Menu, so they act
    /// app-wide rather than on one instance.
    /// </summary>
    public class BaseMenuData : MenuData
    {
        public List<MenuSidebarItem> _menuNavigationItems = new List<MenuSidebarItem>();

        /// <summary>
        /// Options
        /// </summary>
        private Options _options;

        /// <summary>
        /// The device
        /// </summary>
        private static IDevice _device;

        /// <summary>
        /// BravatecApi
        /// </summary>
        private readonly Bravatec.Core.Api Api = new Bravatec.Core.Api(Bravatec.Xamarin.Forms.Options.BravatecApiBaseUrl.ToString());

        /// <summary>
        /// Gets the data manager.
        /// </summary>
        /// <value>The data manager.</value>
        public DataManager DataManager { get { return (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager; } }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public Options Options
        {
            get
            {
                return _options;
            }
            set
            {
                _options = value;
            }
        }

        /// <summary>
        /// Gets the i device.
        /// </summary>
        /// <value>The i device.</value>
        public static IDevice IDevice => _device ?? (_device = DependencyService.Get<IDevice>());

        /// <summary>
        /// flag bool if tile clicked
        /// </summary>
        public static bool b_TileClicked = false;

        private DataManager dataManager { get; set; }

        /// <summary>
        /// Stores the options and wires two event paths: an appear handler is appended to any
        /// existing ones, while PreRenderEventHandlers is replaced by a new list holding a single
        /// handler, dropping any handlers set earlier.
        /// </summary>
        public BaseMenuData(Options options)
        {
            Options = options;
            // With RenderOnCreation true, the pre-render handler below returns at once, so the
            // deferred render path only runs if this flag is later set to false.
            RenderOnCreation = true;
            AppearEventHandlers.Add((s, e) =>
            {
                // Runs on every appearance, so bubble counts are refetched each time the user
                // comes back to the menu.
                UpdateNotificationBubbles();
                
                // Descendants are fetched while there is no multi-user or its HasDescendants is
                // still null. CallHasDescendants returns at once for sessions without a
                // multi-user, so in practice only a null flag leads to a server call; once
                // GetDirectDescendantsCompleted sets it, later appearances skip the call.
                if (DataManager.MultiUser == null || DataManager.MultiUser.HasDescendants == null)
                {
                    CallHasDescendants();
                }

                // Clears the re-entry guard used by the Coffee Chats, Career Pathway and Account
                // tiles, so those tiles can be tapped again after the user returns to the menu,
                // including Career Pathway and Account, which never clear it themselves.
                b_TileClicked = false;
            });

            PreRenderEventHandlers = new List<EventHandler<MenuEventArgs>> { (sender, e) =>
            {
                // Nothing to do when the menu renders on creation or no menu came with the event.
                if (RenderOnCreation || e.Menu == null)
                {
                    return;
                }

                // The menu renders straight away unless all three hold: the options request
                // emails, a data manager exists and the session is multi-user. Only then is the
                // notification email looked up first.
                if (!Options.RequestEmails || DataManager == null || !IsMultiUser())
                {
                    RenderMenu(e.Menu);
                    return;
                }

                // CheckAccountInfo renders the menu itself once the lookup finishes, either
                // directly or after the personal-details form calls back.
                CheckAccountInfo(e);
            }};
        }

        /// <summary>
        /// Gets the current page.
        /// </summary>
        /// <returns>The current page.</returns>
        public static Page CurrentPage
        {
            // Returns the top page of the main page's navigation stack, or the main page itself
            // when that stack is null or empty, or null when there is no main page or no
            // navigation. Example: a NavigationPage holding [Menu, Courses] gives Courses.
            get
            {
                var mainPage = Application.Current.MainPage;
                if (mainPage == null || mainPage.Navigation == null)
                {
                    return null;
                }

                // LastOrDefault takes the top of the stack, since Xamarin.Forms keeps the most
                // recently pushed page last.
                return mainPage.Navigation.NavigationStack == null || mainPage.Navigation.NavigationStack.Count == 0 ? mainPage : mainPage.Navigation.NavigationStack.LastOrDefault();
            }
        }

        /// <summary>
        /// Displays the name of the logged in user
        /// </summary>
        /// <param name="footerGrid">Footer grid</param>
        /// <param name="nameLabel">Name label</param>
        public void DisplayNameInFooter(Grid footerGrid, Label nameLabel)
        {
            //Check they've actually opted in for this
            if (!Options.ShowLoginNameInFooter)
            {
                // The option is opt-in, so by default the footer is left untouched.
                return;
            }

            //Get the user(s) name
            var loggedInName = "";
            // A single user takes precedence over a multi-user when both exist.
            if (DataManager.SingleUser != null)
            {
                // Example: Firstname "Ann" and Surname null give "Ann ", which is not blank, so it
                // is shown; both null give " ", which the blank check below rejects.
                loggedInName = $"{DataManager.SingleUser.Firstname} {DataManager.SingleUser.Surname}";
            }
            else if (DataManager.MultiUser != null)
            {
                loggedInName = $"{DataManager.MultiUser.Firstname} {DataManager.MultiUser.Surname}";
            }

            //if nothing to show, don't show it
            if (string.IsNullOrWhiteSpace(loggedInName))
            {
                // Both names blank or no user at all: the label is not added.
                return;
            }

            //Put the name in the footer
            Device.BeginInvokeOnMainThread(() =>
            {
                // Marshalled to the main thread so the method can be called from background
                // callbacks. The trailing spaces pad the label, which is placed in column 0, row 2
                // of the footer grid.
                nameLabel.Text = $"{loggedInName}   ";
                footerGrid.Children.Add(nameLabel, 0, 2);
            });
        }

        /// <summary>
        /// Logouts this instance.
        /// </summary>
        public void Logout()
        {
            // Creates a new instance of the type held in LoginPageType, casts it to Options and
            // stores it, so the static Logout below works with these fresh options and not the
            // ones the menu was built with.
            Options = (Options)Activator.CreateInstance(Options.LoginPageType);

            // Passing false keeps the Landing page in front of the login view unless InitalPage
            // overrides it.
            Logout(Options, false);
        }

        /// <summary>
        /// Static logout
        /// </summary>
        /// <param name="options">Options</param>
        /// <param name="forceLoginView">Flag to force login view</param>
        public static void Logout(Options options, bool forceLoginView = false)
        {
            //clear badges
            IDevice.SetNotificationBadgeCount(0);

            // The badge count has already been reset at this point. A registered "launch" action
            // replaces the whole login flow below, so no login page is built and cookies are not
            // cleared.
            if (options.MenuData.Actions != null && options.MenuData.Actions.ContainsKey("launch"))
            {
                options.MenuData.Actions["launch"].Invoke();
                return;
            }

            // The login view is built first so that its success handler is in place whether it
            // ends up wrapped in Landing or not.
            var loginView = new Login(options);
            //add login 
            loginView.LoginSuccessful += (sender, e) =>
            {
                // On success a NavCtr is pushed modally over the current root, built from a new
                // DataManager made from the session id, options and user info carried by the event
                // args.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.Navigation.PushModalAsync(new NavCtr(new DataManager(e.SessionId, e.options, e.MultiUserInfo, e.SingleUserInfo, new DataAccess())));
                });
            };

            //set the intial page
            Page initalPage = loginView;
            // Without forceLoginView the login view is wrapped in a Landing page; with it, the
            // login view itself becomes the root.
            if (!forceLoginView)
            {
                initalPage = new Landing(loginView);
            }

            // A configured InitalPage type overrides both the login view and Landing as the root.
            if (options.InitalPage != null)
            {
                var initPage = Activator.CreateInstance(options.InitalPage);

                // If the created object is not a Page the method returns here, leaving MainPage as
                // it was and cookies uncleared.
                if (!(initPage is Page))
                {
                    return;
                }

                initalPage = (Page)initPage;
            }

            // Cookies are cleared through the platform service before the new root is shown.
            DependencyService.Get<IClearCookies>().Clear();
            // Assigning a new MainPage discards the old navigation stack. The casts on the next
            // two lines hold because the NavigationPage was just assigned.
            Application.Current.MainPage = new NavigationPage(initalPage);
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = options.NavBarBackground;
            ((NavigationPage)Application.Current.MainPage).BarTextColor = options.NavBarText;
        }

        /// <summary>
        /// Unauthenticates all the sessions.
        /// </summary>
        public static void UnauthenticateSessions(DataManager dm)
        {
            // With no connection nothing is sent and nothing is removed, so the stored sessions
            // stay on the device.
            var sessions = new List<UserSessionStorage>();
            // The connection state is compared against the exact string "no connection" returned
            // by the settings manager.
            if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() != "no connection")
            {
                sessions = dm.LoadStoredSessionsForUser();

                // Every stored session id goes into one table-valued parameter "IdList" of type
                // UniqueIdentifierList, so one call covers all sessions.
                var param = new List<Param>
                {
                    new Param("IdList", "UniqueIdentifierList", sessions.Select(s => s.Session).ToArray(), "Input")
                };

                // The callback is empty, so the server result is ignored and the local removal
                // below does not depend on it.
                dm.DataAccess.CallProcedure(dm.SessionId, "Unauthenticate_UserSession", param, ar => { });

                foreach (var stored in sessions)
                {
                    // Each stored session is removed locally after the unauthenticate call has
                    // been issued.
                    dm.RemoveSessionForUser(stored);
                }
            }
        }

        /// <summary>
        /// Generates the button clicks.
        /// </summary>
        /// <returns>The button clicks.</returns>
        /// <param name="tileName">Tile name.</param>
        /// <param name="layout">Layout.</param>
        /// <param name="i_ConfigKeyId">I config key identifier.</param>
        public static List<EventHandler> GenerateButtonClicks(string tileName, BaseMenuData layout, int? i_ConfigKeyId)
        {
            // Returns a list with one handler. The tile name, layout and config key are captured
            // by the closure, and each tap is moved onto the main thread before any work starts.
            return new List<EventHandler>
            {
                (sender, e) =>
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The tap is recorded before any routing, so it is logged even when the
                        // tile ends up opening nothing.
                        layout.DataManager.RecordActivity(EventHub.ButtonClickId, "Menu Button - " + tileName);
                    
                        // A TileClicks override registered under this tile name takes precedence
                        // over everything below, including the coming-soon check and page
                        // clearing.
                        if (layout.Options.TileClicks != null && layout.Options.TileClicks.ContainsKey(tileName) && layout.Options.TileClicks[tileName] != null)
                        {
                            layout.Options.TileClicks[tileName].Invoke();
                            return;
                        }

                        var AlternativeName = tileName;
                        // A multi-level config entry whose key matches i_ConfigKeyId and whose
                        // value is "coming soon" in any letter case sends the tile to the Coming
                        // Soon page. When i_ConfigKeyId is null, the lifted int comparison is
                        // false, so nothing matches.
                        if (layout.DataManager.MultiUser != null && layout.DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == i_ConfigKeyId && c.Value.ToLower() == "coming soon"))
                        {
                            //Coming soon is an overwrite and takes precedence over the menus tile name
                            AlternativeName = "Coming Soon";
                        }

                        // The bar colour reset is queued on the main thread and takes effect after
                        // the current handler yields; the cast requires MainPage to be a
                        // NavigationPage.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // reset bar color
                            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = layout.DataManager.Options.NavBarBackground;
                        });

                        //Remove any old pages if there are any already generated
                        var navigation = CurrentPage.Navigation.NavigationStack.ToList();
                        // Only when something sits above the root page of the current stack.
                        if (navigation.Count > 1)
                        {
                            //Setting the title checker to the original tile name means that
                            //clicking the same tile while it is coming soon will always result in the page being removed and re-added (useful as the menu can change while it is on display in the background). 
                            string titleChecker = AlternativeName;
                            // The title to compare against defaults to the routing name and is
                            // replaced by its mapped page title when one exists.
                            if (layout.DataManager.Options.PageTitles.Any(a => a.Key == AlternativeName))
                            {
                                // Last picks the final matching entry, so a later duplicate key
                                // wins. Example: an entry ("Inbox", "Messages") makes the checker
                                // "Messages".
                                titleChecker = layout.DataManager.Options.PageTitles.Last(l => l.Key == AlternativeName).Value;
                            }

                            //If it is the same then exit without doing anything, for pages with menu wrappers (such as swiping deep dives) they will be removed immeditaely to reduce duplicates
                            if (navigation[1].Title == titleChecker)
                            {
                                // The page directly above the root already has this title, so the
                                // tap does nothing and the existing page is kept.
                                return;
                            }

                            // Walks the stack from the top down, removing every page until a Menu
                            // page is reached, so that the new page is pushed directly above the
                            // menu.
                            foreach (var item in CurrentPage.Navigation.NavigationStack.Reverse())
                            {
                                if (item is Bravatec.Xamarin.Forms.Menu.Menu)
                                {
                                    break;
                                }

                                // On iOS each page is removed in place; on other platforms the
                                // main page navigation pops its top page and the await lets each
                                // pop finish before the next one.
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    item.Navigation.RemovePage(item);
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PopAsync();
                                }
                            }

                            // Forces a garbage collection after the removed pages are dropped.
                            GC.Collect();
                        }

                        // Page building runs in a second main-thread dispatch, after the clearing
                        // above.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            //Focus the footer on the tile's page title
                            var footerFocus = tileName;
                            // The footer focus uses the original tile name, not the coming-soon
                            // replacement, mapped through PageTitles when an entry exists.
                            if (layout.DataManager.Options.PageTitles != null)
                            {
                                // PageTitles holds key/value pairs, so a missing key gives the
                                // default pair whose Key is null; the check below tells a match
                                // from no match that way.
                                var pageTitle = layout.DataManager.Options.PageTitles.FirstOrDefault(f => f.Key == tileName);
                                if (pageTitle.Key != null)
                                {
                                    // Example: the tile "Stats" with no entry keeps "Stats" as
                                    // focus; an entry ("Stats", "My Stats") gives "My Stats".
                                    footerFocus = pageTitle.Value;
                                }
                            }

                            // Stored on the shared options so footer code reading FooterFocus sees
                            // the page just chosen.
                            layout.DataManager.Options.FooterFocus = footerFocus;

                            // Cases that leave this null end up with no page pushed, because
                            // NavigatePage returns on null.
                            Page page = null;

                            // The data access network flag is set before any page is built.
                            layout.DataManager.DataAccess.hasNetwork = true;

                            //Channel tiles switch the menu channel instead of opening a page
                            if (AlternativeName.Contains("Channel~"))
                            {
                                ((MainMenuV3)layout.DataManager.Options.MenuData).SwitchChannel(AlternativeName.Replace("Channel~", ""));
                                // A tile name containing the "Channel~" marker switches the menu
                                // channel instead of opening a page. Example: "Channel~Sales"
                                // becomes "Sales". MenuData is cast to MainMenuV3 for this, and
                                // neither the common push nor the final collection runs.
                                return;
                            }

                            // The routing name is the tile name unless the coming-soon rule
                            // replaced it; names with no matching case leave page null.
                            switch (AlternativeName)
                            {
                                // When offline and the options require a connection for Courses,
                                // an alert is shown and page stays null, so nothing is pushed.
                                case "Courses":
                                    //first check internet connection and options return view if no network connection
                                    if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection" && layout.Options.CheckForInternetOnCourses)
                                    {
                                        Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("No internet connection", "You must have an internet connection to use Courses", "OK"));
                                        break;
                                    }

                                    page = new Courses(layout.DataManager);
                                    break;
                                case "User Profile":
                                    // Uses the multi-user's id, so this case needs a multi-user
                                    // session.
                                    page = new UserProfile(layout.DataManager, layout.DataManager.MultiUser.MultiUserId);
                                    break;
                                case "Social Learning":
                                    page = new SocialLearning(layout.DataManager);
                                    break;
                                case "Inbox":
                                    page = new MessagesPage(layout.DataManager);
                                    break;
                                case "Stats":
                                    page = new Stats(layout.DataManager);
                                    break;
                                case "Site Stats":
                                    page = new StatsSites(layout.DataManager);
                                    break;
                                case "Training Record":
                                    page = new StatsTimeline(layout.DataManager);
                                    break;
                                case "Library":
                                    page = new Bookshelf(layout.DataManager);
                                    break;
                                case "Events":
                                    page = new Events(layout.DataManager);
                                    break;
                                case "Surveys":
                                    page = new Surveys(layout.DataManager);
                                    break;
                                case "News":
                                    page = new NewsPage(layout.DataManager);
                                    break;
                                case "Videos":
                                    page = new Videos(layout.DataManager);
                                    break;
                                case "Checklists":
                                    // AuthsV2Main opens unless a multi-level config entry with key
                                    // 1596 and value "0" exists, in which case the older
                                    // AuthorisationsPage opens.
                                    if (!layout.DataManager.MultiUser.GenericConfigMultiLevel.Any(t => t.Generic_Configuration_Key_Id == 1596 && t.Value == "0"))
                                    {
                                        //Alt authorisations
                                        page = new AuthsV2Main(layout.DataManager);
                                    }
                                    else
                                    {
                                        page = new AuthorisationsPage(layout.DataManager);
                                    }
                                    break;
                                case "Appraisals":
                                    page = new AppraisalsPage(layout.DataManager);
                                    break;
                                case "Incidents":
                                    page = new IncidentsSites(layout.DataManager);
                                    break;
                                case "Certificates":
                                    page = new StatsCertificates(layout.DataManager, null);
                                    break;
                                case "Coffee Chats":
                                    // The guard blocks re-entry while the synchronous API check
                                    // runs. It is cleared on both outcomes, so the tile can be
                                    // tapped again straight away.
                                    if (!b_TileClicked)
                                    {
                                        b_TileClicked = true;

                                        // CheckIsApiEnabled blocks until the check finishes and,
                                        // on false, shows its own alert; page then stays null.
                                        if (CheckIsApiEnabled(layout.DataManager))
                                        {
                                            page = new Screens.Public.CoffeeChat(layout.DataManager);
                                            b_TileClicked = false;
                                        }
                                        else
                                        {
                                            b_TileClicked = false;
                                        }
                                    }
                                    break;
                                case "Rotas":
                                    page = new RotaCalender(layout.DataManager);
                                    break;
                                // Both spellings log out through the data manager, and page stays
                                // null so nothing is pushed afterwards.
                                case "Logout":
                                case "Log Out":
                                    page = null;
                                    layout.DataManager.Logout(layout);
                                    break;
                                case "Coming Soon":
                                    // The Coming Soon page gets the original tile name and config
                                    // key, not the replaced routing name.
                                    page = new ComingSoon(layout.DataManager, tileName, i_ConfigKeyId);
                                    break;
                                case "Trainer":
                                    page = new EventTrainerDates(layout.DataManager);
                                    break;
                                case "Career Pathway":
                                    // The guard is set but not cleared in this branch; it stays
                                    // set until the menu's appear handler resets it, so repeated
                                    // taps while pathway data loads are ignored.
                                    if (!b_TileClicked)
                                    {
                                        b_TileClicked = true;

                                        //reset the should display (if they click in while scrolling this is an issue)
                                        layout.DataManager.b_ShowProgressPathwayStatus = false;
                                        //get the res
                                        layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Pathway", new List<Param> { new Param("Id", 0), new Param("MultiId", layout.DataManager.MultiUser.MultiId) }, ar =>
                                       {
                                           // The callback fills res with every pathway returned
                                           // for the multi id; the decision below depends on its
                                           // count and on config key 509.
                                           var res = layout.DataManager.DataAccess.GetList<GetPathwayResult>(ar);

                                           //if there's only one result (which there should be), then assume there has been a switchover and do some stuff
                                           if (res.Count == 1)
                                           {
                                               // With exactly one pathway and a config entry of key
                                               // 509 and value "1", its data is loaded directly and
                                               // GetPathwayData does the navigation.
                                               if (layout.DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 509 && c.Value == "1"))
                                               {
                                                   layout.GetPathwayData(layout, res[0]);
                                                   return;
                                               }
                                           }

                                           //should only get in here if there is only one result that isn't marked as switched over, or if we're allowing multiple pathways
                                           if (layout.DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 509 && c.Value == "2"))
                                           {
                                               //find the group
                                               layout.GetAllGroupData(layout, res);
                                           }
                                           //else therea r multiple results, default to the menu page
                                           else
                                           {
                                               // Neither rule applied: the pathway menu is pushed
                                               // from inside this callback. With key 509 set to
                                               // "2", GetAllGroupData instead checks pathways in
                                               // order for one the user is a member of. The outer
                                               // code never pushes for this tile because of the
                                               // return after the switch.
                                               page = new PathwayMenu(layout.DataManager);
                                               layout.NavigatePage(page);
                                           }
                                       });
                                    }
                                    break;
                                case "Miles":
                                    // Passes the private options field, which is the same object
                                    // the Options property returns.
                                    page = new PointsHub(layout.DataManager, layout._options);
                                    break;
                                case "Quiz":
                                    page = new QuizHome(layout.DataManager);
                                    break;
                                case "Help":
                                    page = new HelpFAQs(layout.DataManager);
                                    break;
                                case "Vacancies":
                                    // LastOrDefault uses the last entry with key 1095, and its
                                    // value becomes the web view's URL. No entry leaves page null.
                                    var data = layout.DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(f => f.Generic_Configuration_Key_Id == 1095);
                                    if (data == null)
                                    {
                                        break;
                                    }
                                    var url = data.Value;
                                    var webView = new WebView
                                    {
                                        Source = url
                                    };
                                    // The web view is wrapped in a plain ContentPage so
                                    // NavigatePage can push it.
                                    page = new ContentPage { Content = webView };
                                    break;
                                case "Apprenticeships":
                                    // Same pattern as Vacancies, reading config key 1147.
                                    var apprenticeshipsConfig = layout.DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(f => f.Generic_Configuration_Key_Id == 1147);
                                    if (apprenticeshipsConfig == null)
                                    {
                                        break;
                                    }
                                    var apprenticeshipsUrl = apprenticeshipsConfig.Value;
                                    var apprenticeshipsWebView = new WebView
                                    {
                                        Source = apprenticeshipsUrl
                                    };
                                    page = new ContentPage { Content = apprenticeshipsWebView };
                                    break;
                                case "GenericUri":
                                    // Same pattern again, reading config key 1249.
                                    var genericUriConfig = layout.DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(f => f.Generic_Configuration_Key_Id == 1249);
                                    if (genericUriConfig == null)
                                    {
                                        break;
                                    }
                                    var genericUri = genericUriConfig.Value;
                                    var genericUriWebView = new WebView
                                    {
                                        Source = genericUri
                                    };
                                    page = new ContentPage { Content = genericUriWebView };
                                    break;
                                case "Account":
                                    // The guard is set and left set here; the appear handler
                                    // clears it when the user returns to the menu.
                                    if (!b_TileClicked)
                                    {
                                        b_TileClicked = true;
                                        // Cookies are cleared before the account page's web
                                        // session starts.
                                        DependencyService.Get<IClearCookies>().Clear();

                                        var deviceId = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
                                        var platform = Device.RuntimePlatform;
                                        // The stored "ApiAuthToken" setting is decrypted with the
                                        // device id as the second argument.
                                        var token = DependencyService.Get<ISettingsManager>().DecryptToken(DependencyService.Get<ISettingsManager>().Load("ApiAuthToken"), deviceId);

                                        string accountUrl = "https://identity.example/Security?Token=" + token + "&DeviceId=" + deviceId + "&DeviceType=" + platform + 
                                        "&OriginUrl=http%3A%2F%2F" + DependencyService.Get<IDeviceInfo>().GetBundleIdentifier() + "-Account/Access&DeviceId=" + deviceId;

                                        page = new AccountsSecurity(accountUrl);
                                    }
                                    break;
                                case "Prepped":
                                    // Launches an external site instead of pushing a page, so page
                                    // stays null. It looks up a generic link for the multi-user,
                                    // asks for an SSO value keyed by that link's object id, then
                                    // opens the browser with it.
                                    layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Generic_Link", 
                                        new List<Param>
                                        {
                                            new Param("Object_Generic_Configuration_Table_Id", "int", 109, "Input"),
                                            new Param("Generic_Configuration_Key_Id", "int", 827, "Input"),
                                            new Param("Link_Generic_Configuration_Table_Id", "int", 2, "Input"),
                                            new Param("Link_Id", layout.DataManager.MultiUser.MultiUserId)
                                        }, ar =>
                                    {
                                        try
                                        {
                                            // Only a non-empty link list leads to the SSO request;
                                            // an empty or null list opens nothing.
                                            var link = layout.DataManager.DataAccess.GetList<GenericLink>(ar);
                                            if (link != null && link.Count > 0)
                                            {
                                                // The SSO request is keyed by the Object_Id of the
                                                // last link returned.
                                                layout.DataManager.DataAccess.GetData("SsoSet", 
                                                    new List<Param>
                                                    {
                                                        new Param("Session", layout.DataManager.SessionId), 
                                                        new Param("Key", link.LastOrDefault().Object_Id), 
                                                        new Param("Guid", "00000000-0000-0000-0000-000000000000")
                                                    }, res2 =>
                                                {
                                                    var sso = layout.DataManager.DataAccess.GetObject<StringResult>(res2);

                                                    // A null SSO result opens the fallback pathway page
                                                    // in the browser instead.
                                                    if (sso == null)
                                                    {
                                                        Device.BeginInvokeOnMainThread(() => Launcher.TryOpenAsync(new Uri("https://training.example/Pathway.aspx")));
                                                        return;
                                                    }

                                                    // The return URL scheme is "cplapps" followed by the
                                                    // application id, with the lowercased bundle
                                                    // identifier as host, and the SSO value goes in the
                                                    // query.
                                                    Device.BeginInvokeOnMainThread(() =>
                                                        Launcher.TryOpenAsync(
                                                            new Uri(
                                                                $"https://training.example/Login.aspx?ReturnUrl=cplapps{layout.DataManager.Options.ApplicationId}://{DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower()}&SSO={sso.Value}"
                                                            )
                                                        ));
                                                });
                                            }

                                        }
                                        catch
                                        {
                                            // Any exception while reading the link list opens the
                                            // same fallback page.
                                            Device.BeginInvokeOnMainThread(() => Launcher.TryOpenAsync(new Uri("https://training.example/Pathway.aspx")));
                                        }
                                    });
                                break;
                            }

                            // Career Pathway navigates from its own callbacks, so the common push
                            // below is skipped for it.
                            if (new[] { "Career Pathway" }.Contains(AlternativeName))
                            {
                                return;
                            }

                            // NavigatePage clears pages above the root and pushes; a null page is
                            // ignored there.
                            layout.NavigatePage(page);
                            
                            GC.Collect();
                        });
                    })
            };
        }

        /// <summary>
        /// Checks whether the api is enabled for the account, prompting the user to finish the setup if it isn't
        /// </summary>
        /// <param name="dm">Data manager</param>
        /// <returns><c>true</c> if the api is enabled; otherwise, <c>false</c>.</returns>
        public static bool CheckIsApiEnabled(DataManager dm)
        {
            // Any exception, including one surfaced through Result, makes the method return false.
            try
            {
                // The async check runs on the thread pool and Result blocks the caller until it
                // completes.
                if (Task.Run(async () => await new Bravatec.Xamarin.Shell.Classes.Api(dm, null).IsApiEnabled()).Result)
                {
                    return true;
                }

                // The prompt is queued on the main thread and the method returns false without
                // waiting for the user's choice.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // DisplayAlert returns true for the accept button, so only "OK" opens the
                    // account site in the browser; "Back" just closes the alert.
                    if (await Application.Current.MainPage.DisplayAlert("Account not configured", "Your account requires additional configuration to access this feature, please login to your account in a browser to continue setting it up.", "OK", "Back"))
                    {
                        Device.OpenUri(new Uri("https://identity.example"));
                    }
                });

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get pathways data
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <param name="Pathway">Pathway</param>
        public void GetPathwayData(BaseMenuData layout, GetPathwayResult Pathway)
        {
            // Chains calls one inside another: groups, folders, icons, then on the main thread
            // items and, for a single group, categories, before pushing a page. Each level catches
            // and drops its exceptions, so a failure at any step stops the chain and nothing is
            // shown.
            layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Pathway_Group", new List<Param> { new Param("Pathway_Id", Pathway.Id), new Param("MultiUserId", layout.DataManager.MultiUser.MultiUserId) }, res2 =>
            {
                try
                {
                    var l_PathwayGroups = layout.DataManager.DataAccess.GetList<PathwayGroup>(res2);

                    layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Pathway_Folder", new List<Param> { new Param("Pathway_Id", Pathway.Id) }, res3 =>
                    {
                        try
                        {
                            // Folders, icons, items and categories are stored on the shared
                            // DataManager instead of being passed along, so later steps and the
                            // pushed pages read them from there.
                            layout.DataManager.l_PathwayFolders = layout.DataManager.DataAccess.GetList<PathwayFolder>(res3);
                            layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Pathway_Icon", new List<Param> { new Param("Pathway_Id", Pathway.Id) }, res6 =>
                            {
                                try
                                {
                                    layout.DataManager.l_PathwayIcons = layout.DataManager.DataAccess.GetList<PathwayIcon>(res6);

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        var l_ActionTypes = new List<string>();

                                        // One group leads to folder, category or carousel pages;
                                        // several groups lead to the group-folder flow in the else
                                        // branch.
                                        if (l_PathwayGroups.Count == 1)
                                        {
                                            layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Pathway_Item", new List<Param> { new Param("Pathway_Id", Pathway.Id) }, res4 =>
                                            {
                                                try
                                                {
                                                    // Clear empties the old list object before it is
                                                    // replaced, so any other holder of that list sees it
                                                    // empty.
                                                    layout.DataManager.l_PathwayItems.Clear();
                                                    layout.DataManager.l_PathwayItems = layout.DataManager.DataAccess.GetList<PathwayItem>(res4);
                                                    foreach (var item in layout.DataManager.l_PathwayItems)
                                                    {
                                                        // AlternativeAction defaults to Action, and five
                                                        // actions are renamed for display. Example: "Label"
                                                        // becomes "Read Only", and "Custom Elearning"
                                                        // becomes "Elearning".
                                                        item.AlternativeAction = item.Action;
                                                        switch (item.Action)
                                                        {
                                                            case "Custom Elearning":
                                                                item.AlternativeAction = "Elearning";
                                                                break;
                                                            case "AuthorisationGroups":
                                                                item.AlternativeAction = "Authorisations";
                                                                break;
                                                            case "Resource Non Mandatory":
                                                                item.AlternativeAction = "Resource";
                                                                break;
                                                            case "Label":
                                                                item.AlternativeAction = "Read Only";
                                                                break;
                                                            case "NavigateNewWindowWithSSO":
                                                                item.AlternativeAction = "External Links";
                                                                break;
                                                        }
                                                    }
                                                    // Distinct Action values in first-seen order; it
                                                    // uses Action, not AlternativeAction. Example: items
                                                    // Resource, Event, Resource give ["Resource",
                                                    // "Event"].
                                                    l_ActionTypes = layout.DataManager.l_PathwayItems.GroupBy(g => g.Action).Select(s => s.First().Action).ToList();

                                                    layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Pathway_Category", new List<Param> { new Param("Pathway_Id", Pathway.Id) }, res5 =>
                                                    {
                                                        try
                                                        {
                                                            layout.DataManager.l_PathwayCategories = layout.DataManager.DataAccess.GetList<PathwayCategory>(res5);
                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                // When the single group does not have exactly one
                                                                // folder, a generic folder menu of the root folders
                                                                // (those with no parent) is pushed.
                                                                if (layout.DataManager.l_PathwayFolders.Count(c => c.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id) != 1)
                                                                {
                                                                    var l_RootFolders = layout.DataManager.l_PathwayFolders.Where(w => w.Parent_Id == null).ToList();
                                                                    Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(layout.DataManager, Pathway, l_RootFolders, l_PathwayGroups, l_ActionTypes), layout.DataManager));
                                                                    layout.DataManager.RecordActivity(EventHub.ButtonClickId, "Menu Button - Pathway Folder");
                                                                }
                                                                else
                                                                {
                                                                    // Exactly one folder belongs to the group, so First
                                                                    // cannot fail here.
                                                                    var pf = layout.DataManager.l_PathwayFolders.First(c => c.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id);

                                                                    // Items in the group whose parent id equals the
                                                                    // group id and that have a category decide between
                                                                    // the category menu and the carousel.
                                                                    var l_PathwayItemsFull = layout.DataManager.l_PathwayItems.Where(w => w.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id && w.Parent_Id == l_PathwayGroups[0].Pathway_Group_Id && w.Category_Id != null).ToList();
                                                                    if (l_PathwayItemsFull.Any())
                                                                    {
                                                                        // Distinct category ids of those items, used to keep
                                                                        // only the categories that are actually present.
                                                                        var l_PCIds = l_PathwayItemsFull.GroupBy(g => g.Category_Id).Select(s => s.First().Category_Id.Value).ToList();
                                                                        var l_PC = layout.DataManager.l_PathwayCategories.Where(w => l_PCIds.Contains(w.Id)).ToList();
                                                                        // Pushes the category menu for the folder and group
                                                                        // instead of the carousel.
                                                                        Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayCategoryMenu(layout.DataManager, l_PC, pf, l_PathwayGroups[0]), layout.DataManager));
                                                                    }
                                                                    else
                                                                    {
                                                                        // No categorised items: data is preloaded for each
                                                                        // action type, then the carousel is pushed once
                                                                        // every type is counted.
                                                                        bool b_GettingProds = false;

                                                                        // Counts action types whose data has finished
                                                                        // loading; the timer below compares it with the
                                                                        // number of types.
                                                                        int i_TypesCalled = 0;
                                                                        foreach (var type in l_ActionTypes)
                                                                        {
                                                                            switch (type)
                                                                            {
                                                                                case "Resource":
                                                                                case "Resource Category":
                                                                                    // Resource types load the resources the user has
                                                                                    // viewed and count as done in the callback.
                                                                                    layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "GetMultiUserResourcesViewed", new List<Param> { new Param("MultiUserId", layout.DataManager.MultiUser.MultiUserId) }, result1 =>
                                                                                      {
                                                                                          layout.DataManager.l_ResourceIdsViewed = layout.DataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result1);
                                                                                          i_TypesCalled++;
                                                                                      });
                                                                                    break;
                                                                                case "Elearning":
                                                                                case "Custom Elearning":
                                                                                    // Valid products are fetched only when the list is
                                                                                    // null, or empty with no fetch already started in
                                                                                    // this call; otherwise the type counts as done at
                                                                                    // once. The flag is local, so it only stops a second
                                                                                    // fetch from this same loop.
                                                                                    if (layout.DataManager.l_PathwayValidProducts == null || (layout.DataManager.l_PathwayValidProducts.Count == 0 && b_GettingProds == false))
                                                                                    {
                                                                                        b_GettingProds = true;
                                                                                        layout.DataManager.l_PathwayValidProducts = layout.DataManager.l_PathwayValidProducts ?? new List<ValidProduct>();
                                                                                        layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "GetMultiUserValidProducts", new List<Param> { new Param("MultiUserId", layout.DataManager.MultiUser.MultiUserId), new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true) }, result2 =>
                                                                                          {
                                                                                              foreach (var vp in layout.DataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result2))
                                                                                              {
                                                                                                  if (layout.DataManager.l_PathwayValidProducts.Any(c => c.ProductId == vp.ProductId) == false)
                                                                                                  {
                                                                                                      // Products are added only when their id is not
                                                                                                      // already present. PercentageComplete is rounded to
                                                                                                      // a whole number with Math.Round's default to-even
                                                                                                      // mode, e.g. 66.6 gives 67 and 62.5 gives 62.
                                                                                                      layout.DataManager.l_PathwayValidProducts.Add(new ValidProduct { ProductId = vp.ProductId, CustomCourseId = 0, CurrentStatus = vp.CurrentStatus, PercentageComplete = Int32.Parse(Math.Round(vp.PercentageComplete, 0).ToString()) });
                                                                                                  }
                                                                                              }
                                                                                              //Then get the custom ones
                                                                                              layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "GetMultiUsersValidCustomCourses", new List<Param> { new Param("MultiUserId", layout.DataManager.MultiUser.MultiUserId) }, result3 =>
                                                                                                  {
                                                                                                      // The type is counted only after the custom-course
                                                                                                      // call returns, so both product lists are in place
                                                                                                      // before the carousel can open.
                                                                                                      b_GettingProds = false;
                                                                                                      foreach (var vp in layout.DataManager.DataAccess.GetList<MultiUsersValidCustomCourses_View>(result3))
                                                                                                      {
                                                                                                          // Custom courses are matched by CustomCourseId and
                                                                                                          // stored with ProductId 0; a null percentage counts
                                                                                                          // as 0.
                                                                                                          if (layout.DataManager.l_PathwayValidProducts.Any(c => c.CustomCourseId == vp.CustomCoursesId) == false)
                                                                                                          {
                                                                                                              //Add the custom course
                                                                                                              layout.DataManager.l_PathwayValidProducts.Add(new ValidProduct { ProductId = 0, CustomCourseId = vp.CustomCoursesId, CurrentStatus = vp.CurrentStatus, PercentageComplete = Int32.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0, 0).ToString()) });
                                                                                                          }
                                                                                                      }

                                                                                                      i_TypesCalled++;
                                                                                                  });
                                                                                          });
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        i_TypesCalled++;
                                                                                    }
                                                                                    break;
                                                                                case "Event":
                                                                                    // Event types need two chained calls, config then
                                                                                    // passed events, and count as done only after the
                                                                                    // second returns.
                                                                                    layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "GetEventConfig", new List<Param> { new Param("MultiUserId", layout.DataManager.MultiUser.MultiUserId) }, result4 =>
                                                                                      {
                                                                                          layout.DataManager.l_CurrentEventConfig = layout.DataManager.DataAccess.GetList<EventConfig>(result4);
                                                                                          //Retrieve the passed events
                                                                                          layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "GetMultiUserEventsPassed", new List<Param> { new Param("MultiUserId", layout.DataManager.MultiUser.MultiUserId) }, result5 =>
                                                                                          {
                                                                                              layout.DataManager.l_EventCourseNamesPassed = layout.DataManager.DataAccess.GetList<CreateEventCoursesNamesResult>(result5);
                                                                                              i_TypesCalled++;
                                                                                          });
                                                                                      });
                                                                                    break;
                                                                                case "Authorisations":
                                                                                    // Authorisation types load the user's assignment
                                                                                    // views before counting.
                                                                                    layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "GetAuthorisationAssignViews", new List<Param> { new Param("MultiUserId", layout.DataManager.MultiUser.MultiUserId) }, result6 =>
                                                                                    {
                                                                                        layout.DataManager.l_UserAssigns = layout.DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result6);
                                                                                        i_TypesCalled++;
                                                                                    });
                                                                                    break;
                                                                                case "Appraisals":
                                                                                    // Appraisals need no preload and count at once.
                                                                                    i_TypesCalled++;
                                                                                    break;
                                                                                case "AuthorisationGroups":
                                                                                    // Compared against Action, so "AuthorisationGroups"
                                                                                    // arrives under its raw name and counts at once.
                                                                                    i_TypesCalled++;
                                                                                    break;
                                                                                default:
                                                                                    // Nothing to load for this type
                                                                                    i_TypesCalled++;
                                                                                    break;
                                                                            }
                                                                        }
                                                                        // Polls on the main thread every half second;
                                                                        // returning true keeps the timer running. Example:
                                                                        // three types with two done keeps polling, and the
                                                                        // third completion lets the next tick push the
                                                                        // carousel and stop the timer.
                                                                        Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                                                                        {
                                                                            // Wait until every action type has loaded
                                                                            if (i_TypesCalled >= l_ActionTypes.Count)
                                                                            {
                                                                                Page page = new PathwayCarousel(layout.DataManager, pf, l_PathwayGroups[0]);
                                                                                Application.Current.MainPage.Navigation.PushAsync(page);
                                                                                return false;
                                                                            }
                                                                            return true;
                                                                        });
                                                                    }
                                                                }
                                                            });
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    });
                                                }
                                                catch
                                                {
                                                }
                                            });
                                        }
                                        else
                                        {
                                            // Several groups: items and action types are reloaded,
                                            // with no try around this callback.
                                            layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Pathway_Item", new List<Param> { new Param("Pathway_Id", Pathway.Id) }, res4 =>
                                            {
                                                layout.DataManager.l_PathwayItems.Clear();
                                                layout.DataManager.l_PathwayItems = layout.DataManager.DataAccess.GetList<PathwayItem>(res4);
                                                l_ActionTypes = layout.DataManager.l_PathwayItems.GroupBy(g => g.Action).Select(s => s.First().Action).ToList();

                                                // Root folders are those with no parent; the
                                                // member-group branch below may replace them.
                                                var l_RootFolders = layout.DataManager.l_PathwayFolders.Where(w => w.Parent_Id == null).ToList();

                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    // Without a config entry of key 546 and value "1",
                                                    // every group is shown through the generic folder
                                                    // menu.
                                                    if (!layout.DataManager.MultiUser.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == 546 && c.Value == "1"))
                                                    {
                                                        Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(layout.DataManager, Pathway, l_RootFolders, l_PathwayGroups, l_ActionTypes), layout.DataManager));
                                                        layout.DataManager.RecordActivity(EventHub.ButtonClickId, "Pathway Button - Pathway Group");
                                                    }
                                                    else if (l_PathwayGroups.Count(c => c.Is_Member) == 1)
                                                    {
                                                        // With key 546 set and exactly one member group,
                                                        // only that group's content is shown.
                                                        var pg = l_PathwayGroups.First(c => c.Is_Member);

                                                        var pf = layout.DataManager.l_PathwayFolders
                                                            .FirstOrDefault(f => f.Pathway_Group_Id == pg.Pathway_Group_Id && !f.Parent_Id.HasValue);

                                                        // A member group with no root folder of its own
                                                        // pushes nothing.
                                                        if (pf == null)
                                                            return;

                                                        // The children of that root folder become the top
                                                        // level, and only member groups are passed on.
                                                        l_RootFolders = layout.DataManager.l_PathwayFolders
                                                            .Where(w => w.Parent_Id == pf.Id).ToList();

                                                        Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(layout.DataManager, Pathway, l_RootFolders, l_PathwayGroups.Where(w => w.Is_Member).ToList(), l_ActionTypes), layout.DataManager));
                                                    }
                                                    else
                                                    {
                                                        // With key 546 set and zero or several member
                                                        // groups, the user sees an allocation notice
                                                        // instead.
                                                        Application.Current.MainPage.DisplayAlert("Notice", "Your account hasn't been allocated correctly. Please contact support", "OK");
                                                    }
                                                });
                                            });
                                        }
                                    });
                                }
                                catch
                                {
                                }
                            });
                        }
                        catch
                        {
                        }
                    });
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Get all pathway groups data
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="l_Pathway"></param>
        public void GetAllGroupData(BaseMenuData layout, List<GetPathwayResult> l_Pathway)
        {
            // Walks the list in order: the first pathway whose groups include one the user is a
            // member of is loaded, and pathways with none are removed from the caller's list.
            // Example: [A, B] where A has no member group checks B next; an empty list shows the
            // no-pathway notice.
            if (l_Pathway.Count > 0)
            {
                var l_Groups = new List<PathwayGroup>();

                // Groups are fetched for the first remaining pathway only; the next one is checked
                // from inside the callback.
                layout.DataManager.DataAccess.CallProcedure(layout.DataManager.SessionId, "Get_Pathway_Group", new List<Param> { new Param("Pathway_Id", l_Pathway[0].Id), new Param("MultiUserId", layout.DataManager.MultiUser.MultiUserId) }, res =>
                {
                    l_Groups = layout.DataManager.DataAccess.GetList<PathwayGroup>(res);

                    if (l_Groups.Any(c =>
                    {
                        return c.Is_Member;
                    }))
                    {
                        // Loads the full data of the first pathway with a member group;
                        // GetPathwayData fetches its groups again.
                        layout.GetPathwayData(layout, l_Pathway[0]);
                    }
                    else
                    {
                        // RemoveAt changes the list passed in by the caller.
                        l_Pathway.RemoveAt(0);
                        GetAllGroupData(layout, l_Pathway);
                    }
                });
            }
            else
            {
                // Reached when the list is empty from the start or every pathway has been removed.
                Device.BeginInvokeOnMainThread(() =>
                    Application.Current.MainPage.DisplayAlert("Notice", "No Pathway has been assigned to you", "OK"));
                return;
            }

        }

        /// <summary>
        /// Pushes to the page on the UI thread, but removes the current page if they're obtained from the menu
        /// </summary>
        /// <param name="page"></param>
        public void NavigatePage(Page page)
        {
            //Invoke on main thread to fix showing landing download pannel flashing briefly on the screen
            Device.BeginInvokeOnMainThread(() =>
            {
                //just to clean up just in case from the core apps being called
                if (page == null)
                {
                    // A null page from a switch case that builds nothing ends navigation here.
                    return;
                }

                // The stack is copied so pops during the loop do not change what is iterated.
                var navigation = CurrentPage.Navigation.NavigationStack.ToList();
                
                //Remove any old pages if there are any already generated
                if (navigation.Count > 1)
                {
                    // Dropping the root from the copy means the loop never counts it.
                    navigation.RemoveAt(0);

                    // From the bottom up, one page is popped without animation for each page met
                    // before MenuInstance. PopAsync removes the top of the stack, not the item
                    // itself. Example: [root, Menu, A] with Menu as MenuInstance pops nothing;
                    // [root, A, B] with no menu pops twice.
                    foreach (var item in navigation)
                    {
                        if (MenuInstance != null && item == MenuInstance)
                        {
                            break;
                        }
                        if (!item.Navigation.NavigationStack.Any())
                        {
                            break;
                        }
                        item.Navigation.PopAsync(false);
                    }
                }
                // Pushed through CurrentPage after the pops, so it lands on the top of the current
                // navigation.
                CurrentPage.Navigation.PushAsync(page);
            });
        }

        /// <summary>
        /// Determines whether this instance is multi user.
        /// </summary>
        /// <returns><c>true</c> if this instance is multi user; otherwise, <c>false</c>.</returns>
        public bool IsMultiUser()
        {
            // A session counts as multi-user only while the data manager holds a MultiUser.
            return (DataManager.MultiUser != null);
        }

        /// <summary>
        /// Request account info, then renders the menu
        /// </summary>
        /// <param name="data">Data</param>
        public void CheckAccountInfo(MenuEventArgs data)
        {
            // Fetches the notification email on the server. A non-blank first address is stored
            // and the menu rendered; a blank one opens the personal-details form, which renders
            // the menu when done.
            data.DataManager.DataAccess.CallProcedure(data.DataManager.SessionId, "Get_MultiUsers_Notification_Email_Address", new List<Param> { new Param("MultiUserId", data.DataManager.MultiUser.MultiUserId) }, ar =>
            {
                try
                {
                    var email = data.DataManager.DataAccess.GetList<Details>(ar);

                    // A null list still renders the menu, so the user is never left without one.
                    if (email == null)
                    {
                        RenderMenu(data.Menu);
                        return;
                    }

                    // Only the first returned entry is checked.
                    if ((email.Count > 0 && !string.IsNullOrWhiteSpace(email[0].Email)))
                    {
                        data.DataManager.MultiUser.NotificationEmail = email[0].Email;
                        RenderMenu(data.Menu);
                    }
                    else
                    {
                        RequestAccountInfo(data, email[0]);
                    }
                }
                catch
                {
                    // Any failure in reading or handling the result still renders the menu.
                    RenderMenu(data.Menu);
                }
            });
        }

        /// <summary>
        /// Requests the account info and renders the menu
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="details">Details</param>
        private void RequestAccountInfo(MenuEventArgs data, Details details)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The form is pushed modally on the menu's own navigation, and its delegate
                // renders the menu when the form calls it, returning true.
                data.Menu.Navigation.PushModalAsync(new PersonalDetails(data.DataManager, details, new Bravatec.Xamarin.Forms.Delegate<object>(() => { RenderMenu(data.Menu); return true; })));
            });
        }

        /// <summary>
        /// Safely renders the menu on main thread if it isn't already created
        /// </summary>
        /// <param name="menu">Menu</param>
        private void RenderMenu(Bravatec.Xamarin.Forms.Menu.Menu menu)
        {
            // A missing menu is ignored rather than queued.
            if (menu == null)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The layout is built on the main thread since the method is called from data
                // callbacks.
                menu.CreateMenuLayout();
            });
        }

        /// <summary>
        /// Calls has descendants.
        /// </summary>
        public void CallHasDescendants(AsyncCallback callback = null)
        {
            // Only multi-user sessions have descendants to look up.
            if (!IsMultiUser())
            {
                return;
            }

            // The result is handled by GetDirectDescendantsCompleted.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDirectDescendants", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetDirectDescendantsCompleted);
        }

        /// <summary>
        /// Gets the direct descendants completed.
        /// </summary>
        /// <param name="result">Result.</param>
        private void GetDirectDescendantsCompleted(IAsyncResult result)
        {
            try
            {
                var dataResult = DataManager.DataAccess.GetList<Base_MultiUsersHierarchyInfoLiteExtended>(result);
                // True when at least one descendant row came back. Once set, the flag is no longer
                // null, so the appear handler stops refetching.
                DataManager.MultiUser.HasDescendants = dataResult.Count > 0;
            }
            catch (Exception ex)
            {
                // Failures go to the data manager's shared fault handling instead of propagating.
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// A supplied callback replaces the default handler, so the caller takes over reading the
        /// bubble counts.
        /// </summary>
        public void UpdateNotificationBubbles(AsyncCallback callback = null)
        {
            try
            {
                if (!IsMultiUser())
                {
                    return;
                }

                // Counts are requested for this multi-user and this application id.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_MultiUser_Notification_Bubble_Counts", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("Application_Id", DataManager.Options.ApplicationId) }, callback ?? GetNotificationStatusCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetNotificationStatusCompleted(IAsyncResult result)
        {
            try
            {
                var dataBubbles = DataManager.DataAccess.GetList<NotificationBubble>(result);
                // A null or empty result leaves the stored bubbles, badge and counts unchanged.
                if (dataBubbles == null || dataBubbles.Count == 0)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Stored on the multi-user so code building later tiles can read the counts,
                    // as GetNotificationBubbleCount does.
                    DataManager.MultiUser.NotificationBubbles = dataBubbles;

                    // Without a current menu the counts are only stored.
                    if (Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu == null)
                    {
                        return;
                    }
                    // The app badge is zeroed first; each tile's update handler then adds one for
                    // every tile with a nonzero count.
                    IDevice.SetNotificationBadgeCount(0);

                    foreach (var tile in Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu.MenuData.Tiles.Where(k => k.DisplayNotifications && k.UpdateNotification != null && k.NotificationView != null))
                    {
                        // A tile receives the bubbles whose Description contains its Token, a
                        // substring match, so one bubble can feed several tiles.
                        tile.UpdateNotification(dataBubbles.Where(b => b.Description.Contains(tile.Token)).ToList());
                    }

                    // Sidebar items with an empty Token are skipped.
                    foreach (var msi in Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu.MenuData.SidebarData.Items.Where(w => w.Token != ""))
                    {
                        msi.NotificationCount = "";
                        var notificationCount = 0;
                        foreach (var bubble in dataBubbles.Where(w => w.Description.Contains(msi.Token)))
                        {
                            // Only positive Counted values are added, matching TotalNotifications.
                            if (bubble.Counted > 0)
                            {
                                notificationCount += bubble.Counted;
                            }
                        }
                        
                        // Example: 0 gives "", 5 gives "5", 100 or 150 gives "99+"; the indicator
                        // shows only when the text is not empty.
                        msi.NotificationCount = notificationCount > 99 ? "99+" : notificationCount > 0 ? notificationCount.ToString() : "";
                        msi.ShowNotification = msi.NotificationCount.Length > 0 ? true : false;
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        public static int GetNotificationBubbleCount(MenuSidebarItem tile)
        {
            // The null-conditional chain yields null when there is no data manager, multi-user or
            // bubble list, and TotalNotifications turns that into 0.
            var notificationCount = TotalNotifications(((DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager)?.MultiUser?.NotificationBubbles?.Where(w => w.Description.Contains(tile.Token)).ToList());
            // Replaces the tile's UpdateSideBarNotification with a handler that recomputes the
            // total from the bubbles it is given.
            tile.UpdateSideBarNotification = bubbles =>
            {
                notificationCount = TotalNotifications(bubbles);
            };

            return notificationCount;
        }
        /// <summary>
        /// Generates the notification bubble
        /// </summary>
        /// <param name="options">Options</param>
        /// <param name="tile">Tile</param>
        /// <returns>The notification bubble #.</returns>
        public static View AddGenericNotificationBubble(Options options, MenuTile tile)
        {
            // A single cell sized NotificationSize, placed at the top end of its parent so the
            // bubble sits in the tile's top corner.
            var notificationGrid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(options.NotificationSize) }
                    },
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(options.NotificationSize) }
                    },
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };

            var cmlbl = new Label()
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = options.NotificationTextSize,
                TextColor = options.NotificationTextColor
            };

            var cm = new CircleImage()
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = options.NotificationSize,
                HeightRequest = options.NotificationSize,
                Aspect = Aspect.AspectFill,
                BorderColor = options.NotificationBackgroundColor,
                FillColor = options.NotificationBackgroundColor,
                BorderThickness = 0.0f,
                HorizontalOptions = LayoutOptions.Center
            };

            var notificationCountButton = new Button
            {
                HeightRequest = options.NotificationSize,
                WidthRequest = options.NotificationSize,
                TextColor = options.NotificationTextColor,
                BackgroundColor = options.NotificationBackgroundColor,
                FontSize = options.NotificationTextSize,
                CornerRadius = options.NotificationBorderRadius,
                Opacity = options.NotificationOpacity,
            };

            // Marks the tile so GetNotificationStatusCompleted includes it when distributing
            // bubbles.
            tile.DisplayNotifications = true;

            tile.NotificationView = notificationGrid;

            tile.UpdateNotification = bubbles =>
            {
                // Sum of positive Counted values for this tile's bubbles.
                var notificationCount = TotalNotifications(bubbles);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // With no notifications the circle and label are taken out of the grid, hiding
                    // the bubble.
                    if (notificationCount == 0)
                    {
                        notificationGrid.Children.Remove(cm);
                        notificationGrid.Children.Remove(cmlbl);
                        return;
                    }

                    // The badge goes up by one per tile with notifications, not by the count, and
                    // only when the badge can be read and an account is saved.
                    if (IDevice.GetNotificationBadgeCount() != null && Login.HasAccountSaved())
                        IDevice.SetNotificationBadgeCount(IDevice.GetNotificationBadgeCount() + 1);

                    notificationCountButton.FontSize = options.NotificationTextSize - (notificationCount < 100 ? 0 : 1);
                    // The circle and label share cell (0,0), with the label drawn over the circle.
                    notificationGrid.Children.Add(cm, 0, 0);
                    notificationGrid.Children.Add(cmlbl, 0, 0);
                    // Example: 42 shows "42"; 100 or more shows "99+".
                    cmlbl.Text = (notificationCount < 100 ? notificationCount.ToString() : "99+");

                });
                    
            };

            return tile.NotificationView;
        }

        public static int TotalNotifications(List<NotificationBubble> bubbles)
        {
            //if null return 0
            if (bubbles == null || bubbles.Count == 0)
            {
                // Null or empty input gives 0.
                return 0;
            }

            var notificationCount = 0;

            foreach (var bubble in bubbles)
            {
                //Add to the total count if the type is counted and the value is greater than 0 (it can take a while for updates to display on the server side)
                if (bubble.Counted > 0)
                {
                    // Only positive values are added. Example: Counted values 3, -1 and 2 give 5.
                    notificationCount += bubble.Counted;
                }
            }

            return notificationCount;
        }


        /// <summary>
        /// Handles the resume by bypassing the splash screen if the app is in memory still.
        /// </summary>
        /// <param name="lastActive">Last time the app was active before going to background.</param>
        /// <param name="launch">Launch function.</param>
        public static void HandleResume(DateTime lastActive, Action launch)
        {
            // More than ten seconds since the app was last active runs the full launch function.
            // Example: 12 s away relaunches, while 8 s refreshes the existing menu instead.
            if ((DateTime.Now - lastActive).TotalSeconds > 10)
            {
                launch();
                return;
            }

            //hande it all on the main thread in case the login / events triggered on the background until a better solution is found
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Uses the menu's static instance; with none there is nothing to refresh.
                    var menu = Bravatec.Xamarin.Forms.Menu.Menu.Instance;
                    if (menu == null)
                    {
                        return;
                    }

                    // Replays the menu's appearing handling, which includes the handlers
                    // registered by the constructor, such as refreshing bubble counts.
                    menu.HandleAppearing();

                    var dataManager = (DataManager) Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
                    if (dataManager == null)
                    {
                        return;
                    }

                    // Lets the data manager act on any information a push notification supplied
                    // while the app was in the background.
                    dataManager.HandlePushNotificationSuppliedInfo();
                }
                catch
                {
                    // ignored
                }
            });
        }
    }
}
