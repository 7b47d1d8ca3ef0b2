namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The logged-in session: its id, its user and the data access it calls through.
    /// </summary>
    public class DataManager
    {
        public DataManager(string sessionId, MultiUserExtended multiUser, Single singleUser, DataAccess dataAccess)
        {
            SessionId = sessionId;
            MultiUser = multiUser;
            SingleUser = singleUser;
            DataAccess = dataAccess;
        }

        public string SessionId { get; set; }
        public MultiUserExtended MultiUser { get; set; }
        public Single SingleUser { get; set; }
        public DataAccess DataAccess { get; set; }

        /// <summary>
        /// The kinds of activity that RecordActivity notes, by id.
        /// </summary>
        public enum ActivityRecorded
        {
            Applications_Courses_View = 34
        }
    }
}
