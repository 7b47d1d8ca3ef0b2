using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The user's points and league tables.
    /// </summary>
    public class PointsHub : ContentPage
    {
        public PointsHub(DataManager dm, Options options, bool b_Team = false)
        {
            Title = "Miles";
        }
    }
}
