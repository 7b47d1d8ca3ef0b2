using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The appraisals of the user and of his team: a tab of his own and, for a manager, StaffAppraisalsList. The tabs
    /// share the assignments loaded (l_Assigns), and AppraisalsNavButtons switches between them.
    /// </summary>
    public class AppraisalsPage : CarouselPage
    {
        public AppraisalsPage(DataManager dm)
        {
            Title = "Appraisals";
            BackgroundColor = dm.Options.PageBackground;
            if (dm.MultiUser?.HasDescendants == true)
            {
                l_Tabs.Add("Team Appraisals");
            }
            // The team tab is made first: it loads the assignments only while none are held, and draws when they come.
            ContentPage staffAppraisals = l_Tabs.Count > 1 ? new StaffAppraisalsList(dm, this) : null;
            Children.Add(new UserAppraisals(dm, this));
            if (staffAppraisals != null)
            {
                Children.Add(staffAppraisals);
            }
        }

        /// <summary>
        /// The tabs of the appraisals page, in their order.
        /// </summary>
        public enum AppraisalsPages
        {
            UserAppraisals,
            StaffAppraisals
        }

        /// <summary>
        /// The names of the tabs, in the order of AppraisalsPages and of Children.
        /// </summary>
        public List<string> l_Tabs { get; } = new List<string> { "My Appraisals" };

        /// <summary>
        /// The appraisal assignments of the user and of those below him, once loaded.
        /// </summary>
        public List<AppraisalAssignView> l_Assigns { get; set; }

        /// <summary>
        /// Shows a tab.
        /// </summary>
        public void ShowTab(AppraisalsPages page)
        {
            CurrentPage = Children[(int)page];
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            (CurrentPage as StaffAppraisalsList)?.ScrollNavButtonIntoView(Width);
        }
    }

    /// <summary>
    /// The user's own appraisals, the first tab of AppraisalsPage; a tap opens one's documents.
    /// </summary>
    public class UserAppraisals : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        public UserAppraisals(DataManager dataManager, AppraisalsPage parentPage) : base(false)
        {
            Title = parentPage.Title;
            BackgroundColor = dataManager.Options.PageBackground;
            var g_Main = new Grid { RowSpacing = 0 };
            g_Main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.Children.Add(new AppraisalsNavButtons(dataManager, parentPage, AppraisalsPage.AppraisalsPages.UserAppraisals), 0, 0);
            Content = g_Main;

            void Draw() => Device.BeginInvokeOnMainThread(() => g_Main.Children.Add(StaffAppraisals.AssignsList(dataManager, this,
                parentPage.l_Assigns.Where(a => a.EmployeeMultiUserId == dataManager.MultiUser.MultiUserId)), 0, 1));

            if (parentPage.l_Assigns != null)
            {
                Draw();
                return;
            }
            // The same call as StaffAppraisalsList's, whose result the tabs share.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetAppraisalAssignViewByAppraisalId", new List<Param>
            {
                new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                new Param("AppraisalId", 389),
                new Param("Exclude", 1),
                new Param("HtmlIntro", true)
            }, result =>
            {
                try
                {
                    parentPage.l_Assigns = parentPage.l_Assigns ?? dataManager.DataAccess.GetList<AppraisalAssignView>(result, true);
                    Draw();
                }
                catch (System.Exception e)
                {
                    dataManager.GenericFaultHandling(e);
                }
            });
        }
    }
}
