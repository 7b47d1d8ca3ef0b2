/*
 * Builds the tiles lazily through a handler placed at the front of AppearEventHandlers. It runs
 * BuildTiles and DrawMenu only while Tiles is empty, which in practice is the first appearance.
 * When Campus is set, the channel list is also fetched then, and DrawMenu wraps the menu's tile
 * scroll view in a page grid. That grid holds a channel bar and the current channel above the
 * tiles and the footer below. l_Channels, CurrentChannel and g_Footer are shared across these
 * steps. DrawFooter only refills g_Footer, so it depends on DrawMenu having created it.
 * SwitchChannel and later appearances redraw from this shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Core.Models.Api.Campus;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Menu;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The brand's main menu: a tile for each feature, with a notification bubble where the feature has a token, and
    /// a Log Out item. The tiles are laid out when the menu is shown, for the logged-in user. The campus menu shows
    /// above them the campus channels (their names, a search action and the current channel) and below them the
    /// footer tabs.
    /// </summary>
    public class MainMenuV3 : BaseMenuData
    {
        #region Private Variables

        /// <summary>
        /// Starts empty and keeps its previous contents when the API returns no list. An empty list
        /// means no channel bar is drawn.
        /// </summary>
        private List<Channel> l_Channels = new List<Channel>();
        /// <summary>
        /// Created anew by each DrawMenu and cleared and refilled by each DrawFooter.
        /// </summary>
        private Grid g_Footer;

        #endregion Private Variables

        #region Public Constructors

        public MainMenuV3(Options options) : base(options)
        {
            AppearEventHandlers.Insert(0, (s, e) =>
            {
                // Tiles fills during BuildTiles, so this branch runs once, and the Log Out item is
                // added to the sidebar only once.
                if (Tiles.Count == 0)
                {
                    BuildTiles();
                    if (Campus)
                    {
                        // Waits for the API call and takes Item2 of its result as the channel
                        // list. A null list falls back to the current one.
                        l_Channels = Task.Run(() => DataManager.api.CallApiAsync<List<Channel>>("/v1/campus/channels")).Result.Item2 ?? l_Channels;
                    }
                    DrawMenu((Forms.Menu.Menu)s);
                }
                else if (Campus)
                {
                    // Later appearances redraw only the footer, so a FooterFocus change made
                    // elsewhere shows up.
                    DrawFooter();
                }
            });
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Must be set before the menu first appears. SelectMainMenu sets it in the object
        /// initializer.
        /// </summary>
        public bool Campus { get; set; }

        /// <summary>
        /// Null until DrawMenu defaults it to the first channel or SwitchChannel sets it. It keeps
        /// its value across redraws.
        /// </summary>
        public string CurrentChannel { get; private set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Shows the named channel of the menu.
        /// </summary>
        public void SwitchChannel(string channel)
        {
            CurrentChannel = channel;
            // Redraws the whole menu. If MenuInstance is not a Menu, the as cast yields null and
            // DrawMenu does nothing.
            DrawMenu(MenuInstance as Forms.Menu.Menu);
        }

        #endregion Public Methods

        #region Private Methods

        private void BuildTiles()
        {
            var user = DataManager?.MultiUser;
            // With no multi-user record, only the three basic tiles appear.
            if (user == null)
            {
                AddTile("Courses", Options.MenuCourses, "Courses");
                AddTile("Certificates", Options.MenuCerts, "");
                AddTile("Account", null, "");
            }
            else
            {
                AddTile("Courses", Options.MenuCourses, "Courses");
                AddTile("Library", Options.MenuBookshelf, "Bookshelf");
                // The fourth argument is a configuration key id passed on to GenerateButtonClicks
                // for this tile.
                AddTile("Checklists", Options.MenuAuthorisations, "Authorisations", 1596);
                AddTile("Appraisals", Options.MenuAppraisals, "Appraisals");
                AddTile("Incidents", null, "");
                AddTile("Certificates", Options.MenuCerts, "");
                AddTile("Events", Options.MenuEvents, "Events");
                AddTile("Inbox", Options.MenuMessages, "Messages");
                AddTile("News", Options.MenuNews, "News");
                AddTile("Social Learning", Options.MenuSocial, "Social");
                AddTile("Stats", Options.MenuStats, "");
                AddTile("Surveys", Options.MenuSurvey, "Survey");
                AddTile("User Profile", Options.MenuUserProfile, "");
                AddTile("Quiz", Options.MenuQuiz, "Quiz");
                AddTile("Trainer", Options.MenuEventTrainer, "");
                AddTile("Coffee Chats", Options.MenuCoffeeChats, "CoffeeChat");
                AddTile("Benefits", null, "");
                AddTile("Career Pathway", null, "", 509);
                AddTile("Account", null, "");
                AddTile("Prepped", null, "");
                // Each link tile is added only if the user's GenericConfigMultiLevel holds its key
                // id. A user whose list holds only 1147 gets just the Apprenticeships tile.
                foreach (var link in new[] { Tuple.Create("Vacancies", 1095), Tuple.Create("Apprenticeships", 1147), Tuple.Create("GenericUri", 1249) })
                {
                    if (user.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == link.Item2))
                    {
                        AddTile(link.Item1, null, "", link.Item2);
                    }
                }
            }

            // Log Out is a sidebar item, not a tile, and uses the same click generation keyed by
            // its title.
            var logout = new MenuSidebarItem { Title = "Log Out" };
            logout.Clicked.AddRange(GenerateButtonClicks("Log Out", this, null));
            SidebarData.Items.Add(logout);
        }

        private void DrawMenu(Forms.Menu.Menu menu)
        {
            if (menu == null)
            {
                return;
            }
            // Builds the standard tile layout. A non-campus menu stops here with that layout
            // unchanged.
            menu.CreateMenuLayout();
            if (!Campus)
            {
                return;
            }

            // The layout must be a ScrollView wrapping a StackLayout, or the casts below throw
            // InvalidCastException.
            var sv_Tiles = (ScrollView)menu.Content;
            if (l_Channels.Count > 0)
            {
                // Defaults to the first channel only while none is chosen, so a channel picked
                // with SwitchChannel survives redraws.
                CurrentChannel = CurrentChannel ?? l_Channels[0].Name;
                var g_Campus = new Grid();
                g_Campus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_Campus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                var sl_Channels = new StackLayout { Orientation = StackOrientation.Horizontal };
                foreach (var channel in l_Channels)
                {
                    // The comparison ignores case: with CurrentChannel "home", the "Home" label
                    // gets Primary and the others get Secondary. Each lambda captures its own loop
                    // variable.
                    sl_Channels.Children.Add(TapLabel(channel.Name, channel.Name.ToLower() == CurrentChannel.ToLower() ? Options.Primary : Options.Secondary, () => SwitchChannel(channel.Name)));
                }
                // Row 0 has the scrollable channel names in the star column and Search in the auto
                // column. CampusChannel sits in row 1 and spans both columns.
                g_Campus.Children.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = sl_Channels }, 0, 0);
                g_Campus.Children.Add(TapLabel("Search", Options.DarkText, () => NavigatePage(new CampusSearch(DataManager))), 1, 0);
                g_Campus.Children.Add(new CampusChannel(DataManager, CurrentChannel, l_Channels), 0, 2, 1, 2);
                ((StackLayout)sv_Tiles.Content).Children.Insert(0, g_Campus);
            }

            g_Footer = new Grid { Padding = new Thickness(0, 5), BackgroundColor = Options.PageBackground };
            DrawFooter();
            // The star row gives the tiles the remaining height, and the auto row keeps the footer
            // at its own height at the bottom.
            var g_Page = new Grid { RowSpacing = 0 };
            g_Page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Page.Children.Add(sv_Tiles, 0, 0);
            g_Page.Children.Add(g_Footer, 0, 1);
            menu.Content = g_Page;
        }

        /// <summary>
        /// The footer tabs of the brand, each with its icon; the tab FooterFocus names shows its selected icon.
        /// </summary>
        private void DrawFooter()
        {
            // Cleared first so that repeated redraws do not stack a second set of tabs.
            g_Footer.Children.Clear();
            // A null item list draws no tabs.
            var items = Options.kvp_FooterItems ?? new List<KeyValuePair<string, string>>();
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Either a case-insensitive key match or the exact "Channel~" form focuses a tab.
                // For example, FooterFocus "Channel~Home" focuses the Home tab.
                bool focused = string.Equals(Options.FooterFocus, item.Key, StringComparison.OrdinalIgnoreCase) || Options.FooterFocus == "Channel~" + item.Key;
                var icons = focused ? Options.kvp_FooterIconsSelected : Options.kvp_FooterIconsUnselected;
                var sl_Tab = new StackLayout { Spacing = 2 };
                // A key missing from the icon list yields a default pair, whose null Value leaves
                // the image empty, as does a null list.
                sl_Tab.Children.Add(new SvgCachedImage { Source = icons?.FirstOrDefault(f => f.Key == item.Key).Value, HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.Center });
                sl_Tab.Children.Add(new Label { Text = item.Value, FontSize = Options.SmallTextSize, TextColor = focused ? Options.Primary : Options.DarkGrey, HorizontalTextAlignment = TextAlignment.Center });
                // The handlers are generated once per tab, before the tap closure captures them.
                var clicks = FooterClicks(item.Key);
                // On a tap, each handler runs in order with the tab as sender.
                sl_Tab.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => clicks.ForEach(c => c(sl_Tab, EventArgs.Empty))) });
                g_Footer.Children.Add(sl_Tab, i, 0);
            }
        }

        /// <summary>
        /// Home shows the Home channel, Activity the activity centre; the other tabs open as the tile of their name.
        /// </summary>
        private List<EventHandler> FooterClicks(string key)
        {
            switch (key)
            {
                case "Home":
                    return GenerateButtonClicks("Channel~Home", this, null);
                case "Activity":
                    return new List<EventHandler> { (s, e) =>
                    {
                        // Activity sets FooterFocus itself before navigating, so the Activity tab
                        // shows as focused when the footer is next drawn.
                        Options.FooterFocus = key;
                        NavigatePage(new ActivityCenter(DataManager));
                    } };
                default:
                    return GenerateButtonClicks(key, this, null);
            }
        }

        private static Label TapLabel(string text, Color color, Action tapped)
        {
            var label = new Label { Text = text, TextColor = color, Margin = new Thickness(10), VerticalTextAlignment = TextAlignment.Center };
            label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(tapped) });
            return label;
        }

        private void AddTile(string title, ImageSource image, string token, int? configKeyId = null)
        {
            var tile = new MenuTile { Title = title, Image = image, Token = token };
            tile.Clicked.AddRange(GenerateButtonClicks(title, this, configKeyId));
            // Only tiles with a non-empty token get a notification bubble. For example, "Courses"
            // gets one and "Account" does not.
            if (token != "")
            {
                AddGenericNotificationBubble(Options, tile);
            }
            Tiles.Add(tile);
        }

        #endregion Private Methods
    }
}
