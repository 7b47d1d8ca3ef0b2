/*
 * Shows one authorisation assignment's activity as a list of evidence files and comments, and lets
 * the user post, edit and delete comments and open evidence files. SetBindingPage hands an
 * assignment to HandleData, which picks employee or manager view from the parent page's descendant
 * list and rebuilds l_AuthActivities from the matching evidence. In manager view it also fills the
 * date pickers. Posting goes through the HTTP API, while editing and deleting call the
 * Create_AuthorisationAssign_Comment procedure. Each path then updates both l_AuthActivities and
 * l_AllComments by comment id, so the drawn activity and the cached comments stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Core;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Serialization;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthV2Single : MenuContainerPage
    {
        private Button btn_Download;
        private Button btn_ExpandList;
        private Stepper st_SelectedFileCount;
        private Label lbl_SelectedFileCount;
        private Label lbl_Title, lbl_Content, lbl_PostType, lbl_EvidenceName, lbl_NewPost, lbl_NewEvidence, lbl_Meeting, lbl_AddMeetingInformation, lbl_UploadFile, lbl_PastEntries;
        private CachedImageExtended btn_Submit, img_SelectFile, img_Meeting;
        private DateTimePicker dtp_StartDate, dtp_EndDate;
        private Grid g_PostType, g_NewEvidence;
        private StackLayout sl_AddMeeting, sl_Re;
        private Image img_Expand, img_Dependency;
        private ListView lv_AuthActivity;
        private ActivityIndicator ai_CommentSaving;
        private DefaultListViewCell_New<AuthActivity> ctrl_SelectedAuth;
        /// <summary>
        /// b_EmployeeView and b_ManagerView choose which evidence list HandleData and OpenEvidence
        /// search. Both start false, and if neither is set, no evidence is found or opened.
        /// </summary>
        private bool b_EmployeeView, b_ManagerView, b_DefaultMeetingDateTime = true, b_NewMeeting = false, b_HideExpander = false;
        private string s_Comment, s_PostType, s_Meeting;
        private GenericLink gl_Clicked;
        /// <summary>
        /// Entries drawn by DrawActivity. HandleData clears it for each new assignment, a posted
        /// comment is appended, and a deleted one is removed by EntryId.
        /// </summary>
        private List<AuthActivity> l_AuthActivities = new List<AuthActivity>();
        private List<GenericLink> l_StaffActivityEvidence = new List<GenericLink>();
        private List<Generic_Permission> l_UserPermissions = new List<Generic_Permission>();
        private bool b_ByFilter = false, b_SecondGet = false;

        public AuthV2Single()
        {
            // BindingContext and dataManager share the DefaultSettings singleton, so the page
            // background and style come from its Options.
            this.BindingContext = this.dataManager = Bravatec.Xamarin.Shell.Data.DefaultSettings.Instance;
            this.Background = this.dataManager.Options.Background;
            Style = this.dataManager.Options.MenuPageContentStyle;

            // With no assignment, HandleData returns without changing anything; the real data
            // arrives later through SetBindingPage.
            HandleData();

            // Evidence is requested only while the staff evidence list is empty, so opening the
            // page again does not fetch it twice.
            if (l_StaffAuthEvidence.Count == 0) { GetEvidence(); }
        }

        public AuthV2Single(AddedBage bage, List<AuthorisationAssignV2> l_assigns)
        {
            this.dataManager = Bravatec.Xamarin.Shell.Data.DefaultSettings.Instance;
            this.BindingContext = this.dataManager;
            this.Background = this.dataManager.Options.Background;
            Style = this.dataManager.Options.MenuPageContentStyle;

            // l_UserPermissions keeps its empty initial list unless List_UserPermission already
            // holds entries.
            if (List_UserPermission.Count > 0)
            {
                l_UserPermissions = List_UserPermission;
            }

            HandleData();

            if (l_StaffAuthEvidence.Count == 0) { GetEvidence(); }
        }

        public void SetBindingPage(AuthorisationAssignV2 aav)
        {
            HandleData(aav);
        }

        #region Getters & Setters

        /// <summary>
        /// Does nothing when aav is null. Otherwise it decides the view, stores the assignment as
        /// currentAuthAssign, rebuilds the activity list and, for managers, seeds the date pickers.
        /// </summary>
        private void HandleData(AuthorisationAssignV2 aav = null)
        {

            if (aav != null)
            {
                // If the descendant list is missing, the view is forced to employee. If it exists
                // but holds no summary for this user, or holds one for the current user, the view
                // flags keep their previous values.
                if (ParentPage.l_Descendants != null)
                {
                    // MultiUserId is cast to decimal so it can be compared with the assignment's
                    // MultiUserId.
                    MultiUserAuthsSummary auth = ParentPage.l_Descendants.FirstOrDefault(t => (decimal)t.MultiUserId == aav.MultiUserId);
                    if (auth != null)
                    {
                        // The authorisation attached here is the one whose Parent_Id equals the
                        // assignment's AuthorisationId; CreateAuthActivity below reads it from
                        // aav.authorisationAssign.Auth.
                        aav.authorisationAssign.Auth = ParentPage.l_Auths.FirstOrDefault(c => (decimal)c.Parent_Id == aav.AuthorisationId);
                        if (auth.MultiUserId != this.dataManager.MultiUser.MultiUserId)
                        {

                            b_EmployeeView = true;
                            b_ManagerView = false;
                        }
                    }
                }

                else
                {
                    b_EmployeeView = true;
                    b_ManagerView = false;
                }

                this.currentAuthAssign = aav;
                // Clearing first keeps entries from an earlier assignment out of the new list.
                l_AuthActivities.Clear();

                List<GenericLink> l_FoundFiles = new List<GenericLink>();
                if (b_EmployeeView)
                {
                    // Evidence belongs to the assignment when its Object_Id equals
                    // AuthorisationAssignId.
                    l_FoundFiles = ParentPage.l_UserAuthEvidence.FindAll(x => x.Object_Id == aav.AuthorisationAssignId);
                }
                else if (b_ManagerView)
                {
                    l_FoundFiles = ParentPage.l_StaffAuthEvidence.FindAll(x => x.Object_Id == aav.AuthorisationAssignId);
                }

                if (l_FoundFiles.Count > 0)
                {
                    // All matching files go into a single call to CreateAuthActivity, and its
                    // result is added once.
                    AddActibity(AuthorisationHelper.CreateAuthActivity(aav, aav.authorisationAssign.Auth, l_FoundFiles));
                }


                if (b_ManagerView)
                {
                    // With a start date, the end picker takes the authorisation's due date, or one
                    // month from now if there is none. Without a start date, the range runs from
                    // now to the same time next month.
                    if (currentAuthAssign.Start_Date.HasValue)
                    {
                        this.dtp_StartDate.SetDateTimeValue(currentAuthAssign.Start_Date.Value);
                        dateToHandle = currentAuthAssign.Start_Date.Value;
                        if (currentAuthAssign.Authorisation.Due_Date.HasValue)
                        {
                            this.dtp_EndDate.SetDateTimeValue(currentAuthAssign.Authorisation.Due_Date.Value);
                        }
                        else
                        {
                            this.dtp_EndDate.SetDateTimeValue(DateTime.Now.AddMonths(1));
                        }
                    }
                    else
                    {
                        this.dtp_StartDate.SetDateTimeValue(DateTime.Now);
                        this.dtp_EndDate.SetDateTimeValue(DateTime.Now.AddMonths(1));
                    }

                    // Both pickers share one change handler.
                    this.dtp_StartDate.DateChangedFunc = dateChangedAction;
                    this.dtp_EndDate.DateChangedFunc = dateChangedAction;
                }
            }
        }
        #endregion

        #region Post Comment

        /// <summary>
        /// Saves a comment when the entry is completed with non-blank text. The text is stored in
        /// s_Comment because CreateAuthAssign_Comment builds its request from that field rather
        /// than from a parameter.
        /// </summary>
        private void SetupCommentSaving(Entry e_PostComment)
        {
            e_PostComment.Completed += (object sender, EventArgs e) =>
            {
                if (!string.IsNullOrWhiteSpace(((Entry)sender).Text))
                {
                    this.ai_CommentSaving.IsVisible = true;
                    this.s_Comment = ((Entry)sender).Text;

                    try
                    {
                        // The handler waits for the (success, id) tuple before going on. An
                        // AggregateException from the call is caught, so the spinner is still
                        // hidden below.
                        var results = Task.Run(async () => await CreateAuthAssign_Comment()).Result;
                        bool b_Success = results.Item1;
                        IdObj createdComment = results.Item2;


                        // Local lists change only when the API reports success and returns an id.
                        // That id becomes EntryId, which delete and edit later use to find the
                        // comment.
                        if (b_Success && createdComment != null)
                        {
                            // The heading is the current user's full name, and the initials are
                            // the first character of the first name and of the surname.
                            this.l_AuthActivities.Add(new AuthActivity()
                            {
                                Type = EntryType.Comment,
                                EntryContent = s_Comment,
                                EntryDate = DateTime.Now,
                                EntryHeading = dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname,
                                EntryInitials = dataManager.MultiUser.Firstname[0].ToString() + dataManager.MultiUser.Surname[0].ToString(),
                                BGColour = Color.White,
                                HeaderColour = dataManager.Options.DarkText,
                                Create_Id = dataManager.MultiUser.MultiUserId,
                                NewPost = false,
                                EntryId = createdComment.Id
                            });

                            // The cached comment gets the same id as the activity entry, so both
                            // can be found and removed together.
                            this.l_AllComments.Add(new AuthorisationAssignComment()
                            {
                                Id = createdComment.Id,
                                Archived = false,
                                AuthorisationAssignId = currentAuthAssign.AuthorisationAssignId,
                                Comment = s_Comment,
                                Create_Date = DateTime.Now,
                                Create_Id = dataManager.MultiUser.MultiUserId,
                                Firstname = dataManager.MultiUser.Firstname,
                                Surname = dataManager.MultiUser.Surname
                            });

                            // The text is cleared only on success, which leaves a failed comment
                            // in the box for another try.
                            e_PostComment.Text = "";
                        }
                    }
                    catch (AggregateException ex) { }

                    // Hiding the spinner and redrawing happen on the main thread whether or not
                    // the save succeeded.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ai_CommentSaving.IsVisible = false;
                        DrawActivity();
                    });
                }
            };
        }

        /// <summary>
        /// Returns the API's success flag together with the created comment's id object.
        /// </summary>
        private async Task<(bool, IdObj)> CreateAuthAssign_Comment()
        {
            // Non-ASCII characters in the comment are encoded, then the comment is escaped for the
            // query string. Archived=0 creates a live comment.
            return await dataManager.api.CallApiAsync<IdObj>($"/v1/authorisations/CreateAuthAssignComment?AssignId={currentAuthAssign.AuthorisationAssignId}&Comment={Uri.EscapeDataString(s_Comment.EncodeNonAsciiCharacters())}&AmendId={this.dataManager.MultiUser.MultiUserId}&Archived=0", Bravatec.Xamarin.Forms.RequestMethod.POST);
        }

        /// <summary>
        /// Deletes only after the user confirms. It calls the same procedure as editing, but with
        /// Archived=true and the entry's existing id, so the stored comment is archived.
        /// </summary>
        private async void DeleteComment(AuthActivity Entry)
        {
            bool confirm = await DisplayAlert("Delete comment?", "Once you delete your comment, it cannot be undone", "Delete", "Cancel");
            if (confirm)
            {
                ai_CommentSaving.IsVisible = true;
                this.dataManager.DataAccess.CallProcedure(this.dataManager.SessionId, "Create_AuthorisationAssign_Comment", new List<Param>() { new Param("AuthorisationAssignId", currentAuthAssign.AuthorisationAssignId), new Param("Comment", Entry.EntryContent), new Param("Archived", "bit", true, "Input"), new Param("Amend_Id", dataManager.MultiUser.MultiUserId), new Param("Id", "BigInt", Entry.EntryId, "InputOutput") }, res =>
                {
                    // The procedure result is read before the local lists are changed.
                    this.dataManager.DataAccess.GetList<CreateCommentResult>(res, true, null);

                    // The entry is removed from both the activity list and the comment list by its
                    // id. This callback may run off the main thread, so OnCommentSaved is
                    // marshalled.
                    AuthActivity activity = l_AuthActivities.FirstOrDefault(f => f.EntryId == Entry.EntryId);
                    if (activity != null)
                    {
                        l_AuthActivities.Remove(activity);
                    }

                    AuthorisationAssignComment aac = l_AllComments.FirstOrDefault(f => f.Id == Entry.EntryId);
                    if (aac != null)
                    {
                        l_AllComments.Remove(aac);
                    }

                    Device.BeginInvokeOnMainThread(OnCommentSaved);
                });
            }
        }

        /// <summary>
        /// Finds the clicked evidence link by matching Link_Id to the entry's EntryId in the list
        /// for the current view. If no link is found, nothing is requested.
        /// </summary>
        private void OpenEvidence(AuthActivity Entry)
        {
            if (b_EmployeeView)
            {
                gl_Clicked = ParentPage.l_UserAuthEvidence.FirstOrDefault(t => t.Link_Id == Entry.EntryId);
            }
            else if (b_ManagerView)
            {
                gl_Clicked = ParentPage.l_StaffAuthEvidence.FirstOrDefault(t => t.Link_Id == Entry.EntryId);
            }
            else
            {
                gl_Clicked = null;
            }

            if (gl_Clicked != null)
            {
                // EvidenceType is set before the storage URL request is sent.
                EvidenceType = true;
                // The storage file name is the link id, an underscore and the entry text. For
                // example, link 42 with content report.pdf becomes 42_report.pdf in the documents
                // container.
                dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>() { new Param("Session", dataManager.SessionId), new Param("ContainerName", "documents"), new Param("FileName", gl_Clicked.Link_Id.ToString() + "_" + Entry.EntryContent) }, GetAzureStorageUrlCompleted);
            }
        }

        /// <summary>
        /// Turns a comment row into an editor in place. It hides the edit and delete icons, finds
        /// the text label by its ClassId, and adds an editor and two buttons to the same grid.
        /// Cancel puts the row back, and Save writes the new text to the server.
        /// </summary>
        private void EditComment(AuthActivity Entry, CachedImageExtended editComment)
        {
            editComment.IsVisible = false;
            Grid g_Parent = (Grid)editComment.Parent;
            Label lbl_Child = (Label)g_Parent.Children.FirstOrDefault(f => f.ClassId == "EntryContent");
            CachedImageExtended img_Delete = (CachedImageExtended)g_Parent.Children.FirstOrDefault(f => f.ClassId == "delete");

            if (img_Delete != null)
            {
                img_Delete.IsVisible = false;
            }

            if (lbl_Child != null)
            {
                Bravatec.Xamarin.Forms.EditorAutoHeight e_Edit = new Bravatec.Xamarin.Forms.EditorAutoHeight() { FontSize = 16, BackgroundColor = Device.RuntimePlatform == Device.Android ? Color.FromHex("f9f9f9") : Color.White, PlaceholderColor = Color.Gray, TextColor = dataManager.Options.DarkText, Text = lbl_Child.Text, AutomationId = "ath_EditCommentEntry" };
                Button btn_Cancel = new Button() { Text = "Cancel", BackgroundColor = dataManager.Options.LightGrey, WidthRequest = 100, HeightRequest = 40, TextColor = Color.White, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.End, CornerRadius = 4, Margin = new Thickness(0, 0, 105, 0), AutomationId = "ath_CancelEditCommentBtn" };
                // Save starts disabled and is enabled by the first text change, so unchanged text
                // cannot be submitted.
                Button btn_SaveChanges = new Button() { IsEnabled = false, Text = "Save Changes", BackgroundColor = dataManager.Options.Primary, WidthRequest = 100, HeightRequest = 40, TextColor = Color.White, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.End, CornerRadius = 4, Margin = new Thickness(0, 0, 0, 0), AutomationId = "ath_SaveEditCommentBtn" };
                e_Edit.TextChanged += (object sender, TextChangedEventArgs e) =>
                {
                    btn_SaveChanges.IsEnabled = true;
                };


                // Grid.Children.Add takes left, right, top and bottom, so the editor sits in row 1
                // across columns 0 to 2. Both buttons share row 2, and Cancel's right margin of
                // 105 places it just left of the 100-wide Save button.
                g_Parent.Children.Add(e_Edit, 0, 3, 1, 2);
                // Cancel later removes the row at index 2, so this depends on the grid having
                // exactly two row definitions before the edit starts.
                g_Parent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                g_Parent.Children.Add(btn_Cancel, 0, 3, 2, 3);
                g_Parent.Children.Add(btn_SaveChanges, 0, 3, 2, 3);

                // Cancel removes the three added views and the added row, then shows the edit icon
                // and the delete icon (if there is one) again.
                btn_Cancel.Clicked += (object sender, EventArgs e) =>
                {
                    g_Parent.Children.Remove(btn_Cancel);
                    g_Parent.Children.Remove(btn_SaveChanges);
                    g_Parent.Children.Remove(e_Edit);
                    g_Parent.RowDefinitions.RemoveAt(2);
                    editComment.IsVisible = true;
                    if (img_Delete != null)
                    {
                        img_Delete.IsVisible = true;
                    }
                };
                btn_SaveChanges.Clicked += async (object sender, EventArgs e) =>
                {

                    bool confirm = await DisplayAlert("Save Changes?", "Are you sure?", "Yes", "Cancel");
                    if (confirm)
                    {
                        ai_CommentSaving.IsVisible = true;
                        // Editing calls the same procedure with Archived=false and the existing
                        // Id, so the comment is updated in place. The comment id is cast to int here.
                        this.dataManager.DataAccess.CallProcedure(this.dataManager.SessionId, "Create_AuthorisationAssign_Comment", new List<Param>() { new Param("AuthorisationAssignId", currentAuthAssign.AuthorisationAssignId), new Param("Comment", e_Edit.Text), new Param("Archived", "bit", false, "Input"), new Param("Amend_Id", dataManager.MultiUser.MultiUserId), new Param("Id", "BigInt", (int)Entry.EntryId, "InputOutput") }, res =>
                        {
                            // The result is read before the cached comment and the entry take the
                            // new text.
                            this.dataManager.DataAccess.GetList<CreateCommentResult>(res, true, null);

                            // After saving, the cached comment and the activity entry take the new
                            // text, and the activity is drawn again without the editor.
                            AuthorisationAssignComment aac = l_AllComments.FirstOrDefault(f => f.Id == Entry.EntryId);
                            if (aac != null)
                            {
                                aac.Comment = e_Edit.Text;
                            }
                            // The entry's text is updated as well, so OnCommentSaved shows the
                            // edited comment.
                            Entry.EntryContent = e_Edit.Text;
                            Device.BeginInvokeOnMainThread(OnCommentSaved);
                        });
                    }
                };
            }
        }
        #endregion
    }
}
