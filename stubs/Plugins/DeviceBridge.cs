// Part of the QuaviVik plugin stand-ins (not a real package): the one place where the stand-ins
// ask the phone for what only a device can give.
using System;
using System.Collections.Generic;
using System.IO;

namespace QuaviVik.Stubs
{
    /// <summary>
    /// Set by the phone stand-in. Requests passed to <see cref="Answer"/>: "pick photo",
    /// "pick video", "take photo", "take video", "pick file" (answer: a file path, null to cancel)
    /// and "permission Storage" / "permission Photos" (answer: "Granted" or "Denied").
    /// </summary>
    public static class DeviceBridge
    {
        /// <summary>Answers a device request; unset or null means cancelled / denied.</summary>
        public static Func<string, string> Answer;

        /// <summary>Called with each URL, mailto: or tel: link the app opens ("app-settings:" for the app's settings).</summary>
        public static Action<string> OpenUri;

        /// <summary>Called with the file name of each sound the app plays.</summary>
        public static Action<string> PlaySound;

        public static bool NetworkAvailable = true;

        /// <summary>The app's own stored-files folder (PCLStorage LocalStorage; where photos and videos taken are kept).</summary>
        public static string FilesFolder = Path.Combine(Path.GetTempPath(), "QuaviVik", "files");

        public static string DeviceId = "quavivik-phone-0001";

        /// <summary>Permission name ("Storage", "Photos") to "Granted" or "Denied"; absent means never asked.</summary>
        public static readonly Dictionary<string, string> Permissions = new Dictionary<string, string>();

        internal static string Ask(string request)
        {
            return Answer?.Invoke(request);
        }

        /// <summary>Asks for a file; a blank answer or a path with no file behind it counts as cancel.</summary>
        internal static string AskPath(string request)
        {
            string answer = Ask(request);
            if (string.IsNullOrWhiteSpace(answer))
            {
                return null;
            }
            string path = Path.GetFullPath(answer.Trim());
            return File.Exists(path) ? path : null;
        }

        internal static string EnsureFilesFolder(string subFolder = null)
        {
            string folder = string.IsNullOrEmpty(subFolder) ? FilesFolder : Path.Combine(FilesFolder, subFolder);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
