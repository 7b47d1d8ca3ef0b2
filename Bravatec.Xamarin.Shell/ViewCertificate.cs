using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Shows a certificate, reached with a single sign-on value.
    /// </summary>
    public class ViewCertificate : ContentPage
    {
        public ViewCertificate(DataManager dm, string s_SsoGuid, bool b_Example)
        {
            Title = "Certificate";
            Content = new WebView { Source = "https://certificates.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid };
        }
    }
}
