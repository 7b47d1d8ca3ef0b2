/*
 * Handles the manager sign-off toggle and evidence uploads for a single authorisation assign, and
 * records the results in the page's activity feed. A checkbox toggle passes a chain of guards,
 * then calls a sign-off or cancel procedure. It updates the local assign, the parent page's
 * outstanding count and l_AuthActivities at once, without waiting for the server reply.
 * Attachments from the file pickers or from photo and video capture become FileUpload objects.
 * Captured media is sent through UploadFileApi. InsertDocument starts a chunked procedure chain
 * that ends in EndDocumentUploadCompleted. The chain shares _currentFileUpload, l_BytesToUpload,
 * i_CurrentChunkNo and documentId across its callbacks, and the IAsyncResult callbacks that touch
 * the UI run that part through Device.BeginInvokeOnMainThread.
 */
using Plugin.Calendars.Abstractions;
using Plugin.FilePicker.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Enums;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Controllers;
using Newtonsoft.Json;
using PCLStorage;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.FilePicker;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthV2Single : MenuContainerPage
    {
        #region Toggle Manager Auth

        /// <summary>
        /// Runs after the checkbox has changed, so sw.IsChecked already holds the new state. The
        /// assign is found by matching its id text to the checkbox's ClassId. The guards below read
        /// currentAuthAssign, not the toggled assign. Each guard that rejects the change shows an
        /// alert and sets the checkbox back by hand.
        /// </summary>
        private void ManagerAuthToggled(object sender, EventArgs e)
        {
            Checkbox sw = (Checkbox)sender;

            // The checkbox's parent is cast to Grid, so the checkbox must sit directly in a Grid
            // or this cast throws.
            Grid g_Container = (Grid)sw.Parent;

            //Even if it's being cancelled....there should definitly be an assign
            AuthorisationAssignV2 aa_Toggled = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationAssignId.ToString() == sw.ClassId);

            // A ClassId that matches no drawn assign ends the handler without any alert or server
            // call.
            if (aa_Toggled == null)
                return;

            // After one toggle on this page b_AuthorisedSinceCall is true, so an assign that is
            // already signed off can then be changed again. Before that, the box is forced back to
            // ticked.
            if (currentAuthAssign.AuthorisedDate.HasValue && !b_AuthorisedSinceCall)
            {
                Application.Current.MainPage.DisplayAlert("Unable to Change", "This checklist item has been fully signed off", "OK");
                sw.IsChecked = true;
                return;
            }

            // When Allowcomments is 4, the alert text says only the team member may sign off, and
            // the box is unticked.
            if (currentAuthAssign.Allowcomments.HasValue && currentAuthAssign.Allowcomments.Value == 4)
            {
                Application.Current.MainPage.DisplayAlert("Unable to Authorise", "This checklist item can only be signed off by the team member", "OK");
                sw.IsChecked = false;
                return;
            }
            // When NA is 1, the alert text says the item is not applicable, and the box is
            // unticked.
            if (currentAuthAssign.NA.HasValue && currentAuthAssign.NA.Value == 1)
            {
                Application.Current.MainPage.DisplayAlert("Unable to Authorise", "This checklist item has been marked as Not Applicable", "OK");
                sw.IsChecked = false;
                return;
            }
            // In manager view, a manager can only sign off after the team member's own sign-off
            // date is set. Assigns flagged Manager_Only skip this rule.
            if (!currentAuthAssign.SelfAuthDate.HasValue && b_ManagerView && !currentAuthAssign.Manager_Only)
            {
                Application.Current.MainPage.DisplayAlert("Unable to Authorise", "This checklist item has not yet been signed off by this team member", "OK");
                sw.IsChecked = false;
                return;
            }
            // Blocks the change when any other assign in the same AuthorisationGroupID has
            // Allowcomments 99 and a SelfAuthDate. The box is flipped back to its previous state
            // rather than set to a fixed value.
            if (l_DrawnAuthorisationsList.Any(a => a.AuthorisationGroupID == currentAuthAssign.AuthorisationGroupID &&
                                                    a.Allowcomments.HasValue && a.Allowcomments.Value == 99 && a.SelfAuthDate.HasValue &&
                                                    a.AuthorisationAssignId != aa_Toggled.AuthorisationAssignId))
            {
                Application.Current.MainPage.DisplayAlert("Unable to Change", "The final sign off has been signed off", "OK");
                sw.IsChecked = !sw.IsChecked;
                return;
            }
            // Both procedures take the same two parameters and report to
            // SelfAuthorisationCompleted. The local changes below do not wait for that reply.
            if (sw.IsChecked)
            {
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "ManagerAuthorisation", new List<Param>()
                                                                                             {
                                                                                                new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
                                                                                                new Param("ManagerMultiUserId", dataManager.MultiUser.MultiUserId),
                                                                                            },
                                                                            SelfAuthorisationCompleted);
            }
            else
            {
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "CancelManagerAuthorisation", new List<Param>()
                                                                                             {
                                                                                                new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
                                                                                                new Param("ManagerMultiUserId", dataManager.MultiUser.MultiUserId),
                                                                                            },
                                                                            SelfAuthorisationCompleted);
            }

            //Flip indicator
            b_AuthorisedSinceCall = true;
            //Get Assign
            AuthorisationAssignV2 aa_Existing = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);

            // The outstanding count lives on the parent page's summary for the assign's
            // MultiUserId. It goes down on sign-off and up on cancel, so both branches must stay
            // paired.
            if (aa_Existing != null)
            {
                // Expects a summary entry for this MultiUserId in ParentPage.l_Descendants,
                // because mas_Summary is dereferenced without a null check in both branches.
                MultiUserAuthsSummary mas_Summary = ParentPage.l_Descendants.FirstOrDefault(t => t.MultiUserId == aa_Existing.MultiUserId);

                //Modify actual
                if (sw.IsChecked)
                {
                    // Local time is stored, and this date also becomes the activity entry's
                    // EntryDate below.
                    aa_Existing.AuthorisedDate = System.DateTime.Now;
                    aa_Existing.AuthorisedById = dataManager.MultiUser.MultiUserId;
                    aa_Existing.Authoriser_Full_Name = dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname;

                    // Decremented once for each sign-off applied here. The cancel branch below
                    // increments it again.
                    mas_Summary.aat_Count.Number_of_outstanding_authorisation_assigns--;

                    #region Add Activity To List
                    //Add it to activities to display
                    //Name Split
                    string[] nameSplit = aa_Existing.Authoriser_Full_Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Built from the split parts of the full name just set on the assign, for
                    // example "Anna Lee" gives "AL".
                    string initials = "";

                    // Each space-separated part contributes its first letter. For example, "Anna
                    // Lee" gives "AL". Empty parts from a double, leading or trailing space are
                    // skipped.
                    foreach (string name in nameSplit)
                    {
                        initials += name[0].ToString().ToUpper();
                    }


                    // EntryContent holds the authoriser's id as text, not a message. The cancel
                    // branch finds this entry again by matching Type and that id.
                    l_AuthActivities.Add(new AuthActivity()
                    {
                        EntryDate = aa_Existing.AuthorisedDate.Value,
                        Type = EntryType.Authorisation,
                        EntryContent = aa_Existing.AuthorisedById.ToString(),
                        BGColour = Color.FromHex("ADE3D0"),
                        HeaderColour = Color.FromHex("32B989"),
                        EntryHeading = aa_Existing.Authoriser_Full_Name + " marked as authorised",
                        EntryInitials = initials,
                    });
                    #endregion
                }
                else if (aa_Existing.AuthorisedById.HasValue)
                {
                    //Delete it from activities list
                    var actToRemove = l_AuthActivities.FirstOrDefault(t => t.Type == EntryType.Authorisation &&
                                                                        t.EntryContent == aa_Existing.AuthorisedById.Value.ToString());

                    // If no entry matches, FirstOrDefault gives null and List.Remove finds nothing
                    // to remove, so the list is left as it was.
                    l_AuthActivities.Remove(actToRemove);


                    //Remove Values
                    aa_Existing.AuthorisedDate = null;

                    // Cleared after the activity lookup above, because that lookup needs the old
                    // AuthorisedById.
                    aa_Existing.AuthorisedById = null;

                    aa_Existing.Authoriser_Full_Name = null;

                    // Only runs when the assign had an authoriser, so cancelling an assign that
                    // was never signed off leaves the count unchanged.
                    mas_Summary.aat_Count.Number_of_outstanding_authorisation_assigns++;
                }
            }

            //Draw Activities
            DrawActivity();
        }
        /// <summary>
        /// Completes an async procedure call by reading its StringResult and discarding it. A
        /// failed call goes to GenericFaultHandling, and nothing on the page changes either way.
        /// </summary>
        private void ManagerAuthorisationCompleted(IAsyncResult result)
        {
            //Call result - don't really care lol
            try
            {
                dataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception ex)
            {
                dataManager.GenericFaultHandling(ex);
                return;
            }

            return;
        }

        #endregion
        /// <summary>
        /// Same pattern as ManagerAuthorisationCompleted: the StringResult is read only to finish
        /// the call and surface faults through GenericFaultHandling.
        /// </summary>
        private void GetStringResult(IAsyncResult result)
        {
            //Call result - don't really care lol
            try
            {
                StringResult sr = dataManager.DataAccess.GetObject<StringResult>(result);

            }
            catch (Exception ex)
            {
                dataManager.GenericFaultHandling(ex);
                return;
            }
        }


        /// <summary>
        /// Ignores null arguments and progress events, meaning events that are neither complete nor
        /// failed. Completed and failed downloads are both queued in _filesToRemoveOnAppearing. A
        /// failed one also has its file deleted at once, and that DeleteAsync is not awaited.
        /// </summary>
        private void IntentHandler(DownloadEventArgs downloadArgs)
        {
            if (downloadArgs == null || (!downloadArgs.Complete && downloadArgs.Exception == null))
                return;

            if (downloadArgs.Exception != null)
                downloadArgs.File.DeleteAsync();

            _filesToRemoveOnAppearing.Add(downloadArgs.File);
        }
        #region  image capture

        /// <summary>
        /// A cancelled pick yields null and ends the method with nothing queued.
        /// </summary>
        private async Task AttachFileIOS()
        {
            var pickedFile = await CrossFilePicker.Current.PickFile();
            if (pickedFile == null) 
                return;               
            // The picked file's whole byte array is copied into a List<byte>, so the full file is
            // held in memory before upload.
            var fu = new FileUpload()
            {
                BytesToUpload = pickedFile.DataArray.ToList(),
                FileName = pickedFile.FileName.GetFilenameFromPath(),
                FileExtention = pickedFile.FileName.FileExtention(),
            };        
            // The upload is not awaited here, so errors from it do not reach this method.
            FileUpload_FileAddedEvent(fu);
        }
        /// <summary>
        /// Scans external storage for names whose text after the last dot is one of the listed
        /// extensions. The match is case-sensitive, so "Report.PDF" is skipped. A path with no dot
        /// uses its whole path as the type and never matches. For example,
        /// "/storage/emulated/0/Download/report.pdf" is added as "report.pdf".
        /// </summary>
        private async Task AttachFileAndroid()
        {       
            List<string> fileNames = ism.GetExternalStorage();

            List<string> l_DownloadFiles = new List<string>();

            foreach (string s in fileNames)
            {
                String[] extensions ={"pdf","xls","xlsx","doc","docx","png","jpg","jpeg"};
                String type=s.Substring(s.LastIndexOf(".") + 1);
                if (Array.IndexOf(extensions, type) >= 0)
                {
                    l_DownloadFiles.Add(s.Replace("/storage/emulated/0/Download/", ""));
                }
            }
            // Xamarin.Essentials returns null when the user cancels, and in that case nothing is
            // uploaded.
            FileResult pickedFile = await FilePicker.PickAsync(new PickOptions());
            if (pickedFile != null)
            { 
                try
                {
                    // The stream is copied into a MemoryStream so its bytes can be taken as one
                    // array, whatever kind of stream the picker returns.
                    var stream = await pickedFile.OpenReadAsync();

                    List<byte> ba = new List<byte>();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        ba = ms.ToArray().ToList();
                        ms.Dispose();
                    }

                    // A picked file name without a dot has no extension and keeps its whole name.
                    int i_Dot = pickedFile.FileName.LastIndexOf(".", StringComparison.Ordinal);
                    // Splits at the last dot only. For example, "scan.final.pdf" has i_Dot 10,
                    // giving extension "pdf" and name "scan.final".
                    var str_Ext = i_Dot < 0 ? "" : pickedFile.FileName.Substring(i_Dot + 1);
                    var str_withoutExt = i_Dot < 0 ? pickedFile.FileName : pickedFile.FileName.Substring(0, i_Dot);

                    var fu = new FileUpload()
                    {
                        FileExtention = str_Ext,
                        BytesToUpload = ba,
                        CurrentChunk = 0,
                        FileName = str_withoutExt
                    };
                    // Awaited here, unlike the iOS path, so an exception from the upload lands in
                    // the catch below.
                    await FileUpload_FileAddedEvent(fu);
                }
                catch (Exception ex)
                {

                }
            }

        }
        /// <summary>
        /// The tuple's ContentType is not used further. A null MediaFile means nothing was chosen
        /// and ends the method quietly.
        /// </summary>
        private async Task AttachPhotos()
        {
            
            try
            {
                    (ContentType content, MediaFile result) = await 
                        MediaController.GetPhotoFromUserAction(dataManager);

                    if (result == null)
                        return;

                    AttachImageSelection(result);                            
            }
            catch (Exception ex)
            {
                // Any exception from the picker is reported as a missing photo-library permission.
                // The message is two translated sentences joined by ". ".
                await DisplayAlert(HelperMethods.GetTranslationText("Notice", dataManager), 
                    HelperMethods.GetTranslationText("This app requires access to your photo library", dataManager) + ". " +
                    HelperMethods.GetTranslationText("Please allow this permission in your settings", dataManager), 
                    "OK", HelperMethods.GetTranslationText("Cancel", dataManager));              
            }
        }

        /// <summary>
        /// Videos take the same AttachImageSelection path as photos, so they are uploaded under the
        /// name "MobileUpload" as well.
        /// </summary>
        private async Task AttachVideos()
        {  
            try
            {
                    (ContentType content, MediaFile result) = await MediaController.GetVideoFromUserAction(dataManager);

                    if (result == null)
                        return;

                    // The catch below reports any failure as a missing camera permission, in the
                    // same way as AttachPhotos.
                    AttachImageSelection(result);                       
                }
            
            catch (Exception ex)
            {
                await DisplayAlert(HelperMethods.GetTranslationText("Notice", dataManager),
                    HelperMethods.GetTranslationText("This app requires access to your camera", dataManager) + ". " +
                    HelperMethods.GetTranslationText("Please allow this permission in your settings", dataManager),
                    "OK",HelperMethods.GetTranslationText("Cancel", dataManager));
            }
        }

        /// <summary>
        /// Replaces fileUploads with a new list holding only this file, then starts UploadFileApi
        /// without awaiting it. That call is async void, so this method returns before the upload
        /// ends.
        /// </summary>
        private void AttachImageSelection(MediaFile mediaFile)
        {
            if (mediaFile == null)
                return;
            fileUploads = new List<FileUpload>();

                using (var memoryStream = new MemoryStream())
                {
                    // The whole media stream is read into memory before the MediaFile is disposed
                    // further down.
                    mediaFile.GetStream().CopyTo(memoryStream);

                    FileUpload fu = new FileUpload()
                    {
                        FileExtention = mediaFile.Path.FileExtention("jpg"),
                        BytesToUpload = memoryStream.ToArray().ToList(),
                        CurrentChunk = 0,
                        FileName = "MobileUpload"
                    };

                    // ToArray returns a new array each time, so l_BytesToUpload is a separate list
                    // from fu.BytesToUpload. UploadNextChunk can remove bytes from it without
                    // emptying the FileUpload.
                    l_BytesToUpload = memoryStream.ToArray().ToList();
                    fileUploads.Add(fu);
                    // Reset before the upload starts. The UploadFileApi success path also sets it
                    // to false once it finishes.
                    isUploading = false;

                    // Disposed only after its stream has been copied, since the bytes above come
                    // from that stream.
                    mediaFile.Dispose();
                    UploadFileApi(fu);
                }
        }

        /// <summary>
        /// Starts the chunked upload chain with the first queued upload that has bytes. With no
        /// such upload it returns before isUploading is set.
        /// </summary>
        private void InsertDocument()
        {
                _currentFileUpload = fileUploads.FirstOrDefault(
                  d => d.BytesToUpload != null &&
                  d.BytesToUpload.Count > 0);
            if (_currentFileUpload == null)
                return;
            isUploading = true;

       
            // The server file name is "name.extension", built from the two parts stored separately
            // on the FileUpload.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId,
            "InsertDocument",
            new List<Param>()
                {
                    new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                    new Param("DocumentType", "EvidenceUpload"),
                    new Param("FileName", $"{_currentFileUpload.FileName}.{_currentFileUpload.FileExtention}"),
                    new Param("CreateId", dataManager.MultiUser.MultiUserId),
                    new Param ("ItemId", 0),
                    new Param("Active", 1),
                },
            InsertDocumentCompleted);
        }
        /// <summary>
        /// Second step of the chunked chain. It keeps the new document id in documentId, because
        /// EndDocumentUploadCompleted reads it again. It then links the document to the current
        /// assign and only starts sending chunks once that link returns an id.
        /// </summary>
        private void InsertDocumentCompleted(IAsyncResult result)
        {
            try
            {
                 documentId = dataManager.DataAccess.GetList<NewIdObj>(result);

                // An empty or null id list ends the chain silently, with the overlay left as it
                // was.
                if (documentId == null || documentId.Count == 0)
                    return;

                // Reset before the first chunk, so UploadNextChunk numbers the chunks from 1.
                i_CurrentChunkNo = 0;

                _currentFileUpload.UploadId = documentId.First().NewId.ToString();

                // Uses the same table and key ids as the GenericLink records built in
                // EndDocumentUploadCompleted and UploadFileApi, which carry comments naming them.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                    "Create_Generic_Link",
                    new List<Param>()
                    {
                        new Param("Object_Id", currentAuthAssign.AuthorisationAssignId),
                        new Param("Object_Generic_Configuration_Table_Id", 76),
                        new Param("Generic_Configuration_Key_Id", 454),
                        new Param("Link_Id", _currentFileUpload.UploadId),
                        new Param("Link_Generic_Configuration_Table_Id", 74),
                        new Param("Amend_Id", dataManager.MultiUser.MultiUserId),
                        new Param("Id", null),

                    },
                    (ar) =>
                    {
                        // This callback runs after InsertDocumentCompleted has returned, so it
                        // needs its own try. The outer catch cannot see its exceptions.
                        try
                        {
                            var l_LinkIds = dataManager.DataAccess.GetList<IdObj>(ar);

                            if (l_LinkIds != null && l_LinkIds.Count > 0)
                            {
                                UploadNextChunk();
                                return;
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OverlayController?.HideOverlay();
                                DisplayAlert("Oops", "Something went wrong. Please try again", "OK");
                            });
                        }
                        catch (Exception ex)
                        {
                            Device.BeginInvokeOnMainThread(() => OverlayController?.HideOverlay());
                            dataManager.GenericFaultHandling(ex);
                        }
                    });


            }
            catch (Exception ex)
            {
                dataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Called once after the link is created and again after each chunk reply of "Success".
        /// Each call sends the next slice of l_BytesToUpload. When the list is empty it sends
        /// EndDocumentUpload. For example, with 250,000 bytes and a chunk size of 100,000, chunks
        /// 1, 2 and 3 carry 100,000, 100,000 and 50,000 bytes, and the fourth call ends the upload.
        /// </summary>
        private void UploadNextChunk()
        {
            if (l_BytesToUpload.Count > 0)
            {
                //Take chunk
                byte[] ba_ChunkBytes =
                    l_BytesToUpload.Take(i_UploadChunkSize).ToArray();

                //Remove First chunk from the uplod bytes
                l_BytesToUpload.RemoveRange(0, ba_ChunkBytes.Length);

                //Increment Chunk
                i_CurrentChunkNo += 1;

                // The chunk bytes go as Base64 text. Removing exactly ba_ChunkBytes.Length above
                // means a short last chunk takes only what is left.
                dataManager.DataAccess.GetData("UploadFilePart",
                new List<Param>
                    {
                        new Param("Session", dataManager.SessionId),
                        new Param("Id", _currentFileUpload.UploadId),
                        new Param("Extension", _currentFileUpload.FileExtention),
                        new Param("Container", "documents"),
                        new Param("ChunkNo", i_CurrentChunkNo),
                        new Param("BytesBase64String", Convert.ToBase64String(ba_ChunkBytes)),
                }, UploadFilePartCompleted);
            }
            else
            {
                //Call end the upload here
                dataManager.DataAccess.GetData(
                "EndDocumentUpload",
                new List<Param>
                    {
                        new Param("Session", dataManager.SessionId),
                        new Param("Id", _currentFileUpload.UploadId),
                        new Param("FileExtension", _currentFileUpload.FileExtention),
                }, EndDocumentUploadCompleted);
            }
        }
        /// <summary>
        /// Last step of the chunked chain. Any non-blank reply counts as success, and the evidence
        /// link and activity are then recorded only in local lists.
        /// </summary>
        private void EndDocumentUploadCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr = dataManager.DataAccess.GetObject<StringResult>(result);

                // A null StringResult throws here and is reported through the catch's error alert.
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    // Link_Id is parsed from the text of the first new id, so an id that is not a
                    // valid Int32 throws and goes to the catch below.
                    GenericLink gl_Evidence = new GenericLink()
                    {
                        Object_Id = currentAuthAssign.AuthorisationAssignId,
                        Object_Generic_Configuration_Table_Id = 76, //Authorisation Assign
                        Generic_Configuration_Key_Id = 454, //Evidence
                        Link_Id = Convert.ToInt32(documentId.First().NewId.ToString()),
                        Link_Generic_Configuration_Table_Id = 74, //dtb_Document
                        Create_Id = dataManager.MultiUser.MultiUserId,
                        Create_Date = DateTime.Now,
                        Link_Additional = "EvidenceUpload",
                        Link_Description = _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention,
                        Assign_Id = currentAuthAssign.MultiUserAuthorisationAssignId,
                        Assigned_Id = (int)currentAuthAssign.MultiUserId,
                    };



                    // Both flags are checked on their own, so a page in both views adds the same
                    // record to both parent lists.
                    if (b_EmployeeView)
                        ParentPage.l_UserAuthEvidence.Add(gl_Evidence);
                    if (b_ManagerView)
                        ParentPage.l_StaffAuthEvidence.Add(gl_Evidence);

                    // Initials index the first character of each name, so an empty Firstname or
                    // Surname throws and is reported through the catch.
                    l_AuthActivities.Add(new AuthActivity()
                    {
                        EntryDate = DateTime.Now,
                        Type = EntryType.Evidence,
                        EntryContent = _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention,
                        BGColour = Color.FromHex("FAFAFB"),
                        HeaderColour = dataManager.Options.DarkText,
                        EntryHeading = dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname + " uploaded evidence",
                        EntryInitials = dataManager.MultiUser.Firstname[0] + "" + dataManager.MultiUser.Surname[0],
                        EntryId = Convert.ToInt32(documentId.First().NewId.ToString()),
                    });
                    // The success alert is awaited before the overlay is hidden and the state is
                    // reset, so these steps wait until the user dismisses it.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Success", "Evidence has been uploaded", "OK");

                        OverlayController.HideOverlay();
                        isUploading = false;

                        DrawActivity();
                        b_EvidenceStillNeeded = false;

                    });
                }
                else
                {
                    // On a blank reply the overlay is hidden but isUploading and
                    // b_EvidenceStillNeeded are left as they were.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Failure", "Evidence upload failed", "OK");

                        OverlayController.HideOverlay();
                        return;
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OverlayController.HideOverlay();
                    DisplayAlert("Error", ex.Message, "OK");
                    return;
                });
            }
        }
        /// <summary>
        /// Drives the chunk loop. Only the exact text "Success" sends the next chunk. Any other
        /// non-blank text is shown as the failure reason, a blank reply shows "Unknown Error", and
        /// an exception shows a network message. Each failure hides the overlay and pops the page,
        /// and EndDocumentUpload is never called.
        /// </summary>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr = dataManager.DataAccess.GetObject<StringResult>(result);

                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                    {
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OverlayController.HideOverlay();
                            Navigation.PopAsync();
                            DisplayAlert("Upload Failed", sr.Value, "OK");
                            return;
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OverlayController.HideOverlay();
                        Navigation.PopAsync();
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                        return;
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OverlayController.HideOverlay();
                    Navigation.PopAsync();
                    DisplayAlert("Upload Failed", "Error uploading file. Make sure your network is working and try again", "OK");
                    return;
                });
            }
        }

        #endregion

        #region Create Comment

        /// <summary>
        /// Any non-null result list, even an empty one, counts as a saved comment. s_Comment is
        /// added both to the activity feed and to l_AllComments. The spinner is hidden and the feed
        /// redrawn on the main thread even when the result is null.
        /// </summary>
        private void CreateCommentCompleted(IAsyncResult result)
        {

            try
            {
                var l_Created = dataManager.DataAccess.GetList<CreateCommentResult>(result);

                // The initials index the first character of each name, so an empty Firstname or
                // Surname throws and goes to GenericFaultHandling, and the spinner then stays
                // visible.
                if (l_Created != null)
                {
                    //Create Activity & Add
                    l_AuthActivities.Add(new AuthActivity()
                    {
                        Type = EntryType.Comment,
                        EntryContent = s_Comment,
                        EntryDate = DateTime.Now,
                        EntryHeading = dataManager.MultiUser.Firstname + " " +
                                        dataManager.MultiUser.Surname,
                        EntryInitials = "" +
                                            dataManager.MultiUser.Firstname[0] +
                                            dataManager.MultiUser.Surname[0],
                        BGColour = Color.White,
                        HeaderColour = dataManager.Options.DarkText,
                        Create_Id = dataManager.MultiUser.MultiUserId,
                        NewPost = true
                    });

                    // The local comment record uses the current time and user, not values returned
                    // by the server.
                    l_AllComments.Add(new AuthorisationAssignComment()
                    {
                        Archived = false,
                        AuthorisationAssignId = currentAuthAssign.AuthorisationAssignId,
                        Comment = s_Comment,
                        Create_Date = DateTime.Now,
                        Create_Id = dataManager.MultiUser.MultiUserId,
                        Firstname = dataManager.MultiUser.Firstname,
                        Surname = dataManager.MultiUser.Surname
                    });
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    //Turn off indicator,save and draw activities
                    ai_CommentSaving.IsVisible = false;
                    DrawActivity();


                });





            }
            catch (Exception ex)
            {
                dataManager.GenericFaultHandling(ex);
            }
        }


        /// <summary>
        /// Declared async void, so callers cannot await it and any exception must be caught here.
        /// The file goes through MediaController, the link is posted through the API, and the same
        /// local evidence and activity records as the chunked path are then added.
        /// </summary>
        private async void UploadFileApi(FileUpload fileUpload)
        {
            try
            {
                IdObj docid_result = await MediaController.UploadFileDocApi(dataManager, fileUpload, "EvidenceUpload", "documents");
                // A null id means the upload returned no document, which leads to the "File might
                // be too large" alert below.
                if (docid_result != null)
                {
                    GenericLink gl_Posted = new GenericLink()
                    {
                        Object_Id = currentAuthAssign.AuthorisationAssignId,
                        Object_Generic_Configuration_Table_Id = 76, //Authorisation Assign
                        Generic_Configuration_Key_Id = 454, //Evidence
                        Link_Id = docid_result.Id,
                        Link_Generic_Configuration_Table_Id = 74, //dtb_Document
                        Create_Id = dataManager.MultiUser.MultiUserId

                    };

                    // The returned IdObj is discarded. The local record below holds more fields
                    // than the one posted.
                    await dataManager.api.CallApiAsync<IdObj>($"/v1/misc/GenericLink", RequestMethod.POST, gl_Posted);

                    GenericLink gl_Evidence = new GenericLink()
                    {
                        Object_Id = currentAuthAssign.AuthorisationAssignId,
                        Object_Generic_Configuration_Table_Id = 76, //Authorisation Assign
                        Generic_Configuration_Key_Id = 454, //Evidence
                        Link_Id = docid_result.Id,
                        Link_Generic_Configuration_Table_Id = 74, //dtb_Document
                        Create_Id = dataManager.MultiUser.MultiUserId,
                        Create_Date = DateTime.Now,
                        Link_Additional = "EvidenceUpload",
                        Link_Description = fileUpload.FileName + "." + fileUpload.FileExtention,
                        Assign_Id = currentAuthAssign.MultiUserAuthorisationAssignId,
                        Assigned_Id = (int)currentAuthAssign.MultiUserId,

                    };

                        
                    // As in EndDocumentUploadCompleted, each view flag adds the same record to its
                    // own parent list on its own.
                    if(b_EmployeeView)
                        ParentPage.l_UserAuthEvidence.Add(gl_Evidence);
                    if (b_ManagerView)
                        ParentPage.l_StaffAuthEvidence.Add(gl_Evidence);

                    // The heading and initials here come from this.MultiUser, while the chunked
                    // path uses dataManager.MultiUser.
                    l_AuthActivities.Add(new AuthActivity()
                    {
                        EntryDate = DateTime.Now,
                        Type = EntryType.Evidence,
                        EntryContent = fileUpload.FileName + "." + fileUpload.FileExtention,
                        BGColour = Color.FromHex("FAFAFB"),
                        HeaderColour = dataManager.Options.DarkText,
                        EntryHeading = this.MultiUser.Firstname + " " + this.MultiUser.Surname + " uploaded evidence",
                        EntryInitials = this.MultiUser.Firstname[0] + "" + this.MultiUser.Surname[0],
                        EntryId = Convert.ToInt32(docid_result.Id.ToString()),
                    });
                    // The overlay is hidden before the success alert is awaited, the reverse of
                    // the order used in EndDocumentUploadCompleted.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        OverlayController.HideOverlay();
                        await Application.Current.MainPage.DisplayAlert("Success", "Evidence has been uploaded", "OK");

                        isUploading = false;

                        DrawActivity();
                        b_EvidenceStillNeeded = false;

                    });
                }
                else
                {
                    // This branch calls the overlay and alert directly, without going through
                    // Device.BeginInvokeOnMainThread.
                    OverlayController.HideOverlay();
                    await Application.Current.MainPage.DisplayAlert("Failed", "Error when uploading please try again. File might be too large", "OK");

                }
            }
            catch (Exception ex)
            {
                // Exceptions only hide the overlay, so no message is shown and isUploading keeps
                // its value.
                ex.ToString();
                OverlayController.HideOverlay();
            }
        }

        #region immediate comment needs







        /// <summary>
        /// Runs the same UI step as the main-thread block in CreateCommentCompleted but does not
        /// dispatch to the main thread itself.
        /// </summary>
        private void OnCommentSaved()
        {
            ai_CommentSaving.IsVisible = false;
            DrawActivity();
        }

        #endregion
        #endregion
    }
}
