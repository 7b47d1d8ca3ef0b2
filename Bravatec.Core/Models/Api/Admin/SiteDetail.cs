/*
 * Two site types extend the company types, and each adds one company field that raises change
 * notification.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class SiteSummary: CompanySummary
    {
        #region Private Variables

        private string _companyName;

        #endregion Private Variables

        #region Public Properties

        /// <summary>
        /// There is no JsonProperty here, so the serializer's default naming sets this property's
        /// key instead of a fixed name.
        /// </summary>
        public string CompanyName { get { return _companyName; } set { _companyName = value; OnPropertyChanged("CompanyName"); } }

        #endregion Public Properties
    }

    public class SiteDetail: CompanyDetail
    {
        #region Private Variables

        private int _companyId;

        #endregion Private Variables

        #region Public Properties

        [JsonProperty("companyId")]
        public int CompanyId { get { return _companyId; } set { _companyId = value; OnPropertyChanged("CompanyId"); } }

        #endregion Public Properties
    }
}
