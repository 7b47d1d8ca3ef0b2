using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using QuaviVik.Server;
using Xunit;

namespace QuaviVik.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free loopback port with fresh seed tables, and points the app at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly WebApplication _server;

        public ServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = new Uri("http://127.0.0.1:" + port + "/");
            _server = ServerHost.Create(new[] { "--urls", Url.ToString().TrimEnd('/') });
            _server.StartAsync().GetAwaiter().GetResult();
            Bravatec.Xamarin.Forms.Options.BravatecApiBaseUrl = Url;
        }

        public Uri Url { get; }

        /// <summary>
        /// Starts a phone with MainActivity and logs in through the Login page; the menu is shown.
        /// </summary>
        public Phone.Phone LoggedIn(string user, string password, string files = null)
        {
            var phone = new Phone.Phone(Url.ToString(), files ?? StartTests.NewFilesFolder());
            phone.Start(typeof(QuaviVik.Droid.MainActivity));
            phone.Run("tap 1");
            phone.Run("type 1 " + user);
            phone.Run("type 2 " + password);
            Assert.Contains("== Menu", phone.Run("tap 3"));
            return phone;
        }

        /// <summary>
        /// Taps the button with this text on the shown page.
        /// </summary>
        public static string Tap(Phone.Phone phone, string button)
        {
            string line = phone.Screen().Split('\n').First(l => l.EndsWith("button \"" + button + "\""));
            return phone.Run("tap " + line.Substring(1, line.IndexOf(']') - 1));
        }

        /// <summary>
        /// Runs an APM call of DataAccess and waits for its result.
        /// </summary>
        public static IAsyncResult Call(Action<AsyncCallback> call)
        {
            var done = new TaskCompletionSource<IAsyncResult>();
            call(ar => done.SetResult(ar));
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(20)), "the call did not complete");
            return done.Task.Result;
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("server", DisableParallelization = true)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
