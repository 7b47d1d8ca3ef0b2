/*
 * Builds and rebuilds the app's page tree around a login page. Launch creates a Login whose
 * success event pushes a modal page wrapping a new data manager, and it picks either that login or
 * an introductory page as the root; the constructor and a long resume both call it. OnSleep
 * records the time and clears the stored push notification holders. OnResume either restarts
 * through Launch or finds the current menu so pending push information can be handled. An app link
 * carrying an SSO value replaces the root with a login built from that value.
 */
using System;

using Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms;

namespace QuaviVik
{
	public class App : Application
	{
		/// <summary>
		/// Set in OnSleep and read in OnResume. Before any sleep it keeps its default minimum
		/// value, so the elapsed time is huge and a resume restarts through Launch.
		/// </summary>
		private DateTime dt_Sleep;

        private ISettingsManager settingsManager;

        /// <summary>
        ///  Generic calls
        /// </summary>
        /// <param name="url"></param>
        public App(Uri url = null)
        {
            Launch();
        }

        protected override void OnStart()
        {

		}

		protected override void OnSleep()
		{
			dt_Sleep = DateTime.Now;

            //Ensure Notification holders are reset
		    Xamarin.Forms.DependencyService.Get<ISettingsManager>().Save("QuaviVikPushMessageIdToLaunch", "");
		    Xamarin.Forms.DependencyService.Get<ISettingsManager>().Save("QuaviVikPushNewsIdToLaunch", "");
		    Xamarin.Forms.DependencyService.Get<ISettingsManager>().Save("QuaviVikPushUserUploadIdSubmitted", "");
		    Xamarin.Forms.DependencyService.Get<ISettingsManager>().Save("QuaviVikPushUserUploadIdApproved", "");
		}

		protected override void OnResume()
		{
			// Example: sleeping 60 minutes gives 60 > 55, so the app rebuilds from Launch and
			// discards the current pages; sleeping 30 minutes keeps them and falls through to the
			// menu lookup.
			var ts = DateTime.Now - dt_Sleep;
			//Bump out to login screen from start
			if(ts.TotalMinutes > 55)
			{
				Launch();
				return;
			}

			// When the root is a Login with modals, the menu comes from the topmost modal page;
			// otherwise it comes from the root itself. If neither matches, menu stays null and no
			// push information is handled.
			var login = MainPage as Login;
            Bravatec.Xamarin.Forms.Menu.Menu menu = null;

            

            // checking ModalStack.Count>0 avoids an IndexOutOfRangeException in OnResume
            if (login != null && login.Navigation.ModalStack.Count>0)
            {
                Page popupPage = login.Navigation.ModalStack[login.Navigation.ModalStack.Count - 1];

                if (popupPage is NavContainer)
                {
                    menu = ((NavContainer)popupPage).m_Menu;
                }
                else if (popupPage is NavCtr)
                {
                    menu = ((NavCtr)popupPage).m_Menu;
                }

            }
            else if (MainPage is NavCtr)
            {
                menu = ((NavCtr)MainPage).m_Menu;
            }
		    
                if (menu != null)
                {
                    ((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).HandlePushNotificationSuppliedInfo();
                }
		    
		}

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
            var applink = uri.PathAndQuery;
            // Takes everything after the first SSO= marker. For example, the path /open?SSO=abc
            // gives index 6, plus 4 is 10, so sso is abc.
            var sso = applink.Substring(applink.IndexOf("SSO=") + 4);

            var s = new Settings();
            settingsManager = DependencyService.Get<ISettingsManager>();
            
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
              {
                 
                  var login = new Login(s, sso, null);
                  MainPage = new NavigationPage(login);
                  login.LoginSuccessful += (sender2, e2) => {

                      Device.BeginInvokeOnMainThread(() =>
                      {
                          Application.Current.MainPage.Navigation.PushModalAsync(new NavCtr(new Bravatec.Xamarin.Shell.DataManager(e2.SessionId, e2.options, e2.MultiUserInfo, e2.SingleUserInfo, new DataAccess())));
                      });
                  };
              });
        }

        private void Launch()
        {
            var s = new Settings();
            var login = new Login(s, null, null);
            login.LoginSuccessful += (sender, e) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    login.Navigation.PushModalAsync(new NavCtr(new Bravatec.Xamarin.Shell.DataManager(e.SessionId, e.options, e.MultiUserInfo, e.SingleUserInfo, new DataAccess())));
                });
            };

            Page FirstPage = login;
            if (Login.HasAccountSaved() == false)
            {
                FirstPage = s.InitalPage != null ? (Page)Activator.CreateInstance(s.InitalPage) : new Landing(login);
            }

            MainPage = new NavigationPage(FirstPage) { BarBackgroundColor = s.NavBarBackground, BarTextColor = s.NavBarText };
        }
	}
}
