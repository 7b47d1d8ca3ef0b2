/*
 * Shows loading by setting IsBusy on the page in view and holding that page in _page. HideOverlay
 * then clears the same page, even after navigation has moved on.
 */
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

[assembly: Dependency(typeof(Bravatec.Xamarin.Forms.Droid.Dependencies.LoadingOverlay))]

namespace Bravatec.Xamarin.Forms.Droid.Dependencies
{
    /// <summary>
    /// The overlay shown while a long task runs: the page on top shows itself busy until it is hidden.
    /// </summary>
    public class LoadingOverlay : ILoadingOverlayControl
    {
        private Page _page;

        public string Text { get; private set; }

        public void ShowOverlay()
        {
            // The top modal page if there is one, else the main page. The loop then steps through
            // containers such as navigation or tabbed pages to the page actually in view.
            _page = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
            while (_page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                _page = container.CurrentPage;
            }
            _page.IsBusy = true;
        }

        public void HideOverlay()
        {
            // Safe to call without a ShowOverlay before it; nothing happens.
            if (_page != null)
            {
                _page.IsBusy = false;
                _page = null;
            }
        }

        public bool IsOverlayVisible()
        {
            // True between ShowOverlay and HideOverlay, while a page is held.
            return _page != null;
        }

        public void ChangeOverlayText(string text)
        {
            Text = text;
        }
    }
}
