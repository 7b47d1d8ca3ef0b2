/*
 * Maps a brand id to a URL string under the keys brandId and url, notifying on each set; the URL
 * is held as a plain string.
 */
using Newtonsoft.Json;

namespace Bravatec.Core.Models.Api.Admin
{
    public class SsoUrl:NotifyChangedProperty
    {
        #region Private Variables

        private int _brandId;
        private string _url;

        #endregion Private Variables

        #region Public Properties

        [JsonProperty("brandId")]
        public int BrandId { get { return _brandId; } set { _brandId = value; OnPropertyChanged("BrandId"); } }

        [JsonProperty("url")]
        public string URL { get { return _url; } set { _url = value; OnPropertyChanged("URL"); } }

        #endregion Public Properties
    }
}
