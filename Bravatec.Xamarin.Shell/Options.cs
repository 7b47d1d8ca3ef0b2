/*
 * Holds the values that the pages read: Login for its colours, logo and version label, MainMenuV3
 * for tile icons, channel colours and footer, and the content pages for backgrounds and text
 * colours. Only the values given initializers below have defaults; the rest stay null, false, zero
 * or default(Color) unless a brand sets them. SelectMainMenu is its only member with logic.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A brand's options: identity, look, menu icons and the main menu. A brand's settings class derives from it and
    /// sets what it changes; the rest keep these defaults.
    /// </summary>
    public class Options : Forms.Options
    {
        #region Identity

        public int ApplicationId { get; set; }
        public string ApplicationKey { get; set; }
        public string BrandingName { get; set; }
        public int? BrandingId { get; set; }
        public int MultiId { get; set; }
        /// <summary>
        /// Shown as the label under the login button.
        /// </summary>
        public string VersionLabelText { get; set; }
        public Type LoginPageType { get; set; }
        public Type InitalPage { get; set; }
        public string ContactEmail { get; set; }
        public string ContactNumber { get; set; }
        public string LandingPageSupportNumber { get; set; }
        public bool RegularGenericConfig { get; set; }
        public bool RequestEmails { get; set; }
        public bool CheckForInternetOnCourses { get; set; }
        public bool ShowLoginNameInFooter { get; set; }

        #endregion Identity

        #region Colours and fonts

        /// <summary>
        /// The highlight colour for the current channel and the focused footer tab.
        /// </summary>
        public Color Primary { get; set; } = Color.FromHex("1B75BB");
        public Color PrimaryAppColour { get; set; } = Color.FromHex("1B75BB");
        /// <summary>
        /// The colour of the channel names that are not current.
        /// </summary>
        public Color Secondary { get; set; } = Color.FromHex("0EC4C7");
        public Color AltPrimary { get; set; } = Color.FromHex("0EC4C7");
        public Color ActivityIndicatorColor { get; set; } = Color.Gray;
        public Color AlternativeColorTextDarkBG { get; set; } = Color.White;
        public Color AlternativeTextOnDarkBackground { get; set; } = Color.White;
        /// <summary>
        /// Together with ButtonText, this styles the login button.
        /// </summary>
        public Color ButtonBackground { get; set; } = Color.FromHex("1B75BB");
        public Color ButtonText { get; set; } = Color.White;
        public Color MainButtonText { get; set; } = Color.White;
        public int MainButtonBorders { get; set; } = 5;
        public Color CaptionTextColor { get; set; } = Color.Gray;
        /// <summary>
        /// Used for the Search label and for the text in ProductTile.
        /// </summary>
        public Color DarkText { get; set; } = Color.Black;
        public Color LightGrey { get; set; } = Color.FromHex("EEEEEE");
        /// <summary>
        /// The label colour of footer tabs that are not focused.
        /// </summary>
        public Color DarkGrey { get; set; } = Color.FromHex("888888");
        public Color DarkerGrey { get; set; } = Color.FromHex("555555");
        public Color GroupBackgroundColor { get; set; } = Color.FromHex("F5F5F5");
        /// <summary>
        /// Used for the footer background and as the background of NewsPage and ProductTile.
        /// </summary>
        public Color PageBackground { get; set; } = Color.White;
        public Color PlaceholderTextColour { get; set; } = Color.Gray;
        public Color SearchBar { get; set; } = Color.FromHex("EEEEEE");
        public Color Transparent { get; set; } = Color.Transparent;
        /// <summary>
        /// Login's page background.
        /// </summary>
        public Color LoginPageBackground { get; set; } = Color.White;
        /// <summary>
        /// Together with NavBarText, this colours the bar of the navigation container shown after
        /// login.
        /// </summary>
        public Color NavBarBackground { get; set; } = Color.White;
        public Color NavBarText { get; set; } = Color.Black;
        public Color MenuTilesTitleColour { get; set; } = Color.Black;
        public Brush Background { get; set; }
        public ImageSource BackgroundImage { get; set; }
        public ImageSource PageBackgroundImageSource { get; set; }
        public Style MenuPageContentStyle { get; set; }
        public string TextFamily { get; set; }
        public string TextFamilyBold { get; set; }
        public string TextFamilyLight { get; set; }
        public string CampusTileFont { get; set; }
        public bool ShowCampusTileGradient { get; set; }
        public double LargeTextSize { get; set; } = 20;
        public double PrimaryTextSize { get; set; } = 16;
        public double SecondaryTextSize { get; set; } = 14;
        /// <summary>
        /// The font size of the footer tab labels.
        /// </summary>
        public double SmallTextSize { get; set; } = 12;

        #endregion Colours and fonts

        #region Landing and login

        public ImageSource LandingHeaderBanner { get; set; }
        public SvgImageSource LandingHeaderLogo { get; set; }
        /// <summary>
        /// The image at the top of the login form.
        /// </summary>
        public ImageSource LoginLogoImageSource { get; set; }

        #endregion Landing and login

        #region Menu

        /// <summary>
        /// The menu placed at the root of the navigation container shown after login.
        /// </summary>
        public Forms.Menu.MenuData MenuData { get; set; }
        public int MenuTextSize { get; set; } = 12;
        public bool ShowNavBarMenu { get; set; }
        public bool ShowNavbarButtons { get; set; }
        /// <summary>
        /// Compared with each footer key, and with "Channel~" plus the key, to choose the focused
        /// tab. The Activity tab sets it.
        /// </summary>
        public string FooterFocus { get; set; }
        public string CDNMenuContainerHeaderImage { get; set; }
        /// <summary>
        /// The only dictionary here with an initializer. StaffTitles and TileClicks stay null
        /// unless a brand sets them.
        /// </summary>
        public Dictionary<string, string> PageTitles { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> StaffTitles { get; set; }
        public Dictionary<string, Action> TileClicks { get; set; }
        /// <summary>
        /// The Menu… images are passed to the matching tiles. Tiles given null, such as Incidents,
        /// have no image.
        /// </summary>
        public ImageSource MenuAppraisals { get; set; }
        public ImageSource MenuAuthorisations { get; set; }
        public ImageSource MenuBookshelf { get; set; }
        public ImageSource MenuCerts { get; set; }
        public ImageSource MenuCourses { get; set; }
        public ImageSource MenuEvents { get; set; }
        public ImageSource MenuMessages { get; set; }
        public ImageSource MenuNews { get; set; }
        public ImageSource MenuSocial { get; set; }
        public ImageSource MenuStats { get; set; }
        public ImageSource MenuSurvey { get; set; }
        public ImageSource MenuUserProfile { get; set; }
        public ImageSource MenuQuiz { get; set; }
        public ImageSource MenuEventTrainer { get; set; }
        public ImageSource MenuCoffeeChats { get; set; }

        #endregion Menu

        #region Notifications

        public Color NotificationBackgroundColor { get; set; } = Color.Red;
        public Color NotificationTextColor { get; set; } = Color.White;
        public double NotificationOpacity { get; set; } = 1.0;
        /// <summary>
        /// NotificationBorderRadius is 11 by default, which is half of this size of 22.
        /// </summary>
        public double NotificationSize { get; set; } = 22;
        public double NotificationTextSize { get; set; } = 11;
        public int NotificationBorderRadius { get; set; } = 11;

        #endregion Notifications

        #region Quiz

        public ImageSource QuizLBIndividual { get; set; }
        public ImageSource QuizLBTeam { get; set; }
        public ImageSource QuizLBSite { get; set; }
        public ImageSource QuizHelpIcon { get; set; }
        public ImageSource QuizExitIcon { get; set; }
        public ImageSource QuizQuestionBG { get; set; }
        public string QuizFontFamily { get; set; }
        public string QuizFontFamilyBold { get; set; }
        /// <summary>
        /// QuizButtonBG and QuizButtonText have no initializer, so they hold default(Color) until a
        /// brand sets them.
        /// </summary>
        public Color QuizButtonBG { get; set; }
        public Color QuizButtonText { get; set; }
        /// <summary>
        /// The background of QuizHome.
        /// </summary>
        public Color QuizPrimaryBGColor { get; set; } = Color.White;
        public Color QuizPrimaryColor { get; set; } = Color.FromHex("1B75BB");
        public Color QuizPrimaryText { get; set; } = Color.Black;

        #endregion Quiz

        #region Footer

        public SvgImageSource SvgFooterHomeUrl { get; set; }
        public SvgImageSource SvgFooterActivityUrl { get; set; }
        public SvgImageSource SvgFooterCoursesUrl { get; set; }
        public SvgImageSource SvgFooterBookshelfUrl { get; set; }
        public SvgImageSource SvgFooterStatsUrl { get; set; }
        public SvgImageSource SvgFooterProfileUrl { get; set; }
        public SvgImageSource SvgFooterHomeSelectedUrl { get; set; }
        public SvgImageSource SvgFooterActivitySelectedUrl { get; set; }
        public SvgImageSource SvgFooterCoursesSelectedUrl { get; set; }
        public SvgImageSource SvgFooterBookshelfSelectedUrl { get; set; }
        public SvgImageSource SvgFooterStatsSelectedUrl { get; set; }
        public SvgImageSource SvgFooterProfileSelectedUrl { get; set; }
        public SvgImageSource SvgFooterSignInSelectedUrl { get; set; }
        public SvgImageSource SvgFooterFeatureSelectedsUrl { get; set; }
        /// <summary>
        /// Each pair holds a footer key and its label text. The key is also used to look up the
        /// tab's icon and click handlers. A null list draws no footer tabs.
        /// </summary>
        public List<KeyValuePair<string, string>> kvp_FooterItems { get; set; }
        public List<KeyValuePair<string, SvgImageSource>> kvp_FooterIconsUnselected { get; set; }
        /// <summary>
        /// Looked up by the same keys as kvp_FooterItems. A key missing here leaves its tab without
        /// an image.
        /// </summary>
        public List<KeyValuePair<string, SvgImageSource>> kvp_FooterIconsSelected { get; set; }

        #endregion Footer

        #region Public Methods

        /// <summary>
        /// The brand's main menu; with b_Campus, the campus home with its channels and footer.
        /// </summary>
        public object SelectMainMenu(Page currentPage, Options options, bool b_Campus)
        {
            // Reads only the options argument, not this instance's values, and ignores
            // currentPage. Campus is set in the initializer, before the menu can first appear.
            return new MainMenuV3(options) { Campus = b_Campus };
        }

        #endregion Public Methods
    }
}
