/*
 * Holds the page's state as fields, with a few handlers that use it. The overlay controller is
 * resolved on first use. Evidence either comes from a picked file, with a separate path for iOS
 * and for the other platforms, or from a camera capture that is read into a FileUpload and passed
 * to UploadFileApi. GetEvidence replaces the staff evidence list when its call answers.
 * AddActibity and dateChangedAction only record a value, and the first one then redraws the
 * activity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using PCLStorage;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthV2Single : MenuContainerPage
    {
        /// <summary>
        /// Where a photo or video given as evidence comes from.
        /// </summary>
        private enum AuthEvidenceType
        {
            /// <summary>
            /// Picks the fallback extension given to FileExtention in btn_UploadEvidenceViewed:
            /// video gets "mp4", and camera gets "jpg".
            /// </summary>
            camera,
            video
        }

        private ILoadingOverlayControl _overlayController;
        private DataManager dataManager;
        private AuthsV2Main ParentPage;
        private AuthorisationAssignV2 currentAuthAssign;
        private AuthMU MultiUser;
        private ISettingsManager ism;
        private bool ManagerOnly, EvidenceType, isUploading, b_AllResourcesViewed, b_AuthorisedSinceCall, b_EvidenceStillNeeded, b_UploadEvidence;
        private Grid g_Main, g_Activity;
        private StackLayout sl_Activity, sl_Resources;
        private Label lbl_Status;
        private BoxView bv_Inner, bv_Outer;
        private Checkbox sw_SelfAuth, sw_NAAuth;
        private Entry e_PostComment;
        private Resources r_ClickedResource;
        private FileUpload _currentFileUpload;
        /// <summary>
        /// Starts as an empty list, not null, so it can be read or added to before any upload is
        /// made.
        /// </summary>
        private List<FileUpload> fileUploads = new List<FileUpload>();
        private List<NewIdObj> documentId;
        private List<byte> l_BytesToUpload;
        private int i_CurrentChunkNo, i_ResourceCount, i_UploadChunkSize;
        private DateTime dateToHandle;
        private List<IFile> _filesToRemoveOnAppearing;
        private List<int> l_ResourceIds;
        private List<Resources> l_ResourcesConfig;
        private List<AuthorisationAssignComment> l_AllComments;
        private List<AuthorisationAssignV2> l_DrawnAuthorisationsList;
        private List<Generic_Dependency> l_DependencyItems;
        /// <summary>
        /// Starts empty, and GetEvidence swaps in a whole new list rather than appending, so it
        /// holds the last answer only.
        /// </summary>
        private List<GenericLink> l_StaffAuthEvidence = new List<GenericLink>();
        private List<Generic_Permission> List_UserPermission = new List<Generic_Permission>();

        private ILoadingOverlayControl OverlayController
        {
            get
            {
                // The ?? assignment resolves the service through DependencyService on the first
                // get and reuses it afterwards; a null result is not cached, so the next get tries
                // again.
                return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
            }
        }

        private void btn_PostCommentViewed(object sender, EventArgs e)
        {
            // Raises the entry's Completed event, so the button and the return key post through
            // the same handler.
            e_PostComment.SendCompleted();
        }

        /// <summary>
        /// "Upload from device": the file the user picks is uploaded as evidence.
        /// </summary>
        private async void FilePicker_SelectFile()
        {
            // Only the exact string "iOS" takes the iOS path; every other platform goes through
            // AttachFileAndroid.
            if (Device.RuntimePlatform == "iOS")
            {
                await AttachFileIOS();
            }
            else
            {
                await AttachFileAndroid();
            }
        }

        /// <summary>
        /// Uploads a photo or video taken with the camera as evidence.
        /// </summary>
        private void btn_UploadEvidenceViewed(IFile file, AuthEvidenceType type)
        {
            // Set before UploadFileApi is called, so the flag is already true while the upload is
            // under way.
            isUploading = true;
            // The whole file is read into memory as a byte list, so a 5 MB video becomes a list of
            // about five million bytes before it is sent.
            UploadFileApi(new FileUpload
            {
                FileName = Path.GetFileNameWithoutExtension(file.Name),
                FileExtention = file.Name.FileExtention(type == AuthEvidenceType.video ? "mp4" : "jpg"),
                BytesToUpload = File.ReadAllBytes(file.Path).ToList()
            });
        }

        /// <summary>
        /// Loads the evidence links of the user's items.
        /// </summary>
        private void GetEvidence()
        {
            // Until the answer comes back, l_StaffAuthEvidence keeps its earlier value, which is
            // an empty list the first time.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_HIT_Criteria_Links", new List<Param> { new Param("MultiUserId", dataManager.MultiUser.MultiUserId) },
                result => l_StaffAuthEvidence = dataManager.DataAccess.GetList<GenericLink>(result));
        }

        private void AddActibity(AuthActivity activity)
        {
            // The activity is appended first so that DrawActivity draws it along with the earlier
            // ones.
            l_AuthActivities.Add(activity);
            DrawActivity();
        }

        private void dateChangedAction(DateTime date)
        {
            // Only records the date; nothing is redrawn or sent here.
            dateToHandle = date;
        }
    }
}
