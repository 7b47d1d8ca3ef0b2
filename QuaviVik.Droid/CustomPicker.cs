/*
 * Styles the native control behind every Xamarin.Forms Picker on Android once the base renderer
 * has created it. The text is black, the hint is a lighter grey, and the background uses the same
 * light grey (239, 239, 239) as the Entry renderer.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using ColorDrawable = Android.Graphics.Drawables.ColorDrawable;
using PickerRenderer = Xamarin.Forms.Platform.Android.PickerRenderer;
using QuaviVik.Droid;



[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Picker), typeof(CustomPicker))]
namespace QuaviVik.Droid
{
    public class CustomPicker : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            // Control can be null, so colours are only applied when a native view exists.
            if (Control != null)
            {
                Control.SetTextColor(Color.Rgb(0, 0, 0));
                // The hint colour applies while the picker shows no selected value.
                Control.SetHintTextColor(Color.Rgb(182, 182, 182));
                Control.SetBackgroundColor(Color.Rgb(239, 239, 239));

            }

        }

        
    }
}
