/*
 * Loads one team member's authorisation checklists and draws them, or draws the team list with
 * per-member counts. Tapping a member row in DrawStaffList records a breadcrumb and the member id,
 * then calls GetHitLinks. GetHitLinks fetches the assignments, filters them and fetches evidence
 * links, then GetCommentsForUser fetches comments and calls DrawStaffAuths. DrawStaffAuths picks
 * that member's items for DrawStaffAuthorisations, which draws either the overdue view or the
 * group view, adds a back button and ends in GetStatuses. The steps share l_DescendantAssigns,
 * i_StaffMuid, s_ParentGroupId, l_Breadcrumbs, l_AuthFilters and the evidence and comment lists on
 * s_ParentPage, and those lists must be loaded before GetStatuses counts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Classes;
using Plugin.Calendars.Abstractions;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Forms;
using XView = Xamarin.Forms.View;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthsV2StaffList : MenuContainerPage
    {
        /// <summary>
        /// With false, this redraws from the cached l_DescendantAssigns without any call. With
        /// true, it chains two stored procedure calls and then the comment fetch, each started from
        /// the previous callback. Drawing therefore happens only after assignments, evidence and
        /// comments have all come back.
        /// </summary>
        private void GetHitLinks(bool GetData)
        {
            if (!GetData)
            {
                DrawStaffAuths();
                return;
            }

            // The overlay is shown only if a controller exists and no overlay is already visible,
            // so the text of an overlay already on screen is left alone.
            if (s_ParentPage.OverlayController != null && !s_ParentPage.OverlayController.IsOverlayVisible())
            {
                s_ParentPage.OverlayController.ChangeOverlayText("Loading Checklists");
                s_ParentPage.OverlayController.ShowOverlay();
            }
            // The member id goes as a one-element IdList, and the group list holds every
            // AuthorisationGroupId from DataManager.l_MultiAuthGroups, cast to int.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_AuthorisationAssign", new List<Param>
                {
                    new Param("MultiuserId_List", "IdList", new [] {i_StaffMuid}, "Input"),
                    new Param("Version", 1),
                    new Param("Viewed_By_MultiuserId", DataManager.MultiUser.MultiUserId),
                    new Param("AuthorisationGroupId_List", "IdList", DataManager.l_MultiAuthGroups.Select(t=> (int)t.AuthorisationGroupId).ToArray(), "Input")
                }, result =>
                {
                    // l_DescendantAssigns is replaced as a whole on every fetch. DrawStaffAuths
                    // later narrows it to i_StaffMuid, and back navigation redraws from it without
                    // fetching again.
                    l_DescendantAssigns = DataManager.DataAccess.GetDataSet<AuthorisationAssignV2>(result);

                    //Filter out manager-only items if system config key 271 is not set on
                    if (DataManager.MultiUser.GenericConfigMultiLevel.Count(t => t.Generic_Configuration_Key_Id == 271 && t.Value == "1") == 0)
                        l_DescendantAssigns = l_DescendantAssigns.Where(t => t.Manager_Only == false).ToList();
                    // Drops every assignment whose group id equals the Parent_Id of any entry in
                    // l_ExcludedGroups. For example, an entry with Parent_Id 12 removes all
                    // assignments in group 12. An empty l_ExcludedGroups keeps everything.
                    l_DescendantAssigns = l_DescendantAssigns.Where(t => !l_ExcludedGroups.Any(gc => gc.Parent_Id == t.AuthorisationGroupID)).ToList();

                    // Records when the assignment data arrived, after the two filters above have
                    // run.
                    dt_DataCall = DateTime.Now;
                    //Get evidence links
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                        "Get_HIT_Criteria_Links",
                        new List<Param>
                        {
                            new Param("MultiUserId", i_StaffMuid)
                        },
                        res =>
                        {
                            // The evidence list is held on the parent page. GetStatuses reads it
                            // from there to mark assignments with evidence as Started.
                            s_ParentPage.l_StaffAuthEvidence = new List<GenericLink>();
                            s_ParentPage.l_StaffAuthEvidence = DataManager.DataAccess.GetList<GenericLink>(res);

                            // Comments are fetched only once evidence is stored, because
                            // GetCommentsForUser ends by drawing and both lists feed the status
                            // counts.
                            GetCommentsForUser();
                        });
                });
        }

        /// <summary>
        /// Fetches the comment list for i_StaffMuid from the REST API, stores it on the parent
        /// page, then draws. Item2 of the returned tuple is the list.
        /// </summary>
        public void GetCommentsForUser()
        {
            try
            {
                var api = new Bravatec.Xamarin.Shell.Classes.Api(null, null);
                // This blocks the calling thread until the API call finishes. Any failure,
                // including a null result list, lands in the catch below, which reports it and
                // hides the loading overlay; nothing is drawn for this call.
                var l_StaffsAuthsComments = Task.Run(async () => await api.CallApiAsync<List<AuthorisationAssignComment>>($"/v1/authorisations/AuthCommentList?MultiUserid={i_StaffMuid}", RequestMethod.GET)).Result.Item2;

                // ToList stores a new list on the parent page. GetStatuses counts comments per
                // AuthorisationAssignId from this list.
                s_ParentPage.l_StaffAuthComments = l_StaffsAuthsComments.ToList();
                DrawStaffAuths();
            }
            catch (Exception ex)
            {
                var t = ex.ToString();
                // Hiding is queued onto the UI thread, since this method is not tied to it. On
                // failure the loading overlay is taken down but nothing is redrawn.
                Device.BeginInvokeOnMainThread(() => s_ParentPage.OverlayController?.HideOverlay());
                DataManager.GenericFaultHandling(ex);
            }
            return;
        }

        /// <summary>
        /// Queues the draw onto the UI thread and uses only cached data, so the back button can
        /// call it to redraw without a new fetch.
        /// </summary>
        public void DrawStaffAuths()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                List<AuthorisationAssignV2> l_AuthorisationsList = new List<AuthorisationAssignV2>();
                l_AuthorisationsList = l_DescendantAssigns.Where(w => w.MultiUserId == i_StaffMuid).ToList();
                // An empty or "0" parent id becomes "Root". DrawStaffAuthorisations maps "Root"
                // back to group id 0, so any other value must parse as a decimal.
                s_ParentGroupId = s_ParentGroupId == "" || s_ParentGroupId == "0" ? "Root" : s_ParentGroupId;
                DrawStaffAuthorisations(l_AuthorisationsList);
            });
        }

        /// <summary>
        /// Resets the page to the team-list state: filters visible, filters cleared, parent id at
        /// Root, back buttons removed. It then builds a header row and one tappable row per team
        /// member.
        /// </summary>
        public void DrawStaffList(List<MultiUserAuthsSummary> l_StaffNames)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                b_StaffList = true;
                g_Filters.IsVisible = true;
                l_AuthFilters.Clear();
                this.sl_Authorisations.Children.Clear();
                s_ParentGroupId = "Root";
                // Buttons are removed one at a time until none remain, clearing any back button
                // left by a member view.
                while (g_Content.Children.Where(t => t is Button).Count() > 0)
                {
                    var button = g_Content.Children.FirstOrDefault(t => t is Button);
                    g_Content.Children.Remove(button);
                }
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                // Excludes members whose first name is "virtual" in any letter case, and the
                // signed-in user.
                l_StaffNames = l_StaffNames.Where(w => w.Firstname.ToLower() != "virtual" && w.MultiUserId != this.DataManager.MultiUser.MultiUserId).ToList();
                // Copies each count from l_OutstandingDescendants onto the entry in
                // s_ParentPage.l_Descendants with the same MultiUserId. Counts with no matching
                // entry are ignored.
                foreach (AuthorisationAssignToolCount aavCount in l_OutstandingDescendants)
                {
                    var d = s_ParentPage.l_Descendants.FirstOrDefault(f => f.MultiUserId == aavCount.MultiUserId);
                    if (d != null)
                        d.aat_Count = aavCount;
                }
                if (l_StaffNames.Count > 0)
                {
                    lbl_NoStaffAuthorisationsMsg.IsVisible = false;
                    // The column widths match the member rows below (60 avatar, star name, 90
                    // Items, 95 Outstanding), so the header labels sit over their values.
                    Grid grid = new Grid
                    {
                        BackgroundColor = Color.White,
                        Margin = new Thickness(5, 0)
                    };
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95, GridUnitType.Absolute) });

                    grid.Children.Add(new FontLabel
                    {
                        Text = "Team Members",
                        FontFamily = this.DataManager.Options.TextFamilyBold,
                        FontSize = this.DataManager.Options.PrimaryTextSize,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 0),
                        TextColor = Color.FromHex("A09EB2")
                    }, 1, 0);
                    grid.Children.Add(new FontLabel
                    {
                        Text = "Items",
                        FontFamily = this.DataManager.Options.TextFamilyBold,
                        FontSize = this.DataManager.Options.PrimaryTextSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromHex("A09EB2")
                    }, 2, 0);
                    grid.Children.Add(new FontLabel
                    {
                        Text = "Outstanding",
                        FontFamily = this.DataManager.Options.TextFamilyBold,
                        FontSize = this.DataManager.Options.PrimaryTextSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromHex("A09EB2"),
                        LineBreakMode = LineBreakMode.CharacterWrap
                    }, 3, 0);
                    this.sl_Authorisations.Children.Add(grid);
                    // The container starts at opacity 0 and fades in after all rows are added.
                    this.sl_Authorisations.Opacity = 0;

                    // Only members with a count object get a row. Rows are ordered by outstanding
                    // count, highest first, then by surname. For example, C with 5, Adams with 3
                    // and Zed with 3 are drawn in the order C, Adams, Zed.
                    foreach (MultiUserAuthsSummary aav in l_StaffNames.Where(t => t.aat_Count != null)
                                                               .OrderByDescending(o => o.aat_Count?.Number_of_outstanding_authorisation_assigns)
                                                               .ThenBy(t => t.Surname))
                    {
                        var g_App = new Grid()
                        {
                            BackgroundColor = Color.White,
                            ColumnSpacing = 10,
                            Padding = new Thickness(0, 10),
                            AutomationId = "ath_Stf_TeamMember"
                        };
                        g_App.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95, GridUnitType.Absolute) });
                        // Added without a row or column, so it lands in cell 0,0 as the rounded
                        // avatar behind the initials label, which also goes to cell 0,0.
                        g_App.Children.Add(new BoxView
                        {
                            BackgroundColor = Color.FromHex("C9005C"),
                            CornerRadius = 20,
                            Margin = 5,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center
                        });
                        // For "Jane" "Doe" this gives "JD". A blank first name gives just "D", and
                        // both blank give an empty label.
                        g_App.Children.Add(new Label
                        {
                            Text = (string.IsNullOrWhiteSpace(aav.Firstname) ? "" : aav.Firstname[0].ToString()) + (string.IsNullOrWhiteSpace(aav.Surname) ? "" : aav.Surname[0].ToString()),
                            BackgroundColor = Color.Transparent,
                            TextColor = Color.White,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.WordWrap,
                            FontSize = DataManager.Options.PrimaryTextSize,
                            FontFamily = DataManager.Options.TextFamily
                        });
                        // In overdue mode, members with zero outstanding items still get a row,
                        // but the row is hidden.
                        if (this.b_Outstanding)
                        {
                            if (aav.aat_Count?.Number_of_outstanding_authorisation_assigns == 0)
                            {
                                g_App.IsVisible = false;
                            }
                        }

                        // The loop's filter already excludes null counts, so the 0 fallbacks are
                        // not reached here.
                        var iAuthsCount = aav.aat_Count != null ? aav.aat_Count.Number_of_authorisations_Assigned : 0;
                        var iOutstandingCount = aav.aat_Count != null ? aav.aat_Count.Number_of_outstanding_authorisation_assigns : 0;

                        g_App.Children.Add(new FontLabel
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Text = iAuthsCount.ToString(),
                            FontFamily = this.DataManager.Options.TextFamilyLight,
                            FontSize = this.DataManager.Options.PrimaryTextSize,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Color.FromHex("A09EB2")
                        }, 2, 0);

                        g_App.Children.Add(new FontLabel
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Text = iOutstandingCount.ToString(),
                            FontFamily = this.DataManager.Options.TextFamilyLight,
                            FontSize = this.DataManager.Options.PrimaryTextSize,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Color.FromHex("A09EB2")
                        }, 3, 0);

                        var lbl_Name = new FontLabel
                        {
                            TextColor = Color.FromHex("3F3D56"),
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = this.DataManager.Options.PrimaryTextSize,
                            FontFamily = this.DataManager.Options.TextFamily,
                            HorizontalTextAlignment = TextAlignment.Start,
                            Margin = new Thickness(0, 10),
                            MaxLines = 2
                        };
                        lbl_Name.Text = aav.Firstname + " " + aav.Surname;
                        g_App.Children.Add(lbl_Name, 1, 0);
                        this.sl_Authorisations.Children.Add(g_App);
                        // A tap flashes the row, pushes the member as a breadcrumb, switches
                        // i_StaffMuid to that member and fetches their data from scratch.
                        g_App.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(x =>
                            {
                                g_App.Opacity = 0.5;
                                g_App.FadeTo(1, 250);
                                // Group id 0 marks the member's top level. The back handler
                                // compares this description with s_StaffName to know when to
                                // return to Root.
                                AuthorisationGroups l_bread = new AuthorisationGroups
                                {
                                    AuthorisationGroupId = 0,
                                    Description = aav.Firstname + " " + aav.Surname
                                };
                                l_Breadcrumbs.Add(l_bread);
                                s_ParentPage.s_StaffName = l_bread.Description;
                                i_StaffMuid = aav.MultiUserId;
                                // Filters are cleared so the previous member's status filters do
                                // not carry over to the new member.
                                l_AuthFilters.Clear();
                                GetHitLinks(true);
                            })
                        });
                    }
                    this.sl_Authorisations.FadeTo(1, 250);
                }
                else
                {
                    // Reached when filtering leaves no members, including when the only ones were
                    // virtual or the signed-in user.
                    lbl_NoStaffAuthorisationsMsg.IsVisible = true;
                }
            });
        }

        /// <summary>
        /// Draws the member's items in one of two modes chosen by b_Outstanding: a flat list of
        /// overdue items, or the contents of group s_ParentGroupId with its subgroups. Both modes
        /// then add the back button and compute statuses.
        /// </summary>
        private void DrawStaffAuthorisations(List<AuthorisationAssignV2> l_AuthorisationsList)
        {
            // Reset before the UI work is queued. GetStatuses reads this list after drawing.
            l_Filteredlist = new List<AuthorisationAssignV2>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (this.b_Outstanding)
                {
                    // The overlay text is set, then replaced by the nested-groups message if the
                    // overlay is showing. The loop polls every 100 ms, and each await frees the UI
                    // thread until the parent page clears the flag.
                    if (this.s_ParentPage.b_LoadingNestedGroups)
                    {
                        this.s_ParentPage.OverlayController.ChangeOverlayText("Loading Checklists");
                        if (this.s_ParentPage.OverlayController.IsOverlayVisible())
                        {
                            this.s_ParentPage.OverlayController.ChangeOverlayText("Loading nested authorisation groups");
                        }
                        while (this.s_ParentPage.b_LoadingNestedGroups)
                        {
                            await Task.Delay(100);
                        }
                    }

                    // Keeps unauthorised items that have a due date before today, or a due date of
                    // today with a due time already reached. For example, an item due today at
                    // 09:30 is kept at 10:00 and left out at 09:00. An item with no due date is
                    // left out.
                    l_AuthorisationsList = l_AuthorisationsList.Where(t => t.AuthorisedDate == null
                                                                            && t.DueDate != null
                                                                            && (((DateTime)t.DueDate).Date < DateTime.Now.Date || (((DateTime)t.DueDate).Date == DateTime.Now.Date
                                                                                && t.DueTime != null && ((DateTime)t.DueDate)
                                                                                            .AddHours(((DateTime)t.DueTime).Hour)
                                                                                            .AddMinutes(((DateTime)t.DueTime).Minute) <= DateTime.Now))).ToList();

                    // When setting 1188 reads "False", NA items are hidden. Because && binds
                    // tighter than ||, an item with ShowNAOption 1 is kept only when NA is null or
                    // 0. Items with any other ShowNAOption are always kept.
                    if (this.DataManager.MultiUser.Generic_Configuration("1188", true) == "False")
                    {
                        l_AuthorisationsList = l_AuthorisationsList.Where(t => t.ShowNAOption != 1 || (t.ShowNAOption == 1 && t.NA == null || (t.NA != null && t.NA == 0))).ToList();
                    }

                    DrawOutstandingChecklists(l_AuthorisationsList);
                }
                else
                {
                    if (this.sl_Authorisations.Children.Count > 0)
                    {
                        this.sl_Authorisations.Children.Clear();
                    }
                    // "Root" maps to group 0. Any other value goes through decimal.Parse, which
                    // throws FormatException on non-numeric text.
                    decimal d_ParentGroupId = s_ParentGroupId == "Root" ? 0 : decimal.Parse(s_ParentGroupId);
                    // Only items directly in the current group are checked. If there are none, a
                    // placeholder is drawn, but PushGroups still runs to add the subgroups.
                    if (l_AuthorisationsList.Where(t => t.AuthorisationGroupID == d_ParentGroupId).ToList().Count > 0)
                    {
                        DrawChecklists(l_AuthorisationsList);
                    }
                    else
                    {
                        StackLayout sl_Blank = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Margin = new Thickness(0, 4),
                        };

                        FontLabel fl_Info = new FontLabel();
                        fl_Info.Text = "No checklist in this group";
                        fl_Info.FontSize = 16;
                        fl_Info.HorizontalOptions = LayoutOptions.Center;
                        var frame = new Frame
                        {
                            BackgroundColor = DataManager.Options.GroupBackgroundColor,
                            HasShadow = false
                        };
                        frame.Content = fl_Info;
                        sl_Blank.Children.Add(frame);

                        this.sl_Authorisations.Children.Add(sl_Blank);
                    }

                    // The wait comes before PushGroups so that subgroups are pushed only after the
                    // parent page has finished loading nested groups.
                    if (this.s_ParentPage.b_LoadingNestedGroups)
                    {
                        this.s_ParentPage.OverlayController.ChangeOverlayText("Loading Checklists");
                        if (this.s_ParentPage.OverlayController.IsOverlayVisible())
                        {
                            this.s_ParentPage.OverlayController.ChangeOverlayText("Loading nested authorisation groups");
                        }
                        while (this.s_ParentPage.b_LoadingNestedGroups)
                        {
                            await Task.Delay(100);
                        }
                    }
                    // The parent page draws the groups into sl_Authorisations, using the current
                    // status filters and member id.
                    this.s_ParentPage.PushGroups(l_AuthorisationsList, d_ParentGroupId, this.sl_Authorisations, l_AuthFilters, i_StaffMuid);
                }

                // Statuses are built from l_Filteredlist after drawing. Status filters that match
                // no current item are dropped here.
                GetStatuses(this.l_Filteredlist);
                this.sl_Authorisations.IsVisible = true;
                // The container is made visible but left at opacity 0.
                this.sl_Authorisations.Opacity = 0;

                // At most one back button is kept in g_Content. Any existing one is removed before a
                // new button labelled with the latest crumb is added.
                if (g_Content.Children.Where(t => t is Button && Grid.GetRow(t) == 0).Count() > 0)
                {
                    // Only a button in row 0 of g_Content is treated as the back button and
                    // replaced.
                    var button = g_Content.Children.FirstOrDefault(t => t is Button && Grid.GetRow(t) == 0);
                    g_Content.Children.Remove(button);
                }
                if (this.l_Breadcrumbs.Count > 0)
                {
                    // The label shows the most recent breadcrumb, such as "<  Jane Doe" at a
                    // member's top level.
                    Button btn_Back = new Button
                    {
                        Text = "<  " + this.l_Breadcrumbs.Last().Description,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Margin = new Thickness(20, 10, 0, 0),
                    };
                    btn_Back.Clicked += (sender, args) =>
                    {
                        // Back steps unwind one level at a time, checking in order: the last
                        // non-blank status filter, then the overdue view, then, at the member's
                        // top level, the staff list flag. The breadcrumb is always popped, so a
                        // tap that only clears a filter still removes a crumb.
                        if (l_AuthFilters.Count > 0 && !string.IsNullOrWhiteSpace(l_AuthFilters[l_AuthFilters.Count - 1]))
                        {
                            l_AuthFilters.RemoveAt(l_AuthFilters.Count - 1);
                        }
                        else if (this.b_Outstanding)
                        {
                            // Clearing overdue mode counts as one back step. The member's group
                            // view is drawn on the next step.
                            this.b_Outstanding = false;
                        }
                        else if (s_ParentGroupId == "Root")
                        {
                            // At the member's top level with no filter and no overdue view, the
                            // tap leaves the member and returns to the team list.
                            this.b_StaffList = true;
                        }
                        this.l_Breadcrumbs.RemoveAt(this.l_Breadcrumbs.Count - 1);

                        // The staff list flag is set in the branch above when nothing else was
                        // left to unwind at the member's top level, and this returns to the team
                        // list.
                        if (this.b_StaffList)
                        {
                            this.b_StaffList = false;
                            this.b_Outstanding = false;
                            // Redraws the team list from the parent page's descendants, passed as
                            // both arguments.
                            s_ParentPage.DrawTeamList(s_ParentPage.l_Descendants, s_ParentPage.l_Descendants);
                            return;
                        }

                        // Returns to the member's top level when at Root, when no crumbs remain,
                        // or when the last crumb is the member's own name crumb.
                        if (s_ParentGroupId == "Root" || (l_Breadcrumbs.Count == 0 || l_Breadcrumbs[l_Breadcrumbs.Count - 1].Description == s_ParentPage.s_StaffName))
                        {
                            s_ParentGroupId = "Root";
                            DrawStaffAuths();
                            return;
                        }

                        // The first button in g_Content is removed before the redraw. The redraw
                        // adds a new back button for the remaining crumb.
                        if (g_Content.Children.Where(t => t is Button).Count() > 0)
                        {
                            var button = g_Content.Children.FirstOrDefault(t => t is Button);
                            g_Content.Children.Remove(button);
                        }
                        if (l_Breadcrumbs.Count > 0)
                        {
                            // The new parent id is read from the remaining last crumb before the
                            // tree call. The parent group is drawn once the tree has come back;
                            // the team list in l_Descendants is left as it is.
                            s_ParentGroupId = l_Breadcrumbs.Last().AuthorisationGroupId.ToString();
                            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_AuthorisationGroup_Tree",
                                                                        new List<Param>
                                                                        {
                                                                         new Param("AuthorisationGroupId", l_Breadcrumbs.Last().AuthorisationGroupId)
                                                                        },
                                ar =>
                                {
                                    List<AuthorisationGroups> l_Groups = this.DataManager.DataAccess.GetDataSet<AuthorisationGroups>(ar);
                                    DrawStaffAuths();
                                });
                        }
                    };
                    g_Content.Children.Add(btn_Back);
                }
                // The spinner and the overlay are both cleared once drawing is queued. The overlay
                // text is reset to "Loading" for its next use.
                this.ai_Loading.IsVisible = false;
                this.ai_Loading.IsRunning = false;

                if (s_ParentPage.OverlayController != null && s_ParentPage.OverlayController.IsOverlayVisible())
                {
                    s_ParentPage.OverlayController.HideOverlay();
                    s_ParentPage.OverlayController.ChangeOverlayText("Loading");
                }
            });
        }


        /// <summary>
        /// Derives a status per assignment and prunes l_AuthFilters to statuses that actually
        /// occur. Status checks run in a fixed order: Not Applicable, Authorised, Awaiting Manager,
        /// Started by comment, Started by evidence, otherwise Not Started.
        /// </summary>
        private void GetStatuses(List<AuthorisationAssignV2> l_Auths)
        {
            var dict = new System.Collections.Generic.Dictionary<int, string>();

            foreach (AuthorisationAssignV2 aav in l_Auths)
            {
                // Items with AuthorisationAssignId 0 get no status and take no part in the filter
                // pruning.
                if (aav.AuthorisationAssignId != 0)
                {
                    var s_Status = "Not Started";
                    var comments = s_ParentPage.l_StaffAuthComments.Count(c => c.AuthorisationAssignId == aav.AuthorisationAssignId);

                    // NA wins over everything else, even over an authorised date, once
                    // ShowNAOption is set and NA is 1.
                    if (aav.ShowNAOption != null && aav.NA == 1)
                    {

                        s_Status = "Not Applicable";
                    }

                    else if (aav.AuthorisedDate != null)
                    {
                        s_Status = "Authorised";
                    }
                    else
                    {
                        if (aav.SelfAuthDate != null)
                        {
                            s_Status = "Awaiting Manager";
                        }
                        else if (comments > 0)
                        {
                            s_Status = "Started";
                        }
                        else
                        {
                            // Evidence counts only when it was created by the assignee (Create_Id
                            // equals the item's MultiUserId) and is linked to this assignment.
                            var evidence = s_ParentPage.l_StaffAuthEvidence.Count(c => c.Create_Id == aav.MultiUserId && c.Object_Id == aav.AuthorisationAssignId);

                            if (evidence > 0)
                            {
                                s_Status = "Started";
                            }
                        }
                    }

                    // Dictionary.Add throws ArgumentException if two items share an
                    // AuthorisationAssignId.
                    dict.Add(aav.AuthorisationAssignId, s_Status);
                }
            }

            // AsEnumerable makes Reverse resolve to the LINQ method, which buffers the items
            // first, so removing from l_AuthFilters inside the loop is allowed. For example, with
            // filters "Authorised" and "Started" and only Started and Not Started items present,
            // "Authorised" is removed. A blank filter never matches a status, so it is removed
            // too.
            foreach ( var item in l_AuthFilters.AsEnumerable().Reverse())
            {
                if (!dict.ContainsValue(item))
                {
                    l_AuthFilters.Remove(item);
                }
            }
        }
    }
}
