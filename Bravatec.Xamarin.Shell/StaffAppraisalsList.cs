/*
 * Lists the other people whose appraisal assignments the signed-in user can see, one row per
 * employee. Each row shows a count of assignments that await the user as line manager or as
 * manager. The constructor builds the layout and then either requests assignments or reuses those
 * the parent page already holds. GetAppraisalsCompleted groups them by employee and hands them to
 * DrawStaffAppraisals, which filters, sorts and pages them into the ListView. A filter overlay
 * edits the shared fields ArchiveState, FilterStates and UncheckAll, and closing it resets paging
 * and redraws. Scrolling to the last loaded row draws the next batch of 100, and tapping a row
 * opens that employee's assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Controls;
using Xamarin.Forms;
using FFImageLoading.Forms;
using System.Collections.ObjectModel;

namespace Bravatec.Xamarin.Shell
{
    public class StaffAppraisalsList : MenuContainerPage
    {
        /// <summary>
        /// Every employee found in the loaded assignments, built by GetAppraisalsCompleted. Each
        /// redraw refilters this same list instead of loading the data again.
        /// </summary>
        List<ParentAppraisalAssigns> l_AllStaffNameAssigns = new List<ParentAppraisalAssigns>();
        DataManager DataManager;
        Label lbl_NoStaffAppraisalsMsg;
        /// <summary>
        /// Page size: the number of names each DrawStaffAppraisals call adds to the list.
        /// </summary>
        int i_Batch = 100;
        AppraisalsPage s_ParentPage;
        /// <summary>
        /// The assignments after the parent page's filtering, the same list object as
        /// s_ParentPage.l_Assigns.
        /// </summary>
        List<AppraisalAssignView> l_Assigns;
        /// <summary>
        /// The assignments without the user's own ones. It is null until loading completes, which
        /// FilterScreen checks so that it cannot open early.
        /// </summary>
        List<AppraisalAssignView> l_StaffAssigns;
        List<AppraisalAssignView> l_StaffNames;
        /// <summary>
        /// The rows currently shown. Each page appends to it and the whole list is wrapped again as
        /// the ItemsSource, so CloseFilterScreen empties it whenever paging restarts.
        /// </summary>
        List<StaffNameListItem> l_StaffNamesLV = new List<StaffNameListItem>();

        ActivityIndicator ai_Loading;
        FontLabel fl_Filter;
        BackgroundButton btn_ApplyFilters;
        Bravatec.Xamarin.Forms.Controls.Checkbox cb_Archived;
        Bravatec.Xamarin.Forms.Controls.Checkbox cb_Current;
        /// <summary>
        /// The statuses the user has ticked. Null means no single status is picked; cb_StateChanged
        /// sets it back to null rather than leaving an empty list.
        /// </summary>
        List<string> FilterStates;
        /// <summary>
        /// True when the Archive view is chosen. It starts false, which matches the first draw
        /// showing current assignments.
        /// </summary>
        bool ArchiveState;
        Grid g_Main;
        /// <summary>
        /// The number of filtered, sorted names skipped before the current page. It grows by 100
        /// per page and is reset to 0 before each full redraw.
        /// </summary>
        int i_Skip;
        ListView lv_StaffNames;
        /// <summary>
        /// True once "All" is unticked or a single status is picked. With a null FilterStates it
        /// makes DrawStaffAppraisals hide every assignment.
        /// </summary>
        bool UncheckAll;
        /// <summary>
        /// A new recognizer is made each time the filter screen opens and is tied to that screen's
        /// close button.
        /// </summary>
        TapGestureRecognizer tap_CloseScreen = new TapGestureRecognizer();
        /// <summary>
        /// The names already turned into rows, in draw order. Its count and last entry tell
        /// Lv_StaffNames_ItemAppearing when the bottom of the loaded rows has been reached.
        /// </summary>
        List<ParentAppraisalAssigns> l_DrawnStaffNames = new List<ParentAppraisalAssigns>();


        public StaffAppraisalsList(DataManager dataManager, AppraisalsPage ParentPage) : base(false)
        {
            DataManager = dataManager;
            s_ParentPage = ParentPage;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // The main grid has three rows: an 80-high filter bar, an Auto row for the navigation
            // buttons, and the list area filling the rest.
            g_Main = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            g_Main.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(80)
            });
            g_Main.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            g_Main.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });


            #region Build Filter Bar

            // The filter bar has a 30-wide icon column and a label column. CloseFilterScreen later
            // rewrites the label to show the chosen statuses.
            Grid g_Filter = new Grid();
            g_Filter.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(30)
            });
            g_Filter.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            var fil = new CachedImageExtended
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreOptionsBlack.png"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = 0
            };

            fl_Filter = new FontLabel
            {
                Text = "Filters",
                TextColor = dataManager.Options.DarkerGrey,
                FontFamily = DataManager.Options.TextFamilyLight,
                FontSize = dataManager.Options.SecondaryTextSize,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            g_Filter.Children.Add(fil, 0, 0);
            g_Filter.Children.Add(fl_Filter, 1, 0);
            // Moves the icon below the label in the grid's drawing order.
            g_Filter.LowerChild(fil);

            Frame fr_Filter = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 0),
                Content = g_Filter,
                HeightRequest = 70,
                Margin = 10
            };

            g_Main.Children.Add(fr_Filter);

            // A tap on the frame and a tap on the icon both open the filter screen.
            fr_Filter.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x => FilterScreen())
            });

            fil.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x => FilterScreen())
            });

            #endregion

            // The navigation buttons are added only when a multi-user context exists. Otherwise
            // row 1 holds nothing and its Auto height stays empty.
            if (DataManager.MultiUser != null)
            {
                g_Main.Children.Add(new AppraisalsNavButtons(DataManager, s_ParentPage, AppraisalsPage.AppraisalsPages.StaffAppraisals), 0, 1);
            }

            #region Build ListView
            Grid g_List = new Grid
            {
                RowSpacing = 0
            };

            g_List.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            g_List.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            Grid g_Header = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10
            };

            g_Header.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            });

            // Rows use the ListViewStaffAppraisals cell, whose properties bind to
            // StaffNameListItem by name.
            lv_StaffNames = new ListView
            {
                RowHeight = 60,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None
            };

            g_List.Children.Add(lv_StaffNames, 0, 1);

            // ItemAppearing drives paging. Its handler detaches itself before drawing a page, and
            // DrawStaffAppraisals attaches it again afterwards.
            lv_StaffNames.ItemTapped += Lv_StaffNames_ItemTapped;
            lv_StaffNames.ItemAppearing += Lv_StaffNames_ItemAppearing;
            lv_StaffNames.ItemTemplate = new DataTemplate(typeof(ListViewStaffAppraisals));
            #endregion

            // The spinner starts visible and running. DrawStaffAppraisals stops and hides it once
            // rows are set, and the paging handler starts it again while the next batch is drawn.
            ai_Loading = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The list, the spinner and the empty message all sit in row 2 and overlap, so their
            // IsVisible settings decide what shows.
            g_Main.Children.Add(g_List, 0, 2);
            g_Main.Children.Add(ai_Loading, 0, 2);

            lbl_NoStaffAppraisalsMsg = new Label
            {
                IsVisible = false,
                FontSize = dataManager.Options.SecondaryTextSize,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dataManager.Options.TextFamily
            };

             // Uses the configured title for "Team Appraisals" when one exists, lowercased: a
             // title of "Staff Reviews" gives "No staff reviews".
             lbl_NoStaffAppraisalsMsg.Text = DataManager.Options.StaffTitles != null && DataManager.Options.StaffTitles.Keys.Contains("Team Appraisals") ? $"No {DataManager.Options.StaffTitles["Team Appraisals"].ToLower()}" : "No Team Appraisals";

            g_Main.Children.Add(lbl_NoStaffAppraisalsMsg, 0, 2);

            // For two MultiId values the message is replaced outright. These checks run after the
            // title lookup, so they win over it.
            if (DataManager.MultiUser?.MultiId == 93227)
            {
                lbl_NoStaffAppraisalsMsg.Text = "No Staff Data";
            }
            if (DataManager.MultiUser?.MultiId == 89672)
            {
                lbl_NoStaffAppraisalsMsg.Text = "No Team Found";
            }

            // With a background image, the image and the main grid share one cell, image first so
            // it draws underneath. The grid, header and list are made transparent so the image
            // shows through them.
            if (dataManager.Options.PageBackgroundImageSource != null)
            {
                var gOuter = new Grid();

                gOuter.Children.Add(new Image
                {
                    Source = dataManager.Options.PageBackgroundImageSource,
                    Aspect = Aspect.AspectFill
                });
                gOuter.Children.Add(g_Main);
                g_Main.BackgroundColor = Color.Transparent;
                g_Header.BackgroundColor = Color.Transparent;
                lv_StaffNames.BackgroundColor = Color.Transparent;
                Content = gOuter;
            }
            else
            {
                Content = g_Main;
            }

            // Assignments are fetched only when the parent page holds none yet. The completed
            // result is stored on the parent, so the fetch is shared between the appraisal
            // screens; assignments the parent already holds are drawn at once.
            if (s_ParentPage.l_Assigns == null)
            {

                // The stored procedure gets fixed appraisal and flag parameters, and
                // GetAppraisalsCompleted receives the result as its callback.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAssignViewByAppraisalId", new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser?.MultiUserId),
                    new Param("AppraisalId", 389),
                    new Param("Exclude", 1),
                    new Param("HtmlIntro", true)
                }, GetAppraisalsCompleted);
            }
            else
            {
                // Null is safe here because GetAppraisalsCompleted reads the result only when the
                // parent's list is still null.
                GetAppraisalsCompleted(null);
            }
        }



        /// <summary>
        /// Loads the next page when the last drawn row comes into view, and only if the previous
        /// page was full (drawn count at least i_Skip + i_Batch). With 100 rows drawn and i_Skip at
        /// 0, the 100th row appearing moves i_Skip to 100, and names 101 to 200 are drawn. With 160
        /// names, the second page leaves 160 below 200, so no more pages are asked for.
        /// </summary>
        void Lv_StaffNames_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Rows are StaffNameListItem objects, which derive from ParentAppraisalAssigns, so
            // this test matches them.
            if (e.Item is ParentAppraisalAssigns)
            {
                ParentAppraisalAssigns aav = e.Item as ParentAppraisalAssigns;

                if (l_DrawnStaffNames.Count >= i_Skip + i_Batch && l_DrawnStaffNames.Last().MultiUserId == aav.MultiUserId)
                {
                    i_Skip = i_Skip + 100;
                    // Detaching the handler keeps rows that appear during the draw from asking for
                    // the same page again. DrawStaffAppraisals attaches it after setting the new
                    // ItemsSource.
                    lv_StaffNames.ItemAppearing -= Lv_StaffNames_ItemAppearing;

                    ai_Loading.IsRunning = true;
                    ai_Loading.IsVisible = true;

                    // The next page keeps the archive choice of the filter screen.
                    DrawStaffAppraisals(l_AllStaffNameAssigns, !ArchiveState);
                }
            }

        }

        /// <summary>
        /// Asks the navigation buttons, after a delay, to scroll into view for the given device
        /// width. It acts only when the first child of the content Grid is the AppraisalsNavButtons
        /// control; Content is a Grid in both layouts the constructor builds.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)Content).Children[0] is AppraisalsNavButtons)
            {
                ((AppraisalsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// Runs either as the data-access callback or directly with null. It keeps or parses the
        /// parent's list, drops assignments whose term is "Mojo", drops listed appraisal ids for
        /// one MultiId, removes the user's own assignments, and groups the rest by employee. It
        /// then resets paging and draws the current assignments. Any exception is passed to
        /// GenericFaultHandling.
        /// </summary>
        void GetAppraisalsCompleted(IAsyncResult result)
        {
            try
            {
               // The ?? keeps a list that is already loaded and parses the async result only when
               // the parent holds nothing.
               s_ParentPage.l_Assigns = s_ParentPage.l_Assigns ?? DataManager.DataAccess.GetList<AppraisalAssignView>(result, true);

               if (s_ParentPage.l_Assigns != null)
               {
                   // The filtered list is written back to the parent page's field, not to a local
                   // copy.
                   s_ParentPage.l_Assigns = s_ParentPage.l_Assigns.Where(ap => ap.AppraisalTerm != "Mojo").ToList();
               }

               if (DataManager.MultiUser?.MultiId == 103781)
               {
                   var iAppraisalsToHide = new[] { 1369, 1370, 1371, 1519, 1388 };
                   s_ParentPage.l_Assigns = s_ParentPage.l_Assigns.Where(t => !iAppraisalsToHide.Contains(t.AppraisalId)).ToList();
               }

                l_Assigns = s_ParentPage.l_Assigns;

                // Keeps only assignments where someone other than the user is the employee. When
                // MultiUser is null, ids are compared against null.
                l_StaffAssigns = l_Assigns.Where(w => w.EmployeeMultiUserId != DataManager.MultiUser?.MultiUserId).ToList();

                // An assignment whose employee already has an entry joins that entry's AllAssigns;
                // otherwise it starts a new entry. Each MultiUserId gets at most one entry, so
                // LastOrDefault finds the only match. Assignments for employees 7, 9 and 7 give
                // two entries: 7 with two assignments and 9 with one.
                foreach (var aavDistinct in l_StaffAssigns)
                {
                    var aavDistinctToAdd = l_AllStaffNameAssigns.LastOrDefault(l => l.MultiUserId == aavDistinct.EmployeeMultiUserId);
                   
                    if (aavDistinctToAdd != null)
                    {
                        aavDistinctToAdd.AllAssigns.Add(aavDistinct);
                    }
                    else
                    {
                        l_AllStaffNameAssigns.Add(new ParentAppraisalAssigns
                        {
                            MultiUserId = aavDistinct.EmployeeMultiUserId,
                            Name = aavDistinct.Employee,
                            AllAssigns = new List<AppraisalAssignView> { aavDistinct }
                        });
                    }
                }

                // Paging restarts here. True selects non-archived assignments, which matches
                // ArchiveState starting as false.
                i_Skip = 0;
                l_DrawnStaffNames.Clear();
                DrawStaffAppraisals(l_AllStaffNameAssigns, true);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Builds and shows the filter overlay on the main thread, and does nothing until
        /// assignments are loaded. The whole screen is rebuilt on every opening, with check states
        /// taken from ArchiveState, UncheckAll and FilterStates. Those fields, not the controls,
        /// carry the filter from one opening to the next. Its rows are 60 for the title and close
        /// button, Auto for the view choice, Star for statuses and 70 for the apply button.
        /// </summary>
        void FilterScreen()
        {
            if (l_StaffAssigns == null)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                Frame fr_FilterScreen = new Frame
                {
                    Padding = new Thickness(5, 0),
                    Margin = 5,
                    BackgroundColor = Color.White,
                };

                ScrollView sv_FilterScreen = new ScrollView();
                Grid g_FilterScreen = new Grid
                {
                    Margin = 10
                };

                g_FilterScreen.RowDefinitions.Add(new RowDefinition
                {
                    Height = 60
                });
                g_FilterScreen.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                });
                g_FilterScreen.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
                g_FilterScreen.RowDefinitions.Add(new RowDefinition
                {
                    Height = 70
                });

                fr_FilterScreen.Content = sv_FilterScreen;

                sv_FilterScreen.Content = g_FilterScreen;

                g_FilterScreen.Children.Add(new FontLabel
                {
                    Text = "Filters",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = DataManager.Options.LargeTextSize,
                    FontFamily = DataManager.Options.TextFamilyBold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                });

                Frame fr_Close = new Frame
                {
                    HeightRequest = 40,
                    WidthRequest = 40,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.LightGray,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 10, 10, 10)
                };

                Grid g_Close = new Grid();

                g_Close.Children.Add(new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    DownsampleToViewSize = true,
                    HeightRequest = 30,
                    Margin = 10
                });

                g_Close.Children.Add(new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent
                });

                fr_Close.Content = g_Close;

                g_FilterScreen.Children.Add(fr_Close);

                // A fresh recognizer goes on this screen's close frame, and its Tapped closes this
                // frame.
                tap_CloseScreen = new TapGestureRecognizer();
                fr_Close.GestureRecognizers.Add(tap_CloseScreen);
                tap_CloseScreen.Tapped += (sender, e) => {CloseFilterScreen(fr_FilterScreen);};

                StackLayout sl_FilterSettings = new StackLayout
                {
                    Spacing = 10
                };

                #region Current Appraisals

                sl_FilterSettings.Children.Add(
                    new FontLabel
                    {
                        Text = "View",
                        TextColor = DataManager.Options.DarkText,
                        FontSize = DataManager.Options.SecondaryTextSize,
                        FontFamily = DataManager.Options.TextFamilyBold,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Margin = new Thickness(5, 10)
                    });

                var sl_Current = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10                   
                };

                // cb_Current and cb_Archived start as opposites taken from ArchiveState. Both use
                // Cb_Current_CheckedChanged to stay opposite, and the fields point to the boxes of
                // the latest opening.
                cb_Current = new Bravatec.Xamarin.Forms.Controls.Checkbox
                {
                    ClassId = "Current",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    IsChecked = !ArchiveState
                };

                cb_Current.OnCheckChanged += Cb_Current_CheckedChanged;

                sl_Current.Children.Add(cb_Current);

                                sl_Current.Children.Add(new FontLabel
                                {
                                    Text = "Current",
                                    TextColor = DataManager.Options.DarkText,
                                    FontSize = DataManager.Options.PrimaryTextSize,
                                    FontFamily = DataManager.Options.TextFamily,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    Margin = new Thickness(20, 0, 0, 0)
                                });

                    sl_FilterSettings.Children.Add(sl_Current);

                #endregion

                #region Archived Appraisals

                var sl_Archived = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10
                };

                cb_Archived = new Bravatec.Xamarin.Forms.Controls.Checkbox
                {
                    ClassId = "Archived",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    IsChecked = ArchiveState
                };

                                cb_Archived.OnCheckChanged += Cb_Current_CheckedChanged;

                                sl_Archived.Children.Add(cb_Archived);

                                sl_Archived.Children.Add(new FontLabel
                                {
                                    Text = "Archive",
                                    TextColor = DataManager.Options.DarkText,
                                    FontSize = DataManager.Options.PrimaryTextSize,
                                    FontFamily = DataManager.Options.TextFamily,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    Margin = new Thickness(20, 0, 0, 0)
                                });

                sl_FilterSettings.Children.Add(sl_Archived);

                #endregion

                #region Horizontal Line

                var bv_Line = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 1,
                    BackgroundColor = Color.FromHex("F0F0F0"),
                    Margin = new Thickness(0, 10)
                };

                sl_FilterSettings.Children.Add(bv_Line);

                g_FilterScreen.Children.Add(sl_FilterSettings, 0, 1);

                #endregion

                #region Status Filters

                // Each distinct status among the other people's assignments, sorted, gets one
                // checkbox row. Each row's Grid and checkbox carry the status as ClassId, which
                // cb_StateChanged uses to find rows and fill FilterStates.
                List<string> l_Statuses = l_StaffAssigns.GroupBy(g => g.AppraisalStatus).Select(s => s.FirstOrDefault().AppraisalStatus).ToList();
                l_Statuses.Sort();

                StackLayout sl_Statuses = new StackLayout();

                sl_Statuses.Children.Add(new FontLabel
                {
                    Text = "Status",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = DataManager.Options.SecondaryTextSize,
                    FontFamily = DataManager.Options.TextFamilyBold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(5, 10)
                });

                // The ClassId "All" lets cb_StateChanged tell this row apart from the status rows.
                Grid g_All = new Grid
                {
                    ClassId = "All",
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(50)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                    }
                };

                // All stays ticked unless the user unticked it or picked single statuses.
                Bravatec.Xamarin.Forms.Controls.Checkbox cb_All = new Bravatec.Xamarin.Forms.Controls.Checkbox
                {
                    ClassId = "All",
                    IsChecked = !UncheckAll,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                g_All.Children.Add(cb_All);

                g_All.Children.Add(new FontLabel
                {
                    Text = "All",
                    TextColor = DataManager.Options.DarkText,
                    FontSize = DataManager.Options.PrimaryTextSize,
                    FontFamily = DataManager.Options.TextFamily,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(20, 0, 0, 0)
                }, 1, 0);

                sl_Statuses.Children.Add(g_All);

                cb_All.OnCheckChanged += cb_StateChanged;

                foreach (string status in l_Statuses)
                {
                    Grid g_Status = new Grid
                    {
                        ClassId = status,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition
                            {
                                Width = new GridLength(50)
                            },
                            new ColumnDefinition
                            {
                                Width = new GridLength(1, GridUnitType.Star)
                            },
                        }
                    };

                    g_Status.Children.Add(new FontLabel
                    {
                        Text = status,
                        TextColor = DataManager.Options.DarkText,
                        FontSize = DataManager.Options.PrimaryTextSize,
                        FontFamily = DataManager.Options.TextFamily,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Margin = new Thickness(20, 0, 0, 0)
                    }, 1, 0);

                    // Each status starts ticked only when All is unticked and FilterStates holds
                    // it. With All unticked and no list, every status starts unticked. With All
                    // ticked, !true also leaves it unticked.
                    if (cb_All.IsChecked == false && FilterStates == null)
                    {
                        Bravatec.Xamarin.Forms.Controls.Checkbox cb_Status = new Bravatec.Xamarin.Forms.Controls.Checkbox
                        {
                            ClassId = status,
                            IsChecked = false,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 40,
                            HeightRequest = 40,
                            Margin = new Thickness(0, 0, 0, 0)
                        };

                        g_Status.Children.Add(cb_Status);

                        cb_Status.OnCheckChanged += cb_StateChanged;

                        sl_Statuses.Children.Add(g_Status);
                    }
                    else if (cb_All.IsChecked == false && FilterStates != null)
                    {
                        Bravatec.Xamarin.Forms.Controls.Checkbox cb_Status = new Bravatec.Xamarin.Forms.Controls.Checkbox
                        {
                            ClassId = status,
                            IsChecked = FilterStates != null && FilterStates.Contains(status) ? true : false,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 40,
                            HeightRequest = 40,
                            Margin = new Thickness(0, 0, 0, 0)
                        };

                        g_Status.Children.Add(cb_Status);

                        cb_Status.OnCheckChanged += cb_StateChanged;

                        sl_Statuses.Children.Add(g_Status);
                    }
                    else
                    {
                        Bravatec.Xamarin.Forms.Controls.Checkbox cb_Status = new Bravatec.Xamarin.Forms.Controls.Checkbox
                        {
                            ClassId = status,
                            IsChecked = !cb_All.IsChecked,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 40,
                            HeightRequest = 40,
                            Margin = new Thickness(0, 0, 0, 0)
                        };

                        g_Status.Children.Add(cb_Status);

                        cb_Status.OnCheckChanged += cb_StateChanged;

                        sl_Statuses.Children.Add(g_Status);
                    }
                }

                g_FilterScreen.Children.Add(sl_Statuses, 0, 2);

                #endregion

                btn_ApplyFilters = new BackgroundButton
                {
                    BackgroundColor = DataManager.Options.Primary,
                    TextColor = DataManager.Options.MainButtonText,
                    CornerRadius = DataManager.Options.MainButtonBorders,
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.PrimaryTextSize,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = 5,
                    Text = "Apply Filters",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                g_FilterScreen.Children.Add(btn_ApplyFilters, 0, 3);

                // Apply and the close button do the same thing: both close the overlay and redraw
                // with the current choices.
                btn_ApplyFilters.Clicked += (sender, e2) =>
                {
                    CloseFilterScreen(fr_FilterScreen);
                };

                // The overlay spans every row of g_Main from row 0, so it covers the filter bar,
                // the navigation buttons and the list.
                if (!g_Main.Children.Contains(fr_FilterScreen))
                {
                    g_Main.Children.Add(fr_FilterScreen, 0, 1, 0, g_Main.RowDefinitions.Count);
                }
            });
        }
   

        /// <summary>
        /// Keeps "All" and the status boxes consistent and records the choice in FilterStates and
        /// UncheckAll. The sender's parent Grid is its row, and that Grid's parent StackLayout
        /// holds every row. Ticking All unticks each status, clears FilterStates and resets
        /// UncheckAll. Ticking a status unticks All and adds the status. Unticking a status unticks
        /// All and removes the status, or rebuilds the list when none exists yet.
        /// </summary>
        void cb_StateChanged(object sender, EventArgs e)
        {
            var cb_Sender = (Bravatec.Xamarin.Forms.Controls.Checkbox)sender;

            var g_Parent = (Grid)cb_Sender.Parent;
            var sl_Parent = (StackLayout)g_Parent.Parent;

            if (cb_Sender.ClassId == "All")
            {
                if (cb_Sender.IsChecked)
                {
                    var allSiblings = sl_Parent.Children.Where(w => w is Grid && w.ClassId != g_Parent.ClassId);

                    foreach (var child in allSiblings)
                    {
                        Bravatec.Xamarin.Forms.Controls.Checkbox cb = (Bravatec.Xamarin.Forms.Controls.Checkbox)((Grid)child).Children.FirstOrDefault(f => f is Bravatec.Xamarin.Forms.Controls.Checkbox);

                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }

                    FilterStates = null;
                    UncheckAll = false;
                }
                else
                {
                    // Unticking All only keeps the box off and sets UncheckAll. Until a status is
                    // picked, that hides every assignment.
                    cb_Sender.IsChecked = false;
                    UncheckAll = true;
                }
            }
            else
            {
                if (!cb_Sender.IsChecked)
                {
                    var allStatuses = sl_Parent.Children.Where(w => w is Grid && w.ClassId == "All");

                    foreach (var child in allStatuses)
                    {
                        Bravatec.Xamarin.Forms.Controls.Checkbox cb = (Bravatec.Xamarin.Forms.Controls.Checkbox)((Grid)child).Children.FirstOrDefault(f => f is Bravatec.Xamarin.Forms.Controls.Checkbox);

                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }

                        UncheckAll = true;
                    }

                    if (FilterStates == null)
                    {
                        // With no list yet, it is built from the other rows still ticked, leaving
                        // out the sender that was just unticked. With rows A, B and C, where B and
                        // C are ticked and A was just unticked, FilterStates becomes B and C.
                        var allCheckedStatuses = sl_Parent.Children.Where(w => w is Grid && w.ClassId != "All" && w.ClassId != cb_Sender.ClassId);

                        foreach (var child in allCheckedStatuses)
                        {
                            Bravatec.Xamarin.Forms.Controls.Checkbox cb = (Bravatec.Xamarin.Forms.Controls.Checkbox)((Grid)child).Children.FirstOrDefault(f => f is Bravatec.Xamarin.Forms.Controls.Checkbox);

                            if (cb != null && cb.IsChecked)
                            {
                                if (FilterStates == null)
                                {
                                    FilterStates = new List<string> { cb.ClassId };
                                }
                                else
                                {
                                    FilterStates.Add(cb.ClassId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Removing the last status sets the list back to null. UncheckAll is
                        // already true here, so the next draw hides everything.
                        FilterStates.Remove(cb_Sender.ClassId);

                        if (FilterStates.Count == 0)
                        {
                            FilterStates = null;
                        }
                    }
                }
                else
                {
                    // Picking a single status always turns All off.
                    UncheckAll = true;

                    var allStatuses = sl_Parent.Children.Where(w => w is Grid && w.ClassId == "All");

                    foreach (var child in allStatuses)
                    {
                        Bravatec.Xamarin.Forms.Controls.Checkbox cb = (Bravatec.Xamarin.Forms.Controls.Checkbox)((Grid)child).Children.FirstOrDefault(f => f is Bravatec.Xamarin.Forms.Controls.Checkbox);

                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }

                    if (FilterStates == null)
                    {
                        FilterStates = new List<string>() { cb_Sender.ClassId };
                    }
                    else
                    {
                        FilterStates.Add(cb_Sender.ClassId);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the Current and Archive boxes exclusive: whichever box changed, the other is set
        /// to its opposite, and ArchiveState follows the Archive box. Both handlers are detached
        /// while the other box is set, so that if setting IsChecked raises OnCheckChanged, this
        /// handler does not run again inside itself. They are reattached afterwards.
        /// </summary>
        void Cb_Current_CheckedChanged(object sender, System.EventArgs e)
        {
            var cb_Sender = (Bravatec.Xamarin.Forms.Controls.Checkbox)sender;

            cb_Current.OnCheckChanged -= Cb_Current_CheckedChanged;
            cb_Archived.OnCheckChanged -= Cb_Current_CheckedChanged;

            if (cb_Sender.ClassId == cb_Current.ClassId)
            {
                cb_Archived.IsChecked = !cb_Current.IsChecked;
            }
            else
            {
                cb_Current.IsChecked = !cb_Archived.IsChecked;
            }

            ArchiveState = cb_Archived.IsChecked;

            cb_Current.OnCheckChanged += Cb_Current_CheckedChanged;
            cb_Archived.OnCheckChanged += Cb_Current_CheckedChanged;
        }

        /// <summary>
        /// Fades the overlay out over 250 ms, then updates the filter bar label and redraws from
        /// the first page.
        /// </summary>
        void CloseFilterScreen(Frame fr_FilterScreen)
        {
            fr_FilterScreen.FadeTo(0, 250);

            // After the fade, the timer hides the frame and restores its opacity. Returning false
            // runs the callback only once.
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                fr_FilterScreen.IsVisible = false;
                fr_FilterScreen.Opacity = 1;
                return false;
                 
            });

            // Statuses are joined with ", ": A and B build "A, B, ", and the Substring drops the
            // last two characters to give "A, B". Without picked statuses, the label reads "All"
            // or "None" depending on UncheckAll.
            if (FilterStates != null && FilterStates.Count > 0)
            {
                fl_Filter.Text = "";

                foreach (var state in FilterStates)
                {
                    fl_Filter.Text += $"{state}, ";
                }

                fl_Filter.Text = fl_Filter.Text.Substring(0, fl_Filter.Text.Length - 2);
            }
            else if (!UncheckAll)
            {
                fl_Filter.Text = "All";
            }
            else if (UncheckAll)
            {
                fl_Filter.Text = "None";
            }

                    // Both lists of drawn rows are emptied so the redraw starts at the first page.
                    // cb_Current.IsChecked chooses current or archived assignments.
                    i_Skip = 0;
                    l_DrawnStaffNames.Clear();
                    l_StaffNamesLV.Clear();
                    DrawStaffAppraisals(l_AllStaffNameAssigns, cb_Current.IsChecked);

        }

        /// <summary>
        /// Draws one page of names on the main thread. For every employee it recomputes
        /// DrawAllAssigns from AllAssigns: first current (no ArchivedDate) or archived, then, while
        /// a status filter is in force, only the picked statuses. Names with at least one
        /// assignment left are sorted by name, and the slice after i_Skip, up to i_Batch names, is
        /// added to l_StaffNamesLV and l_DrawnStaffNames. With 250 names and i_Skip at 100, names
        /// 101 to 200 are added.
        /// </summary>
        void DrawStaffAppraisals(List<ParentAppraisalAssigns> l_Staff_Names, bool ActiveAppraisals) 
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // ItemsSource is cleared first and, at the end, replaced with a new collection
                // holding every row drawn so far.
                lv_StaffNames.ItemsSource = null;
               
                if (ActiveAppraisals)
                {
                    foreach (var staffName in l_Staff_Names)
                    {
                        staffName.DrawAllAssigns = staffName.AllAssigns.Where(w => w.ArchivedDate == null).ToList();
                    }
                }
                else
                {                   
                    foreach (var staffName in l_Staff_Names)
                    {
                        staffName.DrawAllAssigns = staffName.AllAssigns.Where(r => r.ArchivedDate != null).ToList();
                    }
                }

                // With "All" unticked and no status ticked, no assignment is shown.
                if (UncheckAll || (FilterStates != null && FilterStates.Count > 0))
                {
                    foreach (var staffName in l_Staff_Names)
                    {
                        staffName.DrawAllAssigns = staffName.DrawAllAssigns.Where(r => FilterStates != null && FilterStates.Contains(r.AppraisalStatus)).ToList();
                    }
                }

                // The empty message depends only on whether any employee was loaded, not on how
                // many remain after the filters.
                if (l_Staff_Names.Count > 0)
                {
                    lbl_NoStaffAppraisalsMsg.IsVisible = false;

                    // Skip and Take run after the filter and the sort, so i_Skip counts filtered
                    // names in name order.
                    foreach (var aav in l_Staff_Names.Where(w => w.DrawAllAssigns.Count > 0).OrderBy(o => o.Name).Skip(i_Skip).Take(i_Batch))
                    {
                        StaffNameListItem slli = new StaffNameListItem
                        {
                            Name = aav.Name,
                            MultiUserId = aav.MultiUserId,
                            AllAssigns = aav.AllAssigns,
                            DrawAllAssigns = aav.DrawAllAssigns,
                            BGColor = DataManager.Options.Primary,
                            TextColor = DataManager.Options.DarkText,
                            TextFont = DataManager.Options.TextFamily,
                            HintTextSize = DataManager.Options.SmallTextSize,
                            TitleTextSize = DataManager.Options.PrimaryTextSize
                        };

                        Grid g_List = new Grid
                        {
                            BackgroundColor = Color.White,
                            HeightRequest = 55,
                            Padding = 0,
                            ColumnSpacing = 1,
                            ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(20)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(2, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Auto)
                        },
                    }
                        };

                        // The hint counts three kinds of assignment. First, those whose status
                        // contains "Line Manager" and name the user as line manager. Second, those
                        // whose status contains "Manager" but not "Line Manager" and name the user
                        // as manager. Third, every "Awaiting Both". One status containing "Line
                        // Manager" with the user as line manager, plus one "Awaiting Both", gives
                        // 2. The employee test always holds, since entries were grouped by that
                        // id.
                        int staffNo = aav.DrawAllAssigns.Count(
                            c => (c.EmployeeMultiUserId == aav.MultiUserId && c.AppraisalStatus.Contains("Line Manager")
                                && c.LineManagerMultiUserId == DataManager.MultiUser?.MultiUserId)

                                 || (c.EmployeeMultiUserId == aav.MultiUserId && c.AppraisalStatus.Contains("Manager") &&
                                    !c.AppraisalStatus.Contains("Line Manager") && c.ManagerMultiUserId == DataManager.MultiUser?.MultiUserId)

                                 || ((c.EmployeeMultiUserId == aav.MultiUserId && c.AppraisalStatus == "Awaiting Both")));

                        slli.StaffNo =  staffNo.ToString();
                        // With a count of 0, the coloured box and the number are hidden.
                        slli.ShowHint = staffNo > 0 ? true : false;

                        l_StaffNamesLV.Add(slli);
                        l_DrawnStaffNames.Add(aav);
                    }

                    // The new ObservableCollection holds every row drawn since the last reset, so
                    // later pages extend the list rather than replace it.
                    lv_StaffNames.ItemsSource = new ObservableCollection<StaffNameListItem>(l_StaffNamesLV);
                    // Reattaches the paging handler that Lv_StaffNames_ItemAppearing removed.
                    lv_StaffNames.ItemAppearing += Lv_StaffNames_ItemAppearing;
                    
                }
                else
                {
                    lbl_NoStaffAppraisalsMsg.IsVisible = true;
                }

                // The spinner is stopped on both branches.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }

        /// <summary>
        /// Opens the tapped employee's assignments and clears SelectedItem first so no row stays
        /// selected. The entry is looked up by MultiUserId in the full list. Rows are built from
        /// those same entries, so its DrawAllAssigns holds the latest filter result with at least
        /// one item, and First finds one. The current archive choice and status list are passed on.
        /// </summary>
        void Lv_StaffNames_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            
            if (e.Item is StaffNameListItem)
            { 
                ParentAppraisalAssigns aav = e.Item as ParentAppraisalAssigns;

                var nameToFind = l_AllStaffNameAssigns.FirstOrDefault(t => t.MultiUserId == aav.MultiUserId);

                if (nameToFind != null)
                {	
                	Navigation.PushAsync(new StaffAppraisals(DataManager, nameToFind.DrawAllAssigns.First(), s_ParentPage, ArchiveState, FilterStates));
                }
            }
        }

        /// <summary>
        /// One employee. AllAssigns holds every loaded assignment of theirs, and DrawAllAssigns
        /// holds the subset left by the latest archive and status filter.
        /// </summary>
        public class ParentAppraisalAssigns
        {
            public int MultiUserId { get; set; }
            public string Name { get; set; }
            public List<AppraisalAssignView> AllAssigns { get; set; }
            public List<AppraisalAssignView> DrawAllAssigns { get; set; }
        }

        /// <summary>
        /// Row data for the list: the employee fields plus the colours, font, sizes and hint count
        /// that the cell binds to.
        /// </summary>
        public class StaffNameListItem : ParentAppraisalAssigns
        {
            public Color BGColor { get; set; }
            public Color TextColor { get; set; }
            public bool ShowHint { get; set; }
            public string StaffNo { get; set; }
            public string TextFont { get; set; }
            public double HintTextSize { get; set; }
            public double TitleTextSize { get; set; }
        }

        /// <summary>
        /// Row template. A 20-wide column holds a coloured box with the count on top, the name
        /// spans the other two columns in up to two lines, and a 1-high grey line runs across all
        /// columns at the bottom. Binding paths are StaffNameListItem property names as strings, so
        /// renaming a property breaks its binding without a compile error.
        /// </summary>
        public class ListViewStaffAppraisals : ViewCell
        {
            public ListViewStaffAppraisals()
            {
                Grid g_All = new Grid
                {
                    BackgroundColor = Color.White,
                    HeightRequest = 55,
                    Padding = 0,
                    ColumnSpacing = 1,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(20)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(2, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Auto)
                        },
                    }
                };

                BoxView bv_Hint = new BoxView
                {
                    WidthRequest = 18,
                    HeightRequest = 55,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };

                g_All.Children.Add(bv_Hint);

                bv_Hint.SetBinding(BoxView.BackgroundColorProperty, "BGColor");
                bv_Hint.SetBinding(BoxView.IsVisibleProperty, "ShowHint");

                Label lbl_Hint = new Label
                {
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };

               lbl_Hint.SetBinding(Label.TextProperty, "StaffNo");
                lbl_Hint.SetBinding(Label.IsVisibleProperty, "ShowHint");
                lbl_Hint.SetBinding(Label.FontSizeProperty, "HintTextSize");
                lbl_Hint.SetBinding(Label.FontFamilyProperty, "TextFont");
                g_All.Children.Add(lbl_Hint);

                Label lbl_Name = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 11,
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines = 2
                };

                lbl_Name.SetBinding(Label.TextProperty, "Name");
                lbl_Name.SetBinding(Label.TextColorProperty, "TextColor");
                lbl_Name.SetBinding(Label.FontSizeProperty, "TitleTextSize");
                lbl_Name.SetBinding(Label.FontFamilyProperty, "TextFont");

                // The name starts in column 1 and spans two columns, so it also takes the Auto
                // column.
                g_All.Children.Add(lbl_Name, 1, 3, 0, 1);

                g_All.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.LightGray,
                }, 0, 3, 0, 1);

                View = g_All;
            }
        }
    }
}
