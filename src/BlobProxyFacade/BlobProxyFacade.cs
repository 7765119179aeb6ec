/*
 * Wraps a remote blob cache service behind one facade that keeps realm, endpoint address and user
 * id as shared state. GetBlobProxyEndpointAsync asks the caching service for the endpoint over the
 * messaging bus, rejects any binding other than net.tcp, then opens a short-lived connection to
 * read the proxy's persistent error status before reporting the address. InitializeFacade must run
 * before ConnectProxyService, which refuses to connect until then. The connection it returns is
 * passed to each blob operation, which builds a request stamped with Realm and a fresh id. The
 * download open and close calls turn exceptions into failed results; the other operations log
 * through the callback and rethrow.
 */
namespace Tekla.DataSharing.BlobProxyFacade
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using Tekla.DataSharing.BlobProxyTransfer;
    using Tekla.Technology.Messaging;

    /// <summary>
    /// Blob Proxy Facade. Contains methods for using BlobProxy.
    /// </summary>
    public class BlobProxyFacade : FeatureFacadeBase, IBlobProxyFacade
    {
        /// <summary>
        /// 1024 * 1024 bytes. The channel binding sets buffer and message limits to 2 * MegaByte
        /// (2097152 bytes) and the array quota to one MegaByte (1048576 bytes).
        /// </summary>
        private const int MegaByte = 1048576;
        /// <summary>
        /// Used only for the endpoint query sent through SendQuery.
        /// </summary>
        private const int EndpointQueryTimeoutSeconds = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobProxyFacade" /> class.
        /// </summary>
        /// <param name="sync">Synchronization object.</param>
        public BlobProxyFacade(object sync)
        {
            // Sync is later passed to lock in WriteLogEvent, and locking on null throws, so a
            // missing object is rejected here instead of at the first log call.
            if (sync == null)
            {
                throw new ArgumentNullException("sync");
            }

            this.Sync = sync;
            this.ApplicationId = Constants.BlobProxyApplicationId;
            this.Name = "Blob Proxy feature facade";
            // This assembly version is sent as ClientVersion in the endpoint query, which the
            // cache service can reject with ClientVersionCheckFailed.
            this.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // The facade starts unconfigured, so ConnectProxyService returns a failed connection
            // until InitializeFacade has set realm and address.
            this.IsProxyConfigured = false;
        }

        /// <summary>
        /// Gets or sets synchronization object.
        /// </summary>
        private object Sync { get; set; }

        /// <summary>
        /// Gets if the Blob Proxy has been configured.
        /// </summary>
        public bool IsProxyConfigured { get; internal set; }

        /// <summary>
        /// Gets current Blob Proxy Endpoint address.
        /// </summary>
        public string ProxyEndpointAddress { get; internal set; }

        /// <summary>
        /// Gets realm.
        /// </summary>
        public string Realm { get; internal set; }

        /// <summary>
        /// Gets or sets user id.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets current client process.
        /// </summary>
        public Guid ProcessId { get; set; }

        /// <summary>
        /// Gets or sets log event callback.
        /// </summary>
        public Action<string> WriteClientLogInfoCallback { get; set; }

        /// <summary>
        /// Gets Blob Proxy endpoint address and version from the caching service.
        /// </summary>
        /// <returns>Endpoint information.</returns>
        public async Task<IEndpointResult> GetBlobProxyEndpointAsync()
        {
            // Every outcome, including exceptions, comes back as an EndpointResult; only the
            // success path fills EndpointAddress.
            try
            {
                var getEndpointQuery = new WcfEndpointQuery("GetBlobProxyEndpoint")
                {
                    CurrentUserId = this.UserId,
                    ClientVersion = this.Version.ToString(),
                    ClientProcessId = this.ProcessId
                };

                // ConfigureAwait(false) lets the rest of the method continue without returning to
                // the caller's synchronization context.
                var result = await this.SendQuery<IWcfEndpointQueryResult>(getEndpointQuery, EndpointQueryTimeoutSeconds).ConfigureAwait(false);
                if (!result.Success)
                {
                    // A version rejection keeps its own error code so callers can tell it apart
                    // from other cache failures; every other failure code becomes
                    // ProxyOperationFailed carrying the service's message.
                    if (result.ErrorResult.ErrorCode == (int)ResultErrorCode.ClientVersionCheckFailed)
                    {
                        return new EndpointResult()
                        {
                            ServiceVersion = result.ServiceVersion,
                            Success = false,
                            ErrorCode = ResultErrorCode.ClientVersionCheckFailed,
                            ErrorMessage = "Client version check failed on cache service."
                        };
                    }

                    return new EndpointResult()
                    {
                        ServiceVersion = result.ServiceVersion,
                        Success = false,
                        ErrorCode = ResultErrorCode.ProxyOperationFailed,
                        ErrorMessage = result.ErrorResult.ErrorMessage
                    };
                }

                // CreateBlobProxyChannel can only build net.tcp, so any other binding is reported
                // here by name before a connection is tried.
                if (result.Binding != "net.tcp")
                {
                    return new EndpointResult()
                    {
                        ServiceVersion = result.ServiceVersion,
                        Success = false,
                        ErrorCode = ResultErrorCode.ProxyOperationFailed,
                        ErrorMessage = "Binding " + result.Binding + " is not supported."
                    };
                }

                // Connects to the address from the reply, not ProxyEndpointAddress, and skips the
                // configured check because the facade may not be initialized yet. Disposing at the
                // end of the block stops the keepalive timer and closes the channel factory.
                using (var proxyConnection = this.ConnectProxyServiceForStatusOnly(result.EndpointAddress))
                {
                    // See if we can connect
                    if (!proxyConnection.Success)
                    {
                        // This is caught by the outer catch (Exception) and returned as
                        // ProxyOperationFailed, with the message prefixed by "GetBlobProxyEndpoint
                        // failed.".
                        throw new BlobProxyException("Could not connect to cache service.", BlobProxyErrorCode.ProxyOperationFailed);
                    }

                    // Guid.Empty makes GetProxyErrorStatus send a null request instead of asking
                    // about one transfer.
                    var statusResult = this.GetProxyErrorStatus(proxyConnection, Guid.Empty);
                    if (statusResult.Success)
                    {
                        // A null PersistentError, or one whose code is Ok, falls through to the
                        // success result below.
                        if (statusResult.PersistentError != null)
                        {
                            switch (statusResult.PersistentError.ErrorCode)
                            {
                                case Tekla.DataSharing.BlobProxyTransfer.ResultErrorCode.Ok:
                                    break;

                                // A full disk is reported with its own code; any other persistent
                                // error code is treated as a faulted service.
                                case Tekla.DataSharing.BlobProxyTransfer.ResultErrorCode.InsufficientProxyDiskSpace:
                                    return new EndpointResult()
                                    {
                                        ServiceVersion = result.ServiceVersion,
                                        Success = false,
                                        ErrorCode = ResultErrorCode.InsufficientProxyDiskSpace,
                                        ErrorMessage = "Cache service disk space is full."
                                    };

                                default:
                                    return new EndpointResult()
                                    {
                                        ServiceVersion = result.ServiceVersion,
                                        Success = false,
                                        ErrorCode = ResultErrorCode.ProxyOperationFailed,
                                        ErrorMessage = "Cache service is in faulted state."
                                    };
                            }
                        }

                        // Only path that returns the endpoint address, and only after the status
                        // probe succeeded without a blocking persistent error.
                        return new EndpointResult()
                        {
                            ServiceVersion = result.ServiceVersion,
                            EndpointAddress = result.EndpointAddress
                        };
                    }

                    // The status call itself returned failure, so its message is passed on as
                    // ProxyOperationFailed.
                    return new EndpointResult()
                    {
                        ServiceVersion = result.ServiceVersion,
                        Success = false,
                        ErrorCode = ResultErrorCode.ProxyOperationFailed,
                        ErrorMessage = statusResult.ErrorMessage
                    };
                }
            }
            catch (TimeoutException ex)
            {
                // Catches timeouts that escape the block, for example one rethrown by
                // GetProxyErrorStatus when the status call exceeds the channel's operation
                // timeout. These carry no ServiceVersion, since the reply may never have arrived.
                return new EndpointResult()
                {
                    Success = false,
                    ErrorCode = ResultErrorCode.ProxyConnectionTimeout,
                    ErrorMessage = "GetBlobProxyEndpoint failed. " + ex.Message
                };
            }
            catch (Exception ex)
            {
                return new EndpointResult()
                {
                    Success = false,
                    ErrorCode = ResultErrorCode.ProxyOperationFailed,
                    ErrorMessage = "GetBlobProxyEndpoint failed. " + ex.Message
                };
            }
        }

        /// <summary>
        /// Initialize FeatureFacade.
        /// </summary>
        /// <param name="realm">Realm set for Blob Proxy.</param>
        /// <param name="endpointAddress">Endpoint address of Blob Proxy.</param>
        public void InitializeFacade(string realm, string endpointAddress)
        {
            // Stored without validation. Realm is copied into every blob, subfolder and container
            // request, and the address is used by each later ConnectProxyService call.
            this.Realm = realm;
            this.ProxyEndpointAddress = endpointAddress;

            this.IsProxyConfigured = true;
        }

        /// <summary>
        /// Connect to the Blob Proxy.
        /// </summary>
        /// <returns>Blob Proxy service connection.</returns>
        public ProxyConnection ConnectProxyService()
        {
            try
            {
                // Guard for calls made before InitializeFacade. The returned connection has
                // Success false and no BlobProxyService, so callers must check Success before
                // passing it to any operation.
                if (!this.IsProxyConfigured)
                {
                    return new ProxyConnection()
                    {
                        Success = false,
                        ErrorCode = ResultErrorCode.ProxyOperationFailed,
                        ErrorMessage = "BlobProxyFacade is not initialized."
                    };
                }

                // A new channel factory is built on every call. The caller owns the returned
                // connection and must Dispose it to stop its keepalive timer.
                var channelFactory = this.CreateBlobProxyChannel("net.tcp", this.ProxyEndpointAddress);

                // The ProxyConnection constructor opens the channel synchronously with a 5 second
                // timeout; any failure there lands in the catch below.
                return new ProxyConnection(this.GetClientContext(), channelFactory);
            }
            catch (Exception ex)
            {
                return new ProxyConnection()
                {
                    Success = false,
                    ErrorCode = ResultErrorCode.ProxyOperationFailed,
                    ErrorMessage = "ConnectProxyService failed. " + ex.Message
                };
            }
        }

        /// <summary>
        /// Open blob for download.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="transferId">Transfer id must be unique per download.</param>
        /// <param name="containerName">Container name.</param>
        /// <param name="subfolderPath">Subfolder path.</param>
        /// <param name="blobName">Blob name.</param>
        /// <param name="blobSize">Blob size in bytes.</param>
        /// <param name="blobChecksum">Blob checksum.</param>
        /// <param name="sharedAccessSignatureUrl">Shared Access Signature Url of blob.</param>
        /// <returns>Result.</returns>
        public OpenDownloadResult OpenDownload(
            IProxyConnection proxyConnection,
            Guid transferId,
            string containerName,
            string subfolderPath,
            string blobName,
            long blobSize,
            string blobChecksum,
            string sharedAccessSignatureUrl)
        {
            // Unlike most operations here, OpenDownload and CloseDownload turn exceptions into
            // failed results without logging or rethrowing.
            try 
            {
                // The caller's transferId ties this download to later GetBlock, CloseDownload and
                // CancelDownload calls, while the last Guid.NewGuid is a per-request id. Realm and
                // UserId come from facade state.
                var downloadRequest = new DownloadRequest(
                    transferId,
                    this.Realm,
                    containerName,
                    subfolderPath,
                    blobName,
                    blobSize,
                    blobChecksum,
                    sharedAccessSignatureUrl,
                    this.UserId,
                    Guid.NewGuid())
                {
                    Command = "OpenDownload"
                };

                // Throws NullReferenceException, caught below, if proxyConnection is a failed
                // connection without a service.
                return proxyConnection.BlobProxyService.OpenBlobDownload(downloadRequest, this.GetClientContext());
            }
            catch (Exception ex)
            {
                // The error code is qualified with the transfer library's namespace, matching the
                // result type the service returns.
                return new OpenDownloadResult()
                {
                    Success = false,
                    ErrorCode = Tekla.DataSharing.BlobProxyTransfer.ResultErrorCode.OperationFailed,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Close download.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="transferId">Transfer id.</param>
        /// <returns>Result.</returns>
        public Tekla.DataSharing.BlobProxyTransfer.Result CloseDownload(IProxyConnection proxyConnection, Guid transferId)
        {
            try
            {
                // Ends the download started by OpenDownload with the same transferId; exceptions
                // are returned as a failed result rather than thrown.
                return proxyConnection.BlobProxyService.CloseBlobDownload(transferId, this.GetClientContext());
            }
            catch (Exception ex)
            {
                Tekla.DataSharing.BlobProxyTransfer.Result result = new Tekla.DataSharing.BlobProxyTransfer.Result();
                result.Success = false;
                result.ErrorCode = Tekla.DataSharing.BlobProxyTransfer.ResultErrorCode.OperationFailed;
                result.ErrorMessage = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Cancel download.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="transferId">Identifies the transfer operation.</param>
        /// <param name="removeBlocks">If true removes blocks.</param>
        /// <returns>Result.</returns>
        public Tekla.DataSharing.BlobProxyTransfer.Result CancelDownload(IProxyConnection proxyConnection, Guid transferId, bool removeBlocks)
        {
            try
            {
                // The exception is logged through WriteLogEvent and rethrown with throw; so its
                // original stack trace is kept.
                return proxyConnection.BlobProxyService.CancelBlobDownload(transferId, removeBlocks, this.GetClientContext());
            }
            catch (Exception ex)
            {
                this.WriteLogEvent("Cache service error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// List new block numbers.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="containerName">Container name.</param>
        /// <param name="subfolderPath">Subfolder path.</param>
        /// <param name="blobName">Blob name.</param>
        /// <param name="currentBlockNumbers">Current block numbers.</param>
        /// <returns>Block number list result.</returns>
        public BlockNumberListResult ListNewBlockNumbers(
            IProxyConnection proxyConnection,
            string containerName,
            string subfolderPath,
            string blobName,
            ICollection<int> currentBlockNumbers)
        {
            try
            {
                var blobRequest = new BlobRequest()
                {
                    Command = "ListNewBlockNumbers",
                    Realm = this.Realm,
                    ContainerName = containerName,
                    SubfolderPath = subfolderPath,
                    BlobName = blobName,
                    Id = Guid.NewGuid(),
                };

                // The collection is copied into a list for the service call, and a null collection
                // stays null rather than becoming an empty list.
                var blocks = currentBlockNumbers == null ? null : currentBlockNumbers.ToList();
                return proxyConnection.BlobProxyService.ListNewBlockNumbers(blobRequest, blocks, this.GetClientContext());
            }
            catch (Exception ex)
            {
                this.WriteLogEvent("Cache service error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Get block.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="transferId">Identifies the transfer operation.</param>
        /// <param name="containerName">Container name.</param>
        /// <param name="subfolderPath">Subfolder path.</param>
        /// <param name="blobName">Blob name.</param>
        /// <param name="blockNumber">Block number.</param>
        /// <param name="blockSize">Block size.</param>
        /// <returns>Block result.</returns>
        public BlockResult GetBlock(
            IProxyConnection proxyConnection,
            Guid transferId,
            string containerName,
            string subfolderPath,
            string blobName,
            int blockNumber,
            long blockSize)
        {
            try
            {
                // The final Guid.NewGuid is the request id; transferId links this block to the
                // download opened by OpenDownload.
                BlockRequest blockRequest = new BlockRequest(transferId, this.Realm, containerName, subfolderPath, blobName, blockNumber, blockSize, Guid.NewGuid());

                return proxyConnection.BlobProxyService.GetBlock(blockRequest, this.GetClientContext());
            }
            catch (Exception ex)
            {
                this.WriteLogEvent("Cache service error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Delete blob.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="containerName">Container name.</param>
        /// <param name="subfolderPath">Subfolder path.</param>
        /// <param name="blobName">Blob name.</param>
        /// <returns>Result.</returns>
        public Tekla.DataSharing.BlobProxyTransfer.Result DeleteBlob(
            IProxyConnection proxyConnection,
            string containerName,
            string subfolderPath,
            string blobName)
        {
            try
            {
                // The target blob is addressed by realm, container, subfolder path and blob name.
                var blobRequest = new BlobRequest()
                {
                    Command = "DeleteBlob",
                    Realm = this.Realm,
                    ContainerName = containerName,
                    SubfolderPath = subfolderPath,
                    BlobName = blobName,
                    Id = Guid.NewGuid()
                };

                return proxyConnection.BlobProxyService.DeleteBlob(blobRequest, this.GetClientContext());
            }
            catch (Exception ex)
            {
                this.WriteLogEvent("Cache service error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Delete subfolder.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="containerName">Container name.</param>
        /// <param name="subfolderPath">Subfolder path.</param>
        /// <returns>Result.</returns>
        public Tekla.DataSharing.BlobProxyTransfer.Result DeleteSubfolder(
            IProxyConnection proxyConnection,
            string containerName,
            string subfolderPath)
        {
            try
            {
                // Recursive is always true, so callers cannot ask for a non-recursive subfolder
                // delete.
                var subfolderRequest = new SubfolderRequest()
                {
                    Command = "DeleteSubfolder",
                    Realm = this.Realm,
                    ContainerName = containerName,
                    SubfolderPath = subfolderPath,
                    Id = Guid.NewGuid(),
                    Recursive = true
                };

                return proxyConnection.BlobProxyService.DeleteSubfolder(subfolderRequest, this.GetClientContext());
            }
            catch (Exception ex)
            {
                this.WriteLogEvent("Cache service error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Delete container.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="containerName">Container name.</param>
        /// <returns>Result.</returns>
        public Tekla.DataSharing.BlobProxyTransfer.Result DeleteContainer(IProxyConnection proxyConnection, string containerName)
        {
            try
            {
                // Always recursive as well, so the container's contents go with it.
                var containerRequest = new ContainerRequest()
                {
                    Command = "DeleteContainer",
                    Realm = this.Realm,
                    ContainerName = containerName,
                    Recursive = true,
                    Id = Guid.NewGuid()
                };

                return proxyConnection.BlobProxyService.DeleteContainer(containerRequest, this.GetClientContext());
            }
            catch (Exception ex)
            {
                this.WriteLogEvent("Cache service error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Clear Proxy.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <returns>Result.</returns>
        public Tekla.DataSharing.BlobProxyTransfer.Result ClearProxy(IProxyConnection proxyConnection)
        {
            try
            {
                // Unlike the other requests, this one carries no Realm or container, so it is not
                // limited to one realm.
                var request = new Request()
                {
                    Command = "ClearProxy",
                    Id = Guid.NewGuid()
                };

                return proxyConnection.BlobProxyService.Clear(request, this.GetClientContext());
            }
            catch (Exception ex)
            {
                this.WriteLogEvent("Cache service error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Get Status.
        /// </summary>
        /// <param name="proxyConnection">Blob Proxy connection.</param>
        /// <param name="transferId">Identifies the transfer operation.</param>
        /// <returns>Result.</returns>
        public StatusResult GetProxyErrorStatus(IProxyConnection proxyConnection, Guid transferId)
        {
            try
            {
                StatusRequest statusRequest = null;
                // With Guid.Empty the request stays null and the service receives no transfer id;
                // GetBlobProxyEndpointAsync relies on this for its status probe.
                if (transferId != Guid.Empty)
                {
                    statusRequest = new StatusRequest()
                    {
                        Command = "GetProxyErrorStatus",
                        Id = Guid.NewGuid(),
                        TransferId = transferId
                    };
                }

                return proxyConnection.BlobProxyService.GetProxyErrorStatus(statusRequest, this.GetClientContext());
            }
            catch (Exception ex)
            {
                this.WriteLogEvent("Cache service error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Connect to the Blob Proxy for status poll.
        /// </summary>
        /// <param name="endpointAddress">The endpoint address.</param>
        /// <returns>The connection result.</returns>
        private ProxyConnection ConnectProxyServiceForStatusOnly(string endpointAddress)
        {
            // A blank or whitespace-only address throws before the try below, so the exception
            // reaches the caller; GetBlobProxyEndpointAsync catches it as a general failure.
            if (string.IsNullOrWhiteSpace(endpointAddress))
            {
                throw new ArgumentNullException("endpointAddress");
            }

            try
            {
                // Same steps as ConnectProxyService, but the address is passed in and the
                // configured flag is not checked.
                var channelFactory = this.CreateBlobProxyChannel("net.tcp", endpointAddress);

                return new ProxyConnection(this.GetClientContext(), channelFactory);
            }
            catch (Exception ex)
            {
                return new ProxyConnection()
                {
                    Success = false,
                    ErrorCode = ResultErrorCode.ProxyOperationFailed,
                    ErrorMessage = "ConnectProxyServiceForStatusOnly failed. " + ex.Message
                };
            }
        }

        /// <summary>
        /// Send query to a Blob Proxy endpoint or the caching service.
        /// </summary>
        /// <typeparam name="T">Type of message.</typeparam>
        /// <param name="query">Query.</param>
        /// <param name="timeoutSeconds">Timeout for sending query has to be smaller than MessageBus query timeout.</param>
        /// <returns>Return result.</returns>
        private async Task<T> SendQuery<T>(IQuery query, int timeoutSeconds) where T : IQueryResult
        {
            // A null query is rejected before anything is sent.
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            return await this.SendAsync<T>(query, timeoutSeconds).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the client context.
        /// </summary>
        /// <returns>Client context.</returns>
        private ClientContext GetClientContext()
        {
            // Only UserId comes from facade state; the process id and message id are new on every
            // call, so ProcessId appears only in the endpoint query and never in this context.
            User user = new User() { Id = this.UserId };
            Guid processId = Guid.NewGuid();
            Guid messageId = Guid.NewGuid();

            return new ClientContext(user, processId, messageId);
        }

        /// <summary>
        /// Create Blob Proxy channel factory.
        /// </summary>
        /// <param name="binding">Binding.</param>
        /// <param name="endpointAddress">Endpoint address.</param>
        /// <returns>Channel factory.</returns>
        private ChannelFactory<IBlobProxyChannel> CreateBlobProxyChannel(string binding, string endpointAddress)
        {
            if (binding == "net.tcp")
            {
                // Ten minutes is used both as the receive timeout and as the reliable session
                // inactivity timeout.
                TimeSpan ts = TimeSpan.FromMinutes(10);
                // SecurityMode.None turns off transport security and authentication. Buffered mode
                // holds each whole message in memory, and WCF then requires MaxBufferSize to equal
                // MaxReceivedMessageSize, here both 2097152 bytes. The 1048576 byte MaxArrayLength
                // caps any single array in a message. The reliable session is unordered.
                NetTcpBinding serviceBinding = new NetTcpBinding(SecurityMode.None)
                {
                    TransferMode = TransferMode.Buffered,
                    MaxBufferSize = 2 * MegaByte,
                    MaxReceivedMessageSize = 2 * MegaByte,
                    ReaderQuotas = new XmlDictionaryReaderQuotas { MaxArrayLength = MegaByte },
                    MaxConnections = 128,
                    ReceiveTimeout = ts,
                    ReliableSession = new OptionalReliableSession
                    {
                        Enabled = true,
                        Ordered = false,
                        InactivityTimeout = ts
                    }
                };

                // The factory is not opened here; ProxyConnection creates and opens the channel
                // from it.
                return new ChannelFactory<IBlobProxyChannel>(serviceBinding, new EndpointAddress(endpointAddress));
            }

            // Both callers pass "net.tcp", so this branch is reached only if a new caller passes
            // another binding.
            throw new Exception("Binding " + binding + " is not supported.");
        }

        /// <summary>
        /// Write log event callback.
        /// </summary>
        /// <param name="message">Log Message.</param>
        private void WriteLogEvent(string message)
        {
            // The lock on the shared Sync object stops concurrent operations from calling the
            // callback at the same moment.
            lock (this.Sync)
            {
                // With no callback set, the message is dropped.
                if (this.WriteClientLogInfoCallback != null)
                {
                    this.WriteClientLogInfoCallback(message);
                }
            }
        }

        /// <summary>
        /// Gets the service error message from a service exception.
        /// </summary>
        /// <param name="ex">Service exception.</param>
        /// <returns>Service error message.</returns>
        private string GetServiceErrorMessage(Exception ex)
        {
            // Timeout and communication errors keep their own message, while a BlobProxyFault is
            // replaced with a pointer to the service logs.
            if (ex is TimeoutException)
            {
                return ex.Message;
            }
            else if (ex is FaultException<BlobProxyFault>)
            {
                return "Look at service error logs for more details.";
            }
            else if (ex is FaultException)
            {
                return ex.Message;
            }
            else if (ex is CommunicationException)
            {
                return ex.Message;
            }
            else
            {
                // Any other exception type gets its message from ExceptionHelper.GetErrorMessage.
                return ExceptionHelper.GetErrorMessage(ex);
            }
        }
    }
}
