/*
 * Tests the facade paths that need no working proxy: connecting before InitializeFacade,
 * connecting to a port with no listener, asking for the endpoint when no service is registered on
 * the bus, and flattening nested exceptions into one message. FreePort finds a loopback port to
 * aim at.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Tekla.DataSharing.BlobProxyFacade;
using Xunit;

// The message bus is one registry for the process: tests that use it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlobProxyFacadeTests
{
    public class FacadeTests
    {
        [Fact]
        public void ConnectProxyService_BeforeInitialize_AnswersNotInitialized()
        {
            var facade = new BlobProxyFacade(new object());

            using (var connection = facade.ConnectProxyService())
            {
                Assert.False(connection.Success);
                Assert.Equal("BlobProxyFacade is not initialized.", connection.ErrorMessage);
            }
        }

        [Fact]
        public void ConnectProxyService_NothingListening_AnswersConnectionFailure()
        {
            var facade = new BlobProxyFacade(new object());
            // FreePort releases its port before returning, so nothing should be listening at this
            // address and the connection is refused.
            facade.InitializeFacade("realm", "net.tcp://127.0.0.1:" + FreePort() + "/BlobProxyService");

            using (var connection = facade.ConnectProxyService())
            {
                Assert.False(connection.Success);
                Assert.Equal(ResultErrorCode.ProxyOperationFailed, connection.ErrorCode);
                Assert.StartsWith("ConnectProxyService failed.", connection.ErrorMessage);
            }
        }

        [Fact]
        public async Task GetBlobProxyEndpointAsync_NoCachingService_AnswersTimeout()
        {
            var facade = new BlobProxyFacade(new object());

            // Nothing has registered for the facade's application id, so the bus query waits out
            // its timeout, and the facade reports ProxyConnectionTimeout.
            var result = await facade.GetBlobProxyEndpointAsync();

            Assert.False(result.Success);
            Assert.Equal(ResultErrorCode.ProxyConnectionTimeout, result.ErrorCode);
        }

        [Fact]
        public void GetErrorMessage_FlattensAggregateAndInnerExceptions()
        {
            // Messages sit at three depths: a top-level exception, its InnerException, and an
            // exception inside a nested AggregateException. Each must appear as "TypeName:
            // message".
            var exception = new AggregateException(
                new InvalidOperationException("outer", new ArgumentException("inner")),
                new AggregateException(new TimeoutException("nested")));

            var message = ExceptionHelper.GetErrorMessage(exception);

            Assert.Contains("InvalidOperationException: outer", message);
            Assert.Contains("ArgumentException: inner", message);
            Assert.Contains("TimeoutException: nested", message);
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port. The port is read back and the
        /// listener stopped, so the port is free again for the caller.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
