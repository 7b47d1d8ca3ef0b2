using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The checklists of the user, in the older layout.
    /// </summary>
    public class AuthorisationsPage : ContentPage
    {
        public AuthorisationsPage(DataManager dm)
        {
            Title = "Checklists";
        }
    }
}
