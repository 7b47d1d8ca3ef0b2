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

        /// <summary>
        /// The tabs of the checklists page, in their order.
        /// </summary>
        public enum AuthorisationsPages
        {
            UserAuthorisations,
            StaffAuthorisations
        }
    }
}
