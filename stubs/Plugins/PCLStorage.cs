// Stand-in for PCLStorage, not the real package: files and folders on this machine's disk, with
// LocalStorage at DeviceBridge.FilesFolder.
using System.IO;
using System.Threading.Tasks;
using QuaviVik.Stubs;

namespace PCLStorage
{
    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task DeleteAsync();
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> GetFileAsync(string name);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path);
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();

        private class DiskFileSystem : IFileSystem
        {
            public IFolder LocalStorage => new DiskFolder(DeviceBridge.EnsureFilesFolder());

            /// <summary>Null when there is no file at the path, as in the real package.</summary>
            public Task<IFile> GetFileFromPathAsync(string path)
            {
                return Task.FromResult<IFile>(File.Exists(path) ? new DiskFile(System.IO.Path.GetFullPath(path)) : null);
            }

            public Task<IFolder> GetFolderFromPathAsync(string path)
            {
                return Task.FromResult<IFolder>(Directory.Exists(path) ? new DiskFolder(System.IO.Path.GetFullPath(path)) : null);
            }
        }

        private class DiskFolder : IFolder
        {
            public DiskFolder(string path)
            {
                Path = path;
            }

            public string Path { get; }

            public Task<IFile> GetFileAsync(string name)
            {
                string path = System.IO.Path.Combine(Path, name);
                if (!File.Exists(path))
                {
                    return Task.FromException<IFile>(new FileNotFoundException("File does not exist: " + path, path));
                }
                return Task.FromResult<IFile>(new DiskFile(path));
            }
        }

        private class DiskFile : IFile
        {
            public DiskFile(string path)
            {
                Path = path;
            }

            public string Name => System.IO.Path.GetFileName(Path);
            public string Path { get; }

            /// <summary>
            /// Deletes on the calling thread before the task returns and takes no cancellation
            /// token; the real DeleteAsync accepts one and works off the main thread.
            /// </summary>
            public Task DeleteAsync()
            {
                if (!File.Exists(Path))
                {
                    return Task.FromException(new FileNotFoundException("File does not exist: " + Path, Path));
                }
                File.Delete(Path);
                return Task.CompletedTask;
            }
        }
    }
}
