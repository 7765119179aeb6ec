/*
 * Exercises the facade's download, cancel, error-status and delete operations against a
 * BlobProxyService hosted over net.tcp with a block size of 1000. Each test gets a temporary
 * folder that holds the source files at its top level and the proxy cache in its "cache"
 * subfolder. The constructor must call InitializeFacade with realm "realm" before
 * ConnectProxyService, and every test shares that one connection until Dispose. Source files are
 * handed to OpenDownload as file URIs. Cached blobs are expected under
 * cache/realm/container/subfolder/blob, as the delete test checks on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Tekla.DataSharing.BlobProxyFacade;
using Tekla.DataSharing.BlobProxyStandIn;
using Tekla.DataSharing.BlobProxyTransfer;
using Xunit;

namespace BlobProxyFacadeTests
{
    /// <summary>
    /// The facade against the Blob Proxy stand-in on 127.0.0.1, with a cache folder of its own.
    /// </summary>
    public sealed class ProxyTests : IDisposable
    {
        /// <summary>
        /// Sets how files split into blocks: 3500 bytes give blocks 0 to 3, the last holding 500
        /// bytes, and 2500 bytes give blocks 0 to 2.
        /// </summary>
        private const int BlockSize = 1000;
        private readonly string folder = Directory.CreateTempSubdirectory("blobproxy").FullName;
        private readonly NetTcpServiceHost<IBlobProxyService> host;
        private readonly BlobProxyFacade facade = new BlobProxyFacade(new object());
        private readonly ProxyConnection connection;

        public ProxyTests()
        {
            // Keeping the cache inside the test folder lets Dispose's one recursive delete remove
            // both the sources and the cache.
            this.Cache = Path.Combine(this.folder, "cache");
            this.host = new NetTcpServiceHost<IBlobProxyService>(new BlobProxyService(this.Cache) { BlockSize = BlockSize }, 0);
            this.facade.InitializeFacade("realm", this.host.EndpointAddress);
            this.connection = this.facade.ConnectProxyService();
            // Stops in setup, showing the proxy's message, if no connection could be made.
            Assert.True(this.connection.Success, this.connection.ErrorMessage);
        }

        private string Cache { get; }

        public void Dispose()
        {
            this.connection.Dispose();
            this.host.Dispose();
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void Download_FetchesEveryBlockAndCloseRemovesThem()
        {
            var bytes = this.WriteFile("model.db", 3500);
            var transferId = Guid.NewGuid();

            var open = this.Open(transferId, "container", "a/b", "model.db");

            Assert.True(open.Success, open.ErrorMessage);
            Assert.Equal(BlockSize, open.BlockSize);
            // Right after OpenDownload, the whole file is expected to be cached already.
            Assert.True(open.AllBlocksOnProxy);
            Assert.Equal(new[] { 0, 1, 2, 3 }, this.facade.ListNewBlockNumbers(this.connection, "container", "a/b", "model.db", null).BlobNumberList);
            // A list of known blocks is taken away from the full list: {0, 2} leaves {1, 3}, and
            // null leaves every block.
            var newBlocks = this.facade.ListNewBlockNumbers(this.connection, "container", "a/b", "model.db", new List<int> { 0, 2 }).BlobNumberList;
            Assert.Equal(new[] { 1, 3 }, newBlocks);

            var joined = new MemoryStream();
            foreach (var number in new[] { 0, 1, 2, 3 })
            {
                var block = this.facade.GetBlock(this.connection, transferId, "container", "a/b", "model.db", number, open.BlockSize);
                Assert.True(block.Success, block.ErrorMessage);
                Assert.Equal(number, block.Block.BlockNumber);
                // Each block's checksum is expected to be the Base64 text of the MD5 hash of its
                // bytes.
                Assert.Equal(Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(block.Block.Bytes)), block.Block.BlockChecksum);
                joined.Write(block.Block.Bytes);
            }

            // Joining the blocks in number order must give back the original 3500 bytes.
            Assert.Equal(bytes, joined.ToArray());
            Assert.True(this.facade.CloseDownload(this.connection, transferId).Success);
            // Closing the transfer removes its cached blocks, so none are listed and fetching
            // block 0 fails.
            Assert.Empty(this.facade.ListNewBlockNumbers(this.connection, "container", "a/b", "model.db", null).BlobNumberList);
            Assert.False(this.facade.GetBlock(this.connection, transferId, "container", "a/b", "model.db", 0, open.BlockSize).Success);
        }

        [Fact]
        public void OpenDownload_RefusedOrUnfetchable_AnswersFailureAndRecordsTransferError()
        {
            this.WriteFile("model.db", 10);

            // A blob name of only whitespace is refused, and the error names the blobName
            // parameter.
            var refused = this.Open(Guid.NewGuid(), "container", null, " ");
            Assert.False(refused.Success);
            Assert.Contains("blobName", refused.ErrorMessage);

            var transferId = Guid.NewGuid();
            // gone.db is never written, so the proxy cannot fetch the source, and the error names
            // the file.
            var missing = this.facade.OpenDownload(this.connection, transferId, "container", null, "gone.db", 10, "checksum", new Uri(Path.Combine(this.folder, "gone.db")).AbsoluteUri);
            Assert.False(missing.Success);
            Assert.Contains("gone.db", missing.ErrorMessage);

            // The failed open is recorded as a temporary error under its transfer id, with no
            // persistent error.
            var status = this.facade.GetProxyErrorStatus(this.connection, transferId);
            Assert.True(status.Success);
            Assert.Null(status.PersistentError);
            Assert.Equal(transferId, status.TemporaryError.TransferIdOnError);
            // Written out in full because both imported namespaces define a ResultErrorCode, and
            // this one is the proxy's own.
            Assert.Equal(Tekla.DataSharing.BlobProxyTransfer.ResultErrorCode.OperationFailed, status.TemporaryError.ErrorCode);
            // Guid.Empty matches no failed transfer, so no temporary error comes back.
            Assert.Null(this.facade.GetProxyErrorStatus(this.connection, Guid.Empty).TemporaryError);
        }

        [Fact]
        public void CancelDownload_RemovesBlocksOnlyWhenAsked()
        {
            this.WriteFile("model.db", 2500);
            var kept = Guid.NewGuid();
            var removed = Guid.NewGuid();
            // Different subfolders keep the two transfers' blocks apart, so removing one set
            // leaves the other.
            this.Open(kept, "container", "kept", "model.db");
            this.Open(removed, "container", "removed", "model.db");

            Assert.True(this.facade.CancelDownload(this.connection, kept, false).Success);
            Assert.True(this.facade.CancelDownload(this.connection, removed, true).Success);

            Assert.Equal(new[] { 0, 1, 2 }, this.facade.ListNewBlockNumbers(this.connection, "container", "kept", "model.db", null).BlobNumberList);
            Assert.Empty(this.facade.ListNewBlockNumbers(this.connection, "container", "removed", "model.db", null).BlobNumberList);
            // Cancelling a transfer id that was never opened fails.
            Assert.False(this.facade.CancelDownload(this.connection, Guid.NewGuid(), true).Success);
        }

        [Fact]
        public void Delete_RemovesWhatItNames()
        {
            this.WriteFile("model.db", 1500);
            // Subfolder "y/z" is nested, so deleting subfolder "y" must also remove z while
            // leaving container "one" in place.
            this.Open(Guid.NewGuid(), "one", "x", "model.db");
            this.Open(Guid.NewGuid(), "one", "y/z", "model.db");
            this.Open(Guid.NewGuid(), "two", null, "model.db");
            this.Open(Guid.NewGuid(), "three", null, "model.db");

            Assert.True(this.facade.DeleteBlob(this.connection, "one", "x", "model.db").Success);
            Assert.False(File.Exists(Path.Combine(this.Cache, "realm", "one", "x", "model.db")));
            // Deleting a blob a second time fails because it is already gone; deleting container
            // "two" a second time at the end behaves the same way.
            Assert.False(this.facade.DeleteBlob(this.connection, "one", "x", "model.db").Success);

            Assert.True(this.facade.DeleteSubfolder(this.connection, "one", "y").Success);
            Assert.False(Directory.Exists(Path.Combine(this.Cache, "realm", "one", "y")));
            Assert.True(Directory.Exists(Path.Combine(this.Cache, "realm", "one")));

            Assert.True(this.facade.DeleteContainer(this.connection, "two").Success);
            Assert.False(Directory.Exists(Path.Combine(this.Cache, "realm", "two")));
            Assert.False(this.facade.DeleteContainer(this.connection, "two").Success);
            Assert.True(Directory.Exists(Path.Combine(this.Cache, "realm", "three")));

            // ClearProxy empties the cache folder but keeps the folder itself.
            Assert.True(this.facade.ClearProxy(this.connection).Success);
            Assert.Empty(Directory.GetFileSystemEntries(this.Cache));
        }

        [Fact]
        public void ProxySideFailure_IsLoggedAndRethrown()
        {
            var log = new List<string>();
            // Log lines go to this callback instead of anywhere else, so the test can count them.
            this.facade.WriteClientLogInfoCallback = log.Add;

            // A null container makes the proxy fail. The facade is expected to log exactly one
            // "Cache service error: " line and rethrow, and ThrowsAny also accepts FaultException
            // subtypes.
            Assert.ThrowsAny<FaultException>(() => this.facade.ListNewBlockNumbers(this.connection, null, null, "model.db", null));
            Assert.StartsWith("Cache service error: ", Assert.Single(log));
        }

        /// <summary>
        /// Always opens the source file model.db, whatever blob name is given, with its real
        /// length, the literal checksum "checksum" and its file URI.
        /// </summary>
        private OpenDownloadResult Open(Guid transferId, string container, string subfolder, string blob)
        {
            var file = Path.Combine(this.folder, "model.db");
            return this.facade.OpenDownload(this.connection, transferId, container, subfolder, blob, new FileInfo(file).Length, "checksum", new Uri(file).AbsoluteUri);
        }

        private byte[] WriteFile(string name, int length)
        {
            var bytes = new byte[length];
            // Seeding Random with the length makes the content the same on every run for a given
            // length.
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(this.folder, name), bytes);
            return bytes;
        }
    }
}
