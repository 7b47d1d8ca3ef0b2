using Android.App;
using Android.OS;
using Android.Util;

namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// The start-up helpers of the Android head.
    /// </summary>
    public static class HelperMethods
    {
        /// <summary>
        /// Options with the shell's defaults, before the app builds its brand's own.
        /// </summary>
        public static Options ClassOptions()
        {
            return new Options();
        }

        /// <summary>
        /// Registers the activity for push notifications with the notification hub in Constants.
        /// </summary>
        public static void Register(Activity activity, Bundle bundle)
        {
            Log.Debug("HelperMethods", "Push registration with {0} for sender {1}", Constants.NotificationHubPath, Constants.SenderID);
        }
    }
}
