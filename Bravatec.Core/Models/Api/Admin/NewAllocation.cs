/*
 * Holds one group-to-item allocation as a JSON data object, where each property stores its value
 * in a private field and then calls OnPropertyChanged with its own name.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    /// <summary>
    /// A new link between a user group and an item, sent to or read from the service.
    /// </summary>
    public class NewAllocation:NotifyChangedProperty
    {
        #region Private Variables

        /// <summary>
        /// These are backing fields, so assigning them directly skips the OnPropertyChanged call
        /// that each property setter makes.
        /// </summary>
        private int _userGroupId;
        private int _itemId;
        private string _description;
        private string _objectType;
        private int _tableId;
        private int _orderId;

        #endregion Private Variables

        #region Public Properties

        /// <summary>
        /// The JsonProperty names fix the camelCase keys Newtonsoft.Json reads and writes, so
        /// renaming a property leaves the JSON keys unchanged.
        /// </summary>
        [JsonProperty("userGroupId")]
        public int UserGroupId { get { return _userGroupId; } set { _userGroupId = value; OnPropertyChanged("UserGroupId"); } }

        [JsonProperty("itemId")]
        public int ItemId { get { return _itemId; } set { _itemId = value; OnPropertyChanged("ItemId"); } }

        [JsonProperty("description")]
        public string Description { get { return _description; } set { _description = value; OnPropertyChanged("Description"); } }

        [JsonProperty("objectType")]
        public string ObjectType { get { return _objectType; } set { _objectType = value; OnPropertyChanged("ObjectType"); } }

        [JsonProperty("tableId")]
        public int TableId { get { return _tableId; } set { _tableId = value; OnPropertyChanged("TableId"); } }

        /// <summary>
        /// Like the other setters, this one calls OnPropertyChanged even when the new value equals
        /// the old one.
        /// </summary>
        [JsonProperty("orderId")]
        public int OrderId { get { return _orderId; } set { _orderId = value; OnPropertyChanged("OrderId"); } }

        #endregion Public Properties
    }
}
