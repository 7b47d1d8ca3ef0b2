// Stand-in for Plugin.Media (Xam.Plugin.Media: CrossMedia and its Abstractions), not the real
// package. The camera and gallery are asked through DeviceBridge; files are really read and copied.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using QuaviVik.Stubs;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        Medium
    }

    /// <summary>Size and quality are kept but not applied: the picked file is handed back as it is.</summary>
    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        /// <summary>
        /// CompressionQuality is kept but never applied to the copied file; the real plugin
        /// compresses a captured photo by it.
        /// </summary>
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
    }

    public class MediaFile : IDisposable
    {
        private bool _disposed;

        public MediaFile(string path, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        public string Path { get; }
        public string AlbumPath { get; }

        public Stream GetStream()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(MediaFile));
            }
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> PickVideoAsync();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        private class MediaImplementation : IMedia
        {
            public Task<bool> Initialize()
            {
                return Task.FromResult(true);
            }

            /// <summary>
            /// Fixed true here; the real plugin reports whether the device has a camera.
            /// </summary>
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                return Task.Run(() => Pick("pick photo"));
            }

            public Task<MediaFile> PickVideoAsync()
            {
                return Task.Run(() => Pick("pick video"));
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                return Task.Run(() => Take("take photo", options, "IMG_", ".jpg"));
            }

            public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
            {
                return Task.Run(() => Take("take video", options, "VID_", ".mp4"));
            }

            private static MediaFile Pick(string request)
            {
                string path = DeviceBridge.AskPath(request);
                return path == null ? null : new MediaFile(path, path);
            }

            /// <summary>
            /// The phone answers with the file the camera "took"; it is stored as the real plugin
            /// does, under the app's files in options.Directory/options.Name, numbered when taken.
            /// </summary>
            private static MediaFile Take(string request, StoreCameraMediaOptions options, string prefix, string extension)
            {
                string source = DeviceBridge.AskPath(request);
                if (source == null)
                {
                    return null;
                }
                // Null options count here as no folder and no name; the real plugin throws
                // ArgumentNullException for them.
                string folder = DeviceBridge.EnsureFilesFolder(options?.Directory);
                string name = string.IsNullOrWhiteSpace(options?.Name) ? prefix + DateTime.Now.ToString("yyyyMMdd_HHmmss") + extension : options.Name;
                string target = Path.Combine(folder, name);
                for (int i = 1; File.Exists(target); i++)
                {
                    target = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
                }
                File.Copy(source, target);
                // With SaveToAlbum, AlbumPath is this same file; the real plugin saves another
                // copy to the public album and points there.
                return new MediaFile(target, options != null && options.SaveToAlbum ? target : null);
            }
        }
    }
}
