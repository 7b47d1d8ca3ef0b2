namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A cached image as the screens place it.
    /// </summary>
    public class CachedImageExtended : FFImageLoading.Forms.CachedImage
    {
    }
}
