using System.Collections.Generic;
using System.Linq;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user of a multi-site account, as the service returns it.
    /// </summary>
    public class MultiUser
    {
        public int MultiUserId { get; set; }
        public int MultiId { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
        public int? SiteId { get; set; }
        public int? PositionId { get; set; }

        /// <summary>
        /// The value of a configuration key of the user's account (multiLevel: as set at any level of it); null when unset.
        /// </summary>
        public string Generic_Configuration(string key, bool multiLevel)
        {
            return (this as MultiUserExtended)?.GenericConfigMultiLevel.LastOrDefault(c => c.Generic_Configuration_Key_Id.ToString() == key)?.Value;
        }
    }

    /// <summary>
    /// The logged-in multi user with his configuration and what the app learns of him.
    /// </summary>
    public class MultiUserExtended : MultiUser
    {
        public bool Admin { get; set; }
        public bool ManagerOnlyCerts { get; set; }
        public List<Generic_Configuration> GenericConfigMultiLevel { get; set; } = new List<Generic_Configuration>();
        public bool? HasDescendants { get; set; }
        public string NotificationEmail { get; set; }
        public List<NotificationBubble> NotificationBubbles { get; set; }
    }

    /// <summary>
    /// A user of a single account.
    /// </summary>
    public class Single
    {
        public int SingleId { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
    }

    /// <summary>
    /// A configuration row: a key's value for a table and parent.
    /// </summary>
    public class Generic_Configuration
    {
        public int Id { get; set; }
        public int? Parent_Id { get; set; }
        public int Generic_Configuration_Table_Id { get; set; }
        public int Generic_Configuration_Key_Id { get; set; }
        public string Key { get; set; }
        public string AltKey { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public string Config { get; set; }
    }

    public class NotificationBubble
    {
        public string Description { get; set; }
        public int Counted { get; set; }
    }

    public class Details
    {
        public string Email { get; set; }
    }

    public class Base_MultiUsersHierarchyInfoLiteExtended : MultiUser
    {
    }

    /// <summary>
    /// A session stored on the device for the saved account.
    /// </summary>
    public class UserSessionStorage
    {
        public string UserName { get; set; }
        public string Session { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The service's answer to a login: the new session and its user.
    /// </summary>
    public class LoginResult
    {
        public string SessionId { get; set; }
        public MultiUserExtended MultiUserInfo { get; set; }
        public Single SingleUserInfo { get; set; }
    }

    /// <summary>
    /// A site of the account, with the multi user that holds its records.
    /// </summary>
    public class Site_View
    {
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        public int SiteMultiUserId { get; set; }
    }
}
