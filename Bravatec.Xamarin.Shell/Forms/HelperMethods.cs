using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Small helpers of the screens.
    /// </summary>
    internal static class HelperMethods
    {
        /// <summary>
        /// The address of an image or file, or none for an empty one.
        /// </summary>
        public static string GetUrl(string url)
        {
            return string.IsNullOrWhiteSpace(url) ? null : url;
        }

        /// <summary>
        /// Opens the address outside the app.
        /// </summary>
        public static void OpenLinkInNewPage(string url)
        {
            Device.OpenUri(new System.Uri(url));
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
