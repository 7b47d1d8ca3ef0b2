using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A page's tabs, one button each; the tab shown is marked, a tap shows another.
    /// </summary>
    public class TabNavButtons : ContentView
    {
        private readonly ScrollView _scroll;
        private readonly Button _current;

        protected TabNavButtons(DataManager dataManager, List<string> tabs, int shown, Action<int> showTab)
        {
            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            for (int i = 0; i < tabs.Count; i++)
            {
                int tab = i;
                var button = new Button
                {
                    Text = tabs[i],
                    BackgroundColor = tab == shown ? dataManager.Options.Primary : dataManager.Options.PageBackground,
                    TextColor = tab == shown ? dataManager.Options.ButtonText : dataManager.Options.DarkText,
                    FontFamily = dataManager.Options.TextFamilyBold,
                    CornerRadius = 0
                };
                button.Clicked += (s, e) => showTab(tab);
                buttons.Children.Add(button);
                if (tab == shown)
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
