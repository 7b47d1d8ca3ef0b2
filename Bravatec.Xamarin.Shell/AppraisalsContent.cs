/*
 * Lists the documents attached to an appraisal assignment or to one of its questions, opens a
 * tapped document through a storage URL that the server provides, and uploads a new file in
 * chunks. The constructor requests the documents by item id. Its callback moves to the main
 * thread, stores them in l_AssignDocuments and draws one row for each. After the document row is
 * inserted, InsertDocumentCompleted records the server id in _currentFileUpload and starts
 * UploadNextChunk, which sends one 45 KB piece per round trip and then calls EndDocumentUpload.
 * UploadCompleted resets the controls and adds the new row. _currentFileUpload is shared by all
 * these callbacks, so it must hold the file before the insert reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The documents attached to an appraisal assignment (or to one of its questions): each opens from the "documents"
    /// store, and "Add Document" attaches a photo from the gallery or the camera, or any file.
    /// </summary>
    public partial class AppraisalsContent
    {
        /// <summary>
        /// This is 46080 bytes of raw file data per chunk. Base64 turns each chunk into 61440
        /// characters, because 46080 / 3 * 4 = 61440.
        /// </summary>
        const int i_UploadChunkSize = 1024 * 45;
        DataManager DataManager;
        AppraisalAssignView aav_Assign;
        AppraisalQuestions aq_Desc;
        /// <summary>
        /// Holds the upload in progress: its bytes, the server id and the chunk counter.
        /// InsertDocumentCompleted, UploadNextChunk and UploadCompleted all read and write it.
        /// </summary>
        FileUpload _currentFileUpload;
        ActivityIndicator ai_Loading;
        Button btn_SenderUploading;
        /// <summary>
        /// The click handler checks this to ignore Add Document while it is set, and
        /// UploadCompleted clears it.
        /// </summary>
        bool isUploading;
        /// <summary>
        /// Holds the documents shown on the page, searched by id when a row is tapped. It is filled
        /// by the initial load and by each successful upload.
        /// </summary>
        List<Documents> l_AssignDocuments = new List<Documents>();
        StackLayout sl;
        /// <summary>
        /// A single recognizer is shared by every row, so the handler tells rows apart only by the
        /// sender's ClassId.
        /// </summary>
        TapGestureRecognizer tap_PastDocuments = new TapGestureRecognizer();

        /// <param name="aq">the question the documents belong to; null for the whole assignment</param>
        public AppraisalsContent(DataManager dataManager, AppraisalAssignView aav, AppraisalQuestions aq = null) : base(false)
        {
            DataManager = dataManager;
            aav_Assign = aav;
            aq_Desc = aq;
            Title = aav.AppraisalTerm;
            BackgroundColor = dataManager.Options.PageBackground;

            btn_SenderUploading = new Button
            {
                Text = "Add Document",
                BackgroundColor = dataManager.Options.Primary,
                TextColor = dataManager.Options.MainButtonText,
                FontFamily = dataManager.Options.TextFamily,
                CornerRadius = dataManager.Options.MainButtonBorders,
                Margin = 10
            };
            btn_SenderUploading.Clicked += btn_SenderUploading_Clicked;
            ai_Loading = new ActivityIndicator { Color = dataManager.Options.ActivityIndicatorColor, IsVisible = false, IsRunning = false };
            sl = new StackLayout { Padding = 10 };
            sl.Children.Add(new Label { Text = aav.Employee + ": " + aav.AppraisalStatus, TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold });
            tap_PastDocuments.Tapped += tap_PastDocuments_Tapped;
            // Document rows are added to sl, so they appear under the heading and above the
            // spinner and the button.
            Content = new ScrollView { Content = new StackLayout { Children = { sl, ai_Loading, btn_SenderUploading } } };

            // ItemId is the question id when a question was passed, otherwise the assignment id,
            // so the same page lists either set.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDocumentsByItemId", new List<Param>
            {
                new Param("DocumentType", "Appraisal"),
                new Param("ItemId", aq != null ? aq.AppraisalQuestionId : aav.AppraisalAssignId)
            }, result =>
            {
                try
                {
                    var l_Documents = DataManager.DataAccess.GetList<Documents>(result, true);
                    // The reply arrives off the UI thread, so the list and the layout are changed
                    // together on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        l_AssignDocuments.AddRange(l_Documents);
                        l_Documents.ForEach(DrawDocument);
                    });
                }
                catch (Exception e)
                {
                    // When the reply cannot be read, no rows are drawn and the page keeps only its
                    // heading and button.
                    DataManager.GenericFaultHandling(e);
                }
            });
        }

        /// <summary>
        /// A row of the document's name; its ClassId, the document's id, tells tap_PastDocuments which it is.
        /// </summary>
        private void DrawDocument(Documents document)
        {
            // ClassId holds the id as a string, and the tap handler matches it by string
            // comparison.
            Grid g_Doc = new Grid { ClassId = document.DocumentId.ToString(), BackgroundColor = Color.Transparent, Margin = 5 };
            g_Doc.Children.Add(new Label { Text = document.FileName, TextColor = DataManager.Options.DarkText, FontFamily = DataManager.Options.TextFamily, FontSize = 13 });
            g_Doc.GestureRecognizers.Add(tap_PastDocuments);
            sl.Children.Add(g_Doc);
        }

        private async void btn_SenderUploading_Clicked(object sender, EventArgs e)
        {
            if (isUploading)
            {
                return;
            }
            // The action sheet returns the chosen button's text. Cancel matches no branch, so
            // nothing happens.
            string action = await DisplayActionSheet("Add Document", "Cancel", null, "Gallery", "Camera", "File");
            if (action == "Gallery")
            {
                await AttachFromGallery();
            }
            else if (action == "Camera")
            {
                await AttachFromCamera();
            }
            else if (action == "File" && Device.RuntimePlatform == Device.Android)
            {
                AndroidFilepicker(aq_Desc);
            }
            else if (action == "File")
            {
                iOSFilepicker(aq_Desc);
            }
        }

        /// <summary>
        /// Opens the tapped document from the "documents" store, where it is kept as "{DocumentId}_{FileName}".
        /// </summary>
        private void tap_PastDocuments_Tapped(object sender, EventArgs e)
        {
            // FirstOrDefault gives null when no loaded document has the row's id, and then nothing
            // opens.
            Documents document = l_AssignDocuments.FirstOrDefault(d => d.DocumentId.ToString() == ((Element)sender).ClassId);
            if (document == null)
            {
                return;
            }
            // The stored name joins the id and the file name, so id 42 and "report.pdf" give
            // "42_report.pdf".
            DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("ContainerName", "documents"),
                new Param("FileName", document.DocumentId + "_" + document.FileName)
            }, result =>
            {
                try
                {
                    string s_Url = DataManager.DataAccess.GetObject<StringResult>(result).Value;
                    // OpenUri hands the URL to the device, so the document opens outside the page.
                    Device.BeginInvokeOnMainThread(() => Device.OpenUri(new Uri(s_Url)));
                }
                catch (Exception ex)
                {
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        /// <summary>
        /// The document row is in: its id becomes the UploadId, and the file's bytes follow in chunks.
        /// </summary>
        private void InsertDocumentCompleted(IAsyncResult result)
        {
            try
            {
                // An empty or null list means no id came back, so the upload ends as a failure
                // before any chunk is sent.
                List<NewIdObj> documentId = DataManager.DataAccess.GetList<NewIdObj>(result);
                if (documentId == null || documentId.Count == 0)
                {
                    UploadCompleted(false);
                    return;
                }
                // This id names the upload in every later call. UploadCompleted parses it back to
                // an int for the new row's DocumentId.
                _currentFileUpload.UploadId = documentId.First().NewId.ToString();
                // Resetting the counter makes chunking start from the first byte of the file.
                _currentFileUpload.CurrentChunk = 0;
                UploadNextChunk();
            }
            catch (Exception ex)
            {
                UploadCompleted(false);
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sends the next chunk of the file (numbered from 1) or, when all are sent, ends the upload.
        /// </summary>
        private void UploadNextChunk()
        {
            // With the counter at n, the chunk covers 46080 bytes starting at n*46080. For
            // example, a 100000-byte file gives chunks of 46080, 46080 and 7840 bytes, and then an
            // empty slice.
            byte[] ba_ChunkBytes = _currentFileUpload.BytesToUpload.Skip(_currentFileUpload.CurrentChunk * i_UploadChunkSize).Take(i_UploadChunkSize).ToArray();
            // An empty slice means every byte has been sent. A zero-byte file therefore goes
            // straight to EndDocumentUpload.
            if (ba_ChunkBytes.Length == 0)
            {
                // Any non-blank reply counts as success. A blank reply, or null from a failed
                // call, counts as failure.
                DataManager.DataAccess.GetData("EndDocumentUpload", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", _currentFileUpload.UploadId),
                    new Param("FileExtension", _currentFileUpload.FileExtention)
                }, ar => UploadCompleted(!string.IsNullOrWhiteSpace(Reply(ar))));
                return;
            }
            // The counter is raised before sending, so the server sees chunks numbered from 1,
            // while Skip above used the value before the increment.
            _currentFileUpload.CurrentChunk += 1;
            DataManager.DataAccess.GetData("UploadFilePart", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("Id", _currentFileUpload.UploadId),
                new Param("Extension", _currentFileUpload.FileExtention),
                new Param("Container", "documents"),
                new Param("ChunkNo", _currentFileUpload.CurrentChunk),
                new Param("BytesBase64String", Convert.ToBase64String(ba_ChunkBytes))
            }, ar =>
            {
                // Chunks go strictly one after another: the next is sent only after this one
                // returns "Success". Any other reply, including null, ends the upload as a
                // failure.
                if (Reply(ar) == "Success")
                {
                    UploadNextChunk();
                }
                else
                {
                    UploadCompleted(false);
                }
            });
        }

        /// <summary>
        /// A web method's text reply; null when the call failed.
        /// </summary>
        private string Reply(IAsyncResult result)
        {
            try
            {
                // Any exception while reading the reply is swallowed and becomes null, which both
                // callers treat as failure.
                return DataManager.DataAccess.GetObject<StringResult>(result).Value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Resets the upload tools and, when the file is stored, lists it against the assignment.
        /// </summary>
        private void UploadCompleted(bool success)
        {
            // This is called from web callbacks, so the control and list changes are moved to the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                isUploading = false;
                btn_SenderUploading.Text = "Add Document";
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                if (!success)
                {
                    // On failure only the controls are reset, and no row is added.
                    DisplayAlert("Failure", "Please try again", "OK");
                    return;
                }
                DisplayAlert("Success", "Upload Complete", "OK");
                // The row is built locally from the upload instead of being reloaded. AzureUrl
                // stays blank because opening a document asks the server for a URL by id and file
                // name.
                var document = new Documents
                {
                    DocumentId = int.Parse(_currentFileUpload.UploadId),
                    Active = 1,
                    AzureUrl = "",
                    FileName = _currentFileUpload.FileName,
                    CreateId = DataManager.MultiUser.MultiUserId,
                    ItemId = aav_Assign.AppraisalAssignId,
                    DocumentType = "Appraisal"
                };
                // The document is added to the list before its row is drawn, so a tap on the new
                // row finds it.
                l_AssignDocuments.Add(document);
                DrawDocument(document);
            });
        }
    }
}

namespace Bravatec.Xamarin.Shell.Controllers
{
    /// <summary>
    /// Imported statically by AppraisalsContent, which takes no member from it.
    /// </summary>
    public static class MessageController
    {
    }
}

namespace Bravatec.Xamarin.Shell.Services
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Shell.Utilities.Renderers
{
    internal class NamespacePlaceholder
    {
    }
}
