using System;

namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Common interface for datacontract classes.
    /// </summary>
    public interface IBaseObject
    {
        /// <summary>
        /// Unique Identifier for the message.
        /// </summary>
        Guid Id { get; set; }
    }
}
