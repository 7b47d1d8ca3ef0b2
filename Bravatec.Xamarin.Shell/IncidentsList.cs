/*
 * Shows a list of incident records for one site or for the signed-in user, with a search box and
 * date filters, and opens the add/edit page for new or tapped incidents. The constructor builds a
 * five-row grid of search box, three filter tabs, column headers, list and add button, then calls
 * RefreshIncidents, which asks DataAccess to run GetIncidents asynchronously.
 * GetIncidentsCompleted stores the full result in l_Incidents and queues DrawIncidentsList on the
 * main thread. DrawIncidentsList is the one place that rebuilds the rows. It reads l_Incidents,
 * the current f_Filter and the search text, so search edits and tab taps through SwitchTab only
 * redraw and never fetch again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Constructed with base(false). The page passes itself to IncidentAddEdit on both the add path
    /// and the edit path.
    /// </summary>
    public class IncidentsList : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Site whose incidents are listed in site mode. It is also handed to IncidentAddEdit in
        /// both modes.
        /// </summary>
        private Bravatec.Xamarin.Forms.Site_View s_Site;
        private DataManager DataManager;
        /// <summary>
        /// When true, the page lists the site's incidents under the site's SiteMultiUserId and uses
        /// the site name as its title. When false, it uses the signed-in user's MultiUserId and
        /// full name.
        /// </summary>
        private bool isSiteIncidents;
        /// <summary>
        /// Full, unfiltered result of the latest GetIncidents call. It starts empty and each fetch
        /// replaces it whole, while filtering and search only read it.
        /// </summary>
        private List<Incidents> l_Incidents = new List<Incidents>();
        private Entry e_Search;
        private ListView lv_List;
        private Label lbl_NoResults;
        private Label lbl_NoItems;
        /// <summary>
        /// Runs from construction until the first draw. The tab taps check it, so it also works as
        /// the loading guard.
        /// </summary>
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Never assigned before the first tab tap, so it holds the enum default, Last30Days, which
        /// matches the tab that starts highlighted.
        /// </summary>
        private Filter f_Filter;
        private FontLabel lbl_Last30Days;
        private FontLabel lbl_Last6Months;
        private FontLabel lbl_All;
        private StackLayout sl_FilterStates;
        private BackgroundButton btn_AddIncident;

        /// <summary>
        /// Builds every control and wires its handlers, then starts the first fetch. All colours,
        /// fonts and sizes come from DataManager.Options.
        /// </summary>
        public IncidentsList(DataManager dataManager, Bravatec.Xamarin.Forms.Site_View Site, bool SiteIncidents) : base(false)
        {
            DataManager = dataManager;
            s_Site = Site;
            BackgroundColor = DataManager.Options.PageBackground;
            // Back button and navigation bar visibility both come from Options, not from the page
            // itself.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            isSiteIncidents = SiteIncidents;
            // In site mode the title is the site name. Otherwise it is the user's first name and
            // surname followed by " - Incidents".
            Title = isSiteIncidents ? Site?.SiteName : DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname + " - Incidents";
            if (DataManager.Options.BackgroundImage != null)
            {
                base.BackgroundImageSource = DataManager.Options.BackgroundImage;
            }
            // Rows from top to bottom are search frame, filter tabs, column headers, list area and
            // add button. Only the list row takes the remaining height.
            var mainGrid = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Disabled until DrawIncidentsList runs for the first time, so typing cannot start
            // before data has arrived.
            e_Search = new Entry
            {
                BackgroundColor = DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
                HeightRequest = 40,
                IsEnabled = false,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                AutomationId = "sts_inclist_search",
            };
            // Every text change logs the current text and rebuilds the whole list from l_Incidents
            // in memory. No new fetch is made.
            e_Search.TextChanged += (sender, e) =>
            {
                DataManager.RecordActivity(37, "Incidents - Incident List - Search Text Changed - " + e_Search.Text);
                DrawIncidentsList();
            };
            var f_Search = new Frame { HasShadow = false };
            f_Search.BackgroundColor = DataManager.Options.Transparent;
            f_Search.Padding = 10;
            f_Search.Content = e_Search;
            mainGrid.Children.Add(f_Search);
            sl_FilterStates = new StackLayout { Spacing = 6 };
            sl_FilterStates.BackgroundColor = Color.Transparent;
            sl_FilterStates.Orientation = StackOrientation.Horizontal;
            sl_FilterStates.Margin = new Thickness(10, 5, 0, 10);
            // Starts in the highlight colour because f_Filter starts as Last30Days, while the
            // other two tabs start in Secondary. The highlight expression gives a colour equal to
            // AltPrimary in both branches, and SwitchTab compares against the same expression.
            lbl_Last30Days = new FontLabel
            {
                Margin = new Thickness(5, 0),
                Text = "Last 30 Days",
                FontFamily = DataManager.Options.TextFamilyBold,
                TextColor = (DataManager.Options.Primary == DataManager.Options.AltPrimary ? DataManager.Options.Primary : DataManager.Options.AltPrimary),
                FontSize = DataManager.Options.LargeTextSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "sts_inclist_lst30",
            };
            // Tab taps are dropped while the spinner runs, so the filter cannot change before the
            // first fetch is drawn. If that fetch fails, the spinner keeps running and the tabs
            // stay inactive.
            lbl_Last30Days.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchTab(Filter.Last30Days);
                    }
                })
            });
            sl_FilterStates.Children.Add(lbl_Last30Days);
            lbl_Last6Months = new FontLabel
            {
                Margin = new Thickness(5, 0),
                Text = "Last 6 Months",
                FontFamily = DataManager.Options.TextFamilyBold,
                TextColor = DataManager.Options.Secondary,
                FontSize = DataManager.Options.LargeTextSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "sts_inclist_lst6",
            };
            // Same loading guard as the 30-day tab.
            lbl_Last6Months.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchTab(Filter.Last6Months);
                    }
                })
            });
            sl_FilterStates.Children.Add(lbl_Last6Months);
            lbl_All = new FontLabel
            {
                Margin = new Thickness(5, 0),
                Text = "All",
                FontFamily = DataManager.Options.TextFamilyBold,
                TextColor = DataManager.Options.Secondary,
                FontSize = DataManager.Options.LargeTextSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "sts_inclist_all",
            };
            // Same loading guard as the other two tabs.
            lbl_All.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchTab(Filter.All);
                    }
                })
            });
            sl_FilterStates.Children.Add(lbl_All);
            mainGrid.Children.Add(sl_FilterStates, 0, 1);
            // Header row with one flexible column for the incident type and two fixed 90-unit
            // columns for the two dates.
            var grid = new Grid { Margin = new Thickness(5, 5, 5, 10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
            grid.Children.Add(new FontLabel { Margin = new Thickness(10, 0, 0, 0), Text = "Incident Type", FontFamily = DataManager.Options.TextFamilyLight, TextColor = DataManager.Options.Secondary, FontSize = DataManager.Options.PrimaryTextSize, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center }, 0, 0);
            grid.Children.Add(new FontLabel { Margin = new Thickness(0, 0, 5, 0), Text = "Date\nReported", FontFamily = DataManager.Options.TextFamilyLight, TextColor = DataManager.Options.Secondary, FontSize = DataManager.Options.PrimaryTextSize, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center }, 1, 0);
            grid.Children.Add(new FontLabel { Margin = new Thickness(5, 0, 5, 0), Text = "Incident\nDate", FontFamily = DataManager.Options.TextFamilyLight, TextColor = DataManager.Options.Secondary, FontSize = DataManager.Options.PrimaryTextSize, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center }, 2, 0);
            mainGrid.Children.Add(grid, 0, 2);
            lv_List = new ListView
            {
                RowHeight = 50,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None,
                AutomationId = "sts_inclist_lv",
            };
            // ListViewIncidents renders each row from the ListViewItemIncident objects that
            // DrawIncidentsList builds.
            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewIncidents));
            lv_List.ItemTapped += ItemClicked;
            mainGrid.Children.Add(lv_List, 0, 3);
            // lbl_NoResults, lbl_NoItems and ai_Loading all sit in row 3, on top of the list.
            // DrawIncidentsList decides which label, if any, is shown.
            lbl_NoResults = new Label
            {
                IsVisible = false,
                Text = "No search results",
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = DataManager.Options.PrimaryTextSize,
                FontFamily = dataManager.Options.TextFamily
            };
            mainGrid.Children.Add(lbl_NoResults, 0, 3);
            lbl_NoItems = new Label
            {
                IsVisible = false,
                Text = "No incidents",
                TextColor = DataManager.Options.AlternativeTextOnDarkBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = DataManager.Options.PrimaryTextSize,
                FontFamily = dataManager.Options.TextFamily
            };
            mainGrid.Children.Add(lbl_NoItems, 0, 3);
            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            mainGrid.Children.Add(ai_Loading, 0, 3);
            btn_AddIncident = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize,
                Text = "Add Incident",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = DataManager.Options.MainButtonBorders,
            
                AutomationId = "sts_inclist_addinc",
            };

            // The button stays disabled while the push is awaited, so a second tap cannot push a
            // second page. Passing null as the incident opens the page for a new report.
            btn_AddIncident.Clicked += async (object sender, EventArgs e) =>
            {
                DataManager.RecordActivity(34, "Incidents - Report Incident Button");
                btn_AddIncident.IsEnabled = false;
                // The add page receives this list instance, the site and the mode flag.
                await Navigation.PushAsync(new IncidentAddEdit(DataManager, s_Site, this, null, isSiteIncidents));
                btn_AddIncident.IsEnabled = true;

            };
            Frame f_AddReport = new Frame { HasShadow = false };
            f_AddReport.BackgroundColor = DataManager.Options.Transparent;
            f_AddReport.Padding = 3;
            f_AddReport.Content = btn_AddIncident;
            mainGrid.Children.Add(f_AddReport, 0, 4);
            // Starts the asynchronous fetch before Content is assigned. The result is drawn later
            // on the main thread.
            RefreshIncidents();
            // With a page background image, the image and mainGrid share one cell of an outer
            // grid. The image is added first so the controls draw over it, and mainGrid and the
            // list are made transparent so the image shows through.
            if (dataManager.Options.PageBackgroundImageSource != null)
            {
                Grid backgroundMainGrid = new Grid();
                mainGrid.BackgroundColor = Color.Transparent;
                lv_List.BackgroundColor = Color.Transparent;
                backgroundMainGrid.Children.Add(new Image { Source = dataManager.Options.PageBackgroundImageSource, Aspect = Aspect.AspectFill });
                backgroundMainGrid.Children.Add(mainGrid);
                Content = backgroundMainGrid;
            }
            else
            {
                Content = mainGrid;
            }
        }

        /// <summary>
        /// Runs GetIncidents for the site's SiteMultiUserId in site mode or for the user's
        /// MultiUserId otherwise, with GetIncidentsCompleted as the callback. It does not restart
        /// the spinner, so after the first draw the old rows stay visible until the new list is
        /// drawn.
        /// </summary>
        internal void RefreshIncidents()
        {
            DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetIncidents", new List<Bravatec.Xamarin.Forms.Param>
                {
                    new Param("MultiUserId", isSiteIncidents ? s_Site.SiteMultiUserId : DataManager.MultiUser.MultiUserId)
                }, GetIncidentsCompleted);
        }

        /// <summary>
        /// Callback for the asynchronous call. It reads the list from the result and queues
        /// DrawIncidentsList on the main thread because that method touches controls. Any
        /// exception, including one raised while reading the result, goes to GenericFaultHandling
        /// and nothing is drawn.
        /// </summary>
        private void GetIncidentsCompleted(IAsyncResult result)
        {
            try
            {
                l_Incidents = DataManager.DataAccess.GetList<Incidents>(result, true);
                Device.BeginInvokeOnMainThread(DrawIncidentsList);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Rebuilds the rows from l_Incidents in three steps: filter by date using f_Filter, then
        /// filter by search text, then sort with the newest CreateDate first. Each call replaces
        /// ItemsSource with a new list.
        /// </summary>
        private void DrawIncidentsList()
        {
            try
            {
                // Hides the spinner and enables the search box. On the first call this ends the
                // loading state that blocks tab taps.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                e_Search.IsEnabled = true;
                lbl_NoResults.IsVisible = false;
                lbl_NoItems.IsVisible = false;
                List<ListViewItemIncident> l_items = new List<ListViewItemIncident>();
                // The term is trimmed and lower-cased, so "  Slip " becomes "slip". A blank or
                // whitespace-only box gives an empty term.
                string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";
                List<Incidents> l_filteredIncidents = new List<Incidents>();
                // Incidents without an IncidentDate are dropped by both dated filters and appear
                // only under All.
                if (f_Filter == Filter.Last30Days)
                {
                    // The cutoff is local midnight today minus 30 days, and it is inclusive. An
                    // incident dated 30 days ago at any time of day is kept, but one dated 31 days
                    // ago is not.
                    l_filteredIncidents = l_Incidents.Where(w => w.IncidentDate.HasValue && w.IncidentDate.Value >= DateTime.Now.Date.AddDays(-30)).ToList();
                }
                else if (f_Filter == Filter.Last6Months)
                {
                    // AddMonths(-6) keeps the day of the month where it can and clamps to the last
                    // day of a shorter target month, so a day 31 maps to that month's final day.
                    l_filteredIncidents = l_Incidents.Where(w => w.IncidentDate.HasValue && w.IncidentDate.Value >= DateTime.Now.Date.AddMonths(-6)).ToList();
                }
                else if (f_Filter == Filter.All)
                {
                    // ToList gives the search step its own list to query, separate from
                    // l_Incidents.
                    l_filteredIncidents = l_Incidents.ToList();
                }
                // A row matches when the term occurs in the ID's digits, the type, the description
                // or the injured party name, all compared in lower case. For example, "12" matches
                // IDs 12, 112 and 1203. Description and name are checked only when they are not
                // blank. Because the descending sort is on a nullable CreateDate, records without
                // a CreateDate come last.
                foreach (var p in l_filteredIncidents.Where(w => w.IncidentId.ToString().Contains(s_SearchTerm) || w.IncidentType.ToLower().Contains(s_SearchTerm) ||
                    (!string.IsNullOrWhiteSpace(w.IncidentDescription) && w.IncidentDescription.ToLower().Contains(s_SearchTerm)) ||
                    (!string.IsNullOrWhiteSpace(w.InjuredPartyName) && w.InjuredPartyName.ToLower().Contains(s_SearchTerm))).OrderByDescending(o => o.CreateDate))
                {
                    // Copies each field of the fetched incident into the row model and adds fixed
                    // text, background and divider colours.
                    ListViewItemIncident l = new ListViewItemIncident
                    {
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = Color.White,

                        AlarmActivated = p.AlarmActivated,
                        AllToNotify = p.AllToNotify,
                        Ambulance = p.Ambulance,
                        BDM = p.BDM,
                        BDMNotified = p.BDMNotified,
                        BodyPartInjured = p.BodyPartInjured,
                        CCTVRetained = p.CCTVRetained,
                        Claim = p.Claim,
                        ClosureDuration = p.ClosureDuration,
                        CreateDate = p.CreateDate,
                        CreateId = p.CreateId,
                        CrimeReference = p.CrimeReference,
                        DateReported = p.DateReported,
                        DirectToHospital = p.DirectToHospital,
                        EHInvolvement = p.EHInvolvement,
                        EHInvolvementDesc = p.EHInvolvementDesc,
                        EOEmail = p.EOEmail,
                        EOIssuesRaised = p.EOIssuesRaised,
                        EOName = p.EOName,
                        EORatingGiven = p.EORatingGiven,
                        EORatingScore = p.EORatingScore,
                        EOReportIssued = p.EOReportIssued,
                        EOTelephone = p.EOTelephone,
                        Escalated = p.Escalated,
                        EscalatedName = p.EscalatedName,
                        EstimatedLoss = p.EstimatedLoss,
                        ExcessOfClaim = p.ExcessOfClaim,
                        FHSM = p.FHSM,
                        FireBrigade = p.FireBrigade,
                        FireCause = p.FireCause,
                        FoodSubstance = p.FoodSubstance,
                        FuturePrevention = p.FuturePrevention,
                        GoodwillGesture = p.GoodwillGesture,
                        GP = p.GP,
                        GPSample = p.GPSample,
                        GuestComplaintRefNo = p.GuestComplaintRefNo,
                        GuestContacted = p.GuestContacted,
                        HospitalOver24H = p.HospitalOver24H,
                        HSEIncidentNumber = p.HSEIncidentNumber,
                        IllAdults = p.IllAdults,
                        IllChildren = p.IllChildren,
                        Improvements = p.Improvements,
                        IncidentDate = p.IncidentDate,
                        IncidentDescription = p.IncidentDescription,
                        IncidentId = p.IncidentId,
                        IncidentLocation = p.IncidentLocation,
                        IncidentTime = p.IncidentTime,
                        IncidentType = p.IncidentType,
                        Injured = p.Injured,
                        InjuredPartyAddress = p.InjuredPartyAddress,
                        InjuredPartyAge = p.InjuredPartyAge,
                        InjuredPartyDOB = p.InjuredPartyDOB,
                        InjuredPartyEmail = p.InjuredPartyEmail,
                        InjuredPartyGender = p.InjuredPartyGender,
                        InjuredPartyJobTitle = p.InjuredPartyJobTitle,
                        InjuredPartyName = p.InjuredPartyName,
                        InjuredPartyOffWork = p.InjuredPartyOffWork,
                        InjuredPartyRelationship = p.InjuredPartyRelationship,
                        InjuredPartyTelephone = p.InjuredPartyTelephone,
                        InjuredPartyTitle = p.InjuredPartyTitle,
                        Injury = p.Injury,
                        KindOfAccident = p.KindOfAccident,
                        Lighting = p.Lighting,
                        Machines = p.Machines,
                        MealsSold = p.MealsSold,
                        MultiUserId = p.MultiUserId,
                        NoFurtherActionDate = p.NoFurtherActionDate,
                        NoFurtherActionUserId = p.NoFurtherActionUserId,
                        OD = p.OD,
                        OffendingPartyAddress = p.OffendingPartyAddress,
                        OffendingPartyAge = p.OffendingPartyAge,
                        OffendingPartyGender = p.OffendingPartyGender,
                        OffendingPartyJobTitle = p.OffendingPartyJobTitle,
                        OffendingPartyName = p.OffendingPartyName,
                        OffendingPartyOffWork = p.OffendingPartyOffWork,
                        OffendingPartyRelationship = p.OffendingPartyRelationship,
                        OffWorkSevenDays = p.OffWorkSevenDays,
                        OM = p.OM,
                        OtherComments = p.OtherComments,
                        PaidByClient = p.PaidByClient,
                        PartyAdults = p.PartyAdults,
                        PartyChildren = p.PartyChildren,
                        PhotoProof = p.PhotoProof,
                        Police = p.Police,
                        ProductBatchCode = p.ProductBatchCode,
                        ProductCode = p.ProductCode,
                        ProductDeliveryDate = p.ProductDeliveryDate,
                        ProductDistributor = p.ProductDistributor,
                        ProductName = p.ProductName,
                        ProductQualityIssue = p.ProductQualityIssue,
                        ProductQuantityAffected = p.ProductQuantityAffected,
                        ProductReachGuest = p.ProductReachGuest,
                        ProductUseByDate = p.ProductUseByDate,
                        PubClosure = p.PubClosure,
                        PubNotifiedDate = p.PubNotifiedDate,
                        PubTeamIllness = p.PubTeamIllness,
                        PubTeamIllnessDesc = p.PubTeamIllnessDesc,
                        ReasonForClosure = p.ReasonForClosure,
                        Region = p.Region,
                        ReportedBy = p.ReportedBy,
                        ReportedToAuthorities = p.ReportedToAuthorities,
                        Rescuscitation = p.Rescuscitation,
                        Resolved = p.Resolved,
                        RiddorReportable = p.RiddorReportable,
                        RiskAssessment = p.RiskAssessment,
                        Sensitive = p.Sensitive,
                        Submitted = p.Submitted,
                        SupplierResponseReceived = p.SupplierResponseReceived,
                        SupportCentreNotes = p.SupportCentreNotes,
                        Symptoms = p.Symptoms,
                        Telephone = p.Telephone,
                        TreatmentDetails = p.TreatmentDetails,
                        TreatmentGiven = p.TreatmentGiven,
                        TypeOfIncident = p.TypeOfIncident,
                        Unconscious = p.Unconscious,
                        Weapon = p.Weapon,
                        WetDry = p.WetDry,
                        WitnessDetails = p.WitnessDetails,
                        Witnesses = p.Witnesses,
                        EnteredBy = p.EnteredBy,
                        EnteredByPosition = p.EnteredByPosition,
                        OnsiteTime = p.OnsiteTime,
                        Duration = p.Duration,
                        Samples = p.Samples,
                        SamplesDetails = p.SamplesDetails,
                        SamplesAnalysis = p.SamplesAnalysis,
                        Results = p.Results,
                        ResultsDetails = p.ResultsDetails,
                        NSFVisit = p.NSFVisit,
                        DividerColour = DataManager.Options.PageBackground,
                    };
                    // The title starts as the description passed through ConvertUnicode. If the
                    // description is blank, it uses the injured party name instead.
                    l.TitleText = "";
                    if (!string.IsNullOrWhiteSpace(p.IncidentDescription))
                    {
                        l.TitleText = p.IncidentDescription.ConvertUnicode();
                    }
                    else if (!string.IsNullOrWhiteSpace(p.InjuredPartyName))
                    {
                        l.TitleText = p.InjuredPartyName;
                    }
                    // Sets TitleText from IncidentType after DecodeEncodedNonAsciiCharacters,
                    // reading it from the copied row rather than from p.
                    l.TitleText = l.IncidentType.DecodeEncodedNonAsciiCharacters();
                    // Both date columns use dd/MM/yyyy, and .NET replaces the "/" in a custom
                    // format with the current culture's date separator. A missing date shows as an
                    // empty cell. The Reported column comes from CreateDate, not DateReported.
                    l.IncidentDateText = p.IncidentDate.HasValue ? p.IncidentDate.Value.ToString("dd/MM/yyyy") : "";
                    l.ReportedText = p.CreateDate.HasValue ? p.CreateDate.Value.ToString("dd/MM/yyyy") : "";
                    l_items.Add(l);
                }
                // Assigning a fresh list replaces all rows at once instead of editing the previous
                // collection.
                lv_List.ItemsSource = l_items;
                // If nothing is left after the date filter, the page shows "No incidents". If the
                // date filter left rows but the search removed them all, it shows "No search
                // results". The order matters so that an empty date range is not reported as a
                // failed search.
                if (l_filteredIncidents.Count == 0)
                {
                    lbl_NoItems.IsVisible = true;
                }
                else if (l_items.Count == 0)
                {
                    lbl_NoResults.IsVisible = true;
                }
            }
            catch (Exception e)
            {
                // Errors while building the rows go to the shared handler. The controls keep
                // whatever state was set before the exception.
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Stores the new filter and always redraws. It changes the tab colours and logs the choice
        /// only when the chosen tab is not already in the highlight colour, so repeated taps on the
        /// active tab just redraw.
        /// </summary>
        private void SwitchTab(Filter SelectedFilter)
        {
            f_Filter = SelectedFilter;
            switch (f_Filter)
            {
                case Filter.Last30Days:
                    if (lbl_Last30Days.TextColor != (DataManager.Options.Primary == DataManager.Options.AltPrimary ? DataManager.Options.Primary : DataManager.Options.AltPrimary))
                    {
                        DataManager.RecordActivity(34, "Incidents - Incident List - Last 30 Days Tab Selected");
                        lbl_Last30Days.TextColor = (DataManager.Options.Primary == DataManager.Options.AltPrimary ? DataManager.Options.Primary : DataManager.Options.AltPrimary);
                        lbl_Last6Months.TextColor = DataManager.Options.Secondary;
                        lbl_All.TextColor = DataManager.Options.Secondary;
                    }
                    break;
                case Filter.Last6Months:
                    if (lbl_Last6Months.TextColor != (DataManager.Options.Primary == DataManager.Options.AltPrimary ? DataManager.Options.Primary : DataManager.Options.AltPrimary))
                    {
                        DataManager.RecordActivity(34, "Incidents - Incident List - Last 6 Months Tab Selected");
                        lbl_Last6Months.TextColor = (DataManager.Options.Primary == DataManager.Options.AltPrimary ? DataManager.Options.Primary : DataManager.Options.AltPrimary);
                        lbl_Last30Days.TextColor = DataManager.Options.Secondary;
                        lbl_All.TextColor = DataManager.Options.Secondary;
                    }
                    break;
                case Filter.All:
                    if (lbl_All.TextColor != (DataManager.Options.Primary == DataManager.Options.AltPrimary ? DataManager.Options.Primary : DataManager.Options.AltPrimary))
                    {
                        DataManager.RecordActivity(34, "Incidents - Incident List - All Tab Selected");
                        lbl_All.TextColor = (DataManager.Options.Primary == DataManager.Options.AltPrimary ? DataManager.Options.Primary : DataManager.Options.AltPrimary);
                        lbl_Last6Months.TextColor = DataManager.Options.Secondary;
                        lbl_Last30Days.TextColor = DataManager.Options.Secondary;
                    }
                    break;
            }
            DrawIncidentsList();
        }

        /// <summary>
        /// Clears the selection so the row does not stay highlighted and can be tapped again. It
        /// then logs the incident ID and opens IncidentAddEdit for the tapped item. The push is not
        /// awaited.
        /// </summary>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            Incidents item = e.Item as Incidents;
            ((ListView)sender).SelectedItem = null;
            DataManager.RecordActivity(34, "Incidents - Incidet List - Selected IncidentId:" + item.IncidentId.ToString());
            Navigation.PushAsync(new IncidentAddEdit(DataManager, s_Site, this, item, isSiteIncidents));
        }

        /// <summary>
        /// Last30Days is the first member, so it is the value f_Filter holds before any tab is
        /// tapped. Reordering the members would change the starting view but not which tab starts
        /// highlighted.
        /// </summary>
        private enum Filter
        {
            Last30Days,
            Last6Months,
            All
        }
    }
}
