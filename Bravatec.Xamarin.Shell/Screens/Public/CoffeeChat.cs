/*
 * Shows the user's coffee chats under two tabs, current and archived, sharing one list. Each load
 * fetches every chat from /v1/coffeechat and gives each one its archive and complete commands. It
 * then keeps those whose Archived matches b_Archived, the flag the tab buttons set before loading
 * again. The commands post to the chat's own endpoint and reload on success. A failed call shows
 * the fault message and leaves the list as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Screens.Public
{
    /// <summary>
    /// The user's coffee chats, current or archived, each a ListViewCoffeeChat row whose actions archive (or bring
    /// back) the chat and mark it complete on the service, then show the list again.
    /// </summary>
    public class CoffeeChat : ContentPage
    {
        DataManager dataManager;
        ListView lv_Chats;
        /// <summary>
        /// Starts false, so the page opens on the current chats.
        /// </summary>
        bool b_Archived;

        public CoffeeChat(DataManager dm)
        {
            dataManager = dm;
            Title = "Coffee Chats";
            BackgroundColor = dm.Options.PageBackground;

            lv_Chats = new ListView { ItemTemplate = new DataTemplate(typeof(ListViewCoffeeChat)), RowHeight = 80, BackgroundColor = Color.White };
            Grid g_Tabs = new Grid { ColumnSpacing = 0 };
            // Two columns of one row; each button carries the archived flag its tab stands for.
            g_Tabs.Children.Add(Tab("Current", false), 0, 0);
            g_Tabs.Children.Add(Tab("Archived", true), 1, 0);
            Content = new StackLayout { Spacing = 0, Children = { g_Tabs, lv_Chats } };
            LoadChats();
        }

        Button Tab(string text, bool archived)
        {
            Button btn_Tab = new Button { Text = text, BackgroundColor = dataManager.Options.ButtonBackground, TextColor = dataManager.Options.ButtonText };
            btn_Tab.Clicked += (sender, e) =>
            {
                // Set before loading, because LoadChats reads it when it filters.
                b_Archived = archived;
                LoadChats();
            };
            return btn_Tab;
        }

        /// <summary>
        /// Lists the chats of the shown tab, soonest first.
        /// </summary>
        async void LoadChats()
        {
            // The full list is fetched on every load and tab change; the split into current and
            // archived is done here.
            var (success, l_Chats) = await dataManager.api.CallApiAsync<List<CoffeeChatItem>>("/v1/coffeechat");
            if (!success)
            {
                dataManager.APIFaultMessage("Your coffee chats could not be loaded, please try again.");
                return;
            }
            foreach (var chat in l_Chats)
            {
                // The query value is the opposite of the chat's Archived, read when the command
                // runs. For example, a chat with Archived false posts archive?Archived=True, so
                // the same command archives a chat or brings it back.
                chat.ArchiveItem = new Command(() => Change(chat.Id, "archive?Archived=" + !chat.Archived));
                chat.MarkCompleteItem = new Command(() => Change(chat.Id, "complete"));
            }
            // Filtered and ordered inside the main-thread call, since setting ItemsSource changes
            // a view; the earliest StartTime comes first.
            Device.BeginInvokeOnMainThread(() => lv_Chats.ItemsSource = l_Chats.Where(c => c.Archived == b_Archived).OrderBy(c => c.StartTime).ToList());
        }

        async void Change(int chatId, string action)
        {
            // Only success matters; the returned chat is discarded.
            var (success, _) = await dataManager.api.CallApiAsync<CoffeeChatItem>("/v1/coffeechat/" + chatId + "/" + action, RequestMethod.POST);
            if (!success)
            {
                dataManager.APIFaultMessage("The coffee chat could not be changed, please try again.");
                return;
            }
            // Reloads instead of changing the row, so an archived or restored chat moves to the
            // other tab.
            LoadChats();
        }
    }

    /// <summary>
    /// A coffee chat as the service gives it, with what its row shows and does.
    /// </summary>
    public class CoffeeChatItem
    {
        public int Id { get; set; }
        public string Topic { get; set; }
        public string Colour { get; set; }
        public string RequesterName { get; set; }
        public List<string> Attendees { get; set; } = new List<string>();
        public DateTime StartTime { get; set; }
        public string Status { get; set; }
        public bool ToBeCompleted { get; set; }
        public bool Archived { get; set; }

        /// <summary>
        /// Colour is a hex string; a null Colour falls back to "AAAAAA".
        /// </summary>
        public Color TopicColour => Color.FromHex(Colour ?? "AAAAAA");
        public string DisplayAttendees => string.Join(", ", Attendees);
        /// <summary>
        /// Day name, day, short month, year, then 24-hour time, in the device's culture.
        /// </summary>
        public string DisplayStartTime => StartTime.ToString("ddd d MMM yyyy, HH:mm");
        public string DisplayStatus => Status;
        public string ArchiveText => Archived ? "Unarchive" : "Archive";
        /// <summary>
        /// False for an archived chat, whose ArchiveText then reads Unarchive.
        /// </summary>
        public bool Archiveable => !Archived;
        public Command ArchiveItem { get; set; }
        public Command MarkCompleteItem { get; set; }
    }
}
