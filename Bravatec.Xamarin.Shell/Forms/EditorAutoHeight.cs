using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An editor that grows with its text.
    /// </summary>
    public class EditorAutoHeight : Editor
    {
        public EditorAutoHeight()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }
    }
}
