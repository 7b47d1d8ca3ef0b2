/*
 * Describes a role as an id, a multi id, a description, a colour code and a console-exclusion
 * flag, bound to JSON by Newtonsoft.Json attributes. Every setter stores its value and then calls
 * OnPropertyChanged with the property's name.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class Role:NotifyChangedProperty
    {
        #region Private Variables

        private int _id;
        private int _multiId;
        private string _description;
        private string _colourCode;
        private bool _excludeFromConsole;

        #endregion Private Variables

        #region Public Properties

        [JsonProperty("id")]
        public int Id { get { return _id; } set { _id = value; OnPropertyChanged("Id"); } }

        [JsonProperty("multiId")]
        public int MultiId { get { return _multiId; } set { _multiId = value; OnPropertyChanged("MultiId"); } }

        [JsonProperty("description")]
        public string Description { get { return _description; } set { _description = value; OnPropertyChanged("Description"); } }

        /// <summary>
        /// ColourCode is held as a plain string, and nothing here checks its format.
        /// </summary>
        [JsonProperty("colourCode")]
        public string ColourCode { get { return _colourCode; } set { _colourCode = value; OnPropertyChanged("ColourCode"); } }

        /// <summary>
        /// ExcludeFromConsole is false when the key is absent.
        /// </summary>
        [JsonProperty("excludeFromConsole")]
        public bool ExcludeFromConsole { get { return _excludeFromConsole; } set { _excludeFromConsole = value; OnPropertyChanged("ExcludeFromConsole"); } }

        #endregion Public Properties
    }
}
