using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace QuaviVik.Droid
{
    /// <summary>
    /// Gives every Editor's native control the editor's own background colour, in place of the platform's underline.
    /// </summary>
    public class EditorBackgroundColorRenderer : EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null && Element != null)
            {
                Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            }
        }
    }
}
