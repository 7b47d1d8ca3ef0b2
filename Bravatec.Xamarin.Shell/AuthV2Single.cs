/*
 * Builds the activity feed of an authorisation page and opens the files linked from it or from the
 * resource list. DrawActivity turns l_AuthActivities into one grid per entry in sl_Activity. It
 * adds edit and delete gestures to the current user's own comments, and a tap on evidence entries
 * that requests a storage URL. That request finishes in GetAzureStorageUrlCompleted, which reads
 * the shared EvidenceType flag to pass the URL to OpenItem (link taken from gl_Clicked) or
 * OpenBookshelfItem (resource taken from r_ClickedResource). Both openers record the item in
 * dataManager.l_ResourceIdsViewed and can move the status badge from "Not Started" to "Started"
 * before showing the file in an in-app page or passing it to the platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ImageCircle.Forms.Plugin.Abstractions;
using FFImageLoading.Svg.Forms;
using Plugin.FilePicker.Abstractions;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthV2Single : MenuContainerPage
    {
        /// <summary>
        /// Clears sl_Activity and rebuilds it on every call, so calling it again after the list
        /// changes leaves no stale rows. Each entry gets a grid with three columns and two equal
        /// rows. The columns are 50 units for the initials, a star column for heading and content,
        /// and 75 units for the date and icons. A third row is added only for white-backed entries,
        /// to hold a divider.
        /// </summary>
        void DrawActivity()
        {
            // Any recorded activity means the authorisation has begun, so the badge leaves "Not
            // Started". Because the check compares the exact text, any other status text is left
            // as it is.
            if (lbl_Status.Text == "Not Started" && l_AuthActivities.Count > 0)
            {
                lbl_Status.Text = "Started";
                lbl_Status.TextColor = Color.FromHex("B5B5B5");
                bv_Inner.Color = Color.FromHex("FFFFFF");
                bv_Outer.Color = Color.FromHex("B5B5B5");
            }

            sl_Activity.Children.Clear();
            // The sorted list is assigned back to the field, so later readers of l_AuthActivities
            // also see newest-first order. OrderByDescending is stable, so entries with equal
            // dates keep their relative order.
            l_AuthActivities = l_AuthActivities.OrderByDescending(t => t.EntryDate).ToList();

            // The activity section is hidden when the list is empty; the stack is still cleared
            // above, so it ends up empty and invisible.
            if (l_AuthActivities.Count > 0)
            {
                g_Activity.IsVisible = true;
            }
            else
            {
                g_Activity.IsVisible = false;
            }

            foreach (var Entry in l_AuthActivities)
            {
                // RowSpacing 0 keeps the heading row and the content row flush. Padding 5 insets
                // everything from the background box, which spans all cells.
                Grid td = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                    Margin = 0,
                    Padding = 5
                };
                td.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                td.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                td.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });
                td.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                td.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                //What is shown behind the entry - reference colour
                td.Children.Add(new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = Entry.BGColour,
                    CornerRadius = 2

                }, 0, 3, 0, 2);

                //Entry Date Stamp
                td.Children.Add(new Label
                {
                    Text = Entry.EntryDate.ToString("dd MMM yy\nHH:mm"),
                    TextColor = Color.Gray,
                    Margin = new Thickness(5, 0),
                    FontFamily = dataManager.Options.TextFamily,
                    FontSize = dataManager.Options.SmallTextSize,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center
                }, 2, 3, 0, 1);

                //Draw the initials of the person who entered
                if (Entry.Type != EntryType.Status)
                {
                    // Status entries get no initials badge. Every other type gets a rounded box in
                    // column 0, row 0, behind the initials.
                    td.Children.Add(new BoxView
                    {
                        BackgroundColor = Color.FromHex("C9005C"),
                        CornerRadius = 20,
                        Margin = 5,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }, 0, 1, 0, 1);

                    // Added without coordinates, so Grid places this label at column 0, row 0, on
                    // top of the box added just before it. Swapping the two adds would hide the
                    // initials.
                    td.Children.Add(new Label
                    {
                        Text = Entry.EntryInitials,
                        BackgroundColor = Color.Transparent,
                        TextColor = Color.White,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    });
                }

                //Entry heading
                var label = new Label()
                {
                    Text = Entry.EntryHeading,
                    TextColor = Entry.HeaderColour,
                    FontFamily = dataManager.Options.TextFamilyBold,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = dataManager.Options.PrimaryTextSize
                };
                // The heading label is kept in a variable because the " - New Comment!" suffix may
                // be appended to it further down.
                td.Children.Add(label, 1, 2, 0, 1);

                // Only comment entries put text in row 1. Evidence entries fill row 1 with the
                // resource tile instead, and status entries leave it empty.
                if (Entry.Type == EntryType.Comment)
                {
                    //Entry Content
                    td.Children.Add(new Label()
                    {
                        Text = Entry.EntryContent,
                        ClassId = "EntryContent",
                        TextColor = dataManager.Options.DarkText,
                        FontFamily = dataManager.Options.TextFamily,
                        VerticalTextAlignment = TextAlignment.Start,
                        FontSize = dataManager.Options.PrimaryTextSize
                    }, 1, 2, 1, 2);

                    //Comment editing is only possible for own comments that are not new and unauthorised
                    if (Entry.Create_Id == dataManager.MultiUser.MultiUserId)
                    {
                        // A new post by the current user gets the suffix and no icons. The edit
                        // and delete icons appear only on older own comments, and only while the
                        // current assignment has no AuthorisedDate.
                        if (Entry.NewPost)
                        {
                            label.Text += " - New Comment!";
                        }

                        else if (!currentAuthAssign.AuthorisedDate.HasValue)
                        {

                            CachedImageExtended editComment = new CachedImageExtended()
                            {
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EditIconBlack.png"),
                                DownsampleToViewSize = true,
                                HeightRequest = 30,
                                WidthRequest = 30,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Aspect = Aspect.AspectFit,
                                Margin = new Thickness(0, 0, 0, 5),
                                ClassId = "edit",
                                AutomationId = "ath_EditCommentBtn"
                            };
                            // The edit and delete icons both go in column 2, row 1. Their Start
                            // and End horizontal options keep them at opposite sides of the
                            // 75-unit column.
                            td.Children.Add(editComment, 2, 1);
                            editComment.GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = new Command(async () =>
                                {
                                    // The options are passed upper-cased so the returned text
                                    // matches the case labels below. ContinueWith may run the
                                    // continuation off the UI thread, so DeleteComment and
                                    // EditComment are posted back with BeginInvokeOnMainThread.
                                    await DisplayActionSheet("Edit comment", "Cancel", null, "Delete Comment".ToUpper(), "Edit Comment".ToUpper()).ContinueWith(
                                        (choice) =>
                                        {
                                            try
                                            {
                                                switch (choice.Result)
                                                {
                                                    // A dismissed sheet returns null. Null, "CANCEL" and
                                                    // any text matching no label all end with no action.
                                                    case null:
                                                    case "CANCEL":
                                                        break;
                                                    case "DELETE COMMENT":
                                                    {
                                                        Device.BeginInvokeOnMainThread(() => DeleteComment(Entry));
                                                        break;
                                                    }
                                                    case "EDIT COMMENT":
                                                    {
                                                        // The comment is edited in place, in this entry's grid.
                                                        Device.BeginInvokeOnMainThread(() => EditComment(Entry, editComment));
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // An exception from reading choice.Result or from
                                                // posting the call is written to the console only;
                                                // the user sees nothing.
                                                Console.WriteLine(e);

                                            }

                                        });

                                })
                            });

                            CachedImageExtended deleteComment = new CachedImageExtended()
                            {
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.delete_dark.png"),
                                DownsampleToViewSize = true,
                                HeightRequest = 30,
                                WidthRequest = 30,
                                HorizontalOptions = LayoutOptions.End,
                                VerticalOptions = LayoutOptions.Center,
                                Aspect = Aspect.AspectFit,
                                Margin = new Thickness(0, 0, 0, 5),
                                ClassId = "delete",
                                AutomationId = "ath_DeleteCommentBtn"
                            };
                            td.Children.Add(deleteComment, 2, 1);
                            // Tapping this icon deletes the comment, as the action sheet's delete
                            // option does.
                            deleteComment.GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = new Command(() =>
                                {
                                    // Unlike the edit icon, this tap calls DeleteComment straight
                                    // away, with no action sheet and no hop to the main thread.
                                    DeleteComment(Entry);
                                })

                            });

                        }
                    }
                }

                //Entry Resource
                if (Entry.Type == EntryType.Evidence)
                {
                    // The evidence tile is a white grid 100 units high, with an 80-unit icon
                    // column and a star column for the file name. The tint box and the icon below
                    // are added without coordinates, so both sit in column 0.
                    Grid grd_ResourceBackground = new Grid()
                    {
                        BackgroundColor = Color.White,
                        Margin = new Thickness(3),
                        AutomationId = "ath_OpenEvidence"
                    };
                    grd_ResourceBackground.RowDefinitions.Add(new RowDefinition
                        { Height = new GridLength(100) });
                    grd_ResourceBackground.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                    grd_ResourceBackground.ColumnDefinitions.Add(new ColumnDefinition
                        { Width = new GridLength(1, GridUnitType.Star) });

                    grd_ResourceBackground.Children.Add(new BoxView()
                    {
                        Color = Color.FromHex("F2F2F9"),
                        Margin = 5,
                        CornerRadius = 2
                    });

                    // The icon name comes from ResourceIcon applied to the file extension. For
                    // "report.pdf", LastIndexOf('.') is 6 and Substring(6) gives ".pdf". With no
                    // dot, LastIndexOf gives -1, Math.Max turns it into 0, and the whole name is
                    // passed.
                    grd_ResourceBackground.Children.Add(new SvgCachedImage
                    {
                        Source = SvgImageSource.FromResource(
                            "Bravatec.Xamarin.Shell.Images." +
                            ResourceIcon(Entry.EntryContent.Substring(Math.Max(0, Entry.EntryContent.LastIndexOf('.')))) + ".svg",
                            null),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(5, 5),
                        DownsampleToViewSize = true,
                        HeightRequest = 25,
                        WidthRequest = 25
                    });

                    grd_ResourceBackground.Children.Add(new Label
                    {
                        Text = Entry.EntryContent,
                        TextColor = dataManager.Options.DarkText,
                        FontSize = dataManager.Options.SecondaryTextSize,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontFamily = dataManager.Options.TextFamily
                    }, 1, 0);
                    // The tap stores what to open in shared fields before starting the request,
                    // because the completion callback reads EvidenceType and gl_Clicked instead of
                    // receiving them. If another tap changes those fields before the reply
                    // arrives, the later values decide what gets opened.
                    grd_ResourceBackground.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            EvidenceType = true;
                            // Link_Description holds only the extension, computed the same way as
                            // for the icon. OpenItem uses it as both the page title and the key
                            // that picks the viewer.
                            gl_Clicked = new GenericLink()
                            {
                                Link_Id = (int)Entry.EntryId,
                                Link_Description = Entry.EntryContent.Substring(
                                    Math.Max(0, Entry.EntryContent.LastIndexOf('.')))
                            };
                            // The call returns at once; the URL arrives later in
                            // GetAzureStorageUrlCompleted, which receives the IAsyncResult.
                            dataManager.DataAccess.GetObjectAsync("AzureActivityLogStorageURL",
                                "GetAzureActivityLogStorageURL",
                                new List<Param>
                                {
                                    new Param("activityId", Entry.EntryId),
                                    new Param("sessionId", dataManager.SessionId),
                                    new Param("iden", dataManager.Iden),
                                    new Param("emulate", dataManager.BestFitEmulation)
                                },
                                GetAzureStorageUrlCompleted
                            );
                        })
                    });
                    // The tile spans the middle and right columns of row 1, under both the heading
                    // and the date.
                    td.Children.Add(grd_ResourceBackground, 1, 3, 1, 2);
                }

                // Only entries whose BGColour equals white get the extra row. That row holds a
                // 1-unit grey divider spanning all three columns at the bottom of the entry.
                if (Entry.BGColour == Color.White)
                {
                    td.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    td.Children.Add(new BoxView()
                    {
                        HeightRequest = 1,
                        BackgroundColor = Color.LightGray,
                        Margin = new Thickness(0, 10, 0, 0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End
                    }, 0, 3, 2, 3);
                }

                // Rows are appended in sorted order, so the newest entry is at the top of the
                // stack.
                sl_Activity.Children.Add(td);
            }
        }

        /// <summary>
        /// Callback for the storage URL request; it may run off the UI thread. A failure reading
        /// the reply goes to GenericFaultHandling and nothing is opened. A failure while opening is
        /// caught on the main thread and shown as a download-failed alert.
        /// </summary>
        void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                string s_Url = dataManager.DataAccess.GetObject<StringResult>(result).Value;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // EvidenceType picks the opener. When true, gl_Clicked supplies the id and
                        // extension. Otherwise r_ClickedResource supplies them and must be
                        // non-null here, or the alert below is shown.
                        if (EvidenceType)
                        {
                            OpenItem(Convert.ToInt32(gl_Clicked.Link_Id), s_Url, gl_Clicked.Link_Description);
                        }
                        else
                        {
                            OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), s_Url,
                                r_ClickedResource.Description);
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception itself is discarded; only the alert reports the failure.
                        _ = e;
                        await DisplayAlert("Oops", "File has failed to download. Please wait and try again or contact uploader", "OK");
                    }
                });
            }
            catch (Exception ex)
            {
                dataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Opens an evidence file. Description is the extension taken from gl_Clicked, so it
        /// decides the viewer. The first view of a DocumentId is recorded only in the local list,
        /// with no server call, and can start the status badge.
        /// </summary>
        void OpenItem(Int32 DocumentId, String Url, String Description)
        {

            // The Count check keeps l_ResourceIdsViewed to one entry per id, so reopening a
            // document changes nothing here.
            if (dataManager.l_ResourceIdsViewed.Count(c => c.ResourceId == DocumentId) == 0)
            {
                dataManager.l_ResourceIdsViewed.Add(new GetMultiUserResourcesViewedResult()
                {
                    ResourceId = DocumentId
                });

                if (lbl_Status.Text == "Not Started")
                {
                    lbl_Status.Text = "Started";
                    lbl_Status.TextColor = Color.FromHex("B5B5B5");
                    bv_Inner.Color = Color.FromHex("FFFFFF");
                    bv_Outer.Color = Color.FromHex("B5B5B5");
                }
            }

            // The match is exact and case-sensitive, so only ".png" and ".jpg" get the image page.
            // ".jpeg" or ".PNG" fall to the later branches.
            if (new[] { ".png", ".jpg" }.Contains(Description))
            {
                ContentPage photoPage = new ContentPage() { Title = Description, BackgroundColor = dataManager.Options.PageBackground };
                Bravatec.Xamarin.Forms.CustomWKWebView webview = new Bravatec.Xamarin.Forms.CustomWKWebView() { BackgroundColor = dataManager.Options.PageBackground };

                // PushAsync is not awaited, and the page's content is assigned after the push
                // while navigation is under way.
                Navigation.PushAsync(photoPage);

                // The image is wrapped in HTML that scales it to the full page width on a white
                // background, instead of loading the URL directly into the view.
                string s_Html =
                    "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" +
                    HelperMethods.GetUrl(Url) + "\" /></div></body></html>";
                webview.Source = new HtmlWebViewSource { Html = s_Html };

                photoPage.Content = webview;
            }
            else if (Device.RuntimePlatform == "Android" &&
                     !new[] { ".mov", ".wmv", ".mp4" }.Contains(Description))
            {
                // On Android, anything that is not an image or a .mov, .wmv or .mp4 file is handed
                // to the system by its raw Url. Videos, and every non-image on other platforms, go
                // to the in-app WebView below, which loads HelperMethods.GetUrl(Url).
                Device.OpenUri(new Uri(Url));
            }
            else
            {
                ContentPage fileCP = new ContentPage() { Title = Description, BackgroundColor = dataManager.Options.PageBackground };
                WebView fileWebView = new WebView() { BackgroundColor = dataManager.Options.PageBackground };

                fileCP.Content = fileWebView;

                Navigation.PushAsync(fileCP);

                fileWebView.Source = HelperMethods.GetUrl(Url);
            }
        }

        /// <summary>
        /// Opens a bookshelf resource, choosing the viewer from r_ClickedResource.ResourceType, so
        /// that field must describe the same resource as ResourceId. In employee view the view is
        /// also reported to the server and recorded locally. After opening, b_AllResourcesViewed is
        /// recomputed and the resource's row in sl_Resources may get a tick.
        /// </summary>
        void OpenBookshelfItem(Int32 ResourceId, String Url, String Description)
        {

            //Mark document as viewed
            if (b_EmployeeView)
            {

                // The server call runs in the background with dataManager's completion handler.
                // The local list update below does not wait for its reply.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "MarkResourceViewed",
                    new List<Param>
                    {
                        new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                        new Param("ResourceId", ResourceId)
                    },
                    dataManager.MarkResourceViewedCompleted
                );

                if (dataManager.l_ResourceIdsViewed.Count(c => c.ResourceId == ResourceId) == 0)
                {
                    dataManager.l_ResourceIdsViewed.Add(new GetMultiUserResourcesViewedResult()
                    {
                        ResourceId = ResourceId
                    });

                    if (lbl_Status.Text == "Not Started")
                    {
                        lbl_Status.Text = "Started";
                        lbl_Status.TextColor = Color.FromHex("B5B5B5");
                        bv_Inner.Color = Color.FromHex("FFFFFF");
                        bv_Outer.Color = Color.FromHex("B5B5B5");
                    }
                }
            }

            // Images get the HTML page on every platform. On Android, non-video resources are
            // split by file type. Everything else, meaning all non-Android non-images plus Android
            // videos, goes to the final else.
            if (r_ClickedResource.ResourceType == "Image")
            {
                ContentPage photoPage = new ContentPage() { Title = Description, BackgroundColor = dataManager.Options.PageBackground };
                Bravatec.Xamarin.Forms.CustomWKWebView webview = new Bravatec.Xamarin.Forms.CustomWKWebView() { BackgroundColor = dataManager.Options.PageBackground };

                Navigation.PushAsync(photoPage);

                string s_Html =
                    "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" +
                    HelperMethods.GetUrl(Url) + "\" /></div></body></html>";
                webview.Source = new HtmlWebViewSource { Html = s_Html };

                photoPage.Content = webview;

            }
            else if (Device.RuntimePlatform == "Android" && r_ClickedResource.ResourceType != "Video")
            {
                // PDF detection here uses the URL through FileTypeExtentions.GetFileType, not the
                // ResourceType text.
                FileType Type = FileTypeExtentions.GetFileType(Url);
                if (Type == FileType.Pdf)
                {
                    IDevice device = DependencyService.Get<IDevice>();

                    // When no IDevice implementation is registered, the PDF falls back to
                    // Device.OpenUri with the raw Url.
                    if (device != null)
                    {
                        // On an old API level, the document is passed to IDevice.IntentDocument
                        // only when storage permission is already granted. The check is posted to
                        // the main thread because it awaits and may show an alert. Any other
                        // status shows the settings alert; permission is not requested here.
                        if (device.OldAPILevel())
                        {
                            try
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    PermissionStatus status;

                                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(
                                        Permission.Storage);

                                    if (status == PermissionStatus.Granted)

                                    {
                                        DependencyService.Get<IDevice>()
                                            .IntentDocument(ResourceId, Url, IntentHandler,
                                                r_ClickedResource.ResourceType);
                                    }

                                    else
                                    {
                                        await DisplayAlert("Allow Access",
                                            "Go to Settings and allow access to Storage permission in order to download files",
                                            "OK");
                                    }
                                });
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Newer API levels open the link in a page after encoding non-ASCII
                            // characters and replacing spaces. For example, "my file.pdf" becomes
                            // "my%20file.pdf".
                            HelperMethods.OpenLinkInNewPage(
                                Url.EncodeNonAsciiCharacters().Replace(" ", "%20"));
                        }
                    }
                    else
                    {
                        Device.OpenUri(new Uri(Url));
                    }
                }
                else
                {
                    Device.OpenUri(new Uri(Url));
                }
            }
            else
            {
                ContentPage fileCP = new ContentPage() { Title = Description, BackgroundColor = dataManager.Options.PageBackground };

                // The only Android resources reaching this branch are of type "Video". They go to
                // the system launcher with GetUrl applied, and fileCP is not shown.
                if (Device.RuntimePlatform == "Android")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Launcher.TryOpenAsync(new Uri(HelperMethods.GetUrl(Url)));
                    });
                }
                else if (Device.RuntimePlatform != "Android" && r_ClickedResource.ResourceType.ToLower().Contains("pdf"))
                {
                    // Non-Android resources whose type contains "pdf", in any letter case, open
                    // externally with the same encoding as the newer-API Android path.
                    var newUrl = Url.EncodeNonAsciiCharacters();
                    newUrl = newUrl.Replace(" ", "%20");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Launcher.TryOpenAsync(new Uri(newUrl));
                    });
                }
                else
                {
                    // All remaining non-Android resources open in an in-app WebView page. This is
                    // the only branch that shows fileCP.
                    WebView fileWebView = new WebView() { BackgroundColor = dataManager.Options.PageBackground };
                    fileCP.Content = fileWebView;

                    Navigation.PushAsync(fileCP);

                    fileWebView.Source = HelperMethods.GetUrl(Url);
                }
            }

            //Handle needing to view all resources
            b_AllResourcesViewed =
                dataManager.l_ResourceIdsViewed
                    .Where(t => t.ResourceId.In(l_ResourcesConfig.Select(s => s.ResourceId).ToArray()))
                    .Count() == l_ResourcesConfig.Count;

            // b_AllResourcesViewed above counts viewed entries whose id is among the
            // l_ResourcesConfig ids and compares that count with the config count. With three
            // configured resources and two of their ids viewed, 2 is not 3, so it is false. Unique
            // adds keep each id counted once. The lookup here finds the resource row whose ClassId
            // is the resource id as a string.
            Grid resourceGrid = sl_Resources.Children.FirstOrDefault(t => (t is Grid && (t.ClassId == r_ClickedResource.ResourceId.ToString()))) as Grid;
            // A white background doubles as the viewed marker. Once it is set, later opens skip
            // this block, so the tick in column 2, row 0 is added at most once.
            if (b_EmployeeView && resourceGrid != null && resourceGrid.BackgroundColor != Color.White)
            {
                resourceGrid.BackgroundColor = Color.White;
                resourceGrid.Children.Add(new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Tick.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 5),
                    DownsampleToViewSize = true,
                    HeightRequest = 15,
                    WidthRequest = 15
                }, 2, 0);
            }
        }

        /// <summary>
        /// Reads the reply of a viewed-resource call only so that failures surface; the returned
        /// StringResult is not used. Exceptions are logged to App Center on a background task that
        /// is not awaited, so the caller is not blocked and the user sees nothing.
        /// </summary>
        public void MarkResourceViewedCompleted(IAsyncResult result)
        {
            try
            {
                StringResult retReply = dataManager.DataAccess.GetObject<StringResult>(result);

            }
            catch (Exception ex)
            {
                Task.Run(async () =>
                {
                    await DataManager.LogExceptionToAppCenter(ex);

                });
            }
        }

    }
}
