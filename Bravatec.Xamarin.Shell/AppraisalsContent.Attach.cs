/*
 * Lets the appraisal page attach files to an appraisal assignment or question, either as photos
 * from the gallery or camera or as documents from the platform file picker. Each attach path
 * builds a FileUpload from the chosen bytes in the shared _currentFileUpload field. It then calls
 * the InsertDocument procedure with InsertDocumentCompleted as its callback, so that field must be
 * set before the call. UploadFileApi sends a FileUpload through MediaController and then, on the
 * main thread, resets the upload controls and adds the new document to l_AssignDocuments and to
 * the sl layout. The isUploading flag, the btn_SenderUploading text and the ai_Loading spinner
 * carry upload state across these methods.
 */
using Bravatec.Xamarin.Cache;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Controllers;
using Bravatec.Xamarin.Shell.Utilities.Renderers;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.IO;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell.Services;
using System.Collections.Generic;
using System.Linq;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.SimpleAudioPlayer;
using static Bravatec.Xamarin.Shell.Controllers.MessageController;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        #region Methods        
        /// <summary>
        /// Uploads the file as an "Appraisal" document under "documents" for the current
        /// assignment. Because the method is async void, callers cannot await it or catch its
        /// errors, so failures are handled here by calling UploadCompleted(false).
        /// </summary>
        private async void UploadFileApi(FileUpload fileUpload)
        {
            try
            {
                var docid_result = await MediaController.UploadFileDocApi(DataManager, fileUpload, "Appraisal", "documents", aav_Assign.AppraisalAssignId);

                // The result is handled on the main thread because it updates controls and shows
                // alerts after an awaited call.
                Device.BeginInvokeOnMainThread(() =>
                {
                    #region Reset Upload Tools
                    // The controls are reset before the result is checked, so the button and
                    // spinner return to idle on both success and failure.
                    isUploading = false;
                    btn_SenderUploading.Text = "Add Document";
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                    #endregion

                    if (docid_result != null)
                    {
                        DisplayAlert("Success", "Upload Complete", "OK");

                        #region Update Local List 
                        // Keeps the in-memory list in step with the server without reloading it.
                        // Only the new id comes back from the upload, so AzureUrl stays empty.
                        l_AssignDocuments.Add(new Documents
                        {
                            DocumentId = docid_result.Id,
                            Active = 1,
                            AzureUrl = "",
                            FileName = fileUpload.FileName,
                            CreateId = DataManager.MultiUser.MultiUserId,
                            ItemId = aav_Assign.AppraisalAssignId,
                            DocumentType = "Appraisal"
                        });
                        #endregion

                        #region Add to Grid Display
                        // ClassId holds the new document id as text, so id 42 gives "42". This
                        // ties the row to its document for the shared tap_PastDocuments
                        // recognizer.
                        Grid g_Doc = new Grid { ClassId = docid_result.Id.ToString(), BackgroundColor = Color.Transparent, Margin = 5 };
                        g_Doc.RowDefinitions.Add(new RowDefinition());
                        g_Doc.Children.Add(new Label { Text = fileUpload.FileName, TextColor = DataManager.Options.DarkText, FontFamily = DataManager.Options.TextFamily, FontSize = 13 });

                        sl.Children.Add(g_Doc);
                        g_Doc.GestureRecognizers.Add(tap_PastDocuments);
                        #endregion 
                    }
                    else
                        DisplayAlert("Failure", "Please try again", "OK");
                });

            }
            catch (Exception e)
            {
                UploadCompleted(false);
            }
        }

        /// <summary>
        /// Picks one photo from the gallery after confirming that the device supports picking and
        /// that the needed permission is granted. It returns early with a notice when either check
        /// fails.
        /// </summary>
        private async Task AttachFromGallery()
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Notice", "Cannot access device gallery!", "Close");
                return;
            }

            // Get Permission
            var requiredPermission = Device.RuntimePlatform == "iOS" ? Permission.Photos : Permission.Storage;

            // iOS needs photo-library access and other platforms need storage access. The status
            // is read again after the request because the request call's own result is not used.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                // The rationale notice appears only when the platform reports that one should be
                // shown, and it comes before the system prompt.
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                {
                    await DisplayAlert("Notice", "This app requires access to your photo library. Please allow this permission in your settings.", "OK");
                }

                await CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);

                status = await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // DisplayAlert returns true for "OK", so only that choice opens the app
                    // settings. Either way the method stops here.
                    if (await DisplayAlert("Required Permission Not Approved", "In order to attach an image to this message, you must first grant us the neccessary permissions", "OK", "Back"))
                        CrossPermissions.Current.OpenAppSettings();

                    return;
                }
            }

            // The spinner starts before picking. AttachImageSelection turns it off again if the
            // pick is cancelled and returns null.
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;

            // Medium size and a compression quality of 50 shrink the photo before its bytes are
            // copied for upload.
            MediaFile mediaFile = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium, CompressionQuality = 50 });

            AttachImageSelection(mediaFile);            
        }

        /// <summary>
        /// Any exception from the camera flow ends in the catch, which shows a translated notice
        /// asking for camera permission. The notice's button choice is not read.
        /// </summary>
        private async Task AttachFromCamera()
        {
            try
            {
                var result = await MediaController.GetPhotoFromUserAction(DataManager);
                // A null Photo means nothing was taken, so nothing is attached.
                if (result.Photo != null)
                {
                    AttachImageSelection(result.Photo);
                }
            }
            catch 
            {
                await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("This app requires access to your camera", DataManager) + ". " + HelperMethods.GetTranslationText("Please allow this permission in your settings", DataManager) , "OK", HelperMethods.GetTranslationText("Cancel", DataManager));
            }
        }
        
        /// <summary>
        /// Turns a picked or captured photo into the shared upload and starts inserting its
        /// document record. A null mediaFile means the user cancelled.
        /// </summary>
        private void AttachImageSelection(MediaFile mediaFile)
        {
            if (mediaFile == null)
            {
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                //Cancelled
                return;
            }
            using (mediaFile)
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The whole image is copied into memory so its bytes can be turned into a list
                // after the source stream is closed.
                using (Stream s_Image = mediaFile.GetStream())
                {
                    s_Image.CopyTo(memoryStream);
                }
                // The same extension value is stored as FileExtention and appended to the file
                // name, so the two always agree.
                string fileExt = StringExtentions.FileExtention(mediaFile.Path, "jpg");


                var fileData = new FileUpload
                {
                    FileExtention = fileExt,
                    BytesToUpload = memoryStream.ToArray().ToList(),
                    CurrentChunk = 0,
                    FileName = StringExtentions.GetFilenameFromPath(mediaFile.Path) + "." + fileExt,
                };

                // This must be set before UploadFile, which reads the FileName from it.
                _currentFileUpload = fileData;
                // Unlike the file picker paths, which set isUploading to true, this path leaves it
                // false.
                isUploading = false;

                UploadFile();
                mediaFile.Dispose();
            }
        }

        /// <summary>
        /// Inserts a document record for _currentFileUpload under the current assignment id. The
        /// outcome arrives in InsertDocumentCompleted, not as a return value.
        /// </summary>
        private void UploadFile()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("DocumentType", "Appraisal")
                , new Param("FileName", _currentFileUpload.FileName), new Param("CreateId", DataManager.MultiUser.MultiUserId)
                , new Param("ItemId",aav_Assign.AppraisalAssignId), new Param("Active", 1) }, InsertDocumentCompleted);
        }

        #region FilePicker  
        /// <summary>
        /// Picks any file on iOS, builds the shared upload from its bytes and inserts its document
        /// record. The record goes against the given question, or against the assignment when
        /// aq_Desc is null.
        /// </summary>
        private async void iOSFilepicker(AppraisalQuestions aq_Desc)
        {
            try
            {
                CrossFilePicker _filePicker = new CrossFilePicker();
                FileData fileData = await CrossFilePicker.Current.PickFile();

                if (fileData == null)
                    return; // user canceled file picking

                String fileName = fileData.FileName;

                // The button text and flag change before the size check, so the too-large branch
                // must undo both.
                btn_SenderUploading.Text = "Uploading...";
                isUploading = true;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    _currentFileUpload = new FileUpload
                    {
                        FileExtention = StringExtentions.FileExtention(fileData.FileName, null),
                        BytesToUpload = fileData.DataArray.ToList(),
                        CurrentChunk = 0,
                        FileName = fileData.FileName,
                    };


                    //File Too Large
                    if (_currentFileUpload.BytesToUpload.Count > 10000000)
                    {
                        // Files over 10,000,000 bytes are refused. A 12 MB file of 12,582,912
                        // bytes stops here, while one of 9,500,000 bytes goes on to the insert.
                        await DisplayAlert("File Too Large", "Please try uploading file on a desktop", "OK");

                        btn_SenderUploading.Text = "Add Document";
                        isUploading = false;
                        return;
                    }

                    // This uses the same procedure and callback as UploadFile, except that ItemId
                    // takes the question id when a question is given.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("DocumentType", "Appraisal")
                                    , new Param("FileName", _currentFileUpload.FileName), new Param("CreateId", DataManager.MultiUser.MultiUserId)
                                    , new Param("ItemId",aq_Desc != null ? aq_Desc.AppraisalQuestionId : aav_Assign.AppraisalAssignId), new Param("Active", 1) }, InsertDocumentCompleted);
                }
            }
            catch
            {
                // The notice is posted to the main thread so it can be shown wherever the failure
                // was raised.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Oops!", "Files not accessible at present.", "OK");
                });
            }
        }

        /// <summary>
        /// On Android the storage permission is only checked, never requested, so a user who has
        /// not granted it gets a notice and nothing is picked.
        /// </summary>
        private async void AndroidFilepicker(AppraisalQuestions aq_Desc)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                await DisplayAlert("Storage Access Denied", "Allow Permissions in Settings", "OK");
                return;
            }

            FileData fileData = await CrossFilePicker.Current.PickFile();

            if (fileData == null)
                return; // user canceled file picking

            String fileName = fileData.FileName;

            // The button text and flag change before the size check, so the too-large branch below
            // has to restore them.
            btn_SenderUploading.Text = "Uploading...";
            isUploading = true;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                _currentFileUpload = new FileUpload
                {
                    FileExtention = StringExtentions.FileExtention(fileData.FileName, null),
                    BytesToUpload = fileData.DataArray.ToList(),
                    CurrentChunk = 0,
                    FileName = fileData.FileName,
                };


                //File Too Large
                if (_currentFileUpload.BytesToUpload.Count > 10000000)
                {
                    // This is the same 10,000,000-byte limit as on iOS. The file is dropped and
                    // the upload controls return to idle.
                    await DisplayAlert("File Too Large", "Please try uploading file on a desktop", "OK");

                    btn_SenderUploading.Text = "Add Document";
                    isUploading = false;
                    return;
                }

                // ItemId takes the question id when aq_Desc is given, and otherwise the assignment
                // id. The result goes to InsertDocumentCompleted.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("DocumentType", "Appraisal")
                                , new Param("FileName", _currentFileUpload.FileName), new Param("CreateId", DataManager.MultiUser.MultiUserId)
                                , new Param("ItemId", aq_Desc != null ? aq_Desc.AppraisalQuestionId : aav_Assign.AppraisalAssignId), new Param("Active", 1) }, InsertDocumentCompleted);
            }
        }
        #endregion
        #endregion
    }
}
