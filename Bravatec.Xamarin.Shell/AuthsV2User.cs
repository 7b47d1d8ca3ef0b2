/*
 * Builds a page that lists the signed-in user's authorisation assignments, either all of them or
 * only those in one authorisation group. The constructor lays out a filter bar, an optional
 * navigation strip, a loading spinner and a scrolling list, then starts a chain of asynchronous
 * stored-procedure calls. Each completion callback stores its result on DataManager or on the
 * parent AuthsV2Main and issues the next call, so the steps must run in the order the callbacks
 * chain them. The last step marshals to the main thread, builds a DrawUserAuthsV2List from the
 * filtered assignments and hides the spinner. OnAppearing and RedrawPage later rebuild that list
 * for the group the user clicked.
 */
using Bravatec.Core.Models.Api;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell.Classes;
using ImageCircle.Forms.Plugin.Abstractions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page that owns the assignment list control and the shared state the callback chain fills in.
    /// </summary>
    public class AuthsV2User : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Shared session holder: it supplies the session id, the data-access layer, display
        /// options, the current MultiUser and the lists the callbacks fill.
        /// </summary>
        private DataManager DataManager;
        private FontLabel lbl_NoAuthorisationsMsg;
        private FontLabel lbl_Authorise;
        private FontLabel lbl_NA;
        private FontLabel lbl_Name;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Parent page; the callbacks write the evidence, upload and comment lists onto it, and it
        /// is passed to the list control.
        /// </summary>
        private AuthsV2Main s_ParentPage;
        /// <summary>
        /// Container for the list control; it is cleared before each rebuild so only one
        /// DrawUserAuthsV2List is shown.
        /// </summary>
        private StackLayout sl_Authorisations;
        private ColumnDefinition cd_ProfileBtnCol;
        private int i_AuthGroupId = 0;//Optional used if clicking an Auth group btn 
        private readonly Api api;
        /// <summary>
        /// Set once the callback chain finishes; it stays null while loading, so OnAppearing and
        /// RedrawPage do nothing before then.
        /// </summary>
        private DrawUserAuthsV2List control;
        /// <summary>
        /// Filter bar handed to the list control, which can change its visibility; it starts
        /// hidden.
        /// </summary>
        private Grid sl_Filters;
        private List<Generic_Configuration> l_ExcludeAuthGroups = new List<Generic_Configuration>();

        /// <summary>
        /// Group id used as both the parent and the clicked group when the list control is first
        /// built; the constructor overwrites it.
        /// </summary>
        private string s_ParentGroupId = "Root";

        /// <summary>
        /// Assignments whose AuthorisationId matches an entry here are removed before the full list
        /// is drawn.
        /// </summary>
        private List<Authorisations> l_ExludeAuthAssigns = new List<Authorisations>();

        private PagedResult result;
        private bool success;

        /// <summary>
        /// When the page reappears with a group already clicked, it is redrawn so the list returns
        /// to that group rather than the root.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (control != null && !string.IsNullOrWhiteSpace(control.s_ClickedGroup))
            {
                RedrawPage(control.s_ClickedGroup);
            }

        }

        /// <summary>
        /// Redraws the list for one group from l_TempAssigns, without reloading data from the
        /// server.
        /// </summary>
        public void RedrawPage(string group)
        {
            if (control != null)
            {
                // Marks the control as navigating before it redraws, so the control can tell this
                // redraw from its first draw.
                control.isNavigating = true;
                sl_Authorisations.Children.Clear();
                // Both the clicked group and the parent are set to the same group, so that group
                // becomes the level being shown.
                control.s_ClickedGroup = control.s_Parent = group;
                // Reuses l_TempAssigns, so a redraw shows the same filtered assignments that the
                // first load produced.
                control.DrawAuthsList(DataManager, l_TempAssigns, group);
            }
        }

        /// <param name="AuthGroupID">0 is default and root group</param>
        public AuthsV2User(DataManager dataManager, AuthsV2Main ParentPage, string s_ParentGroup, string s_Name, int AuthGroupID = 0) : base(storeReturnPage: false)
        {
            Title = s_Name;
            DataManager = dataManager;
            s_ParentGroupId = s_ParentGroup;
            s_ParentPage = ParentPage;

            // Only positive ids select group mode; 0 or a negative value leaves i_AuthGroupId at
            // 0, and the page then shows every assignment.
            if (AuthGroupID > 0)
            {
                i_AuthGroupId = AuthGroupID;
            }

            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Three rows: the filter bar goes in row 0, the navigation buttons in row 1, and the
            // spinner, list and empty message overlap in the Auto row 2.
            var maingrid = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                     new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                     new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                }
            };

            // The navigation strip is added only when a MultiUser exists, and it is then the
            // grid's first child; ScrollNavButtonIntoView depends on that position.
            if (DataManager.MultiUser != null)
            {
                // Added at column 0, row 1.
                maingrid.Children.Add(new AuthorisationsNavButtons(DataManager, sl_PageMenuNavigateBtns: s_ParentPage, AuthorisationsPage.AuthorisationsPages.UserAuthorisations), 0, 1);
            }

            sl_Filters = new Grid()
            {
                BackgroundColor = Color.White,
                Margin = 10,
                HeightRequest = 40,
                IsVisible = false, //Default
                AutomationId = "ath_Usr_OpenFilters",
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            CachedImageExtended filterIcon = new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreOptionsBlack.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = 5
            };
            // The icon goes in the fixed 40-unit column and the label in the star column.
            sl_Filters.Children.Add(filterIcon, 0, 0);


            FontLabel lbl_FilterMsg = new FontLabel()
            {
                Text = "Filters",
                TextColor = DataManager.Options.DarkerGrey,
                FontFamily = DataManager.Options.TextFamilyLight,
                FontSize = dataManager.Options.SecondaryTextSize,
                Margin = new Thickness(15, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            sl_Filters.Children.Add(lbl_FilterMsg, 1, 0);
            // LowerChild moves the icon to the back of the z-order within the filter bar.
            sl_Filters.LowerChild(filterIcon);


            // A transparent BoxView spans columns 0 to 2 and row 0; it is added last, so it sits
            // above the icon and label over the whole bar.
            sl_Filters.Children.Add(new BoxView { Color = Color.Transparent }, 0, 2, 0, 1);
            // Added without a position, so it lands in row 0, column 0.
            maingrid.Children.Add(sl_Filters); //Filters button 


            var stackRootDescriptionGrid = new Grid() { RowSpacing = 0, RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } } };

            // The second column is kept in cd_ProfileBtnCol through the inline assignment.
            var userDetails = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = new Thickness(7),
                RowSpacing = 0,
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    (cd_ProfileBtnCol = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) })
                }
            };




            sl_Authorisations = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 3 };

            var scrollview = new ScrollView() { Content = sl_Authorisations, Padding = new Thickness(0, 1) };

            // The scroll view goes in the Auto row of the inner grid.
            stackRootDescriptionGrid.Children.Add(scrollview, 0, 1);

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
            // The spinner, the list grid and the empty message all share row 2; the spinner stays
            // running until the callback chain hides it.
            maingrid.Children.Add(ai_Loading, 0, 2);





            maingrid.Children.Add(stackRootDescriptionGrid, 0, 2);

            lbl_NoAuthorisationsMsg = new FontLabel
            {
                Text = "No Checklists",
                IsVisible = false,
                FontSize = dataManager.Options.SecondaryTextSize,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dataManager.Options.TextFamily


            };
            // Starts hidden; DrawUserAuthsV2List is given this label along with sl_Filters.
            maingrid.Children.Add(lbl_NoAuthorisationsMsg, 0, 2);







            // Content has to be set before the load starts, because the callbacks write into
            // sl_Authorisations and ai_Loading.
            Content = maingrid;
            // Starts the asynchronous chain: GetMultiAuths, GetMultiAuthGroups,
            // GetAuthorisationGroupsCompleted, GetAuthorisationsCompleted,
            // GetUserAuthorisationsCompleted, GetMultiUserResourcesViewedCompleted, then
            // GetAuthorisationsResourceConfigByMultiIdCompleted.
            GetMultiAuths();
        }





        /// <summary>
        /// Forwards a scroll request to the navigation strip when it exists. When MultiUser is
        /// null, Children[0] is the filter bar, the type check fails and nothing happens.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)Content).Children[0] is AuthorisationsNavButtons) {
                ((AuthorisationsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// The subset of assignments handed to the list control and reused by RedrawPage.
        /// </summary>
        private List<AuthorisationAssignV2> l_TempAssigns = new List<AuthorisationAssignV2>();
        /// <summary>
        /// Every assignment loaded for the user, after the manager-only filter.
        /// </summary>
        private List<AuthorisationAssignV2> l_UserAssigns = new List<AuthorisationAssignV2>();

        /// <summary>
        /// Third step of the chain: stores the user's authorisation groups, then asks for the
        /// authorisations by MultiId.
        /// </summary>
        private void GetAuthorisationGroupsCompleted(IAsyncResult result)
        {
            try
            {

                DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(result, true);
                if (i_AuthGroupId != 0)
                {
                    DataManager.l_MultiAuthGroups.Where(w => w.AuthorisationGroupId == i_AuthGroupId).ToList();
                }

                // GetAuthorisationsCompleted needs l_MultiAuthGroups to be filled first, because
                // it sends the group ids as an id list.
                DataManager.DataAccess.CallProcedure(
                        DataManager.SessionId,
                        "GetAuthorisationsByMultiId",
                        new List<Param>() {
                            new Param("MultiId", DataManager.MultiUser.MultiId)
                        },
                        new AsyncCallback(GetAuthorisationsCompleted)
                );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Fourth step: stores the authorisations, then requests the user's assignments for all of
        /// the loaded groups.
        /// </summary>
        private void GetAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result, true);

                // The group id list is cast from each AuthorisationGroupId to int; the
                // MultiuserId_List parameter is sent as an empty long array.
                DataManager.DataAccess.CallProcedure(
                        DataManager.SessionId,
                        "Get_AuthorisationAssign",
                        new List<Param>() {
                            new Param("MultiuserId_List", "IdList", new long[] { }, "Input"),
                            new Param("Version", 1),
                            new Param("Viewed_By_MultiuserId", DataManager.MultiUser.MultiUserId),
                            new Param("AuthorisationGroupId_List", "IdList", DataManager.l_MultiAuthGroups.Select(t => (int)t.AuthorisationGroupId), "Input"),
                            new Param("MultiuserId", DataManager.MultiUser.MultiUserId)
                        },
                        new AsyncCallback(GetUserAuthorisationsCompleted)
                );
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Fifth step: reads the assignments and hides the manager-only ones unless configuration
        /// allows them, then requests the resources the user has viewed.
        /// </summary>
        private void GetUserAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                l_UserAssigns = DataManager.DataAccess.GetDataSet<AuthorisationAssignV2>(result, true);

                // Manager-only assignments stay only when MultiUser's config holds an entry with
                // key id 271 and value "1". For example, an entry with key 271 and value "0" gives
                // a count of 0, so every Manager_Only assignment is dropped.
                if (DataManager.MultiUser.GenericConfigMultiLevel.Count(t => t.Generic_Configuration_Key_Id == 271 && t.Value == "1") == 0) //Generic_Configuration_Key_Id = 271,
                {
                    l_UserAssigns = l_UserAssigns.Where(t => !t.Manager_Only).ToList();
                }

                DataManager.DataAccess.CallProcedure(
                        DataManager.SessionId,
                        "GetMultiUserResourcesViewed",
                        new List<Param>() {
                            new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                        },
                        new AsyncCallback(GetMultiUserResourcesViewedCompleted));
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sixth step: stores the viewed-resource ids, then requests the resource configuration by
        /// MultiId.
        /// </summary>
        private void GetMultiUserResourcesViewedCompleted(IAsyncResult result)
        {
            try
            {


                DataManager.l_ResourceIdsViewed = DataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result, true);


                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsResourceConfigByMultiId",
                   new List<Param>() {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                   }, new AsyncCallback(GetAuthorisationsResourceConfigByMultiIdCompleted));

            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Last step of both loading chains. It stores the resource config, loads the
        /// evidence-required list and the criteria links onto the parent page, fetches the
        /// comments, then builds the list on the main thread.
        /// </summary>
        private void GetAuthorisationsResourceConfigByMultiIdCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_MultiAuthResourceConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result, true);

                // The evidence and link calls are nested lambdas, so each one starts only after
                // the previous one has returned.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Evidence_Required_Auths",
                     new List<Param>() {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                     }, res => {

                         s_ParentPage.l_ResourceNeedUpload = DataManager.DataAccess.GetList<Generic_Configuration>(res, true);

                         DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_HIT_Criteria_Links",
                          new List<Param>() {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                          }, resLinks => {

                              s_ParentPage.l_UserAuthEvidence = DataManager.DataAccess.GetList<GenericLink>(resLinks, true);

                              // This flag is raised once the resource, evidence and link lists are
                              // all in place, before the comments are fetched.
                              DataManager.b_AuthResourcesCalled = true;
                              //COMMENTS 

                              try
                              {
                                  // The comment fetch blocks this callback thread through
                                  // Task.Run(...).Result and takes Item2 of the returned tuple.
                                  // Any exception is caught, so a failed fetch leaves
                                  // l_UserAuthComments unchanged and drawing still goes ahead.
                                  var apiRequest = new Api(null, null);

                                  var l_Comments = Task.Run(async () =>
                                  {
                                      return await apiRequest.CallApiAsync<List<AuthorisationAssignComment>>($"/v1/authorisations/AuthCommentList", RequestMethod.GET, null, null, false);
                                  }).Result.Item2;


                                  // Archived comments are dropped before the list is stored on the
                                  // parent page.
                                  s_ParentPage.l_UserAuthComments = l_Comments.Where(w => !w.Archived).ToList();

                              }
                              catch (Exception ex)
                              {
                                  ex.ToString();
                              }


                              // Every change to the views runs on the main thread, because this
                              // code is reached from a data-access callback.
                              Device.BeginInvokeOnMainThread(() =>
                              {
                                  sl_Authorisations.Children.Clear();

                                  // Group mode loads the authorisations in the chosen group and
                                  // draws only the assignments for those authorisations.
                                  if (i_AuthGroupId > 0)
                                  {

                                      // Selects the loaded groups whose id matches i_AuthGroupId;
                                      // this list supplies the AuthorisationGroupId parameter.
                                      var authGroups = DataManager.l_MultiAuthGroups.Where(w => w.AuthorisationGroupId == i_AuthGroupId).ToList();
                                      var authGroupsEC = new List<AuthorisationGroups>();

                                      authGroupsEC.Clear();
                                      // authGroupsEC is empty at this point, so the
                                      // AuthorisationId parameter is sent as an empty id list.
                                      DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Authorisations",
                                      new List<Param>() {
                                        new Param("AuthorisationId", "idlist", authGroupsEC.Select(s => (object)s.GetAuthorisationGroupIdAsInt()).ToArray(), "Input"),
                                        new Param("AuthorisationGroupId", "idlist", authGroups.Select(s => (object)s.GetAuthorisationGroupIdAsInt()).ToArray(), "Input")
                                      }, resAuths => {
                                          var l_GroupAuths = DataManager.DataAccess.GetList<Authorisations>(resAuths, true);


                                          // For each authorisation in the group, the matching
                                          // assignments are added to l_TempAssigns. For example, a
                                          // group holding authorisations 5 and 9 adds every
                                          // assignment whose AuthorisationId is 5 or 9.
                                          foreach (var aa in l_GroupAuths)
                                          {
                                              l_TempAssigns.AddRange(l_UserAssigns.Where(w => w.AuthorisationId == aa.AuthorisationId).ToList());

                                          }

                                          // This is a second marshal to the main thread, because
                                          // resAuths arrives on the data-access callback thread and
                                          // not inside the outer BeginInvokeOnMainThread.
                                          Device.BeginInvokeOnMainThread(() =>
                                          {
                                              control = new DrawUserAuthsV2List(DataManager, AssignActiveList: l_TempAssigns, Parent: s_ParentGroupId, ClickedGroup: s_ParentGroupId, sl_Authorisations: sl_Authorisations, sl_Filters, lbl_NoAuthorisationsMsg, ParentPage: s_ParentPage, new List<Generic_Dependency>());
                                              sl_Authorisations.Children.Add(control);
                                          });

                                      });


                                  }
                                  else
                                  {
                                      // ToList makes a new list, so the removals below do not
                                      // change l_UserAssigns.
                                      l_TempAssigns = l_UserAssigns.ToList();
                                      // Each exclusion removes only the first assignment with its
                                      // AuthorisationId. If two assignments share id 7 and 7 is
                                      // excluded once, one of them stays.
                                      foreach (var aav_Rem in l_ExludeAuthAssigns)
                                      {
                                          AuthorisationAssignV2 aav_temp = l_TempAssigns.FirstOrDefault(f => f.AuthorisationId == aav_Rem.AuthorisationId);
                                          if (aav_temp != null)
                                              l_TempAssigns.Remove(aav_temp);
                                      }

                                      control = new DrawUserAuthsV2List(DataManager, AssignActiveList: l_TempAssigns, Parent: s_ParentGroupId, ClickedGroup: s_ParentGroupId, sl_Authorisations: sl_Authorisations, sl_Filters, lbl_NoAuthorisationsMsg, ParentPage: s_ParentPage, new List<Generic_Dependency>());
                                      sl_Authorisations.Children.Add(control);
                                  }


                                  // This runs once the branch above has started. In group mode the
                                  // list control is added later, inside the Get_Authorisations
                                  // callback, so the spinner may be hidden before the list
                                  // appears.
                                  ai_Loading.IsVisible = ai_Loading.IsRunning = false;
                              });
                          });
                     });




            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Asks whether the API is enabled, then calls the comment endpoint for one fixed AssignIds
        /// value. Both calls block through Task.Run(...).Result, and any exception is caught.
        /// </summary>
        private void GetCommentList()
        {
            try
            {
                if (CheckIsApiEnabled())
                {
                    var p = Task.Run(async () => await api.CallApiAsync<AuthorisationAssignComment>($"/v1/authorisations/AuthCommentList?AssignIds={50282830}", RequestMethod.GET, null, null, false)).Result;
                }

            }
            catch (Exception e)
            {
                e.ToString();
            }


        }

        /// <summary>
        /// Blocks until IsApiEnabled completes. It returns true only for a true result; a false
        /// result or any exception thrown while waiting returns false.
        /// </summary>
        private bool CheckIsApiEnabled()
        {
            try
            {
                if (Task.Run(async () =>
                {
                    return await new Api(DataManager).IsApiEnabled();

                }).Result == true)
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// First step of the load chain: requests the authorisations for the current MultiId.
        /// </summary>
        private void GetMultiAuths()
        {
            DataManager.DataAccess.CallProcedure(
                        DataManager.SessionId,
                        "GetAuthorisationsByMultiId",
                        new List<Param>() {
                            new Param("MultiId", DataManager.MultiUser.MultiId)
                        },
                        new AsyncCallback(GetMultiAuthGroups)
                );
        }

        /// <summary>
        /// Second step: stores the authorisations, then requests the groups by MultiId with Expired
        /// set to true.
        /// </summary>
        private void GetMultiAuthGroups(IAsyncResult result)
        {
            DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result, true);

            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationGroupsByMultiId",
                new List<Param>() {
                new Param("MultiId", DataManager.MultiUser.MultiId),
                new Param("Expired", true)
                }, new AsyncCallback(GetAuthorisationGroupsCompleted));
        }

        /// <summary>
        /// Start of the second loading chain. It reads configuration rows for table 44, key 946 and
        /// value "1" into l_ExcludeAuthGroups, then loads the evidence and link lists onto the
        /// parent page before calling GetAuthsAssign.
        /// </summary>
        private void GetExcludeAuths(IAsyncResult result)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Configuration",
                new List<Param>()
                {
                     new Param("Id", null),
                     new Param("Generic_Configuration_Table_Id", 44),
                     new Param("Generic_Configuration_Key_Id", 946),
                     new Param("Parent_Id", null),
                     new Param("Value", "1")
                }, ar =>
                {
                    l_ExcludeAuthGroups = DataManager.DataAccess.GetList<Generic_Configuration>(ar, true);

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Evidence_Required_Auths",
                        new List<Param>() {
                         new Param("MultiId", DataManager.MultiUser.MultiId)
                        }, res => {

                            s_ParentPage.l_ResourceNeedUpload = DataManager.DataAccess.GetList<Generic_Configuration>(res, true);

                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_HIT_Criteria_Links",
                             new List<Param>() {
                         new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                             }, resLinks => {
                                 s_ParentPage.l_UserAuthEvidence = DataManager.DataAccess.GetList<GenericLink>(resLinks, true);

                                 // Runs only after both nested calls have returned, so the
                                 // parent-page lists are filled before the assignment views are
                                 // requested.
                                 GetAuthsAssign();
                             });

                        });
                });
        }

        /// <summary>
        /// Requests the user's assignment views; GetResourcesViewed handles the result.
        /// </summary>
        private void GetAuthsAssign()
        {
            try
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationAssignViews",
                    new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetResourcesViewed);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores the assignment views as l_UserAssigns, without the manager-only filter, then
        /// requests the viewed resources.
        /// </summary>
        private void GetResourcesViewed(IAsyncResult result)
        {
            try
            {
                l_UserAssigns = DataManager.DataAccess.GetList<AuthorisationAssignV2>(result, true);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserResourcesViewed",
                        new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetResourceConfig);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores the viewed-resource ids, then joins the shared final step,
        /// GetAuthorisationsResourceConfigByMultiIdCompleted.
        /// </summary>
        private void GetResourceConfig(IAsyncResult result)
        {
            try
            {
                DataManager.l_ResourceIdsViewed = DataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result, true);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsResourceConfigByMultiId",
                    new List<Param>() { new Param("MultiId", DataManager.MultiUser.MultiId) },
                    new AsyncCallback(GetAuthorisationsResourceConfigByMultiIdCompleted));
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores the resource config, then on the main thread replaces the list content with a
        /// control built from the unfiltered l_UserAssigns. The new control is not assigned to the
        /// control field.
        /// </summary>
        private void LoadAuths(IAsyncResult result)
        {
            DataManager.l_MultiAuthResourceConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result, true);


            Device.BeginInvokeOnMainThread(() =>
            {
                sl_Authorisations.Children.Clear();
                sl_Authorisations.Children.Add(new DrawUserAuthsV2List(DataManager, AssignActiveList: l_UserAssigns, Parent: s_ParentGroupId, ClickedGroup: s_ParentGroupId, sl_Authorisations: sl_Authorisations, sl_Filters, lbl_NoAuthorisationsMsg, ParentPage: s_ParentPage, new List<Generic_Dependency>()));
            });
        }
    }
}
