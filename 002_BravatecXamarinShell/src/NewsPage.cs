using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The news feed; a news id opens that item.
    /// </summary>
    public class NewsPage : ContentPage
    {
        public NewsPage(DataManager dm, int i_NewsId = 0, int i_CommentId = 0)
        {
            Title = "News";
        }
    }
}
