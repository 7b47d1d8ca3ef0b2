// Stand-in for Xamarin.Essentials, not the real package (whose served build throws on device
// calls): only the members the app calls. Links go to DeviceBridge.OpenUri, picks to DeviceBridge.Answer.
using System;
using System.IO;
using System.Threading.Tasks;
using QuaviVik.Stubs;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>Takes the Android Activity and Bundle; nothing needs them here.</summary>
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }

    public static class Launcher
    {
        /// <summary>False when no phone is there to open the link.</summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Action<string> open = DeviceBridge.OpenUri;
            open?.Invoke(uri.ToString());
            return Task.FromResult(open != null);
        }
    }

    public class PickOptions
    {
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public static class FilePicker
    {
        /// <summary>Asks the phone "pick file"; null when cancelled.</summary>
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            string path = DeviceBridge.AskPath("pick file");
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
