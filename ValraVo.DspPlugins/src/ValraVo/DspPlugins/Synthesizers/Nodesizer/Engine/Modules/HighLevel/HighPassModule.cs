/*
 * Supplies BasePassModule with the coefficients of a second-order high-pass section, computed from
 * cutoff, sample rate and resonance with c = tan(pi * f / fs).
 */
using RaltaTo.Core;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;

using System;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay("HighPass")]
    class HighPassModule : BasePassModule 
    { 
        public HighPassModule(ModuleManager manager)
            : base(manager) { }

        protected override void InitializeLowPass(double frequency, int sampleRate, double resonance)
        {
            this.resonance = resonance;
            this.frequency = frequency;
            this.sampleRate = sampleRate;
            this.c = (float)Math.Tan(Math.PI * frequency / sampleRate);

            // Resonance scales the c term that damps the peak. Example: f = fs/4 gives c = 1, a1 =
            // 1/(2 + resonance) and b1 = 0.
            a1 = 1.0 / (1.0 + resonance * c + c * c);
            a2 = -2.0 * a1;
            a3 = a1;

            b1 = 2.0 * (c * c - 1.0) * a1;
            b2 = (1.0 - resonance * c + c * c) * a1;
        }
    }
}
