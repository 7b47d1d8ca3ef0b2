// Stand-in for the Android OS (the Android.* and Java.* APIs) as QuaviVik's Android head calls them; not Android.
// Activities are run by the phone stand-in (stubs/Phone) on its one UI thread; device state is in AndroidDevice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaviVik.Stubs;
using QuaviVik.Stubs.Android;

namespace Android
{
    public static class Resource
    {
        public static class Color
        {
            public const int Transparent = 17170445;
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Graphics.Drawables;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>An activity; the phone (as Android's ActivityThread) calls the Perform* methods on the UI thread.</summary>
    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public ActionBar ActionBar { get; } = new ActionBar();
        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Here Finish only sets IsFinishing, whereas on Android the activity is then paused,
        /// stopped and destroyed, with its OnPause, OnStop and OnDestroy called.
        /// </summary>
        public virtual void Finish() => IsFinishing = true;

        public virtual void OnBackPressed() => Finish();

        /// <summary>The chooser asks the phone for a file ("pick photo", "pick video" or "pick file"); OnActivityResult follows.</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            var type = (intent.ChooserTarget ?? intent).Type ?? "";
            var request = type.StartsWith("image/") ? "pick photo" : type.StartsWith("video/") ? "pick video" : "pick file";
            AndroidDevice.UiThread.Post(() =>
            {
                var path = DeviceBridge.Answer?.Invoke(request);
                if (string.IsNullOrEmpty(path))
                    OnActivityResult(requestCode, Result.Canceled, null);
                else
                    OnActivityResult(requestCode, Result.Ok, new Intent().SetData(Android.Net.Uri.Parse("file://" + path)));
            });
        }

        /// <summary>
        /// These bases are empty and nothing checks that an override calls them, whereas Android
        /// throws a SuperNotCalledException when an override of OnCreate, OnStart, OnResume,
        /// OnPause or OnStop leaves out the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public void PerformCreate(Bundle bundle) => OnCreate(bundle);
        public void PerformStart() => OnStart();
        public void PerformRestart() => OnRestart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class ActionBar
    {
        /// <summary>
        /// Both SetIcon overloads ignore their argument, whereas Android shows the given icon in
        /// the action bar.
        /// </summary>
        public void SetIcon(int resId) { }
        public void SetIcon(Drawable icon) { }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel(string id, string name, NotificationImportance importance)
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public NotificationImportance Importance { get; } = importance;
        public string Description { get; set; }
    }

    /// <summary>Records the channels created on the device (AndroidDevice.Notifications).</summary>
    public class NotificationManager
    {
        public List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();

        /// <summary>
        /// A channel with an id already present is replaced whole here, whereas Android keeps the
        /// existing channel and updates only its name and description, plus its importance in
        /// limited cases.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Channels.RemoveAll(c => c.Id == channel.Id);
            Channels.Add(channel);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public class PendingIntent
    {
        /// <summary>
        /// Every argument is ignored and an empty PendingIntent comes back, whereas Android's wraps
        /// the intent so it can be launched later.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }
}

namespace Android.Content
{
    using Android.OS;

    public class Context
    {
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";

        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public string PackageName => AndroidDevice.PackageName;
        public Java.IO.File FilesDir => new Java.IO.File(AndroidDevice.FilesFolder);

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return AndroidDevice.Notifications;
                case "location": return AndroidDevice.Location;
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                default: return null;
            }
        }
    }

    public class ContentResolver
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string action = null, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// Neither argument is kept, whereas Android sets the intent's component to the given
        /// activity class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
        }

        public string Action { get; private set; }
        public string Type { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public Bundle Extras { get; private set; }
        internal Intent ChooserTarget { get; private set; }

        public Intent SetAction(string action) => With(() => Action = action);

        /// <summary>
        /// Type and Data are independent here, whereas on Android SetType clears any data and
        /// SetData clears any type, so only SetDataAndType keeps both.
        /// </summary>
        public Intent SetType(string type) => With(() => Type = type);

        public Intent SetData(Android.Net.Uri data) => With(() => Data = data);

        /// <summary>
        /// The flags are ignored, whereas Android adds them to the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, string value) => With(() => (Extras ??= new Bundle()).PutString(name, value));

        /// <summary>
        /// The title is dropped and the target is kept only in ChooserTarget, whereas Android puts
        /// both into the chooser intent's extras.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER") { ChooserTarget = target };

        Intent With(Action change)
        {
            change();
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => _values.Keys;

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;

        public void PutString(string key, string value) => _values[key] = value;

        public void PutInt(string key, int value) => _values[key] = value;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidDevice.ApiLevel;
        }
    }

    /// <summary>External storage is the folder "sdcard" in the app's files folder, with its Download folder.</summary>
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var root = Path.Combine(AndroidDevice.FilesFolder, "sdcard");
                Directory.CreateDirectory(Path.Combine(root, DirectoryDownloads));
                return new Java.IO.File(root);
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>Writes to AndroidDevice.LogLines (and AndroidDevice.LogEcho when set).</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            var line = "D/" + tag + ": " + msg;
            lock (AndroidDevice.LogLines)
                AndroidDevice.LogLines.Add(line);
            AndroidDevice.LogEcho?.WriteLine(line);
            return line.Length;
        }

        public static int Debug(string tag, string format, params object[] args) => Debug(tag, string.Format(format, args));
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(byte R, byte G, byte B, byte A)
    {
        public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((byte)red, (byte)green, (byte)blue, (byte)alpha);

        public override string ToString() => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class ColorDrawable(Android.Graphics.Color color) : Drawable
    {
        public Android.Graphics.Color Color { get; } = color;

        public override string ToString() => Color.ToString();
    }
}

namespace Android.Views
{
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;

    /// <summary>A native view; it keeps the background and padding set on it so the phone can show them.</summary>
    public class View(Context context)
    {
        public Context Context { get; } = context;
        public Drawable Background { get; set; }
        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }

        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public virtual void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);
    }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Graphics;

    public class TextView(Context context) : Android.Views.View(context)
    {
        public Color? TextColor { get; private set; }
        public Color? HintTextColor { get; private set; }

        public virtual void SetTextColor(Color color) => TextColor = color;

        public virtual void SetHintTextColor(Color color) => HintTextColor = color;
    }

    public class EditText(Context context) : TextView(context)
    {
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string _text;

        Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Path => _text.StartsWith("file://") ? _text.Substring("file://".Length)
            : System.Uri.TryCreate(_text, UriKind.Absolute, out var u) ? u.AbsolutePath : _text;

        public override string ToString() => _text;
    }

    /// <summary>Connected exactly when DeviceBridge.NetworkAvailable.</summary>
    public class ConnectivityManager
    {
        public NetworkInfo ActiveNetworkInfo => DeviceBridge.NetworkAvailable ? new NetworkInfo() : null;
    }

    public class NetworkInfo
    {
        public bool IsConnected => DeviceBridge.NetworkAvailable;
        /// <summary>
        /// Always "WIFI", whereas Android names the active network's kind, such as "MOBILE".
        /// </summary>
        public string TypeName => "WIFI";
    }
}

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1
    }

    public class Criteria
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location(string provider)
    {
        public string Provider { get; } = provider;
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>Providers (name -> enabled) and their last fixes are set by the phone or tests.</summary>
    public class LocationManager
    {
        public Dictionary<string, bool> Providers { get; } = new Dictionary<string, bool>();
        public Dictionary<string, Location> LastKnown { get; } = new Dictionary<string, Location>();

        public IList<string> GetProviders(bool enabledOnly) => Providers.Where(p => p.Value || !enabledOnly).Select(p => p.Key).ToList();

        public Location GetLastKnownLocation(string provider) => LastKnown.TryGetValue(provider, out var l) ? l : null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Any name other than AndroidId gives null, whereas Android returns the stored value
            /// of that setting.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? DeviceBridge.DeviceId : null;
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>Reports AndroidDevice.PlayServicesResult.</summary>
    public class GoogleApiAvailability
    {
        static readonly string[] s_errors = { "SUCCESS", "SERVICE_MISSING", "SERVICE_VERSION_UPDATE_REQUIRED", "SERVICE_DISABLED", "SIGN_IN_REQUIRED", "INVALID_ACCOUNT", "RESOLUTION_REQUIRED", "NETWORK_ERROR", "INTERNAL_ERROR", "SERVICE_INVALID" };

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => AndroidDevice.PlayServicesResult;

        public bool IsUserResolvableError(int errorCode) => errorCode is 1 or 2 or 3 or 9;

        public string GetErrorString(int errorCode) => errorCode >= 0 && errorCode < s_errors.Length ? s_errors[errorCode] : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(object value);
    }

    /// <summary>The phone keeps no web cookies (no web view is drawn): removing them only counts the call.</summary>
    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public int RemoveAllCalls { get; private set; }

        /// <summary>
        /// The callback always receives true, whereas on Android it receives whether any cookies
        /// were actually removed.
        /// </summary>
        public void RemoveAllCookies(IValueCallback callback)
        {
            RemoveAllCalls++;
            callback?.OnReceiveValue(true);
        }
    }
}

// MainActivity and CustomPicker import these namespaces but call nothing in them: each holds a placeholder.
namespace Android.Support.V4.Content
{
    internal static class Placeholder
    {
    }
}

namespace Android.Runtime
{
    internal static class Placeholder
    {
    }
}

namespace Android.Text
{
    internal static class Placeholder
    {
    }
}

namespace Java.IO
{
    public class File(string path)
    {
        public string Path { get; } = path;
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}
