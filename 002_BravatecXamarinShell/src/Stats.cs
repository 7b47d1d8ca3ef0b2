using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The user's stats.
    /// </summary>
    public class Stats : ContentPage
    {
        public Stats(DataManager dm)
        {
            Title = "Stats";
        }
    }
}
