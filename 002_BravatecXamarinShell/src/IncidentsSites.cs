using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The sites whose incidents the user can see.
    /// </summary>
    public class IncidentsSites : ContentPage
    {
        public IncidentsSites(DataManager dm)
        {
            Title = "Incidents";
        }
    }
}
