// Stand-in for FFImageLoading.Forms and FFImageLoading.Svg.Forms, not the real packages: the views
// are Xamarin.Forms Images and an SvgImageSource wraps the plain ImageSource its SVG comes from.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FFImageLoading
{
    // Only imported by the app's sources.
    internal static class Placeholder
    {
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }

    public class SvgImageSource : ImageSource
    {
        public SvgImageSource(ImageSource imageSource)
        {
            ImageSource = imageSource;
        }

        /// <summary>Where the SVG's bytes come from (a FileImageSource or StreamImageSource).</summary>
        public ImageSource ImageSource { get; }

        public override bool IsEmpty => ImageSource == null || ImageSource.IsEmpty;

        public static SvgImageSource FromFile(string file, int width = 0, int height = 0, bool keepAspectRatio = true, Dictionary<string, string> replaceStringMap = null)
        {
            return new SvgImageSource(ImageSource.FromFile(file));
        }

        /// <summary>With no assembly given, the resource is looked up in the calling one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SvgImageSource FromResource(string resource, Assembly resolvingAssembly = null, int width = 0, int height = 0, bool keepAspectRatio = true, Dictionary<string, string> replaceStringMap = null)
        {
            return new SvgImageSource(ImageSource.FromResource(resource, resolvingAssembly ?? Assembly.GetCallingAssembly()));
        }
    }
}
