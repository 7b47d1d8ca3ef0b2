/*
 * Shows a searchable list of courses, loaded and filtered through a chain of asynchronous
 * data-access calls whose callbacks each start the next step. The constructor builds the layout
 * and calls GetProductsListByMulti, which may narrow the list to the products of a linked multi
 * id. SearchProducts then may load the valid products for an assigned multi-user id, GetProducts
 * runs the search, and GetProductsUsedCompleted filters the result before
 * LoopThroughAndDrawCourses rebuilds the tiles on the main thread. Fields such as LinkedMultiId,
 * l_ProductsByMulti and PublicProductIds carry state between these steps and into the tile
 * handlers. Tapping a tile opens its product tile page, and a Go button calls the static
 * LaunchCourse, which requests an SSO value and opens the course in the device browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class FindCourse : ContentPage
    {
        /// <summary>
        /// Shared services used by every step: options for colours and ids, the session id and the
        /// data-access calls.
        /// </summary>
        DataManager DataManager;

        StackLayout sl_CourseList;

        Label lbl_NoCourses;

        StackLayout sl_FilterList;

        Entry e_Search;

        ActivityIndicator ai_Loading;


        TapGestureRecognizer tap_Search = new TapGestureRecognizer();

        /// <summary>
        /// Full result of the last GetProducts call, before any filtering by valid products.
        /// </summary>
        List<AllProductsUsed> l_SearchedProducts = new List<AllProductsUsed>();

        /// <summary>
        /// Last Link_Id read by GetProductsListByMulti. At 0 or below, LoopThroughAndDrawCourses
        /// draws every product; above 0, it draws only the products listed in l_ProductsByMulti.
        /// </summary>
        private int LinkedMultiId;


        /// <summary>
        /// Products tied to LinkedMultiId. They are used only as a membership filter when drawing.
        /// </summary>
        List<ProductTiles> l_ProductsByMulti = new List<ProductTiles>();

        /// <summary>
        /// Valid products for the assigned multi-user id. They are filled only when the search box
        /// is empty and MuIdAssigned is above 0.
        /// </summary>
        List<ValidProduct> l_PublicValidProducts = new List<ValidProduct>();

        /// <summary>
        /// Product ids taken from l_PublicValidProducts. They decide whether a tile's button reads
        /// Go or Learn More, and it keeps its last contents between searches.
        /// </summary>
        private List<int> PublicProductIds = new List<int>();

        /// <summary>
        /// Blocks repeated tile taps while a product tile lookup is running.
        /// </summary>
        bool isNavigating = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the flag here lets tiles respond again after the user comes back from a
            // pushed ProductTile page.
            isNavigating = false;
        }

        public FindCourse(DataManager dataManager, string searchedProducts, int i_MuIdAssigned = 0)
        {
            // Configure page
            DataManager = dataManager;
            Title = "Search Courses";

            // When above 0, this turns on valid-product filtering for empty searches and adds the
            // Register account option to the action sheet.
            MuIdAssigned = i_MuIdAssigned;

            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // There are two rows. The auto-height row 0 holds the search bar and refresh button.
            // The star row 1 overlays the course list, the spinner and the No Results label in one
            // cell.
            Grid grid_Main = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
            };

            grid_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Added with no row or column, so it sits in row 0 and colours the search bar area.
            grid_Main.Children.Add(new BoxView { BackgroundColor = DataManager.Options.PageBackground });


            // Create search entry
            e_Search = new CustomEntry
            {
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 40,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = HelperMethods.GetTranslationText("Search", DataManager),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            Frame fr_Search = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0),
                Content = e_Search,
                HeightRequest = 60,
                Margin = new Thickness(0, 0, 50, 0),
            };

            grid_Main.Children.Add(fr_Search);



            // The refresh button shares row 0 with the search frame and is pushed to the right
            // edge by HorizontalOptions End.
            Frame fr_Refresh = new Frame
            {
                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = true,
                BackgroundColor = dataManager.Options.Primary,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 15, 10, 15),
            };


            Grid grid_Ref = new Grid
            {
                Padding = 0,
                Margin = 0,
            };

            // The image and the transparent box share the single cell of grid_Ref. Taps are
            // handled by the recognizer on fr_Refresh.
            grid_Ref.Children.Add(new CachedImageExtended()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.RefreshWhite.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                Margin = 0
            });
            grid_Ref.Children.Add(new BoxView()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 30
            });

            fr_Refresh.Content = grid_Ref;
            grid_Main.Children.Add(fr_Refresh);

            fr_Refresh.GestureRecognizers.Add(
            new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // A blank search shows an alert and starts no request. A typed search skips
                    // the valid-product branch in SearchProducts, because that branch needs empty
                    // text.
                    if (!string.IsNullOrWhiteSpace(e_Search.Text))
                    {
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        e_Search.IsEnabled = false;

                        // The search is not awaited. The scale animation runs while the results
                        // load, and the spinner is hidden later by LoopThroughAndDrawCourses, or by
                        // GetProductsUsedCompleted when the search fails.
                        SearchProducts(e_Search.Text);
                        await fr_Refresh.ScaleTo(0.8, 200);
                        await Task.Delay(150);
                        await fr_Refresh.ScaleTo(1, 200);
                    }
                    else
                    {
                        await DisplayAlert("Search", "Please type before you search", "OK");
                    }
                })
            });

            // Holds the drawn course tiles. LoopThroughAndDrawCourses clears it and refills it on
            // each result.
            sl_CourseList = new StackLayout
            {
                Padding = 0,
                Spacing = 5
            };

            ScrollView sv_CourseList = new ScrollView
            {
                Padding = 0,
                Content = sl_CourseList
            };

            grid_Main.Children.Add(sv_CourseList, 0, 1);


            // Starts visible and running, because the constructor starts the first load before the
            // page appears.
            ai_Loading = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            grid_Main.Children.Add(ai_Loading, 0, 1);

            // Shown by LoopThroughAndDrawCourses when no tile was drawn, including when filters
            // remove every product.
            lbl_NoCourses = new Label
            {
                Text = "No Results",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 40, 0, 0)
            };
            grid_Main.Children.Add(lbl_NoCourses, 0, 1);


            Content = grid_Main;

            // Populate courses with search term
            GetProductsListByMulti(searchedProducts);
        }

        /// <summary>
        /// Get the Generic-Linking for the MultiId and the products assigned to it
        /// </summary>
        private void GetProductsListByMulti(string searchedProducts)
        {

            // The numeric ids are sent as they stand. Together with the application id, they
            // select the generic link record for this application.
            var par = new List<Param>();
            par.Add(new Param("Object_Id", DataManager.Options.ApplicationId));
            par.Add(new Param("Object_Generic_Configuration_Table_Id", 79));
            par.Add(new Param("Generic_Configuration_Key_Id", 450));
            par.Add(new Param("Link_Generic_Configuration_Table_Id", 1));

            // Every branch of this callback ends in one SearchProducts call, so the search runs
            // whether or not a link is found or parsed.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId
                , "Get_Generic_Link"
                , par, (result) =>
                {
                    var list = new List<GenericLink>();

                    try
                    {
                        // If parsing throws, the fault is handled and list stays empty. The code
                        // then takes the no-link branch below.
                        list = DataManager.DataAccess.GetList<GenericLink>(result, true);
                    }
                    catch (Exception e)
                    {
                        DataManager.GenericFaultHandling(e);
                    }


                    // Only the last Link_Id is kept, even if it is -1. For example, ids [-1, 12,
                    // 7] give 7 and filtering by tiles. Ids [5, -1] pass this count check but give
                    // -1, so the else branch searches without a tile filter.
                    if (list.Count(c => c.Link_Id != -1) > 0)
                    {
                        //There are links so use them
                        LinkedMultiId = list.Select(s=> s.Link_Id).Last();
                        
                        if (LinkedMultiId > 0)
                        {
                            // Set up Products and Product Tiles arrays
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetProductTilesUsedByMultiId", new List<Param> { new Param("MultiId", LinkedMultiId), new Param("Return_Type", 1) }, (resTiles) =>
                            {
                                try
                                {
                                    // If this parse fails, l_ProductsByMulti keeps its earlier
                                    // contents, which start as an empty list, and the search still
                                    // runs.
                                    l_ProductsByMulti = DataManager.DataAccess.GetList<ProductTiles>(resTiles, true);
                                }
                                catch (Exception e)
                                {
                                    DataManager.GenericFaultHandling(e);
                                }

                                SearchProducts(searchedProducts);
                            });
                        }
                        else
                        {
                            SearchProducts(searchedProducts);
                        }
                    }
                    else
                    {
                        SearchProducts(searchedProducts);
                    }

                });
        }

        /// <summary>
        /// The parameter is the term sent to GetProducts. The branch is chosen from the text in the
        /// entry instead. At construction the entry is still untouched, so the first load with an
        /// assigned id takes the valid-products path.
        /// </summary>
        private void SearchProducts(string SearchedProducts)
        {
            if (
                string.IsNullOrWhiteSpace(e_Search.Text) && MuIdAssigned > 0)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidCombined", new List<Param> { new Param("MultiUserId", MuIdAssigned) }, (res) =>
                {
                    try
                    {
                        // A parse failure leaves the previous list, which may be empty.
                        // GetProducts still runs, so the page always reaches drawing or the
                        // failure handler.
                        l_PublicValidProducts = DataManager.DataAccess.GetList<ValidProduct>(res, true);
                    }
                    catch (Exception err) { DataManager.GenericFaultHandling(err); }

                    GetProducts(SearchedProducts);
                });
            }
            else
            {
                GetProducts(SearchedProducts);
            }
        }

        /// <summary>
        /// The search term goes to the stored procedure with a null ProductId. The result is handed
        /// to GetProductsUsedCompleted instead of a lambda.
        /// </summary>
        private void GetProducts(string SearchedProducts)
        {
            // Search GetProducts
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetProducts", new List<Param>
                {
                    new Param("Search", SearchedProducts),
                    new Param ("ProductId",null)

                }, GetProductsUsedCompleted);
        }

        int MuIdAssigned;

        /// <summary>
        /// Runs as the data-access callback and may run off the main thread. For that reason UI
        /// changes happen only inside BeginInvokeOnMainThread, here and in
        /// LoopThroughAndDrawCourses.
        /// </summary>
        void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                l_SearchedProducts = DataManager.DataAccess.GetList<AllProductsUsed>(result, true);

                // This is the same condition as in SearchProducts, so l_PublicValidProducts was
                // loaded for this pass.
                if (MuIdAssigned > 0 && string.IsNullOrWhiteSpace(e_Search.Text))
                {
                    PublicProductIds = l_PublicValidProducts.Select(s => s.ProductId).ToList();

                    // Keeps only searched products that are also valid. For example, valid ids [3,
                    // 5] and searched ids [1, 3, 5, 8] draw 3 and 5.
                    var publicProducts = l_SearchedProducts.Where(w => PublicProductIds.Contains(w.ProductId)).ToList();

                    LoopThroughAndDrawCourses(publicProducts);
                }
                else
                {

                    LoopThroughAndDrawCourses(l_SearchedProducts);
                }
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);

                // On failure no tiles are drawn. The entry and spinner are reset so the user can
                // search again, and the earlier tiles stay on screen.
                Device.BeginInvokeOnMainThread(() =>
                {
                    e_Search.IsEnabled = true;
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Rebuilds the whole course list on the main thread. A product is shown only if no linked
        /// multi id is set or the product is in l_ProductsByMulti.
        /// </summary>
        void LoopThroughAndDrawCourses(List<AllProductsUsed> l_products)
        {
            // Ensure on Main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                // Display courses
                sl_CourseList.Children.Clear();
                foreach (AllProductsUsed pu in l_products)
                {
                    if (LinkedMultiId <= 0 || l_ProductsByMulti.Any(a => a.ProductId == pu.ProductId))
                    {
                        // AutomationId and ClassId carry the product id and description. The tap
                        // and button handlers read them back from here.
                        Grid grid_course = new Grid
                        {
                            AutomationId = pu.ProductId.ToString(),
                            ClassId = pu.Description,
                            HeightRequest = 60,
                            Padding = 0,
                            ColumnSpacing = 5,
                            RowSpacing = 0,
                            BackgroundColor = Color.White
                        };

                        // There are three columns: a 60-unit icon, the description filling the
                        // rest, and a 70-unit button. The rows are 59 for content and a 1-unit
                        // second row left empty.
                        grid_course.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
                        grid_course.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        grid_course.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) });

                        grid_course.RowDefinitions.Add(new RowDefinition { Height = new GridLength(59, GridUnitType.Absolute) });
                        grid_course.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

                        // Added with no position, so it lands in column 0, row 0. Custom courses
                        // use ImageUrl, and other courses use IconUrl.
                        grid_course.Children.Add(new Image
                        {
                            Source = HelperMethods.GetUrl(pu.CustomCourseId > 0 ? pu.ImageUrl : pu.IconUrl),
                            WidthRequest = 100,
                            HeightRequest = 10.2
                        });

                        grid_course.Children.Add(new Label { Text = pu.Description, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 14 }, 1, 0);

                        // Valid products get a short Go button at size 14. All others get a
                        // two-line Learn More at size 11.
                        var btn_More = new WrapButton
                        {
                            Text = PublicProductIds.Contains(pu.ProductId) ? "Go" : "Learn\nMore",
                            ClassId = pu.ProductId.ToString(),
                            TextColor = DataManager.Options.ButtonText,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = DataManager.Options.Primary,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = PublicProductIds.Contains(pu.ProductId) ? 14 : 11,
                            Margin = new Thickness(0, 0, 5, 0)
                        };
                        grid_course.Children.Add(btn_More, 2, 0);

                        btn_More.Clicked += async (s, e) =>
                        {

                            // The button's own text selects the action, so the text and the case
                            // labels below must stay in step.
                            if (((Button)s).Text == "Go")
                            {
                                // ClassId holds the product id as a string, so the lookup compares
                                // ids as strings within the list being drawn.
                                var prod = l_products.FirstOrDefault(f => f.ProductId.ToString() == ((Button)s).ClassId);

                                // The launch always passes no custom course id and no SCORM flag.
                                LaunchCourse(DataManager, prod.ProductId, 0, prod.Title, false);
                            }
                            else
                            {
                                // Built from the tile's ClassId, which is the product description.
                                var str_action = "Interested in our " + grid_course.ClassId + " course?";

                                List<string> l_Options = new List<string>();

                                // These options must match the case labels in the switch below
                                // word for word.
                                if (MuIdAssigned > 0)
                                {
                                    l_Options.Add("Register account");
                                }


                                if (Device.Idiom == TargetIdiom.Phone)
                                {
                                    l_Options.Add("Call Support for more details");
                                }

                                l_Options.Add("Email Support for more details");

                                var ans = await DisplayActionSheet(str_action,
                                    "Cancel",
                                    null,
                                    l_Options.ToArray());

                                // Anything other than register, e-mail, cancel or a dismissed sheet
                                // falls to the default and dials the support number. This is the
                                // "Call Support" option, which is only offered on phones.
                                switch (ans)
                                {
                                    case "Register account":

                                        await Navigation.PushAsync(new RegistrationPage(DataManager, DataManager.Options));

                                        break;
                                    case "Email Support for more details":

                                        Device.OpenUri(new Uri("mailto:" + DataManager.Options.ContactEmail));

                                        break;
                                    case "Cancel":
                                    case null:
                                        break;
                                    default:

                                        Device.OpenUri(new Uri("tel:" + DataManager.Options.ContactNumber));

                                        break;
                                }
                            }

                        };



                        // Each tile gets its own recognizer. The shared isNavigating flag makes
                        // one tap across all tiles win at a time.
                        var tgr_Click = new TapGestureRecognizer { Command = new Command(async (x) =>
                            {
                    
                                // Taps are ignored while a tile lookup is in flight. The flag is
                                // cleared only when the lookup returns no tile or fails, or again
                                // in OnAppearing when the page comes back into view.
                                if (!isNavigating)
                                {
                                    isNavigating = true;
                                    // Dims the tile and fades it back over 250 ms as tap feedback.
                                    // The fade is not awaited.
                                    grid_course.Opacity = 0.5;
                                    grid_course.FadeTo(1, 250);

                                    int tileProductId = 0;
                                    // If the AutomationId does not parse, tileProductId stays 0
                                    // and the lookup is sent with 0.
                                    Int32.TryParse(grid_course.AutomationId, out tileProductId);

                            DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                "GetProductTile",
                                new List<Param> {
                                    new Param("ProductId", tileProductId) }, (res_Tile) =>
                            {
                                // The result callback may arrive off the main thread, so
                                // navigation and the flag reset run on it.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                try
                                {


                                    var l_chosenProductT = DataManager.DataAccess.GetList<ProductTiles>(res_Tile, true);

                                    if (l_chosenProductT.Count > 0)
                                    {
                                        // Only the first tile returned is shown. isNavigating
                                        // stays true until OnAppearing runs again.
                                        Navigation.PushAsync(new ProductTile(DataManager, l_chosenProductT[0]));
                                    }
                                    else
                                    {
                                        isNavigating = false;
                                    }
                                    
                                }
                                catch (Exception e)
                                {
                                    DataManager.GenericFaultHandling(e);
                                    isNavigating = false;
                                }
                                });

                            });
                                }
                            })

                        };

                        grid_course.GestureRecognizers.Add(tgr_Click);
                        tgr_Click.NumberOfTapsRequired = 1;

                        sl_CourseList.Children.Add(grid_course);
                    }
                }

                // The entry starts disabled and a search from the refresh button disables it
                // again. It is re-enabled here, once results are drawn, or when the search fails.
                e_Search.IsEnabled = true;

                // The list is faded to full opacity on each redraw.
                sl_CourseList.FadeTo(1, 250);
                lbl_NoCourses.IsVisible = sl_CourseList.Children.Count == 0;

                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
            });
        }

        /// <summary>
        /// method for launching course
        /// </summary>

        public static void LaunchCourse(DataManager DataManager, int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            // Activity is recorded for every call, even when ProductId is 0 or below and nothing
            // is launched.
            DataManager.RecordActivity((int)Bravatec.Xamarin.Forms.DataManager.ActivityRecorded.Applications_Courses_View, "Courses - Launch ProductId:" + ProductId.ToString());

            var key = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "-" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0");

            if (ProductId > 0)
            {
                DataManager.CurrentCourseId = ProductId;
                // For a product this replaces the key built above. It joins the product id,
                // single-user id, multi-user id, an app scheme and "true" with tildes, using "0"
                // for a missing user. For example, product 42, no single user and multi user 9
                // give 42~0~9~<scheme>~true.
                key = ProductId + "~" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "~" +
                    (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0")
                    + "~" + string.Format("cplapps{0}://{1}", DataManager.Options.ApplicationId, DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower())
                    + "~" + "true";

                // SsoSet exchanges the session and key for an SSO value. The Guid text only labels
                // the launch: Custom, Scorm or a branding-based prefix, plus the runtime platform.
                DataManager.DataAccess.GetData("SsoSet", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Key",key),
                    new Param("Guid", "Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm ": DataManager.Options.BrandingName == "HPCCSystems" ? "HPCCSystems" : "") + "Course inside app - " + Device.RuntimePlatform.ToString())
                }, (result) =>
                {

                    try
                    {
                        // Parse errors and a missing Value are caught below and passed to
                        // GenericFaultHandling, so the course does not open.
                        var s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;

                        Device.BeginInvokeOnMainThread(async () =>
                        {


                            var cv = new CourseViewer(DataManager, "");

                            // Custom courses use their own host. Other courses use the test or
                            // live host, chosen by the test-webservice option. Each host gets the
                            // SSO value as a query parameter.
                            var url = CustomCourseId > 0 ? "https://customcourse.learning-provider.example/?sso=" + s_SsoGuid : Options.UseTestWebservice ? "https://coursedev.learning-provider.example/?SSO=" + s_SsoGuid : "https://course.learning-provider.example/?SSO=" + s_SsoGuid;

                            cv.wv_WebView.Source = url;

                            // The course opens in the device's external handler for the URL.
                            Device.OpenUri(new Uri(url));

                        });

                    }
                    catch (Exception e) { DataManager.GenericFaultHandling(e); }
                });
            }
        }
    }
}
