/*
 * Handles two page events: finishing an inline comment edit and adding a file attachment. The edit
 * handler removes the edit controls, asks for confirmation, saves through
 * "Create_AuthorisationAssign_Comment" and mirrors the text into l_AllComments. The upload handler
 * keeps the FileUpload and its bytes in shared fields, shows the overlay and calls
 * "InsertDocument", handing the result to InsertDocumentCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthV2Single : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// The edit layout is dismantled before the prompt, so choosing Cancel leaves the label
        /// with its earlier text and the edit controls gone.
        /// </summary>
        private async void E_Edit_Unfocused(Grid g_Parent, Button btn_Cancel, Button btn_SaveChanges, EditorAutoHeight e_Edit, CachedImageExtended editComment, CachedImageExtended img_Delete, Label lbl_Child, AuthActivity Entry)
        {//Save changes
            g_Parent.Children.Remove(btn_Cancel);
            g_Parent.Children.Remove(btn_SaveChanges);
            g_Parent.Children.Remove(e_Edit);
            // Assumes the grid has at least three rows; with fewer, RemoveAt(2) throws
            // ArgumentOutOfRangeException.
            g_Parent.RowDefinitions.RemoveAt(2);
            editComment.IsVisible = true;
            img_Delete.IsVisible = true;

            if (await DisplayAlert("Save Changes?", "Are you sure?", "Yes", "Cancel"))
            {
                // The label changes before the procedure runs, and nothing here reverts it if the
                // save fails.
                lbl_Child.Text = e_Edit.Text;

                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_AuthorisationAssign_Comment", new List<Param>()
                {
                    new Param("AuthorisationAssignId", currentAuthAssign.AuthorisationAssignId),
                    new Param("Comment", e_Edit.Text),
                    new Param("Archived", "bit", false, "Input"),//@Archived bit,
                    new Param("Amend_Id", dataManager.MultiUser.MultiUserId),//@Amend_Id int,
                    new Param("Id", "BigInt", Entry.EntryId, "InputOutput")
                }, (res) =>
                {
                    dataManager.DataAccess.GetList<CreateCommentResult>(res);

                    // Keeps the cached comment list in step with the edit, matched by the entry's
                    // id; no match leaves the list unchanged.
                    var aac = l_AllComments.FirstOrDefault(f => f.Id == Entry.EntryId);
                    if (aac != null)
                        aac.Comment = e_Edit.Text;
                });
            }
        }

        private async Task FileUpload_FileAddedEvent(FileUpload fileUpload)
        {
            try
            {
                if (fileUpload != null)
                {
                    // The upload and its bytes are kept in fields, since the procedure call below
                    // hands only its result to InsertDocumentCompleted.
                    _currentFileUpload = fileUpload;
                    l_BytesToUpload = _currentFileUpload.BytesToUpload;
                }
                else
                {
                    // A null upload returns before any overlay or procedure call.
                    return;
                }

                // The overlay is shown only when it is not already visible, so an open overlay
                // keeps its current text.
                if (OverlayController != null && !OverlayController.IsOverlayVisible())
                {
                    OverlayController.ChangeOverlayText("Inserting Attachment");
                    OverlayController.ShowOverlay();
                }

                // Spaces become underscores and the extension is appended, e.g. "site photo" with
                // "jpg" gives "site_photo.jpg".
                string fileUploadName = $"{fileUpload.FileName.Replace(' ', '_')}.{fileUpload.FileExtention}";

                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "InsertDocument",
                    new List<Param>
                    {
                    new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                    new Param("DocumentType", "EvidenceUpload"),
                    new Param("FileName", fileUploadName),
                    new Param("CreateId", dataManager.MultiUser.MultiUserId),
                    new Param("ItemId", 0),
                    new Param("Active", 1)
                    }, InsertDocumentCompleted);
            }
            catch (Exception)
            {
                // Moves to the main thread before touching the overlay and the alert.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    OverlayController?.HideOverlay();
                    await DisplayAlert("Failure", "Evidence upload failed", "OK");
                });
            }
        }
    }
}
