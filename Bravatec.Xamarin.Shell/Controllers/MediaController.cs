using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Enums;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Controllers
{
    /// <summary>
    /// Photos, videos and files the user picks, and their upload to the service as documents.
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

        /// <summary>
        /// Asks which of the three the user gives (a photo, a video or a file, in that order) and reads what he picks;
        /// null when he cancels.
        /// </summary>
        public static async Task<FileUpload> GetFileUserActionAsync(DataManager dataManager, string option1, string option2, string option3)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(null, "Cancel", null, option1, option2, option3);
            string path;
            if (action == option1 || action == option2)
            {
                (ContentType type, MediaFile media) = action == option1 ? await GetPhotoFromUserAction(dataManager) : await GetVideoFromUserAction(dataManager);
                path = media?.Path;
            }
            else if (action == option3)
            {
                FileData file = await CrossFilePicker.Current.PickFile();
                path = file?.FilePath;
            }
            else
            {
                return null;
            }
            return path == null ? null : new FileUpload
            {
                FileName = path.GetFilenameFromPath(),
                FileExtention = path.FileExtention(),
                BytesToUpload = File.ReadAllBytes(path).ToList()
            };
        }

        /// <summary>
        /// Stores the file on the service as a document of the type given, in the container given, for the item
        /// (such as an appraisal) given; the new document's Id, or null when the service refused it.
        /// </summary>
        public static async Task<IdObj> UploadFileDocApi(DataManager dataManager, FileUpload file, string documentType, string container, object itemId = null)
        {
            (bool success, IdObj document) = await dataManager.api.CallApiAsync<IdObj>("/v1/misc/Document", RequestMethod.POST, new
            {
                DocumentType = documentType,
                Container = container,
                ItemId = itemId,
                FileName = file.FileName + "." + file.FileExtention,
                BytesBase64String = Convert.ToBase64String(file.BytesToUpload.ToArray())
            });
            return success ? document : null;
        }
    }
}
