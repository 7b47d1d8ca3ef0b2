using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The dates of the events the user trains.
    /// </summary>
    public class EventTrainerDates : ContentPage
    {
        public EventTrainerDates(DataManager dm)
        {
            Title = "Trainer";
        }
    }
}
