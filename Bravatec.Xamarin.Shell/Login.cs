/*
 * Prefills the fields from values the settings manager saved for an earlier account, and a
 * non-empty sso value starts the login as soon as the page is built. A button press is checked
 * locally first, and a request is sent only when both fields have text. Both routes send their
 * request through one DataAccess with LoginCompleted as the callback. LoginCompleted reads the
 * result, then moves onto the main thread to re-enable the button and either store the session and
 * raise the event, or show the error. The static helpers read the same saved user name key that a
 * successful login writes.
 */
using System;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The login page: a user name and password, or a single sign-on value handed in, are sent to the service; a
    /// refusal or an empty field is shown as an alert. On success the account is saved, the session is kept as the
    /// API's token (encrypted with the device's id) and LoginSuccessful is raised.
    /// </summary>
    public class Login : ContentPage
    {
        #region Private Variables

        /// <summary>
        /// The settings key for the last user name. The static helpers read it and LoginCompleted
        /// writes it, so both sides must use the same key.
        /// </summary>
        private const string SavedUserNameKey = "SavedUserName";
        private readonly Options _options;
        /// <summary>
        /// When this is set, LoginCompleted saves no user name, password or per-user session,
        /// because the fields were not used.
        /// </summary>
        private readonly string _sso;
        private readonly DataAccess _dataAccess = new DataAccess();
        private readonly Entry e_UserName;
        private readonly Entry e_Password;
        private readonly Button btn_Login;

        #endregion Private Variables

        #region Public Constructors

        public Login(Options options, string sso = null, string userName = null)
        {
            _options = options;
            _sso = sso;
            Title = "Login";
            BackgroundColor = options.LoginPageBackground;

            var settings = DependencyService.Get<ISettingsManager>();
            // A user name passed in takes priority over the saved one. For example, new
            // Login(options) with "jsmith" saved prefills "jsmith" and loads the password stored
            // for it.
            userName = userName ?? SavedUserName();
            e_UserName = new Entry { Placeholder = "Username", Text = userName };
            // The password is looked up only when there is a user name. If no settings manager is
            // registered, the ?. leaves the password empty.
            e_Password = new Entry { Placeholder = "Password", IsPassword = true, Text = string.IsNullOrEmpty(userName) ? null : settings?.LoadPassword(userName) };
            btn_Login = new Button { Text = "Login", BackgroundColor = options.ButtonBackground, TextColor = options.ButtonText };
            btn_Login.Clicked += (s, e) => LoginClicked();

            Content = new StackLayout
            {
                Padding = 20,
                Children =
                {
                    new Image { Source = options.LoginLogoImageSource },
                    e_UserName,
                    e_Password,
                    btn_Login,
                    new Label { Text = options.VersionLabelText }
                }
            };

            // A single sign-on login runs during construction with a null user name and password,
            // and the button stays enabled.
            if (!string.IsNullOrEmpty(sso))
            {
                _dataAccess.Login(null, null, sso, LoginCompleted);
            }
        }

        #endregion Public Constructors

        #region Public Events

        public event EventHandler<LoginSuccessfulEventArgs> LoginSuccessful;

        #endregion Public Events

        #region Public Properties

        public Options Options
        {
            get { return _options; }
        }

        #endregion Public Properties

        #region Public Methods

        public static bool HasAccountSaved()
        {
            return !string.IsNullOrEmpty(SavedUserName());
        }

        public static string SavedUserName()
        {
            return DependencyService.Get<ISettingsManager>()?.Load(SavedUserNameKey);
        }

        #endregion Public Methods

        #region Private Methods

        private void LoginClicked()
        {
            // Whitespace-only input counts as empty, so "  " as a user name shows the alert and no
            // request is sent.
            if (string.IsNullOrWhiteSpace(e_UserName.Text) || string.IsNullOrWhiteSpace(e_Password.Text))
            {
                DisplayAlert("Login", "Please enter your username and password", "OK");
                return;
            }

            // Disabled to block a second request. LoginCompleted re-enables it on both its success
            // and its failure path.
            btn_Login.IsEnabled = false;
            // The user name is trimmed but the password is sent exactly as typed.
            _dataAccess.Login(e_UserName.Text.Trim(), e_Password.Text, null, LoginCompleted);
        }

        private void LoginCompleted(IAsyncResult result)
        {
            try
            {
                var login = _dataAccess.GetObject<LoginResult>(result);
                // Read before moving to the main thread. With sso set it is null, so the block
                // below is skipped.
                string userName = _sso == null ? e_UserName.Text?.Trim() : null;
                // The callback may run off the UI thread, so every control and event call is
                // queued onto the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Login.IsEnabled = true;
                    var settings = DependencyService.Get<ISettingsManager>();
                    if (!string.IsNullOrEmpty(userName))
                    {
                        settings.Save(SavedUserNameKey, userName);
                        settings.SavePassword(userName, e_Password.Text);
                        DataManager.StoreSession(userName, login.SessionId);
                    }
                    // Stored for every successful login, sso included. The session id is encrypted
                    // with the device's id before saving.
                    settings.Save("ApiAuthToken", settings.EncryptToken(login.SessionId, Plugin.DeviceInfo.CrossDeviceInfo.Current.Id));
                    LoginSuccessful?.Invoke(this, new LoginSuccessfulEventArgs { SessionId = login.SessionId, MultiUserInfo = login.MultiUserInfo, SingleUserInfo = login.SingleUserInfo, options = _options });
                });
            }
            catch (Exception ex)
            {
                // Any exception from reading the result ends here, and its message is shown as it
                // is.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Login.IsEnabled = true;
                    DisplayAlert("Login failed", ex.Message, "OK");
                });
            }
        }

        #endregion Private Methods
    }
}
