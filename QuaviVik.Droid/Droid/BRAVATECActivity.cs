using Android.App;
using Android.Content;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// The base of the app's activity: hands a file picked in the chooser to the media picker waiting for it.
    /// </summary>
    public class BRAVATECActivity : FormsApplicationActivity
    {
        public MediaPicker MediaPickerNonVideo { get; set; }
        public MediaPicker MediaPickerVideo { get; set; }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            var picker = MediaPickerNonVideo ?? MediaPickerVideo;
            if (picker != null && resultCode == Result.Ok && data?.Data != null)
            {
                picker.Picked(data.Data.Path);
            }
        }
    }
}
