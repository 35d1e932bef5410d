/*
 * Holds a user-editable waveform of 1024 16-bit samples, reached through the indexer and Length,
 * and SetUserWaveform resamples it into 1000 doubles scaled by short.MaxValue; Process does
 * nothing, and the Waveform output is only registered in the constructor.
 */
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
namespace DefaultDspPlugins.Common.Modulizer.Engine.Modules.Waveforms
{
    [ModuleDisplay("Wave Custom")]
    public class CustomWaveFormModule : BaseModule
    {
        short[] UserWaveform = new short[1024];
        double[] InternalWaveform = new double[1000];

        public readonly ModuleOutput OutWaveform;

        public readonly ModuleParameter ParameterWaveform;

        public int Length
        {
            get
            {
                return UserWaveform.Length;
            }
        }

        public short this[int index]
        {
            get
            {
                return UserWaveform[index];
            }
            set
            {
                UserWaveform[index] = value;
            }
        }

        public CustomWaveFormModule(ModuleManager manager)
            : base(manager)
        {
            AddOutput(OutWaveform = new ModuleOutput("Waveform", IOType.Waveform, this));

        }

        public override void Process()
        {


        }

        public void SetUserWaveform()
        {
            for (int i = 0; i < InternalWaveform.Length; i++)
            {
                // Picks the nearest lower source index with a step of 1024/1000 = 1.024, so i=1
                // reads sample 1 and i=999 reads floor(1022.976) = 1022; dividing by 32767 maps
                // 32767 to 1.0 and -32768 to about -1.00003.
                InternalWaveform[i] = (double)UserWaveform[(int)(((double)UserWaveform.Length / (double)InternalWaveform.Length) * (double)i)] / (double)short.MaxValue;
            }
        }
    }
}
