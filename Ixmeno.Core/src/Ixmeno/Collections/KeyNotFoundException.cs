/*
 * Derives from the framework's KeyNotFoundException, so any handler that catches the framework
 * type also catches this one. It keeps the standard set of exception constructors and adds one
 * that builds its message from a section name and a key name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixmeno.Collections
{
    [Serializable]
    public class KeyNotFoundException : System.Collections.Generic.KeyNotFoundException
    {
        public KeyNotFoundException()
        {
        }

        public KeyNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Names the key that was not found and the section it was looked for in.
        /// </summary>
        public KeyNotFoundException(string section, string key)
            : base("Key \"" + key + "\" not found in section \"" + section + "\".")
        {
        }

        public KeyNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from SerializationInfo. A [Serializable] exception needs this
        /// constructor so that formatter-based deserialization can restore it.
        /// </summary>
        protected KeyNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
