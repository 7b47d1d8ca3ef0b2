using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Draws the user's checklists into sl_Authorisations: at "Root" the top groups as folders; in a group a row back
    /// to its parent, its groups, then its items. A folder shows only groups that hold one of the items; tapping an
    /// item opens it (AuthV2Single) for its user.
    /// </summary>
    public class DrawUserAuthsV2List : ContentView
    {
        private readonly StackLayout sl_Authorisations;
        private readonly FontLabel lbl_NoAuthorisationsMsg;
        private readonly AuthsV2Main ParentPage;
        private readonly List<Generic_Dependency> l_Dependencies;

        /// <summary>
        /// The group drawn ("Root" or a group id) and its parent's; RedrawPage draws it again.
        /// </summary>
        public string s_ClickedGroup, s_Parent;

        /// <summary>
        /// Set while a redraw or an opened item is under way, so that a second tap opens nothing.
        /// </summary>
        public bool isNavigating;

        public DrawUserAuthsV2List(DataManager dataManager, List<AuthorisationAssignV2> AssignActiveList, string Parent, string ClickedGroup, StackLayout sl_Authorisations, Grid sl_Filters, FontLabel lbl_NoAuthorisationsMsg, AuthsV2Main ParentPage, List<Generic_Dependency> l_Dependencies)
        {
            this.sl_Authorisations = sl_Authorisations;
            this.lbl_NoAuthorisationsMsg = lbl_NoAuthorisationsMsg;
            this.ParentPage = ParentPage;
            this.l_Dependencies = l_Dependencies;
            s_Parent = Parent;
            DrawAuthsList(dataManager, AssignActiveList, ClickedGroup);
        }

        public void DrawAuthsList(DataManager dataManager, List<AuthorisationAssignV2> l_Assigns, string group)
        {
            sl_Authorisations.Children.Clear();
            lbl_NoAuthorisationsMsg.IsVisible = l_Assigns.Count == 0;
            AuthorisationGroups ag_Clicked = dataManager.l_MultiAuthGroups.FirstOrDefault(g => g.AuthorisationGroupId.ToString() == group);
            decimal d_GroupId = ag_Clicked?.AuthorisationGroupId ?? 0;
            s_ClickedGroup = ag_Clicked == null ? "Root" : group;
            s_Parent = ag_Clicked == null || ag_Clicked.ParentGroupId == 0 ? "Root" : ag_Clicked.ParentGroupId.ToString();

            if (ag_Clicked != null)
            {
                sl_Authorisations.Children.Add(Row(dataManager, "< " + StringExtentions.ConvertUnicode(ag_Clicked.Description), dataManager.Options.GroupBackgroundColor, () => DrawAuthsList(dataManager, l_Assigns, s_Parent)));
            }
            foreach (AuthorisationGroups ag in dataManager.l_MultiAuthGroups.Where(g => g.ParentGroupId == d_GroupId && HoldsItems(dataManager, l_Assigns, g.AuthorisationGroupId)))
            {
                sl_Authorisations.Children.Add(Row(dataManager, StringExtentions.ConvertUnicode(ag.Description), dataManager.Options.PageBackground, () => DrawAuthsList(dataManager, l_Assigns, ag.AuthorisationGroupId.ToString())));
            }
            foreach (AuthorisationAssignV2 aav in l_Assigns.Where(a => ag_Clicked != null && a.AuthorisationGroupID == d_GroupId))
            {
                sl_Authorisations.Children.Add(Row(dataManager, StringExtentions.ConvertUnicode(aav.Description), Color.White, () =>
                {
                    isNavigating = true;
                    ParentPage.Navigation.PushAsync(new AuthV2Single(dataManager, aav, ParentPage, l_Assigns, ParentPage.l_UserAuthComments, l_Dependencies, aav.Manager_Only));
                }));
            }
            isNavigating = false;
        }

        /// <summary>
        /// Whether an item is in the group or in a group below it.
        /// </summary>
        private static bool HoldsItems(DataManager dataManager, List<AuthorisationAssignV2> l_Assigns, decimal d_GroupId)
        {
            return l_Assigns.Any(a => a.AuthorisationGroupID == d_GroupId) || dataManager.l_MultiAuthGroups.Any(g => g.ParentGroupId == d_GroupId && HoldsItems(dataManager, l_Assigns, g.AuthorisationGroupId));
        }

        private Button Row(DataManager dataManager, string text, Color background, System.Action tapped)
        {
            var button = new Button
            {
                Text = text,
                BackgroundColor = background,
                TextColor = dataManager.Options.DarkText,
                FontFamily = dataManager.Options.TextFamily,
                FontSize = dataManager.Options.PrimaryTextSize,
                CornerRadius = 0
            };
            button.Clicked += (s, e) =>
            {
                if (!isNavigating)
                {
                    tapped();
                }
            };
            return button;
        }
    }
}
