using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The stats of the user's sites.
    /// </summary>
    public class StatsSites : ContentPage
    {
        public StatsSites(DataManager dm)
        {
            Title = "Site Stats";
        }
    }
}
