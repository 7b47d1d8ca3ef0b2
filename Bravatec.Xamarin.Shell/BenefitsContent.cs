/*
 * Builds a page that shows a tile's HTML content, optionally headed by a banner image, inside a
 * web view picked by platform. The HTML is put together once in the constructor using the
 * configured page colours. When the content contains Bookshelf links, a plain WebView is used, and
 * its Navigating handler cancels those links and asks the data layer for a file URL. The
 * completion callback then opens that URL on the main thread, using the DataManager kept from
 * construction.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SlideOverKit;
using System.Linq;

namespace Bravatec.Xamarin.Shell
{
    public class BenefitsContent : MenuContainerPage
    {
        private DataManager dataManager;
        public BenefitsContent(DataManager dm, GenericLink Banner, Generic_Configuration TileContent) {
            dataManager = dm;
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);
            NavigationPage.SetHasNavigationBar(this, true);
            BackgroundColor = dataManager.Options.PageBackground;

            // ToHex gives "#AARRGGBB", and Remove(0, 3) drops the '#' and the alpha byte so CSS
            // gets six hex digits; for example "#FF1A2B3C" becomes "1A2B3C".
            string html = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #" + (dataManager.Options.PageBackground.ToHex().Remove(0, 3)) + "; color: #" + dataManager.Options.AlternativeTextOnDarkBackground.ToHex().Remove(0, 3) + "; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:calc(100% - 20px);text-align:left;margin-left:10px;margin-right:10px;\">";
            if (Banner != null) {
                // The extra 20px of width and the -10px left margin cancel the wrapping div's 10px
                // side margins, so the banner spans the whole view.
                html += "<img style=\"width:calc(100% + 20px);margin-left:-10px;\" src=\"https://resources.example/media/" + Banner.Link_Id + "_" + Banner.Link_Description + "\" />";
            }
            html += (TileContent != null ? TileContent.Value.DecodeEncodedNonAsciiCharacters() : string.Empty) + "</div></body></html>";
            // When TileContent is null, Content is never set, so the page stays empty even though
            // html was built.
            if (TileContent != null) {
                if (Device.RuntimePlatform == Device.iOS) {
                    // Only this branch hooks Navigating, and the return skips the
                    // platform-specific view below.
                    if (TileContent.Value.Contains("Bookshelf.aspx?id")) {
                        var mwv = new WebView {
                            Source = new HtmlWebViewSource {
                                Html = html
                            }
                        };
                        this.Content = mwv;
                        mwv.Navigating += Mwv_Navigating;
                        return;
                    }
                    Content = new CustomWKWebView {
                        Source = new HtmlWebViewSource {
                            Html = html
                        }
                    };
                } else {
                    if (TileContent.Value.Contains("Bookshelf.aspx?id")) {
                        var mwv = new WebView {
                            Source = new HtmlWebViewSource {
                                Html = html
                            }
                        };
                        this.Content = mwv;
                        mwv.Navigating += Mwv_Navigating;
                        return;
                    }
                    var wv = new MyWebView {
                        Source = new HtmlWebViewSource {
                            Html = html
                        },
                        OpenLinksInNewTab = true
                    };
                    this.Content = wv;
                }
            }
        }

        void Mwv_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith("https://portal.example/Bookshelf.aspx?id="))
            {
                e.Cancel = true;
                // After splitting on '=', t[1] holds the text after "id"; for example
                // "...Bookshelf.aspx?id=My%20File.pdf" gives "My%20File.pdf", which is sent as "My
                // File.pdf". Any later '=' pieces are ignored.
                string[] t = e.Url.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
                if (t.Length > 1)
                dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session", dataManager.SessionId), new Param("ContainerName", "resources"), new Param("FileName", t[1].Replace("%20", " ")) }, GetAzureStorageUrlCompleted);
            }
        }

        /// <summary>
        /// Errors while reading the result go to GenericFaultHandling, while errors opening the URI
        /// show an alert instead.
        /// </summary>
        void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                string s_Url = dataManager.DataAccess.GetObject<StringResult>(result).Value;
                if (!string.IsNullOrWhiteSpace(s_Url))
                {
                    // Spaces are encoded back to %20 so the absolute Uri is built from the
                    // returned name.
                    s_Url = s_Url.Replace(" ", "%20");
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            Device.OpenUri(new Uri(s_Url, UriKind.Absolute));
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Oops", "File has failed to download. Please wait and try again or contact uploader", "OK");
                        }
                    });
                }
            }
            catch (Exception excp) { dataManager.GenericFaultHandling(excp); }
        }
    }
}
