/*
 * Gives subclasses a Crash helper that passes any exception on to the engine singleton's Crash
 * method.
 */
using System;

namespace SoundEngine3.Internal
{
    public class SoundEngineObject
    {
        protected void Crash(Exception error)
        {
            SoundEngine.Singleton.Crash(error);
        }
    }
}
