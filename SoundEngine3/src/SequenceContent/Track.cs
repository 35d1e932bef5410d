/*
 * Represents a named, colored track that owns a DSP plugin instance. Enable reads and writes that
 * plugin's Enable flag, so a plugin must be assigned first. EnabledChanged fires only when the
 * value actually changes. Removed drops the plugin, and a second call throws.
 */
using System;
using System.Xml.Serialization;
using SoundEngine3.DspPlugins;
using SoundEngine3.Debug;
using SoundEngine3.Internal;

namespace SoundEngine3.SequenceContent
{
    public class Track : UniqueIdentity, ISequenceObject
    {
        public static int DefaultColor { get { return -10066330; } }

        InstanceCounter ICOUNTER;

        SequenceEngine mSequenceEngine;

        internal SequenceEngine SequenceEngine
        {
            get { return mSequenceEngine; }
        }

        public string Name { get; set; }
        public int Color { get; set; }

        BaseDspPluginInstance mDspSynthesizer = null;
        public BaseDspPluginInstance DspSynthesizer
        {
            get { return mDspSynthesizer; }
            set
            {
                // The sequence engine is told before the field is updated, so during that call
                // DspSynthesizer still returns the previous instance.
                mSequenceEngine.SetNewDspToTrack(this, value);
                mDspSynthesizer = value;
            }
        }

        public bool Enable
        {
            get { return mDspSynthesizer.Enable; }
            set
            {
                if (mDspSynthesizer.Enable != value)
                {
                    mDspSynthesizer.Enable = value;
                    if (EnabledChanged != null) EnabledChanged(this);
                }
            }
        }

        public event Action<Track> EnabledChanged;

        internal Track(string name, SequenceEngine sequenceEngine)
        {
            ICOUNTER = new InstanceCounter(this);

            mSequenceEngine = sequenceEngine;
            Name = name;
            Color = DefaultColor;
        }

        public override string ToString()
        {
            return Name;
        }

        public void Removed()
        {
            // A null plugin marks a removed track, which is why a second call throws.
            if (mDspSynthesizer == null)
                throw new SoundEngine3InternalException("Track has already been removed.");

            mDspSynthesizer = null;
        }
    }
}
