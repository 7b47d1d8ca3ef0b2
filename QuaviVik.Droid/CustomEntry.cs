/*
 * Restyles the native view behind each Xamarin.Forms Entry on Android, and registers renderers for
 * both Entry and Editor through assembly-level exports.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using QuaviVik.Droid;
using Android.Graphics;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntry))][assembly: ExportRenderer(typeof(Editor), typeof(EditorBackgroundColorRenderer))]

namespace QuaviVik.Droid
{
    public class CustomEntry : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control can be null here, so the native view is only styled once it exists.
            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.Rgb(239, 239, 239));
                // Android padding is in raw pixels, in left, top, right, bottom order: 5 on the
                // sides and 10 above and below.
                Control.SetPadding(5, 10, 5, 10);

            }

        }

       
    }
}
