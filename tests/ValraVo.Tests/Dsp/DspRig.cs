using System;
using System.Linq;
using SoundEngine3;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using ValraVo.DspPlugins;
using ValraVo.Tests.Core;

namespace ValraVo.Tests.Dsp
{
    /// <summary>
    /// The core with the built-in DSPs offered to its sound engine as the front ends do (a
    /// BuiltInDspManager added and listed); DSPs are created by the engine and driven the way the
    /// mixer drives them, one buffer at a time.
    /// </summary>
    sealed class DspRig : IDisposable
    {
        public readonly CoreRig Rig = new CoreRig();
        public readonly BuiltInDspManager Dsps;

        public DspRig()
        {
            Dsps = new BuiltInDspManager(Rig);
            Engine.DspPluginManager.AddPlugin(Dsps);
            Dsps.RefreshDspList();
        }

        public SoundEngine Engine => Rig.Core.SoundEngine;
        public SoundEngineContext Context => Engine.SoundEngineContext;
        public int Size => Context.BufferSize;
        public double Rate => Context.SampleRate;

        public BaseDspPluginInstance Create(string name, DspType type)
        {
            var infos = type == DspType.Synthesizer ? Engine.DspPluginManager.AvailableDspSynthesizers : Engine.DspPluginManager.AvailableDspEffects;
            return Engine.DspPluginManager.CreateDspInstance(infos.Single(i => i.Name == name && i.PluginManager == Dsps));
        }

        /// <summary>The synthesizer's left output over the given number of buffers.</summary>
        public double[] Render(BaseDspPluginInstance synth, int buffers)
        {
            var left = new double[buffers * Size];
            for (int b = 0; b < buffers; b++)
            {
                synth.ProcessOutput();
                BaseAudioBuffer output = synth.GetProcessedOutput();
                Array.Copy(output.Channels[0].Samples, 0, left, b * Size, Size);
            }
            return left;
        }

        /// <summary>The effect's output of the signal, fed through it buffer by buffer, per channel.</summary>
        public double[][] Process(BaseDspPluginInstance effect, double[] left, double[] right)
        {
            var output = new[] { new double[left.Length], new double[left.Length] };
            var buffer = new BaseAudioBuffer(this);
            buffer.SetChannels(2, Size);
            for (int at = 0; at + Size <= left.Length; at += Size)
            {
                Array.Copy(left, at, buffer.Channels[0].Samples, 0, Size);
                Array.Copy(right, at, buffer.Channels[1].Samples, 0, Size);
                effect.Process(buffer, buffer);
                Array.Copy(buffer.Channels[0].Samples, 0, output[0], at, Size);
                Array.Copy(buffer.Channels[1].Samples, 0, output[1], at, Size);
            }
            return output;
        }

        public static double Rms(double[] x, int from, int to)
        {
            double sum = 0;
            for (int i = from; i < to; i++) sum += x[i] * x[i];
            return Math.Sqrt(sum / (to - from));
        }

        /// <summary>Amplitude of the frequency in [from, to) (Goertzel).</summary>
        public double Amplitude(double[] x, int from, int to, double frequency)
        {
            double w = 2 * Math.PI * frequency / Rate, c = 2 * Math.Cos(w), s1 = 0, s2 = 0;
            for (int i = from; i < to; i++)
            {
                double s = x[i] + c * s1 - s2;
                s2 = s1;
                s1 = s;
            }
            return 2 * Math.Sqrt(s1 * s1 + s2 * s2 - c * s1 * s2) / (to - from);
        }

        public double[] Sines(int length, params (double frequency, double amplitude)[] parts)
        {
            var x = new double[length];
            for (int i = 0; i < length; i++)
                foreach (var p in parts) x[i] += p.amplitude * Math.Sin(2 * Math.PI * p.frequency * i / Rate);
            return x;
        }

        public void Dispose() => Rig.Dispose();
    }
}
