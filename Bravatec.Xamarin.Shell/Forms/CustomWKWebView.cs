using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The web view the screens show files and pages in.
    /// </summary>
    public class CustomWKWebView : WebView
    {
    }
}
