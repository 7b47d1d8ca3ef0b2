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

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        #region UI Build Logic Here

        /// <summary>
        /// Builds the guest section top to bottom. Each control appears in the order it is added to
        /// sl_Guest, so moving an Add call moves the field on screen. Each field is stored in a
        /// page member so other code in the page can read or set it later.
        /// </summary>
        private void BuildGuestTab()
        {
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Did the product reach the guest?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // Each Yes/No picker lists a "-- Please Select --" item first. Index 0 therefore means
            // no answer yet, Yes is index 1 and No is index 2. Any code that reads SelectedIndex
            // depends on this order.
            rb_ReachGuest = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_ReachGuestPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_ReachGuest.Items.Add("-- Please Select --");
            this.rb_ReachGuest.Items.Add("Yes");
            this.rb_ReachGuest.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_ReachGuest);
            // SelectedIndex is set only after all items are added. Index 0 has to exist when it is
            // selected, so the picker starts by showing the prompt rather than a real answer.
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
            // Title picker follows the same rule: index 0 is the prompt and the titles start at
            // index 1. For example, "Mrs" is index 2.
            this.rb_GuestTitle = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestTitlePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_GuestTitle.Items.Add("-- Please Select --");

            this.rb_GuestTitle.Items.Add("Mr");
            this.rb_GuestTitle.Items.Add("Mrs");
            this.rb_GuestTitle.Items.Add("Miss");
            this.rb_GuestTitle.Items.Add("Ms");
            this.sl_Guest.Children.Add(this.rb_GuestTitle);
            this.rb_GuestTitle.SelectedIndex = 0;
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Guest full name:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // Free-text entry with no keyboard flags, so the platform applies no
            // auto-capitalisation, spellcheck or suggestions.
            this.txt_GuestName = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestNameEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestName);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Guest address and postcode:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // EditorAutoHeight has no HeightRequest, unlike the single-line entries, so the box
            // can grow for multi-line addresses.
            this.txt_GuestAddress = new EditorAutoHeight() { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestAddressEditor", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestAddress);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Phone number:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The numeric keyboard only changes the on-screen keys. It does not limit what text
            // the field can hold.
            this.txt_GuestTelephone = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestTelephoneEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestTelephone);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Email:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestEmail = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestEmailEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestEmail);
            this.AddSpacer(this.sl_General);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Date of guest's visit:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The visit date starts at today and cannot be later than today. Both values use
            // DateTime.Now.Date, taken when the tab is built, so today stays the limit even if the
            // screen is left open past midnight.
            this.dtp_GuestVisit = new DatePickerExtended() { HeightRequest = 45, Format = "dd/MM/yyyy", Date = DateTime.Now.Date, MaximumDate = DateTime.Now.Date, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestVisitDatePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.sl_Guest.Children.Add(this.dtp_GuestVisit);
            this.AddSpacer(this.sl_General);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Time of guest's visit:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The time defaults to the device's local time of day when the tab is built. It holds
            // only a time, and the date comes from the date picker above.
            this.tmp_GuestVisit = new TimePickerExtended() { HeightRequest = 45, Time = DateTime.Now.TimeOfDay, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestVisitTimePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.sl_Guest.Children.Add(this.tmp_GuestVisit);
            this.AddSpacer(this.sl_Guest);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Does the guest wish to be contacted?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.rb_GuestContacted = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestContactedPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_GuestContacted.Items.Add("-- Please Select --");
            this.rb_GuestContacted.Items.Add("Yes");
            this.rb_GuestContacted.Items.Add("No");
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Number of guests fallen ill:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Adults:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // Adult and child counts are separate entries. Each holds text that the numeric
            // keyboard does not validate, so anything that reads them must handle empty or
            // non-numeric input.
            this.txt_GuestIllAdult = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestIllAdultEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestIllAdult);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Children:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestIllChild = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestIllChildEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestIllChild);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Are they related, or work/live together?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.rb_Related = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "srs_IncidentAddEdit_RelatedPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            rb_Related.Items.Add("-- Please Select --");
            this.sl_Guest.Children.Add(this.rb_GuestContacted);
            // Starts the contact picker on its prompt item, index 0, so no contact preference is
            // recorded until the user picks one.
            this.rb_GuestContacted.SelectedIndex = 0;
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Number of guests in the party:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Adults:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The party size uses the same adult/child split as the ill counts above, so the two
            // sets can be compared field by field.
            this.txt_GuestPartyAdult = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestPartyAdultEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestPartyAdult);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Children:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestPartyChild = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric, AutomationId = "sts_IncidentAddEdit_GuestPartyChildEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestPartyChild);
            this.AddSpacer(this.sl_Guest);

            // The Yes and No options are added after the prompt item, so Yes is index 1 and No is
            // index 2, matching the other Yes/No pickers.
            this.rb_Related.Items.Add("Yes");
            this.rb_Related.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_Related);
            // Sets the prompt item as the starting selection once all three items exist.
            this.rb_Related.SelectedIndex = 0;
            this.AddSpacer(this.sl_Guest);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Describe the symptoms suffered:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.txt_GuestSymptoms = new EditorAutoHeight() { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestSymptomsEditor", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestSymptoms);
            this.AddSpacer(this.sl_General);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Onsite Time:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The onsite time defaults to the current time of day in the same way as the visit
            // time picker.
            this.tmp_GuestOnsiteTime = new TimePickerExtended() { HeightRequest = 45, Time = DateTime.Now.TimeOfDay, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestOnSiteTimePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.sl_Guest.Children.Add(this.tmp_GuestOnsiteTime);
            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Duration:", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // Duration is free text with no unit or format enforced, so it stores whatever the
            // user types.
            this.txt_GuestDuration = new Entry() { HeightRequest = 45, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GuestDurationEntry", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GuestDuration);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Has the guest been to their GP? If so, what were the outcomes?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            this.rb_GuestVisitGP = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GuestVisitGPPicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_GuestVisitGP.Items.Add("-- Please Select --");
            this.rb_GuestVisitGP.Items.Add("Yes");
            this.rb_GuestVisitGP.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_GuestVisitGP);
            this.rb_GuestVisitGP.SelectedIndex = 0;
            // The GP outcomes editor sits directly under the GP picker and is always shown.
            // Nothing here hides or enables it based on the Yes/No answer.
            this.txt_GPOutcomes = new EditorAutoHeight() { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = this.DataManager.Options.PrimaryTextSize, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), AutomationId = "sts_IncidentAddEdit_GPOutcomesEditor", FontFamily = this.DataManager.Options.TextFamily };
            this.sl_Guest.Children.Add(this.txt_GPOutcomes);
            this.AddSpacer(this.sl_Guest);

            this.sl_Guest.Children.Add(new FontLabel() { FontFamily = this.DataManager.Options.TextFamily, Text = "Did the GP take a stool sample?", FontSize = this.DataManager.Options.PrimaryTextSize, TextColor = this.DataManager.Options.DarkText });
            // The last picker on the tab follows the same prompt-at-index-0 rule. No spacer
            // follows it because nothing is added after it.
            this.rb_GPSample = new PickerExtended() { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, AutomationId = "sts_IncidentAddEdit_GPSamplePicker", FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.PrimaryTextSize };
            this.rb_GPSample.Items.Add("-- Please Select --");
            this.rb_GPSample.Items.Add("Yes");
            this.rb_GPSample.Items.Add("No");
            this.sl_Guest.Children.Add(this.rb_GPSample);
            this.rb_GPSample.SelectedIndex = 0;
        }

        #endregion
    }
}
