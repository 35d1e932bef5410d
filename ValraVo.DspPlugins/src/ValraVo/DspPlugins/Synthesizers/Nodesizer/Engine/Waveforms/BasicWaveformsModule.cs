/*
 * Fills a Waveform-typed output with one cycle of a selected shape. The Waveform parameter
 * re-renders the buffer only when its value changes. Process re-renders on every call only for
 * Noise, so noise is the only shape that changes over time.
 */
using System;
using SoundEngine3.DspPlugins.Meta;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3;
using SoundEngine3.Internal;
using SoundEngine3.AudioProcessing;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Waveforms // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Waveforms
{
  [ModuleDisplay("Wave Basic")]
  public class BasicWaveformsModule : BaseModule
  {
    const double NOISE_TO_FLOAT = 1d / 32767d;

    /// <summary>
    /// Generator state is static and shared by all instances, so every noise module draws from one
    /// sequence.
    /// </summary>
    static uint m_w = 12350u;
    static uint m_z = 12350u;

    public readonly ModuleOutput OutWaveform;

    public readonly ModuleParameter ParameterWaveform;
    WaveForm mWave;
    WaveForm mLastWave;

    public BasicWaveformsModule(ModuleManager manager)
      : base(manager)
    {
      AddOutput(OutWaveform = new ModuleOutput("Waveform", IOType.Waveform, this));

      mWave = WaveForm.Saw;
      RenderWaveform(mWave);

      ParameterWaveform = new ModuleParameter(this);
      ParameterWaveform.Label = "Waveform";
      ParameterWaveform.MinValue = 0;
      ParameterWaveform.MaxValue = 4;
      ParameterWaveform.DirectGet += () => (double)mWave;
      ParameterWaveform.DirectSet += (value) =>
      {
        // The value is truncated to an int before the cast, and rendering is skipped when the
        // result equals the last rendered shape.
        mWave = (WaveForm)(int)value;
        if (mLastWave != mWave)
        {
          RenderWaveform(mWave);
        }
      };
      AddParameter(ParameterWaveform);
    }    

    public override void Process()
    {
      if(mWave == WaveForm.Noise)
      {
        RenderWaveform(WaveForm.Noise);
      }
    }

    private void RenderWaveform(WaveForm wave)
    {
      mLastWave = wave;

      WaveFormBuffer buf = OutWaveform.AudioBuffer;
      int length = buf.Length;

      for (int frameId = 0; frameId < length; frameId++)
      {
        // With a 1000-sample buffer, frame 999 gives time 0.999, so the buffer spans just under
        // one full 2π cycle.
        double time = 0.001d * frameId;
        buf[frameId] = GetWaveForm(time * Math.PI * 2, wave);
      }
    }

    private static double GetWaveForm(double time, WaveForm waveform)
    {
      switch (waveform)
      {
        case WaveForm.Sin:
          return Math.Sin(time);

        case WaveForm.Saw:
          // Example: at time 0 this gives (2^2.5 - 2) * 0.25, about 0.91, and at time 2 it gives
          // -0.5; time % 4 wraps once within the 2π cycle.
          return (Math.Pow(Math.Abs((time % 4) - 2), 2.5) - 2) * 0.25;

        case WaveForm.Sqr:
          // Where the sine is exactly 0, as at time 0, the result is -1.
          return Math.Sin(time) > 0 ? 1 : -1;

        case WaveForm.Tri:
          double upperLength = 1;
          // The range is -0.5 to 0.5: time 0 gives -0.5 and time 1 gives 0.5.
          return upperLength - Math.Abs((time % (upperLength * 2)) - upperLength) - upperLength * 0.50d;
        
        case WaveForm.Noise:
          // Each state word keeps its low 16 bits times a multiplier plus its high 16 bits as
          // carry; the Int16 cast keeps the low 16 bits of the combined word, which the constant
          // scales to about -1 to 1.
          m_z = 36969 * (m_z & 0xffff) + (m_z >> 16);
          m_w = 18000 * (m_w & 0xffff) + (m_w >> 16);
          Int16 noise = (Int16)((m_z << 16) + m_w);  /* 32-bit result */
          return noise * NOISE_TO_FLOAT;

        default:
          // Shapes not matched above are built by GetRandomForm from a seed derived from the enum
          // value, then clamped to [-1, 1].
          return Math.Min(1, Math.Max(-1, GetRandomForm(time, (uint)((int)waveform * 26362346))));
      }
    }

    private static double GetRandomForm(double time, uint seed)
    {
      time *= 0.1d;

      const int gridSizeA = 10;
      const int gridSizeB = 10;
      const int gridSizeC = 1;
     
      int fxType = (int)seed % 3;
      double fA = Math.Tan(seed % Math.PI * 2);
      double fB = Math.Tan(seed % Math.PI * 20);
      double fC = Math.Tan(seed % Math.PI * 40);

      double faF = fA * 0.10;
      double fbF = fB * 0.10;
      double fcF = fC * 0.10;

      double sValueA = (time + (seed % gridSizeA) * (1d / gridSizeA));
      double sValueB = (time + (seed % (gridSizeA * gridSizeB)) * (1d / (gridSizeA * gridSizeB)));
      double sValueC = (time + (seed % (gridSizeA * gridSizeB * gridSizeC)) * (1d / (gridSizeA * gridSizeB * gridSizeC)));
      double sValueD = time + (seed % 10000) * 0.001d;

      return
        faF * fxType == 0 ? Math.Tan(sValueA * sValueD) :
        fxType == 1 ? Math.Tan(sValueA * sValueD) :
        Math.Tanh(sValueA * sValueD) + fbF * fxType == 0 ? Math.Tan(sValueB * sValueD) :
        fxType == 1 ? Math.Tan(sValueB * sValueD) :
        Math.Tanh(sValueB * sValueD) + fcF * fxType == 0 ? Math.Tanh(sValueC * sValueD) :
        fxType == 1 ? Math.Tan(sValueC * sValueD) :
        Math.Cos(sValueC * sValueD)
        ;
    }
  }
}
