using System.IO;
using Android.App;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Bravatec.Xamarin.Shell.Classes.Interfaces;
using SkiaSharp;

namespace Bravatec.Xamarin.Shell.Droid.Dependencies
{
    /// <summary>
    /// Rotates an image by the given degrees.
    /// </summary>
    public class ImageManipulator : IImageManipulator
    {
        public byte[] RotateFromBytes(byte[] imageData, int degrees)
        {
            using (var original = SKBitmap.Decode(imageData))
            {
                bool sideways = degrees % 180 != 0;
                using (var rotated = new SKBitmap(sideways ? original.Height : original.Width, sideways ? original.Width : original.Height))
                using (var canvas = new SKCanvas(rotated))
                {
                    canvas.Translate(rotated.Width / 2f, rotated.Height / 2f);
                    canvas.RotateDegrees(degrees);
                    canvas.DrawBitmap(original, -original.Width / 2f, -original.Height / 2f);
                    return SKImage.FromBitmap(rotated).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Reads files of the device.
    /// </summary>
    public class FileStorage : IFileStorage
    {
        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }
    }

    /// <summary>
    /// Supplies the token of the API, which the shell keeps encrypted in its settings.
    /// </summary>
    public class ApiAuthenticator
    {
    }

    /// <summary>
    /// Clears the cookies of the app's web views.
    /// </summary>
    public class ClearCookies : IClearCookies
    {
        public void Clear()
        {
            Android.Webkit.CookieManager.Instance.RemoveAllCookies(null);
        }
    }
}

namespace Bravatec.Xamarin.Forms.Droid.Dependencies
{
    /// <summary>
    /// The app's identity on the device.
    /// </summary>
    public class DeviceInfo : IDeviceInfo
    {
        public string GetBundleIdentifier()
        {
            return Application.Context.PackageName;
        }
    }
}
