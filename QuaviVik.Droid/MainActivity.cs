/*
 * Hosts the Xamarin.Forms application in an activity built on BRAVATECActivity, which a matching
 * link can also open. The constructor writes push-notification settings to shared static constants
 * before any lifecycle call runs. OnCreate then initialises Forms, maps, image and Essentials
 * libraries and registers platform services with DependencyService. All of this comes before
 * LoadApplication, so the shared App can resolve those services. Before loading the app it also
 * logs the launch intent's extras, checks Google Play Services and, on API 26 or later, creates
 * the notification channel.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Util;
using Bravatec.Xamarin.Droid;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Shell.Droid;
using Bravatec.Xamarin.Shell.Droid.Dependencies;
using FFImageLoading.Forms.Platform;
using Android.Provider;
using ImageCircle.Forms.Plugin.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;

namespace QuaviVik.Droid
{
    /// <summary>
    /// Opened by ACTION_VIEW links with scheme consoleapps10 and host uk.co.QuaviVik; SingleTop
    /// reuses an instance already on top instead of stacking a new one.
    /// </summary>
    [Activity(Label = "Mobile Console"
        , Icon = "@drawable/icon"
        , MainLauncher = false
        , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation
        , LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new string[] { Android.Content.Intent.ActionView },
              Categories = new string[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
               DataScheme = "consoleapps10",
               DataHost = "uk.co.QuaviVik")]
    public class MainActivity : BRAVATECActivity
    {
        // The same value serves as both the channel id and the channel name shown to the user.
        internal static readonly string CHANNEL_ID = "All";
        public const string TAG = "MainActivity";
        // Built by static initialisation when the class is first used, before any instance exists.
        public static Bravatec.Xamarin.Shell.Options opt = HelperMethods.ClassOptions();

        public MainActivity()
        {
            // These are assigned on every construction, before OnCreate, so the shell's
            // notification code reads them from static state.
            Bravatec.Xamarin.Shell.Droid.Constants.SenderID = "YOUR_SENDER_ID"; // Google App ID
            Bravatec.Xamarin.Shell.Droid.Constants.NotificationHubPath = "YOUR_NOTIFICATION_HUB"; // Azure portal
            Bravatec.Xamarin.Shell.Droid.Constants.ConnectionString = "Endpoint=sb://YOUR_NAMESPACE.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY"; // Azure portal
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Passes the resource id of the system transparent colour as the icon, which blanks
            // the app icon in the action bar.
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            // Forms.Init must run before the other Forms-based initialisers and before
            // LoadApplication.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            // this is require for circular images.
            ImageCircleRenderer.Init();
            HelperMethods.Register(this, bundle);
            CachedImageRenderer.Init(true);

            Xamarin.Essentials.Platform.Init(this, bundle);
            // The registrations come before LoadApplication so that App's constructor can resolve
            // these types through DependencyService.
            Xamarin.Forms.DependencyService.Register<ImageManipulator>();
            Xamarin.Forms.DependencyService.Register<FileStorage>();
            Xamarin.Forms.DependencyService.Register<Bravatec.Xamarin.Forms.Droid.Dependencies.DeviceInfo>();
            Xamarin.Forms.DependencyService.Register<ApiAuthenticator>();
            Xamarin.Forms.DependencyService.Register<ClearCookies>();
            // Extras are null when the activity is launched without any. GetString yields null for
            // a key whose value is not a string, so such values are logged as empty.
            if (this.Intent.Extras != null)
            {
                foreach (var key in this.Intent.Extras.KeySet())
                {
                    if (key != null)
                    {
                        string value = this.Intent.Extras.GetString(key);
                        Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
                    }
                }
            }

            // The result is ignored here. On an unresolvable error the method calls Finish, but
            // OnCreate still goes on to load the app.
            IsPlayServicesAvailable();
            CreateNotificationChannel();

            LoadApplication(new App());
            // ClearTop brings an existing instance forward and drops the activities above it.
            // OneShot lets the PendingIntent be sent only once.
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

        }
        // Returns true only when Play Services reports Success. A user-resolvable error is only
        // logged; any other error logs and finishes the activity. Both failure paths return false.
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Log.Debug(TAG, GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Log.Debug(TAG, "This device is not supported");
                    Finish();
                }
                return false;
            }
            else
            {
                Log.Debug(TAG, "Google Play Services is available.");
                return true;
            }
        }
        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification 
                // channel on older versions of Android.
                return;
            }

            // The channel name equals the id and the description is empty.
            var name = CHANNEL_ID;
            var description = string.Empty;
            var channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.Default)
            {
                Description = description,
            };

            // Creating a channel with an existing id does not add a duplicate, so calling this on
            // every OnCreate only re-applies the same settings.
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

    }
}
