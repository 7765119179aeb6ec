/*
 * Tests that the facade's GetBlobProxyEndpointAsync answers with the endpoint of a
 * BlobProxyService hosted over net.tcp, as reported by a CachingService built with that host's
 * address. Each test gets its own temporary cache folder, proxy, host and caching service, and
 * Dispose tears them down. The refusal test changes one setting at a time on the caching service
 * or proxy and restores the previous one, so each answer fails for exactly one reason.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Tekla.DataSharing.BlobProxyFacade;
using Tekla.DataSharing.BlobProxyStandIn;
using IBlobProxyService = Tekla.DataSharing.BlobProxyTransfer.IBlobProxyService;
using Xunit;

namespace BlobProxyFacadeTests
{
    /// <summary>
    /// GetBlobProxyEndpointAsync against the caching service stand-in on the message bus and the Blob Proxy stand-in.
    /// </summary>
    public sealed class EndpointTests : IDisposable
    {
        private readonly string cache = Directory.CreateTempSubdirectory("blobproxy").FullName;
        private readonly BlobProxyService proxy;
        private readonly NetTcpServiceHost<IBlobProxyService> host;
        private readonly CachingService cachingService;
        private readonly BlobProxyFacade facade = new BlobProxyFacade(new object());

        public EndpointTests()
        {
            this.proxy = new BlobProxyService(this.cache);
            // Port 0 is passed, so the tests never assume a fixed port and read the real address
            // back from EndpointAddress.
            this.host = new NetTcpServiceHost<IBlobProxyService>(this.proxy, 0);
            // Built after the host because it needs the host's address to report it.
            this.cachingService = new CachingService(this.host.EndpointAddress);
        }

        public void Dispose()
        {
            // The recursive folder delete comes last, after the caching service and the host that
            // uses the folder are disposed.
            this.cachingService.Dispose();
            this.host.Dispose();
            Directory.Delete(this.cache, true);
        }

        [Fact]
        public async Task GetBlobProxyEndpointAsync_AnswersProxyEndpointAndVersion()
        {
            var result = await this.facade.GetBlobProxyEndpointAsync();

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(this.host.EndpointAddress, result.EndpointAddress);
            // With no changes made, the reported service version is expected to match the facade's
            // own version string.
            Assert.Equal(this.facade.Version.ToString(), result.ServiceVersion);
        }

        [Fact]
        public async Task GetBlobProxyEndpointAsync_RefusedAnswers()
        {
            this.cachingService.ServiceVersion = "0.0.0.1";
            var versionMismatch = await this.facade.GetBlobProxyEndpointAsync();
            Assert.False(versionMismatch.Success);
            Assert.Equal(ResultErrorCode.ClientVersionCheckFailed, versionMismatch.ErrorCode);
            Assert.Equal("0.0.0.1", versionMismatch.ServiceVersion);

            // The version is restored first, so this case fails only on the binding.
            this.cachingService.ServiceVersion = this.facade.Version.ToString();
            this.cachingService.Binding = "http";
            var otherBinding = await this.facade.GetBlobProxyEndpointAsync();
            Assert.False(otherBinding.Success);
            Assert.Equal("Binding http is not supported.", otherBinding.ErrorMessage);

            this.cachingService.Binding = "net.tcp";
            // No disk can have long.MaxValue bytes free, so the free-space check fails, and the
            // answer carries no endpoint.
            this.proxy.MinimumFreeDiskSpace = long.MaxValue;
            var diskFull = await this.facade.GetBlobProxyEndpointAsync();
            Assert.False(diskFull.Success);
            Assert.Equal(ResultErrorCode.InsufficientProxyDiskSpace, diskFull.ErrorCode);
            Assert.Null(diskFull.EndpointAddress);
        }
    }
}
