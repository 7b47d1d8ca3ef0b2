/*
 * Collects a first name, surname and e-mail address. On a tap it checks that none is blank, then
 * calls the InsertRegistration procedure with the trimmed values and the application id from the
 * options. While the call is out the button stays disabled. On success an alert confirms the
 * registration and the page pops itself off the navigation stack. On an exception the button is
 * enabled again and the exception goes to the fault handler; work on views in the result callback
 * is sent to the main thread.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Registers an account for the brand's courses: the person's name and e-mail address are sent to the service; an
    /// empty field is shown as an alert.
    /// </summary>
    public class RegistrationPage : ContentPage
    {
        #region Private Variables

        private readonly DataManager _dataManager;
        /// <summary>
        /// Kept for the ApplicationId sent with each registration; its colours are read only once,
        /// in the constructor.
        /// </summary>
        private readonly Options _options;
        private readonly Entry e_Firstname;
        private readonly Entry e_Surname;
        private readonly Entry e_Email;
        private readonly Button btn_Register;

        #endregion Private Variables

        #region Public Constructors

        public RegistrationPage(DataManager dm, Options options)
        {
            _dataManager = dm;
            _options = options;
            Title = "Register account";
            BackgroundColor = options.PageBackground;

            e_Firstname = new Entry { Placeholder = "First name" };
            e_Surname = new Entry { Placeholder = "Surname" };
            e_Email = new Entry { Placeholder = "Email", Keyboard = Keyboard.Email };
            btn_Register = new Button { Text = "Register", BackgroundColor = options.ButtonBackground, TextColor = options.ButtonText };
            // Every tap goes to RegisterClicked; repeat taps are held off only by the button being
            // disabled there.
            btn_Register.Clicked += (s, e) => RegisterClicked();

            Content = new StackLayout
            {
                Padding = 20,
                Children = { e_Firstname, e_Surname, e_Email, btn_Register }
            };
        }

        #endregion Public Constructors

        #region Private Methods

        private void RegisterClicked()
        {
            // Whitespace counts as empty, so a field of spaces shows the alert and nothing is
            // sent; a null Text in a field never typed in is caught too, so the Trim calls below
            // never meet null.
            if (string.IsNullOrWhiteSpace(e_Firstname.Text) || string.IsNullOrWhiteSpace(e_Surname.Text) || string.IsNullOrWhiteSpace(e_Email.Text))
            {
                DisplayAlert("Register account", "Please enter your first name, surname and email", "OK");
                return;
            }

            // Disabled before the call so a second tap can't send a second registration; only the
            // catch enables it again, since on success the page is left.
            btn_Register.IsEnabled = false;
            _dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "InsertRegistration", new List<Param>
            {
                new Param("Firstname", e_Firstname.Text.Trim()),
                new Param("Surname", e_Surname.Text.Trim()),
                new Param("Email", e_Email.Text.Trim()),
                new Param("ApplicationId", _options.ApplicationId)
            }, (result) =>
            {
                // An exception from reading the result is taken as a failed registration.
                try
                {
                    _dataManager.DataAccess.GetList<NewIdObj>(result, true);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Register account", "Your account has been registered", "OK");
                        // Popping after the alert is awaited means the page stays until the user
                        // has dismissed it.
                        await Navigation.PopAsync();
                    });
                }
                catch (Exception ex)
                {
                    // The button is a view, so enabling it is sent to the main thread like the
                    // success path.
                    Device.BeginInvokeOnMainThread(() => btn_Register.IsEnabled = true);
                    _dataManager.GenericFaultHandling(ex);
                }
            });
        }

        #endregion Private Methods
    }
}
