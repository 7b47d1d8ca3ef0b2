namespace Bravatec.Xamarin.Shell.Classes.Interfaces
{
    /// <summary>
    /// The platform's reading of a file.
    /// </summary>
    public interface IFileStorage
    {
        byte[] ReadAllBytes(string path);
    }

    /// <summary>
    /// The platform's rotation of an image.
    /// </summary>
    public interface IImageManipulator
    {
        byte[] RotateFromBytes(byte[] imageData, int degrees);
    }
}
