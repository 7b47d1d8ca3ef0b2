/*
 * Describes a user group with an id, a description, an active flag and a member count, read from
 * JSON and raising OnPropertyChanged on each set.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class UserGroup:NotifyChangedProperty
    {
        #region Private Variables

        private int _id;
        private string _description;
        private bool _active;
        private int _memberCount;

        #endregion Private Variables

        #region Public Properties

        [JsonProperty("id")]
        public int Id { get { return _id; } set { _id = value; OnPropertyChanged("Id"); } }

        [JsonProperty("description")]
        public string Description { get { return _description; } set { _description = value; OnPropertyChanged("Description"); } }

        [JsonProperty("active")]
        public bool Active { get { return _active; } set { _active = value; OnPropertyChanged("Active"); } }

        /// <summary>
        /// MemberCount is a plain settable int that this class never recomputes, so it holds only
        /// the count last assigned or deserialized.
        /// </summary>
        [JsonProperty("memberCount")]
        public int MemberCount { get { return _memberCount; } set { _memberCount = value; OnPropertyChanged("MemberCount"); } }

        #endregion Public Properties
    }
}
