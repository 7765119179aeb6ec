// Stand-in for the message bus client library Tekla.Technology.Messaging, which can't be had here.
namespace Tekla.Technology.Messaging
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Base class of the feature facades that send queries on the message bus.
    /// </summary>
    public abstract class FeatureFacadeBase
    {
        /// <summary>
        /// Gets or sets the application id; the bus hands the facade's queries to the service registered under it.
        /// </summary>
        public Guid ApplicationId { get; protected set; }

        /// <summary>
        /// Gets or sets the facade name.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets or sets the facade version.
        /// </summary>
        public Version Version { get; protected set; }

        /// <summary>
        /// Sends a query to the service registered on the bus for <see cref="ApplicationId" /> and waits for its answer.
        /// </summary>
        /// <typeparam name="T">Type of the answer.</typeparam>
        /// <param name="message">The query.</param>
        /// <param name="timeoutSeconds">How long to wait for the answer.</param>
        /// <returns>The service's answer.</returns>
        /// <exception cref="TimeoutException">No service answered in time.</exception>
        protected async Task<T> SendAsync<T>(IMessage message, int timeoutSeconds) where T : IMessage
        {
            var service = MessageBus.FindService(this.ApplicationId);
            var answer = service == null ? new TaskCompletionSource<IMessage>().Task : Task.Run(() => service(message));
            if (await Task.WhenAny(answer, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))).ConfigureAwait(false) != answer)
            {
                throw new TimeoutException("No service answered " + message.Command + " within " + timeoutSeconds + " seconds.");
            }

            return (T)await answer.ConfigureAwait(false);
        }
    }
}
