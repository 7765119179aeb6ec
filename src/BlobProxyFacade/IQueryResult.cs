using Tekla.DataSharing.BlobProxyFacade;
using Tekla.Technology.Messaging;

namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Interface to standardize the results for all query types.
    /// </summary>
    public interface IQueryResult : IMessage
    {
        /// <summary>
        /// A flag that tells if the default request was successful or not.
        /// </summary>
        bool Success { get; set; }
        /// <summary>
        /// Container for an object of information. ErrorResult contains an error message, specific error code and other descriptive objects.
        /// </summary>
        ErrorResult ErrorResult { get; set; }
        /// <summary>
        /// The service version that has been proxied for a client.
        /// </summary>
        string ServiceVersion { get; set; }
        /// <summary>
        /// Unique identifier per service instance.
        /// </summary>
        int ServiceInstanceNumber { get; set; }
        /// <summary>
        /// A string container for other additional (debug) information.
        /// </summary>
        string AdditionalInfo { get; set; }
    } 
}
