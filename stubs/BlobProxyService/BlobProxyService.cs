// Stand-in for the Blob Proxy service, which can't be had here: IBlobProxyService on a disk cache folder.
// A file:// URL to a local file stands for the cloud blob's shared access signature URL.
namespace Tekla.DataSharing.BlobProxyStandIn
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using Tekla.DataSharing.BlobProxyTransfer;

    /// <summary>
    /// Blob Proxy service: fetches blobs into its cache, cuts them in blocks and hands the blocks out.
    /// Cache layout: realm/container/subfolder/blob, with the blob's blocks in blob.blocks/number.
    /// </summary>
    public class BlobProxyService : IBlobProxyService
    {
        private const int MegaByte = 1048576;

        private readonly string cacheFolder;

        private readonly ConcurrentDictionary<Guid, Transfer> transfers = new ConcurrentDictionary<Guid, Transfer>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobProxyService" /> class.
        /// </summary>
        /// <param name="cacheFolder">The cache folder.</param>
        public BlobProxyService(string cacheFolder)
        {
            this.cacheFolder = Directory.CreateDirectory(cacheFolder).FullName;
            this.BlockSize = MegaByte;
        }

        /// <summary>
        /// Gets or sets the size of the blocks that blobs are cut in; at most 1 MiB, the client binding's MaxArrayLength.
        /// </summary>
        public int BlockSize { get; set; }

        /// <summary>
        /// Gets or sets the free space of the cache folder's drive under which the proxy reports InsufficientProxyDiskSpace.
        /// </summary>
        public long MinimumFreeDiskSpace { get; set; }

        public Result Clear(Request request, ClientContext clientContext)
        {
            foreach (var directory in Directory.GetDirectories(this.cacheFolder))
            {
                Directory.Delete(directory, true);
            }

            foreach (var file in Directory.GetFiles(this.cacheFolder))
            {
                File.Delete(file);
            }

            return new Result();
        }

        public Result DeleteContainer(ContainerRequest containerRequest, ClientContext clientContext)
        {
            return DeleteFolder(Path.Combine(this.cacheFolder, containerRequest.Realm, containerRequest.ContainerName), containerRequest.Recursive);
        }

        public Result DeleteSubfolder(SubfolderRequest subfolderRequest, ClientContext clientContext)
        {
            return DeleteFolder(Path.Combine(this.cacheFolder, subfolderRequest.Realm, subfolderRequest.ContainerName, subfolderRequest.SubfolderPath), subfolderRequest.Recursive);
        }

        public Result DeleteBlob(BlobRequest blobRequest, ClientContext clientContext)
        {
            var blob = this.BlobPath(blobRequest.Realm, blobRequest.ContainerName, blobRequest.SubfolderPath, blobRequest.BlobName);
            if (!File.Exists(blob))
            {
                return Failure("Blob " + blobRequest.BlobName + " is not in the cache.");
            }

            File.Delete(blob);
            RemoveBlocks(BlocksFolder(blob));
            return new Result();
        }

        public OpenDownloadResult OpenBlobDownload(DownloadRequest downloadRequest, ClientContext clientContext)
        {
            var transfer = new Transfer { Blob = this.BlobPath(downloadRequest.Realm, downloadRequest.ContainerName, downloadRequest.SubfolderPath, downloadRequest.BlobName) };
            this.transfers[downloadRequest.TransferId] = transfer;
            try
            {
                var source = new Uri(downloadRequest.SharedAccessSignatureUrl);
                if (!source.IsFile)
                {
                    throw new NotSupportedException("Only file:// URLs can be fetched.");
                }

                Directory.CreateDirectory(Path.GetDirectoryName(transfer.Blob));
                File.Copy(source.LocalPath, transfer.Blob, true);
                this.CutBlocks(transfer.Blob);
            }
            catch (Exception ex)
            {
                transfer.Error = new ErrorStatus
                {
                    ErrorCode = ResultErrorCode.OperationFailed,
                    ExceptionType = ex.GetType().Name,
                    ExceptionMessage = ex.Message,
                    ErrorTimeUtcTicks = DateTime.UtcNow.Ticks,
                    TransferIdOnError = downloadRequest.TransferId
                };
                throw new IOException("Could not fetch blob " + downloadRequest.BlobName + ". " + ex.Message, ex);
            }

            return new OpenDownloadResult { TransferId = downloadRequest.TransferId, BlockSize = this.BlockSize, AllBlocksOnProxy = true };
        }

        public BlockNumberListResult ListNewBlockNumbers(BlobRequest blobRequest, List<int> currentBlockNumbers, ClientContext clientContext)
        {
            var blocks = BlocksFolder(this.BlobPath(blobRequest.Realm, blobRequest.ContainerName, blobRequest.SubfolderPath, blobRequest.BlobName));
            var numbers = Directory.Exists(blocks) ? Directory.GetFiles(blocks).Select(file => int.Parse(Path.GetFileName(file))) : Enumerable.Empty<int>();

            return new BlockNumberListResult
            {
                BlobNumberList = numbers.Where(number => currentBlockNumbers == null || !currentBlockNumbers.Contains(number)).OrderBy(number => number).ToList()
            };
        }

        public BlockResult GetBlock(BlockRequest blockRequest, ClientContext clientContext)
        {
            var block = Path.Combine(BlocksFolder(this.BlobPath(blockRequest.Realm, blockRequest.ContainerName, blockRequest.SubfolderPath, blockRequest.BlobName)), blockRequest.BlockNumber.ToString());
            if (!File.Exists(block))
            {
                return new BlockResult { Success = false, ErrorCode = ResultErrorCode.OperationFailed, ErrorMessage = "Block " + blockRequest.BlockNumber + " of blob " + blockRequest.BlobName + " is not on the proxy." };
            }

            var bytes = File.ReadAllBytes(block);
            return new BlockResult
            {
                Block = new Block(blockRequest.TransferId, blockRequest.BlobName, blockRequest.BlockNumber, bytes.Length, Convert.ToBase64String(MD5.HashData(bytes)), bytes, Guid.NewGuid())
            };
        }

        public Result CloseBlobDownload(Guid transferId, ClientContext clientContext)
        {
            return this.EndTransfer(transferId, "Finished", true);
        }

        public Result CancelBlobDownload(Guid transferId, bool removeBlocks, ClientContext clientContext)
        {
            return this.EndTransfer(transferId, "Cancelled", removeBlocks);
        }

        public StatusResult GetProxyStatus(ClientContext clientContext)
        {
            throw new NotSupportedException("GetProxyStatus is not part of the stand-in.");
        }

        public StatusResult GetProxyErrorStatus(StatusRequest statusRequest, ClientContext clientContext)
        {
            var result = new StatusResult();
            if (new DriveInfo(this.cacheFolder).AvailableFreeSpace < this.MinimumFreeDiskSpace)
            {
                result.PersistentError = new ErrorStatus
                {
                    ErrorCode = ResultErrorCode.InsufficientProxyDiskSpace,
                    ExceptionMessage = "Less free disk space than " + this.MinimumFreeDiskSpace + " bytes.",
                    ErrorTimeUtcTicks = DateTime.UtcNow.Ticks
                };
            }

            Transfer transfer;
            if (statusRequest != null && this.transfers.TryGetValue(statusRequest.TransferId, out transfer))
            {
                result.TemporaryError = transfer.Error;
            }

            return result;
        }

        public Result KeepAlive(ClientContext clientContext)
        {
            return new Result();
        }

        private static Result Failure(string message)
        {
            return new Result { Success = false, ErrorCode = ResultErrorCode.OperationFailed, ErrorMessage = message };
        }

        private static Result DeleteFolder(string folder, bool recursive)
        {
            if (!Directory.Exists(folder))
            {
                return Failure("Folder " + folder + " is not in the cache.");
            }

            Directory.Delete(folder, recursive);
            return new Result();
        }

        private static string BlocksFolder(string blob)
        {
            return blob + ".blocks";
        }

        private static void RemoveBlocks(string blocks)
        {
            if (Directory.Exists(blocks))
            {
                Directory.Delete(blocks, true);
            }
        }

        private string BlobPath(string realm, string containerName, string subfolderPath, string blobName)
        {
            return Path.Combine(this.cacheFolder, realm, containerName, subfolderPath ?? string.Empty, blobName);
        }

        private void CutBlocks(string blob)
        {
            var blocks = BlocksFolder(blob);
            RemoveBlocks(blocks);
            Directory.CreateDirectory(blocks);

            var buffer = new byte[this.BlockSize];
            using (var stream = File.OpenRead(blob))
            {
                int length, number = 0;
                while ((length = stream.ReadAtLeast(buffer, buffer.Length, false)) > 0)
                {
                    File.WriteAllBytes(Path.Combine(blocks, (number++).ToString()), buffer.AsSpan(0, length).ToArray());
                }
            }
        }

        private Result EndTransfer(Guid transferId, string status, bool removeBlocks)
        {
            Transfer transfer;
            if (!this.transfers.TryGetValue(transferId, out transfer))
            {
                return Failure("Transfer " + transferId + " is not known.");
            }

            transfer.Status = status;
            if (removeBlocks)
            {
                RemoveBlocks(BlocksFolder(transfer.Blob));
            }

            return new Result();
        }

        /// <summary>
        /// A download: the cached blob, its state and the error it met.
        /// </summary>
        private class Transfer
        {
            public string Blob { get; set; }

            public string Status { get; set; } = "Open";

            public ErrorStatus Error { get; set; }
        }
    }
}
