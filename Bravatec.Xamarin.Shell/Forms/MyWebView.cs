using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A web view whose links, when OpenLinksInNewTab is set, open outside the app instead of in the view.
    /// </summary>
    public class MyWebView : WebView
    {
        public MyWebView()
        {
            Navigating += (sender, e) =>
            {
                if (OpenLinksInNewTab && Uri.TryCreate(e.Url, UriKind.Absolute, out Uri uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                {
                    e.Cancel = true;
                    Device.OpenUri(uri);
                }
            };
        }

        public bool OpenLinksInNewTab { get; set; }
    }
}
