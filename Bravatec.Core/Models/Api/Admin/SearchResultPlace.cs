/*
 * Models one place row from a search: name, address, contact details, external reference, region,
 * size, up to two area managers, a parent link and a favourite marker. Newtonsoft.Json fills it
 * through the JsonProperty keys, and each setter calls OnPropertyChanged, inherited from Base,
 * after storing the value. Several properties use fields whose names differ from both the property
 * and the key, so an edit must change the field, property, notification string and key together.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class SearchResultPlace : Base
    {
        #region Private Variables

        /// <summary>
        /// There are no initializers, so strings start null, plain ints at 0 and nullable ints at
        /// null.
        /// </summary>
        private int _multiId;
        private string _name;
        private string _address1;
        private string _address2;
        private string _address3;
        private string _town;
        private string _county;
        private string _postCode;
        private string _telephone;
        private string _fax;
        private string _email;
        private string _domain;
        private string _externalRef;
        private string _region;
        private string _size;
        private string _areaMan1Name;
        private string _areaMan2Name;
        private int? _areaMan1Id;
        private int? _areaMan2Id;
        private bool _active;
        private int? _parent_multiid;
        private string _parent_companyname;
        private int _favourite;

        #endregion Private Variables

        #region Public Properties

        [JsonProperty("multiId")]
        public int MultiId { get { return _multiId; } set { _multiId = value; OnPropertyChanged("MultiId"); } }

        [JsonProperty("name")]
        public string Name { get { return _name; } set { _name = value; OnPropertyChanged("Name"); } }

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

        /// <summary>
        /// Serializing writes postCode with a capital C, whereas EmployeeDetail writes postcode.
        /// </summary>
        [JsonProperty("postCode")]
        public string PostCode { get { return _postCode; } set { _postCode = value; OnPropertyChanged("PostCode"); } }

        [JsonProperty("telephone")]
        public string Telephone { get { return _telephone; } set { _telephone = value; OnPropertyChanged("Telephone"); } }

        [JsonProperty("fax")]
        public string Fax { get { return _fax; } set { _fax = value; OnPropertyChanged("Fax"); } }

        [JsonProperty("email")]
        public string Email { get { return _email; } set { _email = value; OnPropertyChanged("Email"); } }

        [JsonProperty("domain")]
        public string Domain { get { return _domain; } set { _domain = value; OnPropertyChanged("Domain"); } }

        /// <summary>
        /// ExternalReference is backed by _externalRef, a shorter field name; the key and the
        /// property keep the long form.
        /// </summary>
        [JsonProperty("externalReference")]
        public string ExternalReference { get { return _externalRef; } set { _externalRef = value; OnPropertyChanged("ExternalReference"); } }

        [JsonProperty("region")]
        public string Region { get { return _region; } set { _region = value; OnPropertyChanged("Region"); } }

        [JsonProperty("size")]
        public string Size { get { return _size; } set { _size = value; OnPropertyChanged("Size"); } }

        /// <summary>
        /// The two area managers use numbered fields: AreaManagerName and AreaManagerId use the
        /// _areaMan1 fields, and the properties ending in 2 use the _areaMan2 fields. Both ids are
        /// nullable, so a place with one manager or none leaves them null. Each name and id are
        /// separate values, and nothing links them.
        /// </summary>
        [JsonProperty("areaManagerName")]
        public string AreaManagerName { get { return _areaMan1Name; } set { _areaMan1Name = value; OnPropertyChanged("AreaManagerName"); } }

        [JsonProperty("areaManagerName2")]
        public string AreaManagerName2 { get { return _areaMan2Name; } set { _areaMan2Name = value; OnPropertyChanged("AreaManagerName2"); } }

        [JsonProperty("areaManagerId")]
        public int? AreaManagerId { get { return _areaMan1Id; } set { _areaMan1Id = value; OnPropertyChanged("AreaManagerId"); } }

        [JsonProperty("areaManagerId2")]
        public int? AreaManagerId2 { get { return _areaMan2Id; } set { _areaMan2Id = value; OnPropertyChanged("AreaManagerId2"); } }

        [JsonProperty("active")]
        public bool Active { get { return _active; } set { _active = value; OnPropertyChanged("Active"); } }

        /// <summary>
        /// The parent keys keep underscores (parent_multiid, parent_companyname), unlike the
        /// camel-case keys elsewhere. ParentMultiId is null when no parent id is sent.
        /// </summary>
        [JsonProperty("parent_multiid")]
        public int? ParentMultiId { get { return _parent_multiid; } set { _parent_multiid = value; OnPropertyChanged("ParentMultiId"); } }

        [JsonProperty("parent_companyname")]
        public string ParentCompanyName { get { return _parent_companyname; } set { _parent_companyname = value; OnPropertyChanged("ParentCompanyName"); } }

        /// <summary>
        /// Favourite is an int, not a bool, so it holds whatever number the payload sends, and 0
        /// when the key is absent.
        /// </summary>
        [JsonProperty("favourite")]
        public int Favourite { get { return _favourite; } set { _favourite = value; OnPropertyChanged("Favourite"); } }

        #endregion Public Properties
    }
}
