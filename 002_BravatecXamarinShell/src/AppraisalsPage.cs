using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The appraisals of the user and of his team.
    /// </summary>
    public class AppraisalsPage : ContentPage
    {
        public AppraisalsPage(DataManager dm)
        {
            Title = "Appraisals";
        }
    }
}
