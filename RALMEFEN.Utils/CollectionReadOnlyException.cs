/*
 * Declares an exception type whose three constructors pass an optional message and inner exception
 * unchanged to Exception.
 */
using System;

namespace RALMEFEN.Utils
{
    public class CollectionReadOnlyException : Exception
    {
        public CollectionReadOnlyException() : base()
        {
        }

        public CollectionReadOnlyException(string _message) : base(_message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public CollectionReadOnlyException(string _message, Exception _innerException) : base(_message, _innerException)
        {
        }
    }
}
