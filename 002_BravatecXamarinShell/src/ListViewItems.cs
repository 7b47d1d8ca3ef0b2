using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A certificate row: the course (or person) and the pass date, with what opening it needs.
    /// </summary>
    public class CertsListViewItem
    {
        public string CourseNameText { get; set; }
        public double CourseNameFontSize { get; set; }
        public string DateText { get; set; }
        public double DateTextSize { get; set; }
        public Color DateTextColour { get; set; }
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
        public ImageSource iconUrl { get; set; }
        public int IconMargin { get; set; }
        public int SingleId { get; set; }
        public int MultiUserId { get; set; }
        public int ProductId { get; set; }
        public int CustomCourseId { get; set; }
        public int EventCourseId { get; set; }
        public DateTime PassDate { get; set; }
        public int FakedPass { get; set; }
        public int? CertId { get; set; }
        public StatsCertificates objectPage { get; set; }
    }

    /// <summary>
    /// A person row.
    /// </summary>
    public class ListViewItemUser
    {
        public int MultiUserId { get; set; }
        public int MultiId { get; set; }
        public string Title { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
        public int? VirtualUser { get; set; }
        public Color TextColour { get; set; }
        public string TitleTextFontFamily { get; set; }
        public double TitleTextFontSize { get; set; }
        public DataManager dm { get; set; }

        public string TitleText
        {
            get { return Firstname + " " + Surname; }
        }
    }

    /// <summary>
    /// A course row with its icon.
    /// </summary>
    public class courseslistview
    {
        public int Id { get; set; }
        public string TitleText { get; set; }
        public string IconUrl { get; set; }
        public Color TextColor { get; set; }
        public double TextSize { get; set; }
        public string TextFont { get; set; }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
    }

    /// <summary>
    /// A label in the brand's font.
    /// </summary>
    public class FontLabel : Label
    {
    }

    /// <summary>
    /// The row of a CertsListViewItem: icon, course and date.
    /// </summary>
    public class ListViewCerts : ViewCell
    {
        public ListViewCerts()
        {
            var icon = new Image { WidthRequest = 40 };
            icon.SetBinding(Image.SourceProperty, "iconUrl");
            var name = new Label { VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "CourseNameText");
            name.SetBinding(Label.TextColorProperty, "TextColour");
            var date = new Label { VerticalOptions = LayoutOptions.Center };
            date.SetBinding(Label.TextProperty, "DateText");
            date.SetBinding(Label.TextColorProperty, "DateTextColour");
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 5, Children = { icon, name, date } };
            row.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");
            View = row;
        }
    }

    /// <summary>
    /// The row of a person: his name.
    /// </summary>
    public class ListViewRowRecipients : ViewCell
    {
        public ListViewRowRecipients()
        {
            var name = new Label { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(15, 0) };
            name.SetBinding(Label.TextProperty, "TitleText");
            name.SetBinding(Label.TextColorProperty, "TextColour");
            View = name;
        }
    }

    /// <summary>
    /// The row of a course: icon and title.
    /// </summary>
    public class ListViewRowWithIconNoDesc : ViewCell
    {
        public ListViewRowWithIconNoDesc()
        {
            var icon = new Image { WidthRequest = 40 };
            icon.SetBinding(Image.SourceProperty, "IconUrl");
            var title = new Label { VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, "TitleText");
            title.SetBinding(Label.TextColorProperty, "TextColor");
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 5, Children = { icon, title } };
        }
    }

    /// <summary>
    /// The tabs across the top of the stats pages.
    /// </summary>
    public class StatsNavButtons : ContentView
    {
        /// <summary>
        /// Scrolls the selected tab into view on a screen of the given width.
        /// </summary>
        public void DelayedScrollIntoView(double deviceWidth)
        {
        }
    }
}
