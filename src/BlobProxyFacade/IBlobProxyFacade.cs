using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Tekla.DataSharing.BlobProxyTransfer;

namespace Tekla.DataSharing.BlobProxyFacade
{
    public interface IBlobProxyFacade
    {
        bool IsProxyConfigured { get; }
        string ProxyEndpointAddress { get; }
        string Realm { get; }

        /// <summary>
        /// Validates the connection to the message bus.
        /// </summary>
        /// <param name="realm"></param>
        /// <param name="endpointAddress"></param>
        void InitializeFacade(string realm, string endpointAddress);

        /// <summary>
        /// Asks for an endpointaddress which can be used in ConnectToProxyService call.
        /// Endpointaddress and ServiceVersion are set to Result object.
        /// </summary>
        /// <returns>Result object that contains proxy address and service version.</returns>
        Task<IEndpointResult> GetBlobProxyEndpointAsync();

        /// <summary>
        /// Creates blobproxy connection.
        /// Both proxy endpoint and blobproxy service versions are checked.
        /// </summary>
        /// <returns></returns>
        ProxyConnection ConnectProxyService();

        /// <summary>
        /// Opens an blob download operation to a proxy service. Downloads a blob by calling GetBlock calls until everything has been downloaded.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="transferId">Unique identifier for a transfer (mirror model file download). Can be used to continue a transfer if it e.g. was interrupted during failure.</param>
        /// <param name="containerName">Proxy side name of blob container.</param>
        /// <param name="subfolderPath">Subfolder path. Supports multiple subfolders e.g. path1/path2/path3.</param>
        /// <param name="blobName">Name of the blob to be downloaded.</param>
        /// <param name="blobSize"> Size (in bytes) of the blob to be downloaded.</param>
        /// <param name="blobChecksum">Unified blob checksum. (md5 for Azure, GUID for AWS) Can be used to determine if a new GetBlock call is needed.</param>
        /// <param name="sharedAccessSignatureUrl">URL to an external blob storage. In practice this is an S3/Azure download url.</param>
        ///<returns>Result contains success and errormessage.</returns>
        OpenDownloadResult OpenDownload(IProxyConnection proxyConnection, Guid transferId, string containerName, string subfolderPath, string blobName, long blobSize, string blobChecksum, string sharedAccessSignatureUrl);

        /// <summary>
        /// Closes blob download operation i.e. removes all the blocks that were created in a given transfer. Sets download status to finished.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="transferId">Unique identifier for a transfer (mirror model file download). Can be used to continue a transfer if it e.g. was interrupted during failure.</param>
        ///<returns>Result contains success and errormessage.</returns>
        Tekla.DataSharing.BlobProxyTransfer.Result CloseDownload(IProxyConnection proxyConnection, Guid transferId);

        /// <summary>
        /// Cancels blob download operation. If download is resumed, creates a new blob. I.e. any previously downloaded blobs are not removed.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="transferId">Unique identifier for a transfer (mirror model file download). Can be used to continue a transfer if it e.g. was interrupted during failure.</param>
        /// <param name="removeBlocks">Flag that tells whether blocks are removed when canceling transfer.</param>
        ///<returns>Result contains success and errormessage.</returns>
        Tekla.DataSharing.BlobProxyTransfer.Result CancelDownload(IProxyConnection proxyConnection, Guid transferId, bool removeBlocks);

        /// <summary>
        /// Gets a list of new block numbers by temporary downloading the blob to proxy side until the 
        /// given block sequence is created. Then the blob is then deleted from the proxy.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="containerName">Proxy side name of blob container.</param>
        /// <param name="subfolderPath">Subfolder path. Supports multiple subfolders e.g. path1/path2/path3.</param>
        /// <param name="blobName">Name of the blob to be downloaded.</param>
        /// <param name="currentBlockNumbers">IEnumerable sequence of current downloaded block numbers. If null, all the blocks are returned.</param>
        ///<returns>BlockNumberListResult contains new block numbers to be downloaded either from S3/Azure or from proxy cache depending on chosen architecture.</returns>
        BlockNumberListResult ListNewBlockNumbers(IProxyConnection proxyConnection, string containerName, string subfolderPath,
                                                     string blobName, ICollection<int> currentBlockNumbers);

        /// <summary>
        /// Gets a single block. Block should be locally saved to a client side as a file. Also the original download order must be maintained in blob reconstruction.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="transferId">Unique identifier for a transfer (mirror model file download). Can be used to continue a transfer if it e.g. was interrupted during failure.</param>
        /// <param name="containerName">Proxy side name of blob container.</param>
        /// <param name="subfolderPath">Subfolder path. Supports multiple subfolders e.g. path1/path2/path3.</param>
        /// <param name="blobName">Name of the blob to be downloaded.</param>
        /// <param name="blockNumber">Block download order number.</param>
        /// <param name="blockSize">Size of the block in bytes. Default block size is 64/128MB depending on the cloud provider. </param>
        ///<returns>BlockResult contains blockID, raw byte array of the block data, success and errormessage.</returns>
        BlockResult GetBlock(IProxyConnection proxyConnection, Guid transferId, string containerName, string subfolderPath, string blobName, int blockNumber, long blockSize);

        /// <summary>
        /// Deletes blob data from a proxy disk or disk cache.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="containerName">Proxy side name of blob container.</param>
        /// <param name="subfolderPath">Subfolder path. Supports multiple subfolders e.g. path1/path2/path3.</param>
        /// <param name="blobName">Name of the blob to be downloaded.</param>
        ///<returns>Result contains success and errormessage.</returns>
        Tekla.DataSharing.BlobProxyTransfer.Result DeleteBlob(IProxyConnection proxyConnection, string containerName, string subfolderPath, string blobName);

        /// <summary>
        /// Deletes subfolder and all contents under that subfolder.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="containerName">Proxy side name of blob target container.</param>
        /// <param name="subfolderPath">Subfolder path. Supports multiple subfolders e.g. path1/path2/path3.</param>
        /// <returns>Result contains success and errormessage.</returns>
        Tekla.DataSharing.BlobProxyTransfer.Result DeleteSubfolder(IProxyConnection proxyConnection, string containerName, string subfolderPath);

        
        /// <summary>
        /// Deletes a whole blob container and all blobs that container contains.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="containerName">Proxy side name of blob container.</param>
        ///<returns>Result contains success and errormessage.</returns>
        Tekla.DataSharing.BlobProxyTransfer.Result DeleteContainer(IProxyConnection proxyConnection, string containerName);

        /// <summary>
        /// Clears the local cache in the proxy and deletes all blobs and blob containers on that service.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <returns> Result contains success and errormessage as well as proxy errorcode.</returns>
        Tekla.DataSharing.BlobProxyTransfer.Result ClearProxy(IProxyConnection proxyConnection);

        /// <summary>
        /// Gets error statuscode from a given transfer.
        /// </summary>
        /// <param name="proxyConnection">Proxy connection that is used to communicate with proxy service.</param>
        /// <param name="transferId">Unique identifier for a transfer (mirror model file download). Can be used to continue a transfer if it e.g. was interrupted during failure.</param>
        /// <returns> StatusResult contains success, errormessage and errorcode as well as proxy errorcode.</returns>
        StatusResult GetProxyErrorStatus(IProxyConnection proxyConnection, Guid transferId);
    }
}
