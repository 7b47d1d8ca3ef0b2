/*
 * Builds a guest-illness incident report form in code and saves it through a stored procedure. The
 * form has three sections held in StackLayouts, and tab buttons switch between them. The
 * constructor builds every control first, then wires the Yes-details boxes, then fills the form
 * when an existing incident is passed, so each step finds the controls it needs. Save copies each
 * field into the incident and sends every public property of Incidents as a named parameter to
 * SaveIncident. SaveIncidentCompleted then refreshes the owning list and pops back on the main
 * thread. All pickers share one rule: index 0 is a prompt, which Chosen turns into null and which
 * Select falls back to.
 */
using Bravatec.Xamarin.Forms;
using CustomControls;
using SlideOverKit;
using Xamarin.Forms;
using Bravatec.Xamarin.Controls;
using System;
using Xamarin.Essentials;
using Bravatec.Xamarin.Shell.Controls;
using System.IO;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Bravatec.Xamarin;
using System.Collections.Generic;
using System.Linq;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        /// <summary>
        /// Shared services used throughout: the Options colours and fonts, RecordActivity logging,
        /// the session id and DataAccess for the save call.
        /// </summary>
        private DataManager DataManager;
        /// <summary>
        /// Its SiteMultiUserId owns a new incident when isSiteIncident is true; it is not read
        /// otherwise.
        /// </summary>
        private Site_View s_Site;
        /// <summary>
        /// The page that opened this form; SaveIncidentCompleted refreshes it before popping back
        /// to it.
        /// </summary>
        private IncidentsList p_IncidentsList;
        /// <summary>
        /// Null for a new incident. When set, Save writes the form into this same object, so the
        /// caller's instance holds the edits even if the save then fails.
        /// </summary>
        private Incidents i_Incident;
        /// <summary>
        /// Picks the owner of a new incident: the site's multi user when true, the signed-in multi
        /// user when false. It has no effect when editing.
        /// </summary>
        private bool isSiteIncident;
        /// <summary>
        /// Read once in the constructor before the build calls, which style every entry and picker
        /// with these two colours.
        /// </summary>
        private Color c_PickerBackground;
        private Color c_PickerText;
        /// <summary>
        /// The only section visible at start; the other two are hidden, so the form opens on Guest.
        /// </summary>
        private StackLayout sl_Guest = new StackLayout { Spacing = 5 };
        private StackLayout sl_FollowUp = new StackLayout { Spacing = 5, IsVisible = false };
        private StackLayout sl_Witnesses = new StackLayout { Spacing = 5, IsVisible = false };
        /// <summary>
        /// Each picker has the prompt at index 0, so a stored or chosen value sits at index 1 or
        /// above.
        /// </summary>
        private PickerExtended rb_ReachGuest, rb_Goodwill, rb_GuestTitle, rb_GuestContacted, rb_Related, rb_GuestVisitGP, rb_GPSample;
        private PickerExtended rb_IncidentCaptured, rb_Photographs, rb_SkyGuard, rb_WitnessStatement, rb_RiskAssessment, rb_Samples, rb_SampleAnalysis, rb_Results, rb_EHOLoungers, rb_NSF, rb_Witnesses;
        /// <summary>
        /// Single-line inputs; the four count entries are parsed by Number on save, the rest are
        /// stored as typed.
        /// </summary>
        private Entry txt_GuestName, txt_GuestTelephone, txt_GuestEmail, txt_GuestIllAdult, txt_GuestIllChild, txt_GuestPartyAdult, txt_GuestPartyChild, txt_GuestDuration;
        private EditorAutoHeight txt_GuestAddress, txt_GuestSymptoms, txt_GPOutcomes, txt_FollowUpDescription, txt_Samples, txt_Results, txt_EHOLoungers, txt_WitnessDetails;
        /// <summary>
        /// Default to today and now when built, and keep those values when the stored incident has
        /// none.
        /// </summary>
        private DatePickerExtended dtp_GuestVisit;
        private TimePickerExtended tmp_GuestVisit, tmp_GuestOnsiteTime;
        private FontLabel lbl_SkyGuard, lbl_Samples, lbl_SamplesAnalysis, lbl_Results, lbl_EHOLoungers, lbl_NSF;
        private BackgroundButton btn_Save;

        /// <summary>
        /// The report form of a new incident (incident null) or of one from the list, in three sections: Guest,
        /// Follow-up and Witnesses. A new incident belongs to the site's multi user, or to the user when the list
        /// shows his own incidents.
        /// </summary>
        public IncidentAddEdit(DataManager dataManager, Site_View Site, IncidentsList incidentsList, Incidents incident, bool SiteIncident)
        {
            DataManager = dataManager;
            s_Site = Site;
            p_IncidentsList = incidentsList;
            i_Incident = incident;
            isSiteIncident = SiteIncident;
            // A null incident is the only sign of add mode; FillForm and Save test the same null.
            Title = incident == null ? "Add Incident" : "Edit Incident";
            BackgroundColor = DataManager.Options.PageBackground;
            // Set before the build calls, because they read these fields when styling controls.
            c_PickerBackground = DataManager.Options.LightGrey;
            c_PickerText = DataManager.Options.DarkText;
            // The loop below, FillForm and Save all use the controls these calls create, so the
            // calls must run first or those references would be null.
            BuildGuestTab();
            BuildFollowUpTab();
            BuildWitnessesTab();
            // Each "(If Yes, provide details)" box shows while its question is answered Yes.
            foreach (var details in new[] { Tuple.Create(rb_Samples, txt_Samples), Tuple.Create(rb_Results, txt_Results), Tuple.Create(rb_EHOLoungers, txt_EHOLoungers) })
            {
                // Index 1 is the first answer after the prompt. The handler is attached before
                // FillForm, so a stored answer at index 1 raises SelectedIndexChanged and shows
                // its box: stored "Yes" gives Select index 1, and then IsVisible is true. Any
                // other stored answer leaves the box as built. Each iteration captures its own
                // pair, so each handler touches only its own picker and box.
                details.Item1.SelectedIndexChanged += (sender, e) => details.Item2.IsVisible = details.Item1.SelectedIndex == 1;
            }
            if (incident != null)
            {
                // A new form keeps the build defaults: every picker on its prompt, today's date,
                // the current time and empty text.
                FillForm(incident);
            }
            // Holds one button per section, centred above the scrolling content.
            var sl_Tabs = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            foreach (var tab in new[] { Tuple.Create("Guest", sl_Guest), Tuple.Create("Follow-up", sl_FollowUp), Tuple.Create("Witnesses", sl_Witnesses) })
            {
                var btn_Tab = new Button { Text = tab.Item1, FontFamily = DataManager.Options.TextFamilyBold, TextColor = DataManager.Options.Secondary, BackgroundColor = Color.Transparent };
                // Shows the chosen section and hides the other two by comparing layout references,
                // so exactly one section is visible after each click.
                btn_Tab.Clicked += (sender, e) =>
                {
                    // Logged under the same activity code, 34, as the Save button.
                    DataManager.RecordActivity(34, "Incidents - Add/Edit Incident - " + tab.Item1 + " Tab Selected");
                    sl_Guest.IsVisible = tab.Item2 == sl_Guest;
                    sl_FollowUp.IsVisible = tab.Item2 == sl_FollowUp;
                    sl_Witnesses.IsVisible = tab.Item2 == sl_Witnesses;
                };
                sl_Tabs.Children.Add(btn_Tab);
            }
            btn_Save = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize,
                Text = "Save",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = DataManager.Options.MainButtonBorders,
                Margin = 3,
                AutomationId = "sts_IncidentAddEdit_Save",
            };
            // The handler turns the button off at once, so a second tap cannot start a second save
            // while one is running.
            btn_Save.Clicked += Save;
            // The tabs and the Save button sit outside the ScrollView and stay on screen while the
            // sections scroll. The three sections share one inner layout, and the hidden ones take
            // no space.
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    sl_Tabs,
                    new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, Content = new StackLayout { Padding = 10, Children = { sl_Guest, sl_FollowUp, sl_Witnesses } } },
                    btn_Save
                }
            };
        }

        /// <summary>
        /// Shows the incident's answers in the form.
        /// </summary>
        private void FillForm(Incidents incident)
        {
            // Pickers are set through Select, so a stored text not among the items shows the
            // prompt. For example, title "Dr" gives IndexOf -1 and then index 0, and a later save
            // writes null for it.
            Select(rb_ReachGuest, incident.ProductReachGuest);
            Select(rb_Goodwill, incident.GoodwillGesture);
            Select(rb_GuestTitle, incident.InjuredPartyTitle);
            txt_GuestName.Text = incident.InjuredPartyName;
            txt_GuestAddress.Text = incident.InjuredPartyAddress;
            txt_GuestTelephone.Text = incident.InjuredPartyTelephone;
            txt_GuestEmail.Text = incident.InjuredPartyEmail;
            // A null stored date or time keeps the picker's current value. Save then writes that
            // value, so a null becomes a real date or time once saved.
            dtp_GuestVisit.Date = incident.IncidentDate ?? dtp_GuestVisit.Date;
            tmp_GuestVisit.Time = incident.IncidentTime ?? tmp_GuestVisit.Time;
            Select(rb_GuestContacted, incident.GuestContacted);
            // A null count gives null text and a blank entry, which Number turns back into null on
            // save.
            txt_GuestIllAdult.Text = incident.IllAdults?.ToString();
            txt_GuestIllChild.Text = incident.IllChildren?.ToString();
            Select(rb_Related, incident.InjuredPartyRelationship);
            txt_GuestPartyAdult.Text = incident.PartyAdults?.ToString();
            txt_GuestPartyChild.Text = incident.PartyChildren?.ToString();
            txt_GuestSymptoms.Text = incident.Symptoms;
            tmp_GuestOnsiteTime.Time = incident.OnsiteTime ?? tmp_GuestOnsiteTime.Time;
            txt_GuestDuration.Text = incident.Duration;
            Select(rb_GuestVisitGP, incident.GP);
            txt_GPOutcomes.Text = incident.TreatmentDetails;
            Select(rb_GPSample, incident.GPSample);
            Select(rb_IncidentCaptured, incident.CCTVRetained);
            Select(rb_Photographs, incident.PhotoProof);
            Select(rb_SkyGuard, incident.AlarmActivated);
            txt_FollowUpDescription.Text = incident.FuturePrevention;
            // The one Witnesses value fills both witness pickers, so the two start out agreeing.
            Select(rb_WitnessStatement, incident.Witnesses);
            Select(rb_RiskAssessment, incident.RiskAssessment);
            Select(rb_Samples, incident.Samples);
            txt_Samples.Text = incident.SamplesDetails;
            Select(rb_SampleAnalysis, incident.SamplesAnalysis);
            Select(rb_Results, incident.Results);
            txt_Results.Text = incident.ResultsDetails;
            Select(rb_EHOLoungers, incident.EHInvolvement);
            txt_EHOLoungers.Text = incident.EHInvolvementDesc;
            Select(rb_NSF, incident.NSFVisit);
            Select(rb_Witnesses, incident.Witnesses);
            txt_WitnessDetails.Text = incident.WitnessDetails;
        }

        /// <summary>
        /// Sends the form's answers with the rest of the incident to SaveIncident, a new incident with IncidentId 0.
        /// </summary>
        private void Save(object sender, EventArgs e)
        {
            // Logged before anything else, so a tap is recorded even if building the parameters
            // throws.
            DataManager.RecordActivity(34, "Incidents - Add/Edit Incident - Save Button");
            // The button stays off until the save completes; only the fault path turns it back on,
            // while success leaves the page.
            btn_Save.IsEnabled = false;
            // A new incident always gets type "Guest Illness", and its owner comes from
            // isSiteIncident. An existing incident keeps its type and owner and is changed in
            // place.
            var incident = i_Incident ?? new Incidents { IncidentType = "Guest Illness", MultiUserId = isSiteIncident ? s_Site.SiteMultiUserId : DataManager.MultiUser.MultiUserId };
            // A picker left on its prompt saves null, not the prompt text.
            incident.ProductReachGuest = Chosen(rb_ReachGuest);
            incident.GoodwillGesture = Chosen(rb_Goodwill);
            incident.InjuredPartyTitle = Chosen(rb_GuestTitle);
            incident.InjuredPartyName = txt_GuestName.Text;
            incident.InjuredPartyAddress = txt_GuestAddress.Text;
            incident.InjuredPartyTelephone = txt_GuestTelephone.Text;
            incident.InjuredPartyEmail = txt_GuestEmail.Text;
            // The date and times are always written from the pickers, so they are never null after
            // a save.
            incident.IncidentDate = dtp_GuestVisit.Date;
            incident.IncidentTime = tmp_GuestVisit.Time;
            incident.GuestContacted = Chosen(rb_GuestContacted);
            // Text that is not a whole number is dropped: "3" saves 3, while "", "2.5" or "abc"
            // save null.
            incident.IllAdults = Number(txt_GuestIllAdult);
            incident.IllChildren = Number(txt_GuestIllChild);
            incident.InjuredPartyRelationship = Chosen(rb_Related);
            incident.PartyAdults = Number(txt_GuestPartyAdult);
            incident.PartyChildren = Number(txt_GuestPartyChild);
            incident.Symptoms = txt_GuestSymptoms.Text;
            incident.OnsiteTime = tmp_GuestOnsiteTime.Time;
            incident.Duration = txt_GuestDuration.Text;
            incident.GP = Chosen(rb_GuestVisitGP);
            incident.TreatmentDetails = txt_GPOutcomes.Text;
            incident.GPSample = Chosen(rb_GPSample);
            incident.CCTVRetained = Chosen(rb_IncidentCaptured);
            incident.PhotoProof = Chosen(rb_Photographs);
            incident.AlarmActivated = Chosen(rb_SkyGuard);
            incident.FuturePrevention = txt_FollowUpDescription.Text;
            incident.RiskAssessment = Chosen(rb_RiskAssessment);
            incident.Samples = Chosen(rb_Samples);
            incident.SamplesDetails = txt_Samples.Text;
            incident.SamplesAnalysis = Chosen(rb_SampleAnalysis);
            incident.Results = Chosen(rb_Results);
            incident.ResultsDetails = txt_Results.Text;
            incident.EHInvolvement = Chosen(rb_EHOLoungers);
            incident.EHInvolvementDesc = txt_EHOLoungers.Text;
            incident.NSFVisit = Chosen(rb_NSF);
            // The same question stands in the Follow-up and Witnesses sections; the Witnesses answer comes first.
            incident.Witnesses = Chosen(rb_Witnesses) ?? Chosen(rb_WitnessStatement);
            incident.WitnessDetails = txt_WitnessDetails.Text;
            // Each public property of Incidents becomes a Param named after the property, holding
            // its current value. The procedure's parameter names must therefore match those
            // property names, and a new property on Incidents becomes one more parameter.
            // SaveIncidentCompleted receives the result when the call completes.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "SaveIncident", typeof(Incidents).GetProperties().Select(p => new Param(p.Name, p.GetValue(incident))).ToList(), SaveIncidentCompleted);
        }

        /// <summary>
        /// Reloads the list and goes back to it once the incident is saved; a fault leaves the form to try again.
        /// </summary>
        private void SaveIncidentCompleted(IAsyncResult result)
        {
            // Controls and navigation are touched only through the main thread, whatever thread
            // runs this callback.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The returned list is not used. If reading the result throws, the refresh and
                    // navigation are skipped and the catch runs.
                    DataManager.DataAccess.GetList<Incidents>(result, true);
                    // The list refreshes before the pop, so it shows the saved incident when the
                    // user returns to it.
                    p_IncidentsList.RefreshIncidents();
                    await Navigation.PopAsync();
                }
                catch (Exception e)
                {
                    // Turned back on so the user can retry; the form keeps everything that was
                    // entered.
                    btn_Save.IsEnabled = true;
                    DataManager.GenericFaultHandling(e);
                }
            });
        }

        /// <summary>
        /// Selects a picker's item with this text; the prompt at index 0 when there is none.
        /// </summary>
        private static void Select(Picker picker, string value)
        {
            // IndexOf gives -1 for a missing or null value, and Math.Max lifts that to the prompt
            // at 0. For example, "No" in prompt, Yes, No gives index 2.
            picker.SelectedIndex = Math.Max(0, picker.Items.IndexOf(value));
        }

        /// <summary>
        /// The chosen item of a picker; null while it shows its "-- Please Select --" prompt.
        /// </summary>
        private static string Chosen(Picker picker)
        {
            // Both -1 (nothing selected) and 0 (the prompt) give null; any higher index gives its
            // item text, so index 2 gives "No".
            return picker.SelectedIndex > 0 ? picker.Items[picker.SelectedIndex] : null;
        }

        /// <summary>
        /// A count typed into an entry; null when it is empty or not a whole number.
        /// </summary>
        private static int? Number(Entry entry)
        {
            // Parses with the current culture's integer rules, so "-1" and " 4 " are accepted.
            // "2.5", blank text and values too large for int all fall to null.
            return int.TryParse(entry.Text, out int value) ? value : (int?)null;
        }

        #region UI Build Logic Here

        /// <summary>
        /// Builds the Guest section from top to bottom, mostly as a label, then its control, then a
        /// spacer. The fields assigned here are the ones FillForm and Save read, so renaming or
        /// removing one touches all three.
        /// </summary>
        private void BuildGuestTab()
        {
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Did the product reach the guest?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            rb_ReachGuest = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_ReachGuestPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_ReachGuest.Items.Add("-- Please Select --");
            this.rb_ReachGuest.Items.Add("Yes");
            this.rb_ReachGuest.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_ReachGuest);
            // Set only after the items are added, so the picker opens on the prompt and Chosen
            // gives null until the user picks an answer.
            this.rb_ReachGuest.SelectedIndex = 0;
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Was a refund/gesture of goodwill given?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            rb_Goodwill = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GoodwillPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_Goodwill.Items.Add("-- Please Select --");
            this.rb_Goodwill.Items.Add("Yes");
            this.rb_Goodwill.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_Goodwill);
            this.rb_Goodwill.SelectedIndex = 0;
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Title:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.rb_GuestTitle = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestTitlePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_GuestTitle.Items.Add("-- Please Select --");

            // Only these four titles can be chosen or shown; any other stored title appears as the
            // prompt.
            this.rb_GuestTitle.Items.Add("Mr");
            this.rb_GuestTitle.Items.Add("Mrs");
            this.rb_GuestTitle.Items.Add("Miss");
            this.rb_GuestTitle.Items.Add("Ms");
            this.sl_Guest.Children.Add(this.rb_GuestTitle);
            this.rb_GuestTitle.SelectedIndex = 0;
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Guest full name:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestName = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestNameEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestName);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Guest address and postcode:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestAddress = new EditorAutoHeight() { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestAddressEditor", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestAddress);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Phone number:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The numeric keyboard only shapes input; the number is saved as typed text and is not
            // parsed.
            this.txt_GuestTelephone = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestTelephoneEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestTelephone);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Email:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestEmail = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestEmailEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestEmail);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Date of guest's visit:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // MaximumDate stops a visit date later than today, and Date starts at today. The
            // format only affects display, because Save stores the Date value.
            this.dtp_GuestVisit = new DatePickerExtended() { HeightRequest = 45, Format = "dd/MM/yyyy", Date = DateTime.Now.Date, MaximumDate = DateTime.Now.Date, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestVisitDatePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.sl_Guest.Children.Add(this.dtp_GuestVisit);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Time of guest's visit:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // Starts at the current time of day, which Save writes if the user leaves it alone.
            this.tmp_GuestVisit = new TimePickerExtended() { HeightRequest = 45, Time = DateTime.Now.TimeOfDay, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestVisitTimePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.sl_Guest.Children.Add(this.tmp_GuestVisit);
            this.AddSpacer(this.sl_Guest);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Does the guest wish to be contacted?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.rb_GuestContacted = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestContactedPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_GuestContacted.Items.Add("-- Please Select --");
            this.rb_GuestContacted.Items.Add("Yes");
            this.rb_GuestContacted.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_GuestContacted);
            this.rb_GuestContacted.SelectedIndex = 0;
            this.AddSpacer(this.sl_Guest);
            // Two labelled entries follow under one heading; the spacer comes after the pair, not
            // after each entry.
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Number of guests fallen ill:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Adults:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The numeric keyboard does not block other text, so Number still decides what is
            // stored.
            this.txt_GuestIllAdult = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestIllAdultEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestIllAdult);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Children:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestIllChild = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestIllChildEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestIllChild);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Are they related, or work/live together?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.rb_Related = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "srs_IncidentAddEdit_RelatedPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            rb_Related.Items.Add("-- Please Select --");
            this.rb_Related.Items.Add("Yes");
            this.rb_Related.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_Related);
            this.rb_Related.SelectedIndex = 0;
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Number of guests in the party:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Adults:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestPartyAdult = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestPartyAdultEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestPartyAdult);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Children:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestPartyChild = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestPartyChildEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestPartyChild);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Describe the symptoms suffered:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestSymptoms = new EditorAutoHeight() { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestSymptomsEditor", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestSymptoms);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Onsite Time:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // Also starts at the current time; the Duration entry below is free text and is stored
            // as typed.
            this.tmp_GuestOnsiteTime = new TimePickerExtended() { HeightRequest = 45, Time = DateTime.Now.TimeOfDay, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestOnSiteTimePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.sl_Guest.Children.Add(this.tmp_GuestOnsiteTime);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Duration:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestDuration = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestDurationEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestDuration);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Has the guest been to their GP? If so, what were the outcomes?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The outcomes editor under this picker is not in the constructor's list of Yes-detail
            // pairs, so no visibility handler is attached to it there.
            this.rb_GuestVisitGP = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestVisitGPPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_GuestVisitGP.Items.Add("-- Please Select --");
            this.rb_GuestVisitGP.Items.Add("Yes");
            this.rb_GuestVisitGP.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_GuestVisitGP);
            this.rb_GuestVisitGP.SelectedIndex = 0;
            this.txt_GPOutcomes = new EditorAutoHeight() { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GPOutcomesEditor", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GPOutcomes);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Did the GP take a stool sample?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.rb_GPSample = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GPSamplePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_GPSample.Items.Add("-- Please Select --");
            this.rb_GPSample.Items.Add("Yes");
            this.rb_GPSample.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_GPSample);
            // The prompt is selected last, after the items exist, matching every other picker in
            // this section.
            this.rb_GPSample.SelectedIndex = 0;
        }

        #endregion
    }
}
