using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The account's security settings, opened in the browser at the address given.
    /// </summary>
    public class AccountsSecurity : ContentPage
    {
        public AccountsSecurity(string url)
        {
            Title = "Account";
            Content = new Label { Text = "Your account opens in the browser.", HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            Launcher.TryOpenAsync(new Uri(url));
        }
    }
}
