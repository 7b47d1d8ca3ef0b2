using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Screens.Public
{
    /// <summary>
    /// The user's coffee chats.
    /// </summary>
    public class CoffeeChat : ContentPage
    {
        public CoffeeChat(DataManager dm)
        {
            Title = "Coffee Chats";
        }
    }
}
