/*
 * Hides the application icon in the native action bar whenever a NavigationPage renderer is
 * attached to an element. It does this by swapping the icon for a fully transparent ColorDrawable,
 * so the bar itself stays visible.
 */
using Android.App;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ColorDrawable = Android.Graphics.Drawables.ColorDrawable;
using Android.Views;
[assembly: ExportRenderer(typeof(NavigationPage), typeof(QuaviVik.Droid.CustomNavigationRenderer))]

namespace QuaviVik.Droid
{
    public class CustomNavigationRenderer : NavigationRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            // Runs after the base setup on each element change, so the icon is cleared again every
            // time.
            RemoveAppIconFromActionBar();
        }

        private void RemoveAppIconFromActionBar()
        {
            // Context is cast to Activity, so this renderer must be hosted directly by an
            // activity.
            global::Android.App.ActionBar actionBar = ((global::Android.App.Activity)Context).ActionBar;
            actionBar.SetIcon(new ColorDrawable(Color.Transparent.ToAndroid()));
        }
    }
}
