using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The user's messages; a message id opens that message.
    /// </summary>
    public class MessagesPage : ContentPage
    {
        public MessagesPage(DataManager dm, int i_MessageId = 0)
        {
            Title = "Inbox";
        }
    }
}
