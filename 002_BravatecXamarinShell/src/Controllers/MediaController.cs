using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Enums;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Controllers
{
    /// <summary>
    /// Gets a photo or video from the user: the camera or the gallery, as the user chooses.
    /// </summary>
    public static class MediaController
    {
        /// <summary>
        /// A photo taken or picked, with whether it is a still image or a GIF; a null photo when cancelled.
        /// </summary>
        public static async Task<(ContentType ContentType, MediaFile Photo)> GetPhotoFromUserAction(DataManager dataManager)
        {
            string take = HelperMethods.GetTranslationText("Take Photo", dataManager);
            string choose = HelperMethods.GetTranslationText("Choose Photo", dataManager);
            string action = await Application.Current.MainPage.DisplayActionSheet(HelperMethods.GetTranslationText("Photo", dataManager), HelperMethods.GetTranslationText("Cancel", dataManager), null, take, choose);

            MediaFile photo = null;
            if (action == take)
            {
                photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Photos" });
            }
            else if (action == choose)
            {
                photo = await CrossMedia.Current.PickPhotoAsync();
            }

            if (photo == null)
            {
                return (ContentType.None, null);
            }
            return (photo.Path.FileExtention() == "gif" ? ContentType.Gif : ContentType.Image, photo);
        }

        /// <summary>
        /// A video recorded or picked; a null video when cancelled.
        /// </summary>
        public static async Task<(ContentType, MediaFile)> GetVideoFromUserAction(DataManager dataManager)
        {
            string take = HelperMethods.GetTranslationText("Take Video", dataManager);
            string choose = HelperMethods.GetTranslationText("Choose Video", dataManager);
            string action = await Application.Current.MainPage.DisplayActionSheet(HelperMethods.GetTranslationText("Video", dataManager), HelperMethods.GetTranslationText("Cancel", dataManager), null, take, choose);

            MediaFile video = null;
            if (action == take)
            {
                video = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions { Directory = "Videos" });
            }
            else if (action == choose)
            {
                video = await CrossMedia.Current.PickVideoAsync();
            }

            return (video == null ? ContentType.None : ContentType.Video, video);
        }
    }
}
