/*
 * Scales a mono signal sample by sample. Each upstream sample is multiplied by Vol's value at the
 * same index and, when the controller input is wired, by the controller's sample at that index,
 * with the result written to Output.
 */
using SoundEngine3;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using System;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    /// <summary>
    /// Output is Input times Vol, times the controller signal when one is connected.
    /// </summary>
    [ModuleDisplay( "Volyme" )]
    public class MonoAmpModule : BaseModule
    {
        public readonly ModuleInput Input;
        public readonly ModuleInput InVolym;
        public readonly ModuleOutput Output;
        public readonly InputModuleParameter ParameterVolyme;

        public MonoAmpModule( ModuleManager manager )
            : base( manager )
        {
            AddInput( Input = new ModuleInput( "Input", IOType.AudioOrWaveform, this ) );
            AddInput( InVolym = new ModuleInput( "Volyme controller", IOType.AudioOrWaveform, this ) );
            AddOutput( Output = new ModuleOutput( "Output", IOType.AudioOrWaveform, this ) );
            // Vol defaults to 0.2 within the range 0 to 1, and it is read per sample by index.
            ParameterVolyme = new InputModuleParameter( this, "Vol", 0.2, IOType.AudioOrWaveform );
            ParameterVolyme.Label = "Volyme";
            ParameterVolyme.MinValue = 0;
            ParameterVolyme.MaxValue = 1.0f;
            AddModuleParameter( ParameterVolyme );

        }
        public override void Process()
        {
            // An unconnected Input writes explicit silence here.
            if( Input.IsConnected )
            {
                // Each loop is bounded by the upstream buffer's length, not by Output's length. It
                // runs backwards, but every index is independent, so the order does not change the
                // result.
                if( InVolym.IsConnected )
                    for( int i = Input.FromOutput.AudioBuffer.Length - 1; i >= 0; i-- )
                    {
                        // For example, an input of 0.5 with Vol 0.2 and a controller of 1 gives
                        // 0.1, and a controller of 0 gives silence.
                        Output.AudioBuffer[ i ] = Input.FromOutput.AudioBuffer[ i ] * ParameterVolyme[ i ] * InVolym.FromOutput.AudioBuffer[ i ];
                    }
                else
                    for( int i = Input.FromOutput.AudioBuffer.Length - 1; i >= 0; i-- )
                    {
                        Output.AudioBuffer[ i ] = Input.FromOutput.AudioBuffer[ i ] * ParameterVolyme[ i ];
                    }
            }
            else
            {
                // This zeros the whole backing array of Output.
                Array.Clear( Output.AudioBuffer.Buffer, 0, Output.AudioBuffer.Buffer.Length );
            }

        }
    }
}
