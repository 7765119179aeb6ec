/*
 * WCF service contract for the blob proxy: clearing and deleting stored data at the container,
 * subfolder and blob levels, a chunked download flow, and status and keep-alive calls. Every
 * operation takes a ClientContext and declares BlobProxyFault as its typed fault, so callers may
 * receive FaultException<BlobProxyFault> as well as ordinary communication errors.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Tekla.DataSharing.BlobProxyTransfer
{
    [ServiceContract]
    public interface IBlobProxyService
    {
        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        Result Clear(Request request, ClientContext clientContext);

        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        Result DeleteContainer(ContainerRequest containerRequest, ClientContext clientContext);

        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        Result DeleteSubfolder(SubfolderRequest subfolderRequest, ClientContext clientContext);

        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        Result DeleteBlob(BlobRequest blobRequest, ClientContext clientContext);

        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        OpenDownloadResult OpenBlobDownload(DownloadRequest downloadRequest, ClientContext clientContext);

        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        BlockNumberListResult ListNewBlockNumbers(BlobRequest blobRequest, List<int> currentBlockNumbers, ClientContext clientContext);

        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        BlockResult GetBlock(BlockRequest blockRequest, ClientContext clientContext);

        /// <summary>
        /// Close and cancel receive only the transfer Guid, so the download they end is identified
        /// by that id alone.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        Result CloseBlobDownload(System.Guid transferId, ClientContext clientContext);

        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        Result CancelBlobDownload(System.Guid transferId, bool removeBlocks, ClientContext clientContext);

        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        StatusResult GetProxyStatus(ClientContext clientContext);

        /// <summary>
        /// Unlike GetProxyStatus, this takes a StatusRequest that scopes which error status is
        /// returned.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        StatusResult GetProxyErrorStatus(StatusRequest statusRequest, ClientContext clientContext);

        /// <summary>
        /// Takes nothing but the client context, so it carries no request data of its own.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(BlobProxyFault))]
        Result KeepAlive(ClientContext clientContext);
    }
}
