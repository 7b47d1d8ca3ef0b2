/*
 * ProductTiles carries a product's id, title, description and image url. The ProductTile page
 * stacks that image, title and description inside a scroll view, using the page colours from the
 * options. HelperMethods.GetUrl turns the stored image url into the image source.
 */
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A course's tile: the product and how it is shown.
    /// </summary>
    public class ProductTiles
    {
        public int ProductId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
    }

    /// <summary>
    /// The details of one course, from its tile.
    /// </summary>
    public class ProductTile : ContentPage
    {
        public ProductTile(DataManager dm, ProductTiles tile)
        {
            Title = tile.Title;
            BackgroundColor = dm.Options.PageBackground;

            // The scroll view lets a long description scroll past the fixed 150-unit image height.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 20,
                    Children =
                    {
                        new Image { Source = HelperMethods.GetUrl(tile.ImageUrl), HeightRequest = 150 },
                        new Label { Text = tile.Title, FontSize = 20, TextColor = dm.Options.DarkText },
                        new Label { Text = tile.Description, FontSize = 14, TextColor = dm.Options.DarkText }
                    }
                }
            };
        }
    }
}
