/*
 * Supplies BasePassModule with the coefficients of a second-order low-pass section. Here c is the
 * reciprocal of tan(pi * f / fs), so c grows as the cutoff falls.
 */
using RaltaTo.Core;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;

using System;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay("LowPass")]
    class LowPassModule : BasePassModule { 

        public LowPassModule(ModuleManager manager)
            : base(manager) { }

        protected override void InitializeLowPass(double frequency, int sampleRate, double resonance)
        {
            this.resonance = resonance;
            this.frequency = frequency;
            this.sampleRate = sampleRate;
            this.c = 1.0f / (float)Math.Tan(Math.PI * frequency / sampleRate);

            // Example: f = fs/4 gives c = 1, so b1 = 0 and a1 = 1/(2 + resonance), with a2 twice
            // a1.
            a1 = 1.0 / (1.0 + resonance * c + c * c);
            a2 = 2 * a1;
            a3 = a1;

            b1 = 2.0 * (1.0 - c * c) * a1;
            b2 = (1.0 - resonance * c + c * c) * a1;
        }
    }
}
