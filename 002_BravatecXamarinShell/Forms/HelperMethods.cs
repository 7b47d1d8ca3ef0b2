using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Small helpers of the screens.
    /// </summary>
    internal static class HelperMethods
    {
        /// <summary>
        /// An image from an address, or none for an empty one.
        /// </summary>
        public static ImageSource GetUrl(string url)
        {
            return string.IsNullOrWhiteSpace(url) ? null : ImageSource.FromUri(new System.Uri(url));
        }

        /// <summary>
        /// The brand's wording of a text: its page title where it renames it, else the text itself.
        /// </summary>
        public static string GetTranslationText(string text, Shell.DataManager dm)
        {
            return dm?.Options?.PageTitles != null && dm.Options.PageTitles.TryGetValue(text, out string title) ? title : text;
        }
    }
}
