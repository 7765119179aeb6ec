// Stand-in for the message bus client library Tekla.Technology.Messaging, which can't be had here.
namespace Tekla.Technology.Messaging
{
    using System;

    /// <summary>
    /// A message sent on the message bus.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier of the message.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the command that the receiving service carries out.
        /// </summary>
        string Command { get; set; }
    }

    /// <summary>
    /// Base class of the messages sent on the message bus.
    /// </summary>
    public abstract class Message : IMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Message" /> class with a new id.
        /// </summary>
        protected Message()
        {
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the unique identifier of the message.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the command that the receiving service carries out.
        /// </summary>
        public string Command { get; set; }
    }
}
