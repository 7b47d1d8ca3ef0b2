/*
 * A recipient chooser page with a type picker, the choices of the shown type loaded from
 * /v1/news/recipients, and Clear and Done buttons. Additions go straight into the recipient list
 * passed in. Removals and clearing go through the parent's RemoveRecipient and ClearRecipients.
 * After every change, DrawChoices rebuilds the rows from l_Recipients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Chooses the recipients of a news item: the poster's staff by name, positions, sites, divisions or all of
    /// "My Staff". The recipient and filter lists are the news page's own: a tap adds to or removes from them, the
    /// filter keeps the type shown, and Done hands them back.
    /// </summary>
    public class CustomSelectionPicker : ContentPage
    {
        DataManager DataManager;
        NewsCreateItem np_ParentPage;
        /// <summary>
        /// These hold the lists passed in, not copies, so changes made here are seen by the caller.
        /// </summary>
        List<Recipient> l_Recipients;
        List<Recipient> l_Filters;
        /// <summary>
        /// Stays empty until the load finishes, so any draw before then shows no rows.
        /// </summary>
        List<Recipient> l_Choices = new List<Recipient>();
        StackLayout sl_Choices;
        Picker p_Type;

        /// <summary>
        /// Types and TypeNames are paired by index: picker index i filters by Types[i]. For
        /// example, index 4 shows "My Staff" and matches Type "MyStaff", so both arrays must keep
        /// the same order and length.
        /// </summary>
        static readonly string[] Types = { "User", "Position", "Site", "Division", "MyStaff" };
        static readonly string[] TypeNames = { "Users", "Positions", "Sites", "Divisions", "My Staff" };

        public CustomSelectionPicker(DataManager dataManager, NewsCreateItem ParentPage, List<Recipient> l_SelectedRecipients, List<Recipient> l_SelectedFilters, bool b_UsersOnly)
        {
            this.DataManager = dataManager;
            np_ParentPage = ParentPage;
            l_Recipients = l_SelectedRecipients;
            l_Filters = l_SelectedFilters;

            Title = HelperMethods.GetTranslationText("Select Recipients", this.DataManager);
            BackgroundColor = this.DataManager.Options.PageBackground;

            StackLayout sl_Body = new StackLayout { Padding = 15, Spacing = 5 };

            p_Type = new Picker { Title = HelperMethods.GetTranslationText("Show", this.DataManager), IsVisible = !b_UsersOnly, TextColor = this.DataManager.Options.DarkText };
            foreach (string TypeName in TypeNames)
            {
                p_Type.Items.Add(HelperMethods.GetTranslationText(TypeName, this.DataManager));
            }
            // IndexOf gives -1 when there is no filter or its type is unknown, and Math.Max turns
            // that into 0 ("User"); a filter of "Site" gives 2. The index is set before the
            // handler is attached, so this first selection does not clear the filters.
            p_Type.SelectedIndex = Math.Max(0, Array.IndexOf(Types, l_Filters.FirstOrDefault()?.Type));
            p_Type.SelectedIndexChanged += (sender, e) =>
            {
                // The filter is replaced by a single Recipient that carries only the chosen Type.
                l_Filters.Clear();
                l_Filters.Add(new Recipient { Type = Types[p_Type.SelectedIndex] });
                DrawChoices();
            };
            sl_Body.Children.Add(p_Type);

            sl_Choices = new StackLayout { Spacing = 5 };
            sl_Body.Children.Add(sl_Choices);

            Button btn_Clear = new BackgroundButton
            {
                Text = HelperMethods.GetTranslationText("Clear", this.DataManager),
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                CornerRadius = this.DataManager.Options.MainButtonBorders
            };
            btn_Clear.Clicked += (sender, e) =>
            {
                // DrawChoices then reads l_Recipients again to set the radios.
                np_ParentPage.ClearRecipients();
                DrawChoices();
            };
            sl_Body.Children.Add(btn_Clear);

            Button btn_Done = new BackgroundButton
            {
                Text = HelperMethods.GetTranslationText("Done", this.DataManager),
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                CornerRadius = this.DataManager.Options.MainButtonBorders
            };
            btn_Done.Clicked += (sender, e) =>
            {
                // The same list objects are handed back before the page pops.
                np_ParentPage.AddRecipients(l_Recipients, l_Filters);
                Navigation.PopAsync();
            };
            sl_Body.Children.Add(btn_Done);

            Content = new ScrollView { Content = sl_Body };

            // The load runs off the main thread. A failed call gives success false and an empty
            // list, and the list is assigned on the main thread because DrawChoices touches views.
            Task.Run(async () =>
            {
                var (success, l_Loaded) = await this.DataManager.api.CallApiAsync<List<Recipient>>("/v1/news/recipients", RequestMethod.GET);
                Device.BeginInvokeOnMainThread(() =>
                {
                    l_Choices = success ? l_Loaded : new List<Recipient>();
                    DrawChoices();
                });
            });
        }

        /// <summary>
        /// The choices of the type shown, each with its radio: selected when it is among the recipients.
        /// </summary>
        private void DrawChoices()
        {
            sl_Choices.Children.Clear();
            // Math.Max covers a SelectedIndex of -1, when nothing is selected.
            foreach (Recipient Choice in l_Choices.Where(w => w.Type == Types[Math.Max(0, p_Type.SelectedIndex)]))
            {
                // A choice counts as selected when a recipient has the same Type and Id. The tap
                // handler below uses this value from the time of drawing, which stays correct
                // because every tap redraws.
                bool Selected = l_Recipients.Any(a => a.Type == Choice.Type && a.Id == Choice.Id);
                // For example, a site with Id 7 gets the ClassId "Site-7".
                Grid g_Choice = new Grid { ClassId = Choice.Type + "-" + Choice.Id };
                g_Choice.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
                g_Choice.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_Choice.Children.Add(new Image
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Source = ImageSource.FromResource(Selected ? "Bravatec.Xamarin.Shell.Images.radioSel.png" : "Bravatec.Xamarin.Shell.Images.radio.png")
                });
                g_Choice.Children.Add(new Label
                {
                    Text = Choice.Name,
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = this.DataManager.Options.SecondaryTextSize,
                    Margin = new Thickness(5, 5, 0, 0)
                }, 1, 0);

                TapGestureRecognizer tap_Choice = new TapGestureRecognizer();
                tap_Choice.Tapped += (sender, e) =>
                {
                    if (Selected)
                    {
                        np_ParentPage.RemoveRecipient(Choice);
                    }
                    else
                    {
                        // The Choice object itself is added; only the Selected check keeps the
                        // same choice from being added twice.
                        l_Recipients.Add(Choice);
                    }
                    DrawChoices();
                };
                g_Choice.GestureRecognizers.Add(tap_Choice);
                sl_Choices.Children.Add(g_Choice);
            }
        }
    }
}
