using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Stands in for a tile's page while its configuration says it is coming soon.
    /// </summary>
    public class ComingSoon : ContentPage
    {
        public ComingSoon(DataManager dm, string tileName, int? i_ConfigKeyId)
        {
            Title = "Coming Soon";
            Content = new Label { Text = tileName + " is coming soon", HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
        }
    }
}
