using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The platform's store of settings, saved passwords and tokens, and its device services.
    /// </summary>
    public interface ISettingsManager
    {
        bool Save(string name, string value);
        string Load(string name);
        bool SavePassword(string userName, string password);
        string LoadPassword(string userName);
        string EncryptToken(string token, string password);
        string DecryptToken(string token, string password);
        string InternetConnectionStatus();
        List<string> GetExternalStorage();
        byte[] SaveFiles(string fileName);
        void SetSleepMode(bool sleep);
    }

    /// <summary>
    /// The platform's device calls.
    /// </summary>
    public interface IDevice
    {
        int? GetNotificationBadgeCount();
        void SetNotificationBadgeCount(int? count);
        byte[] GetAssetsLibrary(string path);
        bool OldAPILevel();
        void IntentDocument(int resourceId, string url, Action<DownloadEventArgs> handler, string resourceType = null);
    }

    /// <summary>
    /// A loose delegate that returns a value.
    /// </summary>
    public delegate T Delegate<T>();
}

namespace Bravatec.Xamarin.Forms.Classes.Interfaces
{
    public interface IClearCookies
    {
        void Clear();
    }

    public interface IDeviceInfo
    {
        string GetBundleIdentifier();
    }
}
