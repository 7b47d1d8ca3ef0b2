using System;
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
