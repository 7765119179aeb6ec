/*
 * Gives each serialized transfer object a Guid identity, either freshly generated or supplied by
 * the caller.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Tekla.DataSharing.BlobProxyTransfer
{
    [DataContract]
    public abstract class BaseObject
    {
        protected BaseObject()
        {
            this.Id = Guid.NewGuid();
        }

        protected BaseObject(Guid id)
        {
            // The id constructor rejects Guid.Empty; the public setter has no such check.
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException("id");
            }

            this.Id = id;
        }

        [DataMember]
        public Guid Id { get; set; }
    }
}
