using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The container shown after login: the menu of the session's options at the root of a navigation page that
    /// becomes the application's main page once it has been pushed, so that the pages the menu opens are pushed onto
    /// it.
    /// </summary>
    public class NavCtr : NavigationPage
    {
        public Forms.Menu.Menu m_Menu;

        public NavCtr(DataManager dataManager) : base(new Forms.Menu.Menu(dataManager.Options.MenuData, dataManager))
        {
            m_Menu = (Forms.Menu.Menu)RootPage;
            BarBackgroundColor = dataManager.Options.NavBarBackground;
            BarTextColor = dataManager.Options.NavBarText;
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = this);
        }
    }
}
