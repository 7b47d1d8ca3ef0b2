/*
 * Shows a two-column grid of image tiles for a folder tree of benefit items and lets the user
 * drill into a tile, step back, or open the content, bookshelf or resource that a leaf tile points
 * to. LoadTiles is the hub. It fetches the child tiles of a parent id, then chains three more
 * server calls for tile images, tile content and tile links, stores the results in fields, and
 * rebuilds the grid on the main thread. When a tile has no children, the lists kept from the
 * previous load decide where to navigate. OpenBookshelfItem marks a resource viewed and then picks
 * an HTML image page, a device document intent or the system launcher, depending on platform and
 * file type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCLStorage;
using Bravatec.Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page whose grid is rebuilt in place on every folder change, so one instance serves the whole
    /// tile hierarchy instead of pushing a page per level.
    /// </summary>
    public class BenefitsMenu : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        DataManager dataManager;
        Grid g_Body;
        ActivityIndicator ai_Loading;
        /// <summary>
        /// Stack of opened folder ids, most recent last. An empty stack means the root level is
        /// shown, and LastOrDefault on it yields 0, which LoadTiles treats as the root.
        /// </summary>
        List<int> l_ParentFolders = new List<int>();
        /// <summary>
        /// Replaced on each load that finds tiles, and read again on the next load when the tapped
        /// tile turns out to be a leaf.
        /// </summary>
        List<Generic_Configuration> l_TileContent = new List<Generic_Configuration>();
        List<GenericLink> l_TileLinks = new List<GenericLink>();
        /// <summary>
        /// Holds links for both tile face images and content images; readers filter them by
        /// Generic_Configuration_Key_Id.
        /// </summary>
        List<GenericLink> l_Images = new List<GenericLink>();
        /// <summary>
        /// Computed once at construction as half the main page width, floored; for example, a width
        /// of 375 gives 187. Requires Application.Current.MainPage to exist with a measured width
        /// when the page is created.
        /// </summary>
        int i_Tileheight = (int)Math.Floor(global::Xamarin.Forms.Application.Current.MainPage.Width / 2);
        /// <summary>
        /// Collects files handed back by IntentHandler once a download ends, including files whose
        /// deletion was requested after an error.
        /// </summary>
        List<IFile> _filesToRemoveOnAppearing = new List<IFile>();
        /// <summary>
        /// Set in LoadTiles just before a resource is opened, so that OpenBookshelfItem's
        /// non-Android path can check whether the resource type contains "pdf".
        /// </summary>
        Resources ResourceToOpen;

        public BenefitsMenu(DataManager dm, int Parent_Id = 0) : base(false)
        {
            dataManager = dm;
            // The navigation bar back button is shown only on iOS; elsewhere the in-grid "< Back"
            // label handles folder navigation.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == "iOS");
            NavigationPage.SetHasNavigationBar(this, true);
            base.BackgroundColor = dataManager.Options.PageBackground;

            ScrollView sv_Container = new ScrollView();

            // Two equal star columns; tiles alternate between column 0 and column 1.
            g_Body = new Grid() { Margin = 10 };
            g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ai_Loading = new ActivityIndicator()
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = dataManager.Options.ActivityIndicatorColor,
            };
            // The spinner spans both columns of row 0 and stays until a load that finds tiles
            // clears the grid. A first load with no tiles never clears it.
            g_Body.Children.Add(ai_Loading, 0, 2, 0, 1);
            sv_Container.Content = g_Body;
            LoadTiles(Parent_Id);

            base.Content = sv_Container;
        }

        /// <summary>
        /// Parent_Id 0 asks for top-level tiles, using MultiUser.MultiId as the parent and
        /// configuration table 1. Any positive id asks for that tile's children under table 72. For
        /// example, LoadTiles(0) sends Parent_Id = MultiId and table id 1.
        /// </summary>
        void LoadTiles(int Parent_Id = 0)
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Lookup", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("Id", null), new Bravatec.Xamarin.Forms.Param("Parent_Id", (Parent_Id > 0 ? Parent_Id : dataManager.MultiUser.MultiId)), new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id", 1425), new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Table_Id", (Parent_Id > 0 ? 72 : 1)) }, result =>
            {
                // Non-empty result: the parent is a folder, and the grid is rebuilt from its
                // children. Empty result: the parent is a leaf, handled by the else branch below.
                var l_Tiles = dataManager.DataAccess.GetList<Generic_Configuration>(result);
                if (l_Tiles.Count > 0)
                {
                    // Every query after this one is keyed by the ids of the tiles just returned,
                    // so images, content and links all describe this level's tiles.
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Link", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("Id", "Int", null, "Input"), new Bravatec.Xamarin.Forms.Param("Link_Generic_Configuration_Table_Id", 131), new Bravatec.Xamarin.Forms.Param("Populate_Description", true), new Bravatec.Xamarin.Forms.Param("Object_Id_List", "IdList", l_Tiles.Select(t => t.Id).ToArray(), "Input") }, ImageResult =>
                    {
                        l_Images = dataManager.DataAccess.GetList<GenericLink>(ImageResult);
                        // Content records whose parent is one of these tiles. If a tile is later
                        // tapped and has no children, the leaf branch looks up its content here.
                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("Id", "Int", null, "Input"), new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Table_Id", 72), new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id", 1429), new Bravatec.Xamarin.Forms.Param("Parent_Id_List", "IdList", l_Tiles.Select(t => t.Id).ToArray(), "Input") }, ContentResult =>
                        {
                            l_TileContent = dataManager.DataAccess.GetList<Generic_Configuration>(ContentResult);
                            // Links from these tiles to other objects. The leaf branch uses them
                            // to open a bookshelf or a resource.
                            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Link", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("Id", "Int", null, "Input"), new Bravatec.Xamarin.Forms.Param("Object_Id_List", "IdList", l_Tiles.Select(t => t.Id).ToArray(), "Input"), new Bravatec.Xamarin.Forms.Param("Object_Generic_Configuration_Table_Id", 72), new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id", 1522) }, LinkResult =>
                            {
                                l_TileLinks = dataManager.DataAccess.GetList<GenericLink>(LinkResult);
                                // Only positive ids are pushed, and duplicates are skipped. For
                                // example, with stack [5, 9], pressing back removes 9 and reloads
                                // 5, which is already present, so the stack stays [5] instead of
                                // growing to [5, 5].
                                if (Parent_Id > 0 && !l_ParentFolders.Contains(Parent_Id))
                                {
                                    l_ParentFolders.Add(Parent_Id);
                                }
                                // The grid is touched only on the main thread, because the result
                                // arrives inside data callbacks.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    g_Body.Children.Clear();
                                    g_Body.RowDefinitions.Clear();
                                    // Index of the last grid row used. Starting at -1 makes the
                                    // first row added become row 0.
                                    int counter = -1;
                                    // A back row exists only below the root level, that is, while
                                    // the folder stack is non-empty.
                                    if (l_ParentFolders.Count > 0)
                                    {
                                        g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                        counter++;
                                        Label backButton = new Label() { Text = "< Back", FontSize = dataManager.Options.LargeTextSize, Margin = new Thickness(10), HorizontalOptions = LayoutOptions.Start, TextColor = dataManager.Options.AlternativeTextOnDarkBackground, FontFamily = dataManager.Options.TextFamilyBold };
                                        backButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                g_Body.Children.Clear();
                                                g_Body.RowDefinitions.Clear();
                                                // Pops the folder currently shown and loads the one
                                                // before it. When the stack becomes empty,
                                                // LastOrDefault returns 0 and the root level
                                                // reloads.
                                                if(Parent_Id > 0)
                                                {
                                                    l_ParentFolders.Remove(Parent_Id);
                                                }
                                                LoadTiles(l_ParentFolders.LastOrDefault());
                                            });
                                        }) });
                                        // For this one MultiId the label is not placed, but the
                                        // Auto row and counter increment above still happen, so
                                        // tiles still start on the following row.
                                        if (dataManager.MultiUser.MultiId != 136353)
                                        {
                                            g_Body.Children.Add(backButton, 0, 0);   
                                        }
                                    }

                                    // The index of the tile that opened the last tile row.
                                    int i_RowTile = -1;
                                    for (int i = 0; i < l_Tiles.Count; i++)
                                    {
                                        var tile = l_Tiles[i];
                                        // Tiles without an image of key 1426 are skipped entirely.
                                        // Their index still counts toward the even/odd column
                                        // choice below.
                                        var image = l_Images.Where(t => t.Object_Id == tile.Id && t.Generic_Configuration_Key_Id == 1426).FirstOrDefault();
                                        if (image != null)
                                        {
                                            // ClassId carries the tile id so that the tap handler
                                            // can parse it back.
                                            Grid mt_Tile = new Grid { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, ClassId = tile.Id.ToString(), Margin = 5 };
                                            mt_Tile.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                                            mt_Tile.Children.Add(new global::Xamarin.Forms.Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromUri(new Uri("https://media-storage.example/media/" + image.Link_Id + "_" + image.Link_Description)) });
                                            // Per-tile flag that ignores repeated taps for 250 ms,
                                            // so a quick double tap does not start two loads of
                                            // the same folder.
                                            var b_StopSpam = false;
                                            mt_Tile.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
                                            {
                                                if (!b_StopSpam)
                                                {
                                                    b_StopSpam = true;
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        // Loads the tapped tile's children. If it has none,
                                                        // LoadTiles takes the leaf branch and navigates
                                                        // instead.
                                                        LoadTiles(int.Parse(mt_Tile.ClassId));
                                                    });
                                                    // Returning false stops the timer after one tick,
                                                    // re-enabling taps once.
                                                    Device.StartTimer(TimeSpan.FromMilliseconds(250), () => { b_StopSpam = false; return false; });
                                                }
                                            }) });
                                            // Even indexes open a new fixed-height row in column
                                            // 0. Odd indexes fill column 1 of the row their even
                                            // neighbour opened, or open one when that tile has no
                                            // image. For example, tiles 0 and 1 share one row, and
                                            // tile 2 starts the next.
                                            if (i % 2 == 0)
                                            {
                                                g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(i_Tileheight, GridUnitType.Absolute) });
                                                counter++;
                                                i_RowTile = i;
                                                g_Body.Children.Add(mt_Tile, 0, counter);
                                            }
                                            else
                                            {
                                                // For example, if tile 0 has no image and tile 1 has
                                                // one, i_RowTile is still -1 rather than 0. A new
                                                // row is opened, and tile 1 sits alone in column 1
                                                // with column 0 empty.
                                                if (i_RowTile != i - 1)
                                                {
                                                    g_Body.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(i_Tileheight, GridUnitType.Absolute) });
                                                    counter++;
                                                }
                                                g_Body.Children.Add(mt_Tile, 1, counter);
                                            }
                                        }
                                    }
                                });
                            });
                        });
                    });
                }
                else
                {
                    // Leaf tile: content is checked first and wins over links. These lists were
                    // filled by the load that displayed this tile, so on the very first load they
                    // are empty and nothing happens.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (l_TileContent.Where(t => t.Parent_Id == Parent_Id).Count() > 0)
                        {
                            // The content image is a link of key 1430 attached to the tapped tile.
                            // It may be null if none exists.
                            var contentImage = l_Images.FirstOrDefault(t => t.Generic_Configuration_Key_Id == 1430 && t.Object_Id == Parent_Id);
                            var content = l_TileContent.FirstOrDefault(t => t.Parent_Id == Parent_Id);
                            Navigation.PushAsync(new BenefitsContent(dataManager, contentImage, content));
                            return;
                        }
                        // Only links whose target table is 90 (bookshelf) or 15 (resource) lead
                        // anywhere; any other link does nothing.
                        if (l_TileLinks.Where(t => t.Object_Id == Parent_Id).Count() > 0)
                        {
                            var link = l_TileLinks.FirstOrDefault(t => t.Object_Id == Parent_Id);
                            if (link.Link_Generic_Configuration_Table_Id == 90)
                            {
                                Navigation.PushAsync(new Bookshelf(dataManager, link.Link_Id, null, false, null, null));
                                return;
                            }
                            if (link.Link_Generic_Configuration_Table_Id == 15)
                            {
                                // Resolves the linked resource record. An empty result does
                                // nothing.
                                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetResourceById", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("ResourceId", link.Link_Id) }, ResResult =>
                                {
                                    var l_Resources = dataManager.DataAccess.GetList<Resources>(ResResult);
                                    if (l_Resources.Count > 0)
                                    {
                                        var resource = l_Resources.First();
                                        // Url resources pointing at the two video-hosting domains
                                        // are recorded and played in-app. Other url resources fall
                                        // through to the generic open path below.
                                        if (resource.ResourceType.ToLower() == "url")
                                        {
                                            if (resource.FileName.ToLower().Contains("youtube.com/") || resource.FileName.ToLower().Contains("youtu.be/"))
                                            {
                                                dataManager.RecordActivity(34, "Bookshelf - Item Selected - ResourceId:" + resource.ResourceId);
                                                dataManager.PlayVideo(resource.Description, resource.FileName, Convert.ToInt32(resource.ResourceId), 0);
                                                return;
                                            }
                                        }
                                        // Zip resources are refused on iOS with an alert, and
                                        // nothing is opened.
                                        if (resource.ResourceType.ToLower() == "zip" && Device.RuntimePlatform == "iOS")
                                        {
                                            DisplayAlert("Notice", "The resource type '" + resource.ResourceType.ToLower() + "' is not supported on iOS devices. Please go to our web console to view this resource.", "Close");
                                            return;
                                        }
                                        // Stored before either open path runs, so that
                                        // OpenBookshelfItem can read its type.
                                        ResourceToOpen = resource;
                                        dataManager.RecordActivity(34, "Bookshelf - Item Selected - ResourceId:" + resource.ResourceId.ToString());
                                        // A FileName that already is an absolute http or https
                                        // address is opened directly. Anything else is treated as
                                        // a stored file name needing a storage URL.
                                        if (resource.FileName.ToLower().StartsWith("http://", StringComparison.Ordinal) || resource.FileName.ToLower().StartsWith("https://", StringComparison.Ordinal))
                                        {
                                            OpenBookshelfItem(Convert.ToInt32(resource.ResourceId), resource.FileName, resource.Description, resource.ResourceType);
                                            return;
                                        }
                                        // The stored name is "ResourceId_FileName"; for example,
                                        // id 42 and "guide.pdf" request "42_guide.pdf". This path
                                        // opens the returned URL with spaces turned into %20 and
                                        // does not go through OpenBookshelfItem or
                                        // MarkResourceViewed.
                                        dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("Session", dataManager.SessionId), new Bravatec.Xamarin.Forms.Param("ContainerName", "resources"), new Bravatec.Xamarin.Forms.Param("FileName", Convert.ToInt32(resource.ResourceId).ToString() + "_" + resource.FileName) }, UrlResult =>
                                        {
                                            Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(dataManager.DataAccess.GetObject<StringResult>(UrlResult).Value.Replace(" ", "%20"));
                                        });
                                    }
                                });
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Marks the resource viewed first; that request's completion goes to dataManager. It then
        /// chooses a display by file type and platform: images in an HTML web view page; on
        /// Android, PDFs through a device intent or a link page and other non-video, non-url files
        /// through the launcher; everything else through the launcher on a per-platform URL.
        /// </summary>
        void OpenBookshelfItem(int ResourceId, string Url, string Description, string resourceType = null)
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "MarkResourceViewed",
                                                     new List<Bravatec.Xamarin.Forms.Param>() {
                    new Bravatec.Xamarin.Forms.Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                    new Bravatec.Xamarin.Forms.Param("ResourceId", ResourceId)
                    }, dataManager.MarkResourceViewedCompleted);

            // Container holding the loading spinner. Only the image branch adds to it or removes
            // from it.
            Grid openPage = new Grid() { BackgroundColor = Color.White };

            ActivityIndicator pageLoader = new ActivityIndicator()
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsEnabled = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            openPage.Children.Add(pageLoader, 0, 0);

            if (FileTypeExtentions.GetFileType(Url) == FileType.Image)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Wraps the image in a minimal page whose img is 100% wide, so the image
                    // scales to the web view width.
                    var bodyHtml = "<html><head>" +
                                      "<style type=\"text/css\"> " +
                                        "html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; }" +
                                      " </style></head><body><div style=\"width:100%;text-align:center;\">" +
                                      "<img style=\"width:100%;\" src=\"" + Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url) + "\" />" +
                  "</div></body></html>";

                    ContentPage DetailPage = new ContentPage { Title = Description, BackgroundColor = dataManager.Options.PageBackground };
                    CustomWKWebView wv = new CustomWKWebView { BackgroundColor = dataManager.Options.PageBackground, IsVisible = true };

                    openPage.Children.Add(wv, 0, 0);

                    // Fires after each navigation, but removes the spinner only once, guarded by
                    // Contains.
                    wv.Navigated += (object sender, WebNavigatedEventArgs e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pageLoader != null && openPage.Children.Contains(pageLoader))
                            {
                                wv.IsVisible = true;
                                openPage.Children.Remove(pageLoader);
                            }
                        });
                    };

                    // The source is assigned before the page is pushed, so loading starts while
                    // the navigation animates.
                    wv.Source = new HtmlWebViewSource { Html = bodyHtml };

                    Navigation.PushAsync(DetailPage);

                    NavigationPage.SetHasNavigationBar(DetailPage, dataManager.Options.ShowNavBarMenu);
                    NavigationPage.SetHasBackButton(DetailPage, Device.RuntimePlatform == "iOS");

                    DetailPage.Content = wv;
                });
                return;
            }

            // Android path for files that are neither video nor url types; video and url files go
            // to the final else branch instead.
            if (Device.RuntimePlatform == "Android" && FileTypeExtentions.GetFileType(Url) != FileType.Video && FileTypeExtentions.GetFileType(Url) != FileType.Url)
            {
                if (FileTypeExtentions.GetFileType(Url) == FileType.Pdf)
                {
                    Bravatec.Xamarin.Forms.IDevice device = DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>();
                    if (device != null)
                    {
                        // On devices reporting an old API level, PDFs are downloaded through a
                        // device intent after a storage permission check. Otherwise they open as a
                        // link page with non-ASCII characters encoded and spaces turned into %20.
                        Boolean oldAPI = device.OldAPILevel();
                        if (oldAPI)
                        {
                            try
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                                    // Without storage permission, the user is told, and no
                                    // download starts.
                                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                                    {
                                        await DisplayAlert(HelperMethods.GetTranslationText("Need Access", dataManager), HelperMethods.GetTranslationText("This app requires access to storage in order to download files", dataManager), "OK");
                                        return;
                                    }
                                    // IntentHandler receives the download progress and outcome for
                                    // this file.
                                    DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>().IntentDocument(ResourceId, Url, IntentHandler, resourceType);
                                });
                            } catch { }
                        }
                        else
                        { 
                            Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(StringExtentions.EncodeNonAsciiCharacters(Url).Replace(" ", "%20"));
                        }
                    }
                    else
                    {
                        // No IDevice implementation is registered: the PDF is handed to the system
                        // launcher, which requires Url to parse as an absolute URI.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Launcher.TryOpenAsync(new Uri(Url, UriKind.Absolute));
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Launcher.TryOpenAsync(new Uri(Url, UriKind.Absolute));
                    });
                }
            }
            else
            {
                // Reached on non-Android platforms for every non-image file, and on Android for
                // video and url files.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ContentPage DetailPage = new ContentPage { Title = Description, BackgroundColor = dataManager.Options.PageBackground };

                    NavigationPage.SetHasNavigationBar(DetailPage, dataManager.Options.ShowNavBarMenu);

                    // Android opens the raw Url through the launcher. DetailPage is built but
                    // never pushed on any path of this branch.
                    if (Device.RuntimePlatform == "Android")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Launcher.TryOpenAsync(new Uri(Url));
                        });
                        return;
                    }
                    else if (ResourceToOpen != null && ResourceToOpen.ResourceType.ToLower().Contains("pdf"))
                    {
                        string newUrl = StringExtentions.EncodeNonAsciiCharacters(Url);
                        newUrl = newUrl.Replace(" ", "%20");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Launcher.TryOpenAsync(new Uri(newUrl, UriKind.Absolute));
                        });
                        return;
                    }
                    else
                    {
                        string newUrl = StringExtentions.EncodeNonAsciiCharacters(Url);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Launcher.TryOpenAsync(new Uri(newUrl, UriKind.Absolute));
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Called by the device download intent. Events that are neither complete nor failed are
        /// ignored. A failed download has deletion of its file requested. Both finished and failed
        /// files are added to _filesToRemoveOnAppearing.
        /// </summary>
        private void IntentHandler(DownloadEventArgs downloadArgs)
        {
            if (downloadArgs != null && (downloadArgs.Complete || downloadArgs.Exception != null))
            {
                if (downloadArgs.Exception != null)
                {
                    downloadArgs.File.DeleteAsync();
                }

                _filesToRemoveOnAppearing.Add(downloadArgs.File);
            }
        }
    }
}
