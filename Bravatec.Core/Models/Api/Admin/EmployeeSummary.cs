/*
 * Carries the short employee record: names, site, position, division, external reference and an
 * active flag. Each property is mapped to a JSON key and calls OnPropertyChanged, inherited
 * through Base, when set. EmployeeDetail derives from this class, so these keys are also read when
 * a full record is loaded.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class EmployeeSummary :Base
    {
        #region Public Constructors

        public EmployeeSummary():base()
        {
        }

        #endregion Public Constructors

        #region Public Properties

        [JsonProperty("firstname")]
        public string Firstname { get { return _firstname; } set { _firstname = value; OnPropertyChanged("Firstname"); } }

        [JsonProperty("surname")]
        public string Surname { get { return _surname; } set { _surname = value; OnPropertyChanged("Surname"); } }

        /// <summary>
        /// The C# name SiteName maps to the JSON key site, so look for that key when tracing
        /// payloads.
        /// </summary>
        [JsonProperty("site")]
        public string SiteName { get { return _siteName; } set { _siteName = value; OnPropertyChanged("SiteName"); } }

        [JsonProperty("position")]
        public string Position { get { return _position; } set { _position = value; OnPropertyChanged("Position"); } }

        [JsonProperty("division")]
        public string Division { get { return _division; } set { _division = value; OnPropertyChanged("Division"); } }

        [JsonProperty("externalReference")]
        public string ExternalReference { get { return _externalReference; } set { _externalReference = value; OnPropertyChanged("ExternalReference"); } }

        /// <summary>
        /// Active is a nullable int here, while the search-result classes use bool for the same
        /// key, so a null or numeric value is kept as sent.
        /// </summary>
        [JsonProperty("active")]
        public int? Active { get { return _active; } set { _active = value; OnPropertyChanged("Active"); } }
        #endregion Public Properties

        #region Private Variables

        private string _firstname;
        private string _surname;
        private string _siteName;
        private string _position;
        private string _division;
        private string _externalReference;
        private int? _active;

        #endregion Private Variables
    }
}
