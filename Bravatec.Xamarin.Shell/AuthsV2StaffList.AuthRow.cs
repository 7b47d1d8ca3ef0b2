/*
 * Builds one tappable row for the staff authorisation list. At the root level, or for an entry
 * whose AuthorisationId is 0, the row is a group header: it counts outstanding authorisations
 * through that group and every nested group beneath it, and shows a badge or a tick plus an arrow.
 * Any other entry becomes an item row with a status dot, resource and comment counts, and a
 * checkbox wired to ManagerAuthToggled. The rows share page state such as s_ParentGroupId,
 * l_AuthFilters, isNavigating and dt_DataCall. A tap either drills into the group through
 * breadcrumbs and GetHitLinks, or pushes AuthV2Single for the item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using CircleImage = ImageCircle.Forms.Plugin.Abstractions.CircleImage;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthsV2StaffList : MenuContainerPage
    {
        /// <summary>
        /// Builds the grid for one assignment; l_AuthorisationsList supplies the entries counted
        /// for group badges and is passed on to the single-item page.
        /// </summary>
        private Grid DrawAuthRow(AuthorisationAssignV2 aav, List<AuthorisationAssignV2> l_AuthorisationsList)
        {
            // Group rows start visible; item rows start hidden and become visible only when they
            // pass the status filter further down.
            Grid g_App = new Grid
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 10,
                ClassId = aav.AuthorisationAssignId.ToString(),
                IsVisible = s_ParentGroupId == "Root" || aav.AuthorisationId == 0,
                Padding = 0,
                RowSpacing = 0,
            };
            // Children are placed with row span 0..2, so they cover both the fixed 60-unit row and
            // the auto row.
            g_App.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            g_App.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // This same condition (root level or AuthorisationId 0) separates group rows from item
            // rows throughout the method.
            if (s_ParentGroupId == "Root" || aav.AuthorisationId == 0)
            {
                // The "AG" prefix keeps group ClassIds distinct from item rows, whose ClassId is
                // the bare assignment id.
                g_App.ClassId = "AG" + aav.AuthorisationGroupID.ToString();
                g_App.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(10, GridUnitType.Absolute)});
                g_App.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
                g_App.AutomationId = "ath_Stf_Group";
            }
            else
            {
                g_App.Padding = new Thickness(0, 5);
                // Shown only when b_MultiViewResource is on; counts resource configs whose
                // Parent_Id is this authorisation.
                int count = DataManager.l_MultiAuthResourceConfig.Count(c => c.Parent_Id == aav.AuthorisationId);
                int comments = s_ParentPage.l_StaffAuthComments.Count(c => c.AuthorisationAssignId == (decimal) aav.AuthorisationAssignId);
                g_App.ClassId = aav.AuthorisationAssignId.ToString();
                g_App.AutomationId = "ath_Stf_Item";
                // Item columns are 0 checkbox, 1 text and 2 status dot; columns 3 (resource count)
                // and 4 (comments) are defined later, after the checkbox is built.
                g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
                // A 14x14 button with corner radius 7 draws as a circle.
                Button bt_Status = new Button {BorderWidth = 0, HeightRequest = 14, WidthRequest = 14, CornerRadius = 7, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center};
                // Precedence is Not Applicable (only when ShowNAOption is set), then Authorised,
                // Awaiting Manager, Started and Not Started; an entry with both AuthorisedDate and
                // SelfAuthDate reads as Authorised.
                string status = "Not Started";
                if (aav.ShowNAOption != null && (aav.NA != null && aav.NA.Value == 1))
                {
                    status = "Not Applicable";
                }
                else if (aav.AuthorisedDate != null)
                {
                    status = "Authorised";
                }
                else if (aav.SelfAuthDate != null)
                {
                    status = "Awaiting Manager";
                }
                else if (comments > 0 || s_ParentPage.l_StaffAuthEvidence.Count(c => c.Create_Id == aav.MultiUserId && c.Object_Id == aav.AuthorisationAssignId) > 0)
                {
                    status = "Started";
                }
                // An empty filter list shows every item; otherwise the status text must match an
                // entry in l_AuthFilters exactly.
                if (l_AuthFilters.Count == 0 || (l_AuthFilters.Count > 0 && l_AuthFilters.Contains(status)))
                {
                    g_App.IsVisible = true;
                }
                // Filled green for authorised, filled orange for awaiting, a hollow green ring for
                // started, filled grey for not applicable and a hollow grey ring otherwise.
                switch (status)
                {
                    case "Authorised":
                        bt_Status.BackgroundColor = Color.FromHex("00A96C");
                        bt_Status.BorderColor = Color.FromHex("00A96C");
                        break;

                    case "Awaiting Manager":
                        bt_Status.BackgroundColor = Color.FromHex("FF9200");
                        bt_Status.BorderColor = Color.FromHex("FF9200");
                        break;

                    case "Started":
                        bt_Status.BackgroundColor = Color.White;
                        bt_Status.BorderColor = Color.FromHex("00A96C");
                        bt_Status.BorderWidth = 1;
                        break;

                    case "Not Applicable":
                        bt_Status.BackgroundColor = Color.FromHex("D2CED9");
                        bt_Status.BorderColor = Color.FromHex("D2CED9");
                        break;

                    default:
                        bt_Status.BackgroundColor = Color.White;
                        bt_Status.BorderColor = Color.FromHex("D2CED9");
                        bt_Status.BorderWidth = 1;
                        break;
                }
                g_App.Children.Add(bt_Status, 2, 3, 0, 2);
                if (s_ParentPage.b_MultiViewResource)
                {
                    g_App.Children.Add(new Label {Text = count.ToString(), FontSize = DataManager.Options.PrimaryTextSize, TextColor = Color.FromHex("A09EB2"), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontFamily = DataManager.Options.TextFamily}, 3, 4, 0, 2);
                }
                g_App.Children.Add(new Label {Text = comments.ToString(), FontSize = DataManager.Options.PrimaryTextSize, TextColor = Color.FromHex("A09EB2"), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontFamily = DataManager.Options.TextFamily}, 4, 5, 0, 2);
            }

            // Non-null only when this row's group is flagged Expired == 1; it locks the checkbox
            // below.
            AuthorisationGroups agExpired = DataManager?.l_MultiAuthGroups?.FirstOrDefault(f => f.AuthorisationGroupId == aav.AuthorisationGroupID && f.Expired == 1);
            if (s_ParentGroupId != "Root" && aav.AuthorisationId != 0)
            {
                Checkbox ch_Check = new Checkbox {ClassId = aav.AuthorisationAssignId.ToString(), VerticalOptions = LayoutOptions.Center, WidthRequest = 35, AutomationId = "ath_Stf_Authorise"};
                // Since && binds tighter than ||, this disables the box when nothing is ready for
                // the manager (no self-auth and not manager-only), when the group is expired, or
                // when NA is 1.
                if (aav.SelfAuthDate == null && aav.Manager_Only == false || (agExpired != null || aav.NA != null && aav.NA.Value == 1))
                {
                    ch_Check.IsEnabled = false;
                }
                // An authorised entry shows ticked and stays editable only if AuthorisedDate is
                // later than dt_DataCall; this overrides the disable above.
                if (aav.AuthorisedDate != null)
                {
                    ch_Check.IsChecked = true;
                    ch_Check.IsEnabled = aav.AuthorisedDate > dt_DataCall;
                }
                // The handler is attached after IsChecked is set, so setting the initial state
                // does not raise it.
                ch_Check.OnCheckChanged += ManagerAuthToggled;
                // When multi-view resource is off, the count column (3) takes zero width, so column
                // 4 (comments) keeps its place.
                g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(s_ParentPage.b_MultiViewResource ? 50 : 0, GridUnitType.Absolute) });
                g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                g_App.Children.Add(ch_Check, 0, 1, 0, 2);
                // A half-transparent white box over column 0 dims the disabled checkbox.
                if (ch_Check.IsEnabled == false)
                {
                    g_App.Children.Add(new BoxView { Color = Color.FromRgba(255, 255, 255, .5) }, 0, 1, 0, 2);
                }
            }

            // hasIncomplete turns true for any unauthorised, non-NA child. incompleteChildren
            // counts only those that are self-authorised or manager-only. Example: two
            // unauthorised items, one self-authorised, give true and 1.
            int incompleteChildren = 0;
            bool hasIncomplete = false;
            // check for children (hunting for un-authorised)
            AuthorisationGroups ag = DataManager.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == aav.AuthorisationGroupID);
            if (s_ParentGroupId == "Root" || aav.AuthorisationId == 0)
            {
                if (ag?.AuthorisationGroupId != null)
                {
                    if (l_AuthorisationsList.Count(c => c.AuthorisationGroupID == ag.AuthorisationGroupId && c.AuthorisedDate == null && (c.NA == null || c.NA.Value != 1)) > 0)
                    {
                        hasIncomplete = true;
                        incompleteChildren = l_AuthorisationsList.Where(c => c.AuthorisationGroupID == ag.AuthorisationGroupId && c.AuthorisedDate == null && (c.SelfAuthDate != null || c.Manager_Only == true) && (c.NA == null || c.NA.Value != 1)).ToList().Count;
                    }

                    // Breadth-first walk: l_Nested holds one level of child group ids, each pass
                    // adds that level's counts, then it is replaced by the next level down.
                    List<decimal> l_Nested = DataManager.l_MultiAuthGroups.Where(w => w.ParentGroupId == ag.AuthorisationGroupId).Select(t => t.AuthorisationGroupId).ToList();
                    // Example A→B→C: the first pass counts B and moves to [C], the second counts C
                    // and moves to [], and the loop ends because nothing references an empty list.
                    while (DataManager.l_MultiAuthGroups.Count(c => l_Nested.Contains(c.ParentGroupId)) != 0 || l_AuthorisationsList.Count(c => l_Nested.Contains(c.AuthorisationGroupID)) != 0)
                    {
                        foreach (decimal ag_Nest in l_Nested)
                        {
                            if (l_AuthorisationsList.Count(c => c.AuthorisationGroupID == ag_Nest && c.AuthorisedDate == null && (c.NA == null || c.NA.Value != 1)) > 0)
                            {
                                incompleteChildren += l_AuthorisationsList.Count(c => c.AuthorisationGroupID == ag_Nest && c.AuthorisedDate == null && (c.SelfAuthDate != null || c.Manager_Only == true) && (c.NA == null || c.NA.Value != 1));
                                hasIncomplete = true;
                            }
                        }
                        l_Nested = DataManager.l_MultiAuthGroups.Where(c => l_Nested.Contains(c.ParentGroupId)).Select(t => t.AuthorisationGroupId).ToList();
                    }

                    // A single square cell of NotificationSize, so the circle and its number are
                    // stacked in the same cell.
                    Grid gr_Incomplete = new Grid {ColumnDefinitions = {new ColumnDefinition {Width = new GridLength(DataManager.Options.NotificationSize, GridUnitType.Absolute)}}, RowDefinitions = {new RowDefinition {Height = new GridLength(DataManager.Options.NotificationSize, GridUnitType.Absolute)}}, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(10, 0)};
                    Label l_Incomplete = new Label {VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, FontSize = DataManager.Options.NotificationTextSize, TextColor = Color.White, Text = incompleteChildren.ToString(), FontFamily = DataManager.Options.TextFamily};
                    CircleImage ci_Completed = new CircleImage {BackgroundColor = Color.Transparent, WidthRequest = DataManager.Options.NotificationSize, HeightRequest = DataManager.Options.NotificationSize, Aspect = Aspect.AspectFill, BorderColor = Color.FromHex("00A98F"), FillColor = Color.FromHex("00A98F"), BorderThickness = 0, HorizontalOptions = LayoutOptions.Center};

                    // Spans from the text column to the current last column and is aligned to the
                    // end, putting the badge at the right of the text.
                    g_App.Children.Add(gr_Incomplete, 1, g_App.ColumnDefinitions.Count, 0, 2);
                    // Ready items show a green circle with the count; no incomplete items shows a
                    // tick; incomplete items with none ready leave the badge empty.
                    if (incompleteChildren > 0 & hasIncomplete)
                    {
                        gr_Incomplete.Children.Add(ci_Completed);
                        gr_Incomplete.Children.Add(l_Incomplete);
                    }
                    else
                    {
                        if (hasIncomplete == false)
                        {
                            ci_Completed.FillColor = Color.White;
                            gr_Incomplete.Children.Add(new CachedImage {BackgroundColor = Color.Transparent, WidthRequest = DataManager.Options.NotificationSize, HeightRequest = DataManager.Options.NotificationSize, Aspect = Aspect.AspectFill, HorizontalOptions = LayoutOptions.Center, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Tick.png")});
                        }
                    }
                    // Adds the 38-unit arrow column (index 2): a Primary-coloured box with the
                    // navigation arrow, rotated 180 degrees, drawn over it.
                    g_App.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(38)});
                    g_App.Children.Add(new BoxView {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Color = DataManager.Options.Primary}, 2, 3, 0, 2);
                    g_App.Children.Add(new CachedImage {Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow.png"), Rotation = 180, Margin = 10, DownsampleToViewSize = true}, 2, 3, 0, 2);
                }
            }

            StackLayoutExtended slm_Text = new StackLayoutExtended {Padding = new Thickness(0, 15), Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center};
            // Items with AuthorisedById set but no AuthorisedDate use 10 units of vertical padding
            // instead of 15.
            if (s_ParentGroupId != "Root" && aav.AuthorisationId != 0 && aav.AuthorisedById != null && aav.AuthorisedDate == null)
            {
                slm_Text.Padding = new Thickness(0, 10);
            }
            Label l_Text = new Label {AutomationId = "ShowAll", FontSize = DataManager.Options.PrimaryTextSize, TextColor = Color.FromHex("3F3D56"), HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap, FontFamily = DataManager.Options.TextFamily, Margin = new Thickness(0, 0, 0, 0)};
            if (s_ParentGroupId == "Root" || aav.AuthorisationId == 0)
            {
                // The right margin of NotificationSize + 80 keeps group text clear of the badge
                // and arrow column.
                l_Text.Margin = new Thickness(0, 0, DataManager.Options.NotificationSize + 80, 0);
                l_Text.Text = aav.AuthorisationGroup.ConvertUnicode();
            }
            else
            {
                l_Text.Text = aav.Description.ConvertUnicode();
            }
            g_App.Children.Add(l_Text, 1, 2, 0, 2);
            // isNavigating is set here and is not reset in this method, and a visible ai_Loading
            // blocks the action; the opacity drop and fade give tap feedback.
            g_App.GestureRecognizers.Add(new TapGestureRecognizer {Command = new Command(x =>
            {
                if (isNavigating == false)
                {
                    isNavigating = true;
                    g_App.Opacity = .5;
                    g_App.FadeTo(1);
                    if (ai_Loading.IsVisible == false)
                    {
                        if (s_ParentGroupId == "Root" || aav.AuthorisationId == 0)
                        {
                            // s_ParentGroupId changes before the lookup, so an unknown group id
                            // changes the level without adding a breadcrumb or calling
                            // GetHitLinks.
                            s_ParentGroupId = aav.AuthorisationGroupID.ToString();
                            AuthorisationGroups ag_Tapped = DataManager.l_MultiAuthGroups.FirstOrDefault(t => t.AuthorisationGroupId == aav.AuthorisationGroupID);
                            if (ag_Tapped != null)
                            {
                                l_Breadcrumbs.Add(ag_Tapped);
                                // Filters are cleared when entering a group, so the new level
                                // starts unfiltered.
                                l_AuthFilters.Clear();
                                GetHitLinks(false);
                            }
                        }
                        else
                        {
                            b_SkipOnAppearing = false;
                            // The final argument is false when AuthorisedDate is null, because a
                            // lifted comparison with null yields false.
                            Navigation.PushAsync(new AuthV2Single(DataManager, aav, s_ParentPage, l_AuthorisationsList, s_ParentPage.l_StaffAuthComments, null, l_ManagerOnlyAuths.Count(t => t.Parent_Id == aav.AuthorisationId) > 0, aav.AuthorisedDate > dt_DataCall));
                        }
                    }
                }
            })});

            return g_App;
        }
    }
}
