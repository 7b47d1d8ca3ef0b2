/*
 * Builds the body of one campus channel as a two-row Grid, choosing one of three layouts from the
 * kinds of child objects in the named channel: an embedded legacy page, a paged Discover feed with
 * search, breadcrumbs, tag filters and a list/grid toggle, or slider widgets followed by image
 * tiles. The constructor resolves the channel and calls DrawContent once. Later Discover redraws
 * come from taps, the search timer and the filter screen. Each of these first updates the shared
 * fields (page number, parent group id, breadcrumbs, selected filters, view mode) and then calls
 * DrawDiscover. Taps on tiles and feed items end in TileAction or DiscoverAction, which push
 * pages, switch channels or open URLs, some only after a blocking single-sign-on lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Core.Interfaces.Api.Campus;
using Bravatec.Core.Models.Api.Campus;
using Bravatec.Core.Models.Api.Campus.List;
using Bravatec.Core.Models.Api.Campus.Request;
using Bravatec.Core.Models.Api.Campus.Widget;
using Bravatec.Core.Models.Sql;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Controls;
using Bravatec.Xamarin.Shell.Controls.Legacy;
using Bravatec.Xamarin.Shell.Menu;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static Bravatec.Xamarin.Shell.Screens.Public.CoffeeChat;
using Account = Bravatec.Core.Models.Api.Campus.Account;
using Action = Bravatec.Core.Models.Api.Campus.List.Action;
using Color = Xamarin.Forms.Color;
using Image = Xamarin.Forms.Image;
using ReflectionExtensions = Xamarin.Forms.Internals.ReflectionExtensions;
using ScrollView = Xamarin.Forms.ScrollView;

namespace Bravatec.Xamarin.Shell
{
    public partial class CampusChannel : Grid
    {
        /// <summary>
        /// Supplies the options used for styling (colours, fonts, text sizes, feature switches),
        /// the current user id and the API fault message. It is passed on to every drawer and page
        /// created here.
        /// </summary>
        DataManager dataManager;

        /// <summary>
        /// Name asked for by the caller. It is used only to look up ch_CurrentChannel in the
        /// constructor.
        /// </summary>
        string CurrentChannel = "";
        List<Channel> l_Channels = new List<Channel>();
        /// <summary>
        /// The channel being drawn. DrawContent reads its Children directly, so the caller must
        /// pass a name that exists in _Channels.
        /// </summary>
        Channel ch_CurrentChannel;

        /// <summary>
        /// Client for the /v1 endpoints used here: the progress-bar status, the Discover feed,
        /// resource downloads and the single-sign-on lookups.
        /// </summary>
        Bravatec.Xamarin.Shell.Classes.Api api = new Shell.Classes.Api(null, null);
        /// <summary>
        /// Always this grid. Row 0 holds the Discover search bar and row 1 holds the content. The
        /// filter screen is added spanning both rows so that it covers them.
        /// </summary>
        Grid g_Body;

        /// <summary>
        /// Read once, when the control is created. It is true only when the main page is wider than
        /// 500. With no main page the lifted comparison is false, so the phone tile height is used.
        /// </summary>
        bool b_TabletView = Application.Current.MainPage?.Width > 500;

        /// <summary>
        /// 1-based number of the Discover page last requested. A clearing redraw resets it to 1,
        /// and an appending redraw adds 1.
        /// </summary>
        short i_DiscoverPage;
        /// <summary>
        /// Id of the Discover container being browsed, with 0 meaning the top level. When it is
        /// above 0 it is sent to the feed as a "filter" variable.
        /// </summary>
        int i_ParentGroupId;
        /// <summary>
        /// Set when a page comes back with fewer items than the page size. While set, appending
        /// calls to DrawDiscover return at once. Only a clearing call starts again.
        /// </summary>
        bool b_EndReached;
        /// <summary>
        /// Maps each container id the user has entered to its display name. The code treats the
        /// last entry as the current level: the breadcrumb bar shows its name, and going back
        /// removes it.
        /// </summary>
        Dictionary<long, string> l_DiscoverBreadcrumbs = new Dictionary<long, string>();
        /// <summary>
        /// Tags from the most recent feed response. The filter screen builds its tag buttons from
        /// this list, so it reflects the last page fetched.
        /// </summary>
        List<String> l_DiscoverTags = new List<String>();
        /// <summary>
        /// Latest text in the search entry. The search debounce compares against it to tell whether
        /// typing has continued. Closing the filter screen sends it again.
        /// </summary>
        string s_SearchTerm = "";
        /// <summary>
        /// Tags chosen on the filter screen. When the list is not empty, feed items are filtered on
        /// the device after each fetch. It is cleared whenever a container is entered or left.
        /// </summary>
        List<String> l_SelectedFilters = new List<String>();

        /// <summary>
        /// False draws the feed as two-column image tiles and true as single-column rows. The
        /// filter screen's toggle changes it, and the change shows on the next clearing redraw.
        /// </summary>
        bool b_DiscoverListView;

        /// <summary>
        /// Stores the inputs, resolves the channel, sets up the two rows and draws the content. The
        /// grid is filled before the constructor returns.
        /// </summary>
        public CampusChannel(DataManager _dataManager, string _Channel, List<Channel> _Channels)
        {
            dataManager = _dataManager;
            CurrentChannel = _Channel;
            l_Channels = _Channels;
            // The match ignores case, so a request for "News" finds a channel named "news". It
            // gives null when no name matches.
            ch_CurrentChannel = l_Channels.FirstOrDefault(t => t.Name.ToLower() == CurrentChannel.ToLower());

            g_Body = this;
            // Row 0 sizes to its content and row 1 takes the remaining height. Only the Discover
            // layout puts anything in row 0; the other layouts place their content in row 1.
            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            DrawContent();
        }

        /// <summary>
        /// Chooses the layout by priority. If any Legacy child exists, only the legacy page is
        /// drawn. Otherwise, any Discover child gives the feed. Otherwise, slider widgets and tiles
        /// are stacked. A channel holding both Legacy and Discover children therefore never shows
        /// the feed.
        /// </summary>
        private void DrawContent()
        {
            Grid g_Content = new Grid();

            if (ch_CurrentChannel.Children.Count(w => w is Legacy) > 0)
            {
                // Two rows: the legacy drawer goes into row 1 of g_Content and row 0 stays empty.
                // The whole g_Content then goes into row 1 of the body.
                g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });


                // This branch is entered only when a Legacy child exists, and the first Legacy
                // child is the one drawn.
                var widget = ch_CurrentChannel.Children.FirstOrDefault();
                if (widget == null)
                {
                    return;
                }

                // Picks the first Legacy child and matches its Page by substring, ignoring case,
                // testing stats, news, bookshelf and default in that order. "MyStats" therefore
                // draws statistics. A page that matches none of them adds nothing to the body.
                Legacy leg = (Legacy)ch_CurrentChannel.Children.First(w => w is Legacy);
                if (leg.Page.ToLower().Contains("stats"))
                {
                    // Takes the top page of the main navigation stack and casts it to Menu for the
                    // drawer. An empty stack gives null, which is passed on as null.
                    Bravatec.Xamarin.Forms.Menu.Menu cmp = (Bravatec.Xamarin.Forms.Menu.Menu)Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();

                    var dr = new DrawMyStats(dataManager, cmp, dataManager.MultiUser.MultiUserId);
                    g_Content.Children.Add(dr, 0, 1);
                    g_Body.Children.Add(g_Content, 0, 1);
                }
                else if (leg.Page.ToLower().Contains("news"))
                {
                    var dr_dw = new DrawNews(dataManager, g_Content, this);
                    g_Content.Children.Add(dr_dw, 0, 1);
                    g_Body.Children.Add(g_Content, 0, 1);
                }
                else if (leg.Page.ToLower().Contains("bookshelf"))
                {
                    Bravatec.Xamarin.Forms.Menu.Menu cmp = (Bravatec.Xamarin.Forms.Menu.Menu)Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                    var dr_dw = new DrawBookshelf(dataManager, 0, cmp);
                    g_Content.Children.Add(dr_dw, 0, 1);
                    g_Body.Children.Add(g_Content, 0, 1);
                }
                else if (leg.Page.ToLower().Contains("default"))
                {
                    Bravatec.Xamarin.Forms.Menu.Menu cmp = (Bravatec.Xamarin.Forms.Menu.Menu)Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                    var dr = new DrawLegacyCourses(dataManager, null, cmp);
                    g_Content.Children.Add(dr, 0, 1);
                    g_Body.Children.Add(g_Content, 0, 1);
                }
            }
            else if (ch_CurrentChannel.Children.Count(w => w is Discover) > 0)
            {
                // The Discover layout. gr_Tiles becomes the header row with the search entry and
                // the filter button. DrawDiscover(true) then builds the feed grid as the body's
                // second child.
                var gr_Tiles = new Grid
                {
                    BackgroundColor = Color.Transparent
                };
                g_Content = gr_Tiles;
                // One header row 60 high. The star column holds the search entry and the 60-wide
                // column holds the filter button.
                gr_Tiles.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60, GridUnitType.Absolute) });
                gr_Tiles.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gr_Tiles.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });

                var searchEntry = new Entry
                {
                    BackgroundColor = Color.White,
                    TextColor = dataManager.Options.DarkText,
                    Margin = 10,
                    Placeholder = "Search...",
                    AutomationId = "Campus Discover Search"
                };
                gr_Tiles.Children.Add(searchEntry);
                // Each keystroke records the latest text and starts its own delayed search. Only
                // the timer whose term is still current when it fires triggers a redraw.
                searchEntry.TextChanged += (object sender, TextChangedEventArgs e) =>
                {
                    s_SearchTerm = e.NewTextValue;

                    GetSearchResultsAsync(e.NewTextValue);
                };

                // Column 1 stacks a grey rounded box, the refine icon and then a transparent box.
                // Because the transparent box is added last it lies on top and takes the taps.
                gr_Tiles.Children.Add(new BoxView { Color = Color.FromHex("E2E2E8"), CornerRadius = 3, Margin = 10 }, 1, 0);
                gr_Tiles.Children.Add(new SvgCachedImage
                {
                    Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.refine.svg"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = 20
                }, 1, 0);





                var bx_Filter = new BoxView { Color = Color.Transparent, CornerRadius = 0, Margin = 0, AutomationId = "Discover Filter" };

                bx_Filter.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // Builds the filter screen from the tags of the latest feed page and adds
                        // it across rows 0 to 2 of the body. It covers the search bar and the feed
                        // until its close button removes it.
                        Grid g_FilterScreen = DrawDiscoverFilterScreen(l_DiscoverTags);
                        g_Body.Children.Add(g_FilterScreen, 0, 1, 0, 2);
                    })
                });

                gr_Tiles.Children.Add(bx_Filter, 1, 0);
                // Added with no cell given, so the header lands in row 0, column 0 of the body.
                g_Body.Children.Add(gr_Tiles);
                // First page, clearing any previous entries and sending no search term.
                DrawDiscover(true);
            }
            else
            {
                // Neither legacy nor Discover: slider widgets are added first, then tiles, all
                // into one vertical stack placed in body row 1.
                StackLayout sl_Tiles = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

                if (ch_CurrentChannel.Children.Count(t => t is UserProgress || t is List) > 0)
                {
                    DrawSliderWidgets(ch_CurrentChannel.Children.Where(t => t is UserProgress || t is List).ToList(), sl_Tiles);
                }

                if (ch_CurrentChannel.Children.Count(t => t is Tile) > 0)
                {
                    // TwoColumns is true only when something has already been added to sl_Tiles by
                    // the slider step. A channel with tiles alone gets a single column.
                    DrawTiles(ch_CurrentChannel.Children.Where(t => t is Tile).ToList(), sl_Tiles, sl_Tiles.Children.Count > 0);
                }

                g_Body.Children.Add(sl_Tiles, 0, 1);
            }
        }

        /// <summary>
        /// Lays out the tiles row by row in one or two columns. With 5 tiles and two columns the
        /// cells are (0,0), (1,0), (0,1), (1,1) and (0,2), giving three rows. The finished grid is
        /// appended to sl_Tiles.
        /// </summary>
        private void DrawTiles(List<IChannelObject> list, StackLayout sl_Tiles, bool TwoColumns)
        {
            int cols = TwoColumns ? 2 : 1;

            var tileHolder = new Grid();
            for (int i = 0; i < cols; i++)
            {
                tileHolder.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            // Fixed row height for two-column tiles: 400 on a tablet-width page and 200 otherwise.
            int tileHeight = b_TabletView ? 400 : 200;
            // row starts at -1 so that the first tile's new row makes it 0. linkCount numbers the
            // tiles that have no navigate action, for their automation ids.
            int row = -1, col = 0, pos = 0, linkCount = 0;
            foreach (var channelObject in list)
            {
                col = pos % cols;
                //is this tile in column 0 then add a row to the grid
                if (col == 0)
                {
                    if (TwoColumns)
                    {
                        // Two-column rows get a fixed height. Single-column rows size to content,
                        // so each tile's HeightRequest decides the height.
                        tileHolder.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(tileHeight, GridUnitType.Absolute) });
                    }
                    else
                    {
                        tileHolder.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    }

                    row++;
                }

                var tile = (Tile)channelObject;
                // Page width less 20. It drives the single-column tile height and the progress bar
                // width.
                var appWidth = Application.Current.MainPage.Width - 20;
                double height = 0;
                if (TwoColumns)
                {
                    height = tileHeight;
                }
                else
                {
                    // The single-column height scales the width by Rowspan/(Colspan*2). With
                    // appWidth 380, Rowspan 1 and Colspan 1 this gives 190. Rowspan 2 with Colspan
                    // 1 gives 380.
                    height = (appWidth * tile.Rowspan) / (tile.Colspan * 2);
                }

                var gr_Tile = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = height
                };

                // Row 0 (star) holds the title and row 1 (auto) receives the progress bars later.
                // The image and the bottom gradient span both rows.
                gr_Tile.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                gr_Tile.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gr_Tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                var i_Media = new CachedImage
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill
                };

                // Only the first media entry is shown. An invalid URI throws inside the try and is
                // dropped, leaving the image without a source.
                if (tile.Media.Count > 0)
                {
                    try
                    {
                        i_Media.Source = ImageSource.FromUri(new Uri(tile.Media[0].Value.ToString()));
                    }
                    catch (Exception E) { }
                }

                gr_Tile.Children.Add(i_Media, 0, 1, 0, 2);

                // The darkening gradient is drawn only for tiles with content and when the option
                // is on. The canvas covers the lower half of the tile, and the ClassId
                // "ShadowBottom" makes the painter go from transparent to black downward.
                if (tile.Content.Count > 0 && dataManager.Options.ShowCampusTileGradient == true)
                {
                    var cv_Shadow = new SKCanvasView
                    {
                        ClassId = "ShadowBottom",
                        HeightRequest = height / 2,
                        VerticalOptions = LayoutOptions.End
                    };
                    cv_Shadow.PaintSurface += CanvasView_PaintShadowGradient;

                    gr_Tile.Children.Add(cv_Shadow, 0, 1, 0, 2);
                }


                // Create labels for title
                var content = tile.Content.FirstOrDefault(t => t.Name == "Text");

                // The title sits in row 0 with its text at the bottom edge, so it rests just above
                // any progress bars in row 1. It is empty unless a "Text" content entry exists.
                var la_Title = new Label
                {
                    Text = "",
                    FontSize = dataManager.Options.SecondaryTextSize,
                    TextColor = dataManager.Options.MenuTilesTitleColour,
                    Margin = new Thickness(10, 5),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    FontFamily = dataManager.Options.CampusTileFont
                };
                gr_Tile.Children.Add(la_Title, 0, 0);

                if (content != null)
                {
                    la_Title.Text = content.Value.ToString();
                }

                // The title defaults to Start. Only Center and End in the tile style change it;
                // any other value leaves Start.
                if (tile.Style != null)
                {
                    if (tile.Style.Horizontal != null)
                    {
                        switch (tile.Style.Horizontal)
                        {
                            case Bravatec.Core.Models.Api.Campus.List.Alignment.Center:
                                la_Title.HorizontalTextAlignment = TextAlignment.Center;
                                break;
                            case Bravatec.Core.Models.Api.Campus.List.Alignment.End:
                                la_Title.HorizontalTextAlignment = TextAlignment.End;
                                break;
                        }
                    }
                }

                // AddProgressBar is async void, so this call returns before its API request
                // finishes. The bars appear in row 1 of the tile some time after the tile is
                // shown.
                var progressContent = tile.Content.FirstOrDefault(t => t.Name == "Progress Bar");
                if (progressContent != null)
                {
                    // The width comes from the full page width even when tiles are in two columns.
                    double ProgressBarWidth = appWidth - 10;
                    AddProgressBar(ProgressBarWidth, tile, progressContent, gr_Tile);
                }

                // The frame clips the tile to rounded corners: radius 10 on iOS and 30 on other
                // platforms.
                var fr_Img = new CustomFrame
                {
                    IsClippedToBounds = true,
                    Margin = new Thickness(10, 5),
                    Padding = 0,
                    CornerRadius = new CornerRadius(Device.RuntimePlatform == "iOS" ? 10 : 30),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    BorderColor = Color.Transparent,
                    Content = gr_Tile
                };

                // A tile with a navigate action gets "Campus Tile - " plus its destination as its
                // automation id. Every other tile gets "Link n", numbered from 1 within this call.
                if (tile.Action.Any(t => t.Ref.ToLower() == "navigate"))
                {
                    fr_Img.AutomationId = "Campus Tile - " + tile.Action.First(t => t.Ref.ToLower() == "navigate").Value;
                }
                else
                {
                    linkCount++;
                    fr_Img.AutomationId = "Campus Tile - Link " + linkCount;
                }

                // A tap runs only the first action of the tile. Tiles with no actions ignore taps.
                fr_Img.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        if (tile.Action != null && tile.Action.Count > 0)
                        {
                            TileAction(tile.Action[0]);
                        }
                    })
                });

                // Placed at the column from pos % cols and the current row.
                tileHolder.Children.Add(fr_Img, col, row);
                pos++;
            }

            sl_Tiles.Children.Add(tileHolder);
        }

        /// <summary>
        /// Reads a "$$Id[Prop]" placeholder, POSTs to the endpoint named by the matching data
        /// source, and draws one bar per status. For "$$Key1[items]": IndexOf finds "[items]", the
        /// trim gives "items", and stripping "$$" and "[items]" leaves "Key1". A value without
        /// "$$", an unknown Id, or a data source with no properties draws nothing.
        /// </summary>
        private async void AddProgressBar(double ProgressBarWidth, Tile tile, Bravatec.Core.Models.Api.Campus.List.Content progressbar, Grid g_Tile)
        {
            Bravatec.Core.Models.Api.Campus.Status apiresult = null;
            string s_Additional = "";
            if ((progressbar.Value).ToString().StartsWith("$$"))
            {
                //$$Widget.Statistics.Key1[items]
                string datasourcePH = (progressbar.Value).ToString();
                if (datasourcePH.Contains("["))
                {
                    s_Additional = datasourcePH.Substring(datasourcePH.IndexOf("[")).Trim(new char[] { '[', ']' });
                }
                datasourcePH = datasourcePH.Replace("$$", "").Replace("[" + s_Additional + "]", "");

                DataSource datasource = tile.DataSource.FirstOrDefault(t => t.Id == datasourcePH);
                if (datasource != null)
                {
                    if (datasource.Properties != null)
                    {
                        if (datasource.Properties.Count > 0)
                        {
                            // Any exception from the call is discarded and apiresult stays null,
                            // so the method returns without bars.
                            try
                            {
                                (bool, Bravatec.Core.Models.Api.Campus.Status) tp_api = await api.CallApiAsync<Bravatec.Core.Models.Api.Campus.Status>("/v1/" + datasource.Properties[0].Value.ToString(), Bravatec.Xamarin.Forms.RequestMethod.POST);
                                // Only the returned object is used. If it is null the method
                                // returns below.
                                apiresult = tp_api.Item2;
                            }
                            catch (Exception E)
                            {
                            }
                        }
                    }
                }
            }

            if (apiresult == null)
            {
                return;
            }

            var li_StatusItems = new List<Bravatec.Core.Models.Api.Campus.Status>();

            var i_Percentage = (int)apiresult.Percentage;
            if (!string.IsNullOrWhiteSpace(s_Additional))
            {
                // Reads the named property by reflection. If the property is missing, or the value
                // is not a List<Status>, the list stays empty and no bars are drawn.
                li_StatusItems = apiresult.GetType().GetProperty(s_Additional)?.GetValue(apiresult) as List<Bravatec.Core.Models.Api.Campus.Status> ?? li_StatusItems;
            }
            else
            {
                // With no property named, one bar shows the overall percentage. Its empty Ref
                // leaves the left label blank.
                li_StatusItems.Add(new Bravatec.Core.Models.Api.Campus.Status() { Percentage = (int)apiresult.Percentage, Ref = "" });
            }

            // Each status gets a holder with two 30-high rows. Row 0 has the percentage on the
            // right and the Ref label on the left. Row 1 has the bar.
            StackLayout sl_ProgressBars = new StackLayout();
            foreach (var s in li_StatusItems)
            {
                var g_ProgressBarHolder = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 5)
                };
                g_ProgressBarHolder.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                g_ProgressBarHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                g_ProgressBarHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });

                // Rounded up, so 42.1 shows as 43%. With ProgressBarWidth 360 the fill is 360 * 43
                // / 100 = 154.8 wide.
                i_Percentage = (int)decimal.Ceiling(s.Percentage);
                g_ProgressBarHolder.Children.Add(new Label
                {
                    Text = i_Percentage + "%",
                    FontSize = dataManager.Options.SecondaryTextSize,
                    TextColor = dataManager.Options.MenuTilesTitleColour,
                    Margin = new Thickness(10, 5),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = dataManager.Options.CampusTileFont

                }, 0, 0);

                g_ProgressBarHolder.Children.Add(new Label
                {
                    Text = s.Ref,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    TextColor = dataManager.Options.MenuTilesTitleColour,
                    Margin = new Thickness(10, 5),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = dataManager.Options.CampusTileFont
                }, 0, 0);

                // A translucent full-width track. The fill added next sits in the same cell and
                // starts at the left, and being added later it is drawn on top.
                g_ProgressBarHolder.Children.Add(new BoxView
                {
                    Color = Color.FromRgba(242, 242, 249, 100),
                    CornerRadius = 8,
                    HeightRequest = 16,
                    Margin = 5,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = ProgressBarWidth,
                }, 0, 1);

                g_ProgressBarHolder.Children.Add(new BoxView
                {
                    Color = dataManager.Options.MenuTilesTitleColour,
                    CornerRadius = 8,
                    HeightRequest = 16,
                    Margin = 5,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = ProgressBarWidth * i_Percentage / 100,
                }, 0, 1);

                sl_ProgressBars.Children.Add(g_ProgressBarHolder);
            }
            // All bars go into row 1, column 0 of the tile grid, beneath the title row.
            g_Tile.Children.Add(sl_ProgressBars, 0, 1);
        }

        /// <summary>
        /// Fetches one feed page and draws it. A clearing call resets to page 1 and rebuilds the
        /// grid, including the breadcrumb bar. An appending call requests the next page and adds
        /// rows after the existing ones. searchTerm is sent only when it is not blank.
        /// </summary>
        internal void DrawDiscover(bool b_ClearEntries, string searchTerm = "")
        {
            if (b_EndReached && !b_ClearEntries)
            {
                return;
            }

            // For example, an appending call after page 2 asks for page 3, while any clearing call
            // asks for page 1.
            i_DiscoverPage = b_ClearEntries ? (short)1 : (short)(i_DiscoverPage + 1);

            // Twelve items per page. The same number decides below whether the end has been
            // reached.
            short i_PageSize = 12;
            // Uses the channel's first Discover widget, and assumes its data source has at least one
            // property. Otherwise the fetch throws and shows the API fault message.
            Discover widget = (Discover)ch_CurrentChannel.Children.First(w => w is Discover);
            var payload = new WidgetList { Page = i_DiscoverPage, PageSize = i_PageSize, Variables = new List<Variable>() };

            // Inside a container its id is sent as the "filter" variable, so the feed returns that
            // container's items.
            if (i_ParentGroupId > 0)
                payload.Variables.Add(new Variable { Name = "[campus].[feed_item]", Ref = "filter", Value = i_ParentGroupId });

            if (!string.IsNullOrWhiteSpace(searchTerm))
                payload.Variables.Add(new Variable { Name = "[campus].[feed_item]", Ref = "text", Value = searchTerm });


            try
            {
                // The request runs on the thread pool and the calling thread waits for its result.
                // A failure inside it, or a null result, ends up in the catch below, which shows
                // the API fault message.
                Feed feedResults = Task.Run(async () =>
                {
                    return await api.CallApiAsync<Feed>(string.Format("/v1/{0}", widget.DataSource[0].Properties[0].Value), Bravatec.Xamarin.Forms.RequestMethod.POST, payload);
                }).Result.Item2;

                // For example, 12 items means more may follow, and 7 means the end. If the last
                // page holds exactly 12, the next appending call gets 0 items and then sets the
                // flag.
                b_EndReached = feedResults.Items.Count < i_PageSize;
                // Replaced on every fetch, so the filter screen offers the tags of the last page
                // received.
                l_DiscoverTags = feedResults.Tags;

                Grid g_Tiles;
                // The header is body child 0 and the feed grid, once created, is child 1. The
                // existing grid is reused and its ClassId updated to the current parent group id.
                if (g_Body.Children.Count > 1 && g_Body.Children[1] is Grid)
                {
                    g_Tiles = (Grid)g_Body.Children[1];
                    g_Tiles.ClassId = i_ParentGroupId.ToString();
                }
                else
                {
                    g_Tiles = new Grid
                    {
                        BackgroundColor = Color.FromHex("EAEAEF"),
                        ClassId = i_ParentGroupId.ToString(),
                        StyleId = "Tiles",
                        RowSpacing = 0,
                        ColumnSpacing = 0
                    };

                    g_Body.Children.Add(g_Tiles, 0, 1);
                }

                // row is passed as the running row index to both views, and col as the column to
                // the grid view.
                int row = -1, col = 0;
                // A clearing redraw empties the grid and rebuilds its columns: one for the list
                // view and two for the grid view.
                if (b_ClearEntries)
                {
                    g_Tiles.Children.Clear();
                    g_Tiles.RowDefinitions.Clear();
                    g_Tiles.ColumnDefinitions.Clear();

                    g_Tiles.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                    if (!b_DiscoverListView)
                    {
                        g_Tiles.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    }

                    // Inside a container, a white bar with a back arrow and the current level's
                    // name fills row 0 across all columns. Tapping it goes up one level.
                    if (l_DiscoverBreadcrumbs.Count > 0)
                    {
                        var g_DiscoverBreadcrumb = new Grid
                        {
                            BackgroundColor = Color.White
                        };
                        g_DiscoverBreadcrumb.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
                        g_DiscoverBreadcrumb.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
                        g_DiscoverBreadcrumb.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                        var img_Back = new CachedImageExtended
                        {
                            Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.HierarchyNext.png"),
                            Rotation = 180,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            HeightRequest = 30,
                            WidthRequest = 30,
                        };
                        g_DiscoverBreadcrumb.Children.Add(img_Back);

                        g_DiscoverBreadcrumb.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command(() =>
                            {
                                // With breadcrumbs {5:"A", 9:"B"}, a tap removes 9, sets the
                                // parent to 5 and redraws with "A" in the bar. Removing the only
                                // entry sets the parent to 0, and the bar then disappears.
                                l_DiscoverBreadcrumbs.Remove(l_DiscoverBreadcrumbs.Last().Key);
                                l_SelectedFilters.Clear();
                                i_ParentGroupId = l_DiscoverBreadcrumbs.Count > 0 ? (int)l_DiscoverBreadcrumbs.Last().Key : 0;
                                DrawDiscover(true);
                            })
                        });

                        g_DiscoverBreadcrumb.Children.Add(new Label
                        {
                            Text = l_DiscoverBreadcrumbs.Last().Value,
                            TextColor = Color.Black,
                            FontSize = dataManager.Options.SecondaryTextSize,
                            FontFamily = dataManager.Options.TextFamily,
                            Margin = new Thickness(10, 0),
                            VerticalTextAlignment = TextAlignment.Center
                        }, 1, 0);

                        g_Tiles.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                        g_Tiles.Children.Add(g_DiscoverBreadcrumb, 0, g_Tiles.ColumnDefinitions.Count, 0, 1);

                        // With a breadcrumb in row 0, the first item lands in row 1.
                        row = 0;
                    }
                }
                else
                {
                    // Appending continues after the last existing row. i_Item restarts at 0 for
                    // every page, so an appended page in the grid view always begins on a fresh
                    // row.
                    row = g_Tiles.RowDefinitions.Count - 1;
                }

                // "No Results" appears only when the first page is empty. An empty appended page
                // simply adds nothing.
                if (i_DiscoverPage == 1 && feedResults.Items.Count == 0)
                {
                    g_Tiles.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    g_Tiles.Children.Add(new Label
                    {
                        Text = "No Results",
                        TextColor = dataManager.Options.DarkText,
                        FontSize = dataManager.Options.SecondaryTextSize,
                        Margin = new Thickness(0, 50),
                        FontFamily = dataManager.Options.TextFamilyBold,
                        VerticalTextAlignment = TextAlignment.Start,
                        HorizontalTextAlignment = TextAlignment.Center
                    }, 0, b_DiscoverListView ? 1 : 2, 0, 1);
                    return;
                }

                int i_Item = 0;
                foreach (var item in feedResults.Items)
                {
                    // With no filters selected every item is drawn. Otherwise an item is drawn
                    // only if it has a "tag" property whose value is selected. Skipped items are
                    // not counted in i_Item, so the drawn tiles still pair up two per row.
                    var tag = item.Properties.FirstOrDefault(t => t.Ref == "tag");
                    if (tag == null && l_SelectedFilters.Count > 0)
                    {
                        continue;
                    }
                    if (tag != null && l_SelectedFilters.Count > 0 && l_SelectedFilters.Contains(tag.Value.ToString()) == false)
                    {
                        continue;
                    }

                    if (b_DiscoverListView)
                    {
                        DrawDiscoverListRow(item, g_Tiles, ref row);
                    }
                    else
                    {
                        DrawDiscoverGridTile(item, g_Tiles, ref col, ref row, ref i_Item);
                    }

                    // The count of drawn items. The grid view uses its parity to start a new row
                    // on even counts.
                    i_Item++;
                }
            }
            catch (Exception e)
            {
                // Any exception in fetching or drawing lands here. Whatever was already added to
                // the grid stays in place.
                dataManager.APIFaultMessage("Campus/Discover");
            }
        }

        /// <summary>
        /// Draws one 80-high row: an 80-wide image cell, a star-width name cell, and a 1-pixel
        /// divider along the bottom of both cells. A tap runs DiscoverAction.
        /// </summary>
        private void DrawDiscoverListRow(Item item, Grid g_Tiles, ref int i_Row)
        {
            // An item counts as pinned when any property has the Ref "pinned", ignoring case. The
            // property's value is not read.
            var isPinned = item.Properties.Any(a => a.Ref.ToLower() == "pinned");

            g_Tiles.RowDefinitions.Add(new RowDefinition { Height = 80 });
            // The counter advances before the row is placed, so the caller's row index always
            // names the last row used.
            i_Row++;

            var g_Tile = new Grid
            {
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            g_Tile.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Absolute) });
            g_Tile.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            g_Tile.Children.Add(new BoxView
            {
                Color = Color.FromHex("ECEBEF"),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            }, 0, 2, 0, 1);


            var i_Media = new CachedImageExtended
            {
                DownsampleToViewSize = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                Margin = 10
            };

            // Only the first media entry is shown. An invalid URI throws and is dropped, leaving
            // the image without a source.
            if (item.Media.Count > 0)
            {
                try
                {
                    i_Media.Source = ImageSource.FromUri(new Uri(item.Media[0].Value.ToString()));
                }
                catch (Exception E) { }
            }

            g_Tile.Children.Add(i_Media, 0, 0);

            // The content entry with Ref "text" supplies the label. It is also passed to
            // DiscoverAction as the breadcrumb name.
            var Name = item.Content.FirstOrDefault(t => t.Ref == "text");

            // No label is added when there is no "text" entry. A pinned row's label gets a 30
            // right margin.
            if (Name != null)
            {
                g_Tile.Children.Add(new Label
                {
                    Text = Name.Value.ToString(),
                    TextColor = dataManager.Options.DarkText,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    Margin = isPinned ? new Thickness(10, 0, 30, 10) : new Thickness(10, 0),
                    FontFamily = dataManager.Options.CampusTileFont,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                }, 1, 0);
            }

            // Added without a cell, so the pin icon sits in row 0, column 0, against the end of
            // that cell.
            if (isPinned)
            {
                g_Tile.Children.Add(new SvgCachedImage
                {
                    HorizontalOptions = LayoutOptions.End,
                    HeightRequest = 25,
                    WidthRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = 5,                    
                    Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.pinwhite.svg")
                });
            }


            // The id uses the row index. Rows are counted after any breadcrumb row, so the first
            // item is "Discover Tile 1" when a breadcrumb is shown.
            g_Tile.AutomationId = "Discover Tile " + i_Row;
            g_Tile.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    DiscoverAction(item, Name);
                })
            });

            g_Tiles.Children.Add(g_Tile, 0, i_Row);
        }

        /// <summary>
        /// Debounces typing. Each call schedules a one-shot 1-second timer holding its own term,
        /// and redraws only if s_SearchTerm still equals that term when the timer fires. Typing
        /// "ab" quickly makes the "a" timer do nothing and the "ab" timer search. Clearing the text
        /// searches with no term.
        /// </summary>
        private async void GetSearchResultsAsync(string searchTerm)
        {
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (this.s_SearchTerm == searchTerm)
                {
                    // A new search clears the breadcrumbs and searches from the top level.
                    this.l_DiscoverBreadcrumbs.Clear();
                    this.i_ParentGroupId = 0;
                    this.DrawDiscover(true, searchTerm);
                }
                // Returning false makes each timer fire only once.
                return false;
            });
        }

        /// <summary>
        /// Places tiles two per row, each row 200 high. Even counts start a new row in column 0 and
        /// odd counts move to column 1. For i_Item 0, 1 and 2 the cells are (0,r), (1,r) and
        /// (0,r+1).
        /// </summary>
        private void DrawDiscoverGridTile(Item item, Grid g_Tiles, ref int i_Column, ref int i_Row, ref int i_Item)
        {
            var isPinned = item.Properties.Any(a => a.Ref.ToLower() == "pinned");

            int tileHeight = 200;
            if (i_Item % 2 == 0)
            {
                g_Tiles.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(tileHeight, GridUnitType.Absolute) });
                i_Column = 0;
                i_Row++;
            }
            else
            {
                i_Column++;
            }

            var g_Tile = new Grid
            {
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true
            };

            g_Tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The first image's ClassId is "{id}|0". Any extra media become images "{id}|1",
            // "{id}|2" and so on at opacity 0 in the same cell, which the timer below cycles
            // through.
            var i_Media = new Image
            {
                ClassId = item.Id + "|0",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };
            g_Tile.Children.Add(i_Media, 0, 0);

            if (item.Media.Count > 0)
            {
                try
                {
                    i_Media.Source = ImageSource.FromUri(new Uri(item.Media[0].Value.ToString()));

                    for (int i = 1; i < item.Media.Count; i++) // Start at [1]
                    {
                        g_Tile.Children.Add(new Image
                        {
                            ClassId = item.Id + "|" + i,
                            Opacity = 0,
                            Source = ImageSource.FromUri(new Uri(item.Media[i].Value.ToString())),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Aspect = Aspect.AspectFill
                        }, 0, 0);
                    }

                    // Every 2 seconds this fades the visible image out and the next one in,
                    // wrapping back to index 0. The timer stops once a redraw has removed the tile.
                    Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                    {
                        // Find the one that's visible
                        var fromImage = (Image)g_Tile.Children.FirstOrDefault(f => f is Image && f.Opacity != 0);

                        // Get ClassId (1,2)
                        int currentCLassId;
                        // The index is read after the "|", so "12|1" gives 1 and the next id is
                        // "12|2". If that image does not exist the id wraps to "12|0". Each fade
                        // takes 250 ms.
                        int.TryParse(fromImage.ClassId.Substring(fromImage.ClassId.IndexOf("|") + 1), out currentCLassId);

                        currentCLassId++;
                        var nextClassId = fromImage.ClassId.Substring(0, fromImage.ClassId.IndexOf("|") + 1) + currentCLassId;
                        var toImage = (Image)g_Tile.Children.FirstOrDefault(f => f is Image && f.ClassId == nextClassId);
                        if (toImage == null)
                        {
                            // If none found the go back to the first image
                            nextClassId = fromImage.ClassId.Substring(0, fromImage.ClassId.IndexOf("|") + 1) + "0";
                            toImage = (Image)g_Tile.Children.FirstOrDefault(f => f is Image && f.ClassId == nextClassId);
                        }

                        if (fromImage != null)
                        {
                            fromImage.FadeTo(0, 250);
                        }
                        if (toImage != null)
                        {
                            toImage.FadeTo(1, 250);
                        }

                        // g_Tile's parent is the frame fr_Tile, so the timer keeps running only
                        // while that frame is still a child of g_Tiles.
                        return g_Tiles.Children.Contains(g_Tile.Parent as View); // return false to not continue.
                    });
                }
                catch (Exception E) { }

            }

            var Name = item.Content.FirstOrDefault(t => t.Ref == "text");

            // The name banner sits at the top of the tile in white text over the dark top
            // gradient. A pinned tile's banner gets a 30 right margin to leave room for the pin
            // icon.
            var la_Banner = new Label
            {
                Text = Name != null ? Name.Value.ToString() : "",
                TextColor = Color.White,
                FontSize = dataManager.Options.SecondaryTextSize,
                Margin = isPinned ? new Thickness(15, 12, 30, 12) : new Thickness(15, 12),
                FontFamily = dataManager.Options.CampusTileFont
            };

            g_Tile.AutomationId = "Discover Tile " + i_Item;
            g_Tile.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    DiscoverAction(item, Name);
                })
            });



            // The frame clips the tile to rounded corners: radius 10 on iOS and 30 on other
            // platforms.
            var fr_Tile = new CustomFrame
            {
                IsClippedToBounds = true,
                Margin = new Thickness(10),
                Padding = 0,
                CornerRadius = new CornerRadius(Device.RuntimePlatform == "iOS" ? 10 : 30),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                BorderColor = Color.Transparent
            };

            #region Shadow
            // ClassId "ShadowTop" makes the painter run from opaque black at the top to
            // transparent. The canvas covers the top 100 of the 200-high tile.
            var cv_Shadow = new SKCanvasView
            {
                ClassId = "ShadowTop",
                HeightRequest = tileHeight / 2,
                VerticalOptions = LayoutOptions.Start
            };
            cv_Shadow.PaintSurface += CanvasView_PaintShadowGradient;
            g_Tile.Children.Add(cv_Shadow);
            #endregion

            // Children are drawn in the order added: images, then the gradient, then the banner,
            // then the pin. The text therefore stays above the gradient and the gradient above the
            // images.
            fr_Tile.Content = g_Tile;
            g_Tile.Children.Add(la_Banner);


            if (isPinned)
            {
                g_Tile.Children.Add(new SvgCachedImage
                {
                    HorizontalOptions = LayoutOptions.End,
                    HeightRequest = 25,
                    WidthRequest = 25,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = 5,
                    Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.pinwhite.svg")
                });
            }

            g_Tiles.Children.Add(fr_Tile, i_Column, i_Row);
        }

        /// <summary>
        /// Builds a full-screen overlay with three rows: a 60-high header with title and close
        /// button, the list/grid toggle, and a scrolling grid of tag buttons. Tag taps change
        /// l_SelectedFilters and their own colours at once. Nothing is fetched until close, which
        /// removes the overlay and redraws page 1.
        /// </summary>
        private Grid DrawDiscoverFilterScreen(List<string> l_Tags)
        {
            var g_FilterScreen = new Grid
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            g_FilterScreen.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            g_FilterScreen.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_FilterScreen.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Divider lines along the bottoms of rows 0 and 1.
            g_FilterScreen.Children.Add(new BoxView
            {
                Color = Color.FromHex("A09EB2"),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            }, 0, 0);
            g_FilterScreen.Children.Add(new BoxView
            {
                Color = Color.FromHex("A09EB2"),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            }, 0, 1);

            g_FilterScreen.Children.Add(new Label { Text = "Filters", FontSize = dataManager.Options.LargeTextSize, TextColor = Color.Black, FontFamily = dataManager.Options.TextFamilyBold, HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(15, 0) });
            var gr_Close = new Grid // CLose
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 0)
            };
            gr_Close.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
            gr_Close.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });

            gr_Close.Children.Add(new BoxView { Color = Color.FromHex("E2E2E8"), CornerRadius = 3 });
            gr_Close.Children.Add(new CachedImageExtended { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png"), DownsampleToViewSize = true, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin = 10 });

            // Added without a cell, so this transparent box fills all of row 0. A tap anywhere on
            // the header closes the screen.
            var bx_Close = new BoxView { Color = Color.Transparent, CornerRadius = 0, Margin = 0, AutomationId = "Discover Filter Close" };
            bx_Close.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    g_Body.Children.Remove(g_FilterScreen);
                    // The redraw keeps the current breadcrumbs and parent group and sends the
                    // stored search term, so only the filters and the view mode change the result.
                    DrawDiscover(true, s_SearchTerm);
                })
            });

            g_FilterScreen.Children.Add(gr_Close);
            g_FilterScreen.Children.Add(bx_Close);

            // A primary-coloured pill sits behind two white boxes inset by 1. The selected half is
            // primary with a white icon, and the other half shows white with a primary outline and
            // a dark icon.
            var g_DisplayOption = new Grid
            {
                Margin = 20
            };
            g_DisplayOption.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            g_DisplayOption.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            g_DisplayOption.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40, GridUnitType.Absolute) });

            var bx_DisplayList = new BoxView
            {
                CornerRadius = new CornerRadius(20, 0, 20, 0),
                Color = b_DiscoverListView ? dataManager.Options.Primary : Color.White,
                Margin = 1,
                ClassId = "List",
                AutomationId = "Discover Filter List"
            };
            var bx_DisplayGrid = new BoxView
            {
                CornerRadius = new CornerRadius(0, 20, 0, 20),
                Color = !b_DiscoverListView ? dataManager.Options.Primary : Color.White,
                Margin = 1,
                ClassId = "Grid",
                AutomationId = "Discover Filter Grid"
            };
            var svg_DisplayList = new SvgCachedImage
            {
                Source = SvgImageSource.FromResource(string.Concat("Bravatec.Xamarin.Shell.Images.discover_list_", b_DiscoverListView ? "white" : "dark", ".svg")),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                Aspect = Aspect.AspectFit,
                ClassId = "List",
                Margin = 5,
                AutomationId = "Discover Filter List"
            };
            var svg_DisplayGrid = new SvgCachedImage
            {
                Source = SvgImageSource.FromResource(string.Concat("Bravatec.Xamarin.Shell.Images.discover_grid_", !b_DiscoverListView ? "white" : "dark", ".svg")),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                Aspect = Aspect.AspectFit,
                ClassId = "Grid",
                Margin = 5,
                AutomationId = "Discover Filter Grid"
            };

            g_DisplayOption.Children.Add(new BoxView { CornerRadius = new CornerRadius(20), Color = dataManager.Options.Primary }, 0, 2, 0, 1);
            g_DisplayOption.Children.Add(bx_DisplayList, 0, 0);
            g_DisplayOption.Children.Add(bx_DisplayGrid, 1, 0);
            g_DisplayOption.Children.Add(svg_DisplayList, 0, 0);
            g_DisplayOption.Children.Add(svg_DisplayGrid, 1, 0);

            // One recognizer serves all four views. DiscoverDrawType_Tapped tells them apart by
            // the sender's ClassId.
            TapGestureRecognizer tbr_DrawType = new TapGestureRecognizer();
            tbr_DrawType.Tapped += DiscoverDrawType_Tapped;
            bx_DisplayList.GestureRecognizers.Add(tbr_DrawType);
            bx_DisplayGrid.GestureRecognizers.Add(tbr_DrawType);
            svg_DisplayList.GestureRecognizers.Add(tbr_DrawType);
            svg_DisplayGrid.GestureRecognizers.Add(tbr_DrawType);

            g_FilterScreen.Children.Add(g_DisplayOption, 0, 1);

            // Tags
            if (l_Tags.Count > 0)
            {
                // Tag columns depend on page width: 1 below 350, 3 above 900, 2 otherwise, and
                // also 2 when there is no main page.
                var g_Tags = new Grid { HorizontalOptions = LayoutOptions.Fill };

                int cols = 2;
                if (Application.Current.MainPage?.Width < 350)
                    cols = 1;
                if (Application.Current.MainPage?.Width > 900)
                    cols = 3;

                for (int i = 0; i < cols; i++)
                {
                    g_Tags.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                }

                g_Tags.Children.Add(new Label { Text = "Tags", FontSize = dataManager.Options.SecondaryTextSize, TextColor = Color.Black, FontFamily = dataManager.Options.TextFamilyBold, HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(15, 0) });

                // row is incremented before each new line of tags, so tags start at row 1 under
                // the heading. Five tags in two columns fill rows 1, 1, 2, 2 and 3.
                int row = 0, column = 0, padding = 15;

                for (int i = 0; i < l_Tags.Count; i++)
                {
                    var tag = l_Tags[i];
                    column = i % cols;
                    if (column == 0)
                    {
                        g_Tags.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        row++;
                    }

                    // The ClassId holds the tag text, and the tap handler reads it back to toggle
                    // the filter.
                    var g_Tag = new Grid
                    {
                        ClassId = tag,
                        Margin = new Thickness(padding, 5)
                    };
                    g_Tag.RowDefinitions.Add(new RowDefinition { Height = 40 });

                    // An outer primary box with an inner box inset by 1 makes an outline. A
                    // selected tag fills the inner box with primary and turns its label white.
                    g_Tag.Children.Add(new BoxView
                    {
                        Color = dataManager.Options.Primary,
                        CornerRadius = 3
                    });

                    g_Tag.Children.Add(new BoxView
                    {
                        Color = l_SelectedFilters.Contains(tag) ? dataManager.Options.Primary : Color.White,
                        CornerRadius = 3,
                        Margin = 1
                    });

                    g_Tag.Children.Add(new Label
                    {
                        Text = tag,
                        FontFamily = dataManager.Options.TextFamily,
                        FontSize = dataManager.Options.PrimaryTextSize,
                        TextColor = l_SelectedFilters.Contains(tag) ? Color.White : Color.Black,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(5, 0)
                    });

                    g_Tag.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            // Children[1] and Children[2] depend on the add order above: outline
                            // box, then inner box, then label.
                            if (l_SelectedFilters.Contains(g_Tag.ClassId))
                            {
                                l_SelectedFilters.Remove(g_Tag.ClassId);
                                ((BoxView)g_Tag.Children[1]).Color = Color.White;
                                ((Label)g_Tag.Children[2]).TextColor = Color.Black;
                            }
                            else
                            {
                                l_SelectedFilters.Add(g_Tag.ClassId);
                                ((BoxView)g_Tag.Children[1]).Color = dataManager.Options.Primary;
                                ((Label)g_Tag.Children[2]).TextColor = Color.White;
                            }
                        })
                    });

                    g_Tags.Children.Add(g_Tag, column, row);
                }

                var so_ScrollView = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = g_Tags };
                g_FilterScreen.Children.Add(so_ScrollView, 0, 2);
            }

            return g_FilterScreen;
        }

        /// <summary>
        /// Runs for taps on either half of the toggle. It looks up both boxes and both icons in the
        /// shared parent grid by ClassId "List" or "Grid". It acts only when the tapped half is
        /// white, meaning not yet selected: it swaps the colours and icons and sets
        /// b_DiscoverListView. Tapping the selected half changes nothing.
        /// </summary>
        protected void DiscoverDrawType_Tapped(object sender, EventArgs e)
        {
            var svg = sender as View;

            /**
             * Configure the evident & otherwise displays
             */
            var classid = svg.ClassId;
            var otherclassid = classid == "Grid" ? "List" : "Grid";

            var c_BoxFromClickedSvg = ((Grid)svg.Parent).Children.FirstOrDefault(t => t.ClassId == classid && t is BoxView) as BoxView;
            // This lookup does not filter by type. The boxes were added before the icons, so the
            // first child with that ClassId is the box.
            var c_BoxFromOtherSvg = ((Grid)svg.Parent).Children.FirstOrDefault(t => t.ClassId == otherclassid) as BoxView;
            var C_ClickedSvg = ((Grid)svg.Parent).Children.FirstOrDefault(t => t.ClassId == classid && t is SvgCachedImage) as SvgCachedImage;
            var c_OtherSvg = ((Grid)svg.Parent).Children.FirstOrDefault(t => t.ClassId == otherclassid && t is SvgCachedImage) as SvgCachedImage;

            if (c_BoxFromClickedSvg.Color == Color.White)
            {
                c_BoxFromClickedSvg.Color = dataManager.Options.Primary;

                if (c_BoxFromOtherSvg != null)
                    c_BoxFromOtherSvg.Color = Color.White;

                C_ClickedSvg.Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.discover_" + classid.ToLower() + "_white.svg");
                c_OtherSvg.Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.discover_" + otherclassid.ToLower() + "_dark.svg");

                b_DiscoverListView = c_BoxFromClickedSvg.ClassId == "List";
            }
        }

        /// <summary>
        /// Paints a vertical black gradient over the whole canvas, from its top centre to its
        /// bottom centre. "ShadowTop" runs from opaque to transparent and "ShadowBottom" from
        /// transparent to opaque. Any other ClassId gives two transparent stops, so nothing is
        /// visible.
        /// </summary>
        private void CanvasView_PaintShadowGradient(object sender, SKPaintSurfaceEventArgs e)
        {
            var c_canvasView = (SKCanvasView)sender;
            SKImageInfo c_info = e.Info;
            SKCanvas c_canvas = e.Surface.Canvas;

            // Clearing first makes each repaint start from a transparent surface.
            c_canvas.Clear();

            // vertical linear gradient
            using (SKPaint cl_paint_gradient = new SKPaint())
            {
                var colors = new SKColor[]
                {
                    new SKColor(0,0,0,c_canvasView.ClassId == "ShadowTop"?(byte)255:(byte)0),
                    new SKColor(0,0,0,c_canvasView.ClassId == "ShadowBottom"?(byte)255:(byte)0)
                };

                var p = new SKPoint(c_info.Width / 2, 0);
                var p1 = new SKPoint(c_info.Width / 2, c_info.Height);

                var shader = SKShader.CreateLinearGradient(p, p1, colors, new float[] { 0, 1 }, SKShaderTileMode.Clamp);

                cl_paint_gradient.Shader = shader;
                c_canvas.DrawPaint(cl_paint_gradient);
            }
        }

        /// <summary>
        /// Acts on the item's first action. "container" drills into the item and redraws,
        /// "absoluteurl" opens the value, and "resourcedownload" asks the API for a download URL
        /// and opens it. Other refs and items without actions do nothing.
        /// </summary>
        private void DiscoverAction(Item item, Bravatec.Core.Models.Api.Campus.List.Content Name)
        {
            if (item.Action.Count > 0)
            {
                var action = item.Action.FirstOrDefault();

                if (action.Ref.ToString() == "container")
                {
                    // A container item without an id is ignored.
                    if (item.Id.HasValue)
                    {
                        // An id already in the breadcrumbs keeps its place; an item without a text
                        // Name gets an empty breadcrumb.
                        l_DiscoverBreadcrumbs[item.Id.Value] = Name != null ? Name.Value.ToString() : "";
                        l_SelectedFilters.Clear();
                        // Entering a container: filters are cleared and the feed is redrawn from
                        // page 1 with the item's id as the "filter" variable.
                        i_ParentGroupId = (int)item.Id.Value;
                        DrawDiscover(true);
                    }
                }
                else if (action.Ref.ToString() == "absoluteurl")
                {
                    // The value must be an absolute URI, since the Uri constructor with
                    // UriKind.Absolute throws otherwise.
                    Device.OpenUri(new Uri(action.Value.ToString(), UriKind.Absolute));
                }
                else if (action.Ref.ToString() == "resourcedownload")
                {
                    // Only items carrying a "filename" property are downloaded.
                    if (item.Properties.FirstOrDefault(t => t.Ref == "filename") != null)
                    {
                        if (item.Action.Count > 0)
                        {
                            // Blocks on the network call. A failed call gives no response, and
                            // the fault message shows.
                            Response res = Task.Run(async () =>
                            {
                                // GET with the item id and the first action's Ref.
                                return await api.CallApiAsync<Response>(string.Format("/v1/campus/discover/item/{0}/action?Ref={1}", item.Id, item.Action[0].Ref), Bravatec.Xamarin.Forms.RequestMethod.GET);
                            }).Result.Item2;

                            if (res == null)
                            {
                                dataManager.APIFaultMessage("Campus/Discover");
                            }
                            else if (res.Items.Count > 0 && res.Items[0].Action.Count > 0)
                            {
                                // The URL is the first action value of the first returned item. A
                                // blank URL opens nothing.
                                string url = res.Items[0].Action[0].Value.ToString();
                                if (!string.IsNullOrWhiteSpace(url))
                                {
                                    Device.OpenUri(new Uri(url, UriKind.Absolute));
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Handles one tile action by its Ref. "navigate" maps the destination to a page, an
        /// external link or a notice. "relativeurl" switches channel or handles account paths.
        /// "absoluteurl" opens the destination. Any other Ref does nothing.
        /// </summary>
        internal void TileAction(Bravatec.Core.Models.Api.Campus.List.Action TileAction)
        {
            string action = TileAction.Ref;
            string destination = TileAction.Value.ToString();

            if (action == "navigate")
            {
                // FooterFocus is set for every navigate action, including ones that end without a
                // page.
                dataManager.Options.FooterFocus = destination;

                Page pg = null;
                // The destination must match a case exactly, so "Courses" falls to the default
                // branch.
                switch (destination)
                {
                    case "authorisations":
                        pg = new AuthsV2Main(dataManager, 0);
                        break;
                    case "appraisals":
                        pg = new AppraisalsPage(dataManager);
                        break;
                    case "bookshelf":
                        pg = new Bookshelf(dataManager, 0, null);
                        break;
                    case "bookshelf category":
                        // Needs an "id" property that parses as an int. For example, id "17" opens
                        // the bookshelf at category 17. A missing or non-numeric id opens nothing.
                        if (!TileAction.Properties.Any(t => t.Ref == "id"))
                        {
                            break;
                        }
                        int i_CategoryId;
                        if (!int.TryParse(TileAction.Properties.FirstOrDefault(t => t.Ref == "id").Value.ToString(), out i_CategoryId))
                        {
                            break;
                        }
                        pg = new Bookshelf(dataManager, i_CategoryId, null);
                        break;
                    case "courses":
                        // With the option on and no connection reported, an alert is shown on the
                        // main thread and no page is pushed.
                        if ((DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection") && (dataManager.Options.CheckForInternetOnCourses))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Application.Current.MainPage.DisplayAlert("No internet connection", "You must have an internet connection to use Courses", "OK");
                            });
                            break;
                        }
                        pg = new Courses(dataManager, null);
                        break;
                    case "events":
                        pg = new Events(dataManager);
                        break;
                    case "activity centre":
                        pg = new ActivityCenter(dataManager);
                        break;
                    case "stats":
                        pg = new Stats(dataManager);
                        break;
                    case "coffee chats":
                        // Opens only when the API check passes; otherwise nothing happens.
                        if (!BaseMenuData.CheckIsApiEnabled(dataManager))
                        {
                            break;
                        }
                        pg = new Screens.Public.CoffeeChat(dataManager);
                        break;
                    case "profile":
                    case "user profile":
                        pg = new UserProfile(dataManager, dataManager.MultiUser.MultiUserId, null);
                        break;
                    case "social learning":
                        pg = new SocialLearning(dataManager, 0, 0);
                        break;
                    case "messages":
                        pg = new MessagesPage(dataManager, 0);
                        break;
                    case "surveys":
                        pg = new Surveys(dataManager);
                        break;
                    case "news":
                        pg = new NewsPage(dataManager, 0, 0);
                        break;
                    case "videos":
                        pg = new Videos(dataManager, VideoTab.Videos, null);
                        break;
                    case "incidents":
                        pg = new IncidentsSites(dataManager);
                        break;
                    case "certificates":
                        pg = new StatsCertificates(dataManager, null);
                        break;
                    case "miles":
                        pg = new PointsHub(dataManager, dataManager.Options, false);
                        break;
                    case "quiz":
                        pg = new QuizHome(dataManager);
                        break;
                    case "prepped":
                        // Blocks on a single-sign-on lookup for a fixed URL. On failure (a false
                        // flag or null data) it opens the plain URL and returns. On success it
                        // opens a login URL whose return address is built from the application id
                        // and the lower-cased bundle identifier, with the token from Description.
                        var preppedUrl = "https://site-a.example/Pathway.aspx";
                        (bool, LookupResult) tu_prepped = Task.Run(async () =>
                        {
                            return await api.CallApiAsync<LookupResult>("/v1/account/user/sso?url=" + preppedUrl);
                        }).Result;
                        var b_prepped = tu_prepped.Item1;// bool status
                        var l_Data = tu_prepped.Item2;// LookupResult
                        if (!b_prepped || l_Data == null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Launcher.TryOpenAsync(new Uri(preppedUrl));
                            });
                            return;
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Launcher.TryOpenAsync(new Uri(string.Format("https://site-a.example/Login.aspx?ReturnUrl=cplapps{0}://{1}&SSO={2}", dataManager.Options.ApplicationId, DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower(), l_Data.Description)));
                        });

                        break;
                    case "pathway":
                        // The base URL can be replaced by a "Destination" property. The login URL
                        // is that base plus "/Login.aspx", with the token appended after "SSO=".
                        var s_PathwayUrl = "https://site-b.example/";
                        if (TileAction.Properties != null && TileAction.Properties.Count > 0)
                        {
                            if (TileAction.Properties.Exists(t => t.Ref == "Destination"))
                            {
                                s_PathwayUrl = TileAction.Properties.First(t => t.Ref == "Destination").Value.ToString();
                            }
                        }
                        (bool, LookupResult) tu_path = Task.Run(async () =>
                        {
                            return await api.CallApiAsync<LookupResult>("/v1/account/user/sso?url=" + s_PathwayUrl);
                        }).Result;
                        var b_path = tu_path.Item1;// bool status
                        var pathwayData = tu_path.Item2;// LookupResult
                        if (!b_path || pathwayData == null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Launcher.TryOpenAsync(new Uri(s_PathwayUrl));
                            });
                            return;
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Launcher.TryOpenAsync(new Uri(string.Format("{0}/Login.aspx?ReturnUrl=cplapps{1}://{2}&SSO=", s_PathwayUrl, dataManager.Options.ApplicationId, DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower()) + pathwayData.Description));
                        });
                        break;
                    case "reports":
                    case "insights":
                        // Both destinations use the same flow. On a successful lookup the token is
                        // appended to the base's "InterimLogin.aspx?SSO=". On failure the plain
                        // base is opened.
                        var insightUrl = "https://site-c.example/";
                        (bool, LookupResult) tu_insight = Task.Run(async () =>
                        {
                            return await api.CallApiAsync<LookupResult>("/v1/account/user/sso?url=" + insightUrl);
                        }).Result;
                        var b_Insight = tu_insight.Item1; // bool status
                        var sso = tu_insight.Item2; // LookupResult  
                        if (!b_Insight || sso == null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Launcher.TryOpenAsync(new Uri(insightUrl));
                            });
                            return;
                        }
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Launcher.TryOpenAsync(new Uri(insightUrl + "InterimLogin.aspx?SSO=" + sso.Description));
                        });
                        break;
                    default:
                        // Unmatched destinations containing "account/" are checked for "coffee
                        // chat", then for "insights" ignoring case. Anything else gets a "Coming
                        // Soon" alert, as do destinations without "account/".
                        if (destination.Contains("account/"))
                        {
                            if (destination.Contains("coffee chat"))
                            {
                                if (BaseMenuData.CheckIsApiEnabled(dataManager))
                                {
                                    pg = new Screens.Public.CoffeeChat(dataManager);
                                }
                            }
                            else
                            {
                                // Only destinations containing "insights" get a URL. Any other
                                // account path shows "Coming Soon".
                                var s_url = "";
                                if (destination.ToLower().Contains("insights"))
                                {
                                    s_url = "https://site-c.example/InterimLogin.aspx";
                                }

                                if (!string.IsNullOrWhiteSpace(s_url))
                                {
                                    // For example, "account/insights?sso=true" fetches a token and
                                    // opens the interim login with it, while "account/insights"
                                    // opens the interim login without one.
                                    if (destination.ToLower().Contains("sso=true"))
                                    {
                                        (bool, LookupResult) tuple = Task.Run(async () =>
                                        {
                                            return await api.CallApiAsync<LookupResult>("/v1/account/user/sso?url=" + s_url);
                                        }).Result;
                                        var b_Status = tuple.Item1;// bool status
                                        var interimData = tuple.Item2;// LookupResult
                                        if (!b_Status || interimData == null)
                                        {
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await Launcher.TryOpenAsync(new Uri(s_url));
                                            });
                                            return;
                                        }
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await Launcher.TryOpenAsync(new Uri(s_url + "?SSO=" + interimData.Description));
                                        });
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await Launcher.TryOpenAsync(new Uri(s_url));
                                        });
                                    }
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Coming Soon", "This item is coming soon", "OK");
                                    });
                                }
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert("Coming Soon", "This item is coming soon", "OK");
                            });
                        }
                        break;
                }

                // Only the page-producing cases reach the push. The push is started without
                // awaiting it.
                if (pg != null)
                {
                    Application.Current.MainPage.Navigation.PushAsync(pg);
                }
            }
            else if (action == "relativeurl")
            {
                // The channel name is segment [1] after splitting on '/', with "%20" turned into
                // spaces. For "campushomepage/news%20feed" the name is "news feed".
                if (destination.ToLower().Contains("campushomepage"))
                {
                    var str_campushomepage = destination.Split('/')[1];
                    // Expects the parent to be a Grid holding a ScrollView whose content is a
                    // StackLayout. A label whose lower-cased text equals the name turns Primary
                    // and the others turn Secondary.
                    var sv = ((Grid)Parent).Children.FirstOrDefault(t => t is ScrollView) as ScrollView;

                    if (sv != null)
                    {
                        foreach (var t in (sv.Content as StackLayout).Children)
                        {
                            var la = t as Label;

                            if (la != null)
                            {
                                if (la.Text.ToLower() != str_campushomepage.Replace("%20", " "))
                                {
                                    la.TextColor = dataManager.Options.Secondary;
                                }
                                else
                                {
                                    la.TextColor = dataManager.Options.Primary;
                                }
                            }
                        }
                    }

                    ((MainMenuV3)dataManager.Options.MenuData).SwitchChannel(str_campushomepage.Replace("%20", " "));
                }
                else if (destination.Contains("account/"))
                {
                    // Account paths here skip FooterFocus. Coffee chat is pushed directly when the
                    // API check passes, and "insights" always goes through the sign-on lookup.
                    if (destination.Contains("coffee chat"))
                    {
                        if (BaseMenuData.CheckIsApiEnabled(dataManager))
                        {
                            Application.Current.MainPage.Navigation.PushAsync(new Screens.Public.CoffeeChat(dataManager));
                        }
                    }
                    else if (destination.Contains("insights"))
                    {
                        var insightsUrl = "https://site-c.example/";
                        (bool, LookupResult) tuple = Task.Run(async () =>
                        {
                            return await api.CallApiAsync<LookupResult>("/v1/account/user/sso?url=" + insightsUrl);
                        }).Result;
                        var b_Status = tuple.Item1;// bool status
                        var Data = tuple.Item2;// LookupResult    
                        if (!b_Status || Data == null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Launcher.TryOpenAsync(new Uri(insightsUrl));
                            });
                            return;
                        }
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Launcher.TryOpenAsync(new Uri(insightsUrl + "InterimLogin.aspx?SSO=" + Data.Description));
                        });
                    }
                }
                else
                {
                    // Any other relative URL gets the "Coming Soon" alert on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Coming Soon", "This item is coming soon", "OK");
                    });
                }
            }
            else if (action == "absoluteurl")
            {
                // The destination is parsed as a URI and opened with the device's handler.
                Device.OpenUri(new Uri(destination));
            }
        }
    }
}
