/*
 * Builds the signed-in menu shell. The constructor creates a menu from the data manager's options,
 * wraps it in a navigation page coloured from those options and installs that page as the
 * application's main page. Handlers on that page dispose video players, refresh a Courses page
 * after a course viewer closes, and force garbage collection after each push and pop.
 */
using System;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;

namespace QuaviVik
{
    public class NavContainer : NavigationPage
    {
        /// <summary>
        /// Read by App.OnResume to reach the menu after the app resumes.
        /// </summary>
        internal Bravatec.Xamarin.Forms.Menu.Menu m_Menu;
        public NavContainer(Bravatec.Xamarin.Shell.DataManager dataManager) : base()
        {
            var options = dataManager.Options;
            Color barBackgroundColor = options.NavBarBackground;
            Color barTextColor = options.NavBarText;
            m_Menu = new Bravatec.Xamarin.Forms.Menu.Menu(options.MenuData, dataManager);
            var tabBarPage = new NavigationPage(m_Menu)
            {
                BarBackgroundColor = barBackgroundColor,
                BarTextColor = barTextColor,

            };

            // Constructing this object replaces the whole root, so earlier pages, including any
            // login, are no longer the main page.
            Application.Current.MainPage = tabBarPage;
            GC.Collect();

            tabBarPage.Pushed += (sender, e) =>
            {
                GC.Collect();
            };

            tabBarPage.Popped += (sender, e) =>
            {
                if (e.Page is VideoPlayer)
                    ((VideoPlayer)e.Page).Dispose();

                if (e.Page is CourseViewer)
                {
                    // After a course viewer closes, the last Courses page in the shown navigation
                    // page's stack reloads its combined products. If no Courses page is on the
                    // stack, nothing is refreshed.
                    var coursesPage = tabBarPage.Navigation.NavigationStack.Where(w => w is Courses).Cast<Courses>().LastOrDefault();
                    if (coursesPage != null) coursesPage.GetValidCombinedProducts();
                }

                GC.Collect();
            };
        }
    }
}
