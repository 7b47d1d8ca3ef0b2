/*
 * Builds the filter overlay for the authorisations page and runs a few chains of asynchronous data
 * loads. DrawFilterList lays a scrollable panel over the whole main grid. The panel holds a "Show
 * All" row and one checkbox row per status, and each checkbox is wired to cb_StateChanged. That
 * handler keeps the rows consistent and records the selection in b_Outstanding in staff list mode,
 * or in l_AuthFilters for authorisation items. Closing the panel removes it and redraws the list,
 * so the chosen filters only take effect then. The remaining methods chain stored-procedure calls:
 * each completion callback stores its result and then starts the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthsV2StaffList : MenuContainerPage
    {
        /// <summary>
        /// Builds the filter panel from the current filter state, so reopening it shows the
        /// checkboxes as they were last left.
        /// </summary>
        private void DrawFilterList()
        {
            try
            {
                // The overlay is attached to the grid that contains g_Filters, so g_Filters must
                // already sit inside a Grid; a failed cast lands in the catch below.
                Grid g_Main = (Grid)g_Filters.Parent;
                ScrollView sv_FilterScreen = new ScrollView();
                // Row 0 (60 high) holds the title and the close button in the same cell, aligned
                // start and end; the status list is added to the grid further down.
                sv_FilterScreen.Content = new Grid()
                        {
                            Margin = 10,
                            RowDefinitions =
                    {
                        new RowDefinition{ Height = 60},
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto)},
                    },
                            BackgroundColor = Color.White,
                            Children =
                    {
                        //Top Header Bar
                        new FontLabel{ Text = "Filters", TextColor = DataManager.Options.DarkText, FontSize = DataManager.Options.LargeTextSize,
                            FontFamily = DataManager.Options.TextFamilyBold, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Start},

                        //Close Filters Button
                        new Frame {HeightRequest = 40, WidthRequest = 40, IsClippedToBounds = true, BackgroundColor = Color.LightGray, Padding = 0, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 10, 10 ,10), AutomationId = "ath_Stf_CloseFilters",
                            Content = new Grid {
                                Children = {
                                    new CachedImageExtended{ Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png"), HorizontalOptions = LayoutOptions.Fill,
                                        VerticalOptions = LayoutOptions.Fill, DownsampleToViewSize = true, HeightRequest = 30, Margin = 10},
                                    new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent}
                                }
                            },
                            GestureRecognizers = {
                                new TapGestureRecognizer{ Command = new Command(()=> { CloseFilterScreen(sv_FilterScreen, g_Main); }) }
                            }
                        }
                    }
                        };

                //Status Headers
                StackLayout sl_Status = new StackLayout {
                            Children={
                                new FontLabel{ Text = "Status", TextColor = DataManager.Options.DarkText, FontSize = DataManager.Options.SecondaryTextSize,
                                FontFamily = DataManager.Options.TextFamilyBold, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Start, Margin=new Thickness(5, 10)},

                                //All Filter
                                new Grid{
                                    ClassId = "All",
                                    ColumnDefinitions = {
                                    new ColumnDefinition { Width = new GridLength(50) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                    },
                                    Children = {
                                        new Checkbox { ClassId = "All", IsChecked = b_StaffList ? !b_Outstanding : l_AuthFilters.Count == 0, VerticalOptions = LayoutOptions.Center,
                                            WidthRequest = 40, HeightRequest = 40, Margin = new Thickness(0, 0, 0, 0), AutomationId = "ath_Stf_FilterAll" },
                                        { new FontLabel { Text = b_StaffList ? "All Team Members" : "Show All", TextColor = DataManager.Options.DarkText, FontSize = DataManager.Options.PrimaryTextSize,
                                            FontFamily = DataManager.Options.TextFamilyLight, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(20, 0, 0, 0)}, 1, 0 }
                                    }
                                }
                            }
                        };
                ((Checkbox)((Grid)sl_Status.Children[1]).Children[0]).OnCheckChanged += cb_StateChanged;

                if (!g_Main.Children.Contains(sv_FilterScreen))
                {
                    // EditedStatuses is rebuilt on each draw and lists each distinct status once,
                    // in the order first met; one checkbox row is drawn per entry.
                    EditedStatuses = new List<string>();
                    //Get rid of the status filters we don't need for this page - we're removing remaining checkboes so screen is ready to go again but not showing old
                    //statuses we may no longer use...
                    foreach (Grid grd in sl_Status.Children.Where(w => w is Grid && w.ClassId != "All"))
                    {
                        sl_Status.Children.Remove(grd);
                    }
                    // Staff list mode gets a single fixed status row, whose checkbox mirrors
                    // b_Outstanding rather than l_AuthFilters.
                    if (b_StaffList)
                    {
                        EditedStatuses.Add("Team Members with Outstanding Checklist Items");
                    }
                    else
                    {
                        List<AuthorisationAssignV2> l_StaffTabItems = new List<AuthorisationAssignV2>();
                        // Only assignments belonging to the staff member identified by i_StaffMuid
                        // are considered.
                        l_StaffTabItems = l_DescendantAssigns.Where(w => w.MultiUserId == i_StaffMuid).ToList();
                        // Walks the rows already drawn in sl_Authorisations and matches each row's
                        // ClassId against the assignment id as a string, so only statuses of items
                        // actually on screen get a filter row.
                        foreach (Grid g in sl_Authorisations.Children.Where(w => w is Grid))
                        {
                            AuthorisationAssignV2 aav = l_StaffTabItems.FirstOrDefault(f => f.AuthorisationAssignId.ToString() == g.ClassId);
                            if (aav != null)
                            {
                                // Status is chosen by priority, first match wins: Not Applicable,
                                // Authorised, Awaiting Manager, Started, else Not Started. An item
                                // with both AuthorisedDate and SelfAuthDate is "Authorised"; one
                                // with no dates but a comment, or evidence created by the assigned
                                // user for that assignment, is "Started".
                                string s_Status = "Not Started";
                                int count = s_ParentPage.l_StaffAuthComments.Count(c => c.AuthorisationAssignId == aav.AuthorisationAssignId);
                                // Not Applicable needs ShowNAOption to hold any value at all, plus
                                // NA equal to 1.
                                if (aav.ShowNAOption.HasValue && aav.NA.HasValue && aav.NA.Value == 1) { s_Status = "Not Applicable"; }
                                else if (aav.AuthorisedDate.HasValue) { s_Status = "Authorised"; }
                                else if (aav.SelfAuthDate.HasValue) { s_Status = "Awaiting Manager"; }
                                else if (count > 0 || s_ParentPage.l_StaffAuthEvidence.Count(c => c.Create_Id == aav.MultiUserId && c.Object_Id == aav.AuthorisationAssignId) > 0) { s_Status = "Started"; }
                                // Skips statuses already listed, so ten authorised items still
                                // give one "Authorised" row.
                                if (!EditedStatuses.Contains(s_Status)) { EditedStatuses.Add(s_Status); }
                            }
                        }
                    }
                    // Each row's label is placed in column 1 and its checkbox falls into column 0,
                    // but the checkbox is second in Children, hence Children[1]. The row sits at
                    // sl_Status index i + 2, because the "Status" heading and the All row come
                    // first.
                    for (int i = 0; i < EditedStatuses.Count; i++)
                    {
                        // The status is copied to a local before it is used in the row's
                        // initialisers.
                        string s_CurrentStatus = EditedStatuses[i];
                        //Filter will be built in foreach depending on user attributes
                        sl_Status.Children.Add(new Grid
                        {
                            ClassId = s_CurrentStatus,
                            ColumnDefinitions = {
                                    new ColumnDefinition { Width = new GridLength(50) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                    },
                            Children = {
                                        { new FontLabel { Text = s_CurrentStatus, TextColor = DataManager.Options.DarkText, FontSize = DataManager.Options.PrimaryTextSize,
                                            FontFamily = DataManager.Options.TextFamilyLight, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center,
                                            HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(20, 0, 0, 0)}, 1, 0 },
                                        new Checkbox { IsChecked = b_StaffList ? b_Outstanding : l_AuthFilters.Contains(s_CurrentStatus), ClassId = s_CurrentStatus, VerticalOptions = LayoutOptions.Center,
                                            WidthRequest = 40, HeightRequest = 40, Margin = new Thickness(0, 0, 0, 0), AutomationId = "ath_Stf_Filter " + s_CurrentStatus}
                                    }
                        });
                        ((Checkbox)((Grid)sl_Status.Children[i + 2]).Children[1]).OnCheckChanged += cb_StateChanged;
                    }
                    ((Grid)sv_FilterScreen.Content).Children.Add(sl_Status, 0, 2);
                    // The panel spans every row of g_Main within column 0, so it covers the page
                    // content.
                    g_Main.Children.Add(sv_FilterScreen, 0, 1, 0, g_Main.RowDefinitions.Count);
                }
            }
            catch (Exception e)
            {
                // Any failure while building goes to the shared fault handler.
                DataManager.GenericFaultHandling(e);
            }
        }
        /// <summary>
        /// Closing both removes the panel and redraws, which is where the filter selection is
        /// applied.
        /// </summary>
        private void CloseFilterScreen (ScrollView fr_Filters, Grid g_Main)
        {
            if (g_Main.Children.Contains(fr_Filters)) { g_Main.Children.Remove(fr_Filters); }
            // The staff list redraws from the parent page's descendants using b_Outstanding;
            // otherwise GetHitLinks(false) rebuilds the authorisation items.
            if (b_StaffList) { DrawStaffList(s_ParentPage.l_Descendants); }
            else { GetHitLinks(false); }
        }
        /// <summary>
        /// Keeps the All row and the status rows consistent whenever a checkbox changes, and stores
        /// the result in b_Outstanding or l_AuthFilters.
        /// </summary>
        private void cb_StateChanged(object sender, EventArgs e)
        {
            Checkbox cb_Sender = (Checkbox)sender;
            // Assumes the sender sits directly in a row Grid that sits in the status StackLayout,
            // which is how DrawFilterList builds them.
            Grid g_Parent = (Grid)cb_Sender.Parent;
            StackLayout sl_Holder = (StackLayout)g_Parent.Parent;
            // The All row carries ClassId "All"; every other row's ClassId is its status text,
            // which is also the value stored in l_AuthFilters.
            if(cb_Sender.ClassId == "All")
            {
                if (cb_Sender.IsChecked)
                {
                    // Picks each row's checkbox while skipping its label. A row without a checkbox
                    // yields null, which the next line guards against.
                    foreach (Checkbox cb in sl_Holder.Children.Where(w => w is Grid && w.ClassId != g_Parent.ClassId).Select(s => (Checkbox)((Grid)s).Children.FirstOrDefault(f => f is Checkbox)))
                    {
                        if (cb != null) { cb.IsChecked = false; }
                    }
                    //Reset filters list - the staff screen uses the outstanding flag instead...
                    if(!b_StaffList) { l_AuthFilters.Clear(); }
                }
                // In staff mode, checking All means "show everyone" and unchecking it means
                // outstanding only.
                if(b_StaffList) { b_Outstanding = !cb_Sender.IsChecked; }
            }
            else
            {
                // Staff mode has only the single outstanding row besides All.
                if(b_StaffList)
                {
                    //Uncheck show all filter and toggle the outstanding flag...
                    foreach (Checkbox cb in sl_Holder.Children.Where(w => w is Grid && w.ClassId == "All").Select(s => (Checkbox)((Grid)s).Children.FirstOrDefault(f => f is Checkbox)))
                    {
                        if (cb != null) { cb.IsChecked = false; }
                    }
                    // Only ever sets the flag to true here. Unchecking the outstanding row leaves
                    // All unchecked too, so the guard at the end re-checks it.
                    if(cb_Sender.IsChecked) { b_Outstanding = true; }
                }
                else
                {
                    // Unchecking a status narrows the filter list for authorisation items.
                    if (!cb_Sender.IsChecked)
                    {
                        foreach (Checkbox cb in sl_Holder.Children.Where(w => w is Grid && w.ClassId == "All").Select(s => (Checkbox)((Grid)s).Children.FirstOrDefault(f => f is Checkbox)))
                        {
                            if (cb != null) { cb.IsChecked = false; }
                        }

                        //Do the uncheck list stuff
                        if (l_AuthFilters == null)
                        {
                            //If no filters yet, read current filters as checked for all but this one...
                            foreach (Checkbox cb in sl_Holder.Children.Where(w => w is Grid && w.ClassId != "All" && w.ClassId != cb_Sender.ClassId).Select(s => (Checkbox)((Grid)s).Children.FirstOrDefault(f => f is Checkbox)))
                            {
                                // While l_AuthFilters is still null, it is seeded from the other
                                // status rows that are still checked. For example, with Authorised
                                // and Started checked, unchecking Started leaves ["Authorised"].
                                if (cb != null && cb.IsChecked)
                                {
                                    // The list is created on the first checked row found, so it
                                    // stays null if no other row is checked.
                                    if (l_AuthFilters == null) { l_AuthFilters = new List<string> { cb.ClassId }; }
                                    else { l_AuthFilters.Add(cb.ClassId); }
                                }
                            }
                        }
                        else
                        {
                            //Otherwise remove status from list
                            l_AuthFilters.Remove(cb_Sender.ClassId);
                        }

                    }
                    else
                    {
                        //Uncheck show all and add item to list of checked items
                        foreach (Checkbox cb in sl_Holder.Children.Where(w => w is Grid && w.ClassId == "All").Select(s => (Checkbox)((Grid)s).Children.FirstOrDefault(f => f is Checkbox)))
                        {
                            if (cb != null) { cb.IsChecked = false; }
                        }
                        // Checking a status adds its text to the active filters.
                        l_AuthFilters.Add(cb_Sender.ClassId);
                    }
                }
                
            }
            // Guard so the panel never ends with zero checkboxes ticked across all rows, All
            // included.
            bool Unchecked = true;
            foreach (Checkbox cb in sl_Holder.Children.Where(w => w is Grid).Select(s => (Checkbox)((Grid)s).Children.FirstOrDefault(f => f is Checkbox)))
            {
                if(cb != null && cb.IsChecked) { Unchecked = false; break; }
            }
            // For example, unchecking the only checked row re-checks it straight away.
            if(Unchecked) { cb_Sender.IsChecked = true; }
        }
        /// <summary>
        /// Passes the device width to the navigation buttons so they can scroll the current button
        /// into view.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // Does nothing unless the first child of the page's content grid is the navigation
            // button bar.
            if (((Grid)Content).Children[0] is AuthorisationsNavButtons)
            {
                ((AuthorisationsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }
        /// <summary>
        /// First step of a chain: authorisation groups, then authorisations, then the configuration
        /// rows stored in l_ManagerOnlyAuths.
        /// </summary>
        private void GetAuthorisationGroupsCompleted(IAsyncResult result)
        {
            try
            {
                // The groups are stored before the next call starts, so they are in place by the
                // time later callbacks run.
                DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(result);
                //Get Authorisations for Multi User
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsByMultiId", new List<Param>
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                }, GetAuthorisationsCompleted);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }
        private void GetAuthorisationsCompleted(IAsyncResult result)
        {
            try
            {
                // Authorisations are stored on DataManager, and the chain moves on to a
                // configuration lookup.
                DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result);
                // Selects configuration rows by table id, key id and value "1"; the result is
                // passed to GetManagerOnlyAuthsCompleted.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Configuration", new List<Param>
                        {
                            new Param("Id", null),
                            new Param("Generic_Configuration_Table_Id", 14),
                            new Param("Generic_Configuration_Key_Id", 273),
                            new Param("Parent_Id", null),
                            new Param("Value", "1")
                        }, GetManagerOnlyAuthsCompleted);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }
        private void GetManagerOnlyAuthsCompleted(IAsyncResult result)
        {
            try
            {
                // Last step of the chain; nothing further is started.
                l_ManagerOnlyAuths = DataManager.DataAccess.GetList<Generic_Configuration>(result);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }
        private void GetStaffCounts()
        {
            try
            {
                // Requests counts for the current user; the lambda handles the result, then moves
                // on to the excluded-groups lookup.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Authorisation_Tool_Counts", new List<Param>
                        {
                            new Param("User_Id", DataManager.MultiUser.MultiUserId),
                            new Param("User_Table_Id", 2)
                        }, res =>
                        {
                            try
                            {
                                l_OutstandingDescendants = DataManager.DataAccess.GetList<AuthorisationAssignToolCount>(res, true);
                                // CheckForExcludedGroups has no try of its own, so a failure
                                // starting that call is caught just below.
                                CheckForExcludedGroups();
                            }
                            catch (Exception ex)
                            {
                                // Stops the loading indicator on the main thread, because this
                                // callback runs outside the calling method.
                                Device.BeginInvokeOnMainThread(() => { ai_Loading.IsVisible = false; ai_Loading.IsRunning = false; });
                                DataManager.GenericFaultHandling(ex);
                            }
                        });
            }
            catch (Exception e)
            {
                // Only catches failures raised while starting the call; errors in the callback are
                // handled inside the lambda.
                DataManager.GenericFaultHandling(e);
            }
        }
        /// <summary>
        /// Next step after the counts: looks up configuration rows by table id, key id and value
        /// "1" and passes them to AddExcludedGroups.
        /// </summary>
        private void CheckForExcludedGroups()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Configuration", new List<Param>
                        {
                            new Param("Id", null),
                            new Param("Generic_Configuration_Table_Id", 44),
                            new Param("Generic_Configuration_Key_Id", 946),
                            new Param("Parent_Id", null),
                            new Param("Value", "1")
                        }, AddExcludedGroups);
        }
    }
}
