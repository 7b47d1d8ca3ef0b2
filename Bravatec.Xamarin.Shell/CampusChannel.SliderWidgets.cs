/*
 * Builds a horizontally scrolling strip of cards for a campus channel's progress and list widgets,
 * and appends it to the channel's tile stack. Each card is a 300-wide, two-row grid holding the
 * widget's "Text" content as a label and, when the widget has a "Progress Bar" content item, the
 * bars that AddProgressBar draws from the widget's data source.
 */
using System.Collections.Generic;
using System.Linq;
using Bravatec.Core.Interfaces.Api.Campus;
using Bravatec.Core.Models.Api.Campus.Widget;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class CampusChannel
    {
        /// <summary>
        /// Draws the channel's progress and list widgets side by side in a horizontal slider above its tiles: each
        /// with its text and the progress bars of its data source.
        /// </summary>
        private void DrawSliderWidgets(List<IChannelObject> list, StackLayout sl_Tiles)
        {
            var sl_Slider = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5, 0) };
            // The foreach casts each list item to UserProgress, so every item in list must be one,
            // or the cast throws at run time.
            foreach (UserProgress widget in list)
            {
                var g_Widget = new Grid { WidthRequest = 300 };
                g_Widget.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_Widget.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                // Content items are matched by Name, and only the first match is used; when there
                // is none, the label is left empty instead of being skipped.
                var content = widget.Content.FirstOrDefault(t => t.Name == "Text");
                g_Widget.Children.Add(new Label
                {
                    Text = content != null ? content.Value.ToString() : "",
                    FontSize = dataManager.Options.SecondaryTextSize,
                    TextColor = dataManager.Options.DarkText,
                    Margin = new Thickness(10, 5),
                    FontFamily = dataManager.Options.CampusTileFont
                }, 0, 0);

                var progressContent = widget.Content.FirstOrDefault(t => t.Name == "Progress Bar");
                if (progressContent != null)
                {
                    // The bar width is the card's 300 less 20, so 280, which leaves the same 10 on
                    // each side as the label's horizontal margin. AddProgressBar takes a Tile, so
                    // a temporary Tile is made that carries only this widget's data source.
                    AddProgressBar(g_Widget.WidthRequest - 20, new Tile { DataSource = widget.DataSource }, progressContent, g_Widget);
                }

                sl_Slider.Children.Add(new CustomFrame
                {
                    Margin = new Thickness(5),
                    Padding = 0,
                    CornerRadius = new CornerRadius(10),
                    BackgroundColor = dataManager.Options.LightGrey,
                    HasShadow = false,
                    Content = g_Widget
                });
            }

            // The row is wrapped in a horizontal ScrollView so that cards wider than the screen
            // can be swiped. It is appended after whatever sl_Tiles already holds.
            sl_Tiles.Children.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = sl_Slider });
        }
    }
}
