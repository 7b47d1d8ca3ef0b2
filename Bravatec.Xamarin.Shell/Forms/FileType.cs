using System;
using System.IO;
using System.Linq;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// How a file is opened.
    /// </summary>
    public enum FileType
    {
        Url,
        Image,
        Pdf,
        Text,
        Video
    }

    public static class FileTypeExtentions
    {
        /// <summary>
        /// The kind of a file by its extension (ignoring a query); a web address without a known one is a Url.
        /// </summary>
        public static FileType GetFileType(string path)
        {
            string extension = Path.GetExtension((path ?? "").Split('?')[0]).ToLowerInvariant();
            if (new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(extension))
            {
                return FileType.Image;
            }
            if (extension == ".pdf")
            {
                return FileType.Pdf;
            }
            if (new[] { ".txt", ".htm", ".html" }.Contains(extension))
            {
                return FileType.Text;
            }
            if (new[] { ".mp4", ".mov", ".m4v", ".avi" }.Contains(extension))
            {
                return FileType.Video;
            }
            return FileType.Url;
        }
    }
}
