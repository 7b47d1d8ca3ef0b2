/*
 * Holds one row of a search over single records: title, names, first address line, town, county,
 * postcode and an active flag. Each property is bound to a JSON key and raises OnPropertyChanged
 * through Base on set. This class declares no id property.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class SearchResultSingle : Base
    {
        #region Public Constructors

        /// <summary>
        /// Calls Base's constructor explicitly; the effect is the same as leaving the call out.
        /// </summary>
        public SearchResultSingle():base()
        {
        }

        #endregion Public Constructors

        #region Public Properties

        [JsonProperty("title")]
        public string Title { get { return _title; } set { _title = value; OnPropertyChanged("Title"); } }

        [JsonProperty("firstname")]
        public string Firstname { get { return _firstname; } set { _firstname = value; OnPropertyChanged("Firstname"); } }

        [JsonProperty("surname")]
        public string Surname { get { return _surname; } set { _surname = value; OnPropertyChanged("Surname"); } }

        /// <summary>
        /// Only the first address line has a property, so any address2 or address3 in a payload is
        /// not bound to anything here.
        /// </summary>
        [JsonProperty("address1")]
        public string Address1 { get { return _address1; } set { _address1 = value; OnPropertyChanged("Address1"); } }

        [JsonProperty("town")]
        public string Town { get { return _town; } set { _town = value; OnPropertyChanged("Town"); } }

        [JsonProperty("county")]
        public string County { get { return _county; } set { _county = value; OnPropertyChanged("County"); } }

        [JsonProperty("postCode")]
        public string PostCode { get { return _postCode; } set { _postCode = value; OnPropertyChanged("PostCode"); } }

        [JsonProperty("active")]
        public bool Active { get { return _active; } set { _active = value; OnPropertyChanged("Active"); } }

        #endregion Public Properties

        #region Private Variables

        private string _title;
        private string _firstname;
        private string _surname;
        private string _address1;
        private string _town;
        private string _county;
        private string _postCode;
        private bool _active;

        #endregion Private Variables
    }
}
