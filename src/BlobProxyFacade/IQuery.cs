using System;
using Tekla.Technology.Messaging;

namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Every query carries the caller's identity as separate ids for user, process and message,
    /// plus the machine name. Keep ClientVersion equal to the deployed service version, since a
    /// mismatch ends the connection.
    /// </summary>
    public interface IQuery : IMessage
    {
        /// <summary>
        /// Unique Identifier for the User.
        /// </summary>
        Guid CurrentUserId { get; set; }

        /// <summary>
        /// Identifies the machine making the request.
        /// </summary>
        String ClientMachineName { get; set; }
        /// <summary>
        /// Version number of the client making the request. BlobProxyService disconnects if this doesn't match the service version.
        /// </summary>
        String ClientVersion { get; set; }
        /// <summary>
        /// Unique Identifier for the request.
        /// </summary>
        Guid ClientProcessId { get; set; }
        /// <summary>
        /// Unique Identifier for the message.
        /// </summary>
        Guid ClientMessageId { get; set; }

        /// <summary>
        /// Not in use.
        /// </summary>
        Guid BlobProxyAccessId { get; set; }

        /// <summary>
        /// Argument for the request to BlobProxyService to determine which request should be made.
        /// </summary>
        string CommandArgument { get; set; }
    }
}
