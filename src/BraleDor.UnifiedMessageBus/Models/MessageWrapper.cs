/*
 * Envelope carrying a message body with its id, sender id and body type name; Unwrap casts the
 * body to T and falls back to default(T) on failure.
 */
using System;

namespace BraleDor.UnifiedMessageBus.Models
{
    public class MessageWrapper
    {
        public MessageWrapper()
        {
        }

        /// <summary>
        /// The body must not be null, because its runtime type name is read here.
        /// </summary>
        public MessageWrapper(object body)
        {
            Id = Guid.NewGuid();
            TypeFullName = body.GetType().FullName;
            Body = body;
        }

        public Guid Id { get; set; }
        public Guid SenderId { get; set; }
        public string TypeFullName { get; set; }
        public object Body { get; set; }

        public virtual object GetBodyObject()
        {
            return Body;
        }

        /// <summary>
        /// Subclasses can change what is cast by overriding GetBodyObject, and what a failed cast
        /// returns by overriding HandleUnwrapException.
        /// </summary>
        public virtual T Unwrap<T>()
        {
            try
            {
                return (T)GetBodyObject();
            }
            catch (Exception ex)
            {
                return HandleUnwrapException<T>(ex);
            }
        }

        protected virtual T HandleUnwrapException<T>(Exception ex)
        {
            return default(T);
        }
    }
}
