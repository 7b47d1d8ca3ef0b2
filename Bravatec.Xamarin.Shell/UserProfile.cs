using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The profile of a user.
    /// </summary>
    public class UserProfile : ContentPage
    {
        public UserProfile(DataManager dm, int i_MultiUserId, object o_Parent = null)
        {
            Title = "User Profile";
        }
    }
}
