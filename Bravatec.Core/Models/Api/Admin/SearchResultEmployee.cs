/*
 * Represents one row of an employee search result, filled from JSON by Newtonsoft.Json; each
 * setter raises OnPropertyChanged through Base. Unlike EmployeeSummary, it carries the employee's
 * and the site's multi ids plus the company name. Its Active is a bool rather than a nullable int,
 * so values do not copy directly between the two types.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class SearchResultEmployee:Base
    {
        #region Public Constructors

        /// <summary>
        /// The explicit base() changes nothing, because Base's constructor runs first either way.
        /// </summary>
        public SearchResultEmployee() : base()
        {

        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The property is MultiId but its field is _multiid in lower case; the notification string
        /// uses the property spelling.
        /// </summary>
        [JsonProperty("multiId")]
        public int MultiId { get { return _multiid; } set { _multiid = value; OnPropertyChanged("MultiId"); } }

        [JsonProperty("firstname")]
        public string Firstname { get { return _firstname; } set { _firstname = value; OnPropertyChanged("Firstname"); } }

        [JsonProperty("surname")]
        public string Surname { get { return _surname; } set { _surname = value; OnPropertyChanged("Surname"); } }

        [JsonProperty("position")]
        public string Position { get { return _position; } set { _position = value; OnPropertyChanged("Position"); } }

        /// <summary>
        /// SiteMultiId is a non-nullable int, so a row with no site id reads as 0.
        /// </summary>
        [JsonProperty("siteMultiId")]
        public int SiteMultiId { get { return _siteMultiId; } set { _siteMultiId = value; OnPropertyChanged("SiteMultiId"); } }

        [JsonProperty("site")]
        public string SiteName { get { return _siteName; } set { _siteName = value; OnPropertyChanged("SiteName"); } }

        [JsonProperty("division")]
        public string Division { get { return _division; } set { _division = value; OnPropertyChanged("Division"); } }

        [JsonProperty("externalReference")]
        public string ExternalReference { get { return _externalReference; } set { _externalReference = value; OnPropertyChanged("ExternalReference"); } }

        [JsonProperty("active")]
        public bool Active { get { return _active; } set { _active = value; OnPropertyChanged("Active"); } }

        /// <summary>
        /// CompanyName is the only company data on this row; there is no company id alongside it.
        /// </summary>
        [JsonProperty("companyName")]
        public string CompanyName { get { return _companyName; } set { _companyName = value; OnPropertyChanged("CompanyName"); } }

        #endregion Public Properties

        #region Private Variables

        private int _multiid;
        private string _firstname;
        private string _surname;
        private string _position;
        private int _siteMultiId;
        private string _siteName;
        private string _division;
        private string _externalReference;
        private bool _active;
        private string _companyName;

        #endregion Private Variables
    }
}
