/*
 * Builds a two-row grid: an auto-height first row left empty here, and a star row filled by
 * DrawNews. DrawNews is handed the grid, this page and the news id.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The news feed; a news id opens that item.
    /// </summary>
    public class NewsPage : ContentPage
    {
        public NewsPage(DataManager dm, int i_NewsId = 0, int i_CommentId = 0)
        {
            Title = "News";
            BackgroundColor = dm.Options.PageBackground;

            Grid g_Body = new Grid();
            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Body.Children.Add(new DrawNews(dm, g_Body, this, i_NewsId), 0, 1);
            Content = g_Body;
        }
    }
}
