/*
 * Defines exceptions for an instance added twice, an internal failure that may carry an error
 * code, and a pattern name that already exists.
 */
using System;

namespace SoundEngine3
{
    class AddedSameInstanceException : Exception
    {
        /// <summary>
        /// Calls ToString on the instance to quote it before the caller's message, so a null
        /// instance throws NullReferenceException.
        /// </summary>
        public AddedSameInstanceException(object instance,string message):base("'"+instance.ToString()+"' ha been added twice. "+message)
        {
        }
    }
    public class SoundEngine3InternalException : Exception
    {
        public SoundEngine3ErrorCode ErrorCode { get; private set; }
        /// <summary>
        /// Leaves ErrorCode at its default value.
        /// </summary>
        public SoundEngine3InternalException(string message) : base(message)
        {
        }
        public SoundEngine3InternalException(string message, SoundEngine3ErrorCode errorCode) : base(message)
        {
            this.ErrorCode = errorCode;
        }
    }
    public class DublicatePatternException:Exception
    {
        public DublicatePatternException(string name) : base(name + " pattern already exist.")
        { }
    }
}
