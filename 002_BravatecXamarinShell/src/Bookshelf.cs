using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The library of resources, by category.
    /// </summary>
    public class Bookshelf : ContentPage
    {
        public Bookshelf(DataManager dm, int i_CategoryId = 0)
        {
            Title = "Library";
        }
    }
}
