/*
 * Holds one user row from a search: id, creator id, username, display name and active flag.
 * Newtonsoft.Json binds the properties, and they notify through OnPropertyChanged from
 * NotifyChangedProperty rather than from Base.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class SearchResultUser : NotifyChangedProperty
    {
        #region Public Properties

        /// <summary>
        /// Id is a long while Create_Id is an int, so an Id value does not fit Create_Id without a
        /// narrowing cast.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get { return _id; } set { _id = value; OnPropertyChanged("Id"); } }

        [JsonProperty("create_id")]
        public int Create_Id { get { return _createId; } set { _createId = value; OnPropertyChanged("Create_Id"); } }

        [JsonProperty("username")]
        public string Username { get { return _username; } set { _username = value; OnPropertyChanged("Username"); } }

        [JsonProperty("displayName")]
        public string DisplayName { get { return _displayname; } set { _displayname = value; OnPropertyChanged("DisplayName"); } }

        [JsonProperty("active")]
        public bool Active { get { return _active; } set { _active = value; OnPropertyChanged("Active"); } }

        #endregion Public Properties

        #region Private Variables

        private long _id;
        private int _createId;
        private string _username;
        private string _displayname;
        private bool _active;

        #endregion Private Variables
    }
}
