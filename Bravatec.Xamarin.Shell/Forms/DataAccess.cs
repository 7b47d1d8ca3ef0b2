using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Calls the data service: stored procedures (CallProcedure) and web methods (GetData) are posted with their
    /// parameters as JSON to Options.BravatecApiBaseUrl; the callback gets a DataResult that GetList, GetDataSet and
    /// GetObject read. A result is a list of tables, each a list of rows; a refusal carries the service's message.
    /// </summary>
    public class DataAccess
    {
        #region Private Variables

        internal static readonly HttpClient Client = new HttpClient();

        #endregion Private Variables

        #region Public Properties

        public bool hasNetwork { get; set; } = true;

        #endregion Public Properties

        #region Public Methods

        public void CallProcedure(string sessionId, string procedure, List<Param> parameters, AsyncCallback callback)
        {
            Post("procedure/" + procedure, new JObject { ["SessionId"] = sessionId, ["Params"] = JArray.FromObject(parameters ?? new List<Param>()) }, callback);
        }

        public void GetData(string method, List<Param> parameters, AsyncCallback callback)
        {
            Post("method/" + method, new JObject { ["Params"] = JArray.FromObject(parameters ?? new List<Param>()) }, callback);
        }

        /// <summary>
        /// Logs in with a user name and password, or with a single sign-on value; read it with GetObject&lt;LoginResult&gt;.
        /// </summary>
        public void Login(string userName, string password, string sso, AsyncCallback callback)
        {
            Post("login", new JObject { ["UserName"] = userName, ["Password"] = password, ["Sso"] = sso }, callback);
        }

        /// <summary>
        /// A web method whose one value comes back under the given name; read it with GetObject&lt;StringResult&gt;.
        /// </summary>
        public void GetObjectAsync(string name, string method, List<Param> parameters, AsyncCallback callback)
        {
            GetData(method, parameters, callback);
        }

        /// <summary>
        /// The rows of the first table. A failed call gives an empty list, or throws when b_ThrowOnFault is set.
        /// </summary>
        public List<T> GetList<T>(IAsyncResult result, bool b_ThrowOnFault = false, JsonSerializerSettings settings = null)
        {
            var tables = Tables(result, b_ThrowOnFault);
            return tables.Count == 0 ? new List<T>() : tables[0].ToObject<List<T>>(JsonSerializer.Create(settings));
        }

        /// <summary>
        /// The rows of every table, in order.
        /// </summary>
        public List<T> GetDataSet<T>(IAsyncResult result, bool b_ThrowOnFault = false)
        {
            return Tables(result, b_ThrowOnFault).SelectMany(t => t.ToObject<List<T>>()).ToList();
        }

        /// <summary>
        /// The first row of the first table; a failed call throws.
        /// </summary>
        public T GetObject<T>(IAsyncResult result)
        {
            var row = Tables(result, true).SelectMany(t => t).FirstOrDefault();
            return row == null ? default(T) : row.ToObject<T>();
        }

        #endregion Public Methods

        #region Private Methods

        private void Post(string path, JObject body, AsyncCallback callback)
        {
            var result = new DataResult();
            Task.Run(async () =>
            {
                try
                {
                    var response = await Client.PostAsync(new Uri(Options.BravatecApiBaseUrl, path), new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"));
                    string text = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        var token = JToken.Parse(text);
                        result.Tables = token as JArray ?? new JArray { new JArray { token } };
                    }
                    else
                    {
                        result.Fault = new Exception(FaultMessage(text, response.ReasonPhrase));
                    }
                }
                catch (Exception ex)
                {
                    hasNetwork = !(ex is HttpRequestException);
                    result.Fault = ex;
                }
                result.Complete();
                callback?.Invoke(result);
            });
        }

        private static List<JArray> Tables(IAsyncResult result, bool b_ThrowOnFault)
        {
            var data = (DataResult)result;
            if (data.Fault != null)
            {
                if (b_ThrowOnFault)
                {
                    throw data.Fault;
                }
                System.Diagnostics.Debug.WriteLine(data.Fault.Message);
                return new List<JArray>();
            }
            return data.Tables.OfType<JArray>().ToList();
        }

        internal static string FaultMessage(string text, string reason)
        {
            try
            {
                return (string)JObject.Parse(text)["Message"] ?? reason;
            }
            catch (JsonException)
            {
                return reason;
            }
        }

        #endregion Private Methods
    }

    /// <summary>
    /// The completed call handed to a DataAccess callback.
    /// </summary>
    public class DataResult : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        public JArray Tables { get; set; }
        public Exception Fault { get; set; }
        public object AsyncState { get { return null; } }
        public WaitHandle AsyncWaitHandle { get { return _done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        internal void Complete()
        {
            IsCompleted = true;
            _done.Set();
        }
    }
}
