using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The social learning feed.
    /// </summary>
    public class SocialLearning : ContentPage
    {
        public SocialLearning(DataManager dm, int i_PostId = 0, int i_CommentId = 0)
        {
            Title = "Social Learning";
        }
    }
}
