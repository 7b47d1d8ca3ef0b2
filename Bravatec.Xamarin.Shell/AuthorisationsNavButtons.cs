/*
 * Builds the checklists page's tab buttons from AuthsV2Main.l_Tabs, with the given tab selected; a
 * tap shows its tab.
 */
namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The tabs of the checklists page (AuthsV2Main.l_Tabs).
    /// </summary>
    public class AuthorisationsNavButtons : TabNavButtons
    {
        /// <summary>
        /// The tab's index goes to TabNavButtons as an int and is cast back to AuthorisationsPages
        /// for ShowTab.
        /// </summary>
        public AuthorisationsNavButtons(DataManager dataManager, AuthsV2Main sl_PageMenuNavigateBtns, AuthorisationsPage.AuthorisationsPages page)
            : base(dataManager, sl_PageMenuNavigateBtns.l_Tabs, (int)page, tab => sl_PageMenuNavigateBtns.ShowTab((AuthorisationsPage.AuthorisationsPages)tab))
        {
        }
    }
}
