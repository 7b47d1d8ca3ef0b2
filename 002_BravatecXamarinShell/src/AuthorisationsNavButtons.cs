using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The tabs of the checklists page, one button each (AuthsV2Main.l_Tabs); the tab shown is marked, a tap shows
    /// another.
    /// </summary>
    public class AuthorisationsNavButtons : ContentView
    {
        private readonly ScrollView _scroll;
        private readonly Button _current;

        public AuthorisationsNavButtons(DataManager dataManager, AuthsV2Main sl_PageMenuNavigateBtns, AuthorisationsPage.AuthorisationsPages page)
        {
            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            for (int i = 0; i < sl_PageMenuNavigateBtns.l_Tabs.Count; i++)
            {
                var tab = (AuthorisationsPage.AuthorisationsPages)i;
                var button = new Button
                {
                    Text = sl_PageMenuNavigateBtns.l_Tabs[i],
                    BackgroundColor = tab == page ? dataManager.Options.Primary : dataManager.Options.PageBackground,
                    TextColor = tab == page ? dataManager.Options.ButtonText : dataManager.Options.DarkText,
                    FontFamily = dataManager.Options.TextFamilyBold,
                    CornerRadius = 0
                };
                button.Clicked += (s, e) => sl_PageMenuNavigateBtns.ShowTab(tab);
                buttons.Children.Add(button);
                if (tab == page)
                {
                    _current = button;
                }
            }
            Content = _scroll = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = buttons };
        }

        /// <summary>
        /// Scrolls the shown tab's button to the middle of the device's width once the page has been laid out.
        /// </summary>
        public void DelayedScrollIntoView(double deviceWidth)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                _scroll.ScrollToAsync(Math.Max(0, _current.X - (deviceWidth - _current.Width) / 2), 0, true);
                return false;
            });
        }
    }
}
