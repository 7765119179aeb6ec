/*
 * Records one error as a serializable status: its result code, the exception's type name and
 * message, a UTC time as a tick count, and the affected transfer id.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Tekla.DataSharing.BlobProxyTransfer
{
    [DataContract]
    public class ErrorStatus : BaseObject
    {
        [DataMember]
        public ResultErrorCode ErrorCode { get; set; }

        [DataMember]
        public string ExceptionType { get; set; }

        [DataMember]
        public string ExceptionMessage { get; set; }

        [DataMember]
        public long ErrorTimeUtcTicks { get; set; }

        [DataMember]
        public Guid TransferIdOnError { get; set; }
    }
}
