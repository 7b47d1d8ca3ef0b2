using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthsV2StaffList : MenuContainerPage
    {
        /// <summary>
        /// Draws the level of s_ParentGroupId from the team member's items: breadcrumbs, folders, items and Tick all.
        /// </summary>
        internal void DrawChecklists(List<AuthorisationAssignV2> l_AuthorisationsList)
        {
            GetAuthorisations(l_AuthorisationsList);
        }

        /// <summary>
        /// Draws the level of s_ParentGroupId from the team member's overdue items only.
        /// </summary>
        private void DrawOutstandingChecklists(List<AuthorisationAssignV2> l_OverdueList)
        {
            GetAuthorisations(l_OverdueList);
        }

        /// <summary>
        /// Once a group's items are signed off at once, or those sign-offs undone: marks them so, moves the team
        /// member's outstanding count by the number sent and shows it on their rows.
        /// </summary>
        private Task AuthorisedTickGroup(List<AuthorisationAssignV2> l_GroupAssigns, bool b_Unauthorise, int i_Count)
        {
            foreach (AuthorisationAssignV2 aav in l_GroupAssigns.Where(a => b_Unauthorise ? a.SignedOffTickAll : a.AuthorisedDate == null))
            {
                aav.SignedOffTickAll = !b_Unauthorise;
                aav.AuthorisedDate = b_Unauthorise ? (DateTime?)null : DateTime.Now;
                aav.AuthorisedById = b_Unauthorise ? (int?)null : DataManager.MultiUser.MultiUserId;
                aav.Authoriser_Full_Name = b_Unauthorise ? null : DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            }
            s_ParentPage.l_Descendants.First(t => t.MultiUserId == i_StaffMuid).aat_Count.Number_of_outstanding_authorisation_assigns += b_Unauthorise ? i_Count : -i_Count;
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (Grid g_Row in sl_Authorisations.Children.OfType<Grid>())
                {
                    AuthorisationAssignV2 aav = l_GroupAssigns.FirstOrDefault(a => a.AuthorisationAssignId.ToString() == g_Row.ClassId);
                    if (aav != null)
                    {
                        g_Row.Children.OfType<Checkbox>().First().IsChecked = aav.AuthorisedDate != null;
                        GetStatusButton(aav, g_Row.Children.OfType<Button>().First());
                    }
                }
                s_ParentPage.OverlayController.HideOverlay();
            });
            return Task.CompletedTask;
        }
    }
}
