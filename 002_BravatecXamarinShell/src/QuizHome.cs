using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The quizzes the user can play.
    /// </summary>
    public class QuizHome : ContentPage
    {
        public QuizHome(DataManager dm)
        {
            Title = "Quiz";
        }
    }
}
