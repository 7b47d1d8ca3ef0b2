// Stand-in for SlideOverKit, not the real package: its page with a slide-over menu is a plain
// ContentPage here, as no caller adds a menu to it.
using Xamarin.Forms;

namespace SlideOverKit
{
    public class MenuContainerPage : ContentPage
    {
    }
}
