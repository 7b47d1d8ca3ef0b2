/*
 * Builds the detail page for one authorisation assignment, seen either by the assigned user or by
 * a manager looking at a staff member's item. The constructor first picks one of two views by
 * comparing the assignment's user id with the signed-in user. It stores the lists passed from the
 * parent page and turns the assignment's dates, not-applicable flag and evidence links into
 * activity entries. It then lays out a scrolling card with the title, status badge, authorise
 * checkbox, optional not-applicable checkbox, optional resources list and a hidden activity card.
 * Below that sits a fixed footer with the comment box and evidence upload panel when each applies.
 * The view flags and lists set early must be in place before the layout code reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Bravatec.Core;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;

using Plugin.DownloadManager.Abstractions;

using PCLStorage;
using Plugin.FilePicker;
using Plugin.Media;

using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthV2Single : MenuContainerPage
    {
        /// <summary>
        /// Builds the whole page in one pass. aav is the assignment shown. Parent supplies the
        /// evidence, descendant and configuration lists read below. l_drawn, l_Comments and
        /// l_depend are stored as given, so l_DependencyItems is null when l_depend is omitted.
        /// _ManagerOnly and _AuthorisedSinceCall are copied to fields and not read again here.
        /// </summary>
        public AuthV2Single(DataManager dm, AuthorisationAssignV2 aav, AuthsV2Main Parent, List<AuthorisationAssignV2> l_drawn, List<AuthorisationAssignComment> l_Comments, List<Generic_Dependency> l_depend = null, bool _ManagerOnly = false, bool _AuthorisedSinceCall = false)
            : base(false)
        {
            // Every collection field starts as an empty list. l_DependencyItems,
            // l_DrawnAuthorisationsList and l_AllComments are later overwritten with the caller's
            // lists, which are the same objects the caller holds, not copies.
            l_ResourcesConfig = new List<Resources>();
            l_AuthActivities = new List<AuthActivity>();
            
            l_ResourceIds = new List<int>();

            l_DependencyItems = new List<Generic_Dependency>();

            l_DrawnAuthorisationsList = new List<AuthorisationAssignV2>();
            l_AllComments = new List<AuthorisationAssignComment>();

            // Starts true and is set true again when no resources are configured; when resources
            // exist the constructor leaves it at this starting value.
            b_AllResourcesViewed = true;

            s_Comment = "";

            g_Activity = new Grid();
            // Created hidden. When the comment box is shown, it is placed in the same grid cell as
            // the comment entry so it appears over it.
            ai_CommentSaving = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Color.Black,
                IsVisible = false
            };

            _filesToRemoveOnAppearing = new List<IFile>();
            l_BytesToUpload = new List<byte>();
            
            // Chunk size of 1024 × 45 = 46,080 bytes, kept for the upload code; the constructor
            // itself does not use it.
            i_UploadChunkSize = 1024 * 45;

            dataManager = dm;
            currentAuthAssign = aav;


            // Exactly one of these two flags is true: manager view when the assignment belongs to
            // someone other than the signed-in user, employee view when it is their own. So an
            // "else if (b_ManagerView)" always matches once the employee test fails.
            b_ManagerView = aav.MultiUserId != dm.MultiUser.MultiUserId;
            b_EmployeeView = aav.MultiUserId == dm.MultiUser.MultiUserId;

            b_AuthorisedSinceCall = _AuthorisedSinceCall;

            l_AllComments = l_Comments;

            ParentPage = Parent;

            // MultiUser holds the name of the person the assignment belongs to. In manager view it
            // comes from the parent's descendant summaries, which must contain that user id;
            // FirstOrDefault returns null otherwise, and reading amur's properties then throws. In
            // employee view it is the signed-in user.
            if (b_ManagerView)
            {
                MultiUserAuthsSummary amur = ParentPage.l_Descendants.FirstOrDefault(u =>
                    u.MultiUserId == aav.MultiUserId);

                MultiUser = new AuthMU
                {
                    MultiUserId = amur.MultiUserId,
                    Firstname = amur.Firstname,
                    Surname = amur.Surname
                };
            } else
            {
                MultiUser = new AuthMU
                {
                    MultiUserId = dm.MultiUser.MultiUserId,
                    Firstname = dm.MultiUser.Firstname,
                    Surname = dm.MultiUser.Surname
                };
            }

            // The configuration row is picked by AltKey "1" for an admin and "2" for anyone else.
            // Upload stays off unless the parent enables it and a row exists. Then Value "1"
            // allows the employee view, "2" the manager view and "3" both. For example, Value "2"
            // seen by the assignee leaves b_UploadEvidence false.
            Generic_Configuration c = ParentPage.l_ResourceNeedUpload.FirstOrDefault(rcrnu => rcrnu.Parent_Id == aav.AuthorisationId && rcrnu.AltKey == (dm.MultiUser.Admin ? "1" : "2"));
            if (ParentPage.b_MultiUploadEvidence && c != null)
            {
                b_UploadEvidence = (b_EmployeeView && new string[] { "1", "3" }.Contains(c.Value)) || (b_ManagerView && new string[] { "2", "3" }.Contains(c.Value));
            }

            l_DependencyItems = l_depend;
            l_DrawnAuthorisationsList = l_drawn;
            // DependencyService.Get returns null when no ISettingsManager implementation is
            // registered on the platform.
            ism = DependencyService.Get<ISettingsManager>();

            ManagerOnly = _ManagerOnly;

            // The assignee's own authorisation is listed only when all of these hold: a
            // self-authorisation date exists, nobody or someone else recorded the final
            // authorisation, the item is not manager-only, and Allowcomments is anything but 4.
            // When AuthorisedById equals MultiUserId, this entry is left out.
            if (aav.SelfAuthDate != null && (!aav.AuthorisedById.HasValue || aav.MultiUserId != aav.AuthorisedById)) {
                if (!aav.Manager_Only)
                {
                    if (!aav.Allowcomments.HasValue || aav.Allowcomments.Value != 4)
                    {
                        // Null name parts become empty strings. A non-null part must have at least
                        // one character, or Substring(0, 1) throws. For Firstname "Ann" and
                        // Surname null, the name is "Ann " and the initials "A".
                        string sMod_Author_Desc = (MultiUser.Firstname != null ? MultiUser.Firstname : "") + " " + (MultiUser.Surname != null ? MultiUser.Surname : "");
                        string sMod_Author_Initials = (MultiUser.Firstname != null ? MultiUser.Firstname.Substring(0, 1) : "") + (MultiUser.Surname != null ? MultiUser.Surname.Substring(0, 1) : "");

                        l_AuthActivities.Add(new AuthActivity
                        {
                            EntryDate = (DateTime)aav.SelfAuthDate,
                            Type = EntryType.Authorisation,
                            EntryContent = aav.MultiUserId.ToString(),
                            BGColour = Color.FromHex("FFDCAD"),
                            HeaderColour = Color.FromHex("FF9508"),
                            EntryHeading = sMod_Author_Desc + " marked as authorised",
                            EntryInitials = sMod_Author_Initials,
                            EntryId = null
                        });
                    }
                }
            }

            // Added whenever AuthorisedDate is set, independent of the self-authorisation entry
            // above, so both entries can appear together.
            if (aav.AuthorisedDate != null)
            {
                string sActiveBadge = "";
                string sFullName = aav.Authoriser_Full_Name;
                decimal dActiveUserId = 0;

                // With Allowcomments equal to 4, the entry is credited to the assignee. The full
                // name comes from MultiUser, the badge takes the first letters with a space
                // between (Ann Lee gives "A L"), and the content is the assignee's id. These
                // indexers need both name parts to be non-null and non-empty.
                if (aav.Allowcomments != null && aav.Allowcomments == 4)
                {
                    sFullName = MultiUser.Firstname + " " + MultiUser.Surname;
                    sActiveBadge = MultiUser.Firstname[0] + " " + MultiUser.Surname[0];
                    dActiveUserId = aav.MultiUserId;
                }
                else
                {
                    // Initials come from each space-separated word of the authoriser's name. For
                    // example, "jane van doe" gives "JVD". Empty words from a double, leading or
                    // trailing space are skipped.
                    string[] words = aav.Authoriser_Full_Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string word in words)
                        sActiveBadge = sActiveBadge + word[0].ToString().ToUpper();

                    // A missing AuthorisedById becomes 0, so the entry content then reads "0".
                    dActiveUserId = aav.AuthorisedById == null ? 0 : (decimal)aav.AuthorisedById;
                }

                    l_AuthActivities.Add(new AuthActivity
                {
                    EntryDate = (DateTime)aav.AuthorisedDate,
                    Type = EntryType.Authorisation,
                    EntryContent = dActiveUserId.ToString(),
                    BGColour = Color.FromHex("ADE3D0"),
                    HeaderColour = Color.FromHex("32B989"),
                    EntryHeading = sFullName + " marked as authorised",
                    EntryInitials = sActiveBadge,
                    EntryId = null
                });
            }

            // A not-applicable entry is added when NA is 1. Its heading carries no name. When
            // NADate is null it falls back to DateTime.Now, so the entry is dated at page
            // construction.
            if (aav.NA != null && aav.NA == 1)
            {
                string sMod_Author_Desc = (MultiUser.Firstname != null ? MultiUser.Firstname : "") + " " + (MultiUser.Surname != null ? MultiUser.Surname : "");
                string sMod_Author_Initials = (MultiUser.Firstname != null ? MultiUser.Firstname.Substring(0, 1) : "") + (MultiUser.Surname != null ? MultiUser.Surname.Substring(0, 1) : "");

                l_AuthActivities.Add(new AuthActivity
                {
                    EntryDate = (DateTime)(aav.NADate == null ? DateTime.Now : aav.NADate),
                    Type = EntryType.Authorisation,
                    EntryContent = aav.MultiUserId.ToString(),
                    BGColour = Color.FromHex("ECECF0"),
                    HeaderColour = Color.FromHex("3F3D56"),
                    EntryHeading = "Marked as not applicable",
                    EntryInitials = sMod_Author_Initials,
                    EntryId = null
                });
            }

            // Employee view reads the parent's own-evidence list and manager view the
            // staff-evidence list. Entries are built only when at least one link matches both this
            // assignment's id and the assignee's id.
            if (b_EmployeeView && ParentPage.l_UserAuthEvidence.Where(uae => uae.Assign_Id == aav.MultiUserAuthorisationAssignId && uae.Assigned_Id == aav.MultiUserId).Count() > 0)
            {
                foreach (GenericLink gl_Evidence in ParentPage.l_UserAuthEvidence.Where(uae => uae.Assign_Id == aav.MultiUserAuthorisationAssignId))
                {
                    string sCreated_Name = "";
                    string sCreated_Initials = "";

                    // Links the signed-in user created show their own name and initials. Any other
                    // creator shows as "Your manager" with empty initials. Both of the signed-in
                    // user's name parts must be non-empty for the [0] indexers.
                    if (gl_Evidence.Create_Id == dataManager.MultiUser.MultiUserId)
                    {
                        sCreated_Name = dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname;
                        sCreated_Initials = dataManager.MultiUser.Firstname[0].ToString() + dataManager.MultiUser.Surname[0].ToString();
                    } else
                    {
                        sCreated_Name = "Your manager";
                    }

                    l_AuthActivities.Add(new AuthActivity
                    {
                        EntryDate = gl_Evidence.Create_Date,
                        Type = EntryType.Evidence,
                        EntryContent = gl_Evidence.Link_Description,
                        BGColour = Color.FromHex("FAFAFB"),
                        HeaderColour = dataManager.Options.DarkText,
                        EntryHeading = sCreated_Name + " uploaded evidence",
                        EntryInitials = sCreated_Initials,
                        EntryId = gl_Evidence.Link_Id
                    });
                }
            } else
            {
                // Manager view names the creator in three tiers: the signed-in manager, then the
                // assignee from MultiUser, then "A manager" with empty initials. For example, a
                // link the assignee created shows their full name followed by " uploaded
                // evidence".
                if (b_ManagerView && ParentPage.l_StaffAuthEvidence.Where(uae => uae.Assign_Id == aav.MultiUserAuthorisationAssignId && uae.Assigned_Id == aav.MultiUserId).Count() > 0)
                {
                    foreach (GenericLink gl_Evidence in ParentPage.l_StaffAuthEvidence.Where(uae => uae.Assign_Id == aav.MultiUserAuthorisationAssignId))
                    {
                        string sCreated_Name = "";
                        string sCreated_Initials = "";

                        if (gl_Evidence.Create_Id == dataManager.MultiUser.MultiUserId)
                        {
                            sCreated_Name = dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname;
                            sCreated_Initials = dataManager.MultiUser.Firstname[0].ToString() + dataManager.MultiUser.Surname[0].ToString();
                        }
                        else if (gl_Evidence.Create_Id == currentAuthAssign.MultiUserId)
                        {
                            sCreated_Name = MultiUser.Firstname + " " + MultiUser.Surname;
                            sCreated_Initials = MultiUser.Firstname[0].ToString() + MultiUser.Surname[0].ToString();
                        } else
                        {
                            sCreated_Name = "A manager";
                        }

                        l_AuthActivities.Add(new AuthActivity
                        {
                            EntryDate = gl_Evidence.Create_Date,
                            Type = EntryType.Evidence,
                            EntryContent = gl_Evidence.Link_Description,
                            BGColour = Color.FromHex("FAFAFB"),
                            HeaderColour = dataManager.Options.DarkText,
                            EntryHeading = sCreated_Name + " uploaded evidence",
                            EntryInitials = sCreated_Initials,
                            EntryId = gl_Evidence.Link_Id
                        });
                    }
                }
            }

            // The scrolling body is a two-row grid. Row 0 holds the item card and row 1 the
            // activity card, and both rows size to their content.
            g_Main = new Grid
            {
                BackgroundColor = dm.Options.PageBackground
            };
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var colInnerSelfAuthComment = new Grid
            {
                Margin = new Thickness(10),
                BackgroundColor = Color.White
            };

            // This replaces the grid made earlier. The activity card is created hidden, and
            // nothing in this constructor makes it visible.
            g_Activity = new Grid
            {
                IsVisible = false,
                Margin = new Thickness(10),
                BackgroundColor = Color.White
            };

            g_Main.Children.Add(colInnerSelfAuthComment, 0, 0);
            g_Main.Children.Add(g_Activity, 0, 1);

            // The item card gets three rows here and two more after the authorise row is placed,
            // five in all: title, status badge, authorise row, resources heading and resources
            // list. The badge row is fixed at 40 units.
            colInnerSelfAuthComment.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            colInnerSelfAuthComment.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
            colInnerSelfAuthComment.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            lbl_Title = new Label
            {
                Text = StringExtentions.ConvertUnicode(aav.Description),
                FontSize = dataManager.Options.LargeTextSize,
                FontFamily = dm.Options.TextFamilyBold,
                Margin = new Thickness(20, 15),
                TextColor = Color.FromHex("3F3D56")
            };

            var colButtonLabel = new Grid
            {
                Margin = new Thickness(20, 0),
            };
            // One 140-wide column holds the badge. The gray 132×32 box, the white 130×30 box and
            // the label share one cell. Children added later draw on top, so the white box leaves
            // a thin gray outline and the label sits over both.
            colButtonLabel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140, GridUnitType.Absolute) });

            lbl_Status = new Label
            {
                Text = "Not Started",
                BackgroundColor = Color.Transparent,
                TextColor = Color.Gray,
                Margin = new Thickness(0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = dataManager.Options.PrimaryTextSize,
                FontFamily = dataManager.Options.TextFamily
            };

            bv_Outer = new BoxView
            {
                HeightRequest = 32,
                WidthRequest = 132,
                Color = Color.Gray,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0)
            };

            bv_Inner = new BoxView
            {
                HeightRequest = 30,
                WidthRequest = 130,
                Color = Color.White,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(2, 0)
            };

            colInnerSelfAuthComment.Children.Add(lbl_Title, 0, 0);

            colButtonLabel.Children.Add(bv_Outer, 0, 0);
            colButtonLabel.Children.Add(bv_Inner, 0, 0);
            colButtonLabel.Children.Add(lbl_Status, 0, 0);

            colInnerSelfAuthComment.Children.Add(colButtonLabel, 0, 1);

            var colSelfAuthSwitch = new Grid
            {
                Margin = new Thickness(20, 12, 10, 12),
                RowSpacing = 0
            };
            // Authorise row columns: 45 for the checkbox, 90 for its caption, and the remaining
            // width for the optional not-applicable control.
            colSelfAuthSwitch.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Absolute) });
            colSelfAuthSwitch.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
            colSelfAuthSwitch.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            colSelfAuthSwitch.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            colSelfAuthSwitch.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Spans columns 0 and 1 of row 0 (left 0, right 2, top 0, bottom 1), behind the
            // checkbox and caption. Its colour and the caption text both switch on whether
            // AuthorisedDate is set.
            colSelfAuthSwitch.Children.Add(new BoxView
            {
                Color = currentAuthAssign.AuthorisedDate != null ? Color.FromHex("00A96C") : Color.FromHex("3F3D56"),
                ClassId = "Background",
                CornerRadius = 5
            }, 0, 2, 0, 1);

            // Always starts unchecked, even for an authorised item. ClassId carries the
            // AuthorisationAssignId as text.
            sw_SelfAuth = new Checkbox
            {
                ClassId = aav.AuthorisationAssignId.ToString(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 36,
                HeightRequest = 36,
                IsChecked = false,
                AutomationId = "ath_AuthCheckBox"
            };

            // Because exactly one view flag is set, one handler is always attached:
            // SelfAuthToggled for the assignee, ManagerAuthToggled for a manager.
            if (b_EmployeeView)
                sw_SelfAuth.OnCheckChanged += SelfAuthToggled;
            else if (b_ManagerView)
                sw_SelfAuth.OnCheckChanged += ManagerAuthToggled;

            // Added without a position, so it lands in row 0, column 0. It is added before the
            // checkbox, so this 24-unit white square sits behind the 36-unit checkbox.
            colSelfAuthSwitch.Children.Add(new BoxView
            {
                Color = Color.White,
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            });

            colSelfAuthSwitch.Children.Add(sw_SelfAuth);            

            colSelfAuthSwitch.Children.Add(new FontLabel
            {
                Text = currentAuthAssign.AuthorisedDate != null ? "Authorised" : "Authorise",
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                FontFamily = dataManager.Options.TextFamilyBold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(2, 0, 0, 0),
                FontSize = dataManager.Options.PrimaryTextSize
            }, 1, 0);
            
            // Needs ShowNAOption equal to 1 and a viewer on the side that owns the item: the
            // assignee for ordinary items, a manager for manager-only items. A manager viewing an
            // ordinary item gets no NA control, and sw_NAAuth stays unassigned.
            if (aav.ShowNAOption.HasValue && aav.ShowNAOption.Value == 1)
            {
                if ((b_EmployeeView && !currentAuthAssign.Manager_Only) || (b_ManagerView && currentAuthAssign.Manager_Only)) {
                    var colNAAuth = new Grid
                    {
                        RowSpacing = 0
                    };
                    colNAAuth.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Absolute) });
                    colNAAuth.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    sw_NAAuth = new Checkbox
                    {
                        ClassId = aav.AuthorisationAssignId.ToString(),
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 35,
                        IsChecked = false,
                        AutomationId = "ath_NACheckBox"
                    };
                    // The initial state mirrors NA == 1. It is set before NAToggled is attached,
                    // so this assignment cannot reach that handler.
                    sw_NAAuth.IsChecked = aav.NA != null && aav.NA == 1;

                    // Once the item is authorised the NA checkbox is locked, except when
                    // Allowcomments is 4, where it stays enabled.
                    if (currentAuthAssign.AuthorisedDate != null)
                    {
                        if (!aav.Allowcomments.HasValue || aav.Allowcomments.Value != 4)
                        {
                            sw_NAAuth.IsEnabled = false;
                        }
                    }
                    sw_NAAuth.OnCheckChanged += NAToggled;

                    colNAAuth.Children.Add(sw_NAAuth, 0, 0);
                    colNAAuth.Children.Add(new FontLabel { Text = "Not Applicable", TextColor = Color.FromHex("3F3D56"), BackgroundColor = Color.Transparent, FontFamily = dataManager.Options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = dataManager.Options.PrimaryTextSize, Margin = new Thickness(2, 0, 0, 0) }, 1, 0);
                    // The NA control takes the star-width third column of the authorise row.
                    colSelfAuthSwitch.Children.Add(colNAAuth, 2, 0);
                }
            }

            colInnerSelfAuthComment.Children.Add(colSelfAuthSwitch, 0, 2);

            // Rows 3 and 4 hold the resources heading and list, added after the authorise row has
            // gone into row 2.
            colInnerSelfAuthComment.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            colInnerSelfAuthComment.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            
            // This one-unit divider shares row 2 with the authorise row and aligns to its bottom
            // edge.
            colInnerSelfAuthComment.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Color = Color.FromHex("E5E5E5")
            }, 0, 2);

            // Shown only when the parent enables resources. Otherwise rows 3 and 4 stay empty and
            // the status is computed straight away.
            if (ParentPage.b_MultiViewResource)
            {
                colInnerSelfAuthComment.Children.Add(new Label
                {
                    Text = "Resources",
                    FontSize = dataManager.Options.LargeTextSize,
                    FontFamily = dm.Options.TextFamilyBold,
                    Margin = new Thickness(10, 20),
                    TextColor = dm.Options.DarkText
                }, 0, 3);
                sl_Resources = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };
                colInnerSelfAuthComment.Children.Add(sl_Resources, 0, 4);

                // The resource ids come from this item's configuration, keyed the same way as the
                // upload setting: "1" for an admin and "2" otherwise. Int32.Parse throws if a
                // configured value is not an integer.
                l_ResourceIds = dataManager.l_MultiAuthResourceConfig.Where(ac => ac.Parent_Id == aav.AuthorisationId && ac.Key == (dm.MultiUser.Admin ? "1" : "2")).Select(s => Int32.Parse(s.Value)).ToList();
                i_ResourceCount = l_ResourceIds.Count;

                // With ids present, the column headings go in and a request is sent for only the
                // first id. GetResourcesCompleted receives the answer, and changeStatus is not
                // called on this path.
                if (i_ResourceCount > 0)
                {
                    // A 40-high heading row with a 50-wide Type column and a star-width Name
                    // column.
                    var colColumnHeadings = new Grid
                    {
                        HeightRequest = 40
                    };
                    colColumnHeadings.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                    colColumnHeadings.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    colColumnHeadings.Children.Add(new FontLabel
                    {
                        Text = "Type",
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = dataManager.Options.PrimaryTextSize,
                        FontFamily = dm.Options.TextFamilyBold,
                        TextColor = dm.Options.DarkGrey
                    }, 0, 0);

                    colColumnHeadings.Children.Add(new FontLabel
                    {
                        Text = "Name",
                        Margin = new Thickness(6, 0),
                        FontSize = dataManager.Options.PrimaryTextSize,
                        FontFamily = dm.Options.TextFamilyBold,
                        TextColor = dm.Options.DarkGrey
                    }, 1, 0);

                    sl_Resources.Children.Add(colColumnHeadings);

                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetResourceById", new List<Param>() { new Param("ResourceId", l_ResourceIds.First()) }, this.GetResourcesCompleted);
                } else
                {
                    // With no configured resources nothing is left to view, so the flag is true
                    // and the status is set at once.
                    b_AllResourcesViewed = true;

                    sl_Resources.Children.Add(new Label
                    {
                        Text = "No Related Resources",
                        FontSize = dataManager.Options.SecondaryTextSize,
                        FontFamily = dataManager.Options.TextFamily,
                        TextColor = dataManager.Options.DarkGrey,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 10)
                    });

                    changeStatus(currentAuthAssign);
                }
            }
            else
            {
                // changeStatus runs in the constructor on this path and on the no-resources path,
                // but not while a resource request is pending.
                changeStatus(currentAuthAssign);
            }

            // Activity card rows: the heading goes into row 0 (added without a position) and
            // sl_Activity into row 1.
            g_Activity.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Activity.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Activity.Children.Add(new Label
            {
                Text = "Activity",
                FontSize = dataManager.Options.LargeTextSize,
                FontFamily = dm.Options.TextFamilyBold,
                Margin = new Thickness(10, 20),
                TextColor = dm.Options.DarkText
            });
            sl_Activity = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 10
            };

            g_Activity.Children.Add(sl_Activity, 0, 1);

            // Visible only while the item has no AuthorisedDate. It starts with a gray divider,
            // then holds the comment panel and the evidence panel when each applies.
            var sl_CommentUploadHeading = new StackLayout
            {
                IsVisible = !currentAuthAssign.AuthorisedDate.HasValue
            };

            sl_CommentUploadHeading.Children.Add(new BoxView
            {
                HeightRequest = 1,
                Color = Color.Gray,
                VerticalOptions = LayoutOptions.Start
            });

            // Comment box from Allowcomments: 1 shows it in manager view, 2 in employee view, 3 in
            // both (always, since one flag is set). Null, 4, 99 and any other value hide it. For
            // example, an assignee opening an item with Allowcomments 1 gets no comment box.
            bool b_ShowCommentBox = false;

            if (aav.Allowcomments != null)
            {
                switch (aav.Allowcomments)
                {
                    case 99:
                        break;
                    case 1:
                        b_ShowCommentBox = b_ManagerView;
                        break;
                    case 2:
                        b_ShowCommentBox = b_EmployeeView;
                        break;
                    case 3:
                        b_ShowCommentBox = b_EmployeeView || b_ManagerView;
                        break;
                    default:
                        break;
                }
            }

            // Root grid. The star row holds the scrolling body and the auto row the footer, so the
            // footer keeps its own height at the bottom and the body takes the rest.
            var test = new Grid
            {
                BackgroundColor = Color.White
            };
            test.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            test.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            if (b_ShowCommentBox)
            {
                var col_CommentPanel = new Grid
                {
                    BackgroundColor = Color.White,
                    Margin = new Thickness(5, 5, 5, 5)
                };
                // The entry takes the star column and the button a fixed 100-wide column on the
                // right.
                col_CommentPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                col_CommentPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });

                e_PostComment = new Entry
                {
                    Placeholder = "Type Comment...",
                    FontSize = 16,
                    BackgroundColor = Color.White,
                    PlaceholderColor = Color.Gray,
                    TextColor = dataManager.Options.DarkText,
                    AutomationId = "ath_TypeCommentEntry"
                };

                col_CommentPanel.Children.Add(e_PostComment, 0, 0);
                // Shares the entry's cell and draws over it because it is added second.
                col_CommentPanel.Children.Add(ai_CommentSaving, 0, 0);

                var btn_PostComment = new Button
                {
                    Text = "Comment",
                    BackgroundColor = dataManager.Options.Primary,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    CornerRadius = 4,
                    Margin = new Thickness(0, 2),
                    AutomationId = "ath_PostCommentBtn"
                };
                // Clicking runs btn_PostCommentViewed. The same Entry instance stored in
                // e_PostComment is passed to SetupCommentSaving.
                btn_PostComment.Clicked += btn_PostCommentViewed;
                SetupCommentSaving(e_PostComment);

                col_CommentPanel.Children.Add(btn_PostComment, 1, 0);

                sl_CommentUploadHeading.Children.Add(col_CommentPanel);
            }

            // Exists only when b_UploadEvidence was set from the configuration. The whole panel,
            // not a button, is the tap target.
            if (b_UploadEvidence)
            {
                var colEvidencePanel = new Grid
                {
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 12),
                    AutomationId = "ath_UploadEvBtn"
                };
                colEvidencePanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                colEvidencePanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                colEvidencePanel.Children.Add(new SvgCachedImage
                {
                    Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_attach.svg"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 5),
                    DownsampleToViewSize = true,
                    HeightRequest = 25,
                    WidthRequest = 25
                });

                colEvidencePanel.Children.Add(new Label
                {
                    Text = "Upload Evidence",
                    TextColor = dm.Options.DarkText,
                    BackgroundColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = dataManager.Options.TextFamily,
                    FontSize = dataManager.Options.PrimaryTextSize
                }, 1, 0);

                sl_CommentUploadHeading.Children.Add(colEvidencePanel);

                // True when this view's evidence list has no link matching both this assignment
                // and the assignee. An assignee whose links all carry other ids therefore gets
                // true.
                if (b_EmployeeView)
                    b_EvidenceStillNeeded = ParentPage.l_UserAuthEvidence.Where(t => t.Assign_Id == aav.MultiUserAuthorisationAssignId && t.Assigned_Id == aav.MultiUserId).Count() == 0;
                else if (b_ManagerView)
                    b_EvidenceStillNeeded = ParentPage.l_StaffAuthEvidence.Where(t => t.Assign_Id == aav.MultiUserAuthorisationAssignId && t.Assigned_Id == aav.MultiUserId).Count() == 0;
                else
                    b_EvidenceStillNeeded = false;

                // Each tap builds a fresh action sheet. "Upload from device" is offered only where
                // the file picker is supported. The photo and video choices are always listed but
                // do nothing without an available camera.
                colEvidencePanel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        ActionSheetDialog asd = new ActionSheetDialog(dataManager.Options);
                        if (CrossFilePicker.IsSupported)
                        {
                            asd.AddItem("Upload from device", FilePicker_SelectFile);
                        }
                            

                        asd.AddItem("Take photo from camera", async () =>
                        {
                            if (CrossMedia.Current.IsCameraAvailable)
                            {
                                // Only reached with a camera present, so the alert in practice
                                // appears when taking photos is unsupported.
                                if(!CrossMedia.Current.IsTakePhotoSupported || !CrossMedia.Current.IsCameraAvailable)
                                {
                                    await DisplayAlert("No camera", "No Camera is avaialble", "OK");
                                    return;
                                }
                                // The photo is stored under the upload-relative directory with the
                                // fixed name "photo.jpg" at quality 100 and is not saved to the
                                // album.
                                var photoOptions = new Plugin.Media.Abstractions.StoreCameraMediaOptions
                                {
                                    SaveToAlbum = false,
                                    CompressionQuality = 100,
                                    Directory = dataManager.GetFileUploadRelativePath(),
                                    Name = $"photo.jpg"
                                };

                                Plugin.Media.Abstractions.MediaFile selectedMedia = await CrossMedia.Current.TakePhotoAsync(photoOptions);
                                if (selectedMedia != null && selectedMedia.Path != null)
                                {
                                    // The file lookup is not awaited; its continuation hands the
                                    // file to btn_UploadEvidenceViewed tagged as a camera item. If
                                    // the lookup faulted, reading file.Result throws an
                                    // AggregateException inside the continuation.
                                    FileSystem.Current.GetFileFromPathAsync(selectedMedia.Path).ContinueWith(delegate (Task<IFile> file)
                                    {
                                        if (file.Result != null)
                                        {
                                            btn_UploadEvidenceViewed(file.Result, AuthEvidenceType.camera);
                                        }
                                    });
                                }
                            }
                        });

                        asd.AddItem("Record a Video", async () =>
                        {
                            if (CrossMedia.Current.IsCameraAvailable)
                            {
                                // Same path as the photo, with the fixed name "video.mp4",
                                // CompressionQuality 90 and the video evidence type. It has no
                                // alert for unsupported recording.
                                var videoOptions = new Plugin.Media.Abstractions.StoreVideoOptions
                                {
                                    SaveToAlbum = false,
                                    CompressionQuality = 90,
                                    Directory = dataManager.GetFileUploadRelativePath(),
                                    Name = $"video.mp4"
                                };

                                Plugin.Media.Abstractions.MediaFile selectedMedia = await CrossMedia.Current.TakeVideoAsync(videoOptions);
                                if (selectedMedia != null && selectedMedia.Path != null)
                                {
                                    FileSystem.Current.GetFileFromPathAsync(selectedMedia.Path).ContinueWith(delegate (Task<IFile> file)
                                    {
                                        if (file.Result != null)
                                        {
                                            btn_UploadEvidenceViewed(file.Result, AuthEvidenceType.video);
                                        }
                                    });
                                }
                            }
                        });
                        // The sheet is shown over ParentPage rather than over this page.
                        asd.Show(ParentPage);
                    })
                });
            }

            // Runs after every control above has been created, including sl_Activity and, when
            // shown, e_PostComment.
            GetComments();

            // Only g_Main scrolls; the footer sits outside this ScrollView in the root grid's auto
            // row.
            var sv_Scroll = new ScrollView
            {
                Content = g_Main
            };

            test.Children.Add(sv_Scroll);

            test.Children.Add(sl_CommentUploadHeading, 0, 1);

            // Orientation Neither stops this outer view from scrolling, leaving scrolling to the
            // inner ScrollView around g_Main.
            ScrollView sv_txMain = new ScrollView
            {
                Content = test,
                Orientation = ScrollOrientation.Neither,
            };

            // Set last, once the full tree is built.
            base.Content = sv_txMain;
        }
    }
}
