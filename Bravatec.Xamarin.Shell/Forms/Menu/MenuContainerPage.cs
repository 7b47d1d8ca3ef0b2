namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// The base of the pages opened from the menu; storeReturnPage says whether the menu returns to it.
    /// </summary>
    public class MenuContainerPage : SlideOverKit.MenuContainerPage
    {
        public MenuContainerPage(bool storeReturnPage = true)
        {
            StoreReturnPage = storeReturnPage;
        }

        public bool StoreReturnPage { get; }
    }
}
