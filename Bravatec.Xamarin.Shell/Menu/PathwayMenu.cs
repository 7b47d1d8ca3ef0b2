using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// The pathways assigned to the user.
    /// </summary>
    public class PathwayMenu : ContentPage
    {
        public PathwayMenu(DataManager dm)
        {
            Title = "Career Pathway";
        }
    }
}
