using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Waits for a photo or video chosen in the platform's chooser: GotImage says which was asked for, FilePath is
    /// the file picked, and Completed is raised when it arrives.
    /// </summary>
    public class MediaPicker
    {
        public bool GotImage { get; set; }
        public string FilePath { get; private set; }

        public event EventHandler Completed;

        public void Picked(string filePath)
        {
            FilePath = filePath;
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
