using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Help and frequently asked questions.
    /// </summary>
    public class HelpFAQs : ContentPage
    {
        public HelpFAQs(DataManager dm)
        {
            Title = "Help";
        }
    }
}
