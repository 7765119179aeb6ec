namespace Tekla.DataSharing.BlobProxyFacade
{
    using System;
    using Tekla.Technology.Messaging;

    /// <summary>
    /// Base class for all Blob Proxy queries.
    /// </summary>
    public abstract class Query : Message, IQuery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Query" /> class.
        /// </summary>
        protected Query()
        {
            // Takes the value the base Message Id has at construction time, so the two start
            // equal. Later changes to either one are not mirrored in the other.
            this.ClientMessageId = base.Id;
            // Read once when the query is created, so it names the machine that built the query.
            // Later changes go only through the setter.
            this.ClientMachineName = Environment.MachineName;
        }

        /// <summary>
        /// Gets or sets current user id.
        /// </summary>
        public Guid CurrentUserId { get; set; }

        /// <summary>
        /// Gets or sets the name of the client machine.
        /// </summary>
        /// <value>
        /// The name of the client machine.
        /// </value>
        public string ClientMachineName { get; set; }

        /// <summary>
        /// Gets or sets the client version.
        /// </summary>
        /// <value>
        /// The client version.
        /// </value>
        public string ClientVersion { get; set; }

        /// <summary>
        /// Gets or sets the client process id.
        /// </summary>
        /// <value>
        /// The client process id.
        /// </value>
        public Guid ClientProcessId { get; set; }

        /// <summary>
        /// Gets or sets the client message id.
        /// </summary>
        /// <value>
        /// The client message id.
        /// </value>
        public Guid ClientMessageId { get; set; }

        /// <summary>
        /// Gets or sets Blob Proxy access id.
        /// </summary>
        public Guid BlobProxyAccessId { get; set; }

        /// <summary>
        /// Gets or sets command argument.
        /// </summary>
        public string CommandArgument { get; set; }
    }
}
