using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The user's rota.
    /// </summary>
    public class RotaCalender : ContentPage
    {
        public RotaCalender(DataManager dm)
        {
            Title = "Rotas";
        }
    }
}
