using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The user's training record.
    /// </summary>
    public class StatsTimeline : ContentPage
    {
        public StatsTimeline(DataManager dm)
        {
            Title = "Training Record";
        }
    }
}
