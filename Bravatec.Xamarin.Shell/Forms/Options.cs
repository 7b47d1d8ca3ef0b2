using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The settings shared by every brand: where the data service is.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// The base address of the data service and its /v1 API; the phone or a test points it at the service.
        /// </summary>
        public static Uri BravatecApiBaseUrl { get; set; } = new Uri("http://127.0.0.1:5080/");

        /// <summary>
        /// Chooses the test course host instead of the live one.
        /// </summary>
        public static bool UseTestWebservice { get; set; }
    }
}
