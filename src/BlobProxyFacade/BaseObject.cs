namespace Tekla.DataSharing.BlobProxyFacade
{
    using System;

    /// <summary>
    /// Base class for objects.
    /// </summary>
    public abstract class BaseObject : IBaseObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseObject" /> class.
        /// </summary>
        protected BaseObject()
        {
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseObject" /> class.
        /// </summary>
        /// <param name="id">Id.</param>
        protected BaseObject(Guid id)
        {
            // An empty Guid is refused, so this constructor never stores Guid.Empty; callers
            // without an id use the parameterless constructor, which generates one.
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException("id");
            }

            this.Id = id;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public Guid Id { get; set; }
    }
}
