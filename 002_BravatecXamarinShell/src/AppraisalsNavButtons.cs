using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The tabs of the appraisals page, one button each (AppraisalsPage.l_Tabs); the tab shown is marked, a tap shows
    /// another.
    /// </summary>
    public class AppraisalsNavButtons : ContentView
    {
        private readonly ScrollView _scroll;
        private readonly Button _current;

        public AppraisalsNavButtons(DataManager dataManager, AppraisalsPage parentPage, AppraisalsPage.AppraisalsPages page)
        {
            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            for (int i = 0; i < parentPage.l_Tabs.Count; i++)
            {
                var tab = (AppraisalsPage.AppraisalsPages)i;
                var button = new Button
                {
                    Text = parentPage.l_Tabs[i],
                    BackgroundColor = tab == page ? dataManager.Options.Primary : dataManager.Options.PageBackground,
                    TextColor = tab == page ? dataManager.Options.ButtonText : dataManager.Options.DarkText,
                    FontFamily = dataManager.Options.TextFamilyBold,
                    CornerRadius = 0
                };
                button.Clicked += (s, e) => parentPage.ShowTab(tab);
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
