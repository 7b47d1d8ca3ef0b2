using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A file the user chose, held in memory until it is sent to the service in chunks.
    /// </summary>
    public class FileUpload
    {
        public string FileName { get; set; }
        public string FileExtention { get; set; }
        public List<byte> BytesToUpload { get; set; } = new List<byte>();
        public int CurrentChunk { get; set; }
        public string UploadId { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms.Enums
{
    /// <summary>
    /// What a picked media file holds.
    /// </summary>
    public enum ContentType
    {
        None,
        Image,
        Gif,
        Video
    }
}
