using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The appraisals of one team member, as StaffAppraisalsList's filters leave them; a tap opens one's documents.
    /// </summary>
    public class StaffAppraisals : MenuContainerPage
    {
        /// <param name="firstAssign">an assignment of the team member</param>
        /// <param name="archiveState">true for the archived assignments, false for the current</param>
        /// <param name="filterStates">the statuses shown; null or empty for all</param>
        public StaffAppraisals(DataManager dataManager, AppraisalAssignView firstAssign, AppraisalsPage parentPage, bool archiveState, List<string> filterStates) : base(false)
        {
            Title = firstAssign.Employee;
            BackgroundColor = dataManager.Options.PageBackground;
            Content = AssignsList(dataManager, this, parentPage.l_Assigns.Where(a => a.EmployeeMultiUserId == firstAssign.EmployeeMultiUserId
                && (a.ArchivedDate != null) == archiveState && (filterStates == null || filterStates.Count == 0 || filterStates.Contains(a.AppraisalStatus))));
        }

        /// <summary>
        /// The assignments as rows of term and status; tapping one opens AppraisalsContent for it.
        /// </summary>
        internal static ListView AssignsList(DataManager dataManager, Page page, IEnumerable<AppraisalAssignView> assigns)
        {
            var lv_Assigns = new ListView
            {
                BackgroundColor = dataManager.Options.PageBackground,
                ItemTemplate = new DataTemplate(typeof(TextCell)),
                ItemsSource = assigns.ToList()
            };
            lv_Assigns.ItemTemplate.SetBinding(TextCell.TextProperty, "AppraisalTerm");
            lv_Assigns.ItemTemplate.SetBinding(TextCell.DetailProperty, "AppraisalStatus");
            lv_Assigns.ItemTapped += (sender, e) =>
            {
                lv_Assigns.SelectedItem = null;
                page.Navigation.PushAsync(new AppraisalsContent(dataManager, (AppraisalAssignView)e.Item));
            };
            return lv_Assigns;
        }
    }
}
