/*
 * Builds a campus search page: a fixed bar with a search icon and a text entry, above a scrolling
 * list of results from the campus search API. Tapping the icon, or emptying the entry, stores the
 * term in s_SearchTerm and schedules a fetch one second later. That fetch runs only if the field
 * still holds the same term, so a newer request replaces an older one. A successful fetch is drawn
 * on the main thread into sl_Entries, which is rebuilt from scratch each time, with one title per
 * category. Tapping a row fills the entry, deletes a history term and reloads, launches a course
 * through a sign-on key, or looks up a bookshelf resource and opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Bravatec.Core.Interfaces.Api.Campus;
using Bravatec.Core.Models.Api.Campus;
using Bravatec.Core.Models.Api.Campus.List;
using Bravatec.Core.Models.Api.Campus.Search;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Classes;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page that holds the search bar, the result list and the handlers for tapped rows; data
    /// access goes through dataManager and the Api built from it.
    /// </summary>
    public class CampusSearch : MenuContainerPage
    {
        /// <summary>
        /// Shared source of display options (fonts, colours, text sizes), the session id, the
        /// signed-in users and the data-access calls used throughout the page.
        /// </summary>
        DataManager dataManager;
        Entry e_Search;
        List<Channel> l_Results = new List<Channel>();
        /// <summary>
        /// Created once in the constructor from dataManager and used for the search request and the
        /// history delete.
        /// </summary>
        readonly Api Api = null;

        /// <summary>
        /// Latest term the user asked for; each delayed fetch compares its own term with this field
        /// when its timer fires and does nothing if they differ.
        /// </summary>
        string s_SearchTerm = "";

        /// <summary>
        /// Holds the drawn rows; DrawSearches clears it before adding new ones, so only one result
        /// set is shown at a time.
        /// </summary>
        StackLayout sl_Entries;

        /// <summary>
        /// Reset to 0 with Interlocked.Exchange at the end of each opening path in
        /// OpenBookshelfItem.
        /// </summary>
        double _isNavigating = 0;


        /// <summary>
        /// Builds the layout, wires the search handlers and starts an initial load with an empty
        /// term before assigning Content.
        /// </summary>
        public CampusSearch(DataManager dm) : base(false)
        {
            dataManager = dm;

            Api = new Api(dataManager);

            Grid mainLayout = new Grid();

            // Row 0 is a fixed 60-unit search bar; row 1 takes all remaining height for the
            // results.
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid g_Controls = new Grid
            {
                BackgroundColor = Color.White,
                Padding = 10
            };
            // Column 0 is a 40-unit square for the search icon; column 1 stretches to hold the
            // entry.
            g_Controls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            g_Controls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Invisible tap target for the search icon; it is added after the button and the icon
            // into the same cell, so it lies on top of them and receives the taps.
            BoxView box = new BoxView
            {
                AutomationId = "Campus Run Search",
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // The button and the SVG icon carry no handlers and only form the visible search
            // button; all three views share cell (0,0).
            g_Controls.Children.Add(new Button
            {
                Text = "",
                BackgroundColor = Color.LightGray,
                BorderColor = Color.LightGray,
                CornerRadius = 5,
                BorderWidth = 1
            });
            g_Controls.Children.Add(new SvgCachedImage
            {
                Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.icon_search.svg"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 10),
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30
            });
            g_Controls.Children.Add(box);

            e_Search = new Entry
            {
                BackgroundColor = Color.White,
                FontSize = dataManager.Options.PrimaryTextSize,
                FontFamily = dataManager.Options.TextFamily,
                PlaceholderColor = Color.FromHex("C6C6C6"),
                TextColor = dataManager.Options.DarkText,
                Placeholder = "Search...",
                Margin = new Thickness(10, 0),
                AutomationId = "Campus Main Search",
            };

            // The entry goes in column 1, row 0, beside the icon.
            g_Controls.Children.Add(e_Search, 1, 0);

            // Tapping the icon starts a search for the current entry text.
            box.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // The term is stored before the length check, so even a rejected short term
                    // replaces s_SearchTerm and cancels any fetch still waiting on an older term.
                    s_SearchTerm = e_Search.Text;
                    // At least three characters are required: "ab" shows the warning, "abc"
                    // schedules a search; null text also gets the warning.
                    if (e_Search.Text != null && e_Search.Text.Length > 2)
                    {
                        // Not awaited; the call only schedules a timer and returns at once.
                        GetSearchResultsAsync(e_Search.Text);
                    }
                    else
                    {
                        DisplayAlert("Warning", "Search term must be at least 3 characters", "OK");
                    }
                })
            });

            // Typing does not search; the handler acts only when the entry becomes blank, so
            // clearing the box brings back the default list.
            e_Search.TextChanged += async (object sender, TextChangedEventArgs e) =>
            {
                if (string.IsNullOrWhiteSpace(e_Search.Text))
                {
                    s_SearchTerm = "";
                    // The delayed fetch compares this text with the "" just stored, so the default
                    // list reloads when the entry is exactly empty.
                    GetSearchResultsAsync(e_Search.Text);
                }
            };

            g_Controls.Children.Add(e_Search);

            mainLayout.Children.Add(g_Controls);


            // A spacing of 2 leaves a thin gap between result rows.
            sl_Entries = new StackLayout
            {
                Spacing = 2
            };


            ScrollView scroller = new ScrollView
            {
                Content = sl_Entries,
                Orientation = ScrollOrientation.Vertical
            };


            // The scroll view fills the star-sized row 1 under the bar.
            mainLayout.Children.Add(scroller, 0, 1);


            // s_SearchTerm already holds "", so this first fetch passes its check and loads the
            // list from the autocomplete endpoint.
            GetSearchResultsAsync("");


            Content = mainLayout;
        }


        /// <summary>
        /// Asks the API whether it is enabled and blocks until the answer arrives; any exception,
        /// including one raised through Result, yields false.
        /// </summary>
        bool CheckIsApiEnabled()
        {
            try
            {
                DataManager dm = dataManager;

                // The call runs on the thread pool and t.Result waits on it, so the caller's
                // thread is held for the whole request.
                Task<bool> t = Task.Run(async () =>
                {
                    return await new Api(dm).IsApiEnabled();
                });

                if(t.Result)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Despite the async modifier, nothing here is awaited; the method schedules a one-shot
        /// timer and returns immediately, and the work happens when the timer fires a second later.
        /// </summary>
        async void GetSearchResultsAsync(string searchTerm)
        {

            // The callback runs on the UI thread, so the search itself runs on a worker thread,
            // where the blocking t.Result below does not hold up the UI.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Debounce check: if the user searches "math" and then "maths" within the second,
                // the first timer sees s_SearchTerm = "maths" and skips its fetch, so only the
                // latest term reaches the API.
                if (s_SearchTerm == searchTerm) Task.Run(() =>
                {
                    List<Channel> l_Channels = new List<Channel>();
                    bool suc = false;

                    string code = "";

                    // A blank term queries the autocomplete endpoint instead of running a term
                    // search.
                    if (string.IsNullOrWhiteSpace(searchTerm))
                    {
                        code = "/autocomplete";
                    }
                    else
                    {
                        // The term is URL-encoded, so a term holding "&" or "#" reaches the API whole.
                        code = "?term=" + Uri.EscapeDataString(searchTerm) + "&IncludeContent=false&IncludeSmart=false";
                    }

                    try
                    {
                        // CallApiAsync yields a pair of a success flag and the parsed channel
                        // list; reading Result blocks this worker thread until the request ends.
                        Task<(bool, List<Channel>)> t = Task.Run(async () =>
                            {
                                return await Api.CallApiAsync<List<Channel>>("/v1/campus/search" + code);
                            }
                        );

                        // Both values come from the same finished task, so the second Result read
                        // does not wait again.
                        suc = t.Result.Item1;
                        l_Channels = t.Result.Item2;
                    }
                    catch (Exception)
                    {

                    }

                    // A thrown exception is swallowed above and leaves suc false, so network
                    // faults and API-reported failures both end in the same alert.
                    if (!suc)
                    {
                        SomethingWentWrong();
                    }
                    else
                    {
                        // The list is rebuilt from views, which must happen on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DrawSearches(l_Channels);
                        });
                    }
                });

                return false; // True = Repeat again, False = Stop the timer
            });
        }


        /// <summary>
        /// Deletes one term from the search history, then reloads the list for whatever the entry
        /// now holds; any failure is ignored and the list is left as it is.
        /// </summary>
        async void ArchiveSearchTermAsync(string searchTerm)
        {
            try
            {
                // The DELETE goes to the history endpoint with the term URL-encoded in the query
                // string.
                await Api.CallApiAsync<int>("/v1/campus/search/history?term=" + Uri.EscapeDataString(searchTerm), RequestMethod.DELETE);

                // The reload passes through the same one-second check, so it only runs if the
                // entry text still equals s_SearchTerm.
                GetSearchResultsAsync(e_Search.Text);
            }
            catch { }
        }


        /// <summary>
        /// Replaces the visible results with one title row per non-empty channel, followed by up to
        /// 50 item rows whose layout and tap action depend on the channel's Category.
        /// </summary>
        void DrawSearches(List<Channel> l_Channels)
        {
            sl_Entries.Children.Clear();

            foreach (Channel channel in l_Channels)
            {
                // Channels without children produce neither a title nor rows.
                if (channel.Children.Count > 0)
                {
                    // Title row: two equal rows and a 60-unit left column, so the category label
                    // sits in the lower right cell, past the width reserved for icons.
                    Grid titleGrid = new Grid
                    {
                        HeightRequest = 60,
                    };
                    titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
                    titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    // Placed at column 1, row 1, so the category name sits in the lower half, in
                    // line with the item text below it.
                    titleGrid.Children.Add(new Label
                    {
                        Text = channel.Category,
                        TextColor = dataManager.Options.DarkGrey,
                        FontFamily = dataManager.Options.TextFamily,
                        FontSize = dataManager.Options.SecondaryTextSize
                    }, 1, 1);

                    sl_Entries.Children.Add(titleGrid);

                    // Per-channel counter starting at 1, used only in AutomationId values, so ids
                    // repeat across channels.
                    int count = 0;
                    // At most 50 items are drawn per channel; Cast throws InvalidCastException if
                    // a child is not a Result.
                    foreach (Result result in channel.Children.Take(50).Cast<Result>())
                    {
                        count++;

                        // A fresh grid is made for each item, but it is added to the list only in
                        // the three known category branches, so other categories show their title
                        // with no rows.
                        Grid g_Result = new Grid();

                        switch (channel.Category)
                        {
                            // "Smart" and "Search" items share one layout: an optional picture on
                            // the left, the name in the taller top row and the item's category
                            // below it.
                            case "Smart":
                            case "Search":
                                g_Result.HeightRequest = 80;

                                g_Result.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                                g_Result.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                                g_Result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                                g_Result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                                // A null Icon draws no picture and the Auto column collapses; a
                                // blank one uses DefaultSource; anything else must be an absolute
                                // URI, or new Uri throws.
                                if (result.Icon != null)
                                {
                                    ImageSource imageSource;
                                    if (string.IsNullOrWhiteSpace(result.Icon))
                                    {
                                        imageSource = DefaultSource(result);
                                    }
                                    else
                                    {
                                        imageSource = ImageSource.FromUri(new Uri(result.Icon));
                                    }

                                    // The arguments are left, right, top, bottom: the picture
                                    // takes column 0 and spans rows 0 and 1.
                                    g_Result.Children.Add(new CachedImageExtended()
                                    {
                                        BackgroundColor = Color.FromHex("EAEAEF"),
                                        Source = imageSource,
                                        DownsampleToViewSize = true,
                                        Margin = 10,
                                        HeightRequest = 80,
                                        WidthRequest = 80,
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center
                                    }, 0, 1, 0, 2);
                                }

                                // The name sits in row 0, limited to two lines with a trailing
                                // ellipsis.
                                g_Result.Children.Add(new Label
                                {
                                    Text = result.Name,
                                    FontSize = dataManager.Options.PrimaryTextSize,
                                    TextColor = dataManager.Options.DarkText,
                                    FontFamily = dataManager.Options.TextFamily,
                                    Margin = new Thickness(10, 5),
                                    VerticalTextAlignment = TextAlignment.Center,
                                    MaxLines = 2,
                                    LineBreakMode = LineBreakMode.TailTruncation
                                }, 1, 0);

                                g_Result.Children.Add(new Label
                                {
                                    Text = result.Category,
                                    FontSize = dataManager.Options.SmallTextSize,
                                    TextColor = dataManager.Options.DarkText,
                                    FontFamily = dataManager.Options.TextFamilyLight,
                                    Margin = new Thickness(10, 0),
                                }, 1, 1);

                                // A one-unit separator in column 1 covers both rows and is pushed
                                // to the bottom edge of the item.
                                g_Result.Children.Add(new BoxView
                                {
                                    HeightRequest = 1,
                                    VerticalOptions = LayoutOptions.End,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Color = Color.FromHex("F4F4F6")
                                }, 1, 2, 0, 2);

                                g_Result.AutomationId = "Campus Search Item " + count;

                                // The foreach variable is new for each pass, so each row's command
                                // opens its own result.
                                g_Result.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(() =>
                                    {
                                        Object_Tapped(result);
                                    })
                                });

                                sl_Entries.Children.Add(g_Result);
                                break;





                            // "Popular" items are single 40-unit text rows that copy their text
                            // into the search box.
                            case "Popular":
                                int rowheight = 40;
                                Label lbl_Popular = new Label
                                {
                                    Text = result.Name,
                                    FontSize = dataManager.Options.PrimaryTextSize,
                                    TextColor = dataManager.Options.DarkText,
                                    Margin = new Thickness(20, 0, 40, 0),
                                    VerticalTextAlignment = TextAlignment.Center,
                                    HeightRequest = rowheight,
                                    MaxLines = 1,
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    AutomationId = "Campus Search Item " + count,
                                    FontFamily = dataManager.Options.TextFamily
                                };

                                lbl_Popular.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(() =>
                                    {
                                        // Setting the text does not start a search, because
                                        // TextChanged only reacts to blank text; the user still
                                        // has to tap the icon.
                                        e_Search.Text = lbl_Popular.Text;
                                    })
                                });

                                g_Result.Children.Add(lbl_Popular);

                                sl_Entries.Children.Add(g_Result);
                                break;





                            // "History" items show the past term on a rounded grey pill, with a
                            // delete cross at the right.
                            case "History":
                                int rowheightH = 50;


                                // One fixed 50-unit row; the columns are created implicitly by the
                                // children placed in columns 0 and 1.
                                g_Result.RowDefinitions.Add(new RowDefinition
                                {
                                    Height = new GridLength(rowheightH, GridUnitType.Absolute)
                                });


                                // The pill spans columns 0 to 1 in row 0, behind the label and the
                                // cross.
                                g_Result.Children.Add(new BoxView
                                {
                                    Color = Color.FromHex("EAEAEF"),
                                    CornerRadius = 20,
                                    HeightRequest = rowheightH,
                                    VerticalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(10, 5),
                                }, 0, 2, 0, 1);


                                Label lbl_History = new Label
                                {
                                    Text = result.Name,
                                    TextColor = dataManager.Options.DarkText,
                                    Margin = new Thickness(20, 0, 40, 0),
                                    VerticalTextAlignment = TextAlignment.Center,
                                    MaxLines = 1,
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    AutomationId = "Campus Search Item " + count,
                                    FontFamily = dataManager.Options.TextFamily,
                                    FontSize = dataManager.Options.PrimaryTextSize
                                };

                                lbl_History.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(() =>
                                    {
                                        // As with a popular term, tapping refills the entry
                                        // without searching.
                                        e_Search.Text = lbl_History.Text;
                                    })
                                });

                                g_Result.Children.Add(lbl_History);



                                // The cross is a 20-unit image, right-aligned in column 1.
                                CachedImageExtended img_Delete = new CachedImageExtended()
                                {
                                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png"),
                                    DownsampleToViewSize = true,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.End,
                                    HeightRequest = 20,
                                    WidthRequest = 20,
                                    Margin = new Thickness(20, 0)
                                };


                                g_Result.Children.Add(img_Delete, 1, 0);

                                // A transparent box over the cross takes the taps for it, across
                                // the whole of column 1.
                                BoxView box_Delete = new BoxView
                                {
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Color = Color.Transparent,
                                    AutomationId = "Campus Search Delete Item " + count
                                };

                                box_Delete.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(async () =>
                                    {

                                        // FadeTo is not awaited, so the next line hides the row at
                                        // once.
                                        g_Result.FadeTo(0, 2000);
                                        g_Result.IsVisible = false; //stop accidental tapping

                                        // After the server delete the list is reloaded, which
                                        // removes the row for good.
                                        ArchiveSearchTermAsync(result.Name);
                                    })
                                });


                                g_Result.Children.Add(box_Delete, 1, 0);

                                sl_Entries.Children.Add(g_Result);
                                break;
                        }
                    }
                }
            }


            // The placeholder only shows when nothing was added, that is, when the list was empty
            // or every channel had no children.
            if (sl_Entries.Children.Count == 0)
            {
                sl_Entries.Children.Add(new Label
                {
                    Text = "No Results Found...",
                    TextColor = dataManager.Options.DarkText,
                    Margin = new Thickness(20, 0, 40, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HeightRequest = 60,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontFamily = dataManager.Options.TextFamily,
                    FontSize = dataManager.Options.SecondaryTextSize
                });
            }
        }


        /// <summary>
        /// Acts on the first action of a tapped search result: eLearning results launch a course,
        /// Bookshelf results fetch the resource, and other categories show an alert; results with
        /// no actions are ignored.
        /// </summary>
        void Object_Tapped(Result result)
        {
            if (result.Action != null && result.Action.Count > 0)
            {
                Bravatec.Core.Models.Api.Campus.List.Action action;
                Object value;

                // Only the first action is used, and the value of its first property is the id,
                // parsed as an int below; a non-numeric value makes int.Parse throw.
                action = result.Action.First();
                value = action.Properties.First().Value;

                switch (result.Category)
                {
                    case "eLearning":
                        // An action valued "Product" with value 12 calls LaunchCourse(12, 0, ...);
                        // "CustomCourse" with value 9 calls LaunchCourse(0, 9, ...); any other
                        // value calls LaunchCourse(0, 0, ...), which only records the activity.
                        if ((action.Value).ToString() == "Product")
                        {
                            LaunchCourse(int.Parse(value.ToString()), action.Value.ToString() == "CustomCourse" ? int.Parse(value.ToString()) : 0, "", false);
                        }
                        else
                        {
                            LaunchCourse(0, action.Value.ToString() == "CustomCourse" ? int.Parse(value.ToString()) : 0, "", false);
                        }
                        break;

                    case "Bookshelf":
                        // Looks up the resource by id; the result arrives in
                        // GetResourcesCompleted.
                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetResourceById", new List<Param>
                        {
                            new Param("ResourceId", int.Parse(value.ToString()))
                        }, GetResourcesCompleted);
                        break;

                    default:
                        // Shown for categories other than eLearning and Bookshelf.
                        DisplayAlert("Oops", "Unsupported object type", "OK");
                        break;
                }
            }
        }


        /// <summary>
        /// Image source for results whose Icon is present but blank.
        /// </summary>
        private ImageSource DefaultSource(Result result)
        {
            return ImageSource.FromResource($"");
        }


        /// <summary>
        /// Handles the resource lookup: a single matching resource is opened either from its own
        /// web address or from a storage URL fetched for its file name; errors go to
        /// GenericFaultHandling.
        /// </summary>
        void GetResourcesCompleted(IAsyncResult result)
        {
            try
            {
                List<Resources> lr = dataManager.DataAccess.GetList<Resources>(result);

                // Zero or several matches open nothing.
                if (lr.Count == 1)
                {
                    Resources r = lr.FirstOrDefault();

                    // Check for a URL first
                    if (r.FileName.ToLower().StartsWith("http://", StringComparison.Ordinal) || r.FileName.ToLower().StartsWith("https://", StringComparison.Ordinal))
                    {
                        OpenBookshelfItem(Convert.ToInt32(r.ResourceId), r.FileName, r.Description);
                    }
                    else
                    {
                        // Stored files are looked up in the "resources" container under the id and
                        // name joined by an underscore; for example, ResourceId 42 and "guide.pdf"
                        // give "42_guide.pdf".
                        dataManager.DataAccess.GetData("GetAzureStorageUrl",
                                                       new List<Param>
                                                        {
                                                            new Param("Session", dataManager.SessionId),
                                                            new Param("ContainerName", "resources"),
                                                            new Param("FileName", Convert.ToInt32(r.ResourceId).ToString() + "_" + r.FileName)
                                                        },
                                                       azureres =>
                        {
                            // The returned value is the address that is then opened.
                            string azurefilename = dataManager.DataAccess.GetObject<StringResult>(azureres).Value;
                            OpenBookshelfItem(Convert.ToInt32(r.ResourceId), azurefilename, r.Description);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Reports exceptions thrown while reading the list or building the storage
                // request.
                dataManager.GenericFaultHandling(e);
            }
        }


        /// <summary>
        /// Records the view, then opens the resource by file type and platform: text types in an
        /// in-app HTML page, most Android files through the system, PDFs on older Android through
        /// the device, and other cases in a web view or the browser.
        /// </summary>
        void OpenBookshelfItem(int ResourceId, string Url, string Description, string resourceType = null)
        {
            // The view is recorded first, whatever happens when the resource is opened.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                                                 "MarkResourceViewed",
                                                 new List<Param>
                                                    {
                                                    new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                                                    new Param("ResourceId", ResourceId)
                                                    },
                                                 dataManager.MarkResourceViewedCompleted);


            // Grid holding a spinner until the web view first reports a navigation.
            Grid openPage = new Grid
            {
                BackgroundColor = Color.White
            };

            ActivityIndicator pageLoader = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsEnabled = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            openPage.Children.Add(pageLoader, 0, 0);

            // For FileType.Text, the address is embedded as a full-width image in a small HTML
            // page.
            if (FileTypeExtentions.GetFileType(Url) == FileType.Text)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Inline CSS removes margins and padding and sets a fixed background, text
                    // colour and font.
                    string borderme = "html,body { ";
                    borderme += "margin:0; ";
                    borderme += "padding:0; ";
                    borderme += "background: #FFFFFF; ";
                    borderme += "color: #242424; ";
                    borderme += "font-size:13px; ";
                    borderme += "font-family: Verdana, Geneva, sans-serif; ";
                    borderme += "}";

                    string s = "<html>";
                    s += "<head>";
                    s += "<style type=\"text/css\"> " + borderme + " </style>";
                    s += "</head>";
                    s += "<body>";
                    // GetUrl turns the stored address into the image source.
                    s += "<div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + HelperMethods.GetUrl(Url) + "\" /></div>";
                    s += "</body>";
                    s += "</html>";

                    ContentPage cp_Page = new ContentPage
                    {
                        Title = Description,
                        BackgroundColor = dataManager.Options.PageBackground
                    };

                    CustomWKWebView wv = new CustomWKWebView
                    {
                        BackgroundColor = dataManager.Options.PageBackground,
                        IsVisible = true
                    };

                    openPage.Children.Add(wv, 0, 0);

                    // The first Navigated event removes the spinner; later events find it gone and
                    // do nothing.
                    wv.Navigated += (object sender, WebNavigatedEventArgs e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (pageLoader != null)
                            {
                                if (openPage.Children.Contains(pageLoader))
                                {
                                    wv.IsVisible = true;
                                    openPage.Children.Remove(pageLoader);
                                }
                            }
                        });
                    };

                    // The HTML is set after the handler is attached, so the first navigation is
                    // caught.
                    wv.Source = new HtmlWebViewSource { Html = s };

                    Navigation.PushAsync(cp_Page);

                    NavigationPage.SetHasNavigationBar(cp_Page, dataManager.Options.ShowNavBarMenu);

                    // iOS pages get a back button; other platforms hide it.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        NavigationPage.SetHasBackButton(cp_Page, true);
                    }
                    else
                    {
                        NavigationPage.SetHasBackButton(cp_Page, false);
                    }

                    cp_Page.Content = wv;


                    // Reset inside the queued action, so it happens after the page is pushed.
                    Interlocked.Exchange(ref _isNavigating, 0);
                });
            }
            else
            {
                // On Android, files other than video and web links are handed to the system rather
                // than shown in the app.
                if (Device.RuntimePlatform == "Android" && FileTypeExtentions.GetFileType(Url) != FileType.Video && FileTypeExtentions.GetFileType(Url) != FileType.Url)
                {
                    if (FileTypeExtentions.GetFileType(Url) == FileType.Pdf)
                    {
                        // May be null when no IDevice implementation is registered; the branches
                        // below handle that case.
                        IDevice dev = DependencyService.Get<IDevice>();

                        // On old API levels the PDF is downloaded and opened by the device once
                        // storage permission is granted; without it the user is warned.
                        if (dev != null && dev.OldAPILevel())
                        {

                            try
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // Storage permission is only checked, not requested; without
                                    // it the user sees a translated warning.
                                    Plugin.Permissions.Abstractions.PermissionStatus result = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                                    if (result != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                                    {
                                        await DisplayAlert(
                                            HelperMethods.GetTranslationText("Need Access", dataManager),
                                            HelperMethods.GetTranslationText("This app requires access to storage in order to download files", dataManager),
                                            "OK"
                                        );

                                    }
                                    else
                                    {
                                        // With permission granted, the device service opens the
                                        // document by id and address; the completion callback is
                                        // empty.
                                        dev.IntentDocument(ResourceId, Url, d => { }, resourceType);
                                    }
                                });
                            }
                            catch { }
                        }
                        else
                        {
                            if (dev != null)
                            {
                                // Non-ASCII characters are encoded and spaces become %20, so "My
                                // File.pdf" becomes "My%20File.pdf".
                                HelperMethods.OpenLinkInNewPage(StringExtentions.EncodeNonAsciiCharacters(Url).Replace(" ", "%20"));
                            }
                            else
                            {
                                Device.OpenUri(new Uri(Url, UriKind.Absolute));
                            }
                        }
                    }
                    else
                    {
                        // Needs an absolute address; new Uri throws on a relative one.
                        Device.OpenUri(new Uri(Url, UriKind.Absolute));
                    }

                   
                    // Reset right after the synchronous Android launches.
                    Interlocked.Exchange(ref _isNavigating, 0);
                }
                else
                {
                    // Handles iOS and other platforms, plus Android video files and web links.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ContentPage cp_Page = new ContentPage
                        {
                            Title = Description,
                            BackgroundColor = dataManager.Options.PageBackground
                        };

                        NavigationPage.SetHasNavigationBar(cp_Page, dataManager.Options.ShowNavBarMenu);

                        if (Device.RuntimePlatform == "Android")
                        {
                            // On Android the address goes to the system and the page built above
                            // is not pushed.
                            Device.OpenUri(new Uri(HelperMethods.GetUrl(Url)));

                        }
                        else
                        {
                            // On other platforms the page shows the resource in a web view and is
                            // pushed onto the stack.
                            WebView wv = new WebView
                            {
                                BackgroundColor = dataManager.Options.PageBackground,
                                Source = HelperMethods.GetUrl(Url)
                            };

                            cp_Page.Content = wv;
                            Navigation.PushAsync(cp_Page);
                        }


                        Interlocked.Exchange(ref _isNavigating, 0);
                    });
                }
            }
        }


        /// <summary>
        /// Records the launch; then, if either id is positive, builds a sign-on key, sends it with
        /// SsoSet and opens the course address with the returned guid.
        /// </summary>
        public void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            dataManager.RecordActivity((int)Bravatec.Xamarin.Forms.DataManager.ActivityRecorded.Applications_Courses_View, "Courses - Launch ProductId:" + ProductId.ToString());

            string Key = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-" + ((dataManager.SingleUser != null ? dataManager.SingleUser.SingleId.ToString() : "0") + "-" + (dataManager.MultiUser != null ? dataManager.MultiUser.MultiUserId.ToString() : "0"));

            // When both ids are 0, only the activity record above is written.
            if (ProductId > 0 || CustomCourseId > 0)
            {
                // A product id wins over a custom course id, and only a product id sets
                // CurrentCourseId.
                if (ProductId > 0)
                {
                    dataManager.CurrentCourseId = ProductId;
                    Key = ProductId + "~" + (dataManager.SingleUser != null ? dataManager.SingleUser.SingleId.ToString() : "0") + "~" + (dataManager.MultiUser != null ? dataManager.MultiUser.MultiUserId.ToString() : "0") + "~" + "cplapps" + dataManager.Options.ApplicationId + "://" + DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower() + "~true";
                }
                else
                {
                    Key = CustomCourseId + "~" + (dataManager.SingleUser != null ? dataManager.SingleUser.SingleId.ToString() : "0") + "~" + (dataManager.MultiUser != null ? dataManager.MultiUser.MultiUserId.ToString() : "0") + "~" + "cplapps" + dataManager.Options.ApplicationId + "://" + DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower() + "~true";
                }

                // The Guid text names the launch; for example, a custom course on iOS gives
                // "Launch Custom Course inside app - iOS". Custom takes precedence over Scorm, and
                // one branding name adds its own tag.
                dataManager.DataAccess.GetData("SsoSet",
                                               new List<Param> {
                                                    new Param("Session", dataManager.SessionId),
                                                    new Param("Key", Key),
                                                    new Param("Guid", "Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm " : (dataManager.Options.BrandingName == "FenvoMex" ? "FenvoMex" : "")) + "Course inside app - " + Device.RuntimePlatform.ToString())
                                               },
                                               delegate (IAsyncResult result)
                                               {
                                                   try
                                                   {
                                                       // The call returns the guid that goes into the
                                                       // course address.
                                                       string s_SsoGuid = dataManager.DataAccess.GetObject<StringResult>(result).Value;

                                                       Device.BeginInvokeOnMainThread(async () =>
                                                       {
                                                           CourseViewer cv_Course = new CourseViewer(dataManager, "");

                                                           // Custom courses use their own host with an "sso"
                                                           // parameter; other courses use the test or live
                                                           // course host, chosen by UseTestWebservice, with
                                                           // "SSO".
                                                           string address = (CustomCourseId > 0 ? ("https://customcourse.learning.example/?sso=" + s_SsoGuid) : (Bravatec.Xamarin.Forms.Options.UseTestWebservice ? ("https://coursedev.learning.example/?SSO=" + s_SsoGuid) : ("https://course.learning.example/?SSO=" + s_SsoGuid)));

                                                           cv_Course.wv_WebView.Source = address;

                                                           // The address is set on a new CourseViewer and also
                                                           // opened through the system with Device.OpenUri.
                                                           Device.OpenUri(new Uri(address));
                                                       });
                                                   }
                                                   catch (Exception ex)
                                                   {
                                                       dataManager.GenericFaultHandling(ex);
                                                   }
                                               });
            }
        }


        /// <summary>
        /// Shows the connection alert by queuing it on the main thread, so it can be called from
        /// any thread; GetSearchResultsAsync calls it from a worker.
        /// </summary>
        void SomethingWentWrong()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert("Something went wrong", "An error occurred while trying to retrieve the requested data. Please check your connection and try again.", "OK");
            });
        }
    }
}
