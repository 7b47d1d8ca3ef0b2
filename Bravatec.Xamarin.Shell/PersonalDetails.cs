/*
 * The email entry starts with any email the details already hold. On Continue, the typed text is
 * stored on the multi-user record as it is, even when empty. The modal page is then popped, and
 * the done callback runs only after the pop completes.
 */
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Asks for the details the account lacks, then hands back to the caller.
    /// </summary>
    public class PersonalDetails : ContentPage
    {
        public PersonalDetails(DataManager dm, Details details, Delegate<object> done)
        {
            Title = "Personal Details";
            var e_Email = new Entry { Placeholder = "Email", Text = details?.Email, Keyboard = Keyboard.Email };
            var btn_Continue = new Button { Text = "Continue" };
            btn_Continue.Clicked += async (s, e) =>
            {
                dm.MultiUser.NotificationEmail = e_Email.Text;
                await Navigation.PopModalAsync();
                done();
            };
            Content = new StackLayout { Padding = 20, Children = { e_Email, btn_Continue } };
        }
    }
}
