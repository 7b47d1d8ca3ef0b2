namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The tabs of the appraisals page (AppraisalsPage.l_Tabs).
    /// </summary>
    public class AppraisalsNavButtons : TabNavButtons
    {
        public AppraisalsNavButtons(DataManager dataManager, AppraisalsPage parentPage, AppraisalsPage.AppraisalsPages page)
            : base(dataManager, parentPage.l_Tabs, (int)page, tab => parentPage.ShowTab((AppraisalsPage.AppraisalsPages)tab))
        {
        }
    }
}
