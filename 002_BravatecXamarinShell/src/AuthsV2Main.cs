using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The checklists: the user's own items and, for a manager, his staff's.
    /// </summary>
    public class AuthsV2Main : ContentPage
    {
        public AuthsV2Main(DataManager dm, int i_AuthGroupId = 0)
        {
            Title = "Checklists";
        }
    }
}
