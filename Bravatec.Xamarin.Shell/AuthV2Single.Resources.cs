/*
 * Builds the resource and activity parts of a single authorisation page, each feeding shared page
 * state. GetResourcesCompleted fetches resources one at a time through chained GetResourceById
 * callbacks, and refreshes the status through changeStatus after each result. Once the loaded
 * count reaches i_ResourceCount, it hands l_ResourcesConfig to DrawResources, which builds one
 * tappable row per resource using ResourceIcon. UploadEvidence and UploadEvidenceV2 let the user
 * pick photo, video or file evidence. GetComments turns the current assignment's unarchived
 * comments into entries in l_AuthActivities, which changeStatus also reads, then redraws the
 * activity list on the main thread.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Controllers;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AuthV2Single : MenuContainerPage
    {
        /// <summary>
        /// The checks run in a fixed order: NA equal to 1 wins over everything, then
        /// AuthorisedDate, then SelfAuthDate, then Started or Not Started. For example, an
        /// assignment with both AuthorisedDate and SelfAuthDate set shows "Authorised".
        /// </summary>
        void changeStatus(Bravatec.Xamarin.Forms.AuthorisationAssignV2 aav)
        {
            // NA must both have a value and equal 1; a null NA or any other value falls through to
            // the date checks.
            if (aav.NA.HasValue && aav.NA.Value == 1)
            {
                sw_SelfAuth.IsChecked = false;
                lbl_Status.Text = "Not Applicable";
                lbl_Status.TextColor = Color.FromHex("3F3D56");
                bv_Inner.Color = Color.FromHex("ECECF0");
                bv_Outer.Color = Color.FromHex("ECECF0");
            }
            else
            {
                if (aav.AuthorisedDate.HasValue)
                {
                    sw_SelfAuth.IsChecked = true;
                    lbl_Status.Text = "Authorised";
                    lbl_Status.TextColor = Color.FromHex("32B989");
                    bv_Inner.Color = Color.FromHex("ADE3D0");
                    bv_Outer.Color = Color.FromHex("ADE3D0");
                }
                else if (aav.SelfAuthDate.HasValue)
                {
                    // The switch is shown on here only when b_EmployeeView is true; otherwise it
                    // stays off while the manager's authorisation is pending.
                    sw_SelfAuth.IsChecked = b_EmployeeView;
                    lbl_Status.Text = "Awaiting Manager";
                    lbl_Status.TextColor = Color.FromHex("FF9508");
                    bv_Inner.Color = Color.FromHex("FFDCAD");
                    bv_Outer.Color = Color.FromHex("FFDCAD");
                }
                else
                {
                    // Gives "Not Started" only when no viewed entry matches a loaded resource id
                    // and l_AuthActivities is empty. Because this runs after each resource result,
                    // the label can move from Not Started to Started as l_ResourcesConfig grows.
                    if (dataManager.l_ResourceIdsViewed.Where(t => t.ResourceId.In(l_ResourcesConfig.Select(s => s.ResourceId).ToArray())).Count() == 0 && l_AuthActivities.Count == 0)
                    {
                        sw_SelfAuth.IsChecked = false;
                        lbl_Status.Text = "Not Started";
                        lbl_Status.TextColor = Color.FromHex("B5B5B5");
                        bv_Inner.Color = Color.FromHex("FFFFFF");
                        bv_Outer.Color = Color.FromHex("B5B5B5");
                    }
                    else
                    {
                        // Started and Not Started use the same colours and differ only in the
                        // label text.
                        sw_SelfAuth.IsChecked = false;
                        lbl_Status.Text = "Started";
                        lbl_Status.TextColor = Color.FromHex("B5B5B5");
                        bv_Inner.Color = Color.FromHex("FFFFFF");
                        bv_Outer.Color = Color.FromHex("B5B5B5");
                    }
                }
            }
        }
        async void UploadEvidence()
        {
            // While isUploading is true, the method returns before the action sheet is shown.
            if (isUploading)
            {
                return;
            }
            // Any result other than the three button texts, such as Cancel, matches no case, so
            // nothing happens.
            String action = await DisplayActionSheet("Attach", "Cancel", null, "Photos", "Videos", "Files");
            switch (action)
            {
                case "Photos":
                    {
                        await AttachPhotos();
                        break;
                    }
                case "Videos":
                    {
                        await AttachVideos();
                        break;
                    }
                case "Files":
                    {
                        // Only the Files choice checks storage permission here; Photos and Videos
                        // go straight to their attach methods.
                        var requiredPermission = Permission.Storage;
                        var st = await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);

                        // display rationale if required
                        if (st != PermissionStatus.Granted)
                        {
                            // The rationale notice is shown before the permission request, and
                            // only when the plugin reports that one is needed.
                            if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                            {
                                await DisplayAlert("Notice", "This app requires access to your storage. Please allow this permission in your settings.", "OK");
                            }
                            // request permission
                            await CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);
                            // Permission is checked again after the request, because the request
                            // may be declined.
                            if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
                            {

                                // The accept button returns true and opens the app settings.
                                // Either choice returns without attaching a file.
                                if (await this.DisplayAlert("Required Permission Not Approved", "In order to upload a document, you must first grant us the neccessary permissions", "OK", "Back"))
                                {
                                    CrossPermissions.Current.OpenAppSettings();
                                }
                                return;
                            }
                        }
                        // Platforms other than Android and iOS get no file picker, and the method
                        // simply ends.
                        if (Device.RuntimePlatform == "Android")
                        {
                            await AttachFileAndroid();
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            await AttachFileIOS();
                        }

                        break;
                    }
            }
        }

        async Task UploadEvidenceV2()
        {
            var action = await MediaController.GetFileUserActionAsync(dataManager, "Photos", "Videos", "Files");
            // The overlay text is changed only when a controller exists and the overlay is hidden,
            // so an overlay already showing keeps its current text.
            if (OverlayController != null && !OverlayController.IsOverlayVisible())
            {
                this.OverlayController.ChangeOverlayText("Uploading Evidence");
                this.OverlayController.ShowOverlay();

            }
            if (action != null)
            {
                // UploadFileApi is not awaited, so this method finishes once the call starts. On
                // this path the overlay shown above is left visible.
                UploadFileApi(action);
            }
            else
            {
                // A null action means there is nothing to upload, so the overlay is hidden again.
                OverlayController?.HideOverlay();
            }
            
        }

        /// <summary>
        /// Callback for one GetResourceById call; it issues the next call itself, so the resources
        /// are fetched strictly one after another.
        /// </summary>
        void GetResourcesCompleted(IAsyncResult result)
        {
            try
            {
                List<Bravatec.Xamarin.Forms.Resources> l_List = this.dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result);
                // A result without exactly one row adds nothing; its id is dropped from
                // l_ResourceIds and from the count still to fetch.
                if (l_List.Count == 1)
                {
                    // Copies the returned row field by field into a new Resources object held in
                    // l_ResourcesConfig.
                    l_ResourcesConfig.Add(new Bravatec.Xamarin.Forms.Resources
                    {
                        Active = l_List[0].Active,
                        AmendDate = l_List[0].AmendDate,
                        MultiId = l_List[0].MultiId,
                        ResourceType = l_List[0].ResourceType,
                        FileName = l_List[0].FileName,
                        DefaultMedia = l_List[0].DefaultMedia,
                        ThumbnailResourceId = l_List[0].ThumbnailResourceId,
                        Description = l_List[0].Description,
                        Category = l_List[0].Category,
                        ResourceCategoryId = l_List[0].ResourceCategoryId,
                        DisplayOrder = l_List[0].DisplayOrder,
                        ReviewMonths = l_List[0].ReviewMonths,
                        ResourceId = l_List[0].ResourceId
                    });
                    // Removes the fetched id by value; the next request then takes whatever id is
                    // now first.
                    l_ResourceIds.Remove(Convert.ToInt32(l_List[0].ResourceId));
                }
                else
                {
                    // Each request is made for l_ResourceIds.First(), so a result without exactly
                    // one row drops that head id and lowers the target count.
                    l_ResourceIds.RemoveAt(0);
                    i_ResourceCount--;
                }
                // changeStatus touches controls and reads l_ResourcesConfig, so it is marshalled
                // to the main thread after every result.
                Device.BeginInvokeOnMainThread(() =>
                {
                    changeStatus(currentAuthAssign);
                });
                // Example: with i_ResourceCount 3, a first result with one row gives 1 < 3 and
                // another fetch. An empty second result drops the count to 2, and 1 < 2 fetches
                // again. A third result with one row gives 2 = 2, so the resources are drawn.
                if (l_ResourcesConfig.Count < i_ResourceCount)
                {
                    this.dataManager.DataAccess.CallProcedure(this.dataManager.SessionId, "GetResourceById", new List<Param> { new Param("ResourceId", this.l_ResourceIds.First()) }, GetResourcesCompleted);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DrawResources(l_ResourcesConfig);
                    });
                }
            }
            catch (Exception e)
            {
                // Any exception goes to GenericFaultHandling and ends the chain, with no further
                // fetch and no drawing.
                this.dataManager.GenericFaultHandling(e);
            }
        }


        /// <summary>
        /// Expects a lower-case type, so the caller lowercases ResourceType first. Any unlisted
        /// type, including "pdf", gets the PDF icon. The icon name must match an embedded SVG under
        /// Bravatec.Xamarin.Shell.Images.
        /// </summary>
        string ResourceIcon(string fileType)
        {
            string icon = "";
            switch (fileType)
            {
                case "bmp":
                case "image":
                case "jpg":
                case "jpeg":
                case "png":
                case "gif":
                    icon = "icon_img";
                    break;
                case "audio":
                case "wma":
                case "mp3":
                case "wav":
                    icon = "icon_audio";
                    break;
                case "wmv":
                case "mp4":
                    icon = "icon_video";
                    break;
                case "ppt":
                case "pptx":
                    icon = "icon_ppt";
                    break;
                case "url":
                    icon = "icon_link";
                    break;
                default:
                    icon = "icon_pdf";
                    break;
            }
            return icon;
        }

        void DrawResources(List<Bravatec.Xamarin.Forms.Resources> l_List)
        {
            // Counts viewed entries whose id is in the list, not distinct ids, and compares that
            // count with the list size. An empty list with no matches gives true, since 0 == 0.
            b_AllResourcesViewed = dataManager.l_ResourceIdsViewed.Where(t => t.ResourceId.In(l_List.Select(s => s.ResourceId).ToArray())).Count() == l_List.Count;
            // Rows are drawn in ascending ResourceId order; DisplayOrder is not used here.
            foreach (Bravatec.Xamarin.Forms.Resources r in l_List.OrderBy(o => o.ResourceId))
            {
                bool b_ResourceView = (dataManager.l_ResourceIdsViewed.Count(c => c.ResourceId == r.ResourceId)) > 0;
                Grid gr = new Grid
                {
                    BackgroundColor = Color.White,
                    HeightRequest = 60,
                    ClassId = r.ResourceId.ToString(),
                    AutomationId = "ath_ResourceOpen"
                };
                gr.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // The row has a 50-unit icon column, a star-sized description column and a 50-unit
                // tick column.
                gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
                // Children.Add without a position places the icon at column 0, row 0.
                gr.Children.Add(
                new SvgCachedImage
                {
                    Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + ResourceIcon(r.ResourceType.ToLower()) + ".svg"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 5),
                    DownsampleToViewSize = true,
                    HeightRequest = 25,
                    WidthRequest = 25
                });

                Label l = new Label()
                {
                    Text = r.Description,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    TextColor = dataManager.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.None,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dataManager.Options.TextFamilyBold
                };
                // Viewed resources get a tick in column 2, while unviewed ones keep no tick and
                // get a grey background instead of white.
                if (b_ResourceView)
                {
                    gr.Children.Add(new CachedImageExtended 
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
                else
                {
                    gr.BackgroundColor = Color.FromHex("F5F5F5");
                }
                gr.Children.Add(l, 1, 0);
                // The separator spans columns 0 up to 3, exclusive, in row 0. It is aligned to the
                // top, so it draws a 1-unit line along each row's upper edge.
                gr.Children.Add(new BoxView { Color = Color.FromHex("E5E5E5"), HeightRequest = 1, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand }, 0, 3, 0, 1);
                gr.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(x =>
                    {
                        // PowerPoint files are refused by a case-sensitive check on the file-name
                        // ending, before any field is changed.
                        if (r.FileName.EndsWith("pptx") || r.FileName.EndsWith("ppt"))
                        {
                            DisplayAlert("Oops", "Cannot access powerpoint on the app, please try the browser version", "OK");
                            return;
                        }

                        // EvidenceType and r_ClickedResource are set before either open path runs.
                        EvidenceType = false;
                        r_ClickedResource = r;
                        
                        // The scheme check ignores case through ToLower. Other names are requested
                        // from the "resources" container as id, underscore and file name; for
                        // example, id 12 with "guide.pdf" gives "12_guide.pdf".
                        if (r.FileName.ToLower().StartsWith("http://", StringComparison.Ordinal) || r.FileName.ToLower().StartsWith("https://", StringComparison.Ordinal))
                        {
                            OpenBookshelfItem(Convert.ToInt32(r.ResourceId), r.FileName, r.Description);
                        }
                        else
                        {
                            dataManager.DataAccess.GetData(
                                 "GetAzureStorageUrl",
                               new List<Param>
                               {
                                    new Param("Session", dataManager.SessionId),
                                    new Param("ContainerName", "resources"),
                                    new Param("FileName", Convert.ToInt32(r.ResourceId).ToString() + "_" + r.FileName)
                               },
                               GetAzureStorageUrlCompleted
                             );
                        }
                    })
                });
                // Rows are appended to sl_Resources; nothing here clears earlier children.
                sl_Resources.Children.Add(gr);
            }
        }

        private void GetComments()
        {

            try
            {
                // Takes only comments for the current assignment with Archived false. ToList makes
                // a snapshot before the loop starts.
                foreach (Bravatec.Xamarin.Forms.AuthorisationAssignComment c in l_AllComments.Where(c => c.AuthorisationAssignId == currentAuthAssign.AuthorisationAssignId && c.Archived == false).ToList())
                {
                    AuthActivity ent = new AuthActivity
                    {
                        Type = EntryType.Comment,
                        EntryContent = Bravatec.Xamarin.Forms.StringExtentions.DecodeEncodedNonAsciiCharacters(c.Comment),
                        EntryDate = c.Create_Date,
                        EntryHeading = c.Firstname + " " + c.Surname,
                        EntryInitials = c.Firstname.Substring(0, Math.Min(1, c.Firstname.Length)) + c.Surname.Substring(0, Math.Min(1, c.Surname.Length)),
                        BGColour = Color.White,
                        HeaderColour = dataManager.Options.DarkText,
                        EntryId = c.Id,
                        Create_Id = c.Create_Id
                    };
                    // Entries are appended to whatever l_AuthActivities already holds, which
                    // changeStatus also counts.
                    l_AuthActivities.Add(ent);
                }
            }
            catch (Exception)
            {
            }
            // DrawActivity builds controls, so it is always marshalled to the main thread, even
            // after an exception.
            Device.BeginInvokeOnMainThread(() =>
            {
                DrawActivity();
            });
        }
    }

}
