/*
 * Handles async completion callbacks and editor events for a staff authorisation list. Callbacks
 * read their result through DataManager.DataAccess and pass outer failures to
 * GenericFaultHandling. Changes to on-screen controls are queued on the main thread with
 * Device.BeginInvokeOnMainThread. AddExcludedGroups stores the configuration list, drops matching
 * assigns from l_DescendantAssigns and then redraws the staff list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthsV2StaffList : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        #region EventHandlers

        /// <summary>
        /// Reads the call's string result, then refreshes the status button in the row for
        /// aav_Picked through GetStatusButton.
        /// </summary>
        void ManagerAuthorisationCompleted(IAsyncResult result)
        {
            try
            {
                Bravatec.Xamarin.Forms.StringResult s = this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Rows are matched by ClassId against the picked AuthorisationAssignId as
                        // a string; if no row matches, grid is null and nothing changes.
                        var grid = (Grid)sl_Authorisations.Children.FirstOrDefault(t => t is Grid && t.ClassId == aav_Picked.AuthorisationAssignId.ToString());
                        int index = sl_Authorisations.Children.IndexOf(grid);

                        if (grid != null)
                        {
                            var authbutton = (Button)grid.Children.FirstOrDefault(t => t is Button);

                            if (authbutton != null)
                            {
                                authbutton = GetStatusButton(aav_Picked, authbutton);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                });
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }

        void ManagerCommentsChanged(object sender, TextChangedEventArgs e)
        {
            // The sender must be an Editor whose parent is a StackLayoutExtended, and that layout
            // must hold a Button with the editor's ClassId, or the casts and property set throw.
            Editor ed_Sender = (Editor)sender;

            Bravatec.Xamarin.Forms.StackLayoutExtended sl = (Bravatec.Xamarin.Forms.StackLayoutExtended)ed_Sender.Parent;

            // s_Text keeps the text of whichever editor changed last.
            s_Text = ed_Sender.Text;

            ((Button)sl.Children.FirstOrDefault(f => f is Button && f.ClassId == ed_Sender.ClassId)).IsEnabled = true;
        }

        void UpdateAuthorisationAssignComment(IAsyncResult result)
        {
            try
            {
                Bravatec.Xamarin.Forms.StringResult s = this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }
        
        void AddExcludedGroups(IAsyncResult ar)
        {
            try
            {
                List<Bravatec.Xamarin.Forms.Generic_Configuration> l_Config = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Generic_Configuration>(ar, true, null);

                // Filtering works on a copy, which then replaces l_DescendantAssigns; the groups are
                // kept so that GetHitLinks excludes them from the assigns it loads.
                l_ExcludedGroups = l_Config;
                List<Bravatec.Xamarin.Forms.AuthorisationAssignV2> l_loop = l_DescendantAssigns.ToList();

                foreach (var gc in l_Config)
                {
                    // If the groups' Parent_Id values are 3 and 7, every assign with
                    // AuthorisationGroupID 3 or 7 is removed. ToList snapshots the matches, so
                    // removing from l_loop does not break the enumeration.
                    foreach (var item in l_loop.Where(w => w.AuthorisationGroupID == gc.Parent_Id).ToList())
                    {
                        l_loop.Remove(item);
                    }
                }
                l_DescendantAssigns = l_loop;

                // The redraw runs only after l_DescendantAssigns has been replaced with the
                // filtered list.
                DrawStaffList(s_ParentPage.l_Descendants);
            }
            catch (Exception e)
            {
                // On failure the loading indicator is hidden and stopped on the main thread, then
                // the fault is handled.
                Device.BeginInvokeOnMainThread(() => { ai_Loading.IsVisible = false; ai_Loading.IsRunning = false; });
                this.DataManager.GenericFaultHandling(e);
            }
        }

        #endregion


    }
}
