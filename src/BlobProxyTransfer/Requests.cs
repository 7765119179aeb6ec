/*
 * Defines the data-contract messages for blob transfer: request types built on Request, result
 * types built on Result, the Block that carries a chunk of blob bytes, a fault payload, the
 * sending ClientContext and the User. Whole-blob requests, transfer results, blocks, block
 * requests and status requests share a TransferId field, and blobs are addressed by realm,
 * container name, subfolder path and blob name. Argument-taking constructors other than the
 * fault's throw ArgumentNullException for the first invalid argument, while parameterless
 * constructors check nothing.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Tekla.DataSharing.BlobProxyTransfer
{
    /// <summary>
    /// Base of the request types below: an id from BaseObject plus free-form Command and
    /// AdditionalInfo strings, neither of which is checked.
    /// </summary>
    [DataContract]
    public class Request : BaseObject
    {
        public Request()
        {
        }

        /// <summary>
        /// Guid.Empty throws through BaseObject; the parameterless constructor generates an id
        /// instead.
        /// </summary>
        public Request(Guid id)
            : base(id)
        {
        }

        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public string AdditionalInfo { get; set; }
    }

    /// <summary>
    /// Addresses a single blob by realm, container, subfolder and name, with no check on any of
    /// them.
    /// </summary>
    [DataContract]
    public class BlobRequest : Request
    {
        public BlobRequest()
        {           
        }

        [DataMember]
        public string Realm { get; set; }

        [DataMember]
        public string ContainerName { get; set; }

        [DataMember]
        public string SubfolderPath { get; set; }

        [DataMember]
        public string BlobName { get; set; }
    }

    /// <summary>
    /// Fault payload naming the failed operation, a message and a numeric code; it does not derive
    /// from BaseObject, so it has no Guid identity, and its constructor stores its arguments
    /// unchecked.
    /// </summary>
    [DataContract]
    public class BlobProxyFault
    {
        public BlobProxyFault()
        {
        }

        public BlobProxyFault(string operation, string message, int errorCode)
        {
            Operation = operation;
            Message = message;
            ErrorCode = errorCode;
        }

        [DataMember]
        public string Operation { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

    }

    /// <summary>
    /// Common shape of a whole-blob transfer request; the base checks the id first, then the
    /// arguments are checked in the order listed, and the first failure is reported by name.
    /// </summary>
    [DataContract]
    public abstract class BlobTransferRequest : Request
    {
        protected BlobTransferRequest()
        {
        }

        protected BlobTransferRequest(
            Guid transferId,
            string realm,
            string containerName,
            string subfolderPath,
            string blobName,
            long blobSize,
            string blobChecksum,
            string sharedAccessSignatureUrl,
            Guid userId,
            Guid id
            )
            : base(id)
        {
            if (transferId == Guid.Empty)
            {
                throw new ArgumentNullException("transferId");
            }

            if (String.IsNullOrWhiteSpace(realm))
            {
                throw new ArgumentNullException("realm");
            }

            if (String.IsNullOrWhiteSpace(containerName))
            {
                throw new ArgumentNullException("containerName");
            }

            if (String.IsNullOrWhiteSpace(blobName))
            {
                throw new ArgumentNullException("blobName");
            }

            // Only a size of exactly zero is refused, and like the null checks it is reported as
            // ArgumentNullException.
            if (blobSize == 0)
            {
                throw new ArgumentNullException("blobSize");
            }

            if (String.IsNullOrWhiteSpace(sharedAccessSignatureUrl))
            {
                throw new ArgumentNullException("sharedAccessSignatureUrl");
            }

            // subfolderPath, blobChecksum and userId are stored without checks, so they may be
            // null, empty or Guid.Empty.
            TransferId = transferId;
            Realm = realm;
            ContainerName = containerName;
            SubfolderPath = subfolderPath;
            BlobName = blobName;
            BlobSize = blobSize;
            BlobChecksum = blobChecksum;
            SharedAccessSignatureUrl = sharedAccessSignatureUrl;
            UserId = userId;
        }

        [DataMember]
        public Guid TransferId { get; set; }
        [DataMember]
        public string Realm { get; set; }
        [DataMember]
        public string ContainerName { get; set; }
        [DataMember]
        public string SubfolderPath { get; set; }
        [DataMember]
        public string BlobName { get; set; }
        [DataMember]
        public long BlobSize { get; set; }
        [DataMember]
        public string BlobChecksum { get; set; }
        [DataMember]
        public string SharedAccessSignatureUrl { get; set; }
        [DataMember]
        public Guid UserId { get; set; }
    }

    /// <summary>
    /// Extends Result, so a new instance starts with Success true and ErrorCode Ok, and adds the
    /// transfer id and block size.
    /// </summary>
    [DataContract]
    public abstract class BlobTransferResult : Result
    {
        [DataMember]
        public Guid TransferId { get; set; }

        [DataMember]
        public long BlockSize { get; set; }

        protected BlobTransferResult()
        {
        }
    }

    /// <summary>
    /// One numbered chunk of a blob's bytes with its own checksum, tied to a transfer by
    /// TransferId.
    /// </summary>
    [DataContract]
    public class Block : BaseObject
    {
        public Block()
        {
        }

        public Block(Guid transferId,
            string blobName,
            int blockNumber,
            int blockSize,
            string blockChecksum,
            byte[] bytes,
            Guid id)
            : base(id)
        {
            // Checks run after the base id check: transfer id, blob name, block checksum, then
            // bytes; blockNumber and blockSize are not checked, and BlockSize is not compared with
            // Bytes.Length.
            if (transferId == Guid.Empty)
            {
                throw new ArgumentNullException("transferId");
            }

            if (String.IsNullOrWhiteSpace(blobName))
            {
                throw new ArgumentNullException("blobName");
            }

            if (String.IsNullOrWhiteSpace(blockChecksum))
            {
                throw new ArgumentNullException("blockChecksum");
            }

            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            TransferId = transferId;
            BlobName = blobName;
            BlockNumber = blockNumber;
            BlockSize = blockSize;
            BlockChecksum = blockChecksum;
            // The array reference is stored as given, so later changes the caller makes to that
            // array show through Bytes.
            Bytes = bytes;
        }

        [DataMember]
        public Guid TransferId { get; set; }
        [DataMember]
        public string BlobName { get; set; }
        [DataMember]
        public int BlockNumber { get; set; }
        [DataMember]
        public int BlockSize { get; set; }
        [DataMember]
        public string BlockChecksum { get; set; }
        /// <summary>
        /// The constructor does not set BlobChecksum, so it stays null unless it is assigned
        /// afterwards.
        /// </summary>
        [DataMember]
        public string BlobChecksum { get; set; }
        [DataMember]
        public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// Asks for one block by number within a transfer, addressed in the same way as a whole-blob
    /// request.
    /// </summary>
    [DataContract]
    public class BlockRequest : Request
    {
        public BlockRequest()
        {
        }

        public BlockRequest(
            Guid transferId,
            string realm,
            string containerName,
            string subfolderPath,
            string blobName,
            int blockNumber,
            long blockSize,
            Guid id
            )
            : base(id)
        {
            if (transferId == Guid.Empty)
            {
                throw new ArgumentNullException("transferId");
            }

            if (String.IsNullOrWhiteSpace(realm))
            {
                throw new ArgumentNullException("realm");
            }

            if (String.IsNullOrWhiteSpace(containerName))
            {
                throw new ArgumentNullException("containerName");
            }

            if (String.IsNullOrWhiteSpace(blobName))
            {
                throw new ArgumentNullException("blobName");
            }

            // blockNumber, blockSize and subfolderPath are accepted as given, including zero or
            // negative numbers.
            TransferId = transferId;
            Realm = realm;
            ContainerName = containerName;
            SubfolderPath = subfolderPath;
            BlobName = blobName;
            BlockNumber = blockNumber;
            BlockSize = blockSize;
        }

        [DataMember]
        public Guid TransferId { get; set; }

        [DataMember]
        public string Realm { get; set; }

        [DataMember]
        public string ContainerName { get; set; }

        [DataMember]
        public string SubfolderPath { get; set; }

        [DataMember]
        public string BlobName { get; set; }

        [DataMember]
        public int BlockNumber { get; set; }

        [DataMember]
        public long BlockSize { get; set; }
    }

    /// <summary>
    /// Carries up to two error records, one under PersistentError and one under TemporaryError;
    /// either is null unless it is set.
    /// </summary>
    [DataContract]
    public class StatusResult : Result
    {
        [DataMember]
        public ErrorStatus PersistentError { get; set; }

        [DataMember]
        public ErrorStatus TemporaryError { get; set; }
    }

    /// <summary>
    /// Wraps a single Block; on a new instance Block is null while Success is true.
    /// </summary>
    [DataContract]
    public class BlockResult : Result
    {
        [DataMember]
        public Block Block { get; set; }
    }

    /// <summary>
    /// Identifies the sender of a message: a user, a process id, a message id and a machine name.
    /// </summary>
    [DataContract]
    public class ClientContext
    {
        public ClientContext()
        {
        }

        public ClientContext(User user, Guid processId, Guid messageId)
        {
            // The user must be non-null and both ids non-empty; each failure is reported by the
            // argument's name.
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            if (processId == Guid.Empty)
            {
                throw new ArgumentNullException("processId");
            }

            if (messageId == Guid.Empty)
            {
                throw new ArgumentNullException("messageId");
            }

            this.User = user;
            this.ProcessId = processId;
            this.MessageId = messageId;

            // Taken from the environment of the process that builds the context; the parameterless
            // constructor leaves MachineName null.
            MachineName = Environment.MachineName;
        }

        [DataMember]
        public User User { get; set; }

        [DataMember]
        public Guid ProcessId { get; set; }

        [DataMember]
        public Guid MessageId { get; set; }

        [DataMember]
        public string MachineName { get; set; }      
    }

    /// <summary>
    /// Only carries a transfer id, which is not validated, so Guid.Empty passes.
    /// </summary>
    [DataContract]
    public class StatusRequest : Request
    {
        public StatusRequest()
        {
        }

        [DataMember]
        public Guid TransferId { get; set; }
    }

    /// <summary>
    /// Targets a container within a realm; Recursive defaults to false.
    /// </summary>
    [DataContract]
    public class ContainerRequest : Request
    {
        public ContainerRequest()
        {
        }

        [DataMember]
        public string Realm { get; set; }

        [DataMember]
        public string ContainerName { get; set; }

        [DataMember]
        public bool Recursive { get; set; }
    }

    /// <summary>
    /// Concrete download form of BlobTransferRequest; the full constructor hands every argument to
    /// the base, which applies all the checks.
    /// </summary>
    [DataContract]
    public class DownloadRequest : BlobTransferRequest
    {
        public DownloadRequest()
        {
        }

        public DownloadRequest(
            Guid transferId,
            string realm,
            string containerName,
            string subfolderPath,
            string blobName,
            long blobSize,
            string blobChecksum,
            string sharedAccessSignatureUrl,
            Guid userId,
            Guid id
            )
            : base(transferId, realm, containerName, subfolderPath, blobName, blobSize, blobChecksum, sharedAccessSignatureUrl, userId, id)
        {
        }
    }

    /// <summary>
    /// Adds a polling interval and a timeout for listing blocks, both as tick counts, and a flag
    /// for whether all blocks are already on the proxy.
    /// </summary>
    [DataContract]
    public class OpenDownloadResult : BlobTransferResult
    {
        [DataMember]
        public long ListBlocksPollingIntervalTicks { get; set; }
        [DataMember]
        public long ListBlocksTimeoutTicks { get; set; }
        [DataMember]
        public bool AllBlocksOnProxy { get; set; }
    };

    /// <summary>
    /// Like ContainerRequest, narrowed to a subfolder path; none of its fields is checked.
    /// </summary>
    [DataContract]
    public class SubfolderRequest : Request
    {
        public SubfolderRequest()
        {
        }

        [DataMember]
        public string Realm { get; set; }

        [DataMember]
        public string ContainerName { get; set; }

        [DataMember]
        public string SubfolderPath { get; set; }

        [DataMember]
        public bool Recursive { get; set; }
    }

    /// <summary>
    /// A user is only an id; User(Guid.Empty) throws through BaseObject.
    /// </summary>
    [DataContract]
    public class User : BaseObject
    {
        public User()
        {
        }

        public User(Guid id)
            : base(id)
        {
        }
    }
}
