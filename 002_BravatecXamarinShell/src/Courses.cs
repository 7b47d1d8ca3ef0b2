using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The user's courses.
    /// </summary>
    public class Courses : ContentPage
    {
        public Courses(DataManager dm, object courses = null)
        {
            Title = "Courses";
        }

        /// <summary>
        /// Reloads the user's valid courses when a course viewer closes.
        /// </summary>
        public void GetValidCombinedProducts()
        {
        }
    }
}
