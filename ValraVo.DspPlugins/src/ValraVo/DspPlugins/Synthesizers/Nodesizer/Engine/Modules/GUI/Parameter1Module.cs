using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.GUI
{
    /// <summary>
    /// Exposes a single 0..1 parameter as a constant signal: each Process call fills the output
    /// buffer with the current value.
    /// </summary>
    [ModuleDisplay( "Parameter" )]
    public class Parameter1Module : BaseModule, IGUIModule
    {
        public readonly ModuleOutput Output;
        public readonly ModuleParameter ParameterValue;
        double Value { get; set; }

        public Parameter1Module( ModuleManager manager )
            : base( manager )
        {
            AddOutput( Output = new ModuleOutput( "Output", IOType.AudioOrWaveform, this ) );
            ParameterValue = new ModuleParameter( this );
            ParameterValue.Label = "Value";
            ParameterValue.MinValue = 0;
            ParameterValue.MaxValue = 1;
            ParameterValue.DirectGet += () =>
            {
                return Value;
            };
            ParameterValue.DirectSet += ( value ) =>
            {
                Value = value;
            };
            AddParameter( ParameterValue );
        }
        public override void Process()
        {
            if( Output.IsConnected )
                for( int i = Output.AudioBuffer.Length - 1; i >= 0; i-- )
                {
                    Output.AudioBuffer[ i ] = Value;
                }
        }
    }
}
