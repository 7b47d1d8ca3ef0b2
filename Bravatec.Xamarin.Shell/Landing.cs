using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The first page when no account is saved: the brand's banner and logo, and the way on to its login page.
    /// </summary>
    public class Landing : ContentPage
    {
        public Landing(Login login)
        {
            var options = login.Options;
            Title = "Welcome";
            var btn_Login = new Button { Text = "Login" };
            btn_Login.Clicked += (s, e) => Navigation.PushAsync(login);

            Content = new StackLayout
            {
                Padding = 20,
                Children =
                {
                    new Image { Source = options.LandingHeaderBanner },
                    new FFImageLoading.Svg.Forms.SvgCachedImage { Source = options.LandingHeaderLogo },
                    new Label { Text = "Welcome to " + options.BrandingName, HorizontalTextAlignment = TextAlignment.Center },
                    btn_Login,
                    new Label { Text = options.VersionLabelText, HorizontalTextAlignment = TextAlignment.Center }
                }
            };
        }
    }
}
