/*
 * Exception for a DSP plugin instance that was added twice; its message starts with the instance's
 * Name.
 */
using System;
using SoundEngine3.DspPlugins;

namespace SoundEngine3.AudioContent
{
    class DublicatedDspInstancesException: Exception
    {
        public DublicatedDspInstancesException(BaseDspPluginInstance effect) : base(effect.Name + " has been added twice.") { }
    }
}
