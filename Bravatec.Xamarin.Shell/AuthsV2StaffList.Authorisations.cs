/*
 * Builds one level of a staff member's authorisation tree from a list of assignments. The level is
 * set by s_ParentGroupId, which is either "Root" or a group id. Folder placeholders and checklist
 * items go into the shared l_Filteredlist, which is then sorted and drawn into sl_Authorisations
 * under breadcrumbs and "Folders"/"Checklist" headings. When the multi-level config holds
 * "PendingAuthorisations", a Tick all button is added to g_Content that authorises, or undoes,
 * every pending item of one group through a stored procedure. Fields such as i_TickAllAuthGroupId,
 * i_FoldersInRoot and the button in row 1 of g_Content carry over between calls.
 */
using Bravatec.Xamarin.Core;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthsV2StaffList
    {

        /// <summary>
        /// Always returns false. The list starts hidden at opacity 0 and is faded in once every row
        /// has been added.
        /// </summary>
        private async Task<bool> GetAuthorisations(List<AuthorisationAssignV2> l_AuthorisationsList)
        {
            b_StaffList = false;
            var bHasFolders = false;
            var bHasItems = false;
            sl_Authorisations.Children.Clear();
            sl_Authorisations.Opacity = 0;

            // remove the Tick all button of the level drawn before
            if (g_Content.Children.Where(a => a is Button && Grid.GetRow(a) == 1).Count() > 0) g_Content.Children.Remove(g_Content.Children.FirstOrDefault(a => a is Button && Grid.GetRow(a) == 1));

            // l_Filteredlist is not cleared here, so the duplicate checks below also match entries
            // already in it.
            if (this.s_ParentGroupId == "Root")
            {
                foreach (var av in l_AuthorisationsList)
                {
                    // A group id matched by exactly one group adds the assignment itself, at most
                    // once per group id.
                    if (DataManager.l_MultiAuthGroups.Count(a => a.AuthorisationGroupId == av.AuthorisationGroupID) == 1)

                    {
                        if (l_Filteredlist.Count(a => a.AuthorisationGroupID == av.AuthorisationGroupID) == 0)
                        {
                            l_Filteredlist.Add(av);

                        }

                    }
                    else
                    {
                        //traverse to top level 
                        var ag_Root = DataManager.l_MultiAuthGroups.FirstOrDefault(a => a.AuthorisationGroupId == av.AuthorisationGroupID);
                        if (ag_Root != null)
                        {
                            // Follows ParentGroupId up to the top group, where ParentGroupId is 0.
                            // Single expects exactly one group per parent id. An id matched by no
                            // group makes FirstOrDefault return null, and that assignment is
                            // skipped.
                            while (ag_Root.ParentGroupId != 0)
                            {
                                ag_Root = DataManager.l_MultiAuthGroups.Single(a => a.AuthorisationGroupId == ag_Root.ParentGroupId);
                            }

                            if (l_Filteredlist.Count(a => a.AuthorisationGroupID == ag_Root.AuthorisationGroupId) == 0)
                            {
                                // Folder placeholders have AuthorisationAssignId 0 and take their
                                // name and display order from the top group, not from the
                                // assignment.
                                l_Filteredlist.Add(new AuthorisationAssignV2
                                {
                                    AuthorisationAssignId = 0,
                                    AuthorisationGroupID = int.Parse(ag_Root.AuthorisationGroupId.ToString()),
                                    AuthorisationGroup = ag_Root.Description,
                                    MultiUserId = av.MultiUserId,
                                    GroupDisplayOrder = ag_Root.DisplayOrder
                                });
                            }
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // Picks the child groups of the current level by comparing ParentGroupId as a
                    // string with s_ParentGroupId.
                    var l_Groups = DataManager.l_MultiAuthGroups.Where(w => w.ParentGroupId.ToString() == s_ParentGroupId);
                    foreach (var ag in l_Groups)
                    {
                        if (l_Filteredlist.Count(a => a.AuthorisationGroupID == ag.AuthorisationGroupId) == 0)
                        {
                            // A child group becomes a folder if any assignment belongs to it or if
                            // it has child groups of its own. If l_AuthorisationsList is empty,
                            // the [0] index below throws, and the catch ends the loop with no
                            // folders added.
                            if (l_AuthorisationsList.Count(a => a.AuthorisationGroupID == ag.AuthorisationGroupId) > 0 || DataManager.l_MultiAuthGroups.Count(a => a.ParentGroupId == ag.AuthorisationGroupId) > 0) // to show empty folders for manager team list view
                            {
                                l_Filteredlist.Add(new AuthorisationAssignV2
                                {
                                    AuthorisationAssignId = 0,
                                    AuthorisationGroupID = Convert.ToInt32(ag.AuthorisationGroupId),
                                    AuthorisationGroup = ag.Description,
                                    GroupDisplayOrder = ag.DisplayOrder,
                                    MultiUserId = l_AuthorisationsList[0].MultiUserId
                                });
                            }
                        }
                    }
                }
                catch (Exception cp) { cp.ToString(); }

                try
                {
                    foreach (var av in l_AuthorisationsList)
                    {
                        // Assignments of the current group are added as they are, with no
                        // duplicate check, and are drawn as checklist items.
                        if (av.AuthorisationGroupID.ToString() == this.s_ParentGroupId)
                        {
                            l_Filteredlist.Add(av);
                        }
                        else
                        {
                            // An assignment in any other group matched exactly once adds one
                            // folder entry for that group. The entry keeps the assignment's group
                            // name and uses the group's DisplayOrder.
                            if (DataManager.l_MultiAuthGroups.Count(a => a.AuthorisationGroupId == av.AuthorisationGroupID) == 1)
                            {
                                var ag_Group = DataManager.l_MultiAuthGroups.FirstOrDefault(a => a.AuthorisationGroupId == av.AuthorisationGroupID);

                                if (ag_Group != null)
                                {
                                    if (l_Filteredlist.Count(a => a.AuthorisationGroupID == av.AuthorisationGroupID) == 0)
                                    {
                                        l_Filteredlist.Add(new AuthorisationAssignV2
                                        {
                                            AuthorisationAssignId = 0,
                                            AuthorisationGroupID = av.AuthorisationGroupID,
                                            AuthorisationGroup = av.AuthorisationGroup,
                                            GroupDisplayOrder = ag_Group.DisplayOrder,
                                            MultiUserId = av.MultiUserId
                                        });
                                    }
                                }
                            }


                        }
                    }
                }
                catch (Exception cw)
                {
                    cw.ToString();
                }
            }

            // Iterates over a ToList snapshot so the list can be changed during the loop. Each
            // entry flagged bRemove is moved to the end, and the stable OrderBy below keeps them
            // last among entries with equal sort keys.
            foreach (var av in l_Filteredlist.ToList().Where(w => w.bRemove))
            {
                l_Filteredlist.Remove(av);
                l_Filteredlist.Insert(l_Filteredlist.Count(), av);
            }
            if (s_ParentGroupId == "Root")
            {
                // Counts all root-level entries, which here are the top-level folders and any
                // assignments added as they are.
                i_FoldersInRoot = l_Filteredlist.Count();
            }



            // Breadcrumbs are always the first child, placed before any heading or row.
            sl_Authorisations.Children.Add(DrawBreadCrumbs(l_AuthorisationsList, sl_Authorisations));

            // Entries with both AuthorisationId and group id 0 get a display order one past the
            // current maximum while any entry still has none. With orders 2 and 4 and two such
            // entries, the first gets 5, and the max is recomputed, so the second gets 6.
            foreach (var Auth in l_Filteredlist.Where(w => w.AuthorisationId == 0 && w.AuthorisationGroupID == 0))
            {

                if (l_Filteredlist.Any(w => w.AuthDisplayOrder == null))
                {
                    Auth.AuthDisplayOrder = l_Filteredlist.Where(w => w.AuthDisplayOrder != null).Max(m => m.AuthDisplayOrder).Value + 1;
                }
            }
            GetStatuses(l_Filteredlist);
            // False sorts before true. Entries outside the "Additional Authorisations" group come
            // first, then entries with a non-zero group id, then the rest by GroupDisplayOrder.
            // For example, group 0 with order 1 follows group 7 with order 3.
            foreach (var av in l_Filteredlist.OrderBy(w => w.AuthorisationGroup == "Additional Authorisations").ThenBy(a => a.AuthorisationGroupID == 0).ThenBy(a => a.GroupDisplayOrder))
            {
                // The "Folders" heading is added once, before the first folder entry, and at Root
                // every entry counts as a folder.
                if (av.AuthorisationId == 0 || s_ParentGroupId == "Root")
                {
                    if (!bHasFolders)
                    {
                        var l_FolderLabel = new FontLabel { Text = "Folders", FontSize = DataManager.Options.LargeTextSize, Margin = new Thickness(20, 15), FontFamily = DataManager.Options.TextFamilyBold, TextColor = Color.FromHex("3F3D56") };
                        sl_Authorisations.Children.Add(l_FolderLabel);
                        bHasFolders = true;
                        // Zero is the group the Tick all check uses when this level shows only
                        // folders. The first checklist item replaces it below.
                        i_TickAllAuthGroupId = 0;
                    }
                }


                // Outside Root, the first checklist item adds the "Checklist" label and a column
                // header just once. Its group becomes the one the Tick all button acts on.
                if (av.AuthorisationId > 0 && !bHasItems && s_ParentGroupId != "Root") //add labels for checklists
                {
                    var g = new Grid();
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                    var l_FolderLabel = new FontLabel { Text = "Checklist", FontSize = DataManager.Options.LargeTextSize, Margin = new Thickness(20, 15), FontFamily = DataManager.Options.TextFamilyBold, TextColor = Color.FromHex("3F3D56") };
                    g.Children.Add(l_FolderLabel);
                    sl_Authorisations.Children.Add(g);

                    bHasItems = true;
                    i_TickAllAuthGroupId = av.AuthorisationGroupID;
                    // The header uses the same three columns as the item rows: description,
                    // attachments and comment.
                    var gHeader = new Grid { BackgroundColor = Color.White };
                    gHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
                    var gCols = gHeader.ColumnDefinitions;
                    gCols.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    // A width of 0 collapses the second column (attachments) when the view is not
                    // multi-resource, so the comment icon in the third keeps its place.
                    gCols.Add(new ColumnDefinition { Width = new GridLength(s_ParentPage.b_MultiViewResource ? 50 : 0) }); // multiresource
                    gCols.Add(new ColumnDefinition { Width = new GridLength(50) });

                    // Added without a position, so it lands in column 0 of row 0.
                    gHeader.Children.Add(new FontLabel { Text = "Description", TextColor = Color.FromHex("A09EB2"), FontFamily = DataManager.Options.TextFamilyBold, FontSize = DataManager.Options.PrimaryTextSize, Margin = new Thickness(60, 0, 60, 0), VerticalTextAlignment = TextAlignment.Center });
                    if (s_ParentPage.b_MultiViewResource) gHeader.Children.Add(new SvgCachedImage { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_attach.svg"), Margin = new Thickness(5, 5), DownsampleToViewSize = true, HeightRequest = 25, WidthRequest = 25 }, 1, 0);
                    gHeader.Children.Add(new SvgCachedImage { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_comment.svg"), Margin = new Thickness(5, 5), DownsampleToViewSize = true, HeightRequest = 25, WidthRequest = 25 }, 2, 0);
                    sl_Authorisations.Children.Add(gHeader);
                }


                //add folders
                var gMain = DrawAuthRow(av, l_AuthorisationsList); //returns a grid
                sl_Authorisations.Children.Add(gMain);
            }
            sl_Authorisations.Children.Add(new BoxView { HeightRequest = 50, Color = Color.Transparent }); // add white space for add button
            //for single level > one tick all button
            if (DataManager.MultiUser.GenericConfigMultiLevel.Count(w => w.Config == "PendingAuthorisations") > 0)
            {
                //only display if there is something to tick
                if (l_AuthorisationsList.Count(a => a.AuthorisationGroupID == i_TickAllAuthGroupId && a.AuthorisedDate == null
                                               && ((a.SelfAuthDate != null || a.Manager_Only == true) && (a.NA == null || a.NA.Value != 1))) > 0)
                {
                    AuthoriseGroupText = true;
                    // ClassId stores the group id on the button, so the click handler reads the
                    // group from the button itself rather than from i_TickAllAuthGroupId. That
                    // field changes each time another level is drawn.
                    var bAdd = new Button { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = DataManager.Options.ButtonText, Text = "Tick all", FontFamily = DataManager.Options.TextFamily, BackgroundColor = DataManager.Options.ButtonBackground, Margin = new Thickness(5), ClassId = i_TickAllAuthGroupId.ToString(), FontSize = 14 };
                    // Row 1 of g_Content is where the start of this method finds and removes the
                    // previous level's button before drawing.
                    g_Content.Children.Add(bAdd, 0, 1);
                    bAdd.Clicked += (sender, e) =>
                    {
                        // The button text holds the mode. "Tick all" authorises pending items, and
                        // "Undo" reverts the items flagged SignedOffTickAll.
                        var b = (Button)sender;
                        var i_GroupId = 0;
                        int.TryParse(b.ClassId, out i_GroupId);
                        // Pending means self-authorised or manager-only, and not yet authorised.
                        // In Undo mode, items flagged SignedOffTickAll are included as well.
                        var l_GroupAssigns = l_AuthorisationsList.Where(w => w.AuthorisationGroupID == i_GroupId && (((w.SelfAuthDate != null || w.Manager_Only == true) && w.AuthorisedDate == null) || (b.Text == "Undo" && w.SignedOffTickAll == true))).ToList();
                        var l_AssignIds = new List<int>();
                        var b_Unauthorise = false;
                        if (b.Text == "Undo")
                        {
                            l_AssignIds = l_GroupAssigns.Where(w => w.SignedOffTickAll == true).Select(s => s.AuthorisationAssignId).ToList();
                            b_Unauthorise = true;
                        }
                        else
                        {
                            l_AssignIds = l_GroupAssigns.Where(w => w.AuthorisedDate == null).Select(s => s.AuthorisationAssignId).ToList(); //dont resend unauth
                        }

                        // The text flips before the call completes, so the next click does the
                        // opposite action.
                        b.Text = b_Unauthorise ? "Tick all" : "Undo";

                        // The overlay is shown only if it is not already visible, so a visible
                        // overlay keeps its current text.
                        if (s_ParentPage.OverlayController != null)
                        {
                            if (!s_ParentPage.OverlayController.IsOverlayVisible())
                            {
                                s_ParentPage.OverlayController.ChangeOverlayText((b_Unauthorise ? "Una" : "A") + "uthorising all in this Group");
                                s_ParentPage.OverlayController.ShowOverlay();
                            }
                        }



                        // Sends the ids as an idlist together with the manager's id and the undo
                        // flag. The last argument is the callback, which hands the group's
                        // assignments, the flag and the number of ids sent to AuthorisedTickGroup.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ManagerAuthorisation_Multiple", new List<Param> {
                    new Param("AuthorisationAssignIds", "idlist", l_AssignIds.Select(s => s).ToArray(),"Input"),
                    new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("Unauthorise", b_Unauthorise) },
                            async ar => await AuthorisedTickGroup(l_GroupAssigns, b_Unauthorise, l_AssignIds.Count()));
                    };
                }
                else
                {
                    // With nothing to tick, any "delete" child is removed from g_Content.
                    if (g_Content.Children.Where(a => a.ClassId == "delete").Count() > 0) g_Content.Children.Remove(g_Content.Children.FirstOrDefault(a => a.ClassId == "delete"));
                }
            }
            // The filter bar is shown only when this level has checklist items.
            g_Filters.IsVisible = bHasItems;
            // Not awaited, so the method goes on while the fade runs.
            sl_Authorisations.FadeTo(1, 250);
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
            // Resets the navigation flag once the level is fully built, so another navigation can
            // start.
            isNavigating = false;
            s_ParentPage.OverlayController.HideOverlay();
            return false;
        }
    }
}
