using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The surveys the user has to answer.
    /// </summary>
    public class Surveys : ContentPage
    {
        public Surveys(DataManager dm)
        {
            Title = "Surveys";
        }
    }
}
