using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The events the user can book.
    /// </summary>
    public class Events : ContentPage
    {
        public Events(DataManager dm)
        {
            Title = "Events";
        }
    }
}
