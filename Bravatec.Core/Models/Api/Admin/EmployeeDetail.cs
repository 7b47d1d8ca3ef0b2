/*
 * Extends EmployeeSummary with the full employee record: company link, dates, address, contact,
 * login and reseller fields. Each property reads or writes its own private field and, on set,
 * calls OnPropertyChanged with its own name, so values written while Newtonsoft.Json fills the
 * object also raise notifications. The inherited summary fields, such as names and Active, come
 * from the same JSON object, so one payload fills both levels.
 */
using Newtonsoft.Json;
using System;

namespace Bravatec.Core.Models.Api.Admin
{
    public class EmployeeDetail :EmployeeSummary
    {
        #region Public Constructors

        /// <summary>
        /// The explicit base() call does what the compiler would do anyway: EmployeeSummary's
        /// constructor, and through it Base's, runs before this one. No field here is given a
        /// starting value.
        /// </summary>
        public EmployeeDetail():base()
        {

        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// CompanyId is a plain int, so a payload without companyId leaves it at 0 rather than
        /// null, and 0 cannot be told apart from a missing company.
        /// </summary>
        [JsonProperty("companyId")]
        public int CompanyId { get { return _companyId; } set { _companyId = value; OnPropertyChanged("CompanyId"); } }

        [JsonProperty("title")]
        public string Title { get { return _title; } set { _title = value; OnPropertyChanged("Title"); } }

        /// <summary>
        /// PositionId, DivisionId and SiteId are nullable, so a missing or null key leaves them
        /// null. The matching names (Position, Division, SiteName) are separate strings in
        /// EmployeeSummary, and nothing here keeps an id and its name in step.
        /// </summary>
        [JsonProperty("positionId")]
        public int? PositionId { get { return _positionId; } set { _positionId = value; OnPropertyChanged("PositionId"); } }

        [JsonProperty("divisionId")]
        public int? DivisionId { get { return _divisionId; } set { _divisionId = value; OnPropertyChanged("DivisionId"); } }

        /// <summary>
        /// StartDate and LeaveDate stay null until a date arrives, and the class does not compare
        /// the two.
        /// </summary>
        [JsonProperty("startDate")]
        public DateTime? StartDate { get { return _startDate; } set { _startDate = value; OnPropertyChanged("StartDate"); } }

        [JsonProperty("leaveDate")]
        public DateTime? LeaveDate { get { return _leaveDate; } set { _leaveDate = value; OnPropertyChanged("LeaveDate"); } }

        [JsonProperty("address1")]
        public string Address1 { get { return _address1; } set { _address1 = value; OnPropertyChanged("Address1"); } }

        [JsonProperty("address2")]
        public string Address2 { get { return _address2; } set { _address2 = value; OnPropertyChanged("Address2"); } }

        [JsonProperty("address3")]
        public string Address3 { get { return _address3; } set { _address3 = value; OnPropertyChanged("Address3"); } }

        [JsonProperty("town")]
        public string Town { get { return _town; } set { _town = value; OnPropertyChanged("Town"); } }

        [JsonProperty("county")]
        public string County { get { return _county; } set { _county = value; OnPropertyChanged("County"); } }

        [JsonProperty("postcode")]
        public string Postcode { get { return _postcode; } set { _postcode = value; OnPropertyChanged("Postcode"); } }

        [JsonProperty("siteId")]
        public int? SiteId { get { return _siteId; } set { _siteId = value; OnPropertyChanged("SiteId"); } }

        /// <summary>
        /// The attribute fixes the key as nINumber with a lower-case n, so renaming the C# property
        /// leaves the wire name unchanged.
        /// </summary>
        [JsonProperty("nINumber")]
        public string NINumber { get { return _nINumber; } set { _nINumber = value; OnPropertyChanged("NINumber"); } }

        [JsonProperty("segment")]
        public string Segment { get { return _segment; } set { _segment = value; OnPropertyChanged("Segment"); } }

        [JsonProperty("externalReference2")]
        public string ExternalReference2 { get { return _externalReference2; } set { _externalReference2 = value; OnPropertyChanged("ExternalReference2"); } }

        /// <summary>
        /// VirtualUser is a nullable int, not a bool, so it keeps any whole number or null sent in
        /// the payload.
        /// </summary>
        [JsonProperty("virtualUser")]
        public int? VirtualUser { get { return _virtualUser; } set { _virtualUser = value; OnPropertyChanged("VirtualUser"); } }

        [JsonProperty("telephone")]
        public string Telephone { get { return _telephone; } set { _telephone = value; OnPropertyChanged("Telephone"); } }

        [JsonProperty("email")]
        public string Email { get { return _email; } set { _email = value; OnPropertyChanged("Email"); } }

        [JsonProperty("mobile")]
        public string Mobile { get { return _mobile; } set { _mobile = value; OnPropertyChanged("Mobile"); } }

        [JsonProperty("userName")]
        public string UserName { get { return _userName; } set { _userName = value; OnPropertyChanged("UserName"); } }

        [JsonProperty("password")]
        public string Password { get { return _password; } set { _password = value; OnPropertyChanged("Password"); } }

        [JsonProperty("lastLogin")]
        public DateTime? LastLogin { get { return _lastLogin; } set { _lastLogin = value; OnPropertyChanged("LastLogin"); } }

        /// <summary>
        /// FromReseller and DoneSecurity are non-nullable bools, so an absent key leaves them
        /// false. ResellerGUID, by contrast, stays null when no id is sent.
        /// </summary>
        [JsonProperty("fromReseller")]
        public bool FromReseller { get { return _fromReseller; } set { _fromReseller = value; OnPropertyChanged("FromReseller"); } }

        [JsonProperty("resellerGUID")]
        public Guid? ResellerGUID { get { return _resellerGUID; } set { _resellerGUID = value; OnPropertyChanged("ResellerGUID"); } }

        [JsonProperty("companyName")]
        public string CompanyName { get { return _companyName; } set { _companyName = value; OnPropertyChanged("CompanyName"); } }

        [JsonProperty("doneSecurity")]
        public bool DoneSecurity { get { return _doneSecurity; } set { _doneSecurity = value; OnPropertyChanged("DoneSecurity"); } }

        #endregion Public Properties

        #region Private Variables

        /// <summary>
        /// Each backing field is touched only by its own property, so writing a field directly
        /// would skip the change notification.
        /// </summary>
        private int _companyId;
        private string _title;
        private int? _positionId;
        private int? _divisionId;
        private DateTime? _startDate;
        private DateTime? _leaveDate;
        private string _address1;
        private string _address2;
        private string _address3;
        private string _town;
        private string _county;
        private string _postcode;
        private int? _siteId;
        private string _nINumber;
        private string _segment;
        private string _externalReference2;
        private int? _virtualUser;
        private string _telephone;
        private string _email;
        private string _mobile;
        private string _userName;
        private string _password;
        private DateTime? _lastLogin;
        private bool _fromReseller;
        private Guid? _resellerGUID;
        private string _companyName;
        private bool _doneSecurity;
        #endregion Private Variables
    }
}
