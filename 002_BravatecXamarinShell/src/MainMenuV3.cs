using System;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The brand's main menu: a tile for each feature, with a notification bubble where the feature has a token, and
    /// a Log Out item. The tiles are laid out when the menu is shown, for the logged-in user.
    /// </summary>
    public class MainMenuV3 : BaseMenuData
    {
        #region Public Constructors

        public MainMenuV3(Options options) : base(options)
        {
            AppearEventHandlers.Insert(0, (s, e) =>
            {
                if (Tiles.Count == 0)
                {
                    BuildTiles();
                    ((Forms.Menu.Menu)s).CreateMenuLayout();
                }
            });
        }

        #endregion Public Constructors

        #region Public Properties

        public string CurrentChannel { get; private set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Shows the named channel of the menu.
        /// </summary>
        public void SwitchChannel(string channel)
        {
            CurrentChannel = channel;
            Forms.Menu.Menu.MostRecentMenu?.CreateMenuLayout();
        }

        #endregion Public Methods

        #region Private Methods

        private void BuildTiles()
        {
            var user = DataManager?.MultiUser;
            if (user == null)
            {
                AddTile("Courses", Options.MenuCourses, "Courses");
                AddTile("Certificates", Options.MenuCerts, "");
                AddTile("Account", null, "");
            }
            else
            {
                AddTile("Courses", Options.MenuCourses, "Courses");
                AddTile("Library", Options.MenuBookshelf, "Bookshelf");
                AddTile("Checklists", Options.MenuAuthorisations, "Authorisations", 1596);
                AddTile("Appraisals", Options.MenuAppraisals, "Appraisals");
                AddTile("Incidents", null, "");
                AddTile("Certificates", Options.MenuCerts, "");
                AddTile("Events", Options.MenuEvents, "Events");
                AddTile("Inbox", Options.MenuMessages, "Messages");
                AddTile("News", Options.MenuNews, "News");
                AddTile("Social Learning", Options.MenuSocial, "Social");
                AddTile("Stats", Options.MenuStats, "");
                AddTile("Surveys", Options.MenuSurvey, "Survey");
                AddTile("User Profile", Options.MenuUserProfile, "");
                AddTile("Quiz", Options.MenuQuiz, "Quiz");
                AddTile("Trainer", Options.MenuEventTrainer, "");
                AddTile("Coffee Chats", Options.MenuCoffeeChats, "CoffeeChat");
                AddTile("Career Pathway", null, "", 509);
                AddTile("Account", null, "");
                AddTile("Prepped", null, "");
                foreach (var link in new[] { Tuple.Create("Vacancies", 1095), Tuple.Create("Apprenticeships", 1147), Tuple.Create("GenericUri", 1249) })
                {
                    if (user.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == link.Item2))
                    {
                        AddTile(link.Item1, null, "", link.Item2);
                    }
                }
            }

            var logout = new MenuSidebarItem { Title = "Log Out" };
            logout.Clicked.AddRange(GenerateButtonClicks("Log Out", this, null));
            SidebarData.Items.Add(logout);
        }

        private void AddTile(string title, ImageSource image, string token, int? configKeyId = null)
        {
            var tile = new MenuTile { Title = title, Image = image, Token = token };
            tile.Clicked.AddRange(GenerateButtonClicks(title, this, configKeyId));
            if (token != "")
            {
                AddGenericNotificationBubble(Options, tile);
            }
            Tiles.Add(tile);
        }

        #endregion Private Methods
    }
}
