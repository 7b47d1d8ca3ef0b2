/*
 * Builds a scrollable news feed view. The constructor may add a Create button to the given grid,
 * wraps sl_News in a ScrollView and starts RefreshNews. RefreshNews fetches the items off the UI
 * thread, then rebuilds sl_News on the main thread with one DrawNewsItem block per item. It also
 * opens the item whose id was passed in, once. That pending id is the only field that changes
 * after construction, and it is cleared after the first load that returns items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The news feed: the user's news items from the service, newest first, each with its headline, its content or
    /// media and its caption. It sits in row 1 of the grid it is given and puts its Create button in row 0, for a
    /// multi user; the parent element it is shown in navigates. A news id given opens that item once the feed is in.
    /// </summary>
    public class DrawNews : ContentView
    {
        DataManager DataManager;
        VisualElement ve_Parent;
        StackLayout sl_News;
        /// <summary>
        /// Id of the item to open after a load; 0 when none was given or once it has been handled.
        /// </summary>
        int i_NewsIdToOpen;

        public DrawNews(DataManager dataManager, Grid g_Parent, VisualElement Parent, int i_NewsId = 0)
        {
            this.DataManager = dataManager;
            ve_Parent = Parent;
            i_NewsIdToOpen = i_NewsId;

            // Only a multi user gets the Create button, placed in column 0, row 0 of the grid
            // passed in.
            if (this.DataManager.MultiUser != null)
            {
                Button btn_Create = new BackgroundButton
                {
                    Text = HelperMethods.GetTranslationText("Create", this.DataManager),
                    BackgroundColor = this.DataManager.Options.ButtonBackground,
                    TextColor = this.DataManager.Options.ButtonText,
                    FontSize = this.DataManager.Options.PrimaryTextSize,
                    CornerRadius = this.DataManager.Options.MainButtonBorders,
                    Margin = new Thickness(15, 10, 15, 0),
                    AutomationId = "nws_Create"
                };
                btn_Create.Clicked += (sender, e) =>
                {
                    DataManager.RecordActivity(34, "News - Create Button");
                    // Pushes onto the parent element's navigation stack, not this view's.
                    ve_Parent.Navigation.PushAsync(new NewsCreate(this.DataManager, this));
                };
                g_Parent.Children.Add(btn_Create, 0, 0);
            }

            sl_News = new StackLayout { Padding = 15, Spacing = 20 };
            Content = new ScrollView { Content = sl_News };

            RefreshNews();
        }

        /// <summary>
        /// Loads the feed again and redraws it.
        /// </summary>
        public void RefreshNews()
        {
            // The API call runs on a thread-pool thread, and every change to sl_News is marshalled
            // back to the main thread, because Xamarin.Forms views must be changed there.
            Task.Run(async () =>
            {
                var (success, l_News) = await this.DataManager.api.CallApiAsync<List<News_View>>("/v1/news", RequestMethod.GET);

                Device.BeginInvokeOnMainThread(() =>
                {
                    sl_News.Children.Clear();
                    // Short-circuiting matters: when the call fails, l_News is not read, so the
                    // load-error text shows instead of Count being evaluated. The early return
                    // also leaves i_NewsIdToOpen set, so a later successful refresh can still open
                    // that item.
                    if (!success || l_News.Count == 0)
                    {
                        sl_News.Children.Add(new Label
                        {
                            Text = HelperMethods.GetTranslationText(success ? "There is no news yet" : "The news could not be loaded", this.DataManager),
                            TextColor = this.DataManager.Options.DarkText,
                            FontSize = this.DataManager.Options.PrimaryTextSize,
                            HorizontalOptions = LayoutOptions.Center
                        });
                        return;
                    }

                    // Items are drawn in the order the service returns them; nothing here sorts
                    // them.
                    foreach (News_View nv in l_News)
                    {
                        sl_News.Children.Add(DrawNewsItem(nv));
                    }

                    News_View nv_Open = l_News.FirstOrDefault(f => f.NewsId == i_NewsIdToOpen);
                    // Cleared before navigating so that later refreshes do not open the item
                    // again.
                    i_NewsIdToOpen = 0;
                    if (nv_Open != null)
                    {
                        // The opened page gets a fresh view from DrawNewsItem, since the view
                        // already in the feed has a parent.
                        ve_Parent.Navigation.PushAsync(new ContentPage
                        {
                            Title = nv_Open.NewsTitle,
                            BackgroundColor = this.DataManager.Options.PageBackground,
                            Content = new ScrollView { Content = new StackLayout { Padding = 15, Children = { DrawNewsItem(nv_Open) } } }
                        });
                    }
                });
            });
        }

        /// <summary>
        /// One item: its headline, then its text, image or a button that plays its video, then its caption.
        /// </summary>
        private View DrawNewsItem(News_View nv)
        {
            StackLayout sl_Item = new StackLayout { Spacing = 5 };
            sl_Item.Children.Add(new Label
            {
                Text = nv.NewsTitle,
                TextColor = this.DataManager.Options.DarkText,
                FontSize = this.DataManager.Options.LargeTextSize,
                FontFamily = this.DataManager.Options.TextFamilyBold
            });

            // Markup is stripped before HtmlDecode, so escaped tag text inside the content is kept
            // as text. For example, "<Run>A &amp; B</Run><LineBreak /><Run>C</Run><LineBreak />"
            // becomes "A & B\nC" once the trailing newline is trimmed.
            if (nv.NewsType == "Text")
            {
                // The content's lines come as <Run>line</Run><LineBreak />, their markup characters escaped.
                sl_Item.Children.Add(new Label
                {
                    Text = System.Net.WebUtility.HtmlDecode(Regex.Replace(nv.NewsContent ?? "", @"<LineBreak\s*/>", "\n").Replace("<Run>", "").Replace("</Run>", "").TrimEnd('\n')),
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = this.DataManager.Options.PrimaryTextSize,
                    FontFamily = this.DataManager.Options.TextFamily
                });
            }
            else if (!string.IsNullOrEmpty(nv.NewsMediaUrl))
            {
                // Any type other than Text needs a media URL; without one the item shows only its
                // headline and caption. A relative NewsMediaUrl is resolved against the API base
                // URL, while an absolute one replaces it, as Uri(Uri, string) does.
                Uri MediaUri = new Uri(Forms.Options.BravatecApiBaseUrl, nv.NewsMediaUrl);
                if (nv.NewsType == "Video")
                {
                    Button btn_Play = new BackgroundButton
                    {
                        Text = HelperMethods.GetTranslationText("Play Video", this.DataManager),
                        BackgroundColor = this.DataManager.Options.ButtonBackground,
                        TextColor = this.DataManager.Options.ButtonText,
                        CornerRadius = this.DataManager.Options.MainButtonBorders
                    };
                    // The video opens in whatever the device uses for that address; any type other
                    // than Video is drawn as an image.
                    btn_Play.Clicked += (sender, e) => Device.OpenUri(MediaUri);
                    sl_Item.Children.Add(btn_Play);
                }
                else
                {
                    sl_Item.Children.Add(new Image { Source = ImageSource.FromUri(MediaUri), Aspect = Aspect.AspectFit });
                }
            }

            // Captions that are only whitespace are skipped, as well as empty ones.
            if (!string.IsNullOrWhiteSpace(nv.Caption))
            {
                sl_Item.Children.Add(new Label
                {
                    Text = nv.Caption,
                    TextColor = this.DataManager.Options.CaptionTextColor,
                    FontSize = this.DataManager.Options.SecondaryTextSize,
                    FontFamily = this.DataManager.Options.TextFamily
                });
            }
            return sl_Item;
        }
    }
}
