using System;
using PCLStorage;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The progress of a document the device downloads: the file it is written to, and Complete or the Exception
    /// once it has finished.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        public IFile File { get; set; }
        public bool Complete { get; set; }
        public Exception Exception { get; set; }
    }
}
