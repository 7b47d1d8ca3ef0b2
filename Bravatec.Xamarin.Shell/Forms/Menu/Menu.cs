/*
 * Builds the main menu page from MenuData. The constructor stores static references to the newest
 * menu and its DataManager. It then either lays out the tiles and sidebar at once, or hands the
 * page to each pre-render handler, which can call CreateMenuLayout later. Tiles fill a
 * three-column grid row by row, sidebar buttons stack below the grid, and the whole layout
 * scrolls. Each appearance marks the page as the most recent menu and runs the appear handlers.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// The main menu page: a grid of the MenuData's tiles, each with its notification bubble, and the sidebar items
    /// below. The last menu created holds the session's DataManager for the pages it opens.
    /// </summary>
    public class Menu : ContentPage
    {
        #region Public Constructors

        public Menu(MenuData menuData, DataManager dataManager)
        {
            DataManager = dataManager;
            // Both statics are overwritten by each new menu; MostRecentMenu is also reset on
            // appearing, while Instance changes only on construction.
            Instance = this;
            MostRecentMenu = this;
            MenuData = menuData;
            MenuData.MenuInstance = this;
            Title = "Menu";
            NavigationPage.SetHasBackButton(this, false);

            if (MenuData.RenderOnCreation)
            {
                CreateMenuLayout();
            }
            else
            {
                foreach (var handler in MenuData.PreRenderEventHandlers)
                {
                    // The handlers receive the page before any layout exists; until one of them
                    // calls CreateMenuLayout, Content is never set.
                    handler(this, new MenuEventArgs { Menu = this, DataManager = (Shell.DataManager)dataManager });
                }
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public static DataManager DataManager { get; set; }
        public static Menu Instance { get; set; }
        public static Menu MostRecentMenu { get; set; }
        public MenuData MenuData { get; set; }

        #endregion Public Properties

        #region Public Methods

        public void CreateMenuLayout()
        {
            var grid = new Grid { Padding = 10, ColumnSpacing = 10, RowSpacing = 10 };
            var tiles = MenuData.Tiles;
            for (int i = 0; i < tiles.Count; i++)
            {
                var tile = tiles[i];
                var button = new Button { Text = tile.Title, ImageSource = tile.Image };
                // Every handler in the list is attached, so a handler listed twice runs twice per
                // tap.
                foreach (var handler in tile.Clicked)
                {
                    button.Clicked += handler;
                }
                var cell = new Grid { Children = { button } };
                if (tile.NotificationView != null)
                {
                    cell.Children.Add(tile.NotificationView);
                }
                // The column is i % 3 and the row is i / 3, so the tile at index 4 goes to column
                // 1, row 1.
                grid.Children.Add(cell, i % 3, i / 3);
            }

            var layout = new StackLayout { Children = { grid } };
            foreach (var item in MenuData.SidebarData.Items)
            {
                var button = new Button { Text = item.Title };
                foreach (var handler in item.Clicked)
                {
                    button.Clicked += handler;
                }
                layout.Children.Add(button);
            }
            Content = new ScrollView { Content = layout };
        }

        public void HandleAppearing()
        {
            // ToList copies the handlers first, so a handler that adds to or removes from
            // AppearEventHandlers does not break the loop; such changes take effect on the next
            // appearance.
            foreach (var handler in MenuData.AppearEventHandlers.ToList())
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MostRecentMenu = this;
            HandleAppearing();
        }

        #endregion Protected Methods
    }
}
