/*
 * Row models for certificates, people, courses and team stats, the ViewCells that draw them, and
 * the stats tab strip. Each cell binds by property name strings, so a row class and its cell must
 * keep matching names; a renamed property leaves its view blank without an error. The row classes
 * raise no change notifications, so their values must be set before a row is shown.
 * StatsNavButtons styles its buttons once when built and calls back into the Stats page to switch
 * pages.
 */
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

        /// <summary>
        /// This is recomputed on each read, and a null part is joined as empty: Firstname "Ann"
        /// with a null Surname gives "Ann ".
        /// </summary>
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
            // The binding path is the lowercase iconUrl of CertsListViewItem, not the IconUrl of
            // courseslistview.
            icon.SetBinding(Image.SourceProperty, "iconUrl");
            var name = new Label { VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "CourseNameText");
            name.SetBinding(Label.TextColorProperty, "TextColour");
            var date = new Label { VerticalOptions = LayoutOptions.Center };
            date.SetBinding(Label.TextProperty, "DateText");
            // The date colour binds separately from TextColour, so a row can colour its date on
            // its own.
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
            // TitleText is the computed full name with no change notice, so a later change to
            // Firstname or Surname is not redrawn unless the row is bound again.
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
            // IconUrl is a string bound to Image.Source; Forms converts the string to an image
            // source, as a file or a URI.
            icon.SetBinding(Image.SourceProperty, "IconUrl");
            var title = new Label { VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, "TitleText");
            // This binds TextColor, the spelling courseslistview uses, not TextColour.
            title.SetBinding(Label.TextColorProperty, "TextColor");
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 5, Children = { icon, title } };
        }
    }

    /// <summary>
    /// A team member's row of the team stats: name, position, site and the bar of his failed, in progress, complete
    /// and not started courses.
    /// </summary>
    public class DescStatsListItem
    {
        public int MultiUserId { get; set; }
        public string NameText { get; set; }
        public string Position { get; set; }
        public string Site { get; set; }
        public string FontFamily { get; set; }
        public string FontFamilyBold { get; set; }
        public string FontFamilyLight { get; set; }
        public double FontSize { get; set; }
        public bool ShowFailedCourses { get; set; }
        public bool ShowInProgressCourses { get; set; }
        public bool ShowCompleteCourses { get; set; }
        /// <summary>
        /// Each width pairs with a column of the ListViewDescStats bar, and each Show flag and
        /// corner radius pairs with its segment; not started has no flag and no radius.
        /// </summary>
        public GridLength FailedCourseWidth { get; set; }
        public GridLength InProgressCourseWidth { get; set; }
        public GridLength CompleteCourseWidth { get; set; }
        public GridLength NotStartedCourseWidth { get; set; }
        public CornerRadius FailedCoursesCornerRadius { get; set; }
        public CornerRadius InProgressCoursesCornerRadius { get; set; }
        public CornerRadius CompleteCoursesCornerRadius { get; set; }
    }

    /// <summary>
    /// The row of a DescStatsListItem.
    /// </summary>
    public class ListViewDescStats : ViewCell
    {
        public ListViewDescStats()
        {
            var name = new Label();
            name.SetBinding(Label.TextProperty, "NameText");
            name.SetBinding(Label.FontFamilyProperty, "FontFamilyBold");
            name.SetBinding(Label.FontSizeProperty, "FontSize");
            var position = new Label();
            position.SetBinding(Label.TextProperty, "Position");
            position.SetBinding(Label.FontFamilyProperty, "FontFamilyLight");
            var site = new Label();
            site.SetBinding(Label.TextProperty, "Site");
            site.SetBinding(Label.FontFamilyProperty, "FontFamilyLight");
            // The four columns of this thin bar split its width by the item's GridLength values;
            // with star widths 1, 3, 0 and 0, failed gets a quarter and in progress three
            // quarters.
            var bar = new Grid { ColumnSpacing = 0, HeightRequest = 6 };
            var segments = new[] { ("Failed", Color.Red), ("InProgress", Color.Orange), ("Complete", Color.Green), ("NotStarted", Color.LightGray) };
            for (int i = 0; i < segments.Length; i++)
            {
                var column = new ColumnDefinition();
                // The path is built from the segment name, e.g. "Failed" + "CourseWidth" =
                // FailedCourseWidth, so the tuple names must match DescStatsListItem.
                column.SetBinding(ColumnDefinition.WidthProperty, segments[i].Item1 + "CourseWidth");
                bar.ColumnDefinitions.Add(column);
                var segment = new BoxView { BackgroundColor = segments[i].Item2 };
                // Only the first three segments can be hidden and rounded; the not started segment
                // is always visible with square corners.
                if (i < 3)
                {
                    segment.SetBinding(VisualElement.IsVisibleProperty, "Show" + segments[i].Item1 + "Courses");
                    segment.SetBinding(BoxView.CornerRadiusProperty, segments[i].Item1 + "CoursesCornerRadius");
                }
                // Segment i goes in column i of row 0, in the order failed, in progress, complete,
                // not started.
                bar.Children.Add(segment, i, 0);
            }
            // Position and site share one horizontal line under the name, and the bar comes last.
            View = new StackLayout { Padding = new Thickness(15, 5), Spacing = 2, Children = { name, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { position, site } }, bar } };
        }
    }

    /// <summary>
    /// The tabs across the top of the stats pages: the user's own stats and, for a manager, his team's. A tap shows
    /// that page of the Stats host.
    /// </summary>
    public class StatsNavButtons : ContentView
    {
        private readonly ScrollView sv_Buttons;
        private readonly Button btn_MyStats;
        /// <summary>
        /// Holds whichever button is drawn highlighted; DelayedScrollIntoView also scrolls to it.
        /// </summary>
        private readonly Button btn_Selected;

        /// <summary>
        /// SelectedPage only decides which button is highlighted; ParentPage receives the page
        /// switches.
        /// </summary>
        public StatsNavButtons(DataManager dm, Stats ParentPage, StatsPage SelectedPage)
        {
            var sl_Buttons = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 5) };
            btn_MyStats = new Button { Text = "MY STATS" };
            btn_MyStats.Clicked += (sender, e) => ParentPage.ShowPage(StatsPage.MyStats);
            sl_Buttons.Children.Add(btn_MyStats);
            // My stats is the default, and it stays highlighted when the team page is asked for
            // but no team button is made.
            btn_Selected = btn_MyStats;
            // HasDescendants is nullable, and both null and false leave out the team button.
            if (dm.MultiUser?.HasDescendants == true)
            {
                var btn_Team = new Button { Text = "TEAM STATS" };
                btn_Team.Clicked += (sender, e) => ParentPage.ShowPage(StatsPage.DescStats);
                sl_Buttons.Children.Add(btn_Team);
                if (SelectedPage == StatsPage.DescStats)
                {
                    btn_Selected = btn_Team;
                }
            }
            // Every child added above is a Button, so the cast holds; nothing in this class
            // changes these colours afterwards.
            foreach (Button b in sl_Buttons.Children)
            {
                b.BackgroundColor = b == btn_Selected ? dm.Options.Primary : Color.Transparent;
                b.TextColor = b == btn_Selected ? Color.White : dm.Options.Primary;
            }
            Content = sv_Buttons = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = sl_Buttons };
        }

        /// <summary>
        /// Renames the button of the user's own stats.
        /// </summary>
        public void ChangeMyStatsLabel(string Name)
        {
            btn_MyStats.Text = Name;
        }

        /// <summary>
        /// Scrolls the selected tab into view, once laid out, when the tabs are wider than the screen.
        /// </summary>
        public void DelayedScrollIntoView(double deviceWidth)
        {
            // Waits 250 ms so the tabs have been laid out before ContentSize is read.
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                // When the tabs fit within the screen width, nothing scrolls.
                if (sv_Buttons.ContentSize.Width > deviceWidth)
                {
                    sv_Buttons.ScrollToAsync(btn_Selected, ScrollToPosition.Center, true);
                }
                // Returning false makes the timer run only once.
                return false;
            });
        }
    }
}
