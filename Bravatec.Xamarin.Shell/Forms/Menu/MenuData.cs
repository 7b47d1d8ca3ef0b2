using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// What a Menu shows: its tiles and sidebar items, and the handlers it runs before rendering and on appearing.
    /// </summary>
    public class MenuData
    {
        public List<MenuTile> Tiles { get; set; } = new List<MenuTile>();
        public MenuSidebarData SidebarData { get; set; } = new MenuSidebarData();
        public List<EventHandler> AppearEventHandlers { get; set; } = new List<EventHandler>();
        public List<EventHandler<MenuEventArgs>> PreRenderEventHandlers { get; set; } = new List<EventHandler<MenuEventArgs>>();
        public Dictionary<string, Action> Actions { get; set; }
        public bool RenderOnCreation { get; set; }
        public Page MenuInstance { get; set; }
    }

    public class MenuSidebarData
    {
        public List<MenuSidebarItem> Items { get; set; } = new List<MenuSidebarItem>();
    }

    /// <summary>
    /// A tile of the menu: its title and image, the handlers its tap runs, and its notification bubble.
    /// </summary>
    public class MenuTile
    {
        public string Title { get; set; }
        public ImageSource Image { get; set; }
        public string Token { get; set; } = "";
        public List<EventHandler> Clicked { get; set; } = new List<EventHandler>();
        public bool DisplayNotifications { get; set; }
        public Grid NotificationView { get; set; }
        public Action<List<NotificationBubble>> UpdateNotification { get; set; }
    }

    /// <summary>
    /// An item of the menu's sidebar, with the count its token's notifications add up to.
    /// </summary>
    public class MenuSidebarItem
    {
        public string Title { get; set; }
        public string Token { get; set; } = "";
        public List<EventHandler> Clicked { get; set; } = new List<EventHandler>();
        public string NotificationCount { get; set; } = "";
        public bool ShowNotification { get; set; }
        public Action<List<NotificationBubble>> UpdateSideBarNotification { get; set; }
    }

    public class MenuEventArgs : EventArgs
    {
        public Menu Menu { get; set; }
        public Shell.DataManager DataManager { get; set; }
    }
}
