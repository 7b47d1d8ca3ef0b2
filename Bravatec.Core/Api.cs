namespace Bravatec.Core
{
    /// <summary>
    /// The client of the API at the given base address.
    /// </summary>
    public class Api
    {
        public Api(string baseUrl)
        {
            BaseUrl = baseUrl;
        }

        public string BaseUrl { get; }
    }
}
