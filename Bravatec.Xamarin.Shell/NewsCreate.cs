/*
 * Shows one button per news type, each labelled with its translated name. A tap pushes a
 * NewsCreateItem page for that type, handing it both the parent news page and this chooser; Pop
 * then removes the top page of this page's navigation stack.
 */
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Chooses the type of a new news item (Text, Image, GIF or Video) and opens its NewsCreateItem page.
    /// </summary>
    public class NewsCreate : ContentPage
    {
        public NewsCreate(DataManager dataManager, DrawNews ParentNewsPage)
        {
            Title = HelperMethods.GetTranslationText("Create News", dataManager);
            BackgroundColor = dataManager.Options.PageBackground;

            StackLayout sl_Body = new StackLayout { Padding = 15, Spacing = 10 };
            foreach (string NewsType in new[] { "Text", "Image", "GIF", "Video" })
            {
                // AutomationId joins the fixed prefix to the untranslated type, e.g.
                // "nws_CreateGIF", so it stays the same in every language.
                Button btn_Type = new BackgroundButton
                {
                    Text = HelperMethods.GetTranslationText(NewsType, dataManager),
                    BackgroundColor = dataManager.Options.ButtonBackground,
                    TextColor = dataManager.Options.ButtonText,
                    FontSize = dataManager.Options.PrimaryTextSize,
                    CornerRadius = dataManager.Options.MainButtonBorders,
                    AutomationId = "nws_Create" + NewsType
                };
                // Each foreach pass has its own NewsType variable, so each button opens its own
                // type.
                btn_Type.Clicked += (sender, e) => Navigation.PushAsync(new NewsCreateItem(dataManager, ParentNewsPage, this, NewsType));
                sl_Body.Children.Add(btn_Type);
            }
            // The scroll view keeps all four buttons reachable on short screens.
            Content = new ScrollView { Content = sl_Body };
        }

        /// <summary>
        /// Closes this page once its item is published.
        /// </summary>
        public void Pop()
        {
            Navigation.PopAsync();
        }
    }
}
