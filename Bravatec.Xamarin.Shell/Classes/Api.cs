using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json;

namespace Bravatec.Xamarin.Shell.Classes
{
    /// <summary>
    /// Calls the /v1 API routes under Options.BravatecApiBaseUrl for the session of the given DataManager (or of the
    /// menu's when none is given), with the session as the bearer token.
    /// </summary>
    public class Api
    {
        #region Private Variables

        private readonly DataManager _dataManager;
        private readonly string _token;

        #endregion Private Variables

        #region Public Constructors

        public Api(DataManager dm, string token = null)
        {
            _dataManager = dm;
            _token = token;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Sends the body as JSON and reads the answer as T; a refused or failed call gives (false, default), or
        /// throws when b_ThrowOnFault is set.
        /// </summary>
        public async Task<(bool, T)> CallApiAsync<T>(string route, RequestMethod method = RequestMethod.GET, object body = null, Dictionary<string, string> headers = null, bool b_ThrowOnFault = false)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method.ToString()), new Uri(Forms.Options.BravatecApiBaseUrl, route.TrimStart('/')));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token ?? (_dataManager ?? (DataManager)Forms.Menu.Menu.DataManager)?.SessionId);
                foreach (var header in headers ?? new Dictionary<string, string>())
                {
                    request.Headers.Add(header.Key, header.Value);
                }
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                var response = await DataAccess.Client.SendAsync(request);
                string text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(DataAccess.FaultMessage(text, response.ReasonPhrase));
                }
                return (true, JsonConvert.DeserializeObject<T>(text));
            }
            catch (Exception) when (!b_ThrowOnFault)
            {
                return (false, default(T));
            }
        }

        public async Task<bool> IsApiEnabled()
        {
            var (success, enabled) = await CallApiAsync<bool>("/v1/account/apienabled");
            return success && enabled;
        }

        #endregion Public Methods
    }
}
