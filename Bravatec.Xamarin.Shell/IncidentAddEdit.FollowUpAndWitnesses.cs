/*
 * Builds the Follow Up and Witnesses tabs of the incident add/edit page in code. It appends
 * controls top to bottom to the sl_FollowUp and sl_Witnesses stack layouts, so the order of the
 * Children.Add calls is the order on screen. Each question is a label followed by a PickerExtended
 * whose items are "-- Please Select --", "Yes" and "No" at indices 0, 1 and 2, preselected to
 * index 0; free-text answers use EditorAutoHeight controls. The pickers, the editors and some
 * labels are assigned to fields of the partial class, so other code on the page can read and
 * change them after the tabs are built. Styling comes from DataManager.Options and the page's
 * c_PickerBackground and c_PickerText colours, and each picker and editor gets its own
 * AutomationId.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Plugin.Calendars;
using Xamarin.Essentials;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.DeviceInfo;
using PCLStorage;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ExifLib;
using HtmlAgilityPack;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Serivce;
using Newtonsoft.Json;
using Plugin.DownloadManager;
using SkiaSharp;
using SlideOverKit;
using Microsoft.AppCenter.Crashes;
using Plugin.SimpleAudioPlayer;
using Bravatec.Xamarin.Shell.LegacyModels;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        /// <summary>
        /// Appends the follow-up questions to sl_FollowUp in display order. Nothing is cleared
        /// first, so a second call would add a second copy of every control and leave the fields
        /// pointing at the newest ones; the method is meant to run once while the page is built.
        /// </summary>
        private void BuildFollowUpTab()
        {
            // Labels that are never referenced again are added inline without a field. The
            // embedded \r\n puts the bracketed instruction on its own line under the question.
            sl_FollowUp.Children.Add(new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Was the incident captured on CCTV?\r\n(If Yes, arrange for a copy to be downloaded to CD)",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            });
            // Every picker in this document is styled the same way: a fixed height of 45, the
            // picker colours for text and placeholder, and the option font and size. Only the
            // AutomationId differs, and it must stay unique so automation can tell the pickers
            // apart.
            rb_IncidentCaptured = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_IncidentCapturedPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            // Item order is the contract for reading the answer back: index 0 is the unanswered
            // prompt, 1 is Yes and 2 is No. For example, a SelectedIndex of 1 means the user chose
            // Yes, and 0 means the question is still unanswered.
            rb_IncidentCaptured.Items.Add("-- Please Select --");
            rb_IncidentCaptured.Items.Add("Yes");
            rb_IncidentCaptured.Items.Add("No");
            sl_FollowUp.Children.Add(rb_IncidentCaptured);
            // Set after the items are added because index 0 only exists once the list holds
            // entries. The picker therefore opens showing the prompt rather than an empty
            // selection.
            rb_IncidentCaptured.SelectedIndex = 0;
            // AddSpacer separates one question group from the next. It is called between groups,
            // not after the last control of a tab.
            AddSpacer(sl_FollowUp);
            sl_FollowUp.Children.Add(new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Have you taken photographs of the incident scene?\r\n(If Yes, please attach to the airs report)",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            });
            rb_Photographs = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_PhotographsPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_Photographs.Items.Add("-- Please Select --");
            rb_Photographs.Items.Add("Yes");
            rb_Photographs.Items.Add("No");
            sl_FollowUp.Children.Add(rb_Photographs);
            rb_Photographs.SelectedIndex = 0;
            AddSpacer(sl_FollowUp);
            // Unlike the inline labels above, this label is kept in a field, so other code on the
            // page can reach it after the tab is built.
            lbl_SkyGuard = new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Was the Sky Guard alarm activated?",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            };
            sl_FollowUp.Children.Add(lbl_SkyGuard);
            rb_SkyGuard = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_SkyGuardPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_SkyGuard.Items.Add("-- Please Select --");
            rb_SkyGuard.Items.Add("Yes");
            rb_SkyGuard.Items.Add("No");
            sl_FollowUp.Children.Add(rb_SkyGuard);
            rb_SkyGuard.SelectedIndex = 0;
            AddSpacer(sl_FollowUp);
            // A question label ending in a colon introduces a free-text editor rather than a
            // Yes/No picker.
            sl_FollowUp.Children.Add(new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Describe action to make area safe/prevent a reoccurrence:",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            });
            // This editor sets no IsVisible value, so it shows from the start, unlike the samples,
            // results and EHO editors further down.
            txt_FollowUpDescription = new EditorAutoHeight()
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                FontSize = DataManager.Options.PrimaryTextSize,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_FollowUpDescriptionEdiot",
                FontFamily = DataManager.Options.TextFamily
            };
            // It is added straight after its label, with a spacer next, so the description box
            // sits under the make-safe question.
            sl_FollowUp.Children.Add(txt_FollowUpDescription);

            AddSpacer(sl_FollowUp);
            sl_FollowUp.Children.Add(new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Were there any witnesses to the incident?\r\n(If Yes, obtain a witness statement)",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            });
            // This answer is held in rb_WitnessStatement. That is a separate control from
            // rb_Witnesses on the Witnesses tab, so the two answers are stored independently.
            rb_WitnessStatement = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_WitnessStatementPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_WitnessStatement.Items.Add("-- Please Select --");
            rb_WitnessStatement.Items.Add("Yes");
            rb_WitnessStatement.Items.Add("No");
            sl_FollowUp.Children.Add(rb_WitnessStatement);
            rb_WitnessStatement.SelectedIndex = 0;
            AddSpacer(sl_FollowUp);

            sl_FollowUp.Children.Add(new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Have you reviewed the relevant risk assessment?",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            });
            // The risk-assessment label is added inline. The questions after this one keep their
            // labels in fields.
            rb_RiskAssessment = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_RiskAssessmentPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_RiskAssessment.Items.Add("-- Please Select --");
            rb_RiskAssessment.Items.Add("Yes");
            rb_RiskAssessment.Items.Add("No");
            sl_FollowUp.Children.Add(rb_RiskAssessment);
            rb_RiskAssessment.SelectedIndex = 0;
            AddSpacer(sl_FollowUp);

            // The samples, analysis, results, health-officer and NSF questions show with their
            // pickers; the details editors below start hidden until their question is answered Yes.
            lbl_Samples = new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Are samples available for examination or lab analysis?\r\n(If Yes, provide details)",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            };
            sl_FollowUp.Children.Add(lbl_Samples);
            rb_Samples = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_SamplesPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_Samples.Items.Add("-- Please Select --");
            rb_Samples.Items.Add("Yes");
            rb_Samples.Items.Add("No");
            sl_FollowUp.Children.Add(rb_Samples);
            rb_Samples.SelectedIndex = 0;
            // Created hidden and added right after its picker. When it is shown, it therefore sits
            // directly below the question it gives details for.
            txt_Samples = new EditorAutoHeight()
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                IsVisible = false,
                FontSize = DataManager.Options.PrimaryTextSize,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_SamplesEditor",
                FontFamily = DataManager.Options.TextFamily
            };
            sl_FollowUp.Children.Add(txt_Samples);
            AddSpacer(sl_FollowUp);

            // This question has a picker but no details editor, so only its Yes/No answer is
            // captured.
            lbl_SamplesAnalysis = new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Have samples been taken away by anyone for analysis/assistance?",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            };
            sl_FollowUp.Children.Add(lbl_SamplesAnalysis);
            rb_SampleAnalysis = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_SampleAnalysisPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_SampleAnalysis.Items.Add("-- Please Select --");
            rb_SampleAnalysis.Items.Add("Yes");
            rb_SampleAnalysis.Items.Add("No");
            sl_FollowUp.Children.Add(rb_SampleAnalysis);
            rb_SampleAnalysis.SelectedIndex = 0;
            AddSpacer(sl_FollowUp);

            // Results follow the same three-part layout as samples: a label kept in a field, a
            // picker, then a hidden details editor.
            lbl_Results = new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Have any results been issued?\r\n(If Yes, provide details)",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            };
            sl_FollowUp.Children.Add(lbl_Results);
            rb_Results = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_ResultsPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_Results.Items.Add("-- Please Select --");
            rb_Results.Items.Add("Yes");
            rb_Results.Items.Add("No");
            sl_FollowUp.Children.Add(rb_Results);
            rb_Results.SelectedIndex = 0;
            txt_Results = new EditorAutoHeight()
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                IsVisible = false,
                FontSize = DataManager.Options.PrimaryTextSize,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_ResultsEditor",
                FontFamily = DataManager.Options.TextFamily
            };
            sl_FollowUp.Children.Add(txt_Results);
            AddSpacer(sl_FollowUp);

            lbl_EHOLoungers = new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Is the EHO involved?\r\n(If Yes, provide details)",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            };
            sl_FollowUp.Children.Add(lbl_EHOLoungers);
            rb_EHOLoungers = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_EHOLoungersPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_EHOLoungers.Items.Add("-- Please Select --");
            rb_EHOLoungers.Items.Add("Yes");
            rb_EHOLoungers.Items.Add("No");
            sl_FollowUp.Children.Add(rb_EHOLoungers);
            rb_EHOLoungers.SelectedIndex = 0;
            // Same hidden-editor layout as samples and results. It is placed after rb_EHOLoungers
            // so that, when made visible, it appears beneath the EHO question.
            txt_EHOLoungers = new EditorAutoHeight()
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                IsVisible = false,
                FontSize = DataManager.Options.PrimaryTextSize,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_EHOLoungersEditor",
                FontFamily = DataManager.Options.TextFamily
            };
            sl_FollowUp.Children.Add(txt_EHOLoungers);
            AddSpacer(sl_FollowUp);

            // The last question on the tab. Its label is kept in a field like the other labels in
            // this group.
            lbl_NSF = new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Would you like NSF to visit the house to provide advice or support?",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            };
            sl_FollowUp.Children.Add(lbl_NSF);
            rb_NSF = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_NSFPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            rb_NSF.Items.Add("-- Please Select --");
            rb_NSF.Items.Add("Yes");
            rb_NSF.Items.Add("No");
            sl_FollowUp.Children.Add(rb_NSF);
            // No spacer or details editor follows, so the tab ends at this picker with the prompt
            // selected.
            rb_NSF.SelectedIndex = 0;
        }

        /// <summary>
        /// Appends the witnesses question and a free-text box for witness names and contacts to
        /// sl_Witnesses. Like the follow-up builder, it adds without clearing the layout, so it
        /// should run once per page build.
        /// </summary>
        private void BuildWitnessesTab()
        {
            sl_Witnesses.Children.Add(new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Were there any witnesses to the incident?\r\nIf \"Yes\", obtain a witness statement",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            });
            // Uses the same picker styling as the follow-up tab, with its own AutomationId.
            rb_Witnesses = new PickerExtended()
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText,
                AutomationId = "sts_IncidentAddEdit_WitnessesPicker",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize
            };
            // Uses the same index contract as the follow-up pickers: 0 is the prompt, 1 is Yes and
            // 2 is No. SelectedIndex is set to 0 only after these items exist.
            rb_Witnesses.Items.Add("-- Please Select --");
            rb_Witnesses.Items.Add("Yes");
            rb_Witnesses.Items.Add("No");
            sl_Witnesses.Children.Add(rb_Witnesses);
            rb_Witnesses.SelectedIndex = 0;
            AddSpacer(sl_Witnesses);

            sl_Witnesses.Children.Add(new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Witness names and contact details:",
                FontSize = DataManager.Options.PrimaryTextSize,
                TextColor = DataManager.Options.DarkText
            });
            // Visible from the start, whatever the picker shows. It is the only editor in this
            // document with a keyboard set: KeyboardFlags.CapitalizeSentence asks the platform
            // keyboard to capitalise the first letter of each sentence typed.
            txt_WitnessDetails = new EditorAutoHeight()
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                FontSize = DataManager.Options.PrimaryTextSize,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
                AutomationId = "sts_IncidentAddEdit_WitnessDetailsEditor",
                FontFamily = DataManager.Options.TextFamily
            };
            // The editor is the last child of the tab, and no spacer follows it.
            sl_Witnesses.Children.Add(txt_WitnessDetails);
        }
    }
}
