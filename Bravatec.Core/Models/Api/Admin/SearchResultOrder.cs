/*
 * Holds one row of an order search: three ids, company and contact names, order and payment dates,
 * amounts, source and payment type, and an active flag, all read from JSON by Newtonsoft.Json.
 * Each setter writes its field and then calls OnPropertyChanged from Base with the property name,
 * so every change is reported to listeners.
 */
using Newtonsoft.Json;
using System;

namespace Bravatec.Core.Models.Api.Admin
{
    public class SearchResultOrder : Base
    {
        #region Public Constructors

        public SearchResultOrder():base()
        {
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// MultiId, MultiuserId and SingleId are separate non-nullable ints, so an absent id reads
        /// as 0 and cannot be told apart from an id of 0.
        /// </summary>
        [JsonProperty("multiId")]
        public int MultiId { get { return _multiId; } set { _multiId = value; OnPropertyChanged("MultiId"); } }

        [JsonProperty("multiuserId")]
        public int MultiuserId { get { return _multiuserId; } set { _multiuserId = value; OnPropertyChanged("MultiuserId"); } }

        [JsonProperty("singleId")]
        public int SingleId { get { return _singleId; } set { _singleId = value; OnPropertyChanged("SingleId"); } }

        [JsonProperty("companyName")]
        public string CompanyName { get { return _companyName; } set { _companyName = value; OnPropertyChanged("CompanyName"); } }

        [JsonProperty("contactName")]
        public string ContactName { get { return _contactName; } set { _contactName = value; OnPropertyChanged("ContactName"); } }

        /// <summary>
        /// OrderDate and PaymentDate are non-nullable DateTime, so a missing key leaves
        /// default(DateTime) rather than null.
        /// </summary>
        [JsonProperty("orderDate")]
        public DateTime OrderDate { get { return _orderDate; } set { _orderDate = value; OnPropertyChanged("OrderDate"); } }

        [JsonProperty("sourceType")]
        public string SourceType { get { return _sourceType; } set { _sourceType = value; OnPropertyChanged("SourceType"); } }

        /// <summary>
        /// OrderValue and OrderVAT use decimal, which keeps amounts exact in base ten; no total is
        /// computed from them here.
        /// </summary>
        [JsonProperty("orderValue")]
        public decimal OrderValue { get { return _orderValue; } set { _orderValue = value; OnPropertyChanged("OrderValue"); } }

        [JsonProperty("orderVAT")]
        public decimal OrderVAT { get { return _orderVAT; } set { _orderVAT = value; OnPropertyChanged("OrderVAT"); } }

        [JsonProperty("paymentType")]
        public string PaymentType { get { return _paymentType; } set { _paymentType = value; OnPropertyChanged("PaymentType"); } }

        [JsonProperty("paymentDate")]
        public DateTime PaymentDate { get { return _paymentDate; } set { _paymentDate = value; OnPropertyChanged("PaymentDate"); } }

        [JsonProperty("active")]
        public bool Active { get { return _active; } set { _active = value; OnPropertyChanged("Active"); } }


        #endregion Public Properties

        #region Private Variables

        private int _multiId;
        private int _multiuserId;
        private int _singleId;
        private string _companyName;
        private string _contactName;
        private DateTime _orderDate;
        private string _sourceType;
        private decimal _orderValue;
        private decimal _orderVAT;
        private string _paymentType;
        private DateTime _paymentDate;
        private bool _active;

        #endregion Private Variables
    }
}
