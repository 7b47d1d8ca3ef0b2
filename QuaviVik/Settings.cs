/*
 * Supplies the options object that the login, landing and menu pages are built from. The
 * constructor fills in colours, images, fonts and footer entries in order and ends by building the
 * main menu data from those values, so new assignments belong above that last call. CurrentPage
 * and DataManagerShell read global app state each time they are accessed. This lets the tile
 * action find the page and data manager that exist when it is tapped, rather than those that
 * existed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;

namespace QuaviVik
{
    public class Settings : Bravatec.Xamarin.Shell.Options
	{
        private ISettingsManager _settingsManager;
        /// <summary>
        /// Resolved lazily from the dependency service and cached. If the lookup returns null, the
        /// field stays null and the lookup is retried on the next access.
        /// </summary>
        public ISettingsManager SettingsManager
        {
            get
            {
                return _settingsManager ?? (_settingsManager = DependencyService.Get<ISettingsManager>());
            }
        }

        /// <summary>
        /// Casts the menu's shared static data manager. If it holds a different type the cast
        /// throws, and if it is null this returns null.
        /// </summary>
        private Bravatec.Xamarin.Shell.DataManager DataManagerShell { get { return (Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager; } }

        /// <summary>
        /// Returns null when there is no main page or navigation, the main page itself when its
        /// navigation stack is empty, and otherwise the last, topmost page of that stack.
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                var mainPage = Application.Current.MainPage;
                if (mainPage == null || mainPage.Navigation == null) return null;
                if (mainPage.Navigation.NavigationStack == null || mainPage.Navigation.NavigationStack.Count == 0) return mainPage;
                return mainPage.Navigation.NavigationStack.LastOrDefault();
            }
        }


        public Settings()
        {
            ApplicationId = 10;

            BrandingName = "QuaviVik";
            VersionLabelText = "Version 2.2.10";
            LoginPageType = typeof(Settings);
            ApplicationKey = "YOUR-APPLICATION-KEY";
            ContactEmail = "support@quavivik.example";
            ContactNumber = "01632960000";

            LandingHeaderBanner = ImageSource.FromResource("QuaviVik.Images.image_header@3x.png");
            LandingHeaderLogo = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("QuaviVik.Images.LandingHeaderLogo.svg", null, 0,0,true);
            LoginPageBackground = Color.FromHex("0EC4C7");
            LoginLogoImageSource = ImageSource.FromResource("QuaviVik.Images.bravatec_logo_white.png");

            MenuTextSize = 11;
            Primary = Color.FromHex("F4427B");
            PrimaryAppColour = Color.FromHex("F4427B");
            ButtonBackground = Color.FromHex("F4427B");
            LoginPageBackground = Color.FromHex("F4427B");

            ShowNavBarMenu = true;
            ShowNavbarButtons = true;
            PageTitles = new Dictionary<string, string>();

            //Quiz Settings
            QuizLBIndividual = ImageSource.FromResource("QuaviVik.Images.leaderboard1a.png");
            QuizLBTeam = ImageSource.FromResource("QuaviVik.Images.leaderboard2b.png");
            QuizLBSite = ImageSource.FromResource("QuaviVik.Images.leaderboard3b.png");
            QuizHelpIcon = ImageSource.FromResource("QuaviVik.Images.help.png");
            QuizExitIcon = ImageSource.FromResource("QuaviVik.Images.signout1.png");
            CDNMenuContainerHeaderImage = "https://cdn.example/genericforumicons/SlideMenuHeader.png";
            QuizFontFamily = this.TextFamily;
            QuizFontFamilyBold = this.TextFamilyBold;
            // Copies the colour already assigned to Primary above, so a later change to Primary in
            // this constructor would not reach the quiz button.
            QuizButtonBG = Primary;
            QuizButtonText = ButtonText;

            //Generic fonts
            TextFamilyBold = Device.RuntimePlatform == "iOS" ? "Montserrat-Bold" : "Montserrat-Bold.otf#Montserrat Bold";
            TextFamily = Device.RuntimePlatform == "iOS" ? "Roboto-Regular" : "Roboto-Regular.ttf#Roboto Regular";
            TextFamilyLight = Device.RuntimePlatform == "iOS" ? "Roboto-Light" : "Roboto-Light.ttf#Roboto Light";

            //Notifications
            NotificationOpacity = 1.0;
            NotificationBackgroundColor = Color.FromHex("ff0000");


            RegularGenericConfig = true;

            // Menu icons are embedded resources looked up by their full resource name, so renaming
            // an image file or its folder requires changing the string here.
            MenuAppraisals = ImageSource.FromResource("QuaviVik.Images.icon_appraisals@3x.png");
            MenuAuthorisations = ImageSource.FromResource("QuaviVik.Images.icon_authorisations@3x.png");
            MenuBookshelf = ImageSource.FromResource("QuaviVik.Images.icon_bookshelf@3x.png");
            MenuCerts = ImageSource.FromResource("QuaviVik.Images.icon_certificates@3x.png");
            MenuCourses = ImageSource.FromResource("QuaviVik.Images.icon_courses@3x.png");
            MenuEvents = ImageSource.FromResource("QuaviVik.Images.icon_events@3x.png");
            MenuMessages = ImageSource.FromResource("QuaviVik.Images.icon_messages@3x.png");
            MenuNews = ImageSource.FromResource("QuaviVik.Images.icon_news@3x.png");
            MenuSocial = ImageSource.FromResource("QuaviVik.Images.icon_sociallearning@3x.png");
            MenuStats = ImageSource.FromResource("QuaviVik.Images.icon_stats@3x.png");
            MenuSurvey = ImageSource.FromResource("QuaviVik.Images.icon_surveys@3x.png");
            MenuUserProfile = ImageSource.FromResource("QuaviVik.Images.icon_profile@3x.png");
            MenuQuiz = ImageSource.FromResource("QuaviVik.Images.icon_quizbox@3x.png");
            MenuEventTrainer = ImageSource.FromResource("QuaviVik.Images.icon_trainer@3x.png");
            MenuCoffeeChats = ImageSource.FromResource("QuaviVik.Images.icon_coffeechats@3x.png");

            // Footer SVGs load by file name from the platform's files, unlike the embedded
            // resources used above.
            SvgFooterHomeSelectedUrl = FFImageLoading.Svg.Forms.SvgImageSource.FromFile("nav_home_selected.svg");
	        SvgFooterProfileSelectedUrl = FFImageLoading.Svg.Forms.SvgImageSource.FromFile("nav_profile_selected.svg");
	        SvgFooterCoursesSelectedUrl = FFImageLoading.Svg.Forms.SvgImageSource.FromFile("nav_courses_selected.svg");
	        SvgFooterSignInSelectedUrl = FFImageLoading.Svg.Forms.SvgImageSource.FromFile("nav_signin_selected.svg");
	        SvgFooterFeatureSelectedsUrl = FFImageLoading.Svg.Forms.SvgImageSource.FromFile("nav_features_selected.svg");
	        SvgFooterStatsSelectedUrl = FFImageLoading.Svg.Forms.SvgImageSource.FromFile("nav_stats_selected.svg");
	        SvgFooterBookshelfSelectedUrl = FFImageLoading.Svg.Forms.SvgImageSource.FromFile("nav_bookshelf_selected.svg");

	        // Each key here is matched by the same key in the two icon lists below; in every entry
	        // the key and the shown label are identical.
	        kvp_FooterItems = new List<KeyValuePair<string, string>>()
	        {
		        new KeyValuePair<string, string>("Home", "Home"),
		        new KeyValuePair<string, string>("Activity", "Activity"),
		        new KeyValuePair<string, string>("Courses", "Courses"),
		        new KeyValuePair<string, string>("Library", "Library"),
		        new KeyValuePair<string, string>("Stats", "Stats"),
	        };

	        // Each pair stores the image source read at this point, so these lists must stay after
	        // the assignments they depend on. Entries whose source this constructor never assigns
	        // take whatever value the object already holds.
	        kvp_FooterIconsUnselected = new List<KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>>()
	        {
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Home", SvgFooterHomeUrl),
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Activity", SvgFooterActivityUrl),
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Courses", SvgFooterCoursesUrl),
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Library", SvgFooterBookshelfUrl),
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Stats", SvgFooterStatsUrl),
	        };

	        // Built after the selected SVG assignments above so that the pairs capture them.
	        // Activity has no selected assignment here and takes the value the object already
	        // holds.
	        kvp_FooterIconsSelected = new List<KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>>()
	        {
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Home", SvgFooterHomeSelectedUrl),
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Activity", SvgFooterActivitySelectedUrl),
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Courses", SvgFooterCoursesSelectedUrl),
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Library", SvgFooterBookshelfSelectedUrl),
		        new KeyValuePair<string, FFImageLoading.Svg.Forms.SvgImageSource>("Stats", SvgFooterStatsSelectedUrl),
	        };

	        // The Benefits tile opens the staff benefits hub over the menu.
	        TileClicks = new Dictionary<string, Action>
	        {
		        { "Benefits", () => CurrentPage.Navigation.PushAsync(new BenefitsMenu(DataManagerShell)) },
	        };

		    // Runs last so the options object passed in already holds every value set above.
		    // CurrentPage is read at this moment, so when no main page exists yet it passes null.
		    MenuData = (Bravatec.Xamarin.Forms.Menu.MenuData)SelectMainMenu(CurrentPage, this, true);
        }

	}
}
