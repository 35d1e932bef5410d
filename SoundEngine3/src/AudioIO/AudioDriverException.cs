/*
 * Exception that carries only a message string, passed to the base Exception.
 */
using System;

namespace SoundEngine3.AudioIO
{
    public class AudioDriverException : Exception
    {
        public AudioDriverException(string error) : base(error) { }
    }
}
