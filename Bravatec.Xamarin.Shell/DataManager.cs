using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell.Menu;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The session of the logged-in user as the screens share it: options, the API client, what has been loaded
    /// and the handling of faults, stored sessions and push values.
    /// </summary>
    public class DataManager : Forms.DataManager
    {
        #region Private Variables

        private const string StoredSessionsKey = "StoredSessions";
        private static DataManager _instance;

        #endregion Private Variables

        #region Public Constructors

        public DataManager(string sessionId, Options options, MultiUserExtended multiUser, Forms.Single singleUser, DataAccess dataAccess) : base(sessionId, multiUser, singleUser, dataAccess)
        {
            Options = options;
            if (multiUser != null)
            {
                Options.MultiId = multiUser.MultiId;
            }
            api = new Classes.Api(this);
            _instance = this;
        }

        #endregion Public Constructors

        #region Public Properties

        public Options Options { get; set; }
        public Classes.Api api { get; set; }
        public bool b_ShowProgressPathwayStatus { get; set; }
        public List<PathwayFolder> l_PathwayFolders { get; set; } = new List<PathwayFolder>();
        public List<PathwayIcon> l_PathwayIcons { get; set; } = new List<PathwayIcon>();
        public List<PathwayItem> l_PathwayItems { get; set; } = new List<PathwayItem>();
        public List<PathwayCategory> l_PathwayCategories { get; set; } = new List<PathwayCategory>();
        public List<ValidProduct> l_PathwayValidProducts { get; set; } = new List<ValidProduct>();
        public List<GetMultiUserResourcesViewedResult> l_ResourceIdsViewed { get; set; } = new List<GetMultiUserResourcesViewedResult>();
        public List<EventConfig> l_CurrentEventConfig { get; set; } = new List<EventConfig>();
        public List<CreateEventCoursesNamesResult> l_EventCourseNamesPassed { get; set; } = new List<CreateEventCoursesNamesResult>();
        public List<AuthorisationsAssign_View> l_UserAssigns { get; set; } = new List<AuthorisationsAssign_View>();
        public List<Position> l_Positions { get; set; } = new List<Position>();
        public List<ProductsUsed> l_ProductsUsed { get; set; } = new List<ProductsUsed>();
        public List<Site_View> l_Sites { get; set; } = new List<Site_View>();
        public int CurrentCourseId { get; set; }

        public List<Authorisations> l_MultiAuths { get; set; } = new List<Authorisations>();
        public List<AuthorisationGroups> l_MultiAuthGroups { get; set; } = new List<AuthorisationGroups>();
        public List<Generic_Configuration> l_MultiAuthResourceConfig { get; set; } = new List<Generic_Configuration>();
        public bool b_AuthResourcesCalled { get; set; }
        public string Iden { get; set; }
        public bool BestFitEmulation { get; set; }

        #endregion Public Properties

        #region Public Methods

        public static DataManager GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Shows a fault to the user.
        /// </summary>
        public void GenericFaultHandling(Exception ex)
        {
            Debug.WriteLine(ex);
            APIFaultMessage(ex.Message);
        }

        public void APIFaultMessage(string message)
        {
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("Something went wrong", message, "OK"));
        }

        /// <summary>
        /// Notes what the user did; kept in the debug log.
        /// </summary>
        public void RecordActivity(int activityTypeId, string description)
        {
            Debug.WriteLine(activityTypeId + " " + description);
        }

        /// <summary>
        /// Plays a video resource at its address (a YouTube link opens in the player that handles it) and records the view.
        /// </summary>
        public void PlayVideo(string title, string url, int resourceId, int productId)
        {
            DataAccess.CallProcedure(SessionId, "MarkResourceViewed", new List<Param> { new Param("MultiUserId", MultiUser?.MultiUserId), new Param("ResourceId", resourceId) }, MarkResourceViewedCompleted);
            Device.BeginInvokeOnMainThread(() => Device.OpenUri(new Uri(url)));
        }

        /// <summary>
        /// The sessions this device has opened for its saved account.
        /// </summary>
        public List<UserSessionStorage> LoadStoredSessionsForUser()
        {
            return LoadStoredSessions().Where(s => s.UserName == Login.SavedUserName()).ToList();
        }

        public void RemoveSessionForUser(UserSessionStorage session)
        {
            SaveStoredSessions(LoadStoredSessions().Where(s => s.Session != session.Session).ToList());
        }

        /// <summary>
        /// Keeps a session opened for the given user, so that logging out can end it.
        /// </summary>
        public static void StoreSession(string userName, string sessionId)
        {
            var sessions = LoadStoredSessions();
            sessions.Add(new UserSessionStorage { UserName = userName, Session = sessionId });
            SaveStoredSessions(sessions);
        }

        /// <summary>
        /// Ends the user's sessions on the service, then shows the first page again.
        /// </summary>
        public void Logout(BaseMenuData menu)
        {
            BaseMenuData.UnauthenticateSessions(this);
            menu.Logout();
        }

        /// <summary>
        /// Opens what a push notification named, from the values the push receiver saved.
        /// </summary>
        public void HandlePushNotificationSuppliedInfo()
        {
            var settings = DependencyService.Get<ISettingsManager>();
            string prefix = Options.BrandingName + "Push";
            if (int.TryParse(settings.Load(prefix + "MessageIdToLaunch"), out int messageId))
            {
                settings.Save(prefix + "MessageIdToLaunch", "");
                ((BaseMenuData)Options.MenuData).NavigatePage(new MessagesPage(this, messageId));
            }
            else if (int.TryParse(settings.Load(prefix + "NewsIdToLaunch"), out int newsId))
            {
                settings.Save(prefix + "NewsIdToLaunch", "");
                ((BaseMenuData)Options.MenuData).NavigatePage(new NewsPage(this, newsId));
            }
            else if (!string.IsNullOrEmpty(settings.Load(prefix + "UserUploadIdSubmitted")) || !string.IsNullOrEmpty(settings.Load(prefix + "UserUploadIdApproved")))
            {
                settings.Save(prefix + "UserUploadIdSubmitted", "");
                settings.Save(prefix + "UserUploadIdApproved", "");
                ((BaseMenuData)Options.MenuData).NavigatePage(new AuthsV2Main(this));
            }
        }

        /// <summary>
        /// The folder, under the app's files, where photos and videos taken for an upload are kept.
        /// </summary>
        public string GetFileUploadRelativePath()
        {
            return "Uploads";
        }

        /// <summary>
        /// Reads the reply of MarkResourceViewed, so that a fault reaches the user.
        /// </summary>
        public void MarkResourceViewedCompleted(IAsyncResult result)
        {
            try
            {
                DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Keeps an exception the user need not see in the debug log.
        /// </summary>
        public static Task LogExceptionToAppCenter(Exception ex)
        {
            Debug.WriteLine(ex);
            return Task.CompletedTask;
        }

        #endregion Public Methods

        #region Private Methods

        private static List<UserSessionStorage> LoadStoredSessions()
        {
            string json = DependencyService.Get<ISettingsManager>().Load(StoredSessionsKey);
            return string.IsNullOrEmpty(json) ? new List<UserSessionStorage>() : JsonConvert.DeserializeObject<List<UserSessionStorage>>(json);
        }

        private static void SaveStoredSessions(List<UserSessionStorage> sessions)
        {
            DependencyService.Get<ISettingsManager>().Save(StoredSessionsKey, JsonConvert.SerializeObject(sessions));
        }

        #endregion Private Methods
    }
}
