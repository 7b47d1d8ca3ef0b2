using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The checklists: a tab of the user's own items and, for a manager, his staff's. The tabs share what they load
    /// here, and AuthorisationsNavButtons switches between them.
    /// </summary>
    public class AuthsV2Main : CarouselPage
    {
        private ILoadingOverlayControl _overlayController;

        /// <param name="i_AuthGroupId">a checklist group to show alone; 0 shows them all</param>
        public AuthsV2Main(DataManager dm, int i_AuthGroupId = 0)
        {
            Title = "Checklists";
            BackgroundColor = dm.Options.PageBackground;
            b_MultiViewResource = dm.MultiUser.GenericConfigMultiLevel.Any(c => c.Config == "MultiViewResource" && c.Value == "1");
            b_MultiUploadEvidence = dm.MultiUser.GenericConfigMultiLevel.Any(c => c.Config == "MultiUploadEvidence" && c.Value == "1");
            if (dm.MultiUser.HasDescendants == true)
            {
                l_Tabs.Add("Staff checklists");
            }
            Children.Add(new AuthsV2User(dm, this, "Root", l_Tabs[(int)AuthorisationsPage.AuthorisationsPages.UserAuthorisations], i_AuthGroupId));
            if (dm.MultiUser.HasDescendants == true)
            {
                Children.Add(new AuthsV2StaffList(dm, this));
            }
        }

        #region Shared by the tabs

        /// <summary>
        /// The names of the tabs, in the order of AuthorisationsPage.AuthorisationsPages and of Children.
        /// </summary>
        public List<string> l_Tabs { get; } = new List<string> { "My checklists" };
        public bool b_MultiViewResource { get; set; }
        public bool b_MultiUploadEvidence { get; set; }
        public bool b_LoadingNestedGroups { get; set; }
        public string s_StaffName { get; set; }
        public List<Generic_Configuration> l_ResourceNeedUpload { get; set; } = new List<Generic_Configuration>();
        public List<Generic_Configuration> l_Auths { get; set; } = new List<Generic_Configuration>();
        public List<GenericLink> l_UserAuthEvidence { get; set; } = new List<GenericLink>();
        public List<GenericLink> l_StaffAuthEvidence { get; set; } = new List<GenericLink>();
        public List<AuthorisationAssignComment> l_UserAuthComments { get; set; } = new List<AuthorisationAssignComment>();
        public List<AuthorisationAssignComment> l_StaffAuthComments { get; set; } = new List<AuthorisationAssignComment>();
        public List<MultiUserAuthsSummary> l_Descendants { get; set; } = new List<MultiUserAuthsSummary>();

        public ILoadingOverlayControl OverlayController
        {
            get
            {
                return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
            }
        }

        #endregion

        /// <summary>
        /// Draws the team list on the staff tab.
        /// </summary>
        public void DrawTeamList(List<MultiUserAuthsSummary> l_Staff, List<MultiUserAuthsSummary> l_Team)
        {
            StaffTab.DrawStaffList(l_Staff);
        }

        /// <summary>
        /// Draws the folders below the group into the staff tab's list, unless its level is drawn already.
        /// </summary>
        public void PushGroups(List<AuthorisationAssignV2> l_Assigns, decimal d_ParentGroupId, StackLayout sl_Authorisations, List<string> l_Filters, int i_StaffMuid)
        {
            if (!sl_Authorisations.Children.Any(c => c is Grid))
            {
                StaffTab.DrawChecklists(l_Assigns);
            }
        }

        private AuthsV2StaffList StaffTab => (AuthsV2StaffList)Children[(int)AuthorisationsPage.AuthorisationsPages.StaffAuthorisations];

        /// <summary>
        /// Shows a tab.
        /// </summary>
        public void ShowTab(AuthorisationsPage.AuthorisationsPages page)
        {
            CurrentPage = Children[(int)page];
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            (CurrentPage as AuthsV2User)?.ScrollNavButtonIntoView(Width);
            (CurrentPage as AuthsV2StaffList)?.ScrollNavButtonIntoView(Width);
        }
    }
}
