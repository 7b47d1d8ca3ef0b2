using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A page with the form helpers of the report pages.
    /// </summary>
    public class CorePage : ContentPage
    {
        /// <summary>
        /// Adds a gap under the last field of a form section.
        /// </summary>
        protected void AddSpacer(StackLayout layout)
        {
            layout.Children.Add(new BoxView { HeightRequest = 10, Color = Color.Transparent });
        }
    }

    /// <summary>
    /// A picker whose prompt has its own colour.
    /// </summary>
    public class PickerExtended : Picker
    {
        public Color PlaceholderTextColor { get; set; }
    }
}

namespace Bravatec.Xamarin.Controls
{
    /// <summary>
    /// A date picker of the report forms.
    /// </summary>
    public class DatePickerExtended : DatePicker
    {
    }

    /// <summary>
    /// A time picker whose prompt has its own colour.
    /// </summary>
    public class TimePickerExtended : TimePicker
    {
        public Color PlaceholderTextColor { get; set; }
    }
}

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// An incident row: the incident with its title and dates as shown.
    /// </summary>
    public class ListViewItemIncident : Incidents
    {
        public string TitleText { get; set; }
        public string ReportedText { get; set; }
        public string IncidentDateText { get; set; }
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
    }

    /// <summary>
    /// The row of a ListViewItemIncident: title, date reported and incident date, under the list's column headers.
    /// </summary>
    public class ListViewIncidents : ViewCell
    {
        public ListViewIncidents()
        {
            var grid = new Grid { Margin = new Thickness(5, 0), ColumnSpacing = 0 };
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
            string[] texts = { "TitleText", "ReportedText", "IncidentDateText" };
            for (int i = 0; i < texts.Length; i++)
            {
                var label = new Label { Margin = new Thickness(i == 0 ? 10 : 0, 0, 0, 0), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = i == 0 ? TextAlignment.Start : TextAlignment.Center };
                label.SetBinding(Label.TextProperty, texts[i]);
                label.SetBinding(Label.TextColorProperty, "TextColour");
                grid.Children.Add(label, i, 0);
            }
            View = grid;
        }
    }
}
