// Stand-in for Plugin.FilePicker (CrossFilePicker and its Abstractions), not the real package.
// The file chooser is asked through DeviceBridge ("pick file"); the file is really read.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using QuaviVik.Stubs;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData : IDisposable
    {
        public FileData(string filePath, string fileName)
        {
            FilePath = filePath;
            FileName = fileName;
        }

        public string FilePath { get; }
        public string FileName { get; set; }

        public byte[] DataArray => File.ReadAllBytes(FilePath);

        public void Dispose()
        {
        }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    /// <summary>Not static, as some callers construct it before using <see cref="Current"/>.</summary>
    public class CrossFilePicker
    {
        public static bool IsSupported => true;

        public static IFilePicker Current { get; } = new FilePickerImplementation();

        private class FilePickerImplementation : IFilePicker
        {
            public Task<FileData> PickFile(string[] allowedTypes = null)
            {
                return Task.Run(() =>
                {
                    string path = DeviceBridge.AskPath("pick file");
                    return path == null ? null : new FileData(path, Path.GetFileName(path));
                });
            }
        }
    }
}
