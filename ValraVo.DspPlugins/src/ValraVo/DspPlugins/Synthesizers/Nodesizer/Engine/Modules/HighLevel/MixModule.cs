/*
 * Crossfades two inputs sample by sample: the output is In1 times (1 - Mix) plus In2 times Mix.
 * Mix is indexed per sample, so it can change within a buffer. When only one input is connected,
 * that input's weighted term is used alone.
 */
using SoundEngine3;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SharpDepend.Storage;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay( "Mix" )]
    class MixModule : BaseModule
    {
        public readonly ModuleInput Input1;
        public readonly ModuleInput Input2;
        public readonly ModuleOutput Out;

        /// <summary>
        /// Default 0.5 and range 0 to 1. For example, Mix 0.25 gives 0.75*In1 + 0.25*In2.
        /// </summary>
        public InputModuleParameter Mix { get; private set; }

        public MixModule( ModuleManager manager )
            : base( manager )
        {
            AddInput( Input1 = new ModuleInput( "In1", IOType.AudioOrWaveform, this ) );
            AddInput( Input2 = new ModuleInput( "In2", IOType.AudioOrWaveform, this ) );
            AddOutput( Out = new ModuleOutput( "Out", IOType.AudioOrWaveform, this ) );
            Mix = new InputModuleParameter(
                     this,
                     "Mix",
                     0.5,
                     IOType.AudioOrWaveform )
            { Label = "Mix", MinValue = 0, MaxValue = 1 };
            AddModuleParameter( Mix );
        }

        public override void Process()
        {
            if( Input1.IsConnected && Input2.IsConnected )
            {
                for( int i = 0; i < Out.AudioBuffer.Length; i++ )
                    Out.AudioBuffer[ i ] =
                    ( Input1.FromOutput.AudioBuffer[ i ] * ( 1 - Mix[ i ] ) ) +
                    ( Input2.FromOutput.AudioBuffer[ i ] * Mix[ i ] );
            }
            else if( Input1.IsConnected )
            {
                // The lone input still gets its weight, so with Mix at 0.5 it comes out at half
                // level, and at Mix 1 it is silent.
                for( int i = 0; i < Out.AudioBuffer.Length; i++ )
                    Out.AudioBuffer[ i ] =
                        ( Input1.FromOutput.AudioBuffer[ i ] * ( 1 - Mix[ i ] ) );
            }
            else if( Input2.IsConnected )
            {
                // Likewise, In2 alone is scaled by Mix, so it is silent at Mix 0.
                for( int i = 0; i < Out.AudioBuffer.Length; i++ )
                    Out.AudioBuffer[ i ] =
                        ( Input2.FromOutput.AudioBuffer[ i ] * Mix[ i ] );
            }
            else
            {
                // When neither input is connected, Out is cleared to silence.
                for( int i = 0; i < Out.AudioBuffer.Length; i++ )
                    Out.AudioBuffer[ i ] = 0;
            }
        }
    }
}
