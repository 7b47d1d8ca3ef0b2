/*
 * Handles the two checkboxes on a checklist authorisation item: marking it not applicable and
 * self-authorising it. Each toggle handler first runs its guards, reverting the checkbox with an
 * alert if one fails. It then sends MultiUserId and AuthorisationAssignId to a named procedure
 * through dataManager.DataAccess.CallProcedure and updates the matching entry in
 * l_DrawnAuthorisationsList and l_AuthActivities without waiting for the reply, then calls
 * DrawActivity. Checking one box unchecks the other and calls FireCheckChange on it. All four
 * procedures report back to SelfAuthorisationCompleted, which resets the status badge and the
 * authorise button on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using Plugin.Calendars.Abstractions;
using Plugin.Calendars;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Bravatec.Xamarin.Forms.Menu;
using Newtonsoft.Json;
using Image = Xamarin.Forms.Image;
using static Bravatec.Xamarin.Shell.App;

namespace Bravatec.Xamarin.Shell
{
	public partial class AuthV2Single : MenuContainerPage
	{
        private void NAToggled(object sender, EventArgs e)
        {
            Checkbox sw = (Checkbox)sender;
            Grid gr_Parent = (Grid)sw.Parent;

            // Items in the same group with Allowcomments 99 act as the folder's final sign-off, as
            // the alert says. If any of them already has a SelfAuthDate, this item can no longer
            // change.
            int i_AuthsComplete = l_DrawnAuthorisationsList.Where(t => t.AuthorisationGroupID == currentAuthAssign.AuthorisationGroupID &&
                                                                       t.Allowcomments.HasValue &&
                                                                       t.Allowcomments.Value == 99 &&
                                                                       t.SelfAuthDate.HasValue).Count();

            if (i_AuthsComplete > 0)
            {
                App.Current.MainPage.DisplayAlert("Unable to Change", "The final sign off has been signed off", "OK");
                // Flips the box back to its state before the tap, so the NA choice is undone on
                // screen and no procedure is called.
                sw.IsChecked = !sw.IsChecked;
                return;
            }

            if (sw.IsChecked)
            {
                // NA and self-authorisation exclude each other, so ticking NA clears a ticked
                // self-auth box and calls FireCheckChange on it.
                if (sw_SelfAuth.IsChecked)
                {
                    sw_SelfAuth.IsChecked = false;
                    sw_SelfAuth.FireCheckChange();
                }
            }

            List<Param> parameter_List = new List<Param>();

            // Both branches send the same two parameters; only the procedure name differs.
            if (sw.IsChecked)
            {
                parameter_List.Add(new Param("MultiUserId", dataManager.MultiUser.MultiUserId));
                parameter_List.Add(new Param("AuthorisationAssignId", currentAuthAssign.AuthorisationAssignId));

                dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                                                     "MarkAuthorisationAsNA",
                                                     parameter_List,
                                                     SelfAuthorisationCompleted);
            }
            else
            {
                parameter_List.Add(new Param("MultiUserId", dataManager.MultiUser.MultiUserId));
                parameter_List.Add(new Param("AuthorisationAssignId", currentAuthAssign.AuthorisationAssignId));

                dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                                                     "UnMarkAuthorisationAsNA",
                                                     parameter_List,
                                                     SelfAuthorisationCompleted);
            }


            // The local copy is updated at once, before SelfAuthorisationCompleted runs, so the
            // activity list reflects the tap straight away.
            AuthorisationAssignV2 aa_Existing = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationAssignId == currentAuthAssign.AuthorisationAssignId);
            if (aa_Existing != null)
            {
                if (sw.IsChecked)
                {
                    aa_Existing.SelfAuthDate = null;
                    aa_Existing.NA = 1;
                    aa_Existing.NADate = DateTime.Now;

                    // Every Authorisation-type activity is removed, not only this user's, so the
                    // NA entry added below is the only one left of that type.
                    l_AuthActivities.RemoveAll(t => t.Type == EntryType.Authorisation);

                    string str_Name = (dataManager.MultiUser.Firstname != null ? dataManager.MultiUser.Firstname : "") + " " + (dataManager.MultiUser.Surname != null ? dataManager.MultiUser.Surname : "");
                    // A missing name part counts as empty. For example, Firstname "Ann" and
                    // Surname null give the heading name "Ann " and initials "A".
                    string str_Initials = (dataManager.MultiUser.Firstname != null ? dataManager.MultiUser.Firstname.Substring(0, 1) : "") + (dataManager.MultiUser.Surname != null ? dataManager.MultiUser.Surname.Substring(0, 1) : "");

                    l_AuthActivities.Add(new AuthActivity
                    {
                        EntryDate = aa_Existing.NADate ?? DateTime.Now,
                        Type = EntryType.Authorisation,
                        EntryContent = aa_Existing.MultiUserId.ToString(),
                        BGColour = Color.FromHex("ECECF0"),
                        HeaderColour = Color.FromHex("3F3D56"),
                        EntryHeading = str_Name + " marked as not applicable",
                        EntryInitials = str_Initials
                    });
                }
                else
                {
                    // Unticking NA removes the NA activity and clears the NA fields; the earlier
                    // self-auth state is not put back.
                    l_AuthActivities.RemoveAll(t => t.Type == EntryType.Authorisation);
                    aa_Existing.NA = 0;
                    aa_Existing.NADate = null;
                }

                DrawActivity();
            }
        }

        private void SelfAuthToggled(object sender, EventArgs e)
        {
            // The whole body runs on the main thread because it awaits alerts and changes
            // controls.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Checkbox sw = (Checkbox)sender;

                Grid gr_Parent = (Grid)sw.Parent;

                bool b_AllItemsComplete = true;

                // Manager-only items cannot be self-authorised, so the tap is reverted.
                if (currentAuthAssign.Manager_Only == true)
                {
                    await App.Current.MainPage.DisplayAlert("Unable to Change", "This checklist item is manager only sign off", "OK");
                    sw.IsChecked = !sw.IsChecked;
                    return;
                }

                // In employee view, an item the manager has already authorised stays locked and is
                // forced back to checked. The exception is an item with Allowcomments 4, where
                // self-authorising also sets AuthorisedDate.
                if (currentAuthAssign.AuthorisedDate != null && b_EmployeeView == true)
                {
                    if (currentAuthAssign.Allowcomments == null ||
                       (currentAuthAssign.Allowcomments.HasValue && currentAuthAssign.Allowcomments.Value != 4))
                    {
                        await App.Current.MainPage.DisplayAlert("Unable to Change", "This checklist item has already been signed off by your manager", "OK");
                        sw.IsChecked = true;
                        return;
                    }
                }

                // Ticking a final sign-off item counts the other group items that have neither
                // AuthorisedDate nor NADate. Items whose Allowcomments is null are not counted,
                // because the filter needs HasValue. For example, if one of three such items is
                // still open, the count is 1 and the sign-off is refused below.
                if ((currentAuthAssign.Allowcomments.HasValue &&
                   currentAuthAssign.Allowcomments.Value == 99) &&
                   sw.IsChecked == true)
                {
                    int i_AuthsIncomplete = l_DrawnAuthorisationsList.Where(f => f.AuthorisationGroupID == currentAuthAssign.AuthorisationGroupID &&
                                                                               (f.Allowcomments.HasValue &&
                                                                                f.Allowcomments.Value != 99) &&
                                                                               f.AuthorisedDate == null &&
                                                                               f.NADate == null).Count();

                    if (i_AuthsIncomplete > 0)
                    {
                        b_AllItemsComplete = false;
                    }
                }
                else if (!currentAuthAssign.Allowcomments.HasValue ||
                        (currentAuthAssign.Allowcomments.HasValue &&
                        currentAuthAssign.Allowcomments.Value != 99))
                {
                    int i_AuthsComplete = l_DrawnAuthorisationsList.Where(t => t.AuthorisationGroupID == currentAuthAssign.AuthorisationGroupID &&
                                                                               t.Allowcomments.HasValue &&
                                                                               t.Allowcomments.Value == 99 &&
                                                                               t.SelfAuthDate.HasValue).Count();

                    if (i_AuthsComplete > 0)
                    {
                        await App.Current.MainPage.DisplayAlert("Unable to Change", "The final sign off has been signed off", "OK");
                        sw.IsChecked = !sw.IsChecked;
                        return;
                    }
                }


                // b_AllResourcesViewed and b_EvidenceStillNeeded are page state kept outside this
                // method. Only the first failing reason is shown, in the order checked.
                if (b_AllItemsComplete == false || b_AllResourcesViewed == false || b_EvidenceStillNeeded == true)
                {
                    if (b_AllItemsComplete == false)
                    {
                        await App.Current.MainPage.DisplayAlert("Final Sign Off", "All other checklist items within this folder need to be completed prior to final sign off", "OK");
                    } else if (b_AllResourcesViewed == false)
                    {
                        await App.Current.MainPage.DisplayAlert("View Resources", "Linked resources need to be viewed prior to sign off", "OK");
                    } else if (b_EvidenceStillNeeded == true)
                    {
                        await App.Current.MainPage.DisplayAlert("Upload Evidence", "Evidence must be uploaded prior to sign off", "OK");
                    }
                    // The handler is detached before the box is unchecked so that the reset does
                    // not run this method again. The timer attaches it again after 500 ms, and
                    // returning false makes the timer fire only once.
                    sw.OnCheckChanged -= SelfAuthToggled;
                    sw.IsChecked = false;
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        sw.OnCheckChanged += SelfAuthToggled;
                        return false; // runs again, or false to stop
                    });

                    return;
                }

                // The box stays disabled while the pathway dependency lookup runs, and it is
                // enabled again on both the locked path and the normal path.
                sw.IsEnabled = false;
                string s_ClassId = sw.ClassId;

                if (l_DependencyItems != null && l_DependencyItems.Count > 0)
                {
                    // The pathway item is looked up by the checkbox ClassId as an "Authorisations"
                    // action. If none matches, it falls back to the "AuthorisationGroups" item for
                    // this assignment's group.
                    PathwayItem pi_Dep = dataManager.l_PathwayItems.FirstOrDefault(f => f.Action == "Authorisations" && f.Action_Data == s_ClassId);

                    if (pi_Dep == null)
                    {
                        AuthorisationAssignV2 aa_DependGroup = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationAssignId.ToString() == s_ClassId);
                        pi_Dep = dataManager.l_PathwayItems.FirstOrDefault(f => f.Action == "AuthorisationGroups" && f.Action_Data == aa_DependGroup.AuthorisationGroupID.ToString());
                    }
                    
                    //Dependend on
                    List<Generic_Dependency> l_DependentOnItems = l_DependencyItems.Where(w => w.Object_Id == pi_Dep?.Id).ToList();

                    //Has Dependency
                    if (l_DependentOnItems.Where(c => c.Dependency_Generic_Configuration_Table_Id == 88).Count() > 0)
                    {
                        // Only the first entry of l_DependentOnItems is used as the dependency
                        // target; the item is locked while that pathway item is incomplete.
                        PathwayItem pwItem = dataManager.l_PathwayItems.FirstOrDefault(f => f.Id == l_DependentOnItems[0].Dependency_Value &&
                        f.ItemComplete == false);

                        if (pwItem != null)
                        {
                            // Same detach, reset and reattach pattern as above. Here the alert is
                            // not awaited, so the method returns while it is still showing.
                            sw.OnCheckChanged -= SelfAuthToggled;
                            sw.IsChecked = false;
                            sw.IsEnabled = true;
                            App.Current.MainPage.DisplayAlert("Locked", "This section is dependent on you completing the " + pwItem.Description + " section", "OK");

                            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                            {
                                sw.OnCheckChanged += SelfAuthToggled;
                                return false; // runs again, or false to stop
                            });

                            return;
                        }
                    }
                }

                sw.IsEnabled = true;

                if (sw_NAAuth != null &&
                    (sw_NAAuth.IsChecked &&
                    sw.IsChecked &&
                    sw.IsChecked))
                {
                    sw_NAAuth.IsChecked = false;
                    sw_NAAuth.FireCheckChange();
                }

                List<Param> parameter_List = new List<Param>();

                // The ticked state picks SelfAuthorisation and the unticked state picks
                // CancelSelfAuthorisation; both report to SelfAuthorisationCompleted.
                if (sw.IsChecked)
                {
                    parameter_List.Add(new Param("MultiUserId", dataManager.MultiUser.MultiUserId));
                    parameter_List.Add(new Param("AuthorisationAssignId", currentAuthAssign.AuthorisationAssignId));

                    dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                                                         "SelfAuthorisation",
                                                         parameter_List,
                                                         SelfAuthorisationCompleted);
                }
                else
                {
                    parameter_List.Add(new Param("MultiUserId", dataManager.MultiUser.MultiUserId));
                    parameter_List.Add(new Param("AuthorisationAssignId", currentAuthAssign.AuthorisationAssignId));

                    dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                                                         "CancelSelfAuthorisation",
                                                         parameter_List,
                                                         SelfAuthorisationCompleted);
                }


                AuthorisationAssignV2 aa_Existing = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationAssignId == currentAuthAssign.AuthorisationAssignId);
                if (aa_Existing != null)
                {
                    if (sw.IsChecked)
                    {
                        aa_Existing.SelfAuthDate = DateTime.Now;

                        // With Allowcomments 4, self-authorising also counts as full authorisation
                        // by the current user. That records AuthorisedDate and the authoriser, and
                        // adds a green activity. Other items add an orange activity and wait for
                        // the manager.
                        if (aa_Existing.Allowcomments != null &&
                            aa_Existing.Allowcomments.Value == 4)
                        {
                            aa_Existing.AuthorisedDate = DateTime.Now;
                            aa_Existing.AuthorisedById = dataManager.MultiUser.MultiUserId;
                            aa_Existing.Authoriser_Full_Name = dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname;

                            l_AuthActivities.Add(new AuthActivity
                            {
                                EntryDate = aa_Existing.AuthorisedDate.Value,
                                Type = EntryType.Authorisation,
                                EntryContent = aa_Existing.MultiUserId.ToString(),
                                BGColour = Color.FromHex("ADE3D0"),
                                HeaderColour = Color.FromHex("32B989"),
                                EntryHeading = aa_Existing.Authoriser_Full_Name + " marked as authorised",
                                EntryInitials = string.Format("{0}{1}", MultiUser.Firstname[0], MultiUser.Surname[0])
                            });
                        }
                        else
                        {
                            l_AuthActivities.Add(new AuthActivity
                            {
                                EntryDate = aa_Existing.SelfAuthDate.Value,
                                Type = EntryType.Authorisation,
                                EntryContent = aa_Existing.MultiUserId.ToString(),
                                BGColour = Color.FromHex("FFDCAD"),
                                HeaderColour = Color.FromHex("FF9508"),
                                EntryHeading = MultiUser.Firstname + " " + MultiUser.Surname + " marked as authorised",
                                EntryInitials = string.Format("{0}{1}", MultiUser.Firstname[0], MultiUser.Surname[0])
                            });
                        }

                    }
                    else
                    {
                        // Only the first matching activity is removed. If none matches, Remove
                        // receives null and the list is left unchanged.
                        AuthActivity aa_ToRemove = l_AuthActivities.FirstOrDefault(t => t.Type == EntryType.Authorisation && t.EntryContent == aa_Existing.MultiUserId.ToString() && t.EntryHeading.Contains("authorised"));
                        l_AuthActivities.Remove(aa_ToRemove);
                        // Unticking clears both dates, which also undoes the automatic
                        // authorisation set for Allowcomments 4 items.
                        aa_Existing.SelfAuthDate = null;
                        aa_Existing.AuthorisedDate = null;
                    }

                    // A self-authorised item is no longer NA, so NA is cleared to null rather than
                    // set to 0.
                    if (sw.IsChecked)
                        aa_Existing.NA = null;
                }

                DrawActivity();
            });
        }

        /// <summary>
        /// The callback for all four procedures. It reads the call's result first, so a failed call
        /// raises here and goes to the catch.
        /// </summary>
        private void SelfAuthorisationCompleted(IAsyncResult result)
        {
            try
            {
                StringResult stringResult = dataManager.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Status precedence: a ticked NA box first, then AuthorisedDate, then
                    // SelfAuthDate, and otherwise progress based on resources and activities.
                    if (sw_NAAuth != null &&
                        sw_NAAuth.IsChecked)
                    {
                        lbl_Status.Text = "Not Applicable";
                        lbl_Status.TextColor = Color.FromHex("3F3D56");
                        bv_Inner.Color = Color.FromHex("ECECF0");
                        bv_Outer.Color = Color.FromHex("ECECF0");
                    } else if (currentAuthAssign.AuthorisedDate != null)
                    {
                        lbl_Status.Text = "Authorised";
                        lbl_Status.TextColor = Color.FromHex("32B989");
                        bv_Inner.Color = Color.FromHex("ADE3D0");
                        bv_Outer.Color = Color.FromHex("ADE3D0");
                    }
                    else if (currentAuthAssign.SelfAuthDate != null)
                    {
                        lbl_Status.Text = "Awaiting Manager";
                        lbl_Status.TextColor = Color.FromHex("FF9508");
                        bv_Inner.Color = Color.FromHex("FFDCAD");
                        bv_Outer.Color = Color.FromHex("FFDCAD");
                    } else
                    {
                        // Counts the viewed-resource records whose ResourceId belongs to this
                        // item's configured resources.
                        int i_ResourcesViewed = dataManager.l_ResourceIdsViewed.Where(t => t.ResourceId.In(l_ResourcesConfig.Select(s => s.ResourceId).ToArray())).Count();
                        int i_ResourcesCount = l_ResourcesConfig.Count;

                        // With no viewed resources and no activities the item is "Not Started".
                        // One viewed resource or one activity makes it "Started". Both use the
                        // same grey colours.
                        if (i_ResourcesViewed == 0 && (l_AuthActivities.Count == 0))
                        {
                            lbl_Status.Text = "Not Started";
                            lbl_Status.TextColor = Color.FromHex("B5B5B5");
                            bv_Inner.Color = Color.FromHex("FFFFFF");
                            bv_Outer.Color = Color.FromHex("B5B5B5");
                        }
                        else
                        {
                            lbl_Status.Text = "Started";
                            lbl_Status.TextColor = Color.FromHex("B5B5B5");
                            bv_Inner.Color = Color.FromHex("FFFFFF");
                            bv_Outer.Color = Color.FromHex("B5B5B5");
                        }
                    }

                    Grid gr_Parent = sw_SelfAuth.Parent as Grid;

                    // Expects the page Content to be a ScrollView whose Content is a Grid. The
                    // first StackLayout in that Grid holds the action buttons.
                    StackLayout sl_ButtonContent = ((Grid)((ScrollView)Content).Content).Children.FirstOrDefault(t => t is StackLayout) as StackLayout;

                    if (gr_Parent != null)
                    {
                        // The parent grid of the self-auth box must contain a BoxView with ClassId
                        // "Background" and a FontLabel. First throws if either is missing.
                        BoxView bv_Background = (BoxView)gr_Parent.Children.First(t => t is BoxView && t.ClassId == "Background");
                        FontLabel lbl_Label = (FontLabel)gr_Parent.Children.First(t => t is FontLabel);

                        // The button text follows the status label just set. Once authorised, the
                        // button turns green and the button stack is hidden; otherwise it reverts
                        // to "Authorise" and the stack is shown again.
                        if (lbl_Status.Text == "Authorised")
                        {
                            lbl_Label.Text = "Authorised";
                            bv_Background.Color = Color.FromHex("00A96C");
                            sl_ButtonContent.IsVisible = false;
                        } else
                        {
                            lbl_Label.Text = "Authorise";
                            bv_Background.Color = Color.FromHex("3F3D56");
                            sl_ButtonContent.IsVisible = true;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures reading the procedure result are passed to the shared fault handler
                // instead of being raised to the caller.
                dataManager.GenericFaultHandling(ex);
            }
        }

	}
}
